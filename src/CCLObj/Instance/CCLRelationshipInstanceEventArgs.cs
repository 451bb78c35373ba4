using System;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Data of a relationship event raised by this instance model.
    /// </summary>
    internal class CCLRelationshipInstanceEventArgs : EventArgs, ICCLRelationshipInstanceEventArgs
    {
        private readonly ICCLRelationshipInstance m_instance;

        internal CCLRelationshipInstanceEventArgs(ICCLRelationshipInstance instance)
        {
            m_instance = instance;
        }

        /// <summary>
        /// Gets the relationship concerned.
        /// </summary>
        public ICCLRelationshipInstance Instance
        {
            get { return m_instance; }
        }
    }
}
