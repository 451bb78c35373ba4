using System.Diagnostics;
using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// Raised when a repository connection starts to refresh its cached data.
    /// </summary>
    [DataContract]
    public class RefreshConnectionStartedEvent : RepositoryConnectionEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RefreshConnectionStartedEvent"/> class.
        /// </summary>
        /// <param name="repositoryConnection">The connection.</param>
        public RefreshConnectionStartedEvent(RepositoryConnection repositoryConnection)
            : base(repositoryConnection)
        {
        }

        /// <summary>
        /// Gets the event code, <see cref="RepositoryEventCode.RefreshConnectionStarted"/>.
        /// </summary>
        public override int EventCode
        {
            [DebuggerStepThrough]
            get { return (int)RepositoryEventCode.RefreshConnectionStarted; }
        }
    }
}
