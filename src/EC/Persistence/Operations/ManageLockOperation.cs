using System.Runtime.Serialization;
using RENRALIO.ECSystem.Operations;


namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>
    /// Operation related to management of locks held by invoker or other sessions over input resource
    /// instance(s) in their repository.
    /// </summary>
    [DataContract]
    public class ManageLockOperation : PersistenceOperation
    {
        /// <summary>
        /// The defaults are release true and promote false. The default instance therefore asks
        /// for a release rather than a pending lock.
        /// </summary>
        [DataMember(Name = "ReleaseLock")]
        private bool m_releaseLock = true;
        [DataMember(Name = "PromotePrivateWorkingCopy")]
        private bool m_promotePrivateWorkingCopy = false;
        /// <summary>
        /// This field has no initializer, so it defaults to false. The default instance runs even
        /// when no lock is held.
        /// </summary>
        [DataMember(Name = "OnlyExecuteIfLockHeld")]
        private bool m_onlyExecuteIfLockHeld;


        /// <summary>
        /// Constructs a default manage lock operation that releases all non-released locks
        /// held by invoker's <see cref="RENRALIO.ECSystem.Session.ECSession" /> and raises a
        /// conflict exception.
        /// <para />
        /// This operation specifies <see cref="ECOperation.IgnoreIfNotSupported"/> as <c>false</c>; will fail the
        /// invocation if provider does not support the operation.
        /// </summary>
        public ManageLockOperation()
        {

        }

        /// <summary>
        /// Constructs a pop operation that releases all non-released locks
        /// held by invoker's <see cref="RENRALIO.ECSystem.Session.ECSession" /> and raises a
        /// conflict exception.
        /// </summary>
        /// <param name="releaseLock">
        /// Whether to release held locks, if any, or set a pending lock for invoker via their
        /// <see cref="RENRALIO.ECSystem.Session.ECSession"/>.
        /// </param>
        /// <param name="promotePrivateWorkingCopy">
        /// If lock held was obtained over a private working copy, and if true, the resource's changes will be
        /// incorporated into the latest instance for the resource, and resource is released.
        /// <para />
        /// However, if <paramref name="onlyExecuteIfLockHeld"/> is false and no lock is held, this shall instead result
        /// in a conflict exception to be raised.
        /// <para />
        /// Only applies if <paramref name="releaseLock"/> parameter is true.
        /// </param>
        /// <param name="onlyExecuteIfLockHeld">
        /// Whether to only execute if lock is already set.
        /// </param>
        /// <param name="ignoreIfNotSupported">
        /// Whether invocation should proceed if provider does not support this operation instead of failing it.
        /// </param>
        public ManageLockOperation(bool releaseLock,
                                   bool promotePrivateWorkingCopy,
                                   bool onlyExecuteIfLockHeld,
                                   bool ignoreIfNotSupported) : base(ignoreIfNotSupported)
        {
            // The constructor does not cross-check its flags. PromotePrivateWorkingCopy is stored
            // even when releaseLock is false, although it only applies when releasing.
            m_releaseLock = releaseLock;
            m_promotePrivateWorkingCopy = promotePrivateWorkingCopy;
            m_onlyExecuteIfLockHeld = onlyExecuteIfLockHeld;
        }

        /// <summary>
        /// Whether to release held locks, if any, or set a pending lock for invoker via their
        /// <see cref="RENRALIO.ECSystem.Session.ECSession"/>.
        /// </summary>
        public bool ReleaseLock
        {
            get { return m_releaseLock; }
        }

        /// <summary>
        /// If lock held was obtained over a private working copy, and if true, the resource's changes will be
        /// incorporated into the latest instance for the resource, and resource is released.
        /// <para />
        /// However, if <see cref="OnlyExecuteIfLockHeld"/> is false and no lock is held, this shall instead result
        /// in a conflict exception to be raised.
        /// <para />
        /// Only applies if <see cref="ReleaseLock"/> parameter is true.
        /// </summary>
        public bool PromotePrivateWorkingCopy
        {
            get { return m_promotePrivateWorkingCopy; }
        }

        /// <summary>
        /// Whether to only execute if lock is already set.
        /// </summary>
        public bool OnlyExecuteIfLockHeld
        {
            get { return m_onlyExecuteIfLockHeld; }
        }
    }
}
