namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A class allowed at one end of a relationship class.
    /// </summary>
    internal sealed class CCLRelationshipConstraintClass : ICCLRelationshipConstraintClass
    {
        private readonly ICCLan m_class;

        /// <summary>
        /// Creates the constraint class for the class.
        /// </summary>
        internal CCLRelationshipConstraintClass(ICCLan ccLan)
        {
            m_class = ccLan;
        }

        /// <summary>
        /// The class.
        /// </summary>
        public ICCLan Class
        {
            get { return m_class; }
        }
    }
}
