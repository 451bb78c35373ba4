using System;

using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// Defines the TreeNodeInsertEvent.
	/// A TreeNodeInsertEvent occurs whenever there is an insert new node in the tree.
	/// </summary>

	public class TreeNodeInsertEvent : TreeEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 1;

	// Member Attributes
		#region Attributes
		private object					m_newObject;
		/// <summary>
		/// Holds the parent for the three-argument constructor and the anchor otherwise;
		/// ParentObject and AnchorObject both return it.
		/// </summary>
		private object					m_anchorObject;
		/// <summary>
		/// A null parent maps to AtRootLevelLast, any other parent to AtChildLevelLast, when the
		/// three-argument constructor is used.
		/// </summary>
		private TreeNodeInsertLocation	m_insertLocation;
		#endregion Attributes

	// Constructors
		/// <summary>
		/// Creates a new instance of the TreeNodeInsertEvent class.
		/// </summary>
		/// <param name="newObject">the new node object.</param>
		/// <param name="parentObject">an ECObject representing the node's parent.</param>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		public TreeNodeInsertEvent(object newObject, object parentObject, RepositoryConnection connection)
			: this(newObject, parentObject, parentObject == null ? TreeNodeInsertLocation.AtRootLevelLast : TreeNodeInsertLocation.AtChildLevelLast, connection)
		{ }

		/// <summary>
		/// Creates a new instance of the TreeNodeInsertEvent class.
		/// </summary>
		/// <param name="newObject">the new node object.</param>
		/// <param name="anchorObject">an ECObject representing the anchor object.</param>
		/// <param name="insertLocation">where to insert the new node in relation to the anchor object.</param>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		public TreeNodeInsertEvent(object newObject,
								   object anchorObject,
								   TreeNodeInsertLocation insertLocation,
								   RepositoryConnection connection)
			: base(connection)
		{
			// No argument is checked, so a null new object is passed on to handlers.
			m_newObject 	= newObject;
			m_anchorObject 	= anchorObject;
			m_insertLocation = insertLocation;
		}


	// ECEvent overrides
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			get{ return EVENTCODE; }
		}

    // TreeNodeInsertEvent public properties
		/// <summary>
		/// Returns the new node object.
		/// </summary>
		public object NewObject
		{
			get{ return m_newObject; }
		}

		/// <summary>
		/// Returns the new node object's parent.
		/// </summary>
		public object ParentObject
		{
			// Returns the anchor field; with an explicit insert location this is the anchor rather
			// than a parent.
			get{ return m_anchorObject; }
		}

		/// <summary>
		/// Returns the new node object's anchor.
		/// </summary>
		public object AnchorObject
		{
			get
			{
				return m_anchorObject;
			}
		}

		/// <summary>
		/// Defines where to insert the new node object in relation to the anchor object.
		/// </summary>
		public TreeNodeInsertLocation InsertLocation
		{
			get
			{
				return m_insertLocation;
			}
		}
	}	// End of TreeNodeInsertEvent class
}	// End of namespace
