using System;

using RENRALIO.ECSystem.Repository;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the event triggered when a node is removed from tree.
	/// </summary>
	public class SearchResultsRemoveEvent : SearchResultsEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 3;

	// Constructor
		/// <summary>
		/// Creates a new instance of the SearchResultsRemoveEvent class.
		/// </summary>
		/// <param name="connection">The repository connection this event comes through.</param>
		/// <param name="sourceId">String representing the source of the query.</param>
		/// <param name="searchId">String representing the search to be updated.</param>
		/// <param name="extendedParameters">collection of extended parameters.</param>
		public
		SearchResultsRemoveEvent( RepositoryConnection connection,
		                          string sourceId,
		                          string searchId,
		                          IExtendedParameters extendedParameters  )
				: base(connection,sourceId,searchId,null,extendedParameters)
		{
		}

	// ECEvent overrides
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			// Code 3; the base receives null queries, so Queries is always null for this event.
			get{ return EVENTCODE; }
		}
	}	// End of SearchResultsRemoveEvent class
}	// End of namespace
