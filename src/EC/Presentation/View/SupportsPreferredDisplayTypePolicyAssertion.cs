using System.Runtime.Serialization;

using RENRALIO.ECSystem;

namespace RENRALIO.EC.Presentation.View
{
	/// <summary>
	/// Asserts whether a provider supports the preferred display type.
	/// </summary>
	[DataContract]
	public class SupportsPreferredDisplayTypePolicyAssertion : PolicyAssertion
	{
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="supported">Whether the assertion is supported.</param>
		public SupportsPreferredDisplayTypePolicyAssertion(bool supported)
			: base(supported)
		{
		}
	}
}
