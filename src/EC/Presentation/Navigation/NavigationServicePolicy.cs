using System.Runtime.Serialization;
using RENRALIO.ECSystem;

namespace RENRALIO.EC.Presentation.Navigation
{
    [DataContract]
    public class NavigationServicePolicy : ECPolicy
    {
        private static NavigationServicePolicy InitializeNavigationServicePolicy()
        {
            NavigationServicePolicy defaultPolicy = new NavigationServicePolicy();
            // The default enforces no policy and declares UpdateNodes unsupported; SetReadOnly
            // freezes it because the single instance is shared by every caller.
            defaultPolicy.PolicyEnforcement = ECPolicyEnforcement.None;
            defaultPolicy.SupportsUpdate = new SupportsUpdatePolicyAssertion(false);
            defaultPolicy.SetReadOnly();
            return defaultPolicy;
        }

        /// <summary>
        /// Default policy
        /// </summary>
        private static NavigationServicePolicy s_defaultPolicy = InitializeNavigationServicePolicy();
        internal static NavigationServicePolicy DefaultPolicy
        {
            get
            {
                return s_defaultPolicy;
            }
        }

        #region Policy Assertion Names

        /// <summary>
        ///		This class contains static strings that represent the names of the NavigationServicePolicy's 
        ///     policy assertions.
        /// </summary>
        /// <remarks> Consumers of the NavigationService must use these names when querying the policy. </remarks>
        [ECPolicyAssertionNames]
        public static class PolicyAssertionNames
        {
            /// <summary>
            /// This field has no initializer, so its value must be assigned by the policy base
            /// machinery, which the static constructor triggers by creating a policy instance.
            /// </summary>
            public static readonly string SupportsUpdate;

            static PolicyAssertionNames()
            {
                // cause the NavigationServicePolicy class to be initialized
                new NavigationServicePolicy();
            }
        }

        #endregion

        #region Policy Assertions

        /// <summary>
        ///  SupportsUpdate
        ///  Indicates whether or not the service supports the UpdateNodes method, which allows clients to send
        ///  change information to the service.
        /// </summary>
        [ECPolicyAssertion()]
        public SupportsUpdatePolicyAssertion SupportsUpdate
        {
            get
            {
                // This casts the stored value, so the value set under this name must be a
                // SupportsUpdatePolicyAssertion.
                return (SupportsUpdatePolicyAssertion)GetAssertionValue(PolicyAssertionNames.SupportsUpdate);
            }
            set
            {
                SetAssertionValue(PolicyAssertionNames.SupportsUpdate, value);
            }
        }

        #endregion

        #region constructors

        public NavigationServicePolicy() : base() { }

        public NavigationServicePolicy(ECPolicyEnforcement policyEnforcement) : base(policyEnforcement) { }

        #endregion

    }

    [DataContract]
    public class SupportsUpdatePolicyAssertion : PolicyAssertion
    {
        public SupportsUpdatePolicyAssertion(bool supported) : base(supported) { }
    }

}
