/*
 * Tests the lifetime of folders against the working directory. Inserting a folder under f-projects
 * creates Projects/name locally, and renaming it through Update changes the relative path that
 * FolderExists reports. Deleting it makes FolderExists return false with a null path. A folder
 * inserted with no parent is created at the working directory root and keeps the instance id it
 * was given.
 */
using System.IO;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.FileSystemResource;
using Xunit;

namespace RENRALIO.Tests.FileResources
{
    /// <summary>
    /// Folders created, found, updated and deleted through FolderOperationHelper and the
    /// stand-in plug-in, which lays a folder out in the working directory under its parents.
    /// </summary>
    public class FolderTests : FileResourceTestBase
    {
        [Fact]
        public void CreatesFindsUpdatesAndDeletesAFolder()
        {
            // The fourth argument is the instance id; null here, so the id is read back from the
            // returned instance to build the moniker.
            ICCLInstance created = FolderOperationHelper.InsertFolder(Connection, "StandInRepository:f-projects", "Gamma", (string)null, "new folder");

            string moniker = "StandInRepository:" + created.InstanceId;
            string relativePath;
            Assert.True(FolderOperationHelper.FolderExists(Connection, moniker, out relativePath));
            Assert.Equal(Path.Combine("Projects", "Gamma"), relativePath);
            Assert.True(Directory.Exists(LocalFile(relativePath)));

            // Loaded with its folder descriptor, then renamed by setting Name and committed
            // through Update.
            ICCLInstance folder = Load(moniker, LoadModifiers.IncludeFolderBackedDescriptor);
            folder.SetAsString("Name", "Delta");
            FolderOperationHelper.Update(Connection, folder, "renamed", false, false);
            Assert.True(FolderOperationHelper.FolderExists(Connection, moniker, out relativePath));
            Assert.Equal(Path.Combine("Projects", "Delta"), relativePath);

            // A new folder where the renamed one stood gets a parent link of its own.
            ICCLInstance again = FolderOperationHelper.InsertFolder(Connection, "StandInRepository:f-projects", "Gamma", (string)null, (string)null);
            Assert.True(FolderOperationHelper.FolderExists(Connection, "StandInRepository:" + again.InstanceId, out relativePath));
            Assert.Equal(Path.Combine("Projects", "Gamma"), relativePath);
            Assert.True(FolderOperationHelper.FolderExists(Connection, moniker, out relativePath));
            Assert.Equal(Path.Combine("Projects", "Delta"), relativePath);

            // After the delete, FolderExists on the same moniker reports false.
            FolderOperationHelper.Delete(Connection, moniker, "removed", false);
            Assert.False(FolderOperationHelper.FolderExists(Connection, moniker, out relativePath));
            // A missing folder gives a null out path.
            Assert.Null(relativePath);
        }

        [Fact]
        public void AFolderWithoutParentIsCreatedAtTheRoot()
        {
            // The null parent places the folder at the root; the given id f-epsilon becomes its
            // instance id.
            ICCLInstance created = FolderOperationHelper.InsertFolder(Connection, (string)null, "Epsilon", "f-epsilon", (string)null);

            Assert.Equal("f-epsilon", created.InstanceId);
            Assert.Equal("Epsilon", FolderBackedDescriptorAccessor.GetFrom(created).RelativePath);
            Assert.True(Directory.Exists(LocalFile("Epsilon")));
            ICCLInstance found;
            // This overload takes an instance and returns the found instance; the document moniker
            // AlphaSpec is no folder, so it gives false and null.
            Assert.True(FolderOperationHelper.FolderExists(Connection, created, out found));
            Assert.False(FolderOperationHelper.FolderExists(Connection, AlphaSpec, out found));
            Assert.Null(found);
        }

    }
}
