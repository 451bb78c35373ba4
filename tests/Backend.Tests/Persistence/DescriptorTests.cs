/*
 * Loads instances through RepositoryQueries with and without load modifiers and checks which
 * descriptors they carry. It then runs operations that refresh the lock and change-tracked
 * descriptors on the same instance. A document with a file gets a file-backed descriptor, a folder
 * gets a folder-backed one and a pump gets no file-backed one. An instance loaded with no
 * modifiers carries none of the descriptors checked.
 */
using System.IO;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using Xunit;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// The descriptors the load modifiers of a query or an operation put on the instances
    /// they return: file-backed, folder-backed, lock, change-tracked and permanent moniker.
    /// </summary>
    public class DescriptorTests
    {
        /// <summary>
        /// Every descriptor flag at once, so a single load shows them all.
        /// </summary>
        private const LoadModifiers AllDescriptors = LoadModifiers.IncludeFileBackedDescriptor | LoadModifiers.IncludeFolderBackedDescriptor
            | LoadModifiers.IncludeLockDescriptor | LoadModifiers.IncludeChangeTrackedDescriptor | LoadModifiers.IncludePermanentMoniker;

        [Fact]
        public void QueriesPutTheDescriptorsTheLoadModifiersAskForOnTheInstances()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ICCLInstance spec = RepositoryQueries.Load(connection, "Document", "d-alpha-spec", AllDescriptors);

                FileBackedDescriptor file = FileBackedDescriptorAccessor.GetFrom(spec);
                Assert.Equal(TestRepository.PluginId, file.PluginID);
                // The relative path runs from the repository root through the folders,
                // Projects/Alpha/alpha-spec.txt.
                Assert.Equal(Path.Combine("Projects", "Alpha", "alpha-spec.txt"), file.RelativePath);
                // LastUpdateTime is the write time of the file kept in the repository's files
                // folder.
                Assert.Equal(File.GetLastWriteTime(Path.Combine(repository.Folder, "files", "alpha-spec.txt")), file.LastUpdateTime);
                // A document gets no folder-backed descriptor even when one is asked for.
                Assert.False(FolderBackedDescriptorAccessor.IsContainedIn(spec));
                LockDescriptor lockDescriptor = LockDescriptorAccessor.GetFrom(spec);
                Assert.Equal(LockState.NoLock, lockDescriptor.CurrentState);
                // The document is unlocked, so the lock has no owners.
                Assert.Empty(lockDescriptor.LockOwners);
                Assert.Equal(ChangeTrackedState.Unchanged, ChangeTrackedDescriptorAccessor.GetFrom(spec).State);

                // The permanent moniker finds the instance again.
                string moniker = PermanentMonikerDescriptorAccessor.GetFrom(spec).Moniker;
                Assert.Equal("StandInRepository:d-alpha-spec", moniker);
                // A MonikerExpression query on that moniker returns exactly that id.
                Assert.Equal(new[] { "d-alpha-spec" }, RepositoryQueries.Ids(connection, new ECQuery(new MonikerExpression(moniker))));

                ICCLInstance beta = RepositoryQueries.Load(connection, "Folder", "f-beta", AllDescriptors);
                Assert.Equal(Path.Combine("Projects", "Beta"), FolderBackedDescriptorAccessor.GetFrom(beta).RelativePath);
                Assert.False(FileBackedDescriptorAccessor.IsContainedIn(beta));
                // d-index sits at the root, so its relative path is just its file name.
                Assert.Equal("index.txt", FileBackedDescriptorAccessor.GetFrom(RepositoryQueries.Load(connection, "Document", "d-index", AllDescriptors)).RelativePath);
                // A pump has no file, so it has no file-backed descriptor.
                Assert.False(FileBackedDescriptorAccessor.IsContainedIn(RepositoryQueries.Load(connection, "Pump", "e-p101", AllDescriptors)));

                // Loaded with no modifiers, the instance carries none of the descriptors.
                ICCLInstance plain = RepositoryQueries.Load(connection, "Document", "d-alpha-spec");
                Assert.False(FileBackedDescriptorAccessor.IsContainedIn(plain));
                Assert.False(LockDescriptorAccessor.IsContainedIn(plain));
                Assert.False(PermanentMonikerDescriptorAccessor.IsContainedIn(plain));
            }
        }

        [Fact]
        public void OperationsRefreshTheDescriptorsOfTheInstancesTheyRunOn()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ICCLInstance readme = RepositoryQueries.Load(connection, "Document", "d-readme", LoadModifiers.IncludeLockDescriptor);
                Assert.Equal(LockState.NoLock, LockDescriptorAccessor.GetFrom(readme).CurrentState);

                // Runs ObtainLock and then Update on the readme, asking for the lock and
                // change-tracked descriptors.
                RepositoryQueries.Service.ExecuteOperations(connection, new[] { readme }, new ECOperation[] { PersistenceOperation.ObtainLock, PersistenceOperation.Update }, null,
                    LoadModifiers.IncludeLockDescriptor | LoadModifiers.IncludeChangeTrackedDescriptor);

                // The same instance object now shows the lock without being reloaded.
                Assert.Equal(LockState.ExclusiveLock, LockDescriptorAccessor.GetFrom(readme).CurrentState);
                Assert.True(LockDescriptorAccessor.GetFrom(readme).ActiveUserHoldsLock);
                // After the Update, the change-tracked state is Modified.
                Assert.Equal(ChangeTrackedState.Modified, ChangeTrackedDescriptorAccessor.GetFrom(readme).State);
            }
        }
    }
}
