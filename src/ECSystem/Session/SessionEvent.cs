using System.Diagnostics;
using System.Runtime.Serialization;
using RENRALIO.ECSystem.Extensibility;

namespace RENRALIO.ECSystem.Session
{
    /// <summary>
    /// The base <see cref="ECEvent"/> of the events of sessions, which the events service relays
    /// to its subscribers.
    /// </summary>
    [DataContract]
    public abstract class SessionEvent : ECEvent
    {
        /// <summary>
        /// The application type of session events: typeof(<see cref="SessionEvent"/>).ToString().
        /// </summary>
        public static readonly string APPLICATION = typeof(SessionEvent).ToString();

        /// <summary>
        /// Gets the application type of session events.
        /// </summary>
        public override string Application
        {
            [DebuggerStepThrough]
            get { return APPLICATION; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionEvent"/> class.
        /// </summary>
        protected SessionEvent()
        {
        }
    }
}
