/*
 * Runs persistence operations through ExecuteOperations against a TestRepository. It checks their
 * effects by reloading instances, running queries, reading lock and change-tracked descriptors, or
 * looking at files under the repository folder. The Execute helper runs under a
 * BatchExecutionController that continues on errors and gathers the results it reports.
 * AssertSucceeded then requires every one of them to succeed, and a failing element's cause is
 * read from Error.InnerException. Without such a controller, as the last test shows, a failure
 * throws BatchExecutionTerminatedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using Xunit;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// The operations of RENRALIO.EC.Persistence.Operations run through
    /// PersistenceService.ExecuteOperations; each one's effect shows in a later query or in the
    /// descriptors of the instance. A failing element is reported through the batch execution
    /// controller.
    /// </summary>
    public class OperationTests
    {
        [Fact]
        public void WriteOperationsChangeWhatLaterQueriesFind()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ICCFWork schema = RepositoryQueries.Schema(connection);

                ICCLInstance pump = NewInstance(schema, "Pump", "e-p103", "P-103");
                // Added in the backward direction, so the document is the source and the new pump
                // the target; the forward query in Describing then finds d-index for e-p103.
                pump.GetRelationshipInstances().Add((ICCLRelationshipClass)schema["DocumentDescribesEquipment"], RelatedInstanceDirection.Backward,
                    RepositoryQueries.Load(connection, "Document", "d-index"), null);
                // The insert stores the relationship along with the instance, which is why the
                // document query afterwards returns d-index.
                AssertSucceeded(Execute(connection, new[] { pump }, PersistenceOperation.Insert));
                Assert.Equal("P-103", RepositoryQueries.Value(RepositoryQueries.Load(connection, "Pump", "e-p103"), "Tag"));
                Assert.Equal(new[] { "d-index" }, Describing(connection, "e-p103"));

                ICCLInstance standby = RepositoryQueries.Load(connection, "Pump", "e-p102");
                standby.SetAsString("Description", "Spare pump");
                AssertSucceeded(Execute(connection, new[] { standby }, PersistenceOperation.Update));
                Assert.Equal("Spare pump", RepositoryQueries.Value(RepositoryQueries.Load(connection, "Pump", "e-p102"), "Description"));

                ICCLInstance valve = RepositoryQueries.Load(connection, "Valve", "e-v201");
                valve.SetAsString("Rating", "9");
                // One InsertOrUpdate batch covers both cases: the stored valve gets its new
                // Rating, and the unstored e-v203 is inserted.
                AssertSucceeded(Execute(connection, new[] { valve, NewInstance(schema, "Valve", "e-v203", "V-203") }, PersistenceOperation.InsertOrUpdate));
                Assert.Equal("9", RepositoryQueries.Value(RepositoryQueries.Load(connection, "Valve", "e-v201"), "Rating"));
                Assert.NotNull(RepositoryQueries.Load(connection, "Valve", "e-v203"));

                // Replace keeps only the values the instance holds.
                AssertSucceeded(Execute(connection, new[] { NewInstance(schema, "Equipment", "e-e301", "E-301b") }, PersistenceOperation.Replace));
                ICCLInstance panel = RepositoryQueries.Load(connection, "Equipment", "e-e301");
                Assert.Equal("E-301b", RepositoryQueries.Value(panel, "Tag"));
                // Description is null after Replace because the replacing instance never set it;
                // NewInstance sets only the id and Tag.
                Assert.Null(RepositoryQueries.Value(panel, "Description"));
            }
        }

        [Fact]
        public void PropertyValueOperationsAndRefreshWorkOnTheStoredValues()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ICCLInstance pump = RepositoryQueries.Load(connection, "Pump", "e-p101");

                // The operations run in the listed order on the stored Rating: the asserted 11
                // follows from a stored 5 doubled to 10, then incremented to 11, and adding first
                // could never yield an odd number.
                AssertSucceeded(Execute(connection, new[] { pump },
                    new SetPropertyValueOperation("Description", "Spare"),
                    new UpdatePropertyValueOperation("Rating", UpdatePropertyValueOperator.Multiply, 2),
                    new UpdatePropertyValueOperation("Rating", UpdatePropertyValueOperator.Add, 1)));

                // The operations change the in-memory pump as well as the stored one.
                Assert.Equal("Spare", RepositoryQueries.Value(pump, "Description"));
                ICCLInstance stored = RepositoryQueries.Load(connection, "Pump", "e-p101");
                Assert.Equal("Spare", RepositoryQueries.Value(stored, "Description"));
                Assert.Equal("11", RepositoryQueries.Value(stored, "Rating"));

                pump.SetAsString("Tag", "changed here");
                // RefreshInstance drops the unsaved Tag edit and reloads the stored "P-101".
                AssertSucceeded(Execute(connection, new[] { pump }, PersistenceOperation.RefreshInstance));
                Assert.Equal("P-101", RepositoryQueries.Value(pump, "Tag"));

                // The operations run on what a query finds, too.
                RepositoryQueries.Service.ExecuteOperations(connection, RepositoryQueries.Query(connection, "Pump"), null,
                    new ECOperation[] { new UpdatePropertyValueOperation("Rating", UpdatePropertyValueOperator.Subtract, 1) },
                    LoadModifiers.None, WriteModifiers.None, null, null);
                // Subtract applies to each pump the query found: e-p101 goes from 11 to 10 and the
                // other pump ends at 2, in the order the query returns them.
                Assert.Equal(new[] { "10", "2" }, RepositoryQueries.Run(connection, RepositoryQueries.Query(connection, "Pump")).Select(p => RepositoryQueries.Value(p, "Rating")));

                // An unknown property fails the element, with PropertyNotFound as the inner
                // exception of the result's error.
                Assert.IsType<RENRALIO.CCLObj.CCLObjException.PropertyNotFound>(
                    Execute(connection, new[] { pump }, new SetPropertyValueOperation("NoSuchProperty", "x")).Single().Error.InnerException);
            }
        }

        [Fact]
        public void LocksBelongToTheUserOfTheConnection()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection mine = repository.Connection;
                // A second connection under another user name shares the same repository folder;
                // it is closed in the finally block even when an assertion fails.
                RepositoryConnection theirs = OpenAs(repository, "someone else");
                try
                {
                    ICCLInstance readme = RepositoryQueries.Load(mine, "Document", "d-readme");

                    // The lock taken through this connection is exclusive and its owner is
                    // Environment.UserName.
                    AssertSucceeded(Execute(mine, new[] { readme }, PersistenceOperation.ObtainLock));

                    LockDescriptor held = LockOf(mine, "d-readme");
                    Assert.Equal(LockState.ExclusiveLock, held.CurrentState);
                    Assert.True(held.ActiveUserHoldsLock);
                    Assert.Equal(new[] { Environment.UserName }, held.LockOwners);
                    // Lock descriptors are read per connection: the same lock is not held by the
                    // active user of the other connection.
                    Assert.False(LockOf(theirs, "d-readme").ActiveUserHoldsLock);

                    ICCLInstance theirCopy = RepositoryQueries.Load(theirs, "Document", "d-readme");
                    theirCopy.SetAsString("Description", "theirs");
                    // Run by the holder with these arguments, the operation leaves no lock, as
                    // seen from the other connection.
                    AssertSucceeded(Execute(mine, new[] { readme }, new ManageLockOperation(true, false, true, false)));
                    Assert.Equal(LockState.NoLock, LockOf(theirs, "d-readme").CurrentState);
                    // Run with all-false arguments before the update in one batch, the other user
                    // ends up holding the lock, and the written Description is visible through the
                    // first connection.
                    AssertSucceeded(Execute(theirs, new[] { theirCopy }, new ManageLockOperation(false, false, false, false), PersistenceOperation.Update));
                    Assert.True(LockOf(theirs, "d-readme").ActiveUserHoldsLock);
                    Assert.Equal("theirs", RepositoryQueries.Value(RepositoryQueries.Load(mine, "Document", "d-readme"), "Description"));
                    // The shared manage lock operation releases the lock.
                    AssertSucceeded(Execute(theirs, new[] { theirCopy }, PersistenceOperation.ManageLock));
                    Assert.Equal(LockState.NoLock, LockOf(mine, "d-readme").CurrentState);
                }
                finally
                {
                    // Closes the second connection whatever the outcome of the assertions.
                    RepositoryConnectionServiceFactory.GetService().Close(theirs, null);
                }
            }
        }

        [Fact]
        public void BackingFileOperationsRetrieveRemovePurgeAndExportTheFile()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                string workingDirectory = Path.Combine(repository.Folder, "work");
                // The working directory set on the connection decides where retrieved files land,
                // here under work/Projects/Alpha.
                WorkingDirectory.SetIn(connection, new WorkingDirectory(workingDirectory));
                ICCLInstance spec = RepositoryQueries.Load(connection, "Document", "d-alpha-spec");
                string local = Path.Combine(workingDirectory, "Projects", "Alpha", "alpha-spec.txt");
                // The stored copy under files is the reference: retrieve and export must reproduce
                // this text.
                string stored = File.ReadAllText(Path.Combine(repository.Folder, "files", "alpha-spec.txt"));

                AssertSucceeded(Execute(connection, new[] { spec }, PersistenceOperation.RetrieveBackingFile));
                Assert.Equal(stored, File.ReadAllText(local));
                // After retrieval, FileResourceManager reports the local copy's path as the file
                // location.
                Assert.Equal(local, new FileResourceManager(connection).GetFileLocation(spec));

                AssertSucceeded(Execute(connection, new[] { spec }, PersistenceOperation.RemoveBackingFile));
                Assert.False(File.Exists(local));

                // A purge keeps a backup of a local change when asked.
                AssertSucceeded(Execute(connection, new[] { spec }, PersistenceOperation.RetrieveBackingFile));
                // Attributes are reset to Normal before the local edit, so attributes set at
                // retrieval cannot stop the write.
                File.SetAttributes(local, FileAttributes.Normal);
                File.WriteAllText(local, "changed locally");
                // With these arguments the purge deletes the edited local copy but keeps exactly
                // one backup holding the edited text.
                AssertSucceeded(Execute(connection, new[] { spec }, new PurgeLocalBackingFileOperation(true, false, false)));
                Assert.False(File.Exists(local));
                Assert.Equal("changed locally", File.ReadAllText(FileResourceManager.GetExistingBackupsOfFile(local).Single()));

                string exportFolder = Path.Combine(repository.Folder, "export");
                Directory.CreateDirectory(exportFolder);
                // Export writes the stored content, not the local edit, into the folder under the
                // same file name.
                AssertSucceeded(Execute(connection, new[] { spec }, new ExportBackingFileOperation(exportFolder)));
                Assert.Equal(stored, File.ReadAllText(Path.Combine(exportFolder, "alpha-spec.txt")));

                // A folder has no backing file: an error unless the operation may skip it.
                ICCLInstance folder = RepositoryQueries.Load(connection, "Folder", "f-alpha");
                Assert.IsType<FileBackedDescriptorMissingException>(Execute(connection, new[] { folder }, PersistenceOperation.RetrieveBackingFile).Single().Error.InnerException);
                // With the arguments shown, the same request reports success for the folder.
                AssertSucceeded(Execute(connection, new[] { folder }, new RetrieveBackingFileOperation(ResourceConflictHandling.GenerateError, false, false, true)));
            }
        }

        [Fact]
        public void ChangeTrackingIsClearedSuspendedAndResumed()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ICCLInstance pump = RepositoryQueries.Load(connection, "Pump", "e-p101");
                // The state is read from e-p101's change-tracked descriptor, the instance every
                // step here acts on.
                Assert.Equal(ChangeTrackedState.Unchanged, TrackedStateOf(connection));

                // An update of the unchanged pump still moves the tracked state to Modified.
                AssertSucceeded(Execute(connection, new[] { pump }, PersistenceOperation.Update));
                Assert.Equal(ChangeTrackedState.Modified, TrackedStateOf(connection));

                AssertSucceeded(Execute(connection, new[] { pump }, PersistenceOperation.ClearChangeTracked));
                Assert.Equal(ChangeTrackedState.Unchanged, TrackedStateOf(connection));

                // Suspending first in the same batch keeps the update from being tracked; resuming
                // in the next batch lets it be tracked again.
                AssertSucceeded(Execute(connection, new[] { pump }, PersistenceOperation.SuspendChangeTracked, PersistenceOperation.Update));
                Assert.Equal(ChangeTrackedState.Unchanged, TrackedStateOf(connection));

                AssertSucceeded(Execute(connection, new[] { pump }, PersistenceOperation.ResumeChangeTracked, PersistenceOperation.Update));
                Assert.Equal(ChangeTrackedState.Modified, TrackedStateOf(connection));
            }
        }

        [Fact]
        public void AFailedElementEndsTheBatchUnlessTheControllerContinuesOnErrors()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ICCFWork schema = RepositoryQueries.Schema(connection);
                // e-missing is not stored, so deleting it fails; the stored e-e301 comes second.
                ICCLInstance[] batch = { NewInstance(schema, "Valve", "e-missing", "V-0"), RepositoryQueries.Load(connection, "Equipment", "e-e301") };

                // The overload without a continuing controller ends the batch at the first failure
                // and throws, so e-e301 survives.
                Assert.Throws<BatchExecutionTerminatedException>(() =>
                    RepositoryQueries.Service.ExecuteOperations(connection, batch, new ECOperation[] { PersistenceOperation.Delete }));
                Assert.NotNull(RepositoryQueries.Load(connection, "Equipment", "e-e301"));

                // With the continuing controller the first element fails but the second is still
                // deleted.
                List<ExecutionResult<ICCLInstance>> results = Execute(connection, batch, PersistenceOperation.Delete);
                Assert.Equal(new[] { false, true }, results.Select(r => r.IsSuccess));
                Assert.IsType<InstanceDoesNotExistException>(results[0].Error.InnerException);
                Assert.Null(RepositoryQueries.Load(connection, "Equipment", "e-e301"));

                // A handler of the continuing batch cancels the rest of it.
                int done = 0;
                // done counts reported results; once one result has come in, the next
                // ContinuingBatch sets Cancel. Its reason becomes the message of the exception, so
                // e-p101 is deleted and e-p102 is kept.
                BatchExecutionController<ICCLInstance> cancelling = new BatchExecutionController<ICCLInstance>(true);
                cancelling.ExecutionResultAvailable += (sender, e) => done++;
                cancelling.ContinuingBatch += (sender, e) => { e.Cancel = done == 1; e.ReasonForCancel = "cancelled by the user"; };
                ICCLInstance[] pumps = { RepositoryQueries.Load(connection, "Pump", "e-p101"), RepositoryQueries.Load(connection, "Pump", "e-p102") };
                BatchExecutionTerminatedException terminated = Assert.Throws<BatchExecutionTerminatedException>(() =>
                    RepositoryQueries.Service.ExecuteOperations(connection, pumps, new ECOperation[] { PersistenceOperation.Delete }, null, LoadModifiers.None, WriteModifiers.None, cancelling));
                Assert.Equal("cancelled by the user", terminated.Message);
                Assert.Null(RepositoryQueries.Load(connection, "Pump", "e-p101"));
                Assert.NotNull(RepositoryQueries.Load(connection, "Pump", "e-p102"));
            }
        }

        /// <summary>
        /// Runs the operations on the instances under a controller that continues on errors and
        /// returns the result of each instance.
        /// </summary>
        private static List<ExecutionResult<ICCLInstance>> Execute(RepositoryConnection connection, IList<ICCLInstance> instances, params ECOperation[] operations)
        {
            List<ExecutionResult<ICCLInstance>> results = new List<ExecutionResult<ICCLInstance>>();
            BatchExecutionController<ICCLInstance> controller = new BatchExecutionController<ICCLInstance>(true);
            // Results are added in the order the controller reports them, which the tests compare
            // element by element.
            controller.ExecutionResultAvailable += (sender, e) => results.Add(e.Result);
            RepositoryQueries.Service.ExecuteOperations(connection, instances, operations, null, LoadModifiers.None, WriteModifiers.None, controller);
            return results;
        }

        private static void AssertSucceeded(List<ExecutionResult<ICCLInstance>> results)
        {
            Assert.NotEmpty(results);
            // The error message is read only for a failed result, the case in which it is shown.
            Assert.All(results, result => Assert.True(result.IsSuccess, result.IsSuccess ? null : result.Error.ErrorMessage));
        }

        private static ICCLInstance NewInstance(ICCFWork schema, string className, string id, string tag)
        {
            // Only the id and Tag are set; every other property stays unset, which the Replace
            // check relies on.
            ICCLInstance instance = schema[className].CreateInstance();
            instance.InstanceId = id;
            instance.SetAsString("Tag", tag);
            return instance;
        }

        private static List<string> Describing(RepositoryConnection connection, string equipmentId)
        {
            ICCFWork schema = RepositoryQueries.Schema(connection);
            ECQuery query = RepositoryQueries.Query(connection, "Document");
            // Finds documents related forward through DocumentDescribesEquipment to the Equipment
            // instance with the given id.
            QueryHelper.WhereRelatedToSpecificInstances(query, (ICCLRelationshipClass)schema["DocumentDescribesEquipment"], false, RelatedInstanceDirection.Forward,
                schema["Equipment"], true, equipmentId);
            return RepositoryQueries.Ids(connection, query);
        }

        private static RepositoryConnection OpenAs(TestRepository repository, string user)
        {
            // A one-field ConnectionInfo whose "User" field carries the name; the connection is
            // opened in a new session on the same plugin and folder.
            ConnectionInfo connectionInfo = new ConnectionInfo(1);
            connectionInfo.Fields[0] = new ConnectionFieldInfo();
            connectionInfo.Fields[0].ID = "User";
            connectionInfo.Fields[0].Value = user;
            return RepositoryConnectionServiceFactory.GetService().Open(SessionManager.CreateSession(false, null), TestRepository.PluginId, repository.Folder, connectionInfo, null);
        }

        private static LockDescriptor LockOf(RepositoryConnection connection, string documentId)
        {
            // Reloads with IncludeLockDescriptor on each call, so the descriptor reflects the lock
            // at that moment.
            return LockDescriptorAccessor.GetFrom(RepositoryQueries.Load(connection, "Document", documentId, LoadModifiers.IncludeLockDescriptor));
        }

        private static ChangeTrackedState TrackedStateOf(RepositoryConnection connection)
        {
            // Reloads e-p101 with IncludeChangeTrackedDescriptor on each call, so the state is
            // current.
            return ChangeTrackedDescriptorAccessor.GetFrom(RepositoryQueries.Load(connection, "Pump", "e-p101", LoadModifiers.IncludeChangeTrackedDescriptor)).State;
        }
    }
}
