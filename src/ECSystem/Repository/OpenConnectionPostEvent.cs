using System.Diagnostics;
using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// Raised when a repository connection has been opened.
    /// </summary>
    [DataContract]
    public class OpenConnectionPostEvent : RepositoryConnectionEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenConnectionPostEvent"/> class.
        /// </summary>
        /// <param name="repositoryConnection">The connection.</param>
        public OpenConnectionPostEvent(RepositoryConnection repositoryConnection)
            : base(repositoryConnection)
        {
        }

        /// <summary>
        /// Gets the event code, <see cref="RepositoryEventCode.OpenConnectionPost"/>.
        /// </summary>
        public override int EventCode
        {
            [DebuggerStepThrough]
            get { return (int)RepositoryEventCode.OpenConnectionPost; }
        }
    }
}
