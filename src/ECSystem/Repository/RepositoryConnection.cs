using System.Diagnostics;
using System.Runtime.Serialization;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// An open connection of a session to a repository. The connection is registered in its
    /// session under its <see cref="ConnectionID"/> while it is open. Its extended data stays with
    /// the process that holds it and does not cross a service boundary.
    /// </summary>
    [DataContract]
    public class RepositoryConnection : IExtendable
    {
        /// <summary>
        /// Creates a repository connection.
        /// </summary>
        /// <param name="session">The session that owns the connection.</param>
        /// <param name="repositoryIdentifier">The repository the connection is open to.</param>
        /// <param name="connectionId">The identifier of the connection, unique in its session.</param>
        public RepositoryConnection(ECSession session, RepositoryIdentifier repositoryIdentifier, string connectionId)
        {
            m_session = session;
            m_repositoryIdentifier = repositoryIdentifier;
            m_connectionId = connectionId;
        }

        /// <summary>
        /// Gets the session that owns the connection.
        /// </summary>
        public ECSession Session
        {
            get { return m_session; }
        }

        /// <summary>
        /// Gets the identifier of the connection, unique in its session.
        /// </summary>
        public string ConnectionID
        {
            get { return m_connectionId; }
        }

        /// <summary>
        /// Gets the repository the connection is open to.
        /// </summary>
        public RepositoryIdentifier RepositoryIdentifier
        {
            get { return m_repositoryIdentifier; }
        }

        /// <summary>
        /// Gets the label shown for the connection: the label of its repository.
        /// </summary>
        public string DisplayLabel
        {
            get { return m_repositoryIdentifier.DisplayLabel; }
        }

        /// <summary>
        /// Gets the accessor for reading and removing extended data values.
        /// </summary>
        public IReadAndRemoveNamedValues<object> ExtendedData
        {
            [DebuggerStepThrough]
            get { return OptimizedDictionary<object>.GetToReadAndRemoveNamedValues(m_extendedData); }
        }

        /// <summary>
        /// Gets the accessor for adding and setting extended data values.
        /// </summary>
        public IAddAndSetNamedValues<object> ExtendedDataValueSetter
        {
            [DebuggerStepThrough]
            get { return OptimizedDictionary<object>.GetToAddAndSetNamedValues(ref m_extendedData); }
        }

        /// <summary>
        /// Returns the display label and the connection identifier.
        /// </summary>
        public override string ToString()
        {
            return DisplayLabel + " (" + m_connectionId + ")";
        }

        [DataMember]
        private ECSession m_session;

        [DataMember]
        private RepositoryIdentifier m_repositoryIdentifier;

        [DataMember]
        private string m_connectionId;

        private OptimizedDictionary<object> m_extendedData;
    }
}
