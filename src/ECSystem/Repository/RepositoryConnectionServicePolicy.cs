using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// Policy of the <see cref="RepositoryConnectionService"/> and its providers.
    /// </summary>
    [DataContract]
    public class RepositoryConnectionServicePolicy : ECPolicy
    {
        private static RepositoryConnectionServicePolicy InitializeRepositoryConnectionServicePolicy()
        {
            RepositoryConnectionServicePolicy defaultPolicy = new RepositoryConnectionServicePolicy();
            // The default enforces no policy and declares repositories not openable; SetReadOnly
            // freezes it because the single instance is shared by every caller.
            defaultPolicy.PolicyEnforcement = ECPolicyEnforcement.None;
            defaultPolicy.Openable = new PolicyAssertion(false);
            defaultPolicy.SetReadOnly();
            return defaultPolicy;
        }

        /// <summary>
        /// Default policy
        /// </summary>
        private static RepositoryConnectionServicePolicy s_defaultPolicy = InitializeRepositoryConnectionServicePolicy();
        internal static RepositoryConnectionServicePolicy DefaultPolicy
        {
            get
            {
                return s_defaultPolicy;
            }
        }

        #region Policy Assertion Names

        /// <summary>
        ///		This class contains static strings that represent the names of the
        ///     RepositoryConnectionServicePolicy's policy assertions.
        /// </summary>
        /// <remarks> Consumers of the RepositoryConnectionService must use these names when querying the policy. </remarks>
        [ECPolicyAssertionNames]
        public static class PolicyAssertionNames
        {
            /// <summary>
            /// The name of the <see cref="RepositoryConnectionServicePolicy.Openable"/> assertion,
            /// assigned when the first policy is constructed.
            /// </summary>
            public static readonly string Openable;

            static PolicyAssertionNames()
            {
                // cause the RepositoryConnectionServicePolicy class to be initialized
                new RepositoryConnectionServicePolicy();
            }
        }

        #endregion

        #region Policy Assertions

        /// <summary>
        ///  Openable
        ///  Indicates whether the provider's repositories are opened and closed explicitly, so that
        ///  a connection missing from its session has been closed.
        /// </summary>
        [ECPolicyAssertion()]
        public PolicyAssertion Openable
        {
            get
            {
                return GetAssertionValue(PolicyAssertionNames.Openable);
            }
            set
            {
                SetAssertionValue(PolicyAssertionNames.Openable, value);
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Creates an empty policy with opt-in enforcement.
        /// </summary>
        public RepositoryConnectionServicePolicy() : base() { }

        /// <summary>
        /// Creates an empty policy with the given enforcement.
        /// </summary>
        public RepositoryConnectionServicePolicy(ECPolicyEnforcement policyEnforcement) : base(policyEnforcement) { }

        #endregion
    }
}
