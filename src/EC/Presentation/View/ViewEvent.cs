using System;
using System.Diagnostics.CodeAnalysis;
using RENRALIO.EC.AbstractUI;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.Presentation.View
{
	/// <summary>
	/// Base class for EC view events that are published by the &PE.Name;.
	/// </summary>
	public abstract class ViewEvent : ECEvent
	{
		/// <summary>
		/// The application constant.
		/// </summary>
		[CLSCompliant(false)]
		public static readonly string APPLICATION = "RENRALIO.EC.Presentation.View.ViewEvent";

		/// <summary>
		/// Only the session is validated. Source, hub, connection and view may be null.
		/// </summary>
		private ECSession m_session;
		private object m_source;
		private object m_eventHub;
		private RepositoryConnection m_connection;
		private ECView m_view;

		/// <summary>
		/// Initializes a new instance over the specified values.
		/// </summary>
		/// <param name="session">The session object.</param>
		/// <param name="source">The object that initiated the query execution.</param>
		/// <param name="eventHub">The object registered to handle
		/// exceptions for &PE.Name;.</param>
		/// <param name="connection">The repository connection to use on this query.</param>
		/// <param name="view">An ECView for the view.</param>
		protected ViewEvent(ECSession session, object source, object eventHub,
			RepositoryConnection connection, ECView view)
		{
			// The session is checked here so every derived event has a non-null session at
			// construction. The protected setter can still change it later.
			if (null == session)
				throw ThrowingPolicy.Apply(
					new System.ArgumentNullException("session"));
			m_session = session;
			m_source = source;
			m_eventHub = eventHub;
			m_connection = connection;
			m_view = view;
		}

		/// <summary>
		/// Gets the application name of
		/// the application that is executing this query and that will
		/// receive the event notification. By that &PE.Name; System will ensure
		/// that the correct event hub is called since currently the event hub is
		/// passed here independently. To eventually switch to rely on the application
		/// managed by the Event System, event raising would first have to be moved from
		/// service to facade level.
		/// </summary>
		public override string Application
		{
			get
			{
				return APPLICATION;
			}
		}

		/// <summary>
		/// The associated <see cref="ECSession"/> instance.
		/// </summary>
		public ECSession Session
		{
			get
			{
				return m_session;
			}
			protected set
			{
				m_session = value;
			}
		}

		/// <summary>
		/// The object that initiated the creation of the ECView.
		/// </summary>
		public object Source
		{
			get
			{
				return m_source;
			}
		}

		/// <summary>
		/// The event hub object used to decide how to handle events,
		/// rather than initiating an error.  It must publish the interface
		/// <see cref="IEventHandlerContract"/>.
		/// </summary>
		public object EventHub
		{
			get
			{
				return m_eventHub;
			}
		}

		/// <summary>
		/// The <see cref="RepositoryConnection"/> instance that is associated with
		/// the query execution.
		/// </summary>
		public RepositoryConnection RepositoryConnection
		{
			get
			{
				return m_connection;
			}
		}

		/// <summary>
		/// The ECView instance
		/// for the query execution.
		/// </summary>
		public ECView View
		{
			get
			{
				return m_view;
			}
			protected set
			{
				m_view = value;
			}
		}
	}
}
