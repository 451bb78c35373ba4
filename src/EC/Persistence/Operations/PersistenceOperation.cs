using System.Runtime.Serialization;
using RENRALIO.Exceptions;

using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.VersionControl;


namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>
    /// Specifies a persistence related operation an extension can request its underlying provider
    /// to execute on an instance of a resource.
    /// </summary>
    [DataContract]
    public abstract class PersistenceOperation : ECOperation
    {
        /// <summary>
        /// Constructs an instance of base; <see cref="ECOperation.IgnoreIfNotSupported"/> will be <c>false</c>.
        /// </summary>
        public PersistenceOperation()
        {

        }

        /// <summary>
        /// Constructs an instance of base.
        /// </summary>
        /// <param name="ignoreIfNotSupported">
        /// Whether an invocation for this operation should continue or fail if underlying provider does not support execution of this operation type.
        /// </param>
        public PersistenceOperation(bool ignoreIfNotSupported)
            : base(ignoreIfNotSupported)
        {
            
        }

        #region System Instances

        /// <summary>
        /// These instances are created once, when the type is initialized, and are shared
        /// process-wide. Insert, Update and InsertOrUpdate expose settable properties, so mutating
        /// them affects every caller.
        /// </summary>
        private static InsertOperation s_insert = new InsertOperation();
        private static UpdateOperation s_update = new UpdateOperation();
        private static ReplaceOperation s_replace = new ReplaceOperation();
        private static DeleteOperation s_delete = new DeleteOperation();
        private static InsertOrUpdateOperation s_insertorupdate = new InsertOrUpdateOperation();
        private static RefreshInstanceOperation s_refresh = new RefreshInstanceOperation();
        private static ClearChangeTrackedOperation s_clearChangeTracked = new ClearChangeTrackedOperation();
        private static ResumeChangeTrackedOperation s_resumeChangeTracked = new ResumeChangeTrackedOperation();
        private static SuspendChangeTrackedOperation s_suspendChangeTracked = new SuspendChangeTrackedOperation();
        private static RetrieveBackingFileOperation s_retrieveBackingFile = new RetrieveBackingFileOperation();
        private static RemoveBackingFileOperation s_removeBackingFile = new RemoveBackingFileOperation();
        private static PurgeLocalBackingFileOperation s_purgeLocalBackingFile = new PurgeLocalBackingFileOperation();
        /// <summary>
        /// The shared ManageLock instance has ReleaseLock true, PromotePrivateWorkingCopy false
        /// and OnlyExecuteIfLockHeld false.
        /// </summary>
        private static ManageLockOperation s_manageLock = new ManageLockOperation();
        /// <summary>
        /// The shared ObtainLock instance requests an exclusive lock and does not ignore an
        /// unsupported provider.
        /// </summary>
        private static ObtainLockOperation s_obtainLock = new ObtainLockOperation();

        /// <summary>
        /// A system defined insert operation.
        /// <para />
        /// Causes input resource instance to be inserted into its repository.
        /// </summary>
        public static InsertOperation Insert
        {
            get { return s_insert; }
        }

        /// <summary>
        /// A system defined update operation.
        /// <para />
        /// Causes input resource instance to be updated in its repository.
        /// </summary>
        public static UpdateOperation Update
        {
            get { return s_update; }
        }

        /// <summary>
        /// A system defined replace operation.
        /// <para />
        /// Causes input updated resource instance to replace the existing instance
        /// in its repository (while still retaining the same ResourceId,
        /// ResourceTypeID, ProductFamilyID, etc.).
        /// </summary>
        public static ReplaceOperation Replace
        {
            get { return s_replace; }
        }

        /// <summary>
        /// A system defined delete operation.
        /// <para />
        /// Causes input resource instance to be soft deleted into its repository.
        /// </summary>
        public static DeleteOperation Delete
        {
            get { return s_delete; }
        }

        /// <summary>
        /// A system defined insert or update operation.
        /// <para />
        /// Causes input updated resource instance to cause an insert operation in its repository
        /// if instance does not exist already, or a update otherwise.
        /// </summary>
        public static InsertOrUpdateOperation InsertOrUpdate
        {
            get { return s_insertorupdate; }
        }

        /// <summary>
        /// A system defined refresh operation.
        /// <para />
        /// Causes the input resource instance to be refreshed with attribute values from
        /// its repository instance. Can be used for attribute metadata unification.
        /// </summary>
        public static RefreshInstanceOperation RefreshInstance
        {
            get { return s_refresh; }
        }

        /// <summary>
        /// A system defined 'clear change tracking' operation.
        /// <para />
        /// Causes <see cref="VersioningDomain.ChangeTrackedProperties"/> be cleared. Provider must cap this operation.
        /// </summary>
        public static ClearChangeTrackedOperation ClearChangeTracked
        {
            get { return s_clearChangeTracked; }
        }

        /// <summary>
        /// A system defined 'resume change tracking' operation.
        /// <para />
        /// Causes <see cref="VersioningDomain.RetainChangeTrackedProperties"/> to be enabled from this point onwards. Provider must cap this operation.
        /// </summary>
        public static ResumeChangeTrackedOperation ResumeChangeTracked
        {
            get { return s_resumeChangeTracked; }
        }

        /// <summary>
        /// A system defined 'suspend change tracking' operation.
        /// <para />
        /// Causes <see cref="VersioningDomain.RetainChangeTrackedProperties"/> to be disabled from this point onwards. Provider must cap this operation.
        /// </summary>
        public static SuspendChangeTrackedOperation SuspendChangeTracked
        {
            get { return s_suspendChangeTracked; }
        }

        /// <summary>
        /// A system defined 'retrieve backing file' operation.
        /// <para />
        /// Causes the input resource instance's backing file to be retrieved if it is already not locally
        /// available in <see cref="ECResourceManager"/>s cache; providers must cap this operation.
        /// <para />
        /// This operation should only be invoked when <see cref="VersioningDomain"/>'s
        /// <see cref="VersioningDomain.BackingFileState"/> indicates that the backing file is not available locally.
        /// <para />
        /// On the resource making provider's side, <see cref="VersioningDomain.BeforeFileRetrieval"/> and
        /// <see cref="VersioningDomain.AfterRetrieveBackingFile"/> are called (in that order) around retrieval operation,
        /// and are handled via <see cref="RENRALIO.EC.Persistence.FileSystemResource.CachedResourceManager"/>'s
        /// <see cref="RENRALIO.EC.Persistence.FileSystemResource.CachedResourceManager.Get"/> methods. Extensions can hook into this process
        /// and specify custom linear versioning policies for <i>input resource instances and their children</i>:
        /// <list type="bullets">
        /// <item><description>policy that will be executed for an input resource instance's children that have a different <see cref="IFileManagedVersioningDomain"/>
        /// than respective input instance itself will be every instances' <see cref="IFileManagedVersioningDomain.LinearVersioningPolicy"/>,
        /// which defaults to <see cref="RENRALIO.ECSystem.VersionControl.VersionLinear.LinearVersioningManager.RETRIEVE_REVISION"/>.</description></item>
        /// <item><description>Additionally, an input resource instance's entire children graph (through relation type's where its <see cref="RelationType.SideBinding"/> property
        /// is the same as the input resource's) can have a uniform policy specified via <see cref="ParentLinearVersioningPolicy"/> property.
        /// This policy would override the local polies of children, if ever a policy if ever specified; defaults to <c>null</c>.</description></item>
        /// </list>
        /// As was discussed in prior paragraph, this operation results in <see cref="VersioningDomain.BeginRetrieveBackingFile"/> being invoked. Extensions could specify a
        /// linear versioning policy override via <see cref="ConflictResolution"/> arguments for the <see cref="VersioningDomain.BeginRetrieveBackingFile"/> method call.
        /// </summary>
        public static RetrieveBackingFileOperation RetrieveBackingFile
        {
            get { return s_retrieveBackingFile; }
        }

        /// <summary>
        /// A system defined 'remove backing file' operation.
        /// <para />
        /// Causes the input resource instance's backing file to be removed if it is already not locally
        /// available via <see cref="ECResourceManager"/>; providers must cap this operation.
        /// <para />
        /// This operation should only be invoked when <see cref="VersioningDomain"/>'s
        /// <see cref="VersioningDomain.BackingFileState"/> indicates that the backing file is available locally.
        /// <para />
        /// On the resource making provider's side, <see cref="VersioningDomain.BeforeFileRemoval"/> and
        /// <see cref="VersioningDomain.AfterRemoveBackingFile"/> are called (in that order) around removal operation,
        /// and are handled via <see cref="RENRALIO.EC.Persistence.FileSystemResource.CachedResourceManager"/>'s
        /// <see cref="RENRALIO.EC.Persistence.FileSystemResource.CachedResourceManager.Remove"/> methods. Extensions can hook into this process
        /// and specify custom linear versioning policies for <i>input resource instances and their children</i>:
        /// <list type="bullets">
        /// <item><description>policy that will be executed for an input resource instance's children that have a different <see cref="IFileManagedVersioningDomain"/>
        /// than respective input instance itself will be every instances' <see cref="IFileManagedVersioningDomain.LinearVersioningPolicy"/>,
        /// which defaults to <see cref="RENRALIO.ECSystem.VersionControl.VersionLinear.LinearVersioningManager.OFFLINE_RELEASE_REVISION"/>.</description></item>
        /// <item><description>Additionally, an input resource instance's entire children graph (through relation type's where its <see cref="RelationType.SideBinding"/> property
        /// is the same as the input resource's) can have a uniform policy specified via <see cref="ParentLinearVersioningPolicy"/> property.
        /// This policy would override the local polies of children, if ever a policy if ever specified; defaults to <c>null</c>.</description></item>
        /// </list>
        /// As was discussed in prior paragraph, this operation results in <see cref="VersioningDomain.BeginRemoveBackingFile"/> being invoked. Extensions could specify a
        /// linear versioning policy override via <see cref="ConflictResolution"/> arguments for the <see cref="VersioningDomain.BeginRemoveBackingFile"/> method call.
        /// </summary>
        public static RemoveBackingFileOperation RemoveBackingFile
        {
            get { return s_removeBackingFile; }
        }

        /// <summary>
        /// A system defined 'remove backing file' operation.
        /// <para />
        /// Causes the input resource instance's backing file to be removed if it is already not locally
        /// available via <see cref="ECResourceManager"/>; providers must cap this operation.
        /// <para />
        /// This is similar to <see cref="RemoveBackingFile"/>, except that conflict exceptions are not raised.
        /// </summary>
        public static PurgeLocalBackingFileOperation PurgeLocalBackingFile
        {
            get { return s_purgeLocalBackingFile; }
        }

        /// <summary>
        /// A system defined 'manage lock' operation.
        /// <para />
        /// Causes the input resource instance's lock, if held, to be released,
        /// if not already done so for/by invoker's <see cref="RENRALIO.ECSystem.Session.ECSession" />,
        /// and invokes <see cref="ECOperation.RunWith"/> an instance of <see cref="ObtainLockOperation"/> if
        /// <see cref="ManageLockOperation.ReleaseLock"/> property value is false.
        /// </summary>
        public static ManageLockOperation ManageLock
        {
            get { return s_manageLock; }
        }

        /// <summary>
        /// A system defined 'lock operation.
        /// <para />
        /// Causes the input resource instance to be locked.
        /// If <see cref="ObtainLockOperation.ShareLockIfSupported"/> property is <c>true</c>,
        /// then causes a sharable lock to be obtained if provider supports such a concept. A
        /// sharable lock allows other locks to be obtained on the input resource instance,
        /// however these other locks must also be sharable locks.
        /// <para />
        /// Invoke this only when <see cref="VersioningDomain.IsLocked"/> returns <c>false</c>,
        /// unless <see cref="VersioningDomain.HoldsLock"/> also returns <c>true</c>, in which
        /// case calling this method shall be more or less meaningless. Calling <see cref="VersioningDomain.Obtain"/>
        /// when input resource is locked by a peer and if its intent is to only obtain a sharable lock and if
        /// the peer's lock is sharable too, might not cause a conflict exception to be raised depending
        /// on provider's implementation detail.
        /// <para />
        /// This operation specifies <see cref="ECOperation.IgnoreIfNotSupported"/> as <c>false</c>; will fail the
        /// invocation if provider does not support the operation.
        /// </summary>
        public static ObtainLockOperation ObtainLock
        {
            get { return s_obtainLock; }
        }

        #endregion
    }
}
