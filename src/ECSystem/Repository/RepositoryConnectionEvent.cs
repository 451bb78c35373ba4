using System.Diagnostics;
using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// The base of the <see cref="RepositoryEvent"/>s about one repository connection.
    /// </summary>
    [DataContract]
    public abstract class RepositoryConnectionEvent : RepositoryEvent
    {
        [DataMember]
        private RepositoryConnection m_repositoryConnection;

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryConnectionEvent"/> class.
        /// </summary>
        /// <param name="repositoryConnection">The connection the event is about.</param>
        protected RepositoryConnectionEvent(RepositoryConnection repositoryConnection)
        {
            m_repositoryConnection = repositoryConnection;
        }

        /// <summary>
        /// Gets the connection the event is about.
        /// </summary>
        public RepositoryConnection RepositoryConnection
        {
            [DebuggerStepThrough]
            get { return m_repositoryConnection; }
        }
    }
}
