namespace RENRALIO.CCLObj.XML
{
    /// <summary>
    /// The behaviors instances follow when they are written to XML; they are passed in the
    /// extended parameters through <see cref="CCLInstanceSerializationBehaviorsAccessor"/>.
    /// </summary>
    public class CCLInstanceSerializationBehaviors
    {
        private readonly CCLInstanceSerializationMode m_mode;

        /// <summary>
        /// Creates the behaviors for a serialization mode.
        /// </summary>
        public CCLInstanceSerializationBehaviors(CCLInstanceSerializationMode mode)
        {
            m_mode = mode;
        }

        /// <summary>
        /// Gets the serialization mode.
        /// </summary>
        public CCLInstanceSerializationMode Mode
        {
            get { return m_mode; }
        }
    }
}
