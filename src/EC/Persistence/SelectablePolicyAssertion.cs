using System.Collections.Generic;
using System.Runtime.Serialization;

using RENRALIO.ECSystem;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
	{
	/// <summary>
	/// Policy asssertion that denotes if data in a datasource can be selecteded.
	/// </summary>
	[DataContract]
	public class SelectablePolicyAssertion : PolicyAssertion
		{
		[DataMember]
		private SelectableState m_selectableState;

		/// <summary>
		/// Set only by the per-property constructor; it stays null after the boolean constructor.
		/// </summary>
		[DataMember]
		private ICollection<string> m_selectablePropertyNames;


		/// <summary>
		/// The state that denotes if data in a datasource can be selected.
		/// </summary>
		public SelectableState SelectableState
			{
			get
				{
				return this.m_selectableState;
				}
			}


		/// <summary>
		/// Gets names of selectable properties
		/// </summary>
		public ICollection<string> SelectablePropertyNames
			{
			get
				{
				return this.m_selectablePropertyNames;
				}
			}

		/// <summary>
		/// Returns true if the AssertionValue indicates that this Policy Assertion is Supported.  False otherwise.
		/// </summary>
		public override bool Supported
			{
			get
				{
				// AllSelectable and PerProperty count as supported; NoneSelectable does not.
				SelectableState state = this.SelectableState;
				return state == SelectableState.AllSelectable || state == SelectableState.PerProperty;
				}
			}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="supported">Defines whether the policy value should be true or false.</param>
		public SelectablePolicyAssertion (bool supported)
			{
			// True maps to AllSelectable and false to NoneSelectable, with no property names.
			if (supported)
				this.m_selectableState = SelectableState.AllSelectable;

			else
				this.m_selectableState = SelectableState.NoneSelectable;
			}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="selectablePropertyNames">Names of selectable properties</param>
		public SelectablePolicyAssertion (ICollection<string> selectablePropertyNames)
			{
			// Always counts as supported, even for an empty name list; the collection is kept as
			// passed in.
			this.m_selectableState = SelectableState.PerProperty;

			this.m_selectablePropertyNames = selectablePropertyNames;
			}
		}
	}
