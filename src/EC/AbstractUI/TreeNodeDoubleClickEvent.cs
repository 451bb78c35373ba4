using System;

using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the event generated when a tree node is double clicked.
	/// </summary>
	public class TreeNodeDoubleClickEvent : TreeEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 9;
		
		/// <summary>
		/// Creates a new instance of the TreeNodeDoubleClickEvent class.
		/// </summary>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		/// <param name="selectedItem">the double clicked display item.</param>
		public TreeNodeDoubleClickEvent(RepositoryConnection connection, AUIDisplayItem selectedItem)
				: base(connection)
		{
			// May be null; stored without a check.
			this.SelectedItem = selectedItem;
		}
		
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			// Code 9, the last in the tree group.
			get{ return EVENTCODE; }
		}
		
		/// <summary>
		/// Returns the selected node.
		/// </summary>
		public AUIDisplayItem SelectedItem
		{
			get;
			private set;
		}
	}	// End of TreeNodeDoubleClickEvent class
}	// End of namespace
