using System.Runtime.Serialization;

using RENRALIO.ECSystem;

namespace RENRALIO.EC.Presentation.View
{
	/// <summary>
	/// Policy settings for <see cref="ViewService"/> providers.
	/// </summary>
	[DataContract]
	public class ViewServicePolicy : ECPolicy
	{
		/// <summary>
		/// Shared, read-only default: no enforcement, and the preferred display type is not
		/// supported.
		/// </summary>
		private static ViewServicePolicy s_defaultPolicy = InitializeViewServicePolicy();

		private static ViewServicePolicy InitializeViewServicePolicy()
		{
			ViewServicePolicy policy = new ViewServicePolicy()
			{
				PolicyEnforcement = ECPolicyEnforcement.None,
				SupportsPreferredDisplayType = new SupportsPreferredDisplayTypePolicyAssertion(false)
			};
			// The instance is frozen so callers of DefaultPolicy cannot change the shared policy.
			policy.SetReadOnly();
			return policy;
		}

		/// <summary>
		/// Gets the read-only default policy.
		/// </summary>
		internal static ViewServicePolicy DefaultPolicy
		{
			get { return s_defaultPolicy; }
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public ViewServicePolicy()
		{
		}

		/// <summary>
		/// Initializes a new instance with the specified enforcement.
		/// </summary>
		/// <param name="policyEnforcement">The policy enforcement.</param>
		public ViewServicePolicy(ECPolicyEnforcement policyEnforcement)
			: base(policyEnforcement)
		{
		}

		/// <summary>
		/// Gets/sets whether the provider supports the preferred display type.
		/// </summary>
		[ECPolicyAssertion]
		public SupportsPreferredDisplayTypePolicyAssertion SupportsPreferredDisplayType
		{
			get
			{
				return (SupportsPreferredDisplayTypePolicyAssertion)GetAssertionValue(
					PolicyAssertionNames.SupportsPreferredDisplayType);
			}
			set
			{
				SetAssertionValue(
					PolicyAssertionNames.SupportsPreferredDisplayType, value);
			}
		}

		/// <summary>
		/// The names of the policy assertions.
		/// </summary>
		[ECPolicyAssertionNames]
		public static class PolicyAssertionNames
		{
			/// <summary>
			/// The name of the <see cref="ViewServicePolicy.SupportsPreferredDisplayType"/> assertion.
			/// </summary>
			public static readonly string SupportsPreferredDisplayType;

			/// <summary>
			/// Constructing a policy is what runs the base-class setup. That setup is expected to
			/// fill in the assertion-name fields, which are never assigned here.
			/// </summary>
			static PolicyAssertionNames()
			{
				new ViewServicePolicy();
			}
		}
	}
}
