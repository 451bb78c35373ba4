using System.Diagnostics;
using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// Raised when a repository connection has been closed.
    /// </summary>
    [DataContract]
    public class CloseConnectionPostEvent : RepositoryConnectionEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloseConnectionPostEvent"/> class.
        /// </summary>
        /// <param name="repositoryConnection">The connection.</param>
        public CloseConnectionPostEvent(RepositoryConnection repositoryConnection)
            : base(repositoryConnection)
        {
        }

        /// <summary>
        /// Gets the event code, <see cref="RepositoryEventCode.CloseConnectionPost"/>.
        /// </summary>
        public override int EventCode
        {
            [DebuggerStepThrough]
            get { return (int)RepositoryEventCode.CloseConnectionPost; }
        }
    }
}
