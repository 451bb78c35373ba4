using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Logging;

namespace RENRALIO.ECSystem.Extensibility
{
    /// <summary>
    /// Manages the relationship between ECSystem events and event hooks.
    /// </summary>
    public static class EventHookManager
    {
        /// <summary>
        /// IEventHookHandler hooks available.
        /// </summary>
        private static IDictionary<string, IList<IEventHookHandler>> m_handlers;

        /// <summary>
        /// IDelayedEventHookHandler hooks available
        /// </summary>
        private static IDictionary<string, IList<IDelayedEventHookHandler>> m_delayedEventHooks;

        /// <summary>
        /// Timer for reducing the number of calls to IDelayedEventHookHandler hooks.
        /// </summary>
        private static Timer m_delayedEventHookTimer;

        /// <summary>
        /// Storage of event parameters for the next Flush of delayed events.
        /// Keyed by the application type, the event code and the repository connection ID of the event arguments.
        /// </summary>
        private static IDictionary<string, EventOptions> m_delayedEvents;

        /// <summary>
        /// Represents flags for controlling event processing.
        /// </summary>
        public enum TriggerEventFlags
        {
            /// <summary>
            /// Ignore return codes from the registered event hooks.
            /// </summary>
            IgnoreReturnCode = 0,

            /// <summary>
            /// The trigger returns the non zero value returned from the registered event hooks.
            /// </summary>
            AggragateNonZero = 1,

            /// <summary>
            /// The trigger accumulates results from the registered event hooks.
            /// If any registered event hook returns a zero value then the returned trigger value will be zero.
            /// </summary>
            AggragateZero = 2
        }

        /// <summary>
        /// Instantiates the event manager and sets up the delayed hook timer.
        /// </summary>
        static EventHookManager()
        {
            // These collections are plain Dictionary and List instances with no locking.
            // Registration, triggering and the Windows Forms timer are all expected to run on one
            // UI thread.
            m_handlers = new Dictionary<string, IList<IEventHookHandler>>();
            m_delayedEventHooks = new Dictionary<string, IList<IDelayedEventHookHandler>>();
            m_delayedEventHookTimer = new Timer();
            m_delayedEvents = new Dictionary<string, EventOptions>();
            // Triggers arriving within 100 ms of each other are batched into a single delayed
            // dispatch. A Windows Forms timer only ticks while the owning thread pumps messages.
            m_delayedEventHookTimer.Interval = 100; // 100ms interval
            m_delayedEventHookTimer.Tick += new EventHandler(DelayedEventHookHandler);
        }

        #region registration

        /// <summary>
        /// Registers an <see cref="IEventHookHandler"/> for event processing.
        /// </summary>
        /// <param name="eventHookHandler">The intance to register.
        /// If <paramref name="eventHookHandler"/> is <c>null</c> then no action is taken.</param>
        public static void RegisterEventHook(IEventHookHandler eventHookHandler)
        {
            if (eventHookHandler != null)
            {
                RegisterEventHookHandler(
                    eventHookHandler,
                    m_handlers,
                    eventHookHandler.ApplicationTypes);
            }
        }

        /// <summary>
        /// Unregisters an <see cref="IEventHookHandler"/> for event processing.
        /// </summary>
        /// <param name="eventHookHandler">The intsance to unregister.
        /// If <paramref name="eventHookHandler"/> is <c>null</c> then no action is taken.</param>
        public static void UnregisterEventHook(IEventHookHandler eventHookHandler)
        {
            if (eventHookHandler != null)
            {
                UnregisterEventHookHandler(
                    eventHookHandler,
                    m_handlers,
                    eventHookHandler.ApplicationTypes);
            }
        }

        /// <summary>
        /// Registers an <see cref="IDelayedEventHookHandler"/> for event callback.
        /// </summary>
        /// <param name="delayedEventHookHandler">The intance to register.
        /// If <paramref name="delayedEventHookHandler"/> is <c>null</c> then no action is taken.</param>
        public static void RegisterDelayedEventHook(IDelayedEventHookHandler delayedEventHookHandler)
        {
            if (delayedEventHookHandler != null)
            {
                RegisterEventHookHandler(
                    delayedEventHookHandler,
                    m_delayedEventHooks,
                    delayedEventHookHandler.DelayedApplicationTypes);
            }
        }

        /// <summary>
        /// Unregisters an <see cref="IDelayedEventHookHandler"/> for event callback.
        /// </summary>
        /// <param name="delayedEventHookHandler">The intsance to unregister.
        /// If <paramref name="delayedEventHookHandler"/> is <c>null</c> then no action is taken.</param>
        public static void UnregisterDelayedEventHook(IDelayedEventHookHandler delayedEventHookHandler)
        {
            if (delayedEventHookHandler != null)
            {
                UnregisterEventHookHandler(
                    delayedEventHookHandler,
                    m_delayedEventHooks,
                    delayedEventHookHandler.DelayedApplicationTypes);
            }
        }

        /// <summary>
        /// Helper for registering <see cref="IEventHookHandler"/>/<see cref="IDelayedEventHookHandler"/> callbacks.
        /// </summary>
        /// <typeparam name="T"><see cref="IEventHookHandler"/> or <see cref="IDelayedEventHookHandler"/></typeparam>
        /// <param name="eventHookHandler">The intance to register.
        /// If <paramref name="eventHookHandler"/> is <c>null</c> then no action is taken.</param>
        /// <param name="handlers">Where to register the <paramref name="eventHookHandler"/>.</param>
        /// <param name="applicationTypes">The supported application types for <paramref name="eventHookHandler"/>.</param>
        private static void RegisterEventHookHandler<T>(
            T eventHookHandler,
            IDictionary<string, IList<T>> handlers,
            ICollection<string> applicationTypes)
        {
            if (eventHookHandler == null)
            {
                return;
            }

            // A hook with no application types could never be found by TriggerEvent, so it is
            // dropped with a warning rather than stored.
            if (applicationTypes == null || applicationTypes.Count == 0)
            {
                string msg = "EventHookManager.RegisterEventHook will not register the hook because its supported application types are null or empty";
                Logger.Instance.warning(msg);
                return;
            }

            // Hooks without IPriority get 1000. Within each list, higher priority runs first.
            int hookPriority = GetPriority(eventHookHandler);

            foreach (string type in applicationTypes)
            {
                IList<T> eventHandlers = null;
                if (!handlers.TryGetValue(type, out eventHandlers))
                {
                    eventHandlers = new List<T>();
                    handlers[type] = eventHandlers;
                }

                // Registering the same instance twice has no effect for a given application type.
                if (!eventHandlers.Contains(eventHookHandler))
                {
                    // Insert the <T> based on priority
                    bool inserted = false;
                    // The list is scanned from the end to find the last hook with priority greater
                    // than or equal to the new one, and the new hook goes right after it. Equal
                    // priorities therefore keep registration order. For example, with priorities
                    // [2000, 1000] a new hook of 1000 lands at index 2, and one of 1500 lands at
                    // index 1.
                    for (int i = (eventHandlers.Count - 1); i >= 0; --i)
                    {
                        if (GetPriority(eventHandlers[i]) >= hookPriority)
                        {
                            eventHandlers.Insert(i + 1, eventHookHandler);     // hook is after the found item
                            inserted = true;
                            break;
                        }
                    } // end for

                    if (!inserted)
                    {
                        // No existing hook has a priority at least this high, so this hook becomes
                        // the first to run.
                        eventHandlers.Insert(0, eventHookHandler);    // hook is at beginning of list
                    }

                    if (Logger.Instance.isSeverityEnabled(SEVERITY.DEBUG))
                    {
                        Logger.Instance.debug(
                            string.Format(CultureInfo.InvariantCulture,
                                "Registered {0} {1}:{2} to handle events in the namespace {3}",
                                typeof(T).Name,
                                eventHookHandler.GetType().AssemblyQualifiedName,
                                eventHookHandler.GetType().FullName,
                                type));
                    }
                }
            } // end foreach
        }

        /// <summary>
        /// Helper for unregistering <see cref="IEventHookHandler"/>/<see cref="IDelayedEventHookHandler"/> callbacks.
        /// </summary>
        /// <typeparam name="T"><see cref="IEventHookHandler"/> or <see cref="IDelayedEventHookHandler"/></typeparam>
        /// <param name="eventHookHandler">The intance to unregister.
        /// If <paramref name="eventHookHandler"/> is <c>null</c> then no action is taken.</param>
        /// <param name="handlers">Where to unregister the <paramref name="eventHookHandler"/>.</param>
        /// <param name="applicationTypes">The supported application types for <paramref name="eventHookHandler"/>.</param>
        private static void UnregisterEventHookHandler<T>(
            T eventHookHandler,
            IDictionary<string, IList<T>> handlers,
            ICollection<string> applicationTypes)
        {
            // Unlike registration, a null application type collection is silently ignored here.
            // Types with no list are skipped, and emptied lists stay in the dictionary.
            if (eventHookHandler == null || applicationTypes == null)
            {
                return;
            }

            foreach (string type in applicationTypes)
            {
                IList<T> eventHandlers = null;
                if (handlers.TryGetValue(type, out eventHandlers))
                {
                    eventHandlers.Remove(eventHookHandler);
                }
            }
        }
        
        /// <summary>
        /// Helper method to get the priority of the <see cref="IEventHookHandler"/>/<see cref="IDelayedEventHookHandler"/> being registered.
        /// </summary>
        /// <param name="eventHookHandler">The handler to get the priority from.</param>
        /// <returns>The priority of the <see cref="IEventHookHandler"/>/<see cref="IDelayedEventHookHandler"/> being registered.
        /// 1000 is returned if the handler does not support <see cref="IPriority"/>.</returns>
        private static int GetPriority(object eventHookHandler)
        {
            IPriority priority = eventHookHandler as IPriority;
            if (priority == null)
            {
                return 1000;
            }

            return priority.Priority;
        }

        /// <summary>
        /// Helper method for getting all <see cref="IEventHookHandler"/>s/<see cref="IDelayedEventHookHandler"/>s for an appType.
        /// </summary>
        /// <typeparam name="T"><see cref="IEventHookHandler"/> or <see cref="IDelayedEventHookHandler"/></typeparam>
        /// <param name="handlers">Dictionary of available <typeparamref name="T"/> callbacks.</param>
        /// <param name="appType">The appType to get the <typeparamref name="T"/> for.</param>
        /// <returns>A read only <see cref="IList{T}"/> of all <typeparamref name="T"/>s for the specified <paramref name="appType"/>.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="appType"/> is <c>null</c>.
        /// </exception>
        /// <remarks>If there are no <typeparamref name="T"/>s for the provided <paramref name="appType"/> then an empty
        /// list is returned.</remarks>
        private static IList<T> GetAllEventHookHandlers<T>(IDictionary<string, IList<T>> handlers, string appType)
        {
            if (appType == null)
            {
                throw new ArgumentNullException("appType");
            }

            IList<T> eventHandlers;
            if (handlers.TryGetValue(appType, out eventHandlers) && (eventHandlers != null))
            {
                // The wrapper exposes the live list read-only. Because it may wrap the live list,
                // hooks that register or unregister while it is being iterated can change what the
                // iteration sees.
                return new ReadOnlyWrapper<T>(eventHandlers);
            }

            return new List<T>();
        }
        #endregion

        /// <summary>
        /// Accessor for the currently registered <see cref="IEventHookHandler">IEventHookHandlers</see>.
        /// </summary>
        /// <param name="appType">The appType to get the <see cref="IEventHookHandler"/> for.</param>
        /// <returns>A readonly <see cref="IList{IEventHookHandler}"/> of all <see cref="IEventHookHandler"/>s for the specified <paramref name="appType"/>.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="appType"/> is <c>null</c>.
        /// </exception>
        /// <remarks>If there are no <see cref="IEventHookHandler"/>s for the provided <paramref name="appType"/> then an empty
        /// list is returned.</remarks>
        public static IList<IEventHookHandler> GetAllEventHookHandlers(string appType)
        {
            return GetAllEventHookHandlers(m_handlers, appType);
        }

        /// <summary>
        /// Triggers an <see cref="ECEvent"/>.
        /// </summary>
        /// <param name="appType">The application type that triggers the event.</param>
        /// <param name="eventCode">The event code of the event.</param>
        /// <param name="args">The argment object for the event.</param>
        /// <param name="throwException">Indicates whether the event should throw exceptions thrown by registered event hooks.
        /// Typically this value is true to prevent the event from being snarfed.</param>
        /// <remarks>
        /// <para>This method is equivalent to <c>TriggerEvent(appName, eventCode, args, throwException, TriggerEventFlags.IgnoreReturnCode);</c>.</para>
        /// </remarks>
        public static void TriggerEvent(string appType, int eventCode, object args, bool throwException)
        {
            TriggerEvent(appType, eventCode, args, throwException, EventHookManager.TriggerEventFlags.IgnoreReturnCode);
        }

        /// <summary>
        ///  Triggers an <see cref="ECEvent"/>.
        /// </summary>
        /// <param name="appType">The application type that triggers the event.</param>
        /// <param name="eventCode">The event code of the event.</param>
        /// <param name="args">The argment object for the event.</param>
        /// <param name="throwException">Indicates whether the event should throw exceptions thrown by registered event hooks.
        /// Typically this value is true to prevent the event from being snarfed.</param>
        /// <param name="flags">The event processing flages.  See <see cref="TriggerEventFlags"/> for more details.</param>
        /// <returns>An integer value representing the processed status of the event.</returns>
        public static int TriggerEvent(string appType, int eventCode, object args, bool throwException, TriggerEventFlags flags)
        {
            if (appType == null)
            {
                throw new ArgumentNullException("appType");
            }

            IList<IDelayedEventHookHandler> delayedEventHandlers = null;
            // Delayed hooks are only recorded here and called later from the timer tick. The
            // immediate hooks below still run synchronously.
            if (m_delayedEventHooks.TryGetValue(appType, out delayedEventHandlers) && (delayedEventHandlers.Count > 0))
            {
                RepositoryConnectionEvent eventArgs = args as RepositoryConnectionEvent;
                string connectionID = eventArgs != null && eventArgs.RepositoryConnection != null
                                          ? eventArgs.RepositoryConnection.ConnectionID
                                          : string.Empty;
                
                // The key concatenates the application type, event code and connection ID.
                // Repeated triggers with the same key within one batch keep only the latest
                // arguments, so delayed hooks see each key at most once per tick. Because the
                // parts are concatenated without a separator, different part combinations can
                // produce the same key.
                m_delayedEvents[appType + eventCode + connectionID] = new EventOptions(
                    appType,
                    eventCode,
                    args,
                    throwException,
                    flags);

                // Start the delayed event hook timer
                m_delayedEventHookTimer.Start();
            }

            // Use IEventHookHandlers
            int result = ((flags == TriggerEventFlags.AggragateZero) ? 1 : 0);
            // The result starts at 1 for AggragateZero and 0 otherwise. Each hook receives this
            // seed through hookResult, not the accumulated result.
            int processedResult = result;
            IList<IEventHookHandler> eventHandlers = GetAllEventHookHandlers(m_handlers, appType);
            for (int i = 0; i < eventHandlers.Count; i++)
            {
                try
                {
                    int hookResult = processedResult;
                    if (eventHandlers[i].EventCallback(appType, eventCode, args, ref hookResult))
                    {
                        // A hook result counts only if its zero or non-zero status differs from
                        // the seed. Under AggragateNonZero the last non-zero result wins. Under
                        // AggragateZero any zero result makes the return value zero, for example
                        // seed 1 with hook results 5, 0, 3 gives 0.
                        if ((hookResult == 0 ? 0 : 1) != processedResult)
                        {
                            result = hookResult;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string errorMessage = EventToString(appType, eventCode, args, throwException, flags);
                    Logger.Instance.error(string.Format(CultureInfo.InvariantCulture,
                        "Caught exception from Hook {0} during handling of event {1}\n{2}", eventHandlers[i].ToString(),
                        errorMessage, ex.ToString()));
                    // When throwException is true, remaining hooks are skipped and the delayed
                    // event that may already have been queued above is still dispatched later.
                    // When it is false, the failure is only logged.
                    if (throwException)
                    {
                        // NOTE: Build should not break here, there is a FxCop rule to rethrow exceptions
                        //       with preserveStackLocation (even though the exception is still preserved in
                        //       the InnerException in that case...)
                        throw;
                    }
                }
            }

            // IgnoreReturnCode always returns 0, whatever the hooks reported.
            return (flags == 0 ? 0: result);
        }

        /// <summary>
        /// Flushes queued delayed events synchronously without waiting for the timer, for example
        /// before shutdown.
        /// </summary>
        public static void TriggerPendingDelayedEvents()
        {
            DelayedEventHookHandler(null, null);
        }

        /// <summary>
        /// Timer call callback for dispatching delayed events.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private static void DelayedEventHookHandler(object sender, EventArgs e)
        {
            // The timer is stopped first so that one batch is dispatched once; triggers raised
            // during dispatch restart it for a new batch.
            m_delayedEventHookTimer.Stop();
            
            //a copy is dispatched, m_delayedEvents may be modified during dispatching events
            List<EventOptions> copy = new List<EventOptions>(m_delayedEvents.Values);
            // Clearing before dispatch means events triggered by the hooks themselves are queued
            // for the next tick and not lost or re-run.
            m_delayedEvents.Clear();

            foreach (EventOptions eventOptions in copy)
            {
                IList<IDelayedEventHookHandler> eventHandlers = GetAllEventHookHandlers(
                    m_delayedEventHooks,
                    eventOptions.ApplicationType);
                for (int i = 0; i < eventHandlers.Count; i++)
                {
                    try
                    {
                        eventHandlers[i].DelayedEventCallback(eventOptions.ApplicationType, eventOptions.EventCode, eventOptions.Arguments);
                    }
                    catch (Exception ex)
                    {
                        string errorMessage = EventToString(
                            eventOptions.ApplicationType, 
                            eventOptions.EventCode, 
                            eventOptions.Arguments, 
                            eventOptions.ThrowException, 
                            eventOptions.Flags);
                        Logger.Instance.error(string.Format(CultureInfo.InvariantCulture,
                            "Caught exception from Hook {0} during handling of event {1}\n{2}",
                            eventHandlers[i].ToString(), errorMessage, ex.ToString()));
                        // Rethrowing here abandons the rest of the copied batch, and those events
                        // are not requeued because the dictionary was already cleared.
                        if (eventOptions.ThrowException)
                        {
                            // NOTE: Build should not break here, 
                            // there is a FxCop rule to rethrow exceptions with preserveStackLocation (even though the exception is still preserved in the InnerException in that case...) 
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A helper function that helps with producing readable text dump
        /// of an event
        /// </summary>
        /// <param name="appType">Application type</param>
        /// <param name="eventCode">Event code</param>
        /// <param name="args">Event parameter</param>
        /// <param name="throwException">Event throws flag</param>
        /// <param name="flags">Event flags</param>
        /// <returns>Text with event information</returns>
        public static string EventToString(
            string appType,
            int eventCode,
            object args,
            bool throwException,
            TriggerEventFlags flags)
        {
            return String.Format(
                CultureInfo.InvariantCulture,
                "Event {0}:{1} (throwsException={2}, flags={3}, args={4}",
                appType,
                eventCode,
                throwException,
                flags,
                args);
        }
    }

    /// <summary>
    /// Used internally for managing delayed events.
    /// </summary>
    internal class EventOptions
    {
        #region Constructor


        /// <summary>
        /// This is an immutable snapshot of a TriggerEvent call, stored until the delayed flush.
        /// </summary>
        public EventOptions(string appType, int eventCode, object args, bool throwException, EventHookManager.TriggerEventFlags flags)
        {
            ApplicationType = appType;
            EventCode = eventCode;
            Arguments = args;
            ThrowException = throwException;
            Flags = flags;
        }
        #endregion
        #region Public Properties
        
        public string ApplicationType { get; private set; }

        public int EventCode { get; private set; }

        public object Arguments { get; private set; }

        public bool ThrowException { get; private set; }

        public EventHookManager.TriggerEventFlags Flags { get; private set; }
        #endregion
    }
}
