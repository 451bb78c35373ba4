using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Operations
{
    /// <summary>
    /// An operation a service asks its providers to execute on the elements of a batch. Operations
    /// are run as ordered sequences; see <see cref="OperationSequenceHelper"/>.
    /// </summary>
    [DataContract]
    public abstract class ECOperation
    {
        [DataMember]
        private bool m_ignoreIfNotSupported;

        /// <summary>
        /// Creates an operation that fails where a provider does not support it.
        /// </summary>
        protected ECOperation()
        {
        }

        /// <summary>
        /// Creates an operation.
        /// </summary>
        /// <param name="ignoreIfNotSupported">Whether a provider that does not support the
        /// operation skips it instead of failing.</param>
        protected ECOperation(bool ignoreIfNotSupported)
        {
            m_ignoreIfNotSupported = ignoreIfNotSupported;
        }

        /// <summary>
        /// Gets whether a provider that does not support the operation skips it instead of failing.
        /// </summary>
        public bool IgnoreIfNotSupported
        {
            get { return m_ignoreIfNotSupported; }
        }
    }
}
