using System;

using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Repository;
using RENRALIO.EC.AbstractUI;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// Defines the different events related to queries.
	/// </summary>
	public abstract class QueryEvent : AUIEvent
	{
	// Member Attributes
		#region Attributes
		private AUIQueryBuilder	m_qBuilder;
		#endregion Attributes

	// protected constructor
		///<summary>
		///Creates a new instance of the QueryEvent class.
		///</summary>
		///<param name="queryBuilder">the AUIQueryBuilder.</param>
		///<param name="connection">the repository connection.</param>
		protected QueryEvent( AUIQueryBuilder queryBuilder,
		                      RepositoryConnection connection ) :
			      base( connection.Session, null, null, connection )
		{
			// Null builder is rejected here so QueryBuilder never returns null; the connection
			// overload throws earlier, in the base call, if connection is null because
			// connection.Session is read first.
			if ( queryBuilder == null )
			{
				throw ThrowingPolicy.Apply( new ArgumentNullException( "queryBuilder" ) );
			}
			
			// The builder is held by reference, not copied, so handlers see later changes made to
			// it.
			m_qBuilder	= queryBuilder;
		}
		
		/// <summary>
		/// Creates a new instance of the QueryEvent class.
		/// </summary>
		/// <param name="queryBuilder">the query builder.</param>
		protected QueryEvent( AUIQueryBuilder queryBuilder ) : base(null,null)
		{
			// Same rule as the connection overload: this event carries no session, source, hub or
			// connection, only the builder.
			if ( queryBuilder == null )
			{
				throw ThrowingPolicy.Apply( new ArgumentNullException( "queryBuilder" ) );
			}
			
			m_qBuilder	= queryBuilder;
		}
		
	// AUIEvent overrides
		///<summary>
		///<see cref="AUIEvent.Application">AUIEvent.Application</see>
		///</summary>
		public override string Application
		{
			// All query events share one application name; EventCode in each subclass tells them
			// apart.
			get{ return APPLICATION; }
		}
		
	// Public Properties
		///<summary>
		/// Returns the Application name
		///</summary>
		[CLSCompliant(false)]
		public static readonly string APPLICATION = "RENRALIO.EC.AbstractUI.QueryEvent";
        
        /// <summary>
        /// Returns the internal <see cref="AUIQueryBuilder"/>.
        /// </summary>
        public AUIQueryBuilder QueryBuilder
        {
			get{ return m_qBuilder; }
        }
        
	}	// End of QueryEvent class
}	// End of namespace
