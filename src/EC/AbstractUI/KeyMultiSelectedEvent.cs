using System;

using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the Event for a change in machine selection, where a new 
	/// machine has been selected.
	/// </summary>
	public class KeyMultiSelectedEvent : MultiSelectedEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 2;

	// Member Attributes
		#region Attributes
		private bool	m_subSelectionInAQueue;
		#endregion Attributes

	// Constructor
		/// <summary>
		/// Creates a new instance of the KeyMultiSelectionEvent class.
		/// </summary>
		/// <param name="session">The session object that represents the context of the user instance.</param>
		/// <param name="source">An object that represents the source of the event.</param>
		/// <param name="eventHub">An object that represents the hub that triggered the event.</param>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		/// <param name="selectionControl">A reference to the selection control containing multiple displayitem.</param>
		public KeyMultiSelectedEvent( 
		    ECSession session, 
		    object source,
		    object eventHub,
		    RepositoryConnection connection,
		    IAUISelectionControl selectionControl )
				: base( session, source, eventHub, connection, selectionControl, false, RENRALIO.Collections.ExtendedParameters.Create() )
		{ }
		
		/// <summary>
		/// Creates a new instance of the KeyMultiSelectionEvent class.
		/// </summary>
		/// <param name="session">The session object that represents the context of the user instance.</param>
		/// <param name="source">An object that represents the source of the event.</param>
		/// <param name="eventHub">An object that represents the hub that triggered the event.</param>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		/// <param name="selectionControl">A reference to the selection control from where the event triggered.</param>
		/// <param name="isSubSelection">Boolean tells whether the selection is subselection.</param>
		/// <param name="extendedParameters">A collection of extended parameters.</param>
		public KeyMultiSelectedEvent(
		    ECSession session, 
		    object source,
		    object eventHub,
		    RepositoryConnection connection,
		    IAUISelectionControl selectionControl,
		    bool isSubSelection,
		    IExtendedParameters extendedParameters )
			: this( session, source, eventHub, connection, selectionControl, isSubSelection, false, extendedParameters )
		{
		}
		
		/// <summary>
		/// Creates a new instance of the KeyMultiSelectionEvent class.
		/// </summary>
		/// <param name="session">The session object that represents the context of the user instance.</param>
		/// <param name="source">An object that represents the source of the event.</param>
		/// <param name="eventHub">An object that represents the hub that triggered the event.</param>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		/// <param name="selectionControl">A reference to the selection control from where the event triggered.</param>
		/// <param name="isSubSelection">Boolean tells whether the selection is subselection.</param>
		/// <param name="subSelectionInAQueue">Boolean tells whether the subselection activity is queued.</param>
		/// <param name="extendedParameters">A collection of extended parameters.</param>
		public KeyMultiSelectedEvent(
		    ECSession session, 
		    object source,
		    object eventHub,
		    RepositoryConnection connection,
		    IAUISelectionControl selectionControl,
		    bool isSubSelection,
		    bool subSelectionInAQueue,
		    IExtendedParameters extendedParameters )
			: base( session, source, eventHub, connection, selectionControl, isSubSelection, extendedParameters )
		{
			// Only this constructor sets the flag; the other two leave it false.
			this.SubSelectionInAQueue = subSelectionInAQueue;
		}


	// ECEvent overrides
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			// Code 2, paired with the preview event's code 1 under the shared multi-selection
			// application name.
			get{ return EVENTCODE; }
		}
		
	// KeyMultiSelectedEvent Public Properties
		/// <summary>
		/// Returns whether this is related to a subselection or a complete selection change.
		/// </summary>
		public bool SubSelectionInAQueue
		{
			// Defaults to false unless the eight-argument constructor is used.
			get{ return m_subSelectionInAQueue; }
			private set{ m_subSelectionInAQueue = value; }
		}
	}	// End of KeyMultiSelectedEvent
}	// End of namespace
