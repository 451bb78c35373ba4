/*
 * Builds one instance of every AUIEvent kind over a shared session, connection, display item,
 * selection, query builder, query list, extended parameters and typed key, and checks that no two
 * kinds share both application and event code. It then registers a recording hook for the first
 * kind's application and triggers that event. The raiser must get back the hook's return code, and
 * the hook must have seen the event exactly once, with the event as its argument. The hook is
 * registered through the static EventHookManager, so it is removed in a finally block and does not
 * outlive the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using Xunit;

namespace RENRALIO.Tests.AbstractUI
{
    /// <summary>
    /// The AUIEvent family raised and handled through the EventHookManager.
    /// </summary>
    public class UIEventTests
    {
        /// <summary>
        /// A hook that records what it receives and answers 100 plus the event code.
        /// </summary>
        private class RecordingHook : IEventHookHandler
        {
            /// <summary>
            /// One entry per callback, in arrival order: application, hook code and the argument
            /// object as passed.
            /// </summary>
            public readonly List<Tuple<string, int, object>> Received = new List<Tuple<string, int, object>>();

            /// <summary>
            /// The applications this hook is registered for; the test sets it to the raised event's
            /// application before registering.
            /// </summary>
            public string[] ApplicationTypes { get; set; }

            public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
            {
                Received.Add(Tuple.Create(application, hookCode, args));
                // Offsetting by 100 keeps the hook's answer distinct from the event code itself:
                // an event with code 5 comes back as 105.
                returnCode = 100 + hookCode;
                return true;
            }
        }

        /// <summary>
        /// An AUIEvent reaches a hook registered for its application with its application, its
        /// code and itself as argument, and the hook's code comes back to the raiser; no two kinds
        /// of AUIEvent share an application and code.
        /// </summary>
        [Fact]
        public void AnEventReachesItsHookAndNoTwoKindsShareACode()
        {
            ECSession session = SessionManager.CreateSession(false, null);
            // One connection is shared by every event below that takes one; the events only carry
            // it.
            RepositoryConnection connection = new RepositoryConnection(session, new RepositoryIdentifier("StandInRepository", "here", "Here", "", ""), "events");
            TestDisplayItem item = new TestDisplayItem("item");
            AUISelectionControlAdapter selection = new AUISelectionControlAdapter(new AUIDisplayItem[] { item });
            // Built over an empty schema array with no connection, since the query events below
            // only need a builder instance to refer to.
            AUIQueryBuilder builder = new AUIQueryBuilder(new ICCFWork[0]);
            List<ECQuery> queries = new List<ECQuery> { new ECQuery() };
            IExtendedParameters extended = ExtendedParameters.Create();
            ECTypedKey key = new ECTypedKey("test", "Widget", "1");

            AUIEvent[] kinds =
            {
                new KeySelectedEvent(session, "source", "hub", connection, key, item),
                new KeyCheckedEvent(session, "source", "hub", connection, key, item, false),
                new MapSelectedDisplayItemsEvent(session, "source", "hub", connection, new AUIDisplayItem[0], selection.SelectedDisplayItems),
                new PropertySelectionEvent(session, "source", "hub", connection, "Widget", "Name"),
                new KeyMultiSelectedPreviewEvent(session, "source", "hub", connection, selection, extended),
                new KeyMultiSelectedEvent(session, "source", "hub", connection, selection, true, true, extended),
                new ContentControlRefreshEvent(session, "source", "hub", connection, selection),
                new ContentControlEditSearchEvent(connection, item),
                new AddSearchResultsEvent(connection, "results", "search", queries, true, false, extended),
                new SearchResultsModifyEvent(connection, "results", "search", queries, extended),
                new UpdateSearchResultsEvent(connection, "results", "search", queries, extended),
                new SearchResultsRemoveEvent(connection, "results", "search", extended),
                new UpdateSearchQueriesEvent(connection, "results", "search", queries, extended),
                new QueryModifiedEvent(builder, connection),
                new QueryClearedEvent(builder),
                new QueryUpdateSummaryEvent(builder, "summary"),
                new QuerySelectedEvent(builder, connection, new List<ICCLan>()),
                new TreeNodeInsertEvent("new", "parent", connection),
                new TreeNodeDeleteEvent("node", connection),
                new TreeNodeUpdateEvent("node", false, true, connection),
                new TreeRefreshEvent(connection),
                new TreeNodeSelectEvent(connection, "node"),
                new TreeNodePreviewEditedEvent(connection, "node", "text", extended),
                new TreeNodeEditedEvent(connection, "node", "text", extended),
                new TreeNodeEditStartedEvent(connection, "node", extended),
                new TreeNodeDoubleClickEvent(connection, item)
            };
            // Joining application and code with "#" gives one key per kind. The distinct count
            // equals the array length only when every kind's pair differs from all the others.
            Assert.Equal(kinds.Length, kinds.Select(k => k.Application + "#" + k.EventCode).Distinct().Count());

            // The first kind, a KeySelectedEvent, is the one raised.
            AUIEvent raised = kinds[0];
            RecordingHook hook = new RecordingHook { ApplicationTypes = new[] { raised.Application } };
            EventHookManager.RegisterEventHook(hook);
            try
            {
                // The test expects the aggregated result of the trigger to be this hook's own
                // answer of 100 plus the event code.
                Assert.Equal(100 + raised.EventCode, raised.Trigger(true, EventHookManager.TriggerEventFlags.AggragateNonZero));
                // Single also fails if the hook was called more than once, so this checks a single
                // delivery as well as its contents.
                Assert.Equal(Tuple.Create(raised.Application, raised.EventCode, (object)raised), hook.Received.Single());
            }
            finally
            {
                EventHookManager.UnregisterEventHook(hook);
            }
        }
    }
}
