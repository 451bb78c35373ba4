using System;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Class implements an event to notify a Content Control that a search should be edited.
    /// </summary>
    public class ContentControlEditSearchEvent : ContentControlEvent
    {
        /// <summary>
        /// Creates a new ContentControlEditSearchEvent for the given
        /// search display item.
        /// </summary>
        /// <param name="connection">The repository connection used to dispatch the event</param>
        /// <param name="displayItem">The display element corresponding to the selected search control</param>
        public ContentControlEditSearchEvent(RepositoryConnection connection, AUIDisplayItem displayItem)
            : base(connection.Session,
                null, null, connection)
        {
            // The display item is required. Source and event hub are always null for this event.
            if (displayItem == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("displayItem"));
            }

            m_displayItem = displayItem;
        }

        /// <summary>
        /// Gets the display item.
        /// </summary>
        /// <value>The display item.</value>
        public AUIDisplayItem DisplayItem
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return m_displayItem;
            }
        }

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
        /// This is the event code for a ContentControlEditSearchEvent.
        /// </summary>
        [System.CLSCompliant(false)]
        public const int EVENTCODE = 2;

        private AUIDisplayItem m_displayItem;
    }
}
