using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Standards
{
    /// <summary>
    /// The standard schema: the class that stands for any class in relationship constraints and
    /// the custom-attribute classes of the standard custom attributes (class priority, search and
    /// display options, custom images, instance labels, calculated properties and units). The
    /// wrapper classes of this namespace read the attributes whose class has their own name.
    /// </summary>
    public static class StandardClassesHelper
    {
        #region Names

        /// <summary>
        /// The name of the standard schema.
        /// </summary>
        internal const string SCHEMA_NAME = "RENRALIO_Standards";

        /// <summary>
        /// The class of the instance-label custom attribute, which names the property holding
        /// the label of the instances of a class.
        /// </summary>
        internal const string INSTANCELABEL_CLASS_NAME = "InstanceLabelSpecification";

        /// <summary>
        /// The class of the unit custom attribute, which names the unit of a property's values.
        /// </summary>
        internal const string UNIT_CLASS_NAME = "UnitSpecification";

        private const string ANYCLASS_CLASS_NAME = "AnyClass";

        #endregion

        private static readonly ICCFWork s_schema = CreateSchema();

        /// <summary>
        /// The class that, as a relationship constraint class, accepts instances of any class.
        /// </summary>
        public static ICCLan AnyClass
        {
            get { return s_schema.GetClass(ANYCLASS_CLASS_NAME); }
        }

        /// <summary>
        /// The standard schema.
        /// </summary>
        internal static ICCFWork Schema
        {
            get { return s_schema; }
        }

        #region Attribute values

        /// <summary>
        /// Returns the string value of a property of a custom attribute, or null when it is not set.
        /// </summary>
        internal static string GetString(ICCLInstance customAttribute, string propertyName)
        {
            IECPropertyValue value = customAttribute.GetPropertyValue(propertyName);
            if (value == null || value.IsNull)
            {
                return null;
            }
            return value.StringValue;
        }

        /// <summary>
        /// Returns the int value of a property of a custom attribute, or the default when it is
        /// not set.
        /// </summary>
        internal static int GetInt(ICCLInstance customAttribute, string propertyName, int defaultValue)
        {
            IECPropertyValue value = customAttribute.GetPropertyValue(propertyName);
            if (value == null || value.IsNull)
            {
                return defaultValue;
            }
            return System.Convert.ToInt32(value.NativeValue, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the boolean value of a property of a custom attribute, or the default when it
        /// is not set.
        /// </summary>
        internal static bool GetBool(ICCLInstance customAttribute, string propertyName, bool defaultValue)
        {
            IECPropertyValue value = customAttribute.GetPropertyValue(propertyName);
            if (value == null || value.IsNull)
            {
                return defaultValue;
            }
            return System.Convert.ToBoolean(value.NativeValue, System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion

        /// <summary>
        /// Builds the standard schema with its classes.
        /// </summary>
        private static ICCFWork CreateSchema()
        {
            CCFWork schema = new CCFWork(SCHEMA_NAME, 1, 0, "rstd");

            schema.AddClass(new CCLan(ANYCLASS_CLASS_NAME, false));

            schema.AddClass(CreateClass(typeof(ClassPriority).Name,
                new ECProperty(ClassPriority.PRIORITY, CCLObj.IntegerType)));
            schema.AddClass(CreateClass(typeof(SearchOptions).Name,
                new ECProperty(SearchOptions.SEARCHPOLYMORPHICALLY, CCLObj.BooleanType)));
            schema.AddClass(CreateClass(typeof(DisplayOptions).Name,
                new ECProperty(DisplayOptions.HIDDEN, CCLObj.BooleanType),
                new ECProperty(DisplayOptions.HIDERELATED, CCLObj.BooleanType)));
            schema.AddClass(CreateClass(typeof(CustomImageSpecification).Name,
                new ECProperty(CustomImageSpecification.STATE_DEFAULT, CCLObj.StringType),
                new ECProperty(CustomImageSpecification.STATE_EXPANDED, CCLObj.StringType),
                new ECProperty(CustomImageSpecification.STATE_COLLAPSED, CCLObj.StringType)));
            schema.AddClass(CreateClass(INSTANCELABEL_CLASS_NAME,
                new ECProperty(InstanceLabel.PROPERTYNAME, CCLObj.StringType)));
            schema.AddClass(CreateClass(typeof(CalculatedECPropertySpecification).Name,
                new ECProperty(CalculatedECPropertySpecification.ECEXPRESSION, CCLObj.StringType)));
            schema.AddClass(CreateClass(UNIT_CLASS_NAME,
                new ECProperty(Units.CCFWorkUnitsManager.UNITNAME, CCLObj.StringType)));

            return schema;
        }

        /// <summary>
        /// Creates a custom-attribute class with the given properties.
        /// </summary>
        private static ICCLan CreateClass(string name, params IECProperty[] properties)
        {
            CCLan ccLan = new CCLan(name, false);
            foreach (IECProperty property in properties)
            {
                ccLan.Add(property);
            }
            return ccLan;
        }
    }
}
