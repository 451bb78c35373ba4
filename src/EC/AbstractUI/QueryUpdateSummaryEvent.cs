using System;

using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.AbstractUI
{	
	/// <summary>
	/// Defines a QueryUpdateSummaryEvent.
	/// This event occurs when a user changes the Summary string for a query.
	/// The event allows hooking a handler to update a SummaryString.
	/// </summary>
	/// <see cref="RENRALIO.EC.AbstractUI.SearchResultsManager"/> 
	public class QueryUpdateSummaryEvent : QueryEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 5;
		
	// Member Attributes
		#region Attributes
		private string 		m_summary;
		#endregion Attributes
		
	// Constructor
		/// <summary>
		/// Creates a new instance of the QueryUpdateSummaryEvent class.
		/// </summary>
		/// <param name="queryBuilder">the query builder.</param>
		/// <param name="connection">the repository connection.</param>
		/// <param name="summaryDescription">the new (not localized) summary description string.</param>
		public QueryUpdateSummaryEvent(AUIQueryBuilder queryBuilder,
		                               RepositoryConnection connection,string summaryDescription)
			:base(queryBuilder,connection)
		{
			// Null is rejected but an empty summary is accepted and passed on as is.
			if ( summaryDescription == null )
			{
				throw ThrowingPolicy.Apply( new ArgumentNullException( "summaryDescription" ) );
			}
			// The summary is stored unlocalized; localizing it is left to whoever displays it.
			m_summary	= summaryDescription;
		}
		
		/// <summary>
		/// Creates a new instance of the QueryUpdateSummaryEvent class.
		/// </summary>
		/// <param name="queryBuilder">the query builder.</param>
		/// <param name="summaryDescription">the new (not localized) summary description string.</param>
		public QueryUpdateSummaryEvent(AUIQueryBuilder queryBuilder,string summaryDescription)
			:base(queryBuilder)
		{
			// Same null rule as the connection overload, so Summary is never null whichever
			// constructor is used.
			if ( summaryDescription == null )
			{
				throw ThrowingPolicy.Apply( new ArgumentNullException( "summaryDescription" ) );
			}
			m_summary	= summaryDescription;
		}
		
	// ECEvent overrides
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			get{ return EVENTCODE; }
		}

	// QueryUpdateSummaryEvent Public Properties

		/// <summary>
		/// The new (un localized) summary description.
		/// </summary>
		public string Summary
		{
			get{ return m_summary; }
		}
		
	}	// End of QueryUpdateSummaryEvent class
}	// End of namespace
