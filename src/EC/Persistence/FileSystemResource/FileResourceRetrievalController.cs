/*
 * Decides how to bring the local copy of an instance's file resource into line with the
 * repository. Run compares the local file against its manifest record (local change) and the
 * FileBackedDescriptor's update time against that record (repository change), then picks whether
 * to transfer the file and whether to back up the local copy first. Conflicts are settled by the
 * operation's ConflictHandling or reported through FileRetrievalConflictException. Subclasses
 * supply DoRetrieveFile and the two lock properties; Run then checks that DoRetrieveFile left
 * cache and repository in agreement and sets the file's attributes from the lock state. Transfer
 * events bracket the work, and the end event is raised in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Text; 
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem.PerfCounters;
using RENRALIO.Logging;

namespace RENRALIO.EC.Persistence.FileSystemResource
{
    public abstract class FileResourceRetrievalController
    {
        /// <summary>
        /// When true, the constructor and Run require a LockDescriptor, KeepLocalChanges is not
        /// offered when both sides changed, and the retrieved file ends up read-only unless the
        /// active user holds the lock.
        /// </summary>
        public abstract bool InstanceRequiresLockForLocalFileModifications
        {
            get;
        }

        /// <summary>
        /// Consulted only when just the local file changed under a lock the active user does not
        /// hold: if true, KeepLocalChanges is offered as a resolution.
        /// </summary>
        public abstract bool ObtainingLockDuringRetrieval
        {
            get;
        }

        /// <summary>
        /// Contract checked by Run: when transferFile is true, IsLocalFileSameAsRepository must be
        /// true afterwards; when false, HasRepositoryFileChanged must be false; otherwise Run
        /// throws ProgrammerException.
        /// </summary>
        public abstract void DoRetrieveFile(bool transferFile);

        public void Run()
        {
            // Both flags stay false when neither side changed, so DoRetrieveFile is then called
            // with false.
            bool transferSourceFile = false;
            bool backupLocalFile = false;

            string absoluteFilePathToRetrieve = ResourceManager.GetFileLocation(m_instance);
            string localResourceFileName = System.IO.Path.GetFileName(absoluteFilePathToRetrieve);
            // NOTE: this performs a parameter check, yet we need it before the try below
            if (InstanceRequiresLockForLocalFileModifications &&
                !LockDescriptorAccessor.IsContainedIn(Instance))
            {
                // This throw comes before the try, so no TransferStartedEvent or
                // TransferEndedEvent is raised for it.
                throw ThrowingPolicy.Apply(new ProgrammerException("When InstanceRequiresLockForLocalFileModifications is set to true " +
                    "in the FileResourceRetrievalController then it is required that the instance contain a lock descriptor."));
            }

            QueryPerfCounter counter = null;
            try
            {
                if (Logger.Instance.isSeverityEnabled(Logging.SEVERITY.SAP_SYSTRACE))
                {
                    Logger.Instance.trace("BEGIN FileResourceRetrievalController.Start");
                    counter = new QueryPerfCounter();
                    counter.Start();
                }

                // The current thread's hash code is passed to the start, progress and end events
                // alike.
                TransferStartedEvent ev = new TransferStartedEvent(ResourceManager.Connection.Session,
                    ResourceManager.Connection.RepositoryIdentifier.ECPluginID,
                    localResourceFileName, 0,
                    System.Threading.Thread.CurrentThread.GetHashCode(), 0);
                // A result of 0 from the start event cancels the retrieval; the finally block
                // still raises TransferEndedEvent.
                if (ev.Trigger(false, EventHookManager.TriggerEventFlags.AggragateZero) == 0)
                {
                    throw new ECSystem.Operations.BatchExecutionTerminatedException(null,
                        new FileTransferCancelException());
                }

                TransferInProgressUpdateEvent evProgress = new TransferInProgressUpdateEvent(ResourceManager.Connection.Session,
                    0, 0, System.Threading.Thread.CurrentThread.GetHashCode(),
                Resources.LocalizedStrings.GetString(LSID_CHECKINGLOCALCACHE, ResourceManager.Connection.Session.Culture));
                evProgress.Trigger(false, EventHookManager.TriggerEventFlags.AggragateZero);

                // Captured once here; later used to decide whether attributes must be cleared
                // before the transfer.
                bool fileExists = System.IO.File.Exists(absoluteFilePathToRetrieve);
                if (!fileExists)
                {
                    transferSourceFile = true;
                    backupLocalFile = false;
                }
                else
                {
                    // A file with no manifest record was never recorded as synchronized, so it is
                    // transferred and, if BackupBeforeOverwrite is set, backed up first.
                    FileMetaData record = ManifestXmlDocument.GetFileMetaData(absoluteFilePathToRetrieve);
                    if (record == null)
                    {
                        backupLocalFile = true;
                        transferSourceFile = true;
                    }
                    else
                    {

                        // HasLocalFileChanged may also reset the file's last write time to the
                        // synchronized time when only the time differs but the hash matches, so it
                        // is not a pure query.
                        bool localFileChanged = FileResourceManager.HasLocalFileChanged(record, absoluteFilePathToRetrieve);
                        bool serverFileChanged = ResourceManager.HasRepositoryFileChanged(record, FileDescriptor);

                        if (serverFileChanged && !localFileChanged)
                        {
                            transferSourceFile = true;
                            backupLocalFile = false;
                        }
                        else
                        {
                            // The two lists are paired by index: each resolution message describes
                            // the ConflictHandling at the same position.
                            List<ResourceConflictHandling> targetHandlings = new List<ResourceConflictHandling>();
                            List<string> resolutionMessages = new List<string>();
                            if (serverFileChanged && localFileChanged)
                            {
                                // Any ConflictHandling value other than the three tested here
                                // leaves both flags false, so the local file is kept.
                                if (this.Operation.ConflictHandling == ResourceConflictHandling.GenerateError)
                                {
                                    string message = Resources.LocalizedStrings.GetString(LSID_WarnServerLocalChanged, ResourceManager.Connection.Session.Culture);
                                    targetHandlings.Add(ResourceConflictHandling.OverwriteLocalChanges);
                                    resolutionMessages.Add(Resources.LocalizedStrings.GetString(LSID_OverwriteLocalChanges, ResourceManager.Connection.Session.Culture));
                                    if (!InstanceRequiresLockForLocalFileModifications)
                                    {
                                        targetHandlings.Add(ResourceConflictHandling.KeepLocalChanges);
                                        resolutionMessages.Add(Resources.LocalizedStrings.GetString(LSID_KeepLocalChanges, ResourceManager.Connection.Session.Culture));
                                    }
                                    throw new FileRetrievalConflictException(message, absoluteFilePathToRetrieve, resolutionMessages, targetHandlings);
                                }
                                else if (this.Operation.ConflictHandling == ResourceConflictHandling.KeepLocalChanges)
                                {
                                    transferSourceFile = false;
                                    backupLocalFile = false;
                                }
                                else if (this.Operation.ConflictHandling == ResourceConflictHandling.OverwriteLocalChanges)
                                {
                                    transferSourceFile = true;
                                    backupLocalFile = true;
                                }
                            }
                            else if (!serverFileChanged && localFileChanged)
                            {
                                // When no lock is required, lockDescriptor stays null and the else
                                // branch below keeps the local content.
                                LockDescriptor lockDescriptor = null;
                                // notice if a lock is not required, then a sync strategy has decided to 
                                // sync the repository file contents up to the cache without holding a lock.
                                // in this case, leave the local contents as they are.
                                if (InstanceRequiresLockForLocalFileModifications)
                                {
                                    lockDescriptor = LockDescriptorAccessor.GetFrom(Instance);
                                }

                                // this condition intentionally will allow a non locked instance to sync its stored
                                // content by overwriting the current cache contents
                                // otherwise if they hold the lock, then leave the content synced.
                                if ((lockDescriptor != null) &&
                                    !lockDescriptor.ActiveUserHoldsLock)
                                {
                                    // Reached only when a lock is required and the active user
                                    // does not hold it; the same three-way ConflictHandling choice
                                    // as the both-changed case applies.
                                    if (this.Operation.ConflictHandling == ResourceConflictHandling.GenerateError)
                                    {
                                        string message = Resources.LocalizedStrings.GetString(LSID_WarnLocalChanged, ResourceManager.Connection.Session.Culture);
                                        targetHandlings.Add(ResourceConflictHandling.OverwriteLocalChanges);
                                        resolutionMessages.Add(Resources.LocalizedStrings.GetString(LSID_OverwriteLocalChanges, ResourceManager.Connection.Session.Culture));
                                        if (this.ObtainingLockDuringRetrieval)
                                        {
                                            targetHandlings.Add(ResourceConflictHandling.KeepLocalChanges);
                                            resolutionMessages.Add(Resources.LocalizedStrings.GetString(LSID_KeepLocalChanges, ResourceManager.Connection.Session.Culture));
                                        }
                                        throw new FileRetrievalConflictException(message, absoluteFilePathToRetrieve, resolutionMessages, targetHandlings);
                                    }
                                    else if (this.Operation.ConflictHandling == ResourceConflictHandling.KeepLocalChanges)
                                    {
                                        transferSourceFile = false;
                                        backupLocalFile = false;
                                    }
                                    else if (this.Operation.ConflictHandling == ResourceConflictHandling.OverwriteLocalChanges)
                                    {
                                        transferSourceFile = true;
                                        backupLocalFile = true;
                                    }
                                }
                                else
                                {
                                    transferSourceFile = false;
                                    backupLocalFile = false;
                                }
                            }
                            // (!serverFileChanged && !localFileChanged) 
                            // Important to notice that in this case, where neither file has changed, that
                            // no sync action is necessary.
                        }
                    }
                }

                // Backup throws if the file is missing, but backupLocalFile is only ever set on
                // paths where the file exists.
                if (backupLocalFile && this.Operation.BackupBeforeOverwrite)
                {
                    this.ResourceManager.Backup(this.Instance);
                }

                try
                {
                    // Clears read-only so DoRetrieveFile can overwrite the file; a failure here is
                    // only logged and the retrieval continues.
                    if (transferSourceFile && fileExists)
                    {
                        System.IO.File.SetAttributes(absoluteFilePathToRetrieve, System.IO.FileAttributes.Normal);
                    }
                }
                catch (Exception e)
                {
                    Logger.Instance.error("Error changing file attribute to normal " + absoluteFilePathToRetrieve + "\n" + e.Message);
                }
                // Called even when no transfer is needed, with false.
                this.DoRetrieveFile(transferSourceFile);
                if (transferSourceFile)
                {
                    // For example, if DoRetrieveFile writes the file but does not update the
                    // manifest record, this check fails and ProgrammerException is thrown.
                    if (!ResourceManager.IsLocalFileSameAsRepository(this.Instance))
                    {
                        throw ThrowingPolicy.Apply(new ProgrammerException(
                            "FileResourceRetrievalController has invoked DoRetrieveFile " +
                            "but the implementation has not synchronized the cache and repository state as required by contract"));
                    }
                }
                else
                {
                    // Only the repository time is checked here, so local edits kept by
                    // KeepLocalChanges do not fail the contract; this call throws
                    // FileNotFoundException if the file is gone.
                    if (ResourceManager.HasRepositoryFileChanged(this.Instance))
                    {
                        throw ThrowingPolicy.Apply(new ProgrammerException(
                            "FileResourceRetrievalController has invoked DoRetrieveFile " +
                            "but the implementation has not synchronized the cache and repository state as required by contract"));
                    }
                }

                // Replaces all attributes with exactly Normal or ReadOnly: writable when no lock
                // is required or the active user holds the lock.
                if (System.IO.File.Exists(absoluteFilePathToRetrieve))
                {
                    if (!InstanceRequiresLockForLocalFileModifications ||
                        LockDescriptorAccessor.GetFrom(this.Instance).ActiveUserHoldsLock)
                    {
                        System.IO.File.SetAttributes(absoluteFilePathToRetrieve, System.IO.FileAttributes.Normal);
                    }
                    else
                    {
                        System.IO.File.SetAttributes(absoluteFilePathToRetrieve, System.IO.FileAttributes.ReadOnly);
                    }
                }
            }
            finally
            {
                // Raised for every outcome after the try begins, including conflicts and
                // cancellation; elapsed time is logged only when tracing started the counter.
                TransferEndedEvent ev = new TransferEndedEvent(ResourceManager.Connection.Session,
                    System.Threading.Thread.CurrentThread.GetHashCode(), 0, null);
                ev.Trigger(false, EventHookManager.TriggerEventFlags.AggragateZero);
                if (counter != null)
                {
                    counter.Stop();
                    Logger.Instance.trace("PERF: FileResourceRetrievalControl.Run() execution time = " + counter.Duration());
                }
            }
        }
        /// <summary>
        /// Set once by the constructor and exposed through the read-only properties below.
        /// </summary>
        private CCLObj.Instance.ICCLInstance m_instance;
        private FileResourceManager m_resourceManager;
        private RetrieveBackingFileOperation m_operation;
        private FileBackedDescriptor m_descriptor;

        /// <summary>
        /// Keys looked up in the localized strings with the session's culture.
        /// </summary>
        private const string LSID_CHECKINGLOCALCACHE = "CheckingLocalCache";
        private const string LSID_OverwriteLocalChanges = "OverwriteLocalChanges";
        private const string LSID_KeepLocalChanges = "KeepLocalChanges";
        private const string LSID_WarnLocalChanged = "WarnLocalChanged";
        private const string LSID_WarnServerLocalChanged = "WarnServerLocalChanged";

        public FileResourceRetrievalController(ICCLInstance instance,
            FileResourceManager resourceManager, RetrieveBackingFileOperation operation)
        {
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }
            if (resourceManager == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("resourceManager"));
            }
            if (operation == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("operation"));
            }

            this.m_instance = instance;
            this.m_resourceManager = resourceManager;
            this.m_operation = operation;

            // The descriptor captured here is the one Run passes to HasRepositoryFileChanged.
            if (!FileBackedDescriptorAccessor.TryGetFrom(instance, out this.m_descriptor))
            {
                throw ThrowingPolicy.Apply(new FileBackedDescriptorMissingException("The FileResourceRetrievalController can only act on instances with FileBackedDescriptors"));
            }

            // This calls the abstract property from the base constructor, so a subclass
            // implementation runs before the subclass constructor body and must not rely on fields
            // it sets there.
            if ((this.InstanceRequiresLockForLocalFileModifications)
                && !LockDescriptorAccessor.IsContainedIn(instance))
            {
                throw ThrowingPolicy.Apply(new LockDescriptorMissingException("The FileResourceRetrievalController can only act on instances with LockDescriptors when InstanceRequiresLockForLocalFileModifications is set."));
            }
        }
        public CCLObj.Instance.ICCLInstance Instance
        {
            get { return this.m_instance; }
        }
        public RetrieveBackingFileOperation Operation
        {
            get { return this.m_operation; }
        }
        public FileResourceManager ResourceManager
        {
            get { return this.m_resourceManager; }
        }
        public FileBackedDescriptor FileDescriptor
        {
            get { return this.m_descriptor; }
        }
    }    
}
