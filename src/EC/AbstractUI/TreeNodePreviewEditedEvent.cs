using System;

using RENRALIO.ECSystem.Repository;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the TreeNodePreviewEditedEvent.
	/// A TreeNodePreviewEditedEvent occurs before the edit of a tree node is applied, and allows cancelling it.
	/// </summary>
	public class TreeNodePreviewEditedEvent : TreeEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 6;

	// Member Attributes
		#region Attributes
		private object				m_node;
		/// <summary>
		/// Stored as given; null or empty text is not rejected.
		/// </summary>
		private string				m_text;
		/// <summary>
		/// False by default; a handler sets it so the edit is not applied.
		/// </summary>
		private bool				m_cancel;
		private IExtendedParameters	m_extendedParameters;
		#endregion Attributes

	// Constructor
		/// <summary>
		/// Creates a new instance of the TreeNodePreviewEditedEvent class.
		/// </summary>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		/// <param name="node">an ECObject representing the tree node changed.</param>
		/// <param name="text">a string indicating the new text that was just entered by the user.</param>
		/// <param name="extendedParameters">this parameter will contain additional information about the node being edited.
		/// For example if an attribute of an instance was edited then this parameter would include which attribute 
		/// was edited and which instance to update.</param>
		public TreeNodePreviewEditedEvent(RepositoryConnection connection,object node,string text,IExtendedParameters extendedParameters)
				: base(connection)
		{
			// Nothing is validated; handlers must allow null node, text and parameters.
			m_node 				= node;
			m_text 				= text;
			m_extendedParameters= extendedParameters;
		}
    
	// ECEvent overrides
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			// Code 6 is sent before the edit; code 7 is sent after it, and that event has no
			// Cancel.
			get{ return EVENTCODE; }
		}
		
	// TreeNodePreviewEditedEvent
		/// <summary>
		/// Returns the Node
		/// </summary>
		public object Node
		{
			get{ return m_node; }
		}
		
		/// <summary>
		/// Return the edited text.
		/// </summary>
		public string Text
		{
			get{ return m_text; }
		}
		
		/// <summary>
		/// Set to cause a cancellation of the edit. 
		/// </summary>
		public bool Cancel
		{
			// Last writer wins if several handlers set or clear it.
			get{ return m_cancel; }
			set{ m_cancel = value; }
		}
		
		/// <summary>
		/// Named value collection of extended information.
		/// </summary>
		/// <example>
		/// Column attribute access to an instance might be: AttributeName
		/// </example>
		public IExtendedParameters ExtendedParameters
		{
			get{ return m_extendedParameters; }
		}

	}	// End of TreeNodePreviewEditedEvent class
}	// End of namespace
