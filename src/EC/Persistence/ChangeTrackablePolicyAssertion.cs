using System.Runtime.Serialization;

using RENRALIO.ECSystem;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
	{
	/// <summary>
	/// Changeable policy that ensures compatibility with CriteriaFactory methods GetIfContainsChanges and HasChanges.
	/// </summary>
	[DataContract]
	public class ChangeTrackablePolicyAssertion : PolicyAssertion
		{
		[DataMember]
		bool m_supportsChangeTrackedCriteria;


		/// <summary>
		/// Constructor.
		/// </summary>
		public ChangeTrackablePolicyAssertion (bool supported)
			:
			base (supported)
			{
			}


		/// <summary>
		/// Gets or sets whether the persistent service supports criteria returned by CriteriaFactory.GetIfContainsChanges,  CriteriaFactory.HasChanges.
		/// </summary>
		/// <value>True if criteria returned by CriteriaFactory.GetIfContainsChanges,  CriteriaFactory.HasChanges are supported by inserts and updates.
		/// False indicates that criteria returned by  CriteriaFactory.GetIfContainsChanges,  CriteriaFactory.HasChanges are ignored for inserts and updates.
		/// Default value is safe in that by default these types of criteria are ignored and unexpected results would not occur.</value>
		public bool SupportsChangeTrackedCriteria
			{
			get
				{
				return m_supportsChangeTrackedCriteria;
				}

			set
				{
				// Change tracked criteria can only be enabled when change tracking itself is
				// supported, and disabling them is always allowed. The false default means such
				// criteria are ignored on inserts and updates.
				if (!Supported && value)
					throw ThrowingPolicy.Apply (new ProgrammerException ("You can not set ChangeTrackablePolicyAssertion.SupportsChangeTrackedCriteria to true when Supported is false"));

				m_supportsChangeTrackedCriteria = value;
				}
			}
		}
	}
