using System;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Extensibility;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Base of the instance change events: carries the arguments of the change and additional
    /// parameters for the listeners, under the application all three share.
    /// </summary>
    /// <typeparam name="TArguments">The type of the arguments of the event.</typeparam>
    public abstract class BaseInstanceChangeEvent<TArguments> : ECEvent
    {
        private int m_eventCode;
        private TArguments m_arguments;
        private IExtendedParameters m_extendedParameters;

        /// <summary>
        /// Creates the event.
        /// </summary>
        /// <param name="eventCode">The event code of the event.</param>
        /// <param name="arguments">The arguments of the change.</param>
        /// <param name="extendedParameters">Additional parameters for the listeners; may be null.</param>
        protected BaseInstanceChangeEvent(int eventCode, TArguments arguments, IExtendedParameters extendedParameters)
        {
            m_eventCode = eventCode;
            m_arguments = arguments;
            m_extendedParameters = extendedParameters;
        }

        /// <summary>
        /// The application of the instance change events.
        /// </summary>
        public override string Application
        {
            get { return InstanceChangedEvent.APPLICATION; }
        }

        /// <summary>
        /// The event code of this event.
        /// </summary>
        public override int EventCode
        {
            get { return m_eventCode; }
        }

        /// <summary>
        /// The arguments of the change.
        /// </summary>
        public TArguments Arguments
        {
            get { return m_arguments; }
        }

        /// <summary>
        /// Additional parameters for the listeners; may be null.
        /// </summary>
        public IExtendedParameters ExtendedParameters
        {
            get { return m_extendedParameters; }
        }
    }

    /// <summary>
    /// Raised after instances or relationships of a repository changed; carries the change records
    /// gathered by the <see cref="InstanceChangeEventManager"/>.
    /// </summary>
    /// <remarks>
    /// The three instance change events share one application, <see cref="APPLICATION"/>, and are
    /// told apart by their event codes, the values of <see cref="InstanceChangedEventCode"/>.
    /// </remarks>
    public class InstanceChangedEvent : BaseInstanceChangeEvent<InstanceChangedEventArguments>
    {
        /// <summary>
        /// The application of the instance change events.
        /// </summary>
        [CLSCompliant(false)]
        public static readonly string APPLICATION = typeof(InstanceChangedEvent).FullName;

        /// <summary>
        /// The event code of this event.
        /// </summary>
        [CLSCompliant(false)]
        public const int EVENTCODE = (int)InstanceChangedEventCode.InstanceChanged;

        /// <summary>
        /// Creates the event.
        /// </summary>
        /// <param name="arguments">The connection and the change records.</param>
        /// <param name="extendedParameters">Additional parameters for the listeners; may be null.</param>
        public InstanceChangedEvent(InstanceChangedEventArguments arguments, IExtendedParameters extendedParameters)
            : base(EVENTCODE, arguments, extendedParameters)
        {
        }
    }

    /// <summary>
    /// Raised while an instance or relationship is being changed, before the change is recorded;
    /// carries the record of the change and the previous state of the instance.
    /// </summary>
    public class InstanceChangingEvent : BaseInstanceChangeEvent<InstanceChangingEventArguments>
    {
        /// <summary>
        /// The event code of this event.
        /// </summary>
        [CLSCompliant(false)]
        public const int EVENTCODE = (int)InstanceChangedEventCode.InstanceChanging;

        /// <summary>
        /// Creates the event.
        /// </summary>
        /// <param name="arguments">The connection, the change record and the previous state.</param>
        /// <param name="extendedParameters">Additional parameters for the listeners; may be null.</param>
        public InstanceChangingEvent(InstanceChangingEventArguments arguments, IExtendedParameters extendedParameters)
            : base(EVENTCODE, arguments, extendedParameters)
        {
        }
    }

    /// <summary>
    /// Raised before an instance or relationship is changed so that listeners can look at the
    /// change and mark it through the arguments, which the raiser reads back afterwards.
    /// </summary>
    public class InstanceChangePreviewEvent : BaseInstanceChangeEvent<InstanceChangePreviewEventArguments>
    {
        /// <summary>
        /// The event code of this event.
        /// </summary>
        [CLSCompliant(false)]
        public const int EVENTCODE = (int)InstanceChangedEventCode.InstanceChangePreview;

        /// <summary>
        /// Creates the event.
        /// </summary>
        /// <param name="arguments">The connection and the change record being previewed.</param>
        /// <param name="extendedParameters">Additional parameters for the listeners; may be null.</param>
        public InstanceChangePreviewEvent(InstanceChangePreviewEventArguments arguments, IExtendedParameters extendedParameters)
            : base(EVENTCODE, arguments, extendedParameters)
        {
        }
    }
}
