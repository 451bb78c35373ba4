using System;
using System.Collections.Generic;
using System.Globalization;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.UI
{
    /// <summary>
    /// Gives the strings property values are shown as: through the type converter of the
    /// property's extended type, or the units converter for a property with a unit, else the value
    /// formatted for the current culture. The converters are created once per getter.
    /// </summary>
    public class ECPropertyValueDisplayStringGetter
    {
        private readonly Dictionary<Type, UnitsFrameworkTypeConverter> m_converters = new Dictionary<Type, UnitsFrameworkTypeConverter>();

        /// <summary>
        /// Creates the getter.
        /// </summary>
        public ECPropertyValueDisplayStringGetter()
        {
        }

        /// <summary>
        /// Returns the display string of the value; an empty string for a null value.
        /// </summary>
        public string GetDisplayString(IECPropertyValue propertyValue)
        {
            object nativeValue;
            if (!propertyValue.TryGetNativeValue(out nativeValue) || nativeValue == null)
            {
                return string.Empty;
            }

            UnitsFrameworkTypeConverter converter = GetConverter(propertyValue);
            if (converter != null)
            {
                return converter.ConvertToString(propertyValue, null, 0, CultureInfo.CurrentCulture, nativeValue);
            }

            IFormattable formattable = nativeValue as IFormattable;
            if (formattable != null)
            {
                return formattable.ToString(null, CultureInfo.CurrentCulture);
            }
            return propertyValue.StringValue;
        }

        /// <summary>
        /// Returns the converter for the value: the one registered for the extended type of its
        /// property (of the members, for an array element), else the units converter when the
        /// property has a unit, else null.
        /// </summary>
        private UnitsFrameworkTypeConverter GetConverter(IECPropertyValue propertyValue)
        {
            Type converterType = ECPropertyPane.GetTypeConverter(propertyValue.Property, propertyValue.Container is IECArrayValue);
            if (converterType == null && UnitsFrameworkTypeConverter.SupportsProperty(propertyValue.Property))
            {
                converterType = typeof(UnitsFrameworkTypeConverter);
            }
            if (converterType == null || !typeof(UnitsFrameworkTypeConverter).IsAssignableFrom(converterType))
            {
                return null;
            }

            UnitsFrameworkTypeConverter converter;
            if (!m_converters.TryGetValue(converterType, out converter))
            {
                converter = (UnitsFrameworkTypeConverter)Activator.CreateInstance(converterType);
                m_converters[converterType] = converter;
            }
            return converter;
        }
    }
}
