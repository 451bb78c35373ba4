using System;
using System.Collections.Generic;

using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the event generated when a search results are modified.
	/// </summary>
	public class SearchResultsModifyEvent : SearchResultsEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 1;


	// Constructor
		/// <summary>
		/// Creates a new instance of the SearchResultsModifyEvent class.
		/// </summary>
		/// <param name="connection">The repository connection this event comes through.</param>
		/// <param name="sourceId">String representing the source of the query.</param>
		/// <param name="searchId">String representing the search to be updated.</param>
		/// <param name="queries">They are the queries to update the searches with.</param>
		/// <param name="extendedParameters">collection of extended parameters.</param>
		public
		SearchResultsModifyEvent( RepositoryConnection connection,
		                          string sourceId,
		                          string searchId,
		                          IList<ECQuery> queries,
		                          IExtendedParameters extendedParameters  )
				: base(connection,sourceId,searchId,queries,extendedParameters)
		{
		}

	// ECEvent overrides
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			// Code 1; this event adds no members to the base.
			get{ return EVENTCODE; }
		}

	}	// End of SearchResultsModifyEvent class
}	// End of namespace
