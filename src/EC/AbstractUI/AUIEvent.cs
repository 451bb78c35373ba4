using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.AbstractUI
{
	/// <summary>
	/// Abstract class implementing ECEvent for the abstract Settings System.
	/// </summary>
	public abstract class AUIEvent : ECEvent
	{
		#region Constructors

		protected AUIEvent(
			ECSession session,
			object source,
			object eventHub,
			RepositoryConnection connection)
		{
			// Session and connection are required here, because the connection is used to route
			// the event to other clients.
			if (session == null)
			{
                throw ThrowingPolicy.Apply(new System.ArgumentNullException("session"));
			}

			if (connection == null)
			{
                throw ThrowingPolicy.Apply(new System.ArgumentNullException("connection"));
			}

			m_session = session;
			m_source = source;
			m_eventHub = eventHub;
			m_connection = connection;
		}

		/// <summary>
		/// This constructor leaves the session and the connection null, so callers of the getters
		/// must be ready for null.
		/// </summary>
		protected AUIEvent(
			object source,
			object eventHub)
		{
			m_source = source;
			m_eventHub = eventHub;
		}

		#endregion Constructors

        /// <summary>
        /// Gets the application that is sending/receiving the event
        /// </summary>
        /// <see cref="APPLICATION" />
        public override string Application
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
                return APPLICATION;
			}
		}

		/// <summary>
		/// Gets the session which triggered or is marked for reception of
		/// the <see cref="ECEvent"/>.
		/// </summary>
		public ECSession Session
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_session;
			}
		}

		/// <summary>
		/// The source object which raised the event.
		/// </summary>
		public object Source
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_source;
			}
		}

		/// <summary>
		/// The object (view or engine) which propagated the event.
		/// </summary>
		public object EventHub
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_eventHub;
			}
		}

		/// <summary>
		/// Gets the <see cref="RepositoryConnection"/> related to this event.
		/// This object should be used to route the event to all other clients
		/// connected to the same repository.
		/// </summary>
		public RepositoryConnection RepositoryConnection
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_connection;
			}
		}

        /// <summary>
        /// Gets the application signature string here being good practices
        /// </summary>
        [System.CLSCompliant(false)]
        public static readonly string APPLICATION = "RENRALIO.EC.AbstractUI.AUIEvent";

        #region Fields

        private ECSession m_session;
		private object m_source;
		private object m_eventHub;
		private RepositoryConnection m_connection;

		#endregion Fields
	}
}
