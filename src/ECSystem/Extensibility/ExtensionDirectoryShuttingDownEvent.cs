using System.Diagnostics;

namespace RENRALIO.ECSystem.Extensibility
{
    /// <summary>
    /// Signals the "end of the world" as we know it for the <see cref="ExtensionDirectory"/><para/>
    /// When this event is fired, all extensions and assemblies will be unloaded..
    /// </summary>
    public class ExtensionDirectoryShuttingDownEvent : ExtensionDirectoryEvent
    {
        /// <summary>
        /// The event code for this event, 1.
        /// </summary>
        public const int EVENTCODE = 1;

        /// <summary>
        /// Gets the event code.
        /// </summary>
        /// <value>The event code.  This value is always one.</value>
        public override int EventCode
        {
            // The code must stay distinct from ExtensionDirectoryLoadedEvent.EVENTCODE (0),
            // because both share one application type.
            [DebuggerStepThrough]
            get { return EVENTCODE; }
        }
    }
}
