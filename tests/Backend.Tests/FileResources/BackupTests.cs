/*
 * Exercises FileResourceManager's backup helpers on files in a temporary folder that each test
 * instance creates in its constructor and deletes in Dispose. The tests trace the counter through
 * numbering on from the highest backup, pruning to three, restarting after 999 and naming a file
 * without extension, then check listing, purging and converting backup names.
 */
using System;
using System.IO;
using System.Linq;
using RENRALIO.EC.Persistence.FileSystemResource;
using Xunit;

namespace RENRALIO.Tests.FileResources
{
    /// <summary>
    /// The backups FileResourceManager makes before a local file is overwritten or purged:
    /// ~name.ext~N beside the file, numbered on from the highest counter, at most three kept.
    /// </summary>
    public class BackupTests : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" form gives each test instance its own folder.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "BackupTests_" + Guid.NewGuid().ToString("N"));

        public BackupTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        [Fact]
        public void BackupsAreNumberedOnAndTheOldestGoesOncePerBackupBeyondThree()
        {
            string file = Create("plan.txt", "v1");

            // Backup returns the path of the copy it made, here the first, ~1.
            Assert.Equal(InFolder("~plan.txt~1"), FileResourceManager.Backup(file));
            File.WriteAllText(file, "v2");
            FileResourceManager.Backup(file);
            File.WriteAllText(file, "v3");
            FileResourceManager.Backup(file);
            File.WriteAllText(file, "v4");
            // With ~1 to ~3 present, the fourth backup is ~4 and ~1 goes, leaving three.
            Assert.Equal(InFolder("~plan.txt~4"), FileResourceManager.Backup(file));
            Assert.Equal(new[] { "~plan.txt~2", "~plan.txt~3", "~plan.txt~4" }, Backups(file));
            // The backup holds the file's contents at the time of the call.
            Assert.Equal("v4", File.ReadAllText(InFolder("~plan.txt~4")));

            // Counters are compared as numbers; one backup removes one old backup only.
            Create("~plan.txt~9", "v9");
            Create("~plan.txt~10", "v10");
            // Numerically the highest counter is 10, so the next is 11.
            Assert.Equal(InFolder("~plan.txt~11"), FileResourceManager.Backup(file));
            // Before the call there were ~2, ~3, ~4, ~9 and ~10; ~11 was added and only ~2
            // removed, leaving five. Ordinal sorting puts ~10 and ~11 before ~3.
            Assert.Equal(new[] { "~plan.txt~10", "~plan.txt~11", "~plan.txt~3", "~plan.txt~4", "~plan.txt~9" }, Backups(file));

            // Only the file's own backups are listed and purged.
            string other = Create("other.txt", "other");
            FileResourceManager.Backup(other);
            // Five backups of plan.txt plus one of other.txt.
            Assert.Equal(6, FileResourceManager.GetExistingBackupsOfAllFiles(m_folder).Count);
            FileResourceManager.PurgeBackupsOfFile(file);
            Assert.Empty(FileResourceManager.GetExistingBackupsOfFile(file));
            Assert.Single(FileResourceManager.GetExistingBackupsOfFile(other));
        }

        [Fact]
        public void NumberingStartsAgainAfter999AndAFileWithoutExtensionGetsADot()
        {
            string file = Create("plan.txt", "text");
            Create("~plan.txt~999", "old");
            // The highest counter is 999, so numbering starts again at 1.
            Assert.Equal(InFolder("~plan.txt~1"), FileResourceManager.Backup(file));

            string bare = Create("README", "bare");
            string backup = FileResourceManager.Backup(bare);
            // A name without extension gets a trailing dot before the counter.
            Assert.Equal(InFolder("~README.~1"), backup);
            Assert.Equal(new[] { "~README.~1" }, Backups(bare));
            Assert.True(FileResourceManager.IsBackupFileNamingConvention(backup));
            // Converting back keeps that dot.
            Assert.Equal(InFolder("README."), FileResourceManager.ConvertBackupFileNameToStandardFileName(backup));

            Assert.Equal(InFolder("plan.txt"), FileResourceManager.ConvertBackupFileNameToStandardFileName(InFolder("~plan.txt~12")));
            Assert.False(FileResourceManager.IsBackupFileNamingConvention("~plan.txt"));
            // A backup name needs both the leading tilde and a trailing tilde with a counter.
            Assert.False(FileResourceManager.IsBackupFileNamingConvention("plan.txt~1"));
        }

        private string Create(string name, string text)
        {
            string path = InFolder(name);
            File.WriteAllText(path, text);
            return path;
        }

        private string InFolder(string name)
        {
            return Path.Combine(m_folder, name);
        }

        private static string[] Backups(string file)
        {
            // Ordinal sorting makes the expected arrays independent of the order the files are
            // listed in.
            return FileResourceManager.GetExistingBackupsOfFile(file).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public void Dispose()
        {
            // Recursive deletion removes the files and backups the test left behind.
            Directory.Delete(m_folder, true);
        }
    }
}
