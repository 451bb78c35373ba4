/*
 * Checks how FileResourceManager judges a retrieved file against its manifest record and the
 * repository copy, and how a managed file maps back to the key of its document. It also checks how
 * FolderResourceManager places folders in the working directory. The first test walks one file
 * through states in a fixed order: freshly retrieved, touched, edited, changed in the repository,
 * then marked synchronized. Each step builds on the one before it, so the steps cannot be
 * reordered.
 */
using System;
using System.IO;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.ECSystem;
using Xunit;

namespace RENRALIO.Tests.FileResources
{
    /// <summary>
    /// The connection's local cache kept by FileResourceManager, FolderResourceManager and
    /// manifest.xml: local and repository changes, the synchronized mark and a local file back to
    /// the key of its document.
    /// </summary>
    public class LocalCacheTests : FileResourceTestBase
    {
        /// <summary>
        /// Loading with the file-backed descriptor gives the manager the file's relative path and
        /// the repository's update time.
        /// </summary>
        private const LoadModifiers Descriptors = LoadModifiers.IncludeFileBackedDescriptor;

        [Fact]
        public void DetectsLocalAndRepositoryChangesUntilMarkedSynchronized()
        {
            string path = FileOperationHelper.Retrieve(Connection, AlphaSpec);
            FileResourceManager manager = new FileResourceManager(Connection);
            ICCLInstance document = Load(AlphaSpec, Descriptors);
            Assert.Equal(path, manager.GetFileLocation(document));
            // Right after retrieval, the local copy matches the repository copy.
            Assert.True(manager.IsLocalFileSameAsRepository(document));

            // A new write time alone is no change; the recorded time is put back.
            File.SetLastWriteTime(path, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Local));
            Assert.False(manager.HasLocalFileChanged(document));
            Assert.NotEqual(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Local), File.GetLastWriteTime(path));

            Write(path, "changed here");
            Assert.True(manager.HasLocalFileChanged(document));
            // After a local edit, the two copies no longer match.
            Assert.False(manager.IsLocalFileSameAsRepository(document));

            DateTime repositoryTime = new DateTime(2030, 5, 6, 7, 8, 9, DateTimeKind.Local);
            File.SetLastWriteTime(RepositoryFile("alpha-spec.txt"), repositoryTime);
            // The reload is needed because the descriptor holds the repository time as of loading,
            // so the old instance would still show the earlier time.
            document = Load(AlphaSpec, Descriptors);
            Assert.True(manager.HasRepositoryFileChanged(document));

            // This records the plug-in, the relative path and the repository time as the
            // synchronized state, so all three checks below flip even though the local edit
            // remains.
            manager.SetAsSynchronizedWithRepository(document, "StandInRepository", AlphaSpecPath, repositoryTime);
            Assert.False(manager.HasRepositoryFileChanged(document));
            Assert.False(manager.HasLocalFileChanged(document));
            Assert.True(manager.IsLocalFileSameAsRepository(document));
            // The manifest checksum now equals the manager's hash of the edited local file.
            Assert.Equal(manager.GetHash(document), ManifestXmlDocument.GetFileMetaData(path).Checksum);
        }

        [Fact]
        public void MapsAManagedLocalFileBackToTheKeyOfItsDocument()
        {
            string path = FileOperationHelper.Retrieve(Connection, AlphaSpec);
            string stranger = Path.Combine(Path.GetDirectoryName(path), "stranger.txt");
            File.WriteAllText(stranger, "not from the repository");

            ECTypedKey key;
            // The key comes from the manifest record beside the file, and the stranger file has no
            // such record.
            Assert.True(FileResourceManager.TryGetKeyFromFileResource(path, out key));
            Assert.True(FileResourceManager.IsManagedFile(path));
            Assert.Equal("d-alpha-spec", key.InstanceId);
            Assert.Equal("Document", key.ClassName);
            // The key finds the document again.
            string relativePath;
            Assert.True(FileOperationHelper.FileExists(Connection, key, out relativePath));
            Assert.Equal(AlphaSpecPath, relativePath);

            Assert.False(FileResourceManager.TryGetKeyFromFileResource(stranger, out key));
            // When no key is found, the out key is null.
            Assert.Null(key);
            Assert.False(FileResourceManager.IsManagedFile(stranger));
        }

        [Fact]
        public void AFolderIsLocatedInTheWorkingDirectoryButCannotBeHashed()
        {
            FolderResourceManager manager = new FolderResourceManager(Connection);
            ICCLInstance folder = Load("StandInRepository:f-alpha", LoadModifiers.IncludeFolderBackedDescriptor);

            // Folder locations are built from the working folder and the folder's relative path,
            // Projects/Alpha for f-alpha.
            Assert.Equal(WorkingFolder, manager.WorkingDirectory);
            Assert.Equal(LocalFile(Path.Combine("Projects", "Alpha")), manager.GetFolderLocation(folder));
            Assert.False(manager.IsHashable());
            Assert.Throws<HashNotSupportedException>(() => manager.GetHash(folder));
            // A document loaded without the folder-backed descriptor has no folder location.
            Assert.Throws<FolderBackedDescriptorMissingException>(() => manager.GetFolderLocation(Load(AlphaSpec, LoadModifiers.None)));
        }
    }
}
