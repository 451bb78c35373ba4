using System;
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Standards;
using RENRALIO.ECSystem;
using RENRALIO.Collections;
using RENRALIO.EC.Plugin;
using RENRALIO.Exceptions;
using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Repository;
using RENRALIO.CCLObj;
using RENRALIO.EC.Persistence;

namespace RENRALIO.EC.Presentation.Navigation
{
	public class SearchNavNodesPreAddEvent : AUIEvent
	{
        /// <summary>
        /// The namespace "RENRALIO.EC.AbstractUI" qualifies an event of type SearchNavNodesPreAddEvent when it is put on the ECEventDispatchQueue.
        /// </summary>
        [CLSCompliant(false)]
        public static readonly string APPLICATION = "RENRALIO.EC.AbstractUI.SearchNodeEvent";

        /// <summary>
        /// The EVENTCODE is published on the ECEventDispatchQueue so it can be located and propagated to all the registered ECEventListeners on thie named queue.
        /// </summary>
        [CLSCompliant(false)]
        public const int EVENTCODE = 1;

        private IList<SearchNavNode> m_searchNodes;
        private IExtendedParameters m_extendedParameters;
        /// <summary>
        /// Connection must not be null, because its Session is read for the base event. The list is
        /// kept by reference, so a listener that changes SearchNodes changes the caller's list
        /// before the nodes are added.
        /// </summary>
        public SearchNavNodesPreAddEvent(RepositoryConnection connection, IList<SearchNavNode> searchNodes, IExtendedParameters extendedParameters):base(connection.Session,null,null,connection)
		{
            this.m_searchNodes = searchNodes;
            this.m_extendedParameters = extendedParameters;
		}
        /// <summary>
        /// The Application namespace qualifies events of type SearchNavNodesPreAddEvents.
        /// </summary>
        public override string Application
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return APPLICATION; }
        }

        /// <summary>
        /// The EventCode of a SearchNavNodesPreAddEventwhen it is put on the ECEventqueue.
        /// </summary>
        public override int EventCode
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return EVENTCODE; }
        }
        /// <summary>
        /// SearchNodes that are about to be added by the NavigationServices in the TrackingListeners.
        /// </summary>
        public IList<SearchNavNode> SearchNodes
        {
            // This is the same list instance that was passed in, not a copy.
            get { return m_searchNodes; }
        }

        /// <summary>
        /// gets the extended parameters that were added by the NavigationService that found the nodes.
        /// </summary>
        public IExtendedParameters ExtendedParameters
        {
            get { return m_extendedParameters; }
        }
    }

}
