using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Standards;

namespace RENRALIO.CCLObj.Units
{
    /// <summary>
    /// Gives the units of the properties of schemas. A property has a unit when it carries the
    /// standard unit custom attribute naming one of the <see cref="StandardUnits"/>.
    /// </summary>
    public static class CCFWorkUnitsManager
    {
        /// <summary>
        /// The property of the unit custom attribute holding the name of the unit.
        /// </summary>
        internal const string UNITNAME = "UnitName";

        /// <summary>
        /// Returns the unit of the property's values, or null when the property has no unit or
        /// names an unknown one.
        /// </summary>
        public static Unit GetPropertyUnit(IECProperty property)
        {
            ICCLInstance customAttribute = property.GetCustomAttributes(StandardClassesHelper.SCHEMA_NAME, StandardClassesHelper.UNIT_CLASS_NAME);
            if (customAttribute == null)
            {
                return null;
            }

            string unitName = StandardClassesHelper.GetString(customAttribute, UNITNAME);
            return unitName == null ? null : StandardUnits.Find(unitName);
        }
    }
}
