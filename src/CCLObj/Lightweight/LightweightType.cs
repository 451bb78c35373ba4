namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// Base of the lightweight types whose values are read and written through delegates. The
    /// optional delegates set here answer the null and read-only questions about a value; without
    /// them a value asks the type's own getters and its property.
    /// </summary>
    public abstract class LightweightType : IECLightweightType
    {
        private IsNullDelegate m_isNullDelegate;
        private SetToNullDelegate m_setToNullDelegate;
        private IsReadOnlyDelegate m_isReadOnlyDelegate;

        /// <summary>
        /// The name of the type.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// The display label of the type, its name.
        /// </summary>
        public virtual string DisplayLabel
        {
            get { return Name; }
        }

        /// <summary>
        /// Tells whether a value of this type is null, or null to let the value decide from what
        /// its getter returns.
        /// </summary>
        public IsNullDelegate IsNullDelegate
        {
            get { return m_isNullDelegate; }
            set { m_isNullDelegate = value; }
        }

        /// <summary>
        /// Sets a value of this type to null, or null to let the value write null through its
        /// setter.
        /// </summary>
        public SetToNullDelegate SetToNullDelegate
        {
            get { return m_setToNullDelegate; }
            set { m_setToNullDelegate = value; }
        }

        /// <summary>
        /// Tells whether a value of this type is read-only, in addition to its property and
        /// instance being read-only; null when only those decide.
        /// </summary>
        public IsReadOnlyDelegate IsReadOnlyDelegate
        {
            get { return m_isReadOnlyDelegate; }
            set { m_isReadOnlyDelegate = value; }
        }
    }
}
