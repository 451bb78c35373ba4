/*
 * Builds one set of changes against a TestRepository through RecordChanges and checks it from
 * several sides. The set is committed directly, inspected element by element, reverted to its
 * baseline, and written to XML and read back before committing. A last test commits a set whose
 * first element names an instance the repository lacks. It shows how the BatchExecutionController
 * decides whether the deletion after that element still runs. Each fact opens its own repository
 * in a using block, so a commit in one test never shows in another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using Xunit;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// A ChangeSet records the new, changed and deleted instances and relationships of
    /// instances a host loaded, reverts to its baseline, survives its XML round trip, and
    /// CommitChangeSet stores it so that a later query sees the change.
    /// </summary>
    public class ChangeSetTests
    {
        [Fact]
        public void ACommittedChangeSetIsSeenByALaterQuery()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                // A change set without baselines is enough here, since only the commit and its
                // event are checked.
                ChangeSet changeSet = RecordChanges(connection, new ChangeSet());
                int committed = 0;
                changeSet.ChangeSetCommitted += set => committed++;

                RepositoryQueries.Service.CommitChangeSet(connection, changeSet);

                // One commit raises the committed event exactly once.
                Assert.Equal(1, committed);
                AssertChangesStored(connection);
            }
        }

        [Fact]
        public void AChangeSetTracksTheStateOfWhatChanged()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ChangeSet changeSet = RecordChanges(connection, new ChangeSet());
                ICCLInstance pump = changeSet.Single(i => i.InstanceId == "e-p101");
                ICCLInstance readme = changeSet.Single(i => i.InstanceId == "d-readme");
                // The readme's link to its old folder stays in the set, marked for deletion rather
                // than dropped.
                ICCLRelationshipInstance removed = changeSet.OfType<ICCLRelationshipInstance>().Single(r => r.Source == readme);
                // The new relationship is found by its target, the archive folder.
                ICCLRelationshipInstance added = changeSet.OfType<ICCLRelationshipInstance>().Single(r => r.Target.InstanceId == "f-archive");

                Assert.True(changeSet.HasChanges);
                Assert.Equal(ChangeSetElementState.Modified, changeSet.GetState(pump));
                // Only Description was set on the pump, so it is the one changed property.
                Assert.Equal(new[] { "Description" }, ChangedProperties(changeSet, pump));
                // The readme itself stays Existing, because only its relationship changed, not its
                // properties.
                Assert.Equal(ChangeSetElementState.Existing, changeSet.GetState(readme));
                Assert.True(changeSet.IsMarkedForDeletion(removed));
                Assert.True(changeSet.IsMarkedNew(added));
                // The valve was added with state New in RecordChanges.
                Assert.True(changeSet.IsMarkedNew(changeSet.Single(i => i.InstanceId == "e-v202")));
                // MarkDeleted on an instance that was never added still puts it in the set, marked
                // for deletion.
                Assert.True(changeSet.IsMarkedForDeletion(changeSet.Single(i => i.InstanceId == "e-e301")));
                // Deleted elements are left out of the plain enumeration of the instances.
                Assert.Equal(new[] { "d-index", "d-readme", "e-p101", "e-v202" },
                    changeSet.GetEnumerable(ChangeSetEnumeratorFlags.ExcludeDeletedElements).Where(i => !(i is ICCLRelationshipInstance)).Select(i => i.InstanceId).OrderBy(id => id));
                // Adding an instance the set already holds throws.
                Assert.Throws<ArgumentException>(() => changeSet.Add(pump));

                // After a commit the set starts again from what it holds, deleted elements left out.
                changeSet.ResetChangeSetForReuseAfterSuccessfulCommit();
                Assert.False(changeSet.HasChanges);
                // The deleted relationship is dropped from the set.
                Assert.False(changeSet.InChangeSet(removed));
                // The modified pump becomes Existing, and its current values are the new starting
                // point.
                Assert.Equal(ChangeSetElementState.Existing, changeSet.GetState(pump));
            }
        }

        [Fact]
        public void AChangeSetRevertsToItsBaseline()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                // Passing true enables baselines, which keep each instance's values as they were
                // when it was added. Without them, RevertToBaseline and GetBaseline throw, as the
                // end of the test shows.
                ChangeSet changeSet = RecordChanges(connection, new ChangeSet(true));
                ICCLInstance pump = changeSet.Single(i => i.InstanceId == "e-p101");
                ICCLInstance readme = changeSet.Single(i => i.InstanceId == "d-readme");
                ICCLInstance index = changeSet.Single(i => i.InstanceId == "d-index");
                int reverted = 0;
                changeSet.ChangeSetReverted += set => reverted++;

                // The baseline still holds the description from before RecordChanges edited it.
                Assert.Equal("Feed pump", RepositoryQueries.Value(changeSet.GetBaseline(pump), "Description"));
                // Reverting restores values and relationships and removes the elements the set
                // itself introduced.
                changeSet.RevertToBaseline();

                Assert.Equal(1, reverted);
                Assert.False(changeSet.HasChanges);
                Assert.Equal("Feed pump", RepositoryQueries.Value(pump, "Description"));
                // The readme's folder link is back.
                Assert.Single(readme.GetRelationshipInstances().GetAllocatedRelationshipInstances());
                // The index's new link to the archive is gone.
                Assert.Empty(index.GetRelationshipInstances().GetAllocatedRelationshipInstances());
                // Both the new valve and the instance marked for deletion leave the set.
                Assert.DoesNotContain(changeSet, i => i.InstanceId == "e-v202" || i.InstanceId == "e-e301");

                // Sets built with the default constructor have no baselines.
                Assert.Throws<BaselineNotEnabledException>(() => new ChangeSet().RevertToBaseline());
                Assert.Throws<BaselineNotEnabledException>(() => new ChangeSet().GetBaseline(pump));
            }
        }

        [Fact]
        public void AChangeSetReadBackFromXmlCommitsTheSameChanges()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ChangeSet written = RecordChanges(connection, new ChangeSet(true));

                // The set goes through XML and is read back in the connection's schema context.
                ChangeSet read = RoundTrip(connection, written);

                // The baseline flag survives the round trip.
                Assert.True(read.BaselinesEnabled);
                Assert.Equal(written.ToString(), read.ToString());
                // Only the changed elements travel.
                Assert.Equal(5, read.Count);
                ICCLInstance pump = read.Single(i => i.InstanceId == "e-p101");
                Assert.Equal(ChangeSetElementState.Modified, read.GetState(pump));
                Assert.Equal(new[] { "Description" }, ChangedProperties(read, pump));
                // The changed value came across, not the baseline value.
                Assert.Equal("Main feed pump", RepositoryQueries.Value(pump, "Description"));

                RepositoryQueries.Service.CommitChangeSet(connection, read);

                // The stored result is the same as for a direct commit.
                AssertChangesStored(connection);
            }
        }

        [Fact]
        public void AFailingElementEndsTheCommitUnlessTheControllerContinuesOnErrors()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ICCLan valveClass = RepositoryQueries.Schema(connection)["Valve"];
                List<ExecutionResult<ICCLInstance>> results = new List<ExecutionResult<ICCLInstance>>();

                // e-missing is marked Modified although the repository holds no such valve, so its
                // update fails.
                ChangeSet stopping = MissingAndDeleted(connection, valveClass);
                bool committed = false;
                stopping.ChangeSetCommitted += set => committed = true;
                // Passing false makes the controller stop the batch at the first error.
                BatchExecutionController<ICCLInstance> controller = new BatchExecutionController<ICCLInstance>(false);
                controller.ExecutionResultAvailable += (sender, e) => results.Add(e.Result);

                // The failure ends the commit with BatchExecutionTerminatedException.
                Assert.Throws<BatchExecutionTerminatedException>(() =>
                    RepositoryQueries.Service.CommitChangeSet(connection, stopping, null, WriteModifiers.None, null, null, controller));

                // A terminated commit raises no committed event.
                Assert.False(committed);
                // A single result arrived, the failed one, and its inner error says the instance
                // does not exist.
                Assert.IsType<InstanceDoesNotExistException>(results.Single().Error.InnerException);
                // The deletion of e-e301 was not carried out.
                Assert.NotNull(RepositoryQueries.Load(connection, "Equipment", "e-e301"));

                // A fresh set is built with the same two elements.
                ChangeSet continuing = MissingAndDeleted(connection, valveClass);
                // Passing true lets the controller carry on past the failed element, so the
                // deletion runs.
                RepositoryQueries.Service.CommitChangeSet(connection, continuing, null, WriteModifiers.None, null, null, new BatchExecutionController<ICCLInstance>(true));
                Assert.Null(RepositoryQueries.Load(connection, "Equipment", "e-e301"));
            }
        }

        /// <summary>
        /// Loads what the change set changes and records the changes: a changed description, a new
        /// valve, a deleted equipment, the readme taken out of its folder and the index put into
        /// the archive.
        /// </summary>
        private static ChangeSet RecordChanges(RepositoryConnection connection, ChangeSet changeSet)
        {
            // The schema is needed to create the valve and to name the relationship class.
            ICCFWork schema = RepositoryQueries.Schema(connection);
            ICCLInstance pump = RepositoryQueries.Load(connection, "Equipment", "e-p101");
            ECQuery readmeQuery = RepositoryQueries.Query(connection, "Document");
            // The readme is queried with its DocumentInFolder relationship selected, so the link
            // is loaded with it and can be removed below.
            QueryHelper.SelectRelatedProperties(readmeQuery, "DocumentInFolder:0:Folder", true);
            QueryHelper.WherePropertyExpressions(readmeQuery, new CCLInstanceIdExpression(new[] { "d-readme" }));
            // The id expression matches exactly one document, which Single enforces.
            ICCLInstance readme = RepositoryQueries.Run(connection, readmeQuery).Single();
            ICCLInstance index = RepositoryQueries.Load(connection, "Document", "d-index");
            ICCLInstance archive = RepositoryQueries.Load(connection, "Folder", "f-archive");
            ICCLInstance panel = RepositoryQueries.Load(connection, "Equipment", "e-e301");

            // Instances are added before they are changed, so the set sees the edits, and with
            // baselines on it keeps the values from before them.
            changeSet.Add(pump);
            changeSet.Add(readme);
            changeSet.Add(index);
            pump.SetAsString("Description", "Main feed pump");

            ICCLInstance valve = schema["Valve"].CreateInstance();
            valve.InstanceId = "e-v202";
            valve.SetAsString("Tag", "V-202");
            // Marked New, so the commit inserts the valve rather than updating it.
            changeSet.Add(valve, ChangeSetElementState.New);
            changeSet.MarkDeleted(panel);

            // Single requires exactly one allocated relationship, which is then removed.
            readme.GetRelationshipInstances().Remove(readme.GetRelationshipInstances().GetAllocatedRelationshipInstances().Single());
            // The index gets a forward DocumentInFolder link to the archive.
            index.GetRelationshipInstances().Add((ICCLRelationshipClass)schema["DocumentInFolder"], RelatedInstanceDirection.Forward, archive, null);
            return changeSet;
        }

        private static void AssertChangesStored(RepositoryConnection connection)
        {
            Assert.Equal("Main feed pump", RepositoryQueries.Value(RepositoryQueries.Load(connection, "Equipment", "e-p101"), "Description"));
            Assert.Equal("V-202", RepositoryQueries.Value(RepositoryQueries.Load(connection, "Valve", "e-v202"), "Tag"));
            Assert.Null(RepositoryQueries.Load(connection, "Equipment", "e-e301"));
            // After the commit, the index is the only document in the archive.
            Assert.Equal(new[] { "d-index" }, DocumentsIn(connection, "f-archive"));
            // f-projects holds no documents after the commit.
            Assert.Empty(DocumentsIn(connection, "f-projects"));
        }

        private static List<string> DocumentsIn(RepositoryConnection connection, string folderId)
        {
            ICCFWork schema = RepositoryQueries.Schema(connection);
            ECQuery query = RepositoryQueries.Query(connection, "Document");
            // Selects documents linked forward by DocumentInFolder to the folder with the given
            // id.
            QueryHelper.WhereRelatedToSpecificInstances(query, (ICCLRelationshipClass)schema["DocumentInFolder"], RelatedInstanceDirection.Forward, schema["Folder"], folderId);
            return RepositoryQueries.Ids(connection, query);
        }

        /// <summary>
        /// A change set changing a valve the repository does not hold and deleting the control panel.
        /// </summary>
        private static ChangeSet MissingAndDeleted(RepositoryConnection connection, ICCLan valveClass)
        {
            ChangeSet changeSet = new ChangeSet();
            ICCLInstance missing = valveClass.CreateInstance();
            missing.InstanceId = "e-missing";
            // Added as Modified without ever being loaded, so committing it tries to update an
            // instance that does not exist.
            changeSet.Add(missing, ChangeSetElementState.Modified);
            // The second element is the deletion, whose fate depends on the controller.
            changeSet.MarkDeleted(RepositoryQueries.Load(connection, "Equipment", "e-e301"));
            return changeSet;
        }

        private static IEnumerable<string> ChangedProperties(ChangeSet changeSet, ICCLInstance instance)
        {
            List<string> names = new List<string>();
            // Walks the enumerator and collects the access string of each changed value.
            IEnumerator<IECPropertyValue> changed = changeSet.GetChangedPropertiesEnumerator(instance);
            while (changed.MoveNext())
            {
                names.Add(changed.Current.AccessString);
            }
            return names;
        }

        /// <summary>
        /// Writes the change set to XML and reads it back in the schema context of the connection.
        /// </summary>
        private static ChangeSet RoundTrip(RepositoryConnection connection, ChangeSet changeSet)
        {
            // The object read back is cast to ChangeSet.
            return (ChangeSet)XmlRoundTrip.Through(changeSet, XmlRoundTrip.InSchemaContext<SchemaContextAccessor>(connection));
        }
    }
}
