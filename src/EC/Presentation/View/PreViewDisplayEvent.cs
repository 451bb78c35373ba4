using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.Presentation.View
{
	/// <summary>
	/// Settings to pass to handlers of <see cref="PreViewDisplayEvent"/>.
	/// </summary>
	public class PreViewDisplayEvent : ViewEvent
	{
		/// <summary>
		/// EventCode for this class.
		/// </summary>
		[System.CLSCompliant(false)]
		public const int EVENTCODE = 1;

		/// <summary>
		/// Handlers tell events apart by this code together with Application.
		/// </summary>
		public override int EventCode
		{
			get
			{
				return EVENTCODE;
			}
		}
		
		/// <summary>
		/// Initializes an instance that will be passed to
		/// handlers for a <c>PreViewDisplay"</c> event.
		/// </summary>
		/// <param name="session">The session object.</param>
		/// <param name="source">The object that initiated the query execution.</param>
		/// <param name="eventHub">The object registered to handle
		/// exceptions for &PE.Name;.</param>
		/// <param name="connection">The repository connection to use on this query.</param>
		/// <param name="view">An ECView for the view.</param>
		public PreViewDisplayEvent( ECSession session, object source, object eventHub,
			RepositoryConnection connection, ECView view )
			: base(session, source, eventHub, connection, view)
		{
		}
	}
}
