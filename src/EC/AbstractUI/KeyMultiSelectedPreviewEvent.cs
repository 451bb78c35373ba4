using System;

using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// Defines a KeyMultiSelectedEvent. This event occurs when there is a change in selection 
	/// of ECobjects and you may wish to change the display totally by rendering a totally 
	/// new set of controls. 
	/// 
	/// This event allows a cancel as it may be appropriate for a panel to display combined data of both 
	/// selections so the existing selection should be able to be reselected.
	/// </summary>
	public class KeyMultiSelectedPreviewEvent : MultiSelectedEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 1;

		// Constructor
		/// <summary>
		/// Creates a new instance of the KeyMultiSelectionPreviewEvent class.
		/// </summary>
		/// <param name="session">The session object that represents the context of the user instance.</param>
		/// <param name="source">An object that represents the source of the event.</param>
		/// <param name="eventHub">An object that represents the hub that triggered the event.</param>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		/// <param name="selectionControl">A reference to the selection control from where the event triggered.</param>
		/// <param name="extendedParameters">A collection of extended parameters.</param>
		public KeyMultiSelectedPreviewEvent( ECSession session, 
		                                  object source,
		                                  object eventHub,
		                                  RepositoryConnection connection,
		                                  IAUISelectionControl selectionControl,
		                                  IExtendedParameters extendedParameters )
				: base( session, source, eventHub, connection, selectionControl, false, extendedParameters )
		{
		}
		
	// ECEvent overrides
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			// Code 1 is unique only within this application name; tree and search events reuse the
			// same numbers under their own names.
			get{ return EVENTCODE; }
		}

	// KeyMultiSelectedPreviewEvent members
		/// <summary>
		/// Set to prevent the selection.
		/// </summary>
		public bool Cancel { get;set; }
		
		/// <summary>
		/// If the event is not cancelled this can contain a new selection.
		/// </summary>
		public IAUISelectionControl NewSelectionControl { get;set; }
		
	}	// End of KeyMultiSelectedEvent class
}	// End of namespace
