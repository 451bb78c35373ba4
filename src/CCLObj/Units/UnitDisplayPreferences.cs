using System.Globalization;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Units
{
    /// <summary>
    /// The user's choice of the units values are shown in: angles in degrees, other dimensions in
    /// the unit the value is stored in.
    /// </summary>
    public class UnitDisplayPreferences
    {
        private static readonly UnitDisplayPreferences s_current = new UnitDisplayPreferences();

        /// <summary>
        /// Creates the preferences.
        /// </summary>
        private UnitDisplayPreferences()
        {
        }

        /// <summary>
        /// The preferences of the current user.
        /// </summary>
        public static UnitDisplayPreferences Current
        {
            get { return s_current; }
        }

        /// <summary>
        /// Returns the unit to show the value in.
        /// </summary>
        /// <param name="propertyValue">The value shown.</param>
        /// <param name="unit">The unit the value is stored in, or null when it has none.</param>
        /// <param name="culture">The culture the value is shown for.</param>
        /// <returns>The display unit, or null when the value has no unit.</returns>
        public Unit GetDisplayUnitSpecification(IECPropertyValue propertyValue, Unit unit, CultureInfo culture)
        {
            if (unit != null && StandardUnits.DEGREE.CanConvertBetween(unit))
            {
                return StandardUnits.DEGREE;
            }
            return unit;
        }
    }
}
