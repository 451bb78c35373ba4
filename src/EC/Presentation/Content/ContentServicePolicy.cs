/*
 * Declares a content-service policy with one assertion, SupportsUpdate, stored through the base
 * policy's assertion methods under a name held in PolicyAssertionNames. It also keeps a shared
 * read-only default that does not enforce the policy and reports updates as unsupported.
 */
using System.Runtime.Serialization;
using RENRALIO.ECSystem;

namespace RENRALIO.EC.Presentation.Content
{
    [DataContract]
    public class ContentServicePolicy : ECPolicy
    {
        public ContentServicePolicy()
            : base()
        { }

        public ContentServicePolicy(ECPolicyEnforcement policyEnforcement)
            : base(policyEnforcement)
        { }

        [ECPolicyAssertionNames()]
        public static class PolicyAssertionNames
        {
            public static readonly string SupportsUpdate;
            
            /// <summary>
            /// Constructs a policy so the policy type is initialized before any name in this class
            /// is read.
            /// </summary>
            static PolicyAssertionNames()
            {
                new ContentServicePolicy();
            }
        }

        [ECPolicyAssertion()]
        public SupportsUpdatePolicyAssertion SupportsUpdate
        {
            get
            {
                return (SupportsUpdatePolicyAssertion)GetAssertionValue(PolicyAssertionNames.SupportsUpdate);
            }
            set
            {
                SetAssertionValue(PolicyAssertionNames.SupportsUpdate, value);
            }
        }


        /// <summary>
        /// Built once when the type is initialized; SetReadOnly is called last, after enforcement
        /// and the assertion are set.
        /// </summary>
        private static ContentServicePolicy s_defaultPolicy = InitializeDefaultContentServicePolicy();

        private static ContentServicePolicy InitializeDefaultContentServicePolicy()
        {
            ContentServicePolicy result = new ContentServicePolicy();

            result.PolicyEnforcement = ECPolicyEnforcement.None;
            result.SupportsUpdate = new SupportsUpdatePolicyAssertion(false);

            result.SetReadOnly();

            return result;
        }

        /// <summary>
        /// Every caller shares this one read-only instance.
        /// </summary>
        internal static ContentServicePolicy DefaultPolicy
        {
            get
            {
                return s_defaultPolicy;
            }
        }

    }

    [DataContract]
    public class SupportsUpdatePolicyAssertion : PolicyAssertion
    {
        public SupportsUpdatePolicyAssertion(bool supported)
            : base(supported)
        { }
    }
}
