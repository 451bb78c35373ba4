using System.Diagnostics;
using System.Runtime.Serialization;
using RENRALIO.ECSystem.Extensibility;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// The base <see cref="ECEvent"/> of the events about repositories. Its event codes are the
    /// values of <see cref="RepositoryEventCode"/>.
    /// </summary>
    [DataContract]
    public abstract class RepositoryEvent : ECEvent
    {
        /// <summary>
        /// The application type of repository events: typeof(<see cref="RepositoryEvent"/>).ToString().
        /// </summary>
        public static readonly string APPLICATION = typeof(RepositoryEvent).ToString();

        /// <summary>
        /// Gets the application type of repository events.
        /// </summary>
        public override string Application
        {
            [DebuggerStepThrough]
            get { return APPLICATION; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RepositoryEvent"/> class.
        /// </summary>
        protected RepositoryEvent()
        {
        }
    }
}
