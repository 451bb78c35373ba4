using System;
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Standards;

namespace RENRALIO.CCLObj.UI
{
    /// <summary>
    /// How the property pane shows properties, kept as custom attributes of the editor schema
    /// ("EditorCustomAttributes") on the properties and classes: the extended type of a property
    /// (or of the members of an array property) and the type converter registered for it, the
    /// category, the priority, hidden properties and classes whose null properties are not shown.
    /// </summary>
    public static class ECPropertyPane
    {
        /// <summary>
        /// The standard extended types, named after the quantity a double property holds.
        /// </summary>
        public enum PropertyExtendedType
        {
            /// <summary>No extended type, or one that is not standard.</summary>
            None,

            /// <summary>An angle.</summary>
            Angle,

            /// <summary>An area.</summary>
            Area,

            /// <summary>A distance.</summary>
            Distance,

            /// <summary>A height.</summary>
            Height,

            /// <summary>A volume.</summary>
            Volume
        }

        #region Names

        /// <summary>
        /// The name of the editor schema.
        /// </summary>
        internal const string SCHEMA_NAME = "EditorCustomAttributes";

        private const string EXTENDTYPE_CLASS_NAME = "ExtendType";
        private const string MEMBEREXTENDTYPE_CLASS_NAME = "MemberExtendType";
        private const string PRIORITY_CLASS_NAME = "PropertyPriority";
        private const string HIDEPROPERTY_CLASS_NAME = "HideProperty";
        private const string DONTSHOWNULL_CLASS_NAME = "DontShowNullProperties";
        private const string NAME_PROPERTY = "Name";
        private const string PRIORITY_PROPERTY = "Priority";

        /// <summary>
        /// The extended type of properties shown in their units by <see cref="UnitsFrameworkTypeConverter"/>.
        /// </summary>
        private const string STANDARDUNITS_EXTENDEDTYPE = "StandardUnits";

        #endregion

        private static readonly ICCFWork s_schema = CreateSchema();
        private static readonly Dictionary<string, Type> s_typeConverters = new Dictionary<string, Type>();
        private static readonly object s_typeConvertersLock = new object();

        static ECPropertyPane()
        {
            s_typeConverters[STANDARDUNITS_EXTENDEDTYPE] = typeof(UnitsFrameworkTypeConverter);
        }

        /// <summary>
        /// The editor schema.
        /// </summary>
        internal static ICCFWork Schema
        {
            get { return s_schema; }
        }

        #region Extended types

        /// <summary>
        /// Creates an extended-type custom attribute of the given name.
        /// </summary>
        public static ICCLInstance CreateExtendedType(string extendedTypeName)
        {
            ICCLInstance extendedType = s_schema.GetClass(EXTENDTYPE_CLASS_NAME).CreateInstance();
            extendedType.SetAsString(NAME_PROPERTY, extendedTypeName);
            return extendedType;
        }

        /// <summary>
        /// Registers the type converter of the properties of the given extended type, replacing
        /// the one registered before.
        /// </summary>
        /// <param name="extendedType">An extended-type custom attribute.</param>
        /// <param name="converterType">The type converter, with a public parameterless constructor.</param>
        public static void SetExtendedTypeTypeConverter(ICCLInstance extendedType, Type converterType)
        {
            string extendedTypeName = GetName(extendedType);
            lock (s_typeConvertersLock)
            {
                s_typeConverters[extendedTypeName] = converterType;
            }
        }

        /// <summary>
        /// Gives the property the extended type.
        /// </summary>
        public static void SetExtendedType(IECProperty property, ICCLInstance extendedType)
        {
            property.SetCustomAttribute(extendedType);
        }

        /// <summary>
        /// Gives the members of the array property the extended type.
        /// </summary>
        public static void SetMemberExtendedType(IECProperty property, ICCLInstance extendedType)
        {
            ICCLInstance memberExtendedType = s_schema.GetClass(MEMBEREXTENDTYPE_CLASS_NAME).CreateInstance();
            memberExtendedType.SetAsString(NAME_PROPERTY, GetName(extendedType));
            property.SetCustomAttribute(memberExtendedType);
        }

        /// <summary>
        /// Returns the standard extended type of the property, or
        /// <see cref="PropertyExtendedType.None"/> when it has none or one that is not standard.
        /// </summary>
        public static PropertyExtendedType GetExtendedType(IECProperty property)
        {
            string extendedTypeName = GetExtendedTypeName(property);
            if (extendedTypeName != null && Enum.IsDefined(typeof(PropertyExtendedType), extendedTypeName))
            {
                return (PropertyExtendedType)Enum.Parse(typeof(PropertyExtendedType), extendedTypeName);
            }
            return PropertyExtendedType.None;
        }

        /// <summary>
        /// Returns the name of the property's extended type, or null when it has none.
        /// </summary>
        public static string GetExtendedTypeName(IECProperty property)
        {
            ICCLInstance extendedType = property.GetCustomAttributes(SCHEMA_NAME, EXTENDTYPE_CLASS_NAME);
            return extendedType == null ? null : GetName(extendedType);
        }

        /// <summary>
        /// Returns the type converter registered for the extended type of the property, or of its
        /// members, or null when there is none.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="forMembers">Whether the converter of the members of the array property is asked for.</param>
        public static Type GetTypeConverter(IECProperty property, bool forMembers)
        {
            ICCLInstance extendedType = property.GetCustomAttributes(SCHEMA_NAME, forMembers ? MEMBEREXTENDTYPE_CLASS_NAME : EXTENDTYPE_CLASS_NAME);
            if (extendedType == null)
            {
                return null;
            }

            string extendedTypeName = GetName(extendedType);
            Type converterType;
            lock (s_typeConvertersLock)
            {
                if (extendedTypeName != null && s_typeConverters.TryGetValue(extendedTypeName, out converterType))
                {
                    return converterType;
                }
            }
            return null;
        }

        #endregion

        #region Category, priority and visibility

        /// <summary>
        /// Puts the property into the category given by a category custom attribute.
        /// </summary>
        public static void SetCategory(IECProperty property, ICCLInstance category)
        {
            property.SetCustomAttribute(category);
        }

        /// <summary>
        /// Creates a priority custom attribute; properties of higher priority are shown first.
        /// </summary>
        public static ICCLInstance CreatePriorityAttribute(int priority)
        {
            ICCLInstance priorityAttribute = s_schema.GetClass(PRIORITY_CLASS_NAME).CreateInstance();
            priorityAttribute.FindPropertyValue(PRIORITY_PROPERTY, true, true, false).NativeValue = priority;
            return priorityAttribute;
        }

        /// <summary>
        /// Hides the property from the property pane.
        /// </summary>
        public static void HideProperty(IECProperty property)
        {
            property.SetCustomAttribute(s_schema.GetClass(HIDEPROPERTY_CLASS_NAME).CreateInstance());
        }

        /// <summary>
        /// Tells whether the property is hidden from the property pane.
        /// </summary>
        public static bool IsHidden(IECProperty property)
        {
            return property.GetCustomAttributes(SCHEMA_NAME, HIDEPROPERTY_CLASS_NAME) != null;
        }

        /// <summary>
        /// Tells whether the properties of the class are left out of the property pane while
        /// their values are null.
        /// </summary>
        public static bool GetDontShowNullProperties(ICCLan ccLan)
        {
            return ccLan.GetCustomAttributes(SCHEMA_NAME, DONTSHOWNULL_CLASS_NAME) != null;
        }

        /// <summary>
        /// Leaves the property out of the property pane while its value is null.
        /// </summary>
        public static void SetDoNotShowNullProperty(IECProperty property)
        {
            property.SetCustomAttribute(s_schema.GetClass(DONTSHOWNULL_CLASS_NAME).CreateInstance());
        }

        #endregion

        /// <summary>
        /// Returns the name held by an extended-type custom attribute.
        /// </summary>
        private static string GetName(ICCLInstance extendedType)
        {
            return StandardClassesHelper.GetString(extendedType, NAME_PROPERTY);
        }

        /// <summary>
        /// Builds the editor schema with its custom-attribute classes.
        /// </summary>
        private static ICCFWork CreateSchema()
        {
            CCFWork schema = new CCFWork(SCHEMA_NAME, 1, 0, "eca");

            CCLan extendType = new CCLan(EXTENDTYPE_CLASS_NAME, false);
            extendType.Add(new ECProperty(NAME_PROPERTY, CCLObj.StringType));
            schema.AddClass(extendType);

            CCLan memberExtendType = new CCLan(MEMBEREXTENDTYPE_CLASS_NAME, false);
            memberExtendType.Add(new ECProperty(NAME_PROPERTY, CCLObj.StringType));
            schema.AddClass(memberExtendType);

            CCLan priority = new CCLan(PRIORITY_CLASS_NAME, false);
            priority.Add(new ECProperty(PRIORITY_PROPERTY, CCLObj.IntegerType));
            schema.AddClass(priority);

            schema.AddClass(new CCLan(HIDEPROPERTY_CLASS_NAME, false));
            schema.AddClass(new CCLan(DONTSHOWNULL_CLASS_NAME, false));

            return schema;
        }
    }
}
