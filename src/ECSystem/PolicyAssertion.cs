using System.Runtime.Serialization;

namespace RENRALIO.ECSystem
{
    /// <summary>
    /// One statement of an <see cref="ECPolicy"/>: whether a capability is supported. Derived
    /// assertions add the details of the capability.
    /// </summary>
    [DataContract]
    public class PolicyAssertion
    {
        /// <summary>
        /// Whether the capability is supported.
        /// </summary>
        [DataMember]
        private bool m_supported;

        /// <summary>
        /// Creates an assertion of an unsupported capability.
        /// </summary>
        public PolicyAssertion()
        {
        }

        /// <summary>
        /// Creates an assertion.
        /// </summary>
        /// <param name="supported">Whether the capability is supported.</param>
        public PolicyAssertion(bool supported)
        {
            m_supported = supported;
        }

        /// <summary>
        /// Gets whether the capability is supported.
        /// </summary>
        public virtual bool Supported
        {
            get { return m_supported; }
        }
    }
}
