using System;

using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the base event for Selection Events in the AUI library.
	/// </summary>
	public abstract class MultiSelectedEvent : AUIEvent
	{
	// Member Attributes
		#region Attributes
		private string					m_selectedActivity;
		/// <summary>
		/// Never null after construction; the constructor throws on a null selection control.
		/// </summary>
		private IAUISelectionControl	m_selectedControl;
		private bool					m_isSubSelection;
		/// <summary>
		/// May be null: the base constructor stores whatever the caller passes without checking.
		/// </summary>
		private IExtendedParameters		m_extendedParameters;
		#endregion Attributes

	// Constructor
		/// <summary>
		/// Creates a new instance of the MultiSelectedEvent class.
		/// </summary>
		/// <param name="session">The session object that represents the context of the user instance.</param>
		/// <param name="source">An object that represents the source of the event.</param>
		/// <param name="eventHub">An object that represents the hub that triggered the event.</param>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		/// <param name="selectionControl">A reference to the selection control from where the event triggered.</param>
		/// <param name="isSubSelection">Boolean tells whether the selection is subselection.</param>
		/// <param name="extendedParameters">A collection of extended parameters.</param>
		protected MultiSelectedEvent( ECSession session, 
		                              object source,
		                              object eventHub,
		                              RepositoryConnection connection,
		                              IAUISelectionControl selectionControl,
		                              bool isSubSelection,
		                              IExtendedParameters extendedParameters )
				: base( session, source, eventHub, connection )
		{
			// Only the selection control is checked here; session, source, hub and connection are
			// passed to AUIEvent unchecked.
			if ( selectionControl == null )
			{
				throw ThrowingPolicy.Apply( new ArgumentNullException( "selectionControl" ) );
			}
			
			this.SelectionControl = selectionControl;
			this.IsSubSelection = isSubSelection;
			// Stored as given, so a null collection reaches handlers as null.
			ExtendedParameters = extendedParameters;
		}


	// Class Attributes
		/// <summary>
		/// Returns the Application name
		/// </summary>
		[CLSCompliant(false)]
		public static readonly string APPLICATION = "RENRALIO.EC.AbstractUI.MultiSelectedEvent";
		
		/// <summary>
		/// Returns the Application name
		/// </summary>
		public override string Application
		{
			// Shared by every multi-selection event; EventCode separates preview (1) from actual
			// selection (2).
			get{ return APPLICATION; }
		}

	// MultiSelectedEvent public properties
		/// <summary>
		/// Returns the selected activity.
		/// </summary>
		public string DisplayLabel
		{
			// DisplayLabel reads and writes the same field, so any handler may overwrite it while
			// the event is dispatched.
			get{ return m_selectedActivity; }
			set{ m_selectedActivity = value; }
		}

		/// <summary>
		/// Returns the SelectionControl.
		/// </summary>
		public IAUISelectionControl SelectionControl
		{
			get{ return m_selectedControl; }
			private set{ m_selectedControl = value; }
		}
		
		/// <summary>
		/// Returns whether it is a subselection event.
		/// </summary>
		public bool IsSubSelection
		{
			get{ return m_isSubSelection; }
			private set{ m_isSubSelection = value; }
		}

		/// <summary>
		/// collection of extended parameters.
		/// </summary>
		public IExtendedParameters ExtendedParameters
		{
			get{ return m_extendedParameters; }
			private set{ m_extendedParameters = value; }
		}
	}
}
