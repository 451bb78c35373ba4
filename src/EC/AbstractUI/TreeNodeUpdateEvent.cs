using System;

using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the event generated when a tree node is updated.
	/// </summary>
	public class TreeNodeUpdateEvent : TreeEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 3;

	// Member Attributes
		#region Attributes
		private object	m_updatedNode;
		/// <summary>
		/// Set by both constructors.
		/// </summary>
		private bool	m_updateChildren;
		/// <summary>
		/// Only the four-argument constructor sets this; otherwise it stays false.
		/// </summary>
		private bool	m_repopulateChildNodes;
		#endregion Attributes

	// Constructor
		/// <summary>
		/// Creates a new instance of the TreeNodeUpdateEvent class.
		/// </summary>
		/// <param name="updatedNode">an ECObject representing the tree node updated.</param>
		/// <param name="updateChildren">a flag representing whether the children need to be updated.</param>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		public TreeNodeUpdateEvent(object updatedNode, bool updateChildren, RepositoryConnection connection)
			: base(connection)
		{
			m_updatedNode	= updatedNode;
			m_updateChildren	= updateChildren;
		}

		/// <summary>
		/// Creates a new instance of the TreeNodeUpdateEvent class.
		/// </summary>
		/// <param name="updatedNode">an ECObject representing the tree node updated.</param>
		/// <param name="updateChildren">a flag representing whether the children need to be updated.</param>
		/// <param name="repopulateChildNodes">a flag representing whether the children need to be reset first.</param>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		public TreeNodeUpdateEvent(object updatedNode, bool updateChildren, bool repopulateChildNodes, RepositoryConnection connection)
			: this(updatedNode, updateChildren, connection)
		{
			// Runs after the chained constructor, so the node and the children flag are already
			// set.
			m_repopulateChildNodes	= repopulateChildNodes;
		}


	// ECEvent overrides
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			get{ return EVENTCODE; }
		}

	// TreeNodeUpdateEvent Public Properties
		/// <summary>
		/// Returns the updated node.
		/// </summary>
		public object UpdatedNode
		{
			get{ return m_updatedNode; }
		}

		/// <summary>
		/// Returns whether the children need to be updated.
		/// </summary>
		public bool DoChildrenUpdate
		{
			get{ return m_updateChildren; }
		}

		/// <summary>
		/// Returns whether the child nodes need to be reset first.
		/// </summary>
		public bool RepopulateChildNodes
		{
			get{ return m_repopulateChildNodes; }
		}
	}	// End of TreeNodeUpdateEvent class
}	// End of namespace
