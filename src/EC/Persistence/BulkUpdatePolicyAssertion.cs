using System.Runtime.Serialization;

using RENRALIO.ECSystem;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
	{
	/// <summary>
	/// BulkUpdate policy assertion.
	/// </summary>
	[DataContract]
	public class BulkUpdatePolicyAssertion : PolicyAssertion
		{
		/// <summary>
		/// Serialized with the assertion, so both sub-options travel with the Supported value when
		/// the policy is sent across a data contract boundary.
		/// </summary>
		[DataMember]
		bool m_supportsSetPropertyValueOperation;

		[DataMember]
		bool m_supportsUpdatePropertyValueOperation;


		/// <summary>
		/// Constructor.
		/// </summary>
		public BulkUpdatePolicyAssertion (bool supported)
			:
			base (supported)
			{
			}


		/// <summary>
		/// Gets or sets whether the persistent service supports the SetPropertyValueOperation.
		/// </summary>
		public bool SupportsSetPropertyValueOperation
			{
			get
				{
				return m_supportsSetPropertyValueOperation;
				}

			set
				{
				// A sub-option may only be switched on while bulk update itself is supported;
				// turning it off is always allowed.
				if (!Supported && value)
					throw ThrowingPolicy.Apply (new ProgrammerException ("You can not set BulkUpdatePolicyAssertion.SupportsSetPropertyValueOperation to true when Supported is false"));

				m_supportsSetPropertyValueOperation = value;
				}
			}



		/// <summary>
		/// Gets or sets whether the persistent service supports instance updates.
		/// </summary>
		public bool SupportsUpdatePropertyValueOperation
			{
			get
				{
				return m_supportsUpdatePropertyValueOperation;
				}

			set
				{
				// The same rule applies to this sub-option: true is refused while Supported is
				// false, false is always accepted.
				if (!Supported && value)
					throw ThrowingPolicy.Apply (new ProgrammerException ("You can not set BulkUpdatePolicyAssertion.SupportsUpdatePropertyValueOperation to true when Supported is false"));

				m_supportsUpdatePropertyValueOperation = value;
				}
			}
		}
	}
