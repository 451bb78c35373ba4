using RENRALIO.Collections;
using System.Diagnostics;

namespace RENRALIO.ECSystem.Extensibility
{
    /// <summary>
    /// The base <see cref="ECEvent"/> that describes an event in the lifetime of the <see cref="ExtensionDirectory"/>.
    /// </summary>
    public abstract class ExtensionDirectoryEvent : ECEvent
    {
        /// <summary>
        /// The application type for the <see cref="ExtensionDirectory"/>.  
        /// typeof(<see cref="ExtensionDirectoryEvent"/>).ToString().
        /// </summary>
        public static readonly string APPLICATION = typeof(ExtensionDirectoryEvent).ToString();

        /// <summary>
        /// Accessor for the <see cref="ECEvent.Application"/>.
        /// </summary>
        /// <value>The <c>Application</c> from the base <see cref="ECEvent"/>.</value>
        public override string Application
        {
            // All directory events share this application type, so hooks registered for it receive
            // both loaded and shutting-down events and must tell them apart by EventCode.
            [DebuggerStepThrough]
            get { return APPLICATION; }
        }

        /// <summary>
        /// The base <see cref="ECEvent"/> that describes an event in the lifetime of the <see cref="ExtensionDirectory"/>.
        /// </summary>
        protected ExtensionDirectoryEvent()
        {
        }
    }
}
