using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Operations;
using RENRALIO.Exceptions;
using Xunit;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// The file hashes that tell whether a retrieved file changed locally (FileHashGenerator,
    /// reached through the file resource manager and the manifest of the working directory: a
    /// named algorithm, or MD4 when the manifest names an empty one or "MD4"), and SharedDocument.
    /// </summary>
    public class FileHashTests
    {
        [Fact]
        public void ARetrievedFileIsHashedToTellLocalChanges()
        {
            using (TestRepository repository = new TestRepository())
            {
                string local = Retrieve(repository, "d-readme", out ICCLInstance readme);
                FileMetaData record = ManifestXmlDocument.GetFileMetaData(local);

                string sha1 = Hex(SHA1.Create().ComputeHash(File.ReadAllBytes(local)));
                Assert.Equal("SHA1", record.HashName);
                Assert.Equal(sha1, record.Checksum);
                Assert.Equal(sha1, new FileResourceManager(repository.Connection).GetHash(readme));
                Assert.False(FileResourceManager.HasLocalFileChanged(local));

                File.SetAttributes(local, FileAttributes.Normal);
                File.WriteAllText(local, "changed locally");
                Assert.True(FileResourceManager.HasLocalFileChanged(local));
            }
        }

        [Fact]
        public void AManifestWithAnEmptyHashNameOrMD4ComparesMD4Digests()
        {
            // RFC 1320 test vectors: an empty file, a short one and one over a block long.
            string[][] vectors =
            {
                new[] { "", "31D6CFE0D16AE931B73C59D7E0C089C0" },
                new[] { "message digest", "D9130A8164549FE818874806E1C7014B" },
                new[] { "12345678901234567890123456789012345678901234567890123456789012345678901234567890", "E33B4DDC9C38F2199C3E7B164FCC0536" },
            };
            using (TestRepository repository = new TestRepository())
            {
                string local = Retrieve(repository, "d-index", out ICCLInstance index);
                File.SetAttributes(local, FileAttributes.Normal);
                foreach (string[] vector in vectors)
                {
                    foreach (string hashName in new[] { "", "MD4" })
                    {
                        File.WriteAllText(local, vector[0]);
                        SetRecord(local, hashName, vector[1]);
                        Assert.False(FileResourceManager.HasLocalFileChanged(local), vector[0]);
                    }
                    File.WriteAllText(local, vector[0] + "!");
                    SetRecord(local, "MD4", vector[1]);
                    Assert.True(FileResourceManager.HasLocalFileChanged(local), vector[0]);
                }

                // A hash name no algorithm answers to gives no hash at all.
                SetRecord(local, "NoSuchHash", vectors[0][1]);
                Assert.Throws<EnvironmentalException>(() => FileResourceManager.HasLocalFileChanged(local));
            }
        }

        [Fact]
        public void SharedDocumentWaitsForAFileLockedByAnotherStream()
        {
            using (TestRepository repository = new TestRepository())
            {
                string path = Path.Combine(repository.Folder, "files", "readme.txt");
                using (FileStream shared = SharedDocument.Open(path, FileMode.Open, FileAccess.Read))
                using (StreamReader reader = new StreamReader(shared))
                {
                    Assert.Equal(File.ReadAllText(path), reader.ReadToEnd());
                }

                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.Throws<FileLockedException>(() => SharedDocument.Open(path, FileMode.Open, FileAccess.Read, 10, 2));
                }

                Assert.Throws<ArgumentException>(() => SharedDocument.Open(path, FileMode.Open, FileAccess.Read, 0, 2));
                Assert.Throws<ArgumentException>(() => SharedDocument.Open(path, FileMode.Open, FileAccess.Read, 10, 0));
                Assert.Throws<FileNotFoundException>(() => SharedDocument.Open(path + ".missing", FileMode.Open, FileAccess.Read, 10, 2));
            }
        }

        /// <summary>
        /// Retrieves the backing file of a document into a working directory in the repository's
        /// temporary folder and returns its local path.
        /// </summary>
        private static string Retrieve(TestRepository repository, string documentId, out ICCLInstance document)
        {
            WorkingDirectory.SetIn(repository.Connection, new WorkingDirectory(Path.Combine(repository.Folder, "work")));
            document = RepositoryQueries.Load(repository.Connection, "Document", documentId);
            BatchExecutionController<ICCLInstance> controller = new BatchExecutionController<ICCLInstance>(false);
            ExecutionError error = null;
            controller.ExecutionResultAvailable += (sender, e) => error = e.Result.Error;
            RepositoryQueries.Service.ExecuteOperations(repository.Connection, new[] { document }, new ECOperation[] { PersistenceOperation.RetrieveBackingFile },
                null, LoadModifiers.None, WriteModifiers.None, controller);
            Assert.Null(error);
            return new FileResourceManager(repository.Connection).GetFileLocation(document);
        }

        /// <summary>
        /// Makes the manifest record of the file hold a checksum of the hash name and a
        /// synchronization time other than the file's, so the file is hashed again.
        /// </summary>
        private static void SetRecord(string path, string hashName, string checksum)
        {
            FileMetaData record = ManifestXmlDocument.GetFileMetaData(path);
            record.HashName = hashName;
            record.Checksum = checksum;
            record.LastUpdateTimeAtSynchronization = new DateTime(2000, 1, 1);
            ManifestXmlDocument.SetFileMetaData(Path.GetDirectoryName(path), record);
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }
    }
}
