using System;

using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the Base Tree Event.
	/// </summary>
	public abstract class TreeEvent : AUIEvent
	{
	// Constructor
		/// <summary>
		/// Creates a new instance of the TreeEvent class.
		/// </summary>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		protected
		TreeEvent( RepositoryConnection connection )
				: base( connection.Session, null, null, connection )
		{
		}
		
	// Class Attributes
		/// <summary>
		/// Returns the Application name
		/// </summary>
		[CLSCompliant(false)]
		public static readonly string APPLICATION = "RENRALIO.EC.AbstractUI.TreeEvent";

	// AUIEvent overrides
		/// <summary>
		/// Returns the Application name
		/// </summary>
		public override string Application
		{
			// All tree events share this application name, so their codes from 1 to 9 must stay
			// distinct within the group.
			get{ return APPLICATION; }
		}
	}	// End of TreeEvent
}	// End of namespace
