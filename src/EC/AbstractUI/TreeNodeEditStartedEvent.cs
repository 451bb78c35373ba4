using System;

using RENRALIO.ECSystem.Repository;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the TreeNodeEditStartedEvent.
	/// A TreeNodeEditStartedEvent occurs whenever the editing of a tree node starts.
	/// </summary>
	public class TreeNodeEditStartedEvent : TreeEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 8;

	// Member Attributes
		#region Attributes
		private object				m_node;
		/// <summary>
		/// Starts false; a handler sets it to stop the edit.
		/// </summary>
		private bool				m_cancel;
		/// <summary>
		/// Passed in unchecked and may be null.
		/// </summary>
		private IExtendedParameters	m_extendedParameters;
		#endregion Attributes

	// Constructor
		/// <summary>
		/// Creates a new instance of the TreeNodeEditStartedEvent class.
		/// </summary>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		/// <param name="node">node being edited.</param>
		/// <param name="extendedParameters">this parameter will contain additional information about the node being edited.</param>
		public TreeNodeEditStartedEvent(RepositoryConnection connection,object node,IExtendedParameters extendedParameters)
				: base(connection)
		{
			// Neither the node nor the extended parameters are checked.
			m_node 				= node;
			m_extendedParameters= extendedParameters;
		}
    
	// ECEvent overrides
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			// Code 8, the highest of the edit group; preview is 6 and edited is 7.
			get{ return EVENTCODE; }
		}
		
	// TreeNodeEditStartedEvent
		/// <summary>
		/// Returns the Node
		/// </summary>
		public object Node
		{
			get{ return m_node; }
		}
		
		/// <summary>
		/// Set to cause a cancellation of the edit. 
		/// </summary>
		public bool Cancel
		{
			// Writable by any handler during dispatch; the last value written wins.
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
	}	// End of TreeNodeEditStartedEvent class
}	// End of namespace
