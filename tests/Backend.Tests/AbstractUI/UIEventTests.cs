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
    /// A4: the AUIEvent family raised and handled through the EventHookManager.
    /// </summary>
    public class UIEventTests
    {
        /// <summary>
        /// A hook that records what it receives and answers 100 plus the event code.
        /// </summary>
        private class RecordingHook : IEventHookHandler
        {
            public readonly List<Tuple<string, int, object>> Received = new List<Tuple<string, int, object>>();

            public string[] ApplicationTypes { get; set; }

            public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
            {
                Received.Add(Tuple.Create(application, hookCode, args));
                returnCode = 100 + hookCode;
                return true;
            }
        }

        /// <summary>
        /// An event kind with a reader of its data and the data its hook must see.
        /// </summary>
        private static Tuple<AUIEvent, Func<AUIEvent, object>, object> Kind(AUIEvent raised, Func<AUIEvent, object> data, object expected)
        {
            return Tuple.Create(raised, data, expected);
        }

        /// <summary>
        /// Every kind of AUIEvent reaches a hook registered for its application with its own
        /// application and code, itself as argument and its data; the hook's code comes back to
        /// the raiser, and no two kinds share an application and code.
        /// </summary>
        [Fact]
        public void EachKindReachesItsHookWithItsCodesAndData()
        {
            ECSession session = SessionManager.CreateSession(false, null);
            RepositoryConnection connection = new RepositoryConnection(session, new RepositoryIdentifier("StandInRepository", "here", "Here", "", ""), "events");
            TestDisplayItem item = new TestDisplayItem("item");
            AUISelectionControlAdapter selection = new AUISelectionControlAdapter(new AUIDisplayItem[] { item });
            AUIQueryBuilder builder = new AUIQueryBuilder(new ICCFWork[0]);
            List<ECQuery> queries = new List<ECQuery> { new ECQuery() };
            List<ICCLan> classes = new List<ICCLan>();
            IExtendedParameters extended = ExtendedParameters.Create();
            ECTypedKey key = new ECTypedKey("test", "Widget", "1");

            // Each kind with the data its hook must see.
            var kinds = new List<Tuple<AUIEvent, Func<AUIEvent, object>, object>>
            {
                Kind(new KeySelectedEvent(session, "source", "hub", connection, key, item), e => ((KeyEvent)e).TypedKey, key),
                Kind(new KeyCheckedEvent(session, "source", "hub", connection, key, item, false), e => ((KeyCheckedEvent)e).Checked, false),
                Kind(new MapSelectedDisplayItemsEvent(session, "source", "hub", connection, new AUIDisplayItem[0], selection.SelectedDisplayItems), e => ((MapSelectedDisplayItemsEvent)e).SelectedItems, selection.SelectedDisplayItems),
                Kind(new PropertySelectionEvent(session, "source", "hub", connection, "Widget", "Name"), e => ((PropertySelectionEvent)e).Accessor, "Name"),
                Kind(new KeyMultiSelectedPreviewEvent(session, "source", "hub", connection, selection, extended), e => ((MultiSelectedEvent)e).SelectionControl, selection),
                Kind(new KeyMultiSelectedEvent(session, "source", "hub", connection, selection, true, true, extended), e => ((KeyMultiSelectedEvent)e).SubSelectionInAQueue, true),
                Kind(new ContentControlRefreshEvent(session, "source", "hub", connection, selection), e => ((ContentControlRefreshEvent)e).SelectionControl, selection),
                Kind(new ContentControlEditSearchEvent(connection, item), e => ((ContentControlEditSearchEvent)e).DisplayItem, item),
                Kind(new AddSearchResultsEvent(connection, "results", "search", queries, true, false, extended), e => ((SearchResultsEvent)e).Queries, queries),
                Kind(new SearchResultsModifyEvent(connection, "results", "search", queries, extended), e => ((SearchResultsEvent)e).SearchId, "search"),
                Kind(new UpdateSearchResultsEvent(connection, "results", "search", queries, extended), e => ((SearchResultsEvent)e).ExtendedParameters, extended),
                Kind(new SearchResultsRemoveEvent(connection, "results", "search", extended), e => ((SearchResultsEvent)e).SourceId, "results"),
                Kind(new UpdateSearchQueriesEvent(connection, "results", "search", queries, extended), e => ((SearchResultsEvent)e).Queries, queries),
                Kind(new QueryModifiedEvent(builder, connection), e => ((QueryEvent)e).QueryBuilder, builder),
                Kind(new QueryClearedEvent(builder), e => ((QueryEvent)e).QueryBuilder, builder),
                Kind(new QueryUpdateSummaryEvent(builder, "summary"), e => ((QueryUpdateSummaryEvent)e).Summary, "summary"),
                Kind(new QuerySelectedEvent(builder, connection, classes), e => ((QuerySelectedEvent)e).Classes, classes),
                Kind(new TreeNodeInsertEvent("new", "parent", connection), e => ((TreeNodeInsertEvent)e).InsertLocation, TreeNodeInsertLocation.AtChildLevelLast),
                Kind(new TreeNodeDeleteEvent("node", connection), e => ((TreeNodeDeleteEvent)e).DeletedNode, "node"),
                Kind(new TreeNodeUpdateEvent("node", false, true, connection), e => ((TreeNodeUpdateEvent)e).RepopulateChildNodes, true),
                Kind(new TreeRefreshEvent(connection), e => e.Session, session),
                Kind(new TreeNodeSelectEvent(connection, "node"), e => ((TreeNodeSelectEvent)e).NodeToSelect, "node"),
                Kind(new TreeNodePreviewEditedEvent(connection, "node", "text", extended), e => ((TreeNodePreviewEditedEvent)e).Text, "text"),
                Kind(new TreeNodeEditedEvent(connection, "node", "text", extended), e => ((TreeNodeEditedEvent)e).Text, "text"),
                Kind(new TreeNodeEditStartedEvent(connection, "node", extended), e => ((TreeNodeEditStartedEvent)e).Node, "node"),
                Kind(new TreeNodeDoubleClickEvent(connection, item), e => ((TreeNodeDoubleClickEvent)e).SelectedItem, item),
            };

            Assert.Equal(kinds.Count, kinds.Select(k => k.Item1.Application + "#" + k.Item1.EventCode).Distinct().Count());

            RecordingHook hook = new RecordingHook { ApplicationTypes = kinds.Select(k => k.Item1.Application).Distinct().ToArray() };
            EventHookManager.RegisterEventHook(hook);
            try
            {
                foreach (var kind in kinds)
                {
                    AUIEvent raised = kind.Item1;
                    int answer = raised.Trigger(true, EventHookManager.TriggerEventFlags.AggragateNonZero);

                    Tuple<string, int, object> received = hook.Received.Last();
                    Assert.Equal(Tuple.Create(raised.Application, raised.EventCode, (object)raised), received);
                    Assert.Equal(kind.Item3, kind.Item2((AUIEvent)received.Item3));
                    Assert.Equal(100 + raised.EventCode, answer);
                }
                Assert.Equal(kinds.Count, hook.Received.Count);
            }
            finally
            {
                EventHookManager.UnregisterEventHook(hook);
            }
        }
    }
}
