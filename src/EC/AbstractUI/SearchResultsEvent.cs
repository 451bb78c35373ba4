using System;
using System.Collections.Generic;

using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.Collections;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This class defines the Base Event for those interested in the results of a search.
	/// </summary>
	public abstract class SearchResultsEvent : AUIEvent
	{
	// Member Attributes
		#region Attributes
		private string 					    m_sourceId;
		/// <summary>
		/// SourceId and SearchId both have public setters, so handlers may change them during
		/// dispatch.
		/// </summary>
		private string 					    m_searchId;
		/// <summary>
		/// Null for SearchResultsRemoveEvent; other subclasses pass the caller's list by reference.
		/// </summary>
		private IList<ECQuery>		        m_queries;
		/// <summary>
		/// May be null; stored unchecked.
		/// </summary>
		private IExtendedParameters         m_extendedParameters;
		#endregion Attributes


	// Constructor
		/// <summary>
		/// Creates a new instance of the SearchResultsEvent class.
		/// </summary>
		/// <param name="connection">The repository connection this event comes through.</param>
		/// <param name="sourceId">String representing the source of the query.</param>
		/// <param name="searchId">String representing the search to be updated.</param>
		/// <param name="queries">They are the queries to update the searches with.</param>
		/// <param name="extendedParameters">collection of extended parameters.</param>
		protected
		SearchResultsEvent( RepositoryConnection connection,
		                    string sourceId,
		                    string searchId,
		                    IList<ECQuery> queries,
		                    IExtendedParameters extendedParameters )
				: base( connection.Session, null, null, connection )
		{
			// A null connection throws in the base call before this runs, because
			// connection.Session is read first.
			m_sourceId					= sourceId;
			m_searchId					= searchId;
			m_queries         			= queries;
			this.ExtendedParameters     = extendedParameters;
		}

	// Class Attributes
		#region Class Attributes
		/// <summary>
		/// Returns the Application name
		/// </summary>
		[CLSCompliant(false)]
		public static readonly string APPLICATION = "RENRALIO.EC.AbstractUI.SearchResultsEvent";
		#endregion

	// Public properties

		/// <summary>
		/// Returns the source queryID.
		/// </summary>
		public
		string
		SourceId
		{
			get     { return m_sourceId; }
			set		{ m_sourceId = value; }
		}
		/// <summary>
		/// Returns the searchID.
		/// </summary>
		public
		string
		SearchId
		{
			get     { return m_searchId; }
			set		{ m_searchId = value; }
		}
		/// <summary>
		/// Returns the queries to invoke search with.
		/// </summary>
		public
		IList<ECQuery>
		Queries
		{
			// There is no setter, but the list itself can still be changed through this reference.
			get     { return m_queries; }
		}
		
	// AUIEvent overrides
		/// <summary>
		/// Returns the Application name
		/// </summary>
		public override string Application
		{
			// All search-result events share this name, with codes 0 to 4 for add, modify, update,
			// remove and update-queries.
			get{ return APPLICATION; }
		}
		
		/// <summary>
		/// collection of extended parameters.
		/// </summary>
		public IExtendedParameters ExtendedParameters
		{
			get{ return m_extendedParameters; }
			private set{ m_extendedParameters = value; }
		}
		
	}	// End of SearchResultsEvent class
}	// End of namespace
