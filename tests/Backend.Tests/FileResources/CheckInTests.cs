/*
 * Tests check-in, release and purge of alpha-spec.txt against the sample repository. Each test
 * retrieves or locks the document, mostly through LockAndEdit, which stores the local path in
 * m_path. It then changes the local copy and calls one FileOperationHelper operation. Finally it
 * checks three things: the backing file in the repository folder, the lock state and the manifest
 * record of the local file. m_path must be set within the same test before it is read, because
 * xUnit creates a new instance of the class for each test.
 */
using System;
using System.IO;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using Xunit;

namespace RENRALIO.Tests.FileResources
{
    /// <summary>
    /// A locked document's local file checked in, kept or undone, and the local file purged,
    /// through FileOperationHelper and the stand-in plug-in.
    /// </summary>
    public class CheckInTests : FileResourceTestBase
    {
        /// <summary>
        /// Local path of alpha-spec.txt, set by Retrieve or LockAndEdit; it stays null until one of
        /// them runs in the current test.
        /// </summary>
        private string m_path;

        [Fact]
        public void UpdateChecksInTheLocalFileUnderTheLockAndKeepsIt()
        {
            // Without the lock the retrieved copy is read-only, so the edit below goes through
            // Write, which lifts and restores the attribute.
            m_path = FileOperationHelper.Retrieve(Connection, AlphaSpec);
            Write(m_path, "edited without the lock");
            // Checking in without the lock must fail: the LockRequiredException arrives wrapped in
            // the exception that ends the batch, and the repository file keeps its old text.
            BatchExecutionTerminatedException refused = Assert.Throws<BatchExecutionTerminatedException>(
                () => FileOperationHelper.Update(Connection, AlphaSpec, null, true, false));
            Assert.IsType<LockRequiredException>(refused.InnerException);
            Assert.NotEqual("edited without the lock", File.ReadAllText(RepositoryFile("alpha-spec.txt")));

            // LockAndEdit takes the lock and writes "edited" into the local file, so the next
            // Update holds the lock it needs.
            LockAndEdit();
            // Update checks in the local file but leaves the lock in place, as the IsLocked
            // assertion below requires.
            FileOperationHelper.Update(Connection, AlphaSpec, "checked in", true, false);

            Assert.Equal("edited", File.ReadAllText(RepositoryFile("alpha-spec.txt")));
            LockDescriptor lockDescriptor;
            Assert.True(FileOperationHelper.IsLocked(Connection, AlphaSpec, out lockDescriptor));
            // The local file is recorded as the repository's new file.
            Assert.False(FileResourceManager.HasLocalFileChanged(m_path));
            // The manifest's synchronization time must equal the repository file's new write time;
            // later retrievals compare against this time to decide whether the repository changed.
            Assert.Equal(File.GetLastWriteTime(RepositoryFile("alpha-spec.txt")), ManifestXmlDocument.GetFileMetaData(m_path).LastUpdateTimeAtSynchronization);
        }

        [Fact]
        public void UpdateChecksInAFileFromElsewhere()
        {
            // The file lies in the working folder's root, outside the document's own
            // Projects/Alpha path, and is checked in by its full path.
            string external = Path.Combine(WorkingFolder, "external.txt");
            File.WriteAllText(external, "written elsewhere");

            // This overload takes the loaded instance and the path of the file to check in; no
            // lock is taken beforehand, yet the repository file must take the external text.
            FileOperationHelper.Update(Connection, Load(AlphaSpec, LoadModifiers.None), external, null, false, false, null);

            Assert.Equal("written elsewhere", File.ReadAllText(RepositoryFile("alpha-spec.txt")));
        }

        [Fact]
        public void UpdateChecksInTheLocalFileOfAnotherConnection()
        {
            // A second connection with a working directory of its own; the base class closes it
            // and deletes that directory after the test.
            RepositoryConnection other = OpenOtherConnection(Environment.UserName);
            LockDescriptor lockDescriptor;
            // LockAndRetrieve returns the local path under the other connection's working
            // directory; a locked copy is writable, so File.WriteAllText can write it directly.
            File.WriteAllText(FileOperationHelper.LockAndRetrieve(other, AlphaSpec, null, false, false, out lockDescriptor), "edited through the other connection");

            // The file is taken from the working directory of the connection the instance came from.
            FileOperationHelper.Update(Connection, Load(other, AlphaSpec, LoadModifiers.IncludeFileBackedDescriptor), other, null, true, false, null);

            // The check-in through the main connection succeeds although the lock was taken
            // through the other connection.
            Assert.Equal("edited through the other connection", File.ReadAllText(RepositoryFile("alpha-spec.txt")));
        }

        [Fact]
        public void UpdateAndReleaseLockChecksInAndUnlocks()
        {
            LockAndEdit();

            // Checks in and releases the lock in one call, unlike Update, which keeps it.
            FileOperationHelper.UpdateAndReleaseLock(Connection, AlphaSpec, "checked in", true, false);

            Assert.Equal("edited", File.ReadAllText(RepositoryFile("alpha-spec.txt")));
            LockDescriptor lockDescriptor;
            Assert.False(FileOperationHelper.IsLocked(Connection, AlphaSpec, out lockDescriptor));
            // Retrieved again, the checked-in file is no conflict and becomes read-only.
            FileOperationHelper.Retrieve(Connection, AlphaSpec);
            // m_path still holds the path LockAndEdit set; the retrieval left the checked-in
            // "edited" text in place.
            Assert.Equal("edited", File.ReadAllText(m_path));
            // Once the lock is gone the retrieved copy loses write access, seen through the
            // ReadOnly flag.
            Assert.True((File.GetAttributes(m_path) & FileAttributes.ReadOnly) != 0);
        }

        [Fact]
        public void UpdatingChangedPropertiesCommitsThemAndThenManagesTheLock()
        {
            // Loaded without file or lock descriptors; the description is changed on the instance
            // only, not yet in the repository.
            ICCLInstance document = Load(AlphaSpec, LoadModifiers.None);
            document.SetAsString("Description", "described again");

            // The array names the property values to commit; the assertions read the returned
            // instance, not document.
            ICCLInstance updated = FileOperationHelper.Update(Connection, document, new[] { document.GetPropertyValue("Description") }, true, null, false, false, null);

            Assert.Equal("described again", Load(AlphaSpec, LoadModifiers.None).GetPropertyValue("Description").StringValue);
            // The refreshed instance carries its descriptors; the lock is kept after the commit.
            Assert.Equal(AlphaSpecPath, FileBackedDescriptorAccessor.GetFrom(updated).RelativePath);
            Assert.True(LockDescriptorAccessor.GetFrom(updated).ActiveUserHoldsLock);

            document.SetAsString("Description", "released");
            // The same instance, changed again, is committed and its lock released in one call.
            FileOperationHelper.UpdateAndReleaseLock(Connection, document, new[] { document.GetPropertyValue("Description") }, false, null, true, false, null);
            LockDescriptor lockDescriptor;
            Assert.False(FileOperationHelper.IsLocked(Connection, AlphaSpec, out lockDescriptor));
            Assert.Equal("released", Load(AlphaSpec, LoadModifiers.None).GetPropertyValue("Description").StringValue);
        }

        [Fact]
        public void KeepRepositoryChangesReleasesTheLockWithoutCheckingIn()
        {
            // Captured before the edit, so the assertion below can show that the repository file
            // is untouched.
            string original = File.ReadAllText(RepositoryFile("alpha-spec.txt"));
            LockAndEdit();

            // The lock is released while the local "edited" text stays where it is and is not
            // checked in.
            FileOperationHelper.KeepRepositoryChangesAndReleaseLock(Connection, AlphaSpec, null, true, false);

            LockDescriptor lockDescriptor;
            Assert.False(FileOperationHelper.IsLocked(Connection, AlphaSpec, out lockDescriptor));
            Assert.Equal(original, File.ReadAllText(RepositoryFile("alpha-spec.txt")));
            Assert.Equal("edited", File.ReadAllText(m_path));
        }

        [Fact]
        public void UndoReleasesTheLockAndPurgesTheLocalFileBackingUpItsChangesWhenAsked()
        {
            LockAndEdit();

            // This call purges the local file and keeps its changes in a backup, as the assertions
            // below show; the manifest record goes with the file.
            FileOperationHelper.UndoRepositoryChangesAndReleaseLock(Connection, AlphaSpec, null, false, true, true, false);

            LockDescriptor lockDescriptor;
            Assert.False(FileOperationHelper.IsLocked(Connection, AlphaSpec, out lockDescriptor));
            Assert.False(File.Exists(m_path));
            Assert.Null(ManifestXmlDocument.GetFileMetaData(m_path));
            // Backups sit beside the file, named with a leading tilde and a trailing tilde and
            // number; the first one is ~alpha-spec.txt~1.
            string backup = Path.Combine(Path.GetDirectoryName(m_path), "~alpha-spec.txt~1");
            Assert.Equal("edited", File.ReadAllText(backup));

            // By default the backups go and local changes are not backed up.
            LockAndEdit();
            // The shorter overload; the earlier ~alpha-spec.txt~1 must be gone afterwards as well.
            FileOperationHelper.UndoRepositoryChangesAndReleaseLock(Connection, AlphaSpec, null, true, false);
            Assert.False(File.Exists(m_path));
            Assert.Empty(FileResourceManager.GetExistingBackupsOfFile(m_path));
        }

        [Fact]
        public void PurgeLocalRemovesTheLocalFileAndItsRecord()
        {
            m_path = FileOperationHelper.Retrieve(Connection, AlphaSpec);

            // Purging touches only the working directory: the manifest entry and the local file
            // go, while the repository's backing file must remain.
            FileOperationHelper.PurgeLocal(Connection, AlphaSpec, null, false, false);

            Assert.False(File.Exists(m_path));
            Assert.False(FileResourceManager.IsManagedFile(m_path));
            Assert.True(File.Exists(RepositoryFile("alpha-spec.txt")));
        }

        /// <summary>
        /// Locks alpha-spec.txt, retrieves it and writes "edited" into the local file.
        /// </summary>
        private void LockAndEdit()
        {
            LockDescriptor lockDescriptor;
            // Stores the returned local path in m_path for the calling test; the out lock
            // descriptor is not used.
            m_path = FileOperationHelper.LockAndRetrieve(Connection, AlphaSpec, null, false, false, out lockDescriptor);
            // Written directly, without Write, because a copy retrieved under the lock is not
            // read-only.
            File.WriteAllText(m_path, "edited");
        }
    }
}
