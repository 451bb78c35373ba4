/*
 * Checks instance change events both on a real commit and on an InstanceChangeEventManager driven
 * by hand, capturing each raised event with a recorder registered through EventHookManager. Each
 * test opens a TestRepository and creates the recorder before making any change. Where events are
 * wanted, it switches the connection's options on with ListenToAll. It then compares the recorded
 * records in the sorted "type id" form built by Describe. Disposing the recorder at the end of
 * each using block unregisters it, so it stops collecting events once its test is over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;
using Xunit;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// Instance change events. A commit raises, for a connection whose
    /// InstanceChangeEventOptions ask for them, a preview and a changing event per changed
    /// instance and one changed event with the records of the whole commit; the
    /// InstanceChangeEventManager a provider drives records the changes and raises the events as
    /// the options say.
    /// </summary>
    public class InstanceChangeEventTests
    {
        /// <summary>
        /// The single commit below holds three kinds of change: the stored pump is modified, a new
        /// valve is added and Equipment e-e301 is deleted.
        /// </summary>
        [Fact]
        public void ACommitRaisesThePreviewChangingAndChangedEventsOfItsChanges()
        {
            using (TestRepository repository = new TestRepository())
            using (InstanceChangeEventRecorder events = new InstanceChangeEventRecorder())
            {
                RepositoryConnection connection = repository.Connection;
                // The options are switched on before anything changes; with the defaults the
                // manager raises nothing, as the next test shows.
                ListenToAll(connection);
                ICCFWork schema = RepositoryQueries.Schema(connection);
                ICCLInstance pump = RepositoryQueries.Load(connection, "Pump", "e-p101");
                ICCLInstance valve = schema["Valve"].CreateInstance();
                valve.InstanceId = "e-v202";
                ChangeSet changeSet = new ChangeSet();
                changeSet.Add(pump);
                // The Description is set after the pump is added to the change set; the difference
                // asserted at the end shows this later edit is still committed.
                pump.SetAsString("Description", "Main feed pump");
                changeSet.Add(valve, ChangeSetElementState.New);
                changeSet.MarkDeleted(RepositoryQueries.Load(connection, "Equipment", "e-e301"));

                // The event assertions only mean something if the connection's policy reports
                // instance change events as supported, so this is checked first.
                Assert.True(RepositoryQueries.Service.GetRepositoryConnectionPolicy(connection, null).SupportsInstanceChangeEvents.Supported);
                RepositoryQueries.Service.CommitChangeSet(connection, changeSet);

                // Describe sorts ordinally, so this order holds whatever order the changes were
                // added or the events raised.
                string[] expected = { "Deleted e-e301", "Modified e-p101", "New e-v202" };
                Assert.Equal(expected, Describe(events.Of<InstanceChangePreviewEvent>().Select(e => e.Arguments.InstanceChangeRecordPreview)));
                Assert.Equal(expected, Describe(events.Of<InstanceChangingEvent>().Select(e => e.Arguments.InstanceChangeRecord)));
                // The changing event carries the pump as it was before the commit, so its
                // Description is still the stored "Feed pump".
                InstanceChangingEventArguments changing = events.Of<InstanceChangingEvent>().Single(e => e.Arguments.InstanceChangeRecord.InstanceIdBeforeChange == "e-p101").Arguments;
                Assert.Equal("Feed pump", RepositoryQueries.Value(changing.PreviousStateOfInstance, "Description"));

                // Single: the whole commit raises one changed event whose records cover all three
                // instances, while preview and changing events come one per instance.
                InstanceChangedEventArguments changed = events.Of<InstanceChangedEvent>().Single().Arguments;
                Assert.Same(connection, changed.Connection);
                Assert.Equal(expected, Describe(changed.InstanceChangeRecords));
                // Only Description was changed on the pump, so its record holds exactly one
                // difference, keyed by the access string.
                PropertyValueDifference difference = changed.InstanceChangeRecords.Single(r => r.InstanceIdBeforeChange == "e-p101").PropertyValueDifferences.Single();
                Assert.Equal("Description", difference.AccessString);
                Assert.Equal("Feed pump", difference.Before);
                Assert.Equal("Main feed pump", difference.After);
            }
        }

        [Fact]
        public void TheManagerRaisesOnlyWhatTheOptionsOfTheConnectionAskFor()
        {
            using (TestRepository repository = new TestRepository())
            using (InstanceChangeEventRecorder events = new InstanceChangeEventRecorder())
            {
                RepositoryConnection connection = repository.Connection;
                ICCLInstance pump = RepositoryQueries.Load(connection, "Pump", "e-p101");
                // The manager is built directly on the connection, without a commit, so each of
                // its calls can be checked against the options alone.
                InstanceChangeEventManager manager = new InstanceChangeEventManager(connection);

                // By default a connection listens to nothing.
                Assert.Null(manager.OnInstanceChangePreview(pump, ChangeSetElementState.Modified));
                Assert.Null(manager.OnInstanceChanging(pump, pump, ChangeSetElementState.Modified));
                // Recording a change and triggering it also raises nothing while
                // ListenToInstanceChangeEvents is off.
                manager.OnInstanceChanged(pump, null, ChangeSetElementState.Modified);
                manager.TriggerInstanceChangedEvent(ChangeClassification.Do);
                Assert.Empty(events.All);

                ListenToAll(connection);
                // Everything is on except changing events, so only the preview event of the pair
                // may be raised.
                InstanceChangeEventOptions.GetInstanceChangeEventOptions(connection).ListenToInstanceChangingEvents = false;
                // The recorder marks every preview it receives; because the manager returns the
                // same arguments object it raised, the caller sees the flag a listener set.
                events.ExcludeFromChangeManagement = true;
                InstanceChangePreviewEventArguments preview = manager.OnInstanceChangePreview(pump, ChangeSetElementState.Modified);
                Assert.Same(preview, events.Of<InstanceChangePreviewEvent>().Single().Arguments);
                Assert.True(preview.ExcludeFromChangeManagementConsideration);
                Assert.Same(pump, preview.InstanceChangeRecordPreview.InstanceAfterChange);
                // With changing events off, the manager returns null and raises no changing event,
                // just as before listening was switched on.
                Assert.Null(manager.OnInstanceChanging(pump, pump, ChangeSetElementState.Modified));
                Assert.Empty(events.Of<InstanceChangingEvent>());
            }
        }

        [Fact]
        public void TheManagerCollectsChangesUntilTheyAreTriggered()
        {
            using (TestRepository repository = new TestRepository())
            using (InstanceChangeEventRecorder events = new InstanceChangeEventRecorder())
            {
                RepositoryConnection connection = repository.Connection;
                ListenToAll(connection);
                ICCFWork schema = RepositoryQueries.Schema(connection);
                ICCLInstance pump = RepositoryQueries.Load(connection, "Pump", "e-p101");
                ICCLInstance readme = RepositoryQueries.Load(connection, "Document", "d-readme");
                // The relationship from the readme document to the pump, with id "r-new", exists
                // only in memory; it serves as input to OnRelationshipChanged and is never
                // committed.
                ICCLRelationshipInstance describes = readme.GetRelationshipInstances().Add((ICCLRelationshipClass)schema["DocumentDescribesEquipment"], RelatedInstanceDirection.Forward, pump, "r-new");
                InstanceChangeEventManager manager = new InstanceChangeEventManager(connection);

                // A second change of the same instance replaces the first record.
                manager.OnInstanceChanged(pump, null, ChangeSetElementState.Modified);
                // This second call for the pump carries the only difference the trigger reports,
                // ending at "P-1".
                manager.OnInstanceChanged(pump, new[] { new PropertyValueDifference { AccessString = "Tag", Before = "P-101", After = "P-1" } }, ChangeSetElementState.Modified);
                manager.OnInstanceDeleted("e-e301", schema["Equipment"]);
                manager.OnRelationshipChanged(describes, ChangeSetElementState.New);

                // While SuppressEventTrigger is set, a trigger raises nothing and keeps the
                // records, so the trigger after clearing the flag still reports all of them.
                manager.SuppressEventTrigger = true;
                manager.TriggerInstanceChangedEvent(ChangeClassification.Do);
                Assert.Empty(events.All);
                manager.SuppressEventTrigger = false;
                manager.TriggerInstanceChangedEvent(ChangeClassification.Do);

                InstanceChangedEventArguments changed = events.Of<InstanceChangedEvent>().Single().Arguments;
                // The relationship change is not among the instance records; it is reported
                // separately in RelationshipChangeRecords.
                Assert.Equal(new[] { "Deleted e-e301", "Modified e-p101" }, Describe(changed.InstanceChangeRecords));
                Assert.Equal("P-1", changed.InstanceChangeRecords.Single(r => r.InstanceIdBeforeChange == "e-p101").PropertyValueDifferences.Single().After);
                // Deleted instances are resources deleted unless resource events are listened to separately.
                Assert.Equal(ChangeSetElementState.Deleted, changed.InstanceChangeRecords.Single(r => r.InstanceIdBeforeChange == "e-e301").ResourceChangeType);
                RelationshipChangeRecord relationship = changed.RelationshipChangeRecords.Single();
                Assert.Equal("d-readme", relationship.SourceInstanceIdBeforeChange);
                Assert.Equal("e-p101", relationship.TargetInstanceIdBeforeChange);

                // The records are gone once raised; a full cache raises them by itself.
                manager.TriggerInstanceChangedEvent(ChangeClassification.Do);
                Assert.Single(events.Of<InstanceChangedEvent>());
                // With MaxChangesCount at 2, the first new record stays cached and raises nothing;
                // the second fills the cache, and the manager raises a changed event without an
                // explicit trigger, making the count 2.
                manager.MaxChangesCount = 2;
                manager.OnInstanceChanged(pump, null, ChangeSetElementState.Modified);
                Assert.Single(events.Of<InstanceChangedEvent>());
                manager.OnInstanceDeleted("e-e301", schema["Equipment"]);
                Assert.Equal(2, events.Of<InstanceChangedEvent>().Count());

                // Null as the first instance is rejected with ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => manager.OnInstanceChanging(null, pump, ChangeSetElementState.Deleted));
                // A classification cast from 99 is rejected with ProgrammerException.
                Assert.Throws<ProgrammerException>(() => manager.TriggerInstanceChangedEvent((ChangeClassification)99));
            }
        }

        /// <summary>
        /// Turns every event kind on and includes instances in the events; the tests may still
        /// change the same options object afterwards, as the second test does for changing events.
        /// </summary>
        private static void ListenToAll(RepositoryConnection connection)
        {
            InstanceChangeEventOptions options = InstanceChangeEventOptions.GetInstanceChangeEventOptions(connection);
            options.ListenToInstanceChangeEvents = true;
            options.ListenToInstanceChangePreviewEvents = true;
            options.ListenToInstanceChangingEvents = true;
            options.IncludeInstanceInEvents = true;
        }

        /// <summary>
        /// Turns records into "type id" strings sorted ordinally, so assertions compare the set of
        /// changes and not the raise order; a deleted e-e301, for example, becomes "Deleted
        /// e-e301".
        /// </summary>
        private static string[] Describe(IEnumerable<InstanceChangeRecord> records)
        {
            return records.Select(r => r.InstanceChangeType + " " + r.InstanceIdBeforeChange).OrderBy(text => text, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// Records the instance change events raised while it is registered.
        /// </summary>
        private sealed class InstanceChangeEventRecorder : IEventHookHandler, IDisposable
        {
            /// <summary>
            /// Every event received, in arrival order; All returns this same list.
            /// </summary>
            private readonly List<ECEvent> m_events = new List<ECEvent>();

            public InstanceChangeEventRecorder()
            {
                // Registering in the constructor starts recording at once, which is why each test
                // creates the recorder before making changes.
                EventHookManager.RegisterEventHook(this);
            }

            /// <summary>Whether the recorder, as a listener, excludes previewed changes.</summary>
            public bool ExcludeFromChangeManagement { get; set; }

            public IList<ECEvent> All
            {
                get { return m_events; }
            }

            /// <summary>
            /// Only the application named by InstanceChangedEvent.APPLICATION is hooked; the first
            /// test shows that the preview and changing events arrive through it as well.
            /// </summary>
            public string[] ApplicationTypes
            {
                get { return new[] { InstanceChangedEvent.APPLICATION }; }
            }

            public IEnumerable<T> Of<T>() where T : ECEvent
            {
                return m_events.OfType<T>();
            }

            /// <summary>
            /// Each args value is cast to ECEvent, so anything else delivered to this hook would
            /// throw here; returnCode is left unchanged.
            /// </summary>
            public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
            {
                m_events.Add((ECEvent)args);
                InstanceChangePreviewEvent preview = args as InstanceChangePreviewEvent;
                if (preview != null && ExcludeFromChangeManagement)
                {
                    // The flag is set on the very arguments object the manager returns to its
                    // caller, which is how the second test observes it.
                    preview.Arguments.ExcludeFromChangeManagementConsideration = true;
                }
                return false;
            }

            public void Dispose()
            {
                // Stops the recorder from collecting events after its test ends.
                EventHookManager.UnregisterEventHook(this);
            }
        }
    }
}
