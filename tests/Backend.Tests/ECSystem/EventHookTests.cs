/*
 * Checks the dispatch rules of EventHookManager with small hook classes that append their names to
 * the test instance's m_calls list, so the order of that list is the order of the callbacks. xUnit
 * creates a new instance of the class for each test, so m_application and m_calls start fresh
 * every time. Hooks are matched to events through their ApplicationTypes, which name m_application
 * by default. The tests cover priority order and duplicate registration, how TriggerEventFlags
 * combine return codes, exceptions thrown by hooks, and delayed hooks flushed by hand or by the
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using Xunit;

namespace RENRALIO.Tests.ECSystem
{
    /// <summary>
    /// EventHookManager hooks, flags and delayed hooks, and ECEvent.Trigger. Every test uses an
    /// application type of its own, so the hooks of other tests are never called.
    /// </summary>
    public class EventHookTests
    {
        /// <summary>
        /// A GUID makes the application type unique to this instance. Hooks still registered when a
        /// test ends remain in the process-wide manager but never match another test's events.
        /// </summary>
        private readonly string m_application = "EventHookTests." + Guid.NewGuid();
        /// <summary>
        /// Appended to by every RecordingHook of this instance, in the order their callbacks ran.
        /// </summary>
        private readonly List<string> m_calls = new List<string>();

        [Fact]
        public void HooksRunByPriorityUntilUnregistered()
        {
            RecordingHook low = new PriorityHook(this, "low", 500);
            RecordingHook plain = new RecordingHook(this, "plain");
            RecordingHook highFirst = new PriorityHook(this, "high first", 2000);
            RecordingHook highSecond = new PriorityHook(this, "high second", 2000);
            RecordingHook noTypes = new RecordingHook(this, "no types", new string[0]);
            // Registered as low 500, plain, high first 2000, high second 2000, then high first
            // again. Sorted by priority with plain at its default, that gives 2000, 2000, 1000,
            // 500.
            foreach (RecordingHook hook in new[] { low, plain, highFirst, highSecond, highFirst, noTypes })
            {
                EventHookManager.RegisterEventHook(hook);
            }

            TestEvent args = new TestEvent(m_application);
            // Trigger raises the event under TestEvent's Application and CODE and passes the event
            // object itself as the arguments, which LastArgs and LastCode confirm.
            args.Trigger(true);

            // Higher priority first, equal priorities in registration order, 1000 without IPriority;
            // a second registration and a hook without application types are not kept.
            Assert.Equal(new[] { "high first", "high second", "plain", "low" }, m_calls);
            Assert.Same(args, low.LastArgs);
            Assert.Equal(TestEvent.CODE, low.LastCode);
            // The count is taken per application type, and it matches the four names called.
            Assert.Equal(4, EventHookManager.GetAllEventHookHandlers(m_application).Count);

            m_calls.Clear();
            EventHookManager.UnregisterEventHook(highSecond);
            EventHookManager.UnregisterEventHook(plain);
            // The direct form of args.Trigger, with application and code given by hand.
            EventHookManager.TriggerEvent(m_application, TestEvent.CODE, args, true);
            Assert.Equal(new[] { "high first", "low" }, m_calls);

            // An application type without hooks gives an empty collection, not null.
            Assert.Empty(EventHookManager.GetAllEventHookHandlers("EventHookTests.NoHooks"));
        }

        [Fact]
        public void FlagsCombineTheReturnCodesOfHandlingHooks()
        {
            // None of these four has IPriority, so they run in registration order and seven is the
            // last handling hook to set a non-zero code.
            RecordingHook five = new RecordingHook(this, "five") { ReturnCode = 5 };
            RecordingHook zero = new RecordingHook(this, "zero") { ReturnCode = 0 };
            RecordingHook seven = new RecordingHook(this, "seven") { ReturnCode = 7 };
            RecordingHook unhandled = new RecordingHook(this, "unhandled") { ReturnCode = 9, Handles = false };
            EventHookManager.RegisterEventHook(five);
            EventHookManager.RegisterEventHook(zero);
            EventHookManager.RegisterEventHook(seven);
            EventHookManager.RegisterEventHook(unhandled);
            TestEvent args = new TestEvent(m_application);

            // The last non-zero code of a hook that handled the event; a hook that did not handle it does not count.
            Assert.Equal(7, args.Trigger(true, EventHookManager.TriggerEventFlags.AggragateNonZero));
            // Any zero code gives zero.
            Assert.Equal(0, args.Trigger(true, EventHookManager.TriggerEventFlags.AggragateZero));
            // IgnoreReturnCode gives 0 even though the hooks set codes.
            Assert.Equal(0, args.Trigger(true, EventHookManager.TriggerEventFlags.IgnoreReturnCode));

            EventHookManager.UnregisterEventHook(zero);
            // Without a zero code the seed 1 stays.
            Assert.Equal(1, args.Trigger(true, EventHookManager.TriggerEventFlags.AggragateZero));
            EventHookManager.UnregisterEventHook(five);
            EventHookManager.UnregisterEventHook(seven);
            // Only the non-handling hook is left; its 9 does not count, so AggragateNonZero
            // returns 0.
            Assert.Equal(0, args.Trigger(true, EventHookManager.TriggerEventFlags.AggragateNonZero));
        }

        [Fact]
        public void AFailingHookStopsTheEventOnlyWhenAskedTo()
        {
            // Priority 2000 puts the failing hook before after, which has no priority of its own.
            RecordingHook failing = new PriorityHook(this, "failing", 2000) { Failure = new InvalidOperationException("hook failed") };
            RecordingHook after = new RecordingHook(this, "after");
            EventHookManager.RegisterEventHook(failing);
            EventHookManager.RegisterEventHook(after);

            // With true the exception escapes Trigger and the hook after the failing one is never
            // called.
            Assert.Throws<InvalidOperationException>(() => new TestEvent(m_application).Trigger(true));
            Assert.Equal(new[] { "failing" }, m_calls);

            m_calls.Clear();
            // With false no exception reaches the caller and the remaining hook still runs.
            new TestEvent(m_application).Trigger(false);
            Assert.Equal(new[] { "failing", "after" }, m_calls);
        }

        [Fact]
        public void DelayedHooksGetTheLatestArgumentsOfEachEventOnce()
        {
            RecordingHook immediate = new RecordingHook(this, "immediate");
            DelayedHook delayed = new DelayedHook(m_application);
            EventHookManager.RegisterEventHook(immediate);
            // Delayed hooks are registered through their own method and are not called from
            // TriggerEvent itself.
            EventHookManager.RegisterDelayedEventHook(delayed);
            try
            {
                // Code 1 is raised twice and code 2 once, so the flush should deliver two calls,
                // with "second" replacing "first" for code 1.
                EventHookManager.TriggerEvent(m_application, 1, "first", true);
                EventHookManager.TriggerEvent(m_application, 1, "second", true);
                EventHookManager.TriggerEvent(m_application, 2, "other code", true);

                // The immediate hook runs on each of the three triggers, before any flush.
                Assert.Equal(new[] { "immediate", "immediate", "immediate" }, m_calls);
                Assert.Empty(delayed.Calls);

                EventHookManager.TriggerPendingDelayedEvents();
                // Sorted so the check does not depend on the order in which pending events are
                // flushed.
                delayed.Calls.Sort(StringComparer.Ordinal);
                Assert.Equal(new[] { "1:second", "2:other code" }, delayed.Calls);

                // Nothing is left for the next flush.
                EventHookManager.TriggerPendingDelayedEvents();
                // The second flush found nothing pending, so the count stays at two.
                Assert.Equal(2, delayed.Calls.Count);
            }
            finally
            {
                // Unregistering in finally keeps a failing assertion from leaving the delayed hook
                // in the shared manager.
                EventHookManager.UnregisterDelayedEventHook(delayed);
            }

            EventHookManager.TriggerEvent(m_application, 3, "unregistered", true);
            EventHookManager.TriggerPendingDelayedEvents();
            // An event raised after unregistering reaches no delayed hook, so the count stays at
            // two.
            Assert.Equal(2, delayed.Calls.Count);
        }

        [Fact]
        public void TheTimerDispatchesDelayedEventsWhileMessagesArePumped()
        {
            // The WinForms timer needs a display: run under xvfb-run.
            DelayedHook delayed = new DelayedHook(m_application);
            EventHookManager.RegisterDelayedEventHook(delayed);
            try
            {
                EventHookManager.TriggerEvent(m_application, 4, "timed", true);

                // No explicit flush here: the timer's tick is handled only while messages are
                // pumped, so the loop pumps every 20 ms until the call arrives or five seconds
                // pass.
                Stopwatch watch = Stopwatch.StartNew();
                while (delayed.Calls.Count == 0 && watch.ElapsedMilliseconds < 5000)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }

                // The single pending event is delivered once, with its code and arguments.
                Assert.Equal(new[] { "4:timed" }, delayed.Calls);
            }
            finally
            {
                EventHookManager.UnregisterDelayedEventHook(delayed);
            }
        }

        /// <summary>
        /// Records each call and answers with the set ReturnCode and Handles. When Failure is set
        /// it throws before returnCode is written.
        /// </summary>
        private class RecordingHook : IEventHookHandler
        {
            private readonly EventHookTests m_test;
            private readonly string m_name;
            private readonly string[] m_applicationTypes;

            /// <summary>
            /// By default the hook listens only to the owning test's application type.
            /// </summary>
            public RecordingHook(EventHookTests test, string name)
                : this(test, name, new[] { test.m_application })
            {
            }

            public RecordingHook(EventHookTests test, string name, string[] applicationTypes)
            {
                m_test = test;
                m_name = name;
                m_applicationTypes = applicationTypes;
                // Hooks handle events by default. Setting Handles to false lets a test check that
                // an unhandled call's code is ignored.
                Handles = true;
            }

            public int ReturnCode { get; set; }

            public bool Handles { get; set; }

            public Exception Failure { get; set; }

            public object LastArgs { get; private set; }

            public int LastCode { get; private set; }

            public string[] ApplicationTypes
            {
                get { return m_applicationTypes; }
            }

            public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
            {
                // The name is recorded before any throw, so a failing hook still shows in m_calls.
                m_test.m_calls.Add(m_name);
                LastArgs = args;
                LastCode = hookCode;
                if (Failure != null)
                {
                    throw Failure;
                }
                returnCode = ReturnCode;
                return Handles;
            }
        }

        /// <summary>
        /// Adds IPriority so the manager orders this hook by the given value.
        /// </summary>
        private class PriorityHook : RecordingHook, IPriority
        {
            public PriorityHook(EventHookTests test, string name, int priority)
                : base(test, name)
            {
                Priority = priority;
            }

            public int Priority { get; private set; }
        }

        /// <summary>
        /// Logs each delayed call as code:args and reports it as handled.
        /// </summary>
        private class DelayedHook : IDelayedEventHookHandler
        {
            private readonly string m_application;

            public DelayedHook(string application)
            {
                m_application = application;
                Calls = new List<string>();
            }

            public List<string> Calls { get; private set; }

            public ICollection<string> DelayedApplicationTypes
            {
                // A new one-element array on every read, naming only the application type given at
                // construction.
                get { return new[] { m_application }; }
            }

            public bool DelayedEventCallback(string application, int hookCode, object args)
            {
                Calls.Add(hookCode + ":" + args);
                return true;
            }
        }

        /// <summary>
        /// A minimal ECEvent: Trigger raises CODE 42 under the application type given to the
        /// constructor.
        /// </summary>
        private class TestEvent : ECEvent
        {
            public const int CODE = 42;

            private readonly string m_application;

            public TestEvent(string application)
            {
                m_application = application;
            }

            public override string Application
            {
                get { return m_application; }
            }

            public override int EventCode
            {
                get { return CODE; }
            }
        }
    }
}
