using RENRALIO.Collections;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Extensibility
{
    /// <summary>
    /// The base class for events that are triggered through the <see cref="EventHookManager"/>.
    /// </summary>
    [DataContract]
    public abstract class ECEvent : IExtendable
    {
        /// <summary>
        /// Storage for extended data attached to the event.
        /// </summary>
        private OptimizedDictionary<object> m_extendedData;

        /// <summary>
        /// Gets the application type that triggers the event.
        /// </summary>
        /// <value>The application type.</value>
        public abstract string Application
        {
            get;
        }

        /// <summary>
        /// Gets the event code.
        /// </summary>
        /// <value>The event code.</value>
        public abstract int EventCode
        {
            get;
        }

        /// <summary>
        /// Gets the accessor for adding and setting extended data values.
        /// </summary>
        /// <value>The accessor for adding and setting extended data values.</value>
        public IAddAndSetNamedValues<object> ExtendedDataValueSetter
        {
            // The setter accessor passes the field by reference, so the dictionary can be created
            // on first write. Events with no extended data then allocate nothing.
            [DebuggerStepThrough]
            get { return OptimizedDictionary<object>.GetToAddAndSetNamedValues(ref m_extendedData); }
        }

        /// <summary>
        /// Gets the accessor for reading and removing extended data values.
        /// </summary>
        /// <value>The accessor for reading and removing extended data values.</value>
        public IReadAndRemoveNamedValues<object> ExtendedData
        {
            // The field is passed by value here, so reading never allocates; a null field is
            // handed to OptimizedDictionary as is.
            [DebuggerStepThrough]
            get { return OptimizedDictionary<object>.GetToReadAndRemoveNamedValues(m_extendedData); }
        }

        /// <summary>
        /// Triggers this event.
        /// </summary>
        /// <param name="throwException">Indicates whether the event should throw exceptions thrown by registered event hooks.</param>
        public void Trigger(bool throwException)
        {
            // The flags are IgnoreReturnCode, so hook return values are discarded.
            EventHookManager.TriggerEvent(Application, EventCode, this, throwException);
        }

        /// <summary>
        /// Triggers this event.
        /// </summary>
        /// <param name="throwException">Indicates whether the event should throw exceptions thrown by registered event hooks.</param>
        /// <param name="flags">The event processing flags.</param>
        /// <returns>An integer value representing the processed status of the event.</returns>
        public int Trigger(bool throwException, EventHookManager.TriggerEventFlags flags)
        {
            // The flags decide how hook results are combined; see EventHookManager.TriggerEvent
            // for how the value is built.
            return EventHookManager.TriggerEvent(Application, EventCode, this, throwException, flags);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ECEvent"/> class.
        /// </summary>
        protected ECEvent()
        {
        }
    }
}
