using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Standards
{
    /// <summary>
    /// The label of an instance shown to users: the value of the property that the class names
    /// in its instance-label custom attribute, or else of its "Name" property.
    /// </summary>
    public static class InstanceLabel
    {
        /// <summary>
        /// The property of the instance-label custom attribute naming the label property.
        /// </summary>
        internal const string PROPERTYNAME = "PropertyName";

        private const string NAME_PROPERTY = "Name";

        /// <summary>
        /// Returns the label of the instance: the value of its label property, or its instance id
        /// when the class has no label property or the value is null.
        /// </summary>
        public static string Get(ICCLInstance instance)
        {
            string propertyName = GetPropertyName(instance.ClassDefinition);
            if (propertyName != null)
            {
                IECPropertyValue value = instance.GetPropertyValue(propertyName);
                if (value != null && !value.IsNull)
                {
                    return value.StringValue;
                }
            }
            return instance.InstanceId;
        }

        /// <summary>
        /// Returns the name of the property holding the label of the instances of the class: the
        /// one named by the class's instance-label custom attribute, else "Name" when the class
        /// has that property, else null.
        /// </summary>
        public static string GetPropertyName(ICCLan ccLan)
        {
            ICCLInstance customAttribute = ccLan.GetCustomAttributes(StandardClassesHelper.SCHEMA_NAME, StandardClassesHelper.INSTANCELABEL_CLASS_NAME);
            if (customAttribute != null)
            {
                string propertyName = StandardClassesHelper.GetString(customAttribute, PROPERTYNAME);
                if (!string.IsNullOrEmpty(propertyName) && ccLan[propertyName] != null)
                {
                    return propertyName;
                }
            }

            if (ccLan[NAME_PROPERTY] != null)
            {
                return NAME_PROPERTY;
            }
            return null;
        }
    }
}
