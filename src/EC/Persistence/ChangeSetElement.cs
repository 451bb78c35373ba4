/*
 * Records one instance's pending changes: the instance with its baseline, its relationship
 * collection, its current and original state, a node in a list of elements, and a stack of
 * relationship changes. Changed property values are collected once each until cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.EC.Persistence
{
    internal class ChangeSetElement
    {
        internal ICCLInstance m_instance;
        internal ICCLInstance m_baseline;
        internal ICCLRelationshipInstanceCollection m_relationshipInstanceCollection;
        internal ChangeSetElementState m_state;
        internal ChangeSetElementState m_originalState;
        /// <summary>
        /// Holding its own node lets the owning LinkedList unlink this element without searching.
        /// </summary>
        internal System.Collections.Generic.LinkedListNode<ChangeSetElement> m_stateListNode;
        private System.Collections.Generic.List<IECPropertyValue> m_propertiesChanged =
            new System.Collections.Generic.List<IECPropertyValue>();
        internal System.Collections.Stack m_relationshipChangeStack =
            new System.Collections.Stack();

        /// <summary>
        /// Add changed property
        /// </summary>
        public void AddChangedProperty(IECPropertyValue changedProperty)
        {
            // Contains searches linearly by Equals, so a value added twice is kept only once.
            if(! m_propertiesChanged.Contains(changedProperty))
            {
                m_propertiesChanged.Add(changedProperty);
            }
        }

        /// <summary>
        /// Get changed properties
        /// </summary>
        public IEnumerable<RENRALIO.CCLObj.Instance.IECPropertyValue> ChangedProperties
        {
            get
            {
                // Returns the live list, so later adds and clears show through to callers.
                return m_propertiesChanged;
            }
        }

        /// <summary>
        /// Clear changed properties
        /// </summary>
        public void ClearChangedProperties()
        {
            m_propertiesChanged.Clear();
        }
    }
}
