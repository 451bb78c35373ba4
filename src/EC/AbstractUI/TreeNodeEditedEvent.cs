using System;

using RENRALIO.ECSystem.Repository;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the TreeNodeEditedEvent.
	/// A TreeNodeEditedEvent occurs whenever the name of a NodeObject column is edited.
	/// </summary>
	public class TreeNodeEditedEvent : TreeEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 7;

	// Member Attributes
		#region Attributes
		private object				m_node;
		/// <summary>
		/// Stored as given; may be null or empty.
		/// </summary>
		private string				m_text;
		private IExtendedParameters	m_extendedParameters;
		#endregion Attributes

	// Constructor
		/// <summary>
		/// Creates a new instance of the TreeNodeEditedEvent class.
		/// </summary>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		/// <param name="node">an ECObject representing the tree node changed.</param>
		/// <param name="text">a string indicating the new text that was just entered by the user.</param>
		/// <param name="extendedParameters">this parameter will contain additional information about the node being edited.
		/// For example if an attribute of an instance was edited then this parameter would include which attribute 
		/// was edited and which instance to update.</param>
		public TreeNodeEditedEvent(RepositoryConnection connection,object node,string text,IExtendedParameters extendedParameters)
				: base(connection)
		{
			// No checks; the values reach handlers exactly as the sender passed them.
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
			// Code 7 follows preview (6) and cannot be cancelled.
			get{ return EVENTCODE; }
		}
		
	// TreeNodeEditedEvent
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
		/// Named value collection of extended information.
		/// </summary>
		/// <example>
		/// Column attribute access to an instance might be: AttributeName
		/// </example>
		public IExtendedParameters ExtendedParameters
		{
			get{ return m_extendedParameters; }
		}

	}	// End of TreeNodeEditedEvent class
}	// End of namespace
