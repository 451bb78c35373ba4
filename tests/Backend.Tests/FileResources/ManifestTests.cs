/*
 * Works directly on ManifestXmlDocument in a fresh temporary folder, with no repository. File
 * records are written, read back under names in any case, rewritten and removed. A hand-written
 * manifest checks that a UTC time in the universal sortable pattern is read. Folder records are
 * shown to land in the manifest of the parent folder. Dispose clears the attributes of every file
 * before deleting the tree.
 */
using System;
using System.IO;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.ECSystem;
using Xunit;

namespace RENRALIO.Tests.FileResources
{
    /// <summary>
    /// The records of manifest.xml that the local cache rests on: a file's record in the manifest
    /// of its own folder, a folder's record in the manifest of its parent, names matched without
    /// regard to case.
    /// </summary>
    public class ManifestTests : IDisposable
    {
        /// <summary>
        /// A fixed local time, so that the time read back can be compared exactly.
        /// </summary>
        private static readonly DateTime s_synchronized = new DateTime(2024, 2, 3, 4, 5, 6, DateTimeKind.Local);

        /// <summary>
        /// A GUID in N format gives each test instance, and so each fact, its own folder.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "ManifestTests_" + Guid.NewGuid().ToString("N"));

        public ManifestTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        [Fact]
        public void AFileRecordIsWrittenReadMatchedWithoutCaseAndRemoved()
        {
            FileMetaData record = new FileMetaData();
            // The mixed-case name is stored in lower case, as the read below shows.
            record.FileName = "Report.TXT";
            record.Key = new ECTypedKey(Utility.TYPESYSTEM_CCLOBJ, "StandInRepository", "Document", "d-report");
            record.PluginID = "StandInRepository";
            record.LastUpdateTimeAtSynchronization = s_synchronized;
            record.HashName = "SHA1";
            record.Checksum = "first";
            // The record goes into the manifest of the folder passed in, not of the file path.
            ManifestXmlDocument.SetFileMetaData(m_folder, record);

            // Records are looked up by the full path of the file.
            FileMetaData read = ManifestXmlDocument.GetFileMetaData(Path.Combine(m_folder, "report.txt"));
            Assert.Equal("report.txt", read.FileName);
            Assert.Equal("d-report", read.Key.InstanceId);
            Assert.Equal("Document", read.Key.ClassName);
            Assert.Equal("StandInRepository", read.PluginID);
            Assert.Equal(s_synchronized, read.LastUpdateTimeAtSynchronization);
            Assert.Equal("first", read.Checksum);
            Assert.Equal("SHA1", read.HashName);

            // A record written again without a checksum keeps the one it had.
            record.Checksum = null;
            // The new time replaces the old one, unlike the null checksum.
            record.LastUpdateTimeAtSynchronization = s_synchronized.AddHours(1);
            ManifestXmlDocument.SetFileMetaData(m_folder, record);
            read = ManifestXmlDocument.GetFileMetaData(Path.Combine(m_folder, "REPORT.txt"));
            Assert.Equal("first", read.Checksum);
            Assert.Equal(s_synchronized.AddHours(1), read.LastUpdateTimeAtSynchronization);
            // Rewriting replaced the earlier record rather than adding a second one.
            Assert.Single(ManifestXmlDocument.GetAllFileMetaData(m_folder));
            // RecordExists works on a loaded manifest, built here from the path of the file named
            // by MANIFEST.
            Assert.True(new ManifestXmlDocument(Path.Combine(m_folder, ManifestXmlDocument.MANIFEST)).RecordExists(Path.Combine(m_folder, "report.txt")));

            ManifestXmlDocument.RemoveFileMetaData(Path.Combine(m_folder, "report.txt"));
            Assert.Null(ManifestXmlDocument.GetFileMetaData(Path.Combine(m_folder, "report.txt")));
            // A name that was never written also reads as null.
            Assert.Null(ManifestXmlDocument.GetFileMetaData(Path.Combine(m_folder, "never-written.txt")));
        }

        [Fact]
        public void ASynchronizationTimeInTheUniversalPatternIsRead()
        {
            // The element is named LastUpdateTimeAtDownload, and the reader maps it to
            // LastUpdateTimeAtSynchronization.
            File.WriteAllText(Path.Combine(m_folder, ManifestXmlDocument.MANIFEST),
                "<DocumentServiceManifest><Document FileName=\"old.txt\"><LastUpdateTimeAtDownload>2000-01-01 00:00:00Z</LastUpdateTimeAtDownload></Document></DocumentServiceManifest>");

            FileMetaData read = ManifestXmlDocument.GetFileMetaData(Path.Combine(m_folder, "old.txt"));

            // The comparison is made in UTC, so it holds whatever kind the value is read back as.
            Assert.Equal(new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc), read.LastUpdateTimeAtSynchronization.ToUniversalTime());
        }

        [Fact]
        public void AFolderRecordLivesInTheManifestOfItsParent()
        {
            string folder = Path.Combine(m_folder, "Sub");
            Directory.CreateDirectory(folder);
            FolderMetaData record = new FolderMetaData();
            record.FolderName = "Sub";
            record.Key = new ECTypedKey(Utility.TYPESYSTEM_CCLOBJ, "StandInRepository", "Folder", "f-sub");
            record.ProviderId = "StandInRepository";
            // Given the folder's own path, the record is written into the parent's manifest, as
            // the next two asserts show.
            ManifestXmlDocument.SetFolderMetaData(folder, record);

            Assert.True(File.Exists(Path.Combine(m_folder, ManifestXmlDocument.MANIFEST)));
            Assert.False(File.Exists(Path.Combine(folder, ManifestXmlDocument.MANIFEST)));
            // Lookup by the upper-case name still matches, and the stored name comes back in lower
            // case.
            FolderMetaData read = ManifestXmlDocument.GetFolderMetaData(Path.Combine(m_folder, "SUB"));
            Assert.Equal("sub", read.FolderName);
            Assert.Equal("f-sub", read.Key.InstanceId);
            Assert.Equal("StandInRepository", read.ProviderId);
            Assert.Single(ManifestXmlDocument.GetAllFolderMetaData(m_folder));
            // A folder record is not counted among the file records.
            Assert.Empty(ManifestXmlDocument.GetAllFileMetaData(m_folder));

            ManifestXmlDocument.RemoveFolderMetaData(folder);
            Assert.Null(ManifestXmlDocument.GetFolderMetaData(folder));
        }

        public void Dispose()
        {
            foreach (string file in Directory.GetFiles(m_folder, "*", SearchOption.AllDirectories))
            {
                // Directory.Delete refuses read-only files on Windows, so the attributes are reset
                // first.
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(m_folder, true);
        }
    }
}
