/*
 * Covers locking a document through FileOperationHelper, checked both by moniker and by typed key.
 * It also covers LockAndRetrieve, which hands back a writable local copy. The second test shows
 * that a later plain Retrieve leaves the lock holder's edits in place.
 */
using System.IO;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.ECSystem;
using Xunit;

namespace RENRALIO.Tests.FileResources
{
    /// <summary>
    /// A document locked, seen locked and locked with its file retrieved, through
    /// FileOperationHelper and the stand-in plug-in, whose locks belong to the connection's user.
    /// </summary>
    public class LockTests : FileResourceTestBase
    {
        [Fact]
        public void LocksADocument()
        {
            LockDescriptor lockDescriptor;
            // Before any lock is taken, the document reports unlocked.
            Assert.False(FileOperationHelper.IsLocked(Connection, AlphaSpec, out lockDescriptor));

            // Lock returns the descriptor of the lock it has just taken.
            LockDescriptor taken = FileOperationHelper.Lock(Connection, AlphaSpec, "editing", false, false);

            Assert.Equal(LockState.ExclusiveLock, taken.CurrentState);
            Assert.True(taken.ActiveUserHoldsLock);
            Assert.True(FileOperationHelper.IsLocked(Connection, AlphaSpec, out lockDescriptor));
            Assert.True(lockDescriptor.ActiveUserHoldsLock);
            // A typed key built from the type system, plug-in, class and id addresses the same
            // document as the moniker.
            ECTypedKey key = new ECTypedKey(Utility.TYPESYSTEM_CCLOBJ, "StandInRepository", "Document", "d-alpha-spec");
            Assert.True(FileOperationHelper.IsLocked(Connection, key, out lockDescriptor));
        }

        [Fact]
        public void LockAndRetrieveGivesAWritableFileWhoseChangesLaterRetrievalsKeep()
        {
            LockDescriptor lockDescriptor;
            string path = FileOperationHelper.LockAndRetrieve(Connection, AlphaSpec, null, false, false, out lockDescriptor);

            Assert.Equal(LocalFile(AlphaSpecPath), path);
            Assert.True(lockDescriptor.ActiveUserHoldsLock);
            // The masked value is zero only when the ReadOnly flag is clear.
            Assert.True((File.GetAttributes(path) & FileAttributes.ReadOnly) == 0);
            File.WriteAllText(path, "edited under the lock");

            // The lock holder's changes are no conflict: they stay, with no backup.
            FileOperationHelper.Retrieve(Connection, AlphaSpec);
            Assert.Equal("edited under the lock", File.ReadAllText(path));
            Assert.True((File.GetAttributes(path) & FileAttributes.ReadOnly) == 0);
            // No backup copies of the file exist beside it.
            Assert.Empty(FileResourceManager.GetExistingBackupsOfFile(path));
        }
    }
}
