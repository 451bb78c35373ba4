using System;
using System.Collections.Generic;

using RENRALIO.CCLObj.Schema;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// Defines a QuerySelectedEvent. This event occurs when a user selects a query 
	/// and we want to send it to the SearchResultsManager.
	/// </summary>
	/// <seealso cref="RENRALIO.EC.AbstractUI.SearchResultsManager"/>
	public class QuerySelectedEvent : QueryEvent
	{
	// Class Attributes
		/// <summary>
		/// Defines the event code for this event.
		/// </summary>
		[CLSCompliant(false)]
		public const int EVENTCODE = 6;
		
	// Member Attributes
		#region Attributes
		private List<ICCLan>	m_classes;
		#endregion Attributes
		
	// Constructor
		/// <summary>
		/// Creates a new instance of the QuerySelectedEvent class.
		/// </summary>
		/// <param name="queryBuilder">the query builder.</param>
		/// <param name="connection">the repository connection.</param>
		/// <param name="classes">a collection of matching classes (including heirarchy). Can be empty but not null.</param>
		public QuerySelectedEvent(AUIQueryBuilder queryBuilder,
		                               RepositoryConnection connection,List<ICCLan> classes)
			:base(queryBuilder,connection)
		{
			
			// An empty list is valid and means no matching classes; only null is rejected.
			if ( classes == null )
			{
				throw ThrowingPolicy.Apply( new ArgumentNullException( "classes" ) );
			}
			// The caller's list is kept by reference, so handlers and the sender share it and any
			// change to it is visible to both.
			m_classes	= classes;
		}
		
		/// <summary>
		/// Creates a new instance of the QuerySelectedEvent class.
		/// </summary>
		/// <param name="queryBuilder">the query builder.</param>
		/// <param name="classes">a collection of matching classes (including heirarchy). Can be empty but not null.</param>
		public QuerySelectedEvent(AUIQueryBuilder queryBuilder,List<ICCLan> classes)
			:base(queryBuilder)
		{
			// Same rule as the connection overload: empty is allowed, null throws.
			if ( classes == null )
			{
				throw ThrowingPolicy.Apply( new ArgumentNullException( "classes" ) );
			}
			
			m_classes	= classes;
		}
		
	// ECEvent overrides
		/// <summary>
		/// Returns the event code.
		/// </summary>
		public override int EventCode
		{
			get{ return EVENTCODE; }
		}

	// QuerySelectedEvent Public Properties
		/// <summary>
		/// Returns the collection of classes.
		/// </summary>
		public List<ICCLan> Classes
		{
			get{ return m_classes; }
		}
	}	// End of QuerySelectedEvent class
}	// End of namespace
