using System;
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Logging;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Configuration;
using NORLANIA.EC.Persistence;
using System.Xml;
using System.IO;
using System.Globalization;


namespace RENRALIO.EC.Persistence.FileSystemResource
{
    /// <summary>
    /// The FileResourceManager class provides synchronization and caching such that .NET Managed Instances only have to 
    /// decide how they consume files not how these files are brought into the local file system cache. 
    /// The methods on the FileResourceManager are only intended for use by the instance or the FileResourceRetrievalController 
    /// </summary>
    public class FileResourceManager : CachedResourceManager
    {
        // Modifies this once backup file naming changes to something besides:
        // ~FileName.Extensions~### where ### is a sequentially issued count
        private const int MAXTOTALBACKUPS = 999;

        /// <summary>
        /// Default max backup count
        /// </summary>
        private const int MAXFILEBACKUPS = 3;

        /// <summary>
        /// Determines if a file located in directory structure managed by this resource
        /// manager but determine if its currently being synchronized and therefore managed
        /// by the cached resource manager
        /// </summary>
        /// <param name="fullFilePath">the full file path of the file to check</param>
        /// <returns>true if the file exists within a directory structure manaed by FileResourceManager 
        /// and the file has previously been synchronized such that its current local state is in synchronization with the repository</returns>
        public static bool IsManagedFile(string fullFilePath)
        {
            if (fullFilePath == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("fullFilePath"));
            }

            // The manifest lives beside the file it describes, one per directory, so only the
            // file's own folder is consulted.
            string manifestFile = Path.Combine(Path.GetDirectoryName(fullFilePath), ManifestXmlDocument.MANIFEST);

            if (!File.Exists(manifestFile))
            {
                return false;
            }
            else
            {
                // Presence of a record is the whole test; the file's timestamp and hash are not
                // compared here.
                ManifestXmlDocument manifest = new ManifestXmlDocument(manifestFile, false);
                if (manifest.RecordExists(Path.GetFileName(fullFilePath)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Try to extract the CCLObjKey for the CCLObj that this file is managed for and determine if its currently being synchronized and therefore managed
        /// by the cached resource manager
        /// </summary>
        /// <param name="fullFilePath">the full file path of the file to check</param>
        /// <param name="key">will contain extracted ECTypedKey if true is returned</param>
        /// <returns>true if the file exists within a directory structure manaed by FileResourceManager 
        /// and the file has previously been synchronized such that its current local state is in synchronization with the repository 
        /// and the key was extracted. Returns False otherwise.</returns>
        public static bool TryGetKeyFromFileResource(string fullFilePath, out ECTypedKey key)
        {
            if (fullFilePath == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("fullFilePath"));
            }

            FileMetaData metaData = ManifestXmlDocument.GetFileMetaData(fullFilePath);
            if (metaData != null)
            {
                key = metaData.Key;
                return true;
            }
            key = null;
            return false;
        }

        /// <summary>
        ///  Determines of a file name follows the convention used by FileResourceManager for naming 
        ///  backup files
        /// </summary>
        /// <param name="file">the file to check</param>
        /// <returns>true if the filename (not including directory path) follows the backup naming convention</returns>
        public static bool IsBackupFileNamingConvention(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("file"));
            }

            // Both marks are needed: a leading tilde on the name and a tilde inside the extension,
            // as in "~a.txt~2" whose extension is ".txt~2". A name that only starts with a tilde
            // is not treated as a backup.
            if (Path.GetFileName(file).StartsWith("~", StringComparison.Ordinal) && Path.GetExtension(file).Contains("~"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts a file name from a backup convention to a filename containing the original data (file)
        /// </summary>
        /// <param name="backupFile">the file resulting from a application of FileResourceManager Backup convention</param>
        /// <returns>the unmodified transformation made during backup</returns>
        public static string ConvertBackupFileNameToStandardFileName(string backupFile)
        {
            if (string.IsNullOrEmpty(backupFile))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("backupFile"));
            }

            string fullFilePath = Path.GetDirectoryName(backupFile);
            // For "~a.txt~2" the name without extension is "~a" and the extension is ".txt~2";
            // stripping the tilde and the counter gives "a.txt".
            string originalFileName = Path.GetFileNameWithoutExtension(backupFile);
            if (originalFileName.StartsWith("~", StringComparison.OrdinalIgnoreCase))
            {
                originalFileName = originalFileName.Substring(1);
            }
            // When Backup gave an extensionless file the extension "." its backup ends ".~N",
            // which yields "name." here rather than the bare original name.
            string originalExtension = Path.GetExtension(backupFile);
            int iExt = originalExtension.LastIndexOf('~');
            if (iExt > -1)
            {
                originalExtension = originalExtension.Substring(0, iExt);
            }
            string originalFileName_ext = originalFileName + originalExtension;
            return Path.Combine(fullFilePath, originalFileName_ext);
        }

        /// <summary>
        /// Gets a list of all Backups that exist for a given file
        /// </summary>
        /// <param name="filePath">The absolute path containing the directory and file name</param>
        /// <returns>A List of the absolute paths of backups for the file. The List will have 0 items if either the 
        /// directory does not exist or there are no backups.</returns>
        public static IList<string> GetExistingBackupsOfFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("filePath"));
            }
            
            if (!Path.IsPathRooted(filePath))
            {
                throw ThrowingPolicy.Apply(new ArgumentException(filePath + " is not an absolute path."));
            }

            string directoryName = Path.GetDirectoryName(filePath);
            if (string.IsNullOrEmpty(directoryName))
            {
                throw ThrowingPolicy.Apply(new ArgumentException(filePath + " does not contain a directory name."));
            }

            string fileName = Path.GetFileName(filePath);
            if (string.IsNullOrEmpty(fileName))
            {
                throw ThrowingPolicy.Apply(new ArgumentException(filePath + " does not contain a file name."));
            }

            if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
            {
                // Backup names an extensionless file as if its extension were ".".
                fileName = Path.GetFileNameWithoutExtension(fileName) + ".";
            }

            if (!Directory.Exists(directoryName))
            {
                return new List<string>();
            }
            // The pattern matches "~" + name + "~" + anything, which takes in the numbered backups
            // but also any other file of that shape.
            return Directory.GetFiles(directoryName, "~" + fileName + "~*");
        }

        /// <summary>
        /// Gets a list of all Backups that exist for all Files contained within a given directory
        /// </summary>
        /// <param name="directoryPath">The absolute path of the directory</param>
        /// <returns>A List of the absolute paths of all backups in the directory. The List will have 0 items if either the 
        /// directory does not exist or there are no backups.</returns>
        public static IList<string> GetExistingBackupsOfAllFiles(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("directoryPath"));
            }

            if (!Path.IsPathRooted(directoryPath))
            {
                throw ThrowingPolicy.Apply(new ArgumentException(directoryPath + " is not an absolute path."));
            }

            if (!Directory.Exists(directoryPath))
            {
                return new List<string>();
            }
            // Matches every backup in the directory regardless of which file it belongs to.
            return Directory.GetFiles(directoryPath, "~*~*");
        }
        /// <summary>
        /// Deletes all of the backups of a given file
        /// </summary>
        /// <param name="filePath">The absolute path containing the directory and file name</param>
        public static void PurgeBackupsOfFile(string filePath)
        {
            // Always purge all backups to begin with. We are assuming that if there are extra
            // backups now they should be purged.
            foreach (string backupFile in FileResourceManager.GetExistingBackupsOfFile(filePath))
            {
                File.Delete(backupFile);
            }
        }
        /// <summary>
        /// Deletes all of the backups of all Files contained within a given directory
        /// </summary>
        /// <param name="directoryPath">The absolute path of the directory</param>
        public static void PurgeBackupsOfAllFiles(string directoryPath)
        {
            foreach (string backupFile in FileResourceManager.GetExistingBackupsOfAllFiles(directoryPath))
            {
                File.Delete(backupFile);
            }
        }

        /// <summary>
        /// Purges the local file: removes its record from the manifest and deletes the file from the file cache.
        /// Do not call file when a file resource has been issued a shared lock or when this API is called by the instance while an exclusive 
        /// lock is held on the instance.
        /// </summary>
        /// <param name="filePath">The file path to purge</param>
        public static void Purge(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("filePath"));
            }

            // Remove any remnants of the instance that this resource manager wouldn't be
            // aware of (such as the Manifest record)
            string directoryPath = Path.GetDirectoryName(filePath);

            // With no directory there can be no manifest, so nothing is removed; a record is only
            // dropped when the directory exists.
            if (!Directory.Exists(directoryPath))
            {
                return;
            }
            
            // The manifest record is removed before the file, so a failed delete leaves an
            // untracked file rather than a record pointing at a missing one.
            ManifestXmlDocument.RemoveFileMetaData(filePath);

            if (!File.Exists(filePath))
            {
                return;
            }
            // Clears a read-only flag first, because File.Delete throws on read-only files.
            File.SetAttributes(filePath, FileAttributes.Normal);
            File.Delete(filePath);
        }

        /// <summary>
        /// Backup the the file they're not the same as the cache.
        /// </summary>
        /// <param name="fullFilePath">The file to backup</param>
        public static void BackupLocalChanges(string fullFilePath)
        {
            if (string.IsNullOrEmpty(fullFilePath))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("fullFilePath"));
            }

            if (!File.Exists(fullFilePath))
            {
                return;
            }

            // A file without a manifest record counts as changed and is backed up as well.
            if (HasLocalFileChanged(fullFilePath))
            {
                // Backup will take care of the parameter validation
                Backup(fullFilePath);
            }
        }

        /// <summary>
        /// Backs up the given file to a newly created backup file based on the convention:
        /// ~originalfilename.originalext~### where ### increments until one is found that does not already exist.
        /// </summary>
        /// <param name="fullFilePath">The file to backup</param>
        /// <returns>The absolute pathname of the newly created backup</returns>
        public static string Backup(string fullFilePath)
        {
            if (string.IsNullOrEmpty(fullFilePath))
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("fullFilePath"));
            }

            if (!Path.IsPathRooted(fullFilePath))
            {
                throw ThrowingPolicy.Apply(new ArgumentException(fullFilePath + " is not an absolute path."));
            }

            if (!File.Exists(fullFilePath))
            {
                throw ThrowingPolicy.Apply(new FileNotFoundException(fullFilePath + " does not exist to backup."));
            }

            // Get the Backup naming information
            string className = Path.GetFileNameWithoutExtension(fullFilePath);
            string extension = Path.GetExtension(fullFilePath);
            if (string.IsNullOrEmpty(extension))
            {
                // Without this an extensionless file would be backed up as "~name~N", which has no
                // tilde in its extension and so would not be recognised as a backup.
                extension = ".";
            }
            string directoryName = Path.GetDirectoryName(fullFilePath);

            int MaxBackups = MAXFILEBACKUPS;
            // Change the maximum number of backups if <MaxBackups> is specified in the
            // configuration
            XmlNode maxBackupsEle = ConfigurationRoot.SelectNode("./MaxBackups");
            // A MaxBackups value that is missing or unparsable, or outside the Int16 range, falls
            // back to the default of 3.
            try
            {
                if (maxBackupsEle != null)
                {
                    MaxBackups = Convert.ToInt16(maxBackupsEle.InnerText, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                MaxBackups = MAXFILEBACKUPS;
            }

            int BaseCount = 0;

            // First check for existing backups. If they exist then attempt to start numbering from the highest
            // count that already exists, also purge the oldest backup when the specified count is reached.
            IList<string> backupFiles = GetExistingBackupsOfFile(fullFilePath);

            if (backupFiles.Count > 0)
            {
                int backupFilesCount = backupFiles.Count;
                List<string> backupFilesSorted = new List<string>(backupFiles);

                // Sorting puts the highest counter last and the oldest first; both ends are used
                // below.
                backupFilesSorted.Sort(new FileNameComparer());

                string lastBackupFile = backupFilesSorted[backupFilesSorted.Count - 1];
                // The counter is the text after the last tilde; a matching file whose suffix is
                // not a number makes Convert throw here.
                BaseCount = Convert.ToInt16(lastBackupFile.Substring(lastBackupFile.LastIndexOf('~') + 1), CultureInfo.InvariantCulture);

                // At most one backup is removed per call, so the count only drops toward the limit
                // after several backups.
                if (backupFilesCount >= MaxBackups)
                {
                    string backupFile_d = backupFilesSorted[0];
                    if (File.Exists(backupFile_d))
                    {
                        File.SetAttributes(backupFile_d, FileAttributes.Normal);
                        File.Delete(backupFile_d);
                    }
                    // Remove if from the list of backup files since its been deleted
                    backupFilesSorted.RemoveAt(0);
                }
            }

            // Once the counter reaches 999, numbering starts again at 1 so it stays at three
            // digits; the loop below then skips numbers that are still in use.
            if (BaseCount >= MAXTOTALBACKUPS)
            {
                BaseCount = 0;
            }

            string destFile;
            // Advances until a free name is found; for example with "~a.txt~5" as the highest, the
            // first try is "~a.txt~6".
            do
            {
                string cls_ext_count = className + extension + "~" + Convert.ToString(BaseCount + 1, CultureInfo.InvariantCulture);

                destFile = Path.Combine(directoryName, "~" + cls_ext_count);

                BaseCount++;
            } while (File.Exists(destFile));

            // Overwrite is set, but the loop has already checked that the destination does not
            // exist.
            File.Copy(fullFilePath, destFile, /* Overwrite */ true);
            return destFile;
        }
        /// <summary>
        /// Internal implementation only Determines if a local file has changed relative to the file record describing when it was
        /// last synchronized.
        /// </summary>
        /// <remarks>This method does no parameter checks; it is the responsibility of the caller 
        /// to perform these.</remarks>
        /// <param name="record">The FileRecord</param>
        /// <param name="fullFilePath">The full file path of the local file to be examined for changes</param>
        /// <returns>true if the file has changed, false if the file has not changed</returns>
        internal static bool HasLocalFileChanged(FileMetaData record, string fullFilePath)
        {
            DateTime fileTime = File.GetLastWriteTime(fullFilePath);
            bool hasChanged = false;

            // Check the file's last write time
            // If it has been updated, check the hash
            if (Logger.Instance.isSeverityEnabled(Logging.SEVERITY.SAP_SYSDEBUG))
            {
                Logger.Instance.info("Checking " + fullFilePath +
                    " for local update\n" +
                    "  Local File Time " + fileTime.ToString() + "\n" +
                    "  Last synchronized File Time " + record.LastUpdateTimeAtSynchronization.ToString()
                    );
            }
            // The timestamp is only a shortcut; a different time with an equal hash still counts
            // as unchanged.
            if (!DateTime.Equals(fileTime, record.LastUpdateTimeAtSynchronization))
            {
                // They're not the same
                string hash = FileHashGenerator.GetHash(fullFilePath, record.HashName);
                if (record.Checksum != hash)
                {
                    hasChanged = true;
                }
                else
                {
                    // File time was changed, but the hash is the same so just set the
                    // time so that we don't need to recalculate the hash the next time.
                    // This can happen when we copy a file that did not exist before.
                    FileAttributes attributes = File.GetAttributes(fullFilePath);
                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        // Setting the write time on a read-only file can fail, so the flag is
                        // cleared here and the original attributes are put back in the finally
                        // block.
                        File.SetAttributes(fullFilePath, FileAttributes.Normal);
                    }

                    try
                    {
                        File.SetLastWriteTime(fullFilePath, record.LastUpdateTimeAtSynchronization);
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.error(e.ToString());
                    }
                    finally
                    {
                        File.SetAttributes(fullFilePath, attributes);
                    }
                }
            }

            return hasChanged;
        }

        /// <summary>
        /// Determines if a local file has changed relative to the file record describing when it was
        /// last synchronized.
        /// </summary>
        /// <param name="fullFilePath">The full file path of the local file to be examined for changes</param>
        /// <returns>true if the file has changed, false if the file has not changed</returns>
        public static bool HasLocalFileChanged(string fullFilePath)
        {
            if (fullFilePath == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("fullFilePath"));
            }

            if (!Path.IsPathRooted(fullFilePath))
            {
                throw ThrowingPolicy.Apply(new ArgumentException(fullFilePath + " is not an absolute path."));
            }

            if (!File.Exists(fullFilePath))
            {
                throw ThrowingPolicy.Apply(new FileNotFoundException("The file " + fullFilePath + " does not exist."));
            }

            FileMetaData record = ManifestXmlDocument.GetFileMetaData(fullFilePath);
            if (record == null)
            {
                // A file with no manifest record cannot be shown to match the repository, so it
                // counts as changed.
                return true;
            }
            return HasLocalFileChanged(record, fullFilePath);
        }

        /// <summary>
        /// Create a FileResourceManager
        /// </summary>
        /// <param name="connection">The ECRepository connection to associate with the manager.</param>
        public FileResourceManager(RepositoryConnection connection)
            : base(connection)
        { }

        /// <summary>
        /// Internal Helper method to extract the FileBackedDescriptor from the instance
        /// </summary>
        private static FileBackedDescriptor GetDescriptor(ICCLInstance instance)
        {
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }
            FileBackedDescriptor descriptor;
            if (!FileBackedDescriptorAccessor.TryGetFrom(instance, out descriptor))
            {
                throw ThrowingPolicy.Apply(new FileBackedDescriptorMissingException("The file resource manager can only act on instances with FileBackedDescriptors"));
            }
            return descriptor;
        }

        /// <summary>
        /// Gets the absolute path of the file resource for a given CCL Obj, combining the working directory
        /// with the relative path of the instance's FileBackedDescriptor.
        /// </summary>
        /// <param name="instance">the CCLObj instance for which to retrieve the fully qualified path to its underlying file resource</param>
        /// <returns>the local file path where the file resource represented by the instance should be stored</returns>
        public string GetFileLocation(ICCLInstance instance)
        {
            FileBackedDescriptor descriptor = GetDescriptor(instance);
            return Path.Combine(WorkingDirectory, descriptor.RelativePath);
        }

        /// <summary>
        /// Indicates that the given instance and its underlying file resource exist in the local file cache (either in the correct or
        /// an incorrect state).
        /// </summary>
        /// <param name="instance">System.Object the CCLObj instance to evaluate for existence in the local file cache</param>
        /// <returns> returns true if the instance is cached; returns false if the instance is not cached.</returns>
        public bool ExistsInLocalResourceCache(ICCLInstance instance)
        {
            return File.Exists(GetFileLocation(instance));
        }

        /// <summary>
        /// Gets all backups of the local file resource associated with a given instance.
        /// </summary>
        /// <param name="instance">the CCLObj's whose backups are being requested</param>
        /// <returns>A List of all Backup FilePaths. If there is no backups, a list containing zero 
        /// items is returned</returns>
        public IList<string> GetExistingBackups(ICCLInstance instance)
        {
            return FileResourceManager.GetExistingBackupsOfFile(GetFileLocation(instance));
        }
        /// <summary>
        /// Deletes all of the backups associated with the file resource of a given instance.
        /// </summary>
        /// <param name="instance">the CCLObj's whose backups are being deleted</param>
        public void PurgeBackups(ICCLInstance instance)
        {
            FileResourceManager.PurgeBackupsOfFile(GetFileLocation(instance));
        }
        /// <summary>
        /// Purges the local file resource of the given instance: removes its manifest record and deletes the file
        /// from the file system if it exists.
        /// Don't call Purge when a lock is held on the instance.
        /// </summary>
        /// <param name="instance">the CCLObj's whose file resource is being deleted</param>
        public void Purge(ICCLInstance instance)
        {
            FileResourceManager.Purge(GetFileLocation(instance));
        }

        /// <summary>
        /// Backups the instance's file resource, only if it exists and only if it has changed since it was
        /// last synchronized.
        /// </summary>
        public void BackupLocalChanges(ICCLInstance instance)
        {
            FileResourceManager.BackupLocalChanges(GetFileLocation(instance));
        }
        /// <summary>
        /// Backup the instance's file resource. Managed code may call this method
        /// before changing the resource.
        /// </summary>
        public string Backup(ICCLInstance instance)
        {
            return FileResourceManager.Backup(GetFileLocation(instance));
        }

        /// <summary>
        /// Backs up the instance's file resource if it exists.
        /// </summary>
        /// <returns>true and the path of the backup if the file existed; false otherwise</returns>
        public bool TryBackup(ICCLInstance instance, out string backupPath)
        {
            string instancePath = GetFileLocation(instance);
            if (!File.Exists(instancePath))
            {
                backupPath = null;
                return false;
            }

            backupPath = Backup(instancePath);
            return true;
        }

        /// <summary>
        /// Set the state of the instance in the Cache as being synchronized with the repository
        /// </summary>
        /// <param name="instance">the CCLObj for which to update the synchronziation State</param>
        /// <param name="pluginID">the new value of the property</param>
        /// <param name="relativePath">the new value of the property</param>
        /// <param name="lastUpdateTimeAsSetInRepository">the new value of the property</param>
        public void SetAsSynchronizedWithRepository(ICCLInstance instance,
            string pluginID, string relativePath, DateTime lastUpdateTimeAsSetInRepository)
        {
            SetAsSynchronizedWithRepository(instance, pluginID, relativePath, lastUpdateTimeAsSetInRepository, true);
        }

        /// <summary>
        /// Set the state of the instance in the Cache as being synchronized with the repository
        /// </summary>
        /// <param name="instance">the CCLObj for which to update the synchronziation State</param>
        /// <param name="pluginID">the new value of the property</param>
        /// <param name="relativePath">the new value of the property</param>
        /// <param name="lastUpdateTimeAsSetInRepository">the new value of the property</param>
        /// <param name="cachedFileResourceRetrieved">if true, the underlying FileResource was fetched from the
        /// ECRepository, otherwise it is false</param>
        public void SetAsSynchronizedWithRepository(ICCLInstance instance,
            string pluginID, string relativePath, DateTime lastUpdateTimeAsSetInRepository,
            bool cachedFileResourceRetrieved)
        {
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }
            if (pluginID == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("pluginID"));
            }
            if (relativePath == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relativePath"));
            }

            // sync the file record first
            string absolutePath = Path.Combine(WorkingDirectory, relativePath);
            if (!File.Exists(absolutePath))
            {
                throw ThrowingPolicy.Apply(new FileNotFoundException("The path " + absolutePath +
                    " does not exist and therefore can not be in a synchronized state with the ECRepository"));
            }


            FileMetaData record = ManifestXmlDocument.GetFileMetaData(absolutePath);
            if (record == null)
            {
                record = new FileMetaData();
            }
            // The key, plug-in and time are always written; the hash below is refreshed only when
            // a fresh copy was retrieved, so otherwise the old checksum stays.
            record.Key = Utility.CreateCCLObjKey(instance);
            record.PluginID = pluginID;
            record.FileName = Path.GetFileName(absolutePath);
            record.LastUpdateTimeAtSynchronization = lastUpdateTimeAsSetInRepository;

            // Only calculate hash if we updated the local file resource.
            if (cachedFileResourceRetrieved)
            {
                record.HashName = "SHA1";
                record.Checksum = FileHashGenerator.GetHash(absolutePath, record.HashName);
            }
            // The manifest is written before the descriptor and the file time are updated; if
            // either of those steps fails the manifest already reports the file as synchronized.
            ManifestXmlDocument.SetFileMetaData(Path.GetDirectoryName(absolutePath), record);

            // sync the file backed descriptor
            FileBackedDescriptor descriptor;
            if (!FileBackedDescriptorAccessor.TryGetFrom(instance, out descriptor))
            {
                descriptor = new FileBackedDescriptor();
                FileBackedDescriptorAccessor.SetIn(instance, descriptor);
            }

            descriptor.RelativePath = relativePath;
            descriptor.LastUpdateTime = lastUpdateTimeAsSetInRepository;
            descriptor.PluginID = pluginID;

            FileAttributes attributes = FileAttributes.Normal;
            try
            {
                if (cachedFileResourceRetrieved)
                {
                    attributes = File.GetAttributes(absolutePath);
                    if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(absolutePath, FileAttributes.Normal);
                    }
                    // Setting the write time to the repository time is what lets
                    // HasLocalFileChanged skip hashing until the file is edited.
                    File.SetLastWriteTime(absolutePath, lastUpdateTimeAsSetInRepository);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.error(e.ToString());
            }
            finally
            {
                // The read-only flag is restored only if it was set before, so a file that was
                // writable stays writable.
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(absolutePath, attributes);
                }
            }
        }
        /// <summary>
        /// Determines if a local file has changed relative to the file record describing when it was
        /// last synchronized.
        /// </summary>
        /// <param name="instance">The instance to be examined for local changes</param>
        /// <returns>true if the fileResource for the instance has changed, false if the file has not changed</returns>
        public bool HasLocalFileChanged(ICCLInstance instance)
        {
            FileBackedDescriptor decriptor = GetDescriptor(instance);
            return FileResourceManager.HasLocalFileChanged(Path.Combine(this.WorkingDirectory, decriptor.RelativePath));
        }

        /// <summary>
        /// Determines if the repository has changed relative to the file record describing when the file was
        /// last synchronized.
        /// </summary>
        /// <param name="instance">The instance to be examined for remote changes</param>
        /// <returns>true if the File Resource for the given instance has changed, false if the file has not changed</returns>
        public bool HasRepositoryFileChanged(ICCLInstance instance)
        {
            FileBackedDescriptor decriptor = GetDescriptor(instance);
            // The existence of a descriptor just means the file has been requested at SOME point
            // in time. No matter what the case, if this file is missing, we want to throw an
            // exception; to ensure we know that using this file is required.
            string fullFilePath = Path.Combine(this.WorkingDirectory, decriptor.RelativePath);
            // A descriptor only shows the file was requested at some point, so a missing local
            // file is an error rather than a change.
            if (!File.Exists(fullFilePath))
            {
                throw ThrowingPolicy.Apply(new FileNotFoundException("The file " + fullFilePath +
                    " does not exist."));
            }

            FileMetaData record = ManifestXmlDocument.GetFileMetaData(fullFilePath);
            if (record == null)
            {
                return true;
            }

            return this.HasRepositoryFileChanged(record, decriptor);
        }
        /// <summary>
        /// Internal use only, determine if the repository has changed since the instance was last updated (given a record and file descriptor)
        /// </summary>
        internal bool HasRepositoryFileChanged(FileMetaData record, FileBackedDescriptor descriptor)
        {
            if (record == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("record"));
            }
            if (descriptor == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("descriptor"));
            }

            string absolutePath = Path.Combine(this.WorkingDirectory, descriptor.RelativePath);
            if (!File.Exists(absolutePath))
            {
                throw ThrowingPolicy.Apply(new FileNotFoundException("The file " + absolutePath +
                    " does not exist."));
            }

            bool hasChanged = false;
            if (Logger.Instance.isSeverityEnabled(Logging.SEVERITY.SAP_SYSDEBUG))
            {
                Logger.Instance.info("Checking " + absolutePath +
                    " for server update\n" +
                    "  Server File Time " + descriptor.LastUpdateTime.ToString() + "\n" +
                    "  Last Fetched File Time " + record.LastUpdateTimeAtSynchronization.ToString()
                    );
            }
            // Both times are converted to UTC so that local and universal kinds of the same
            // instant compare equal.
            DateTime lastSynchronizedUTC = record.LastUpdateTimeAtSynchronization.ToUniversalTime();
            if (!DateTime.Equals(descriptor.LastUpdateTime.ToUniversalTime(), lastSynchronizedUTC))
            {
                // They're not the same
                hasChanged = true;
            }

            return hasChanged;
        }
        /// <summary>
        /// Determines if the local file cache is synchronized to the file in the ECRepository
        /// </summary>
        /// <param name="instance">The instance for which to get the file</param>
        /// <returns>true if the file cache state is the same as the repository, and false otherwise.</returns>
        public bool IsLocalFileSameAsRepository(ICCLInstance instance)
        {
            // parameter check
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            FileBackedDescriptor decriptor = GetDescriptor(instance);

            string absolutePath = Path.Combine(this.WorkingDirectory, decriptor.RelativePath);
            if (!File.Exists(absolutePath))
            {
                return false;
            }

            FileMetaData record = ManifestXmlDocument.GetFileMetaData(absolutePath);
            if (record == null)
            {
                return false;
            }

            // Local changes are checked first; that check may rewrite the file's timestamp as a
            // side effect.
            if (HasLocalFileChanged(record, absolutePath))
            {
                return false;
            }
            else if (HasRepositoryFileChanged(record, decriptor))
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Indicates that the strategy is subject to hash reporting
        /// </summary>
        public override bool IsHashable()
        {
            return true;
        }

        /// <summary>
        /// Gets the computed hash of the CCLObj's backing file
        /// </summary>
        public override string GetHash(ICCLInstance instance)
        {
            // Bypass all of the de-serialization since we don't need any information about the instance
            // except its filename.
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            // Always SHA1, matching the hash stored by SetAsSynchronizedWithRepository.
            return FileHashGenerator.GetHash(GetFileLocation(instance), "SHA1");
        }

    }

}
