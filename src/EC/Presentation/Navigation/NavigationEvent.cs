using System;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.Exceptions;
using RENRALIO.EC.Plugin;

namespace RENRALIO.EC.Presentation.Navigation
{
    /// <summary>
    /// A base class for <see cref="NavigationEvent"/>s 
    /// that are to be raised by instances of the <see cref="NavigationParticipant"/> class.
    /// </summary>
    /// <remarks>
    /// The <see cref="Application"/> property for all <see cref="NavigationEvent"/>s that are raised by instances
    /// of the <see cref="NavigationParticipant"/> is the same (<see cref="APPLICATION"/>).
    /// </remarks>
    public abstract class NavigationEvent : ECEvent
    {
        /// <summary>
        /// Prevents external creation of new instances.
        /// </summary>
        protected NavigationEvent()
            : base() 
        {
        }

        /// <summary>
        /// Gets the name of the application that is the target of this event.  
        /// </summary>
        /// <value>
        /// The name of the application that is the target of this event.  
        /// For all <see cref="NavigationEvent"/>s that are published by instances of the 
        /// <see cref="NavigationParticipant"/>, this value is the same (<see cref="APPLICATION"/>).
        /// </value>
        public override string Application
        {
            // The value is fixed per type rather than per instance, so every event from this
            // family shares one application name and is told apart only by its event code.
            get { return APPLICATION; }
        }

        /// <summary>
        /// The target application of all <see cref="NavigationEvent"/>s that 
        /// are published by instances of the <see cref="NavigationParticipant"/>.
        /// </summary>
        [CLSCompliant(false)]
        public static readonly string APPLICATION = typeof(NavigationEvent).FullName;
    }
}
