/*
 * Drives retrieval of alpha-spec.txt while setting the text and write time of the repository's
 * backing file directly, so each test controls whether the repository side changed; the local side
 * is changed through Write. A local change turns a retrieval into a
 * FileRetrievalConflictException, which RetrieveConflict unwraps. Retrieving again with a
 * ResourceConflictHandling choice settles the conflict, and overwriting keeps the local text in a
 * numbered backup beside the file. A registered TransferHook records the transfer events and can
 * cancel a transfer through the code it returns for the start event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Operations;
using Xunit;

namespace RENRALIO.Tests.FileResources
{
    /// <summary>
    /// A document's file retrieved into the connection's working directory through
    /// FileOperationHelper, the persistence service and the stand-in plug-in's retrieval
    /// controller: the transfer decision, the conflicts with their choices, the backups and the
    /// transfer events.
    /// </summary>
    public class FileRetrievalTests : FileResourceTestBase
    {
        /// <summary>
        /// The conflict messages and display string are compared exactly, so any change to their
        /// wording must be repeated here.
        /// </summary>
        private const string WarnLocalChanged = "The local copy of the file has been changed.";
        private const string WarnServerLocalChanged = "The file has been changed both in the repository and in the local copy.";
        private const string OverwriteLocalChanges = "Overwrite the local changes with the repository file";

        /// <summary>
        /// Base write time for the repository file; later times add whole minutes to it, so
        /// comparisons with the manifest's recorded time are exact.
        /// </summary>
        private static readonly DateTime s_firstTime = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Local);

        [Fact]
        public void RetrievesAFileReadOnlyAndRecordsItInTheManifest()
        {
            string path = FileOperationHelper.Retrieve(Connection, AlphaSpec);

            // The local path mirrors the document's folder path under the working directory.
            Assert.Equal(LocalFile(AlphaSpecPath), path);
            Assert.Equal(File.ReadAllText(RepositoryFile("alpha-spec.txt")), File.ReadAllText(path));
            Assert.True((File.GetAttributes(path) & FileAttributes.ReadOnly) != 0);
            FileMetaData record = ManifestXmlDocument.GetFileMetaData(path);
            Assert.Equal("d-alpha-spec", record.Key.InstanceId);
            Assert.Equal("Document", record.Key.ClassName);
            Assert.Equal("StandInRepository", record.PluginID);
            // The record holds the repository file's write time, not the time the local copy was
            // made.
            Assert.Equal(File.GetLastWriteTime(RepositoryFile("alpha-spec.txt")), record.LastUpdateTimeAtSynchronization);
        }

        [Fact]
        public void TransfersOnlyWhenTheRepositoryFileChanged()
        {
            SetRepositoryFile("first", s_firstTime);
            string path = FileOperationHelper.Retrieve(Connection, AlphaSpec);

            // Other content under the same time: nothing is transferred.
            SetRepositoryFile("second", s_firstTime);
            FileOperationHelper.Retrieve(Connection, AlphaSpec);
            Assert.Equal("first", File.ReadAllText(path));

            // One minute past the recorded time counts as a repository change, so "third" is
            // transferred and becomes the recorded time.
            SetRepositoryFile("third", s_firstTime.AddMinutes(1));
            FileOperationHelper.Retrieve(Connection, AlphaSpec);
            Assert.Equal("third", File.ReadAllText(path));
            Assert.Equal(s_firstTime.AddMinutes(1), ManifestXmlDocument.GetFileMetaData(path).LastUpdateTimeAtSynchronization);
            // A transfer over an unchanged local copy makes no backup.
            Assert.Empty(FileResourceManager.GetExistingBackupsOfFile(path));
        }

        [Fact]
        public void ALocalChangeWithoutTheLockIsAConflictOfferingOnlyTheOverwrite()
        {
            SetRepositoryFile("repository", s_firstTime);
            string path = FileOperationHelper.Retrieve(Connection, AlphaSpec);
            // Write changes the local text but leaves the copy read-only.
            Write(path, "local");

            FileRetrievalConflictException conflict = RetrieveConflict();
            Assert.Equal(WarnLocalChanged, conflict.Message);
            Assert.Equal(path, conflict.FilePath);
            // Without the lock, overwriting is the one choice offered, with its matching display
            // string.
            Assert.Equal(new[] { ResourceConflictHandling.OverwriteLocalChanges }, conflict.ResolutionChoices);
            Assert.Equal(new[] { OverwriteLocalChanges }, conflict.DisplayStrings);

            // KeepLocalChanges is accepted although it is not offered; it leaves the local text
            // and makes no backup.
            FileOperationHelper.Retrieve(Connection, AlphaSpec, ResourceConflictHandling.KeepLocalChanges, null);
            Assert.Equal("local", File.ReadAllText(path));
            Assert.Empty(FileResourceManager.GetExistingBackupsOfFile(path));

            // Overwriting first saves the local text to ~alpha-spec.txt~1 and then replaces it
            // with the repository text.
            FileOperationHelper.Retrieve(Connection, AlphaSpec, ResourceConflictHandling.OverwriteLocalChanges, null);
            Assert.Equal("repository", File.ReadAllText(path));
            IList<string> backups = FileResourceManager.GetExistingBackupsOfFile(path);
            Assert.Equal(new[] { Path.Combine(Path.GetDirectoryName(path), "~alpha-spec.txt~1") }, backups);
            Assert.Equal("local", File.ReadAllText(backups[0]));
        }

        [Fact]
        public void ChangesOnBothSidesAreAConflictThatKeepingResolvesUntilTheOverwrite()
        {
            SetRepositoryFile("repository", s_firstTime);
            string path = FileOperationHelper.Retrieve(Connection, AlphaSpec);
            Write(path, "local");
            // The repository time moves one minute past the recorded one, so both sides now differ
            // from the manifest.
            SetRepositoryFile("repository changed", s_firstTime.AddMinutes(1));

            FileRetrievalConflictException conflict = RetrieveConflict();
            Assert.Equal(WarnServerLocalChanged, conflict.Message);
            // Keeping the local changes is no choice where local changes need the lock.
            Assert.Equal(new[] { ResourceConflictHandling.OverwriteLocalChanges }, conflict.ResolutionChoices);

            // Keeping the local file records the repository's new time, so only the local change remains.
            FileOperationHelper.Retrieve(Connection, AlphaSpec, ResourceConflictHandling.KeepLocalChanges, null);
            Assert.Equal("local", File.ReadAllText(path));
            Assert.Equal(s_firstTime.AddMinutes(1), ManifestXmlDocument.GetFileMetaData(path).LastUpdateTimeAtSynchronization);
            // After keeping, the next plain retrieval reports only the local change.
            conflict = RetrieveConflict();
            Assert.Equal(WarnLocalChanged, conflict.Message);

            FileOperationHelper.Retrieve(Connection, AlphaSpec, ResourceConflictHandling.OverwriteLocalChanges, null);
            Assert.Equal("repository changed", File.ReadAllText(path));
            // One backup exists, made by the overwrite; keeping the local file made none.
            Assert.Single(FileResourceManager.GetExistingBackupsOfFile(path));
        }

        [Fact]
        public void AnUnrecordedLocalFileIsBackedUpAndReplaced()
        {
            // A file with no manifest record is placed where the retrieval will write.
            string path = LocalFile(AlphaSpecPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "unknown origin");

            // No conflict is raised: the unrecorded file is backed up as ~alpha-spec.txt~1 and
            // replaced.
            FileOperationHelper.Retrieve(Connection, AlphaSpec);

            Assert.Equal(File.ReadAllText(RepositoryFile("alpha-spec.txt")), File.ReadAllText(path));
            Assert.Equal("unknown origin", File.ReadAllText(Path.Combine(Path.GetDirectoryName(path), "~alpha-spec.txt~1")));
        }

        [Fact]
        public void TheTransferEventsFrameTheRetrievalAndAZeroStartCancelsIt()
        {
            TransferHook hook = new TransferHook();
            // Unregistered in the finally block so that later tests don't receive its callbacks.
            EventHookManager.RegisterEventHook(hook);
            try
            {
                string path = FileOperationHelper.Retrieve(Connection, AlphaSpec);
                // A retrieval that transfers raises started, one progress message and ended, in
                // that order.
                Assert.Equal(new[] { "started alpha-spec.txt StandInRepository", "progress Checking the local cache...", "ended" }, hook.Calls);

                hook.Calls.Clear();
                // Every started event from here on gets return code 0.
                hook.StartCode = 0;
                // Purging the local copy makes the next retrieval transfer again, and so raise
                // started again.
                FileOperationHelper.PurgeLocal(Connection, AlphaSpec, null, false, false);
                // Return code 0 from the started event cancels; the FileTransferCancelException
                // arrives wrapped in the exception that ends the batch.
                BatchExecutionTerminatedException terminated = Assert.Throws<BatchExecutionTerminatedException>(() => FileOperationHelper.Retrieve(Connection, AlphaSpec));
                Assert.IsType<FileTransferCancelException>(terminated.InnerException);
                // The ended event still follows the cancelled start, with no progress message
                // between them.
                Assert.Equal(new[] { "started alpha-spec.txt StandInRepository", "ended" }, hook.Calls);
                // The purged file is not recreated by the cancelled retrieval.
                Assert.False(File.Exists(path));
            }
            finally
            {
                EventHookManager.UnregisterEventHook(hook);
            }
        }

        /// <summary>
        /// Retrieves alpha-spec.txt expecting the conflict, which the persistence service hands on
        /// inside the exception that ends the batch.
        /// </summary>
        private FileRetrievalConflictException RetrieveConflict()
        {
            BatchExecutionTerminatedException terminated = Assert.Throws<BatchExecutionTerminatedException>(() => FileOperationHelper.Retrieve(Connection, AlphaSpec));
            // IsType fails the test for any other inner exception and returns the conflict already
            // cast.
            return Assert.IsType<FileRetrievalConflictException>(terminated.InnerException);
        }

        /// <summary>
        /// Gives the repository's backing file of alpha-spec.txt a text and a write time.
        /// </summary>
        private void SetRepositoryFile(string text, DateTime time)
        {
            string path = RepositoryFile("alpha-spec.txt");
            File.WriteAllText(path, text);
            // Set after the write, because writing the text would change the write time again.
            File.SetLastWriteTime(path, time);
        }

        /// <summary>
        /// Records each transfer event as a line of text so that tests can compare the whole
        /// sequence.
        /// </summary>
        private class TransferHook : IEventHookHandler
        {
            public TransferHook()
            {
                Calls = new List<string>();
                // Code 1 lets the transfer go ahead, as the first retrieval in the events test
                // shows.
                StartCode = 1;
            }

            public List<string> Calls { get; private set; }

            public int StartCode { get; set; }

            public string[] ApplicationTypes
            {
                // The hook is registered for the file-transfer application only.
                get { return new[] { FileTransferEvent.APPLICATION }; }
            }

            public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
            {
                TransferStartedEvent started = args as TransferStartedEvent;
                TransferInProgressUpdateEvent progress = args as TransferInProgressUpdateEvent;
                if (started != null)
                {
                    Calls.Add("started " + started.FileName + " " + started.ProviderID);
                    // returnCode is set only for the started event; StartCode 0 is the value the
                    // test uses to cancel.
                    returnCode = StartCode;
                }
                else if (progress != null)
                {
                    Calls.Add("progress " + progress.StatusMessage);
                }
                else if (args is TransferEndedEvent)
                {
                    Calls.Add("ended");
                }
                // Returns true for every event, including events it does not record.
                return true;
            }
        }
    }
}
