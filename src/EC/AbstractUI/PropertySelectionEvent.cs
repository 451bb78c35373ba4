using System;

using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the PropertySelectionChangedEvent.
	/// This event occurs when a user selects an accessor while looking at 
	/// a collection of classes.
	/// </summary>
	/// <see cref="RENRALIO.EC.AbstractUI.AUIEvent"/>
	public class PropertySelectionEvent : AUIEvent
	{
	// Constructor
		/// <summary>
		/// Creates a new instance of the PropertySelectionEvent class.
		/// </summary>
		/// <param name="session">The session object that represents the context of the user instance.</param>
		/// <param name="source">An object that represents the source of the event.</param>
		/// <param name="eventHub">An object that represents the hub that triggered the event.</param>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		/// <param name="className">Full name that identifies the CCL class.</param>
		/// <param name="accessor">Full name that identifies the product accessor.</param>
		public
		PropertySelectionEvent(
		    ECSession session,
		    object source,
		    object eventHub,
		    RepositoryConnection connection,
		    string className,
		    string accessor)
				: base( session, source, eventHub, connection )
		{
			// Neither name is checked; null is stored as is.
			this.ClassName = className;
			this.Accessor = accessor;
		}
		
		#region Statics
		/// <summary>
		/// Returns the Application name
		/// </summary>
		[CLSCompliant(false)]
		static public readonly string ApplicationKey = "RENRALIO.EC.AbstractUI.PropertySelectionEvent";
		#endregion Statics

	// ECEvent overrides
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			// Returns zero; it is told apart from other zero codes by its own application name.
			get{ return EventCodeKey; }
		}
		
		/// <summary>
		/// Return a unique application event code.
		/// </summary>
		[CLSCompliant(false)]
		public const int EventCodeKey = 0x0000;
		
	// Public Properties

		/// <summary>
		/// Returns the class name.
		/// </summary>
		public string ClassName
		{
			get; set;
		}

		/// <summary>
		/// Returns the accessor.
		/// </summary>
		public string Accessor
		{
			get; set;
		}
	
	// AUIEvent overrides
		/// <summary>
		/// Returns the Application name
		/// </summary>
		public override string Application
		{
			// Unlike the other events, the name is held in ApplicationKey, not APPLICATION.
			get{ return ApplicationKey; }
		}
	}	// End of PropertySelectionEvent class
}	// End of namespace
