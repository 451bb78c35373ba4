using System;

using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the event generated when a tree node needs to be selected.
	/// </summary>
	public class TreeNodeSelectEvent : TreeEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 5;
		
		/// <summary>
		/// May be null; stored without a check.
		/// </summary>
		private object m_nodeToSelect;

		/// <summary>
		/// Creates a new instance of the TreeNodeSelectEvent class.
		/// </summary>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		/// <param name="nodeToSelect">the node to select.</param>
		public TreeNodeSelectEvent(RepositoryConnection connection,
		                           object nodeToSelect) : base(connection)
		{
			// Stored without validation.
			m_nodeToSelect	= nodeToSelect;
		}
		
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			get{ return EVENTCODE; }
		}
		
		/// <summary>
		/// Returns the node to select.
		/// </summary>
		public object NodeToSelect
		{
			get{ return m_nodeToSelect; }
		}

	}	// End of TreeNodeSelectEvent class
}	// End of namespace
