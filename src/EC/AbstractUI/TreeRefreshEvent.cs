using System;

using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the event generated when the tree needs to be refreshed.
	/// </summary>
	public class TreeRefreshEvent : TreeEvent
	{
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 4;

		/// <summary>
		/// Creates a new instance of the TreeRefreshEvent class.
		/// </summary>
		/// <param name="connection">a reference to the RepositoryConnection object.</param>
		public TreeRefreshEvent(RepositoryConnection connection) : base(connection)
		{
		}
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			// Code 4 in the tree group; this event carries nothing beyond the connection.
			get{ return EVENTCODE; }
		}

	}	// End of TreeRefreshEvent class
}	// End of namespace
