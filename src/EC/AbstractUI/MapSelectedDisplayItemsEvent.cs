using System;
using System.Collections.Generic;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// This event will be broadcasted when an <see cref="IAUIDisplayView">AUI View</see>
    /// is trying to map items. This events enables other views/engines to see 
    /// partial results of the map operation and correct any non accepted items in this way. 
    /// </summary>
    public class MapSelectedDisplayItemsEvent : AUIEvent
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="session">The ECSession</param>
        /// <param name="source">The event source, typically the display view performing the drag operation. May be null</param>
        /// <param name="eventHub">The event hub, typically the display view or engine in charge of propagating events to other views and engines</param>
        /// <param name="connection">The repository connection used to dispatch the event</param>
        /// <param name="candidateItems">The original selection</param>
        /// <param name="selectedItems">Suggested selection. The TypeInfo associated to this key will drive the target resolution</param>
        public MapSelectedDisplayItemsEvent(ECSession session, object source, object eventHub, RepositoryConnection connection
            , IEnumerable<AUIDisplayItem> candidateItems, IEnumerable<AUIDisplayItem> selectedItems)
            : base(session, source, eventHub, connection)
        {
            // The selections are stored by reference and not copied, so later changes to the
            // passed collections show through.
            m_candidateItems = candidateItems;
            m_selectedItems = selectedItems;
        }

        /// <summary>
        /// Gets the event code
        /// </summary>
        public override int EventCode
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return EVENTCODE; }
        }
        
        /// <summary>
        /// This event code for a MapSelectedDisplayItemsEvent
        /// </summary>
        [System.CLSCompliant(false)]
        public const int EVENTCODE = 1;

        /// <summary>
        /// Gets the collecion of originally selected items
        /// </summary>
        /// <value>The selected items.</value>
        public IEnumerable<AUIDisplayItem> CandidateItems
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return m_candidateItems;
            }
        }

        /// <summary>
        /// Gets the collection of chosen items, that is, the final subset of items 
        /// that will be dropped
        /// </summary>
        /// <value>The selected items.</value>
        public IEnumerable<AUIDisplayItem> SelectedItems
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return m_selectedItems;
            }
        }

        /// <summary>
        /// Gets the collection of partial results of the map operation.
        /// This property is usually filled by the sending object signaling
        /// which items from the Selected and Candidate collections are
        /// mapped into valid target items
        /// </summary>
        public IDictionary<AUIDisplayItem, AUIDisplayItem> MappedItems
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return m_mappedItems;
            }
        }

        private IEnumerable<AUIDisplayItem> m_candidateItems;
        private IEnumerable<AUIDisplayItem> m_selectedItems;
        /// <summary>
        /// The dictionary is created here and shared mutably. Receivers fill it in, and the sender
        /// reads it after the broadcast.
        /// </summary>
        private IDictionary<AUIDisplayItem, AUIDisplayItem> m_mappedItems = new Dictionary<AUIDisplayItem, AUIDisplayItem>();
    }
}
