/*
 * Tests a round trip through FileOperationHelper on the connection that FileResourceTestBase
 * provides. A file written in a private temporary folder is inserted into folder f-beta, found
 * again by its moniker and exported back out. A second test checks which monikers FileExists
 * accepts and that exporting a folder fails. The temporary folder belongs to one test instance and
 * is removed in Dispose before the base class cleans up.
 */
using System.IO;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.ECSystem.Operations;
using Xunit;

namespace RENRALIO.Tests.FileResources
{
    /// <summary>
    /// A local file inserted as a new document of a folder, the document's file exported
    /// elsewhere, and FileExists, through FileOperationHelper and the stand-in plug-in.
    /// </summary>
    public class InsertAndExportTests : FileResourceTestBase
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so each test gets its own folder for the
        /// source file and the export target.
        /// </summary>
        private readonly string m_elsewhere = NewTempFolder();

        [Fact]
        public void InsertsALocalFileAsADocumentAndExportsIt()
        {
            string source = Path.Combine(m_elsewhere, "report.txt");
            File.WriteAllText(source, "a new report");

            ICCLInstance inserted = FileOperationHelper.InsertFile(Connection, "StandInRepository:f-beta", source, (string)null, "new report");

            Assert.False(string.IsNullOrEmpty(inserted.InstanceId));
            Assert.Equal("report.txt", inserted.GetPropertyValue("FileName").StringValue);
            // 12 is the byte count of "a new report": WriteAllText writes UTF-8 without a byte
            // order mark, and all twelve characters are ASCII.
            Assert.Equal(12.0, inserted.GetPropertyValue("FileSize").DoubleValue);
            // The moniker is the plug-in name, a colon and the new instance id, the same form as
            // the f-beta moniker passed to InsertFile.
            string moniker = "StandInRepository:" + inserted.InstanceId;
            string relativePath;
            Assert.True(FileOperationHelper.FileExists(Connection, moniker, out relativePath));
            // The new file lands under the folder it was inserted into, Projects/Beta, with its
            // own file name.
            Assert.Equal(Path.Combine("Projects", "Beta", "report.txt"), relativePath);

            string exportFolder = Path.Combine(m_elsewhere, "export");
            Directory.CreateDirectory(exportFolder);
            // ExportFile returns the name of the file it wrote, here the original name.
            Assert.Equal("report.txt", FileOperationHelper.ExportFile(Connection, moniker, exportFolder, null));
            Assert.Equal("a new report", File.ReadAllText(Path.Combine(exportFolder, "report.txt")));
        }

        [Fact]
        public void FileExistsOnlyForADocumentWithAFile()
        {
            ICCLInstance document;
            Assert.True(FileOperationHelper.FileExists(Connection, AlphaSpec, out document));
            Assert.Equal("d-alpha-spec", document.InstanceId);
            Assert.Equal(AlphaSpecPath, FileBackedDescriptorAccessor.GetFrom(document).RelativePath);

            string relativePath;
            // A folder, an equipment instance and an unknown id all answer false.
            Assert.False(FileOperationHelper.FileExists(Connection, "StandInRepository:f-alpha", out relativePath));
            Assert.False(FileOperationHelper.FileExists(Connection, "StandInRepository:e-p101", out relativePath));
            Assert.False(FileOperationHelper.FileExists(Connection, "StandInRepository:no-such-id", out relativePath));
            // After the call for the unknown id, the out path is null.
            Assert.Null(relativePath);

            // A folder has no file to export.
            BatchExecutionTerminatedException refused = Assert.Throws<BatchExecutionTerminatedException>(
                () => FileOperationHelper.ExportFile(Connection, "StandInRepository:f-alpha", m_elsewhere, null));
            // The refusal arrives wrapped: the batch is terminated, and the missing-descriptor
            // error is its inner exception.
            Assert.IsType<FileBackedDescriptorMissingException>(refused.InnerException);
        }

        public override void Dispose()
        {
            // The test's own folder goes first, then the base class disposes its state.
            DeleteFolder(m_elsewhere);
            base.Dispose();
        }
    }
}
