namespace RENRALIO.CCLObj.Units
{
    /// <summary>
    /// A unit of measure: a dimension and the factor that converts a value in this unit into
    /// the base unit of the dimension.
    /// </summary>
    public sealed class Unit
    {
        private readonly string m_name;
        private readonly string m_label;
        private readonly UnitDimension m_dimension;
        private readonly double m_factor;

        /// <summary>
        /// Creates a unit.
        /// </summary>
        /// <param name="name">The name of the unit, as schemas name it (e.g. "METRE").</param>
        /// <param name="label">The label shown after a value (e.g. "m").</param>
        /// <param name="dimension">The dimension of the unit.</param>
        /// <param name="factor">The value of one of this unit in the base unit of the dimension.</param>
        internal Unit(string name, string label, UnitDimension dimension, double factor)
        {
            m_name = name;
            m_label = label;
            m_dimension = dimension;
            m_factor = factor;
        }

        /// <summary>
        /// The name of the unit.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The label shown after a value in this unit.
        /// </summary>
        public string Label
        {
            get { return m_label; }
        }

        /// <summary>
        /// The dimension of the unit.
        /// </summary>
        public UnitDimension Dimension
        {
            get { return m_dimension; }
        }

        /// <summary>
        /// Tells whether values in the other unit can be converted into this unit: true when both
        /// units have the same dimension, false for null.
        /// </summary>
        public bool CanConvertBetween(Unit other)
        {
            return other != null && other.m_dimension == m_dimension;
        }

        /// <summary>
        /// Converts a value in this unit into the target unit, which must have the same dimension.
        /// </summary>
        public double ConvertTo(double value, Unit target)
        {
            return value * m_factor / target.m_factor;
        }
    }
}
