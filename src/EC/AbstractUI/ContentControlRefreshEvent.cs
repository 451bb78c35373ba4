using System;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Class implements an event to notify a Content Control to refresh the data view.
    /// </summary>
    public class ContentControlRefreshEvent : ContentControlEvent
    {
        #region Constructors

        /// <summary>
        /// Creates a new ContentControlRefreshEvent to cause the ContentControl
        /// to refresh.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="source">The object which performed the event.</param>
        /// <param name="eventHub">The object which propagated the event.</param>
        /// <param name="connection">The repository connection used to dispatch the event</param>
        /// <param name="selectionControl">The content control in which to perform the refresh</param>
        public ContentControlRefreshEvent(
			ECSession session,
			object source,
			object eventHub,
			RepositoryConnection connection,
            IAUISelectionControl selectionControl)
            : base(
                session,
                source,
                eventHub,
                connection)
        {
            // May be null. The value is stored as given, without any check.
            m_selectionControl = selectionControl;
        }

        #endregion Constructors

        /// <summary>
        /// Gets the event code.
        /// </summary>
        /// <value>The event code.</value>
        public override int EventCode
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return EVENTCODE;
            }
        }
        
        /// <summary>
        /// Gets the selection control to which this event refers. Whenever
        /// a selection control gets and empty search this method will return
        /// empty. Do not rely on this value if not properly
        /// marshalling the context
        /// </summary>
        public IAUISelectionControl SelectionControl
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return m_selectionControl;
            }
        }

        /// <summary>
        /// This is the event code for a ContentControlRefreshEvent
        /// </summary>
        [System.CLSCompliant(false)]
        public const int EVENTCODE = 0;

        private IAUISelectionControl m_selectionControl;
    }
}
