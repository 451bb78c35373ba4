using System.Runtime.Serialization;
using RENRALIO.ECSystem.Operations;


namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>
    /// Operation related to obtainment of locks over input resource instance(s) in their repository.
    /// </summary>
    [DataContract]
    public class ObtainLockOperation : PersistenceOperation
    {
        /// <summary>
        /// The default of false requests an exclusive lock. This value can only be set through the
        /// constructor, so an instance never changes its lock mode.
        /// </summary>
        [DataMember(Name="ShareLockIfSupported")]
        private bool m_shareLockIfSupported = false;


        /// <summary>
        /// Constructs a default obtain lock operation.
        /// <para />
        /// This will obtain exclusive locks over any input resource instance(s), if possible.
        /// <para />
        /// This operation specifies <see cref="ECOperation.IgnoreIfNotSupported"/> as <c>false</c>; will fail the
        /// invocation if provider does not support the operation.
        /// </summary>
        public ObtainLockOperation()
        {

        }

        /// <summary>
        /// Constructs an obatain lock operation.
        /// </summary>
        /// <param name="shareLockIfSupported">Whether to obtain a shared lock instead of exclusive lock, if supported.</param>
        /// <param name="ignoreIfNotSupported">
        /// Whether invocation should proceed if provider does not support this operation instead of failing it.
        /// </param>
        public ObtainLockOperation(bool shareLockIfSupported,
                                   bool ignoreIfNotSupported)
            : base(ignoreIfNotSupported)
        {
            // A shared lock is only a request. Whether it is honoured depends on the provider
            // supporting shared locks.
            m_shareLockIfSupported = shareLockIfSupported;
        }

        /// <summary>
        /// Whether to obtain a shared lock instead of exclusive lock, if supported.
        /// </summary>
        public bool ShareLockIfSupported
        {
            get { return m_shareLockIfSupported; }
        }
    }
}
