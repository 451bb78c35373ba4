using System;

namespace RENRALIO.CCLObj.Units
{
    /// <summary>
    /// The units known to the units framework. Each dimension's base unit has the factor 1.
    /// </summary>
    public static class StandardUnits
    {
        private static readonly UnitDimension s_length = new UnitDimension("LENGTH");
        private static readonly UnitDimension s_area = new UnitDimension("AREA");
        private static readonly UnitDimension s_volume = new UnitDimension("VOLUME");
        private static readonly UnitDimension s_angle = new UnitDimension("ANGLE");

        /// <summary>The radian, base unit of angles.</summary>
        public static readonly Unit RADIAN = new Unit("RADIAN", "rad", s_angle, 1.0);

        /// <summary>The degree.</summary>
        public static readonly Unit DEGREE = new Unit("DEGREE", "\u00B0", s_angle, Math.PI / 180.0);

        /// <summary>The metre, base unit of lengths.</summary>
        public static readonly Unit METRE = new Unit("METRE", "m", s_length, 1.0);

        /// <summary>The square metre, base unit of areas.</summary>
        public static readonly Unit METRE_SQUARED = new Unit("METRE_SQUARED", "m\u00B2", s_area, 1.0);

        /// <summary>The cubic metre, base unit of volumes.</summary>
        public static readonly Unit METRE_CUBED = new Unit("METRE_CUBED", "m\u00B3", s_volume, 1.0);

        private static readonly Unit[] s_all = new Unit[] { RADIAN, DEGREE, METRE, METRE_SQUARED, METRE_CUBED };

        /// <summary>
        /// Finds a unit by its name or its label (case-insensitive), or null.
        /// </summary>
        internal static Unit Find(string nameOrLabel)
        {
            foreach (Unit unit in s_all)
            {
                if (string.Equals(unit.Name, nameOrLabel, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(unit.Label, nameOrLabel, StringComparison.OrdinalIgnoreCase))
                {
                    return unit;
                }
            }
            return null;
        }
    }
}
