using System;
using System.Collections.Generic;

using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the event generated when a search results are added.
	/// </summary>
	public class AddSearchResultsEvent : SearchResultsEvent
	{
		/// <summary>
		/// Both flags are fixed at construction; there are no setters.
		/// </summary>
		private bool m_selectNode;
		private bool m_expandNode;

	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 0;

	// Constructor
		/// <summary>
		/// Creates a new instance of the AddSearchResultsEvent class.
		/// </summary>
		/// <param name="connection">The repository connection this event comes through.</param>
		/// <param name="sourceId">String representing the source of the query.</param>
		/// <param name="searchId">String representing the search to be updated.</param>
		/// <param name="queries">They are the queries to update the searches with.</param>
		/// <param name="selectNode">whether to select the new node.</param>
		/// <param name="expandNode">whether to expand the new node.</param>
		/// <param name="extendedParameters">collection of extended parameters.</param>
		public
		AddSearchResultsEvent( RepositoryConnection connection,
		                       string sourceId,
		                       string searchId,
		                       IList<ECQuery> queries,
		                       bool selectNode,
		                       bool expandNode,
		                       IExtendedParameters extendedParameters  )
				: base(connection, sourceId, searchId, queries, extendedParameters)
		{
			// Flags describing how the new node should be presented; they are stored only.
			m_selectNode = selectNode;
			m_expandNode = expandNode;
		}


	// ECEvent overrides
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			// Code 0 is the first of the search-result group.
			get{ return EVENTCODE; }
		}

	// AddSearchResultsEvent public methods
		/// <summary>
		/// Returns wheter to select new node.
		/// </summary>
		public bool SelectNode
		{
			get{ return m_selectNode; }
		}
		
		/// <summary>
		/// Returns wheter to expand new node.
		/// </summary>
		public bool ExpandNode
		{
			get{ return m_expandNode; }
		}

	}	// End of AddSearchResultsEvent class
}	// End of namespace
