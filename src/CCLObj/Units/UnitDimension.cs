namespace RENRALIO.CCLObj.Units
{
    /// <summary>
    /// A physical dimension (length, area, volume, angle). Units of the same dimension can be
    /// converted into each other.
    /// </summary>
    public sealed class UnitDimension
    {
        private readonly string m_name;

        /// <summary>
        /// Creates a dimension with the given name.
        /// </summary>
        internal UnitDimension(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// The name of the dimension, e.g. "LENGTH".
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }
    }
}
