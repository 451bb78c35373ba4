#region using

using System;
using System.Linq;


#endregion

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// This event is fired when the query associated with a EC Query dialog has its elements modified.
	/// </summary>
	public class QueryModifiedEvent : QueryEvent
	{
    #region Public Methods

    /// <summary>
    /// The new modifier hides QueryEvent.EVENTCODE rather than replacing it, so code that reads the
    /// constant through the base type still gets the base value; only the EventCode override
    /// reports 3 for an instance. As a const, the value is copied into callers at compile time, so
    /// changing it needs those callers rebuilt.
    /// </summary>
    [CLSCompliant(false)]
    public new const int EVENTCODE = 3;

    /// <summary>
    /// Gets the event code for this event type from the EC subsystem.
    /// </summary>
    public override int EventCode { get { return EVENTCODE; } }

    /// <summary>
    /// Instantiates this event object.
    /// </summary>
    /// <param name="queryBuilder">The AUIQueryBuilder of the query whose dialog was called.</param>
    /// <param name="connection">RepositoryConnection to use for connectivity to the repository (if it needs it)</param>
    public QueryModifiedEvent(AUIQueryBuilder queryBuilder, RENRALIO.ECSystem.Repository.RepositoryConnection connection) : base(queryBuilder, connection) { }

    /// <summary>
    /// Instantiates this event object.
    /// </summary>
    /// <param name="queryBuilder">The AUIQueryBuilder of the query whose dialog was called.</param>
    public QueryModifiedEvent(AUIQueryBuilder queryBuilder) : base(queryBuilder) { }
    #endregion

	}


  /// <summary>
  /// This event is fired whenever a EC Query dialog's query is cleared.
  /// </summary>
	public class QueryClearedEvent : QueryEvent
	{
	#region Public Methods

    /// <summary>
    /// Code 4 keeps a cleared query distinguishable from a modified one (3) when handlers switch on
    /// EventCode.
    /// </summary>
    [CLSCompliant(false)]
    public new const int EVENTCODE = 4;
    
    /// <summary>
    /// Gets the event code for this event type from the EC subsystem.
    /// </summary>
    public override int EventCode { get { return EVENTCODE; } }

		/// <summary>
		/// Instantiates this event object.
		/// </summary>
    /// <param name="queryBuilder">The AUIQueryBuilder of the query whose dialog was called.</param>
    /// <param name="connection">RepositoryConnection to use for connectivity to the repository (if it needs it)</param>
		public QueryClearedEvent(AUIQueryBuilder queryBuilder, RENRALIO.ECSystem.Repository.RepositoryConnection connection) : base(queryBuilder, connection) { }

    /// <summary>
    /// Instantiates this event object.
    /// </summary>
    /// <param name="queryBuilder">The AUIQueryBuilder of the query whose dialog was called.</param>
    public QueryClearedEvent(AUIQueryBuilder queryBuilder) : base(queryBuilder) { }
		#endregion

	}


}
