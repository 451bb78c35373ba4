using System;
using System.Globalization;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Units;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.UI
{
    /// <summary>
    /// Converts the double values of properties that have a unit to and from display strings: a
    /// value is shown in the display unit of the user's preferences followed by the unit's label,
    /// and text typed in the display unit, or in another unit of the same dimension named by its
    /// label, is converted back into the unit of the property.
    /// </summary>
    public class UnitsFrameworkTypeConverter
    {
        /// <summary>
        /// Creates the converter.
        /// </summary>
        public UnitsFrameworkTypeConverter()
        {
        }

        /// <summary>
        /// Tells whether the converter handles the property: a double property, or an array of
        /// doubles, that has a unit.
        /// </summary>
        public static bool SupportsProperty(IECProperty property)
        {
            IECType type = property.Type;
            IECArrayType arrayType = type as IECArrayType;
            if (arrayType != null)
            {
                type = arrayType.ElementType;
            }

            IECPrimitiveType primitiveType = type as IECPrimitiveType;
            return primitiveType != null
                && primitiveType.NativeCLRType == typeof(double)
                && CCFWorkUnitsManager.GetPropertyUnit(property) != null;
        }

        /// <summary>
        /// Converts the value of the property value into its display string.
        /// </summary>
        /// <param name="propValue">The property value.</param>
        /// <param name="propertyDescriptor">The descriptor of the array element shown, or null.</param>
        /// <param name="coordinateIndex">The element index of the value.</param>
        /// <param name="culture">The culture of the display string.</param>
        /// <param name="value">The value, in the unit of the property.</param>
        public virtual string ConvertToString(IECPropertyValue propValue, ECEnumerablePropertyDescriptor propertyDescriptor,
            int coordinateIndex, CultureInfo culture, object value)
        {
            Unit unit = GetUnitSpecificationForPropertyValue(propValue);
            Unit displayUnit = UnitDisplayPreferences.Current.GetDisplayUnitSpecification(propValue, unit, culture);
            return BuildUnitDisplayString(propValue, value, displayUnit, unit, propertyDescriptor, coordinateIndex, culture);
        }

        /// <summary>
        /// Converts a display string into the value of the property value.
        /// </summary>
        /// <param name="propValue">The property value.</param>
        /// <param name="propertyDescriptor">The descriptor of the array element edited, or null.</param>
        /// <param name="coordinateIndex">The element index of the value.</param>
        /// <param name="culture">The culture of the display string.</param>
        /// <param name="value">The display string.</param>
        /// <returns>The value, a double in the unit of the property.</returns>
        public virtual object ConvertFromString(IECPropertyValue propValue, ECEnumerablePropertyDescriptor propertyDescriptor,
            int coordinateIndex, CultureInfo culture, string value)
        {
            Unit unit = GetUnitSpecificationForPropertyValue(propValue);
            Unit displayUnit = UnitDisplayPreferences.Current.GetDisplayUnitSpecification(propValue, unit, culture);
            return ParseUnitDisplayString(propValue, propValue, displayUnit, unit, propertyDescriptor, coordinateIndex, culture, value);
        }

        /// <summary>
        /// Returns the unit of the property value, or null when its property has none.
        /// </summary>
        protected Unit GetUnitSpecificationForPropertyValue(IECPropertyValue propValue)
        {
            return CCFWorkUnitsManager.GetPropertyUnit(propValue.Property);
        }

        /// <summary>
        /// Formats the value, given in the unit of the property, in the display unit followed by
        /// the label of the display unit; without a unit the value is formatted as it is.
        /// </summary>
        protected string BuildUnitDisplayString(IECPropertyValue propValue, object value, Unit displayUnit, Unit unit,
            ECEnumerablePropertyDescriptor propertyDescriptor, int coordinateIndex, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (unit == null || displayUnit == null)
            {
                return Convert.ToString(value, culture);
            }

            double displayValue = unit.ConvertTo(Convert.ToDouble(value, culture), displayUnit);
            return string.Format(culture, "{0} {1}", displayValue, displayUnit.Label);
        }

        /// <summary>
        /// Parses a number followed by an optional unit label and converts it into the unit of the
        /// property. A number without a label is taken to be in the display unit.
        /// </summary>
        /// <param name="propValue">The property value whose unit the result is in.</param>
        /// <param name="originalPropValue">The property value as the caller was given it.</param>
        /// <param name="displayUnit">The display unit.</param>
        /// <param name="unit">The unit of the property.</param>
        /// <param name="propertyDescriptor">The descriptor of the array element edited, or null.</param>
        /// <param name="coordinateIndex">The element index of the value.</param>
        /// <param name="culture">The culture of the text.</param>
        /// <param name="value">The text.</param>
        /// <returns>The value, a double in the unit of the property.</returns>
        protected object ParseUnitDisplayString(IECPropertyValue propValue, IECPropertyValue originalPropValue, Unit displayUnit, Unit unit,
            ECEnumerablePropertyDescriptor propertyDescriptor, int coordinateIndex, CultureInfo culture, string value)
        {
            string text = value.Trim();
            int numberEnd = text.Length;
            while (numberEnd > 0 && !char.IsDigit(text[numberEnd - 1]))
            {
                numberEnd--;
            }

            string label = text.Substring(numberEnd).Trim();
            double number = double.Parse(text.Substring(0, numberEnd), NumberStyles.Float | NumberStyles.AllowThousands, culture);
            if (unit == null || displayUnit == null)
            {
                return number;
            }

            Unit typedUnit = displayUnit;
            if (label.Length > 0)
            {
                typedUnit = StandardUnits.Find(label);
                if (typedUnit == null || !typedUnit.CanConvertBetween(unit))
                {
                    throw ThrowingPolicy.Apply(new FormatException(string.Format(CultureInfo.CurrentCulture,
                        "\"{0}\" is not a unit of the {1} dimension.", label, unit.Dimension.Name)));
                }
            }
            return typedUnit.ConvertTo(number, unit);
        }
    }
}
