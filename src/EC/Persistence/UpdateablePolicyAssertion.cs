using System.Collections.Generic;
using System.Runtime.Serialization;

using RENRALIO.ECSystem;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
	{
	/// <summary>
	/// Policy asssertion that denotes if data in a datasource can be updated.
	/// </summary>
	[DataContract]
	public class UpdateablePolicyAssertion : PolicyAssertion
		{
		/// <summary>
		/// Not tied to Supported, so this flag can be set even on a read-only assertion.
		/// </summary>
		[DataMember]
		private bool m_relationshipEndpointsImmutable;

		[DataMember]
		private UpdatableState m_updateableState;

		/// <summary>
		/// Filled only by the per-property constructor; after the boolean constructor it stays
		/// null.
		/// </summary>
		[DataMember]
		private ICollection<string> m_updateablePropertyNames;


		/// <summary>
		/// The state that denotes if data in a datasource can be updated
		/// </summary>
		public UpdatableState UpdatableState
			{
			get
				{
				return this.m_updateableState;
				}
			}


		/// <summary>
		/// Gets names of updateable properties
		/// </summary>
		public ICollection<string> UpdatablePropertyNames
			{
			get
				{
				return this.m_updateablePropertyNames;
				}
			}

		/// <summary>
		/// Returns true if the AssertionValue indicates that this Policy Assertion is Supported.  False otherwise.
		/// </summary>
		public override bool Supported
			{
			get
				{
				// Support depends on the state and not on the base value. Updatable and
				// PerProperty count as supported, ReadOnly does not.
				UpdatableState state = this.UpdatableState;
				return state == UpdatableState.Updatable || state == UpdatableState.PerProperty;
				}
			}


		/// <summary>
		/// Gets whether updates to relationship endpoints preserve existing endpoints and attach the new endpoints.
		/// </summary>
		public bool RelationshipEndpointsImmutable
			{
			get { return m_relationshipEndpointsImmutable; }
			set { m_relationshipEndpointsImmutable = value; }
			}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="supported">Defines whether the policy value should be true or false.</param>
		public UpdateablePolicyAssertion (bool supported)
			{
			// The boolean form maps true to Updatable and false to ReadOnly and leaves the
			// property name list null.
			if (supported)
				this.m_updateableState = UpdatableState.Updatable;

			else
				this.m_updateableState = UpdatableState.ReadOnly;
			}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="updateablePropertyNames">Names of updateable properties</param>
		public UpdateablePolicyAssertion (ICollection<string> updateablePropertyNames)
			{
			// An assertion built from a list of names is always supported, even when the list is
			// empty.
			this.m_updateableState = UpdatableState.PerProperty;

			// The caller's collection is stored as given, so later changes the caller makes to it
			// show through this assertion.
			this.m_updateablePropertyNames = updateablePropertyNames;
			}
		}
	}
