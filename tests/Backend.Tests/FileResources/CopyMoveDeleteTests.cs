/*
 * Copies, moves and deletes alpha-spec.txt and checks both the repository and the relative path
 * the document resolves to. A copy gets a new instance id under the target folder while the source
 * stays where it was. A move keeps the id and changes only the path. A delete removes the instance
 * and its backing file.
 */
using System.IO;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.FileSystemResource;
using Xunit;

namespace RENRALIO.Tests.FileResources
{
    /// <summary>
    /// Documents copied, moved and deleted through FileOperationHelper and the stand-in
    /// plug-in; a document's place is the folder its parent relationship names.
    /// </summary>
    public class CopyMoveDeleteTests : FileResourceTestBase
    {
        [Fact]
        public void CopiesADocumentWithItsFileIntoAnotherFolder()
        {
            // The third argument is the moniker of the target folder, f-beta, whose path is
            // Projects/Beta.
            ICCLInstance copy = FileOperationHelper.CopyFile(Connection, AlphaSpec, "StandInRepository:f-beta", "copied");

            Assert.NotEqual("d-alpha-spec", copy.InstanceId);
            string copyPath;
            // Monikers are built as plug-in id, colon, instance id; FileExists hands back the
            // relative path, where the copy keeps the name alpha-spec.txt.
            Assert.True(FileOperationHelper.FileExists(Connection, "StandInRepository:" + copy.InstanceId, out copyPath));
            Assert.Equal(Path.Combine("Projects", "Beta", "alpha-spec.txt"), copyPath);
            string sourcePath;
            Assert.True(FileOperationHelper.FileExists(Connection, AlphaSpec, out sourcePath));
            Assert.Equal(AlphaSpecPath, sourcePath);

            string retrieved = FileOperationHelper.Retrieve(Connection, "StandInRepository:" + copy.InstanceId);
            Assert.Equal(File.ReadAllText(RepositoryFile("alpha-spec.txt")), File.ReadAllText(retrieved));
        }

        [Fact]
        public void MovesADocumentBetweenFoldersAndToAndFromTheRoot()
        {
            ICCLInstance moved = FileOperationHelper.MoveFile(Connection, AlphaSpec, "StandInRepository:f-beta", null);
            Assert.Equal("d-alpha-spec", moved.InstanceId);
            Assert.Equal(Path.Combine("Projects", "Beta", "alpha-spec.txt"), FileBackedDescriptorAccessor.GetFrom(moved).RelativePath);

            // A null target folder moves the document to the root, leaving only the file name as
            // its relative path.
            moved = FileOperationHelper.MoveFile(Connection, AlphaSpec, null, null);
            Assert.Equal("alpha-spec.txt", FileBackedDescriptorAccessor.GetFrom(moved).RelativePath);

            moved = FileOperationHelper.MoveFile(Connection, AlphaSpec, "StandInRepository:f-archive", null);
            string path;
            FileOperationHelper.FileExists(Connection, AlphaSpec, out path);
            Assert.Equal(Path.Combine("Archive", "alpha-spec.txt"), path);
        }

        [Fact]
        public void DeletesADocumentWithItsFile()
        {
            FileOperationHelper.Delete(Connection, AlphaSpec, "no longer needed", false);

            string path;
            Assert.False(FileOperationHelper.FileExists(Connection, AlphaSpec, out path));
            // Load returns null when the query finds no instance.
            Assert.Null(Load(AlphaSpec, LoadModifiers.None));
            Assert.False(File.Exists(RepositoryFile("alpha-spec.txt")));
            // The other document's backing file must survive the delete.
            Assert.True(File.Exists(RepositoryFile("beta-notes.txt")));
        }
    }
}
