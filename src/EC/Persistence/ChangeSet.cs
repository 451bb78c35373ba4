using System;                           // ArgumentException
using System.Collections;               // IEnumerator
using System.Collections.Generic;       // IList, Dictionary
using System.Collections.ObjectModel;   // KeyedCollection
using System.Globalization;             // CultureInfo
using System.Runtime.Serialization;     // ObjectIDGenerator
using System.Xml;                       // XmlReader
using System.Threading;                 // Monitor

using RENRALIO.Collections;         // NamedValueAccessor
using RENRALIO.Exceptions;          // ThrowingPolicy
using RENRALIO.Logging;             // ILogger
using RENRALIO.Serialization;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.XML;
using RENRALIO.ECSystem.Logging;    // LoggerManager
using RENRALIO.EC.Persistence.Query;    // QueryPersistenceService
#region ChangeSet
namespace RENRALIO.EC.Persistence {
    /// <summary>
    /// A ChangeSet contains a collection of ICCLInstances that require State tracking.
    /// A ChangeSet's collection of ICCLInstances is known as the Changes
    /// A Change is an individual ICCLInstance that is contained in a ChangeSet.
    /// A ChangeSet's Persistence.IPersistenceService implementation is meant to know how to persist the Changes in a ChangeSet to some form of persistent storage - a database, xml file, network stream, etc.
    /// </summary>
    public class ChangeSet : IEnumerable<ICCLInstance>, IXmlSerializableWithContext, IDisposable {
		// Fields
        /// Class used to control the order of the members in the ChangeSet
        private ChangeSetCollection m_elements;
        // Track lists of changesets for optimized iteration next to the KeyedCollection
        private LinkedList<ChangeSetElement> m_newInstances; 
        private LinkedList<ChangeSetElement> m_newRelationshipInstances;  
        private LinkedList<ChangeSetElement> m_modifiedInstances;
        private LinkedList<ChangeSetElement> m_modifiedRelationshipInstances;
        private LinkedList<ChangeSetElement> m_deletedInstances;
        private LinkedList<ChangeSetElement> m_deletedRelationshipInstances;
        private LinkedList<ChangeSetElement> m_existingInstances;

        // Properties
        private bool m_disposed;

        // Handlers for subscribing to eventing for items added directly into the ChangeSet
        private ECPropertyValueChangedHandler m_propChangeHandler;
        private ECArrayCountChangedHandler m_arrayCountChangeHandler;
        private CCLRelationshipInstanceEventHandler m_relChangedHandler;
        private CCLRelationshipInstanceEventHandler m_relDelayInstantiatedHandler;
        private CCLRelationshipInstanceEventHandler m_relAddedHandler;
        private CCLRelationshipInstanceEventHandler m_relRemovedHandler;

        private bool m_baselinesEnabled;

        private static ILogger s_log = null;

        /// <summary>
        /// Standard DisposePattern implementation, change the ChangeSet to a disposed state
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose pattern implementation
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(Boolean disposing) {
            // A second call returns at once; after disposal most members throw
            // ObjectDisposedException.
            if (m_disposed) {
                return;
            }
            if (disposing) {
                // Clear detaches this set from every tracked instance. Subscribers to this set's
                // own events are kept.
                Clear();
            }

            m_disposed = true;
        }

        /// <summary>
        /// Class level logger, should be replaced with a PersistenceService generated one if available.
        /// </summary>
        private static ILogger LoggerInstance {
            get {
                // Created on first use under s_logSyncRoot. The second null check keeps two
                // threads that both saw null from creating two loggers.
                if (null == s_log) {
                    lock (s_logSyncRoot) {
                        if (null == s_log) {
                            s_log = LoggerManager.CreateLogger(typeof(ChangeSet).FullName);
                        }
                    }
                }
                return s_log;
            }
        }

        #region Eventing
        /// <summary>
        /// ChangeSetEventHandler is a delegate used for eventing notification on useful events in a ChangeSet
        /// </summary>
        /// <param name="changeSet">ChangeSet that raised the event</param>
        public delegate void ChangeSetEventHandler(ChangeSet changeSet);
        /// <summary>
        /// propValue is null when the event comes from a relationship change.
        /// </summary>
        public delegate void ChangeSetModificationHandler(ChangeSet changeSet, IECPropertyValue propValue);
        
        /// <summary>
        /// ChangeSetCommitted event notification is raised when a ChangeSet has succesfully been persisted to storage
        /// </summary>
        public event ChangeSetEventHandler ChangeSetCommitted;

        /// <summary>
        /// ChangeSetModified is raised when a ChangeSetElement is modified in any way.
        /// </summary>
        public event ChangeSetModificationHandler ChangeSetModified;

        /// <summary>
        /// ChangeSetReverted event notification is raised when a ChangeSet is successfuly reverted to a baseline state
        /// </summary>
        public event ChangeSetEventHandler ChangeSetReverted;
        
        #endregion

        #region ToStringOverride
        public override string ToString() {
            return m_changeSetId;
        }
        #endregion
        #region ChangeSet members

        /// <summary>
        /// Default constructor with baselines disabled
        /// </summary>
        public ChangeSet()
            : this(false) {
        }

        /// <summary>
        /// Shared with m_elements. Ids start at 1 and grow by one per distinct object. Clear and
        /// Remove never reset the generator, so an instance keeps its id for the life of this
        /// ChangeSet. For example, an instance given id 3 is still 3 after
        /// ResetChangeSetForReuseAfterSuccessfulCommit re-adds it. The generator holds a reference
        /// to every object it has numbered.
        /// </summary>
        private ObjectIDGenerator m_objectIDGenerator = new ObjectIDGenerator();
        /// <summary>
        /// Returned by ToString; ReadXml replaces it with the id of the set that was written.
        /// </summary>
        private string m_changeSetId = "{ChangeSet: " + Guid.NewGuid().ToString() + "}";
        /// <summary>
        /// Keys elements by the ObjectIDGenerator id of their instance, so lookup goes by reference
        /// identity, not by InstanceId or equality. Computing a key calls GetId, which numbers the
        /// instance in the shared generator if it had no id yet.
        /// </summary>
        private class ChangeSetCollection : KeyedCollection<long, ChangeSetElement> {
            private ObjectIDGenerator m_idGenerator;

            internal ChangeSetCollection(ObjectIDGenerator idGenerator) {
                m_idGenerator = idGenerator;
            }

            protected override long GetKeyForItem(ChangeSetElement item) {
                Boolean firstTime;
                return m_idGenerator.GetId(item.m_instance, out firstTime);
            }
        }
        #endregion
        /// <summary>
        /// ChangeSet constructor initializes list and ChangeSetTransactionLog
        /// </summary>
        public ChangeSet(Boolean baselineEnabled) {
            // Handlers are created once and kept, so the same delegates are used when subscribing
            // and when detaching.
            m_elements = new ChangeSetCollection(m_objectIDGenerator);
            m_propChangeHandler = new ECPropertyValueChangedHandler(PropertyValueChangedHandler);
            m_arrayCountChangeHandler = new ECArrayCountChangedHandler(ArrayCountChangedHandler);
            m_relChangedHandler = new CCLRelationshipInstanceEventHandler(RelationshipChangedHandler);
            m_relAddedHandler = new CCLRelationshipInstanceEventHandler(RelationshipAddedHandler);
            m_relRemovedHandler = new CCLRelationshipInstanceEventHandler(RelationshipRemovedHandler);
            m_relDelayInstantiatedHandler = new CCLRelationshipInstanceEventHandler(RelationshipDelayInstantiatedHandler);
            m_baselinesEnabled = baselineEnabled;
            InitializeStateLists();          
        } // ChangeSet

        private void InitializeStateLists() {
            this.m_newInstances = new LinkedList<ChangeSetElement>();
            this.m_newRelationshipInstances = new LinkedList<ChangeSetElement>();
            this.m_modifiedInstances = new LinkedList<ChangeSetElement>();
            this.m_modifiedRelationshipInstances = new LinkedList<ChangeSetElement>();
            this.m_deletedInstances = new LinkedList<ChangeSetElement>();
            this.m_deletedRelationshipInstances = new LinkedList<ChangeSetElement>();
            this.m_existingInstances = new LinkedList<ChangeSetElement>();            
        }

        /// <summary>
        /// BaselinesEnabled will verify that this ChangeSet contains baselines.
        /// </summary>
        public Boolean BaselinesEnabled {
            get {
                if (m_disposed) {
                    throw new System.ObjectDisposedException("ChangeSet");
                }
                return m_baselinesEnabled;
            }
        }

        /// <summary>
        /// TryGetIndexId will attempt to return the instanceId for the instance (cast as string) specified.
        /// </summary>
        /// <param name="instance">Instance to lookup</param>
        /// <param name="indexId">Return value containing the instanceId</param>
        /// <returns>True if it found match, or False otherwise.</returns>
        public Boolean TryGetIndexId(ICCLInstance instance, out String indexId) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            Int64 longIndex;
            if (TryGetIndexId(instance, out longIndex)) {
                // The invariant culture keeps the text a plain digit string, e.g. id 12 gives
                // "12", which TryGetInstanceByIndexId parses back.
                indexId = longIndex.ToString(CultureInfo.InvariantCulture);
                return true;
            }
            indexId = null;
            return false;
        }

        /// <summary>
        /// TryGetIndexId is an index lookup technique that should be preferred when doing many lookups on the same table
        /// </summary>
        /// <param name="instance">Instance to lookup</param>
        /// <param name="indexId">Return value containing the instanceId</param>
        /// <returns>True if it found match, or False otherwise.</returns>
        private Boolean TryGetIndexId(ICCLInstance instance, out Int64 indexId) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            Boolean firstTime;
            Int64 found = m_objectIDGenerator.HasId(instance, out firstTime);
            // HasId reports firstTime for objects the generator has never numbered. An object can
            // carry an id without being tracked: after Remove or Clear, or when WriteXml numbered
            // a relationship endpoint. That is why membership in m_elements is checked separately.
            if (firstTime || !m_elements.Contains(found)) {
                // A sentinel only; callers must go by the return value.
                indexId = Int64.MaxValue;
                return false;
            }
            indexId = found;
            return true;
        }

        /// <summary>
        /// TryGetInstanceByIndexId will attempt to return the instance, based on the instanceId that is passed in.
        /// </summary>
        /// <param name="indexId">indexId to search for</param>
        /// <param name="instance">Return value containing the instance</param>
        /// <returns>True if it found match, or False otherwise.</returns>
        public Boolean TryGetInstanceByIndexId(string indexId, out ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == indexId) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("indexId"));
            }

            Int64 longIndexId;
            // NumberStyles.Integer allows surrounding whitespace and a leading sign, so " 12 "
            // finds id 12. Text that does not parse is simply reported as not found.
            if (!Int64.TryParse(indexId, NumberStyles.Integer, CultureInfo.InvariantCulture, out longIndexId)) {
                instance = null;
                return false;
            }

            if (m_elements.Contains(longIndexId)) {
                instance = m_elements[longIndexId].m_instance;
                return true;
            }

            instance = null;
            return false;
        }
        /// <summary>
        /// FindInstance will search the ChangeSet for a specific instance, based on some key like a partial or full set of values
        /// of the property values.
        /// </summary>
        /// <param name="instanceKey">ECKey that should define a partial or full set of values to match.</param>
        /// <returns>An instance that matches the key</returns>
        public ICCLInstance FindInstance(ECKey instanceKey) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (instanceKey == null) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instanceKey"));
            }

            // Linear scan in m_elements order; the first match wins.
            foreach (ChangeSetElement element in m_elements) {
                if (instanceKey.IsKeyForInstance(element.m_instance)) {
                    return element.m_instance;
                }
            }
            return null;
        }

        /// <summary>
        /// FindAllInstances will search the ChangeSet for all instances, based on some key like a partial or full set of values
        /// of the property values.
        /// </summary>
        /// <param name="instanceKey">ECKey that should define a partial or full set of values to match.</param>
        /// <returns>An IList of instances that matches the key  </returns>
        public IList<ICCLInstance> FindAllInstances(ECKey instanceKey) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (instanceKey == null) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instanceKey"));
            }

            List<ICCLInstance> instances = new List<ICCLInstance>();
            foreach (ChangeSetElement element in m_elements) {
                if (instanceKey.IsKeyForInstance(element.m_instance)) {
                    instances.Add(element.m_instance);
                }
            }
            return instances;
        }          

        /// <summary>
        /// GetChangeSetElement takes advantage of the hash table to quickly retrieve the ChangeSetElement
        /// </summary>
        /// <param name="instance">Instance to search for in the ChangeSet</param>
        /// <returns>ChangeSetElement if found, null if not found.</returns>
        private ChangeSetElement GetChangeSetElement(ICCLInstance instance) {
            Int64 instanceLongId;
            if (TryGetIndexId(instance, out instanceLongId)) {
                return m_elements[instanceLongId];
            }
            return null;
        }

        /// <summary>
        /// The element whose instance holds the relationship collection; its stack records the
        /// collection's changes for RevertToBaseline.
        /// </summary>
        private ChangeSetElement GetCollectionOwner(object collection) {
            foreach (ChangeSetElement element in m_elements) {
                if (element.m_relationshipInstanceCollection == collection) {
                    return element;
                }
            }
            return null;
        }

        /// <summary>
        /// CreateChangeSetElement HAS uses the HATable to find an id for this ChangeSetElement
        /// </summary>
        /// <param name="instance">Instance to make a ChangeSetElement out of</param>
        /// <param name="state">State that the ChangeSet should start out as for this instance</param>
        /// <returns>CreateChangeSetElement an action that would raise an exception if it tried to add a duplicate element</returns>
        private ChangeSetElement CreateChangeSetElement(ICCLInstance instance, ICCLInstance baselineInstance, ChangeSetElementState state) {
            // GetId runs before the duplicate check, so even an instance rejected here ends up
            // numbered by the generator.
            Boolean firstTime;
            Int64 instanceId = m_objectIDGenerator.GetId(instance, out firstTime);
            if (m_elements.Contains(instanceId)) {
                throw ThrowingPolicy.Apply(new ProgrammerException("A ChangeSetElement can not be constructed for an instance that already exists in the ChangeSet"));
            }
            
            // Attempt to create a baseline
            ChangeSetElement element = new ChangeSetElement();
            // With baselines on, the baseline is a clone taken now unless one is supplied, as
            // ReadXml does. The instance must then implement ICloneable or the cast throws. With
            // baselines off there is nothing to revert to.
            if (m_baselinesEnabled) {
                if (null == baselineInstance) {
                    element.m_baseline = ((ICloneable)instance).Clone() as ICCLInstance;
                } else {
                    element.m_baseline = baselineInstance;
                }
            } else {
                element.m_baseline = null;
            }
            element.m_instance = instance;
            // The element enters its state list before it joins m_elements. m_originalState is the
            // state RevertToBaseline returns it to.
            SetChangeSetElementState(element, state);
            element.m_originalState = state;
            m_elements.Add(element);
            return element;
        }

        /// <summary>
        /// SetChangeSetElementState will place the element in the correct state tracking list based on the state and if the element is a relationship.
        /// </summary>
        /// <param name="element">ChangeSetElement to be setup for tracking</param>
        /// <param name="state">State tracking instance to be placed in (New, Modified, etc)</param>
        void SetChangeSetElementState(ChangeSetElement element, ChangeSetElementState state) {
            LinkedList<ChangeSetElement> list;

            // Existing elements share one list whatever their kind. The other states keep
            // relationships apart from plain instances, which lets GetEnumerable yield
            // relationships first.
            switch (state) {
                case ChangeSetElementState.New:
                    if (element.m_instance is ICCLRelationshipInstance) {
                        list = m_newRelationshipInstances;
                    }
                    else {
                        list = m_newInstances;
                    }
                    break;
                case ChangeSetElementState.Modified:
                    if (element.m_instance is ICCLRelationshipInstance) {
                        list = m_modifiedRelationshipInstances;
                    }
                    else {
                        list = m_modifiedInstances;
                    }
                    break;
                case ChangeSetElementState.Deleted:
                    if (element.m_instance is ICCLRelationshipInstance) {
                        list = m_deletedRelationshipInstances;
                    }
                    else {
                        list = m_deletedInstances;
                    }
                    break;
                default: // Existing
                    list = m_existingInstances;
                    break;
            }

            // An element already in the target list keeps its position and its state. Otherwise it
            // first leaves its old list, since a node can belong to only one list.
            if (null != element.m_stateListNode) {
                if (list != element.m_stateListNode.List) { 
                    element.m_stateListNode.List.Remove(element.m_stateListNode);
                } else {
                    return; // No change in state bail.
                }
            } 
            // Appends, so within a list the order is the order in which elements entered that
            // state; m_state always matches the list holding the node.
            element.m_stateListNode = list.AddLast(element);
            element.m_state = state;
            return;
        }

        /// <summary>
        /// Add will add the instance specified to the ChangeSet for tracking its state
        /// </summary>
        /// <param name="instance">Instance to add</param>
        /// <param name="state">State we should use to track the instance.</param>
        public void Add(ICCLInstance instance, ChangeSetElementState state) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            Add(instance, state, true);
        }

        /// <summary>
        /// Add will add the instance specified to the ChangeSet for tracking its state
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="state"></param>
        /// <param name="addRelationships">Add relationships attached to the instance</param>
        public void Add(ICCLInstance instance, ChangeSetElementState state, Boolean addRelationships) {
            Add(instance, null, state, addRelationships);
        }

        /// <summary>
        /// Add will add the instance specified to the ChangeSet for tracking its state
        /// </summary>
        /// <param name="instance">Instance to add</param>
        /// <param name="baselineInstance">The baseline instance to use, will attempt to generate it via cloning if its null</param>
        /// <param name="state">State we should use to track the instance.</param>
        /// <param name="addRelationships">Add relationships attached to the instance</param>
        private void Add(ICCLInstance instance, ICCLInstance baselineInstance, ChangeSetElementState state, Boolean addRelationships) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }

            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            // Reported to callers as ArgumentException; CreateChangeSetElement repeats the check
            // with its own exception.
            if (InChangeSet(instance)) {
                throw ThrowingPolicy.Apply(new ArgumentException("The instance specified already exists in the changeset.", "instance"));
            }

            ChangeSetElement element = CreateChangeSetElement(instance, baselineInstance, state);
            // Property and array-count events are hooked for every added instance. Relationship
            // events are hooked only when addRelationships is true, so elements added by ReadXml
            // get none.
            instance.ECPropertyValueChanged += m_propChangeHandler;
            instance.ECArrayCountChanged += m_arrayCountChangeHandler;

            // Relationships already allocated are added now as Existing, each with its own
            // relationships in turn. Relationships that are delay-instantiated later arrive
            // through RelationshipDelayInstantiatedHandler.
            if (addRelationships) {
                element.m_relationshipInstanceCollection = instance.GetRelationshipInstances();
                element.m_relationshipInstanceCollection.RelationshipDelayInstantiated += m_relDelayInstantiatedHandler;
                element.m_relationshipInstanceCollection.RelationshipAdded += m_relAddedHandler;
                element.m_relationshipInstanceCollection.RelationshipRemoved += m_relRemovedHandler;

                foreach (ICCLRelationshipInstance relInstance in element.m_relationshipInstanceCollection.GetAllocatedRelationshipInstances()) {
                    // Skips relationships already tracked, such as one reached earlier from its
                    // other endpoint.
                    if (!InChangeSet(relInstance)) {
                        Add(relInstance);
                    }
                }

                // Only relationships hooked here turn endpoint changes into a Modified state.
                ICCLRelationshipInstance relationshipInstance = instance as ICCLRelationshipInstance;
                if (null != relationshipInstance) {
                    relationshipInstance.RelationshipChanged += m_relChangedHandler;                    
                }
            }
        }

        /// <summary>
        /// Add Instance to ChangeSet, assumes ICCLInstance is originally in the Existing state.
        /// </summary>
        /// <param name="instance">Instance to add</param>
        public void Add(ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            Add(instance, ChangeSetElementState.Existing);
        }

        /// <summary>
        /// Add a collection of instances to the ChangeSet (NewInstances, ModifiedInstances, etc.)
        /// </summary>
        /// <param name="instances">Collection of instances to add to the ChangeSet</param>
        /// <param name="state">State to track instances in (New, Modified, etc.)</param>
        public void Add(IEnumerable instances, ChangeSetElementState state) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instances) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instances"));
            }

            foreach (ICCLInstance instance in instances) {
                // Each item must be an ICCLInstance or the foreach cast throws. A duplicate throws
                // ArgumentException after the earlier items were already added.
                Add(instance, state);
            }
        }
        #region ModificationEventHandlers
        private void PropertyValueChangedHandler(object sender, ECPropertyValueChangedEventArgs args) {
            if (null == args || null == args.PropertyValue) {
                return;
            }

            // The element is found from the value's owning instance, not from sender, so only
            // instances tracked in this set record changes.
            ChangeSetElement element = GetChangeSetElement(args.PropertyValue.Instance);
            if (null == element) {
                return;
            }

            // If the instance is readonly, we should prevent it from recording a state change if this instance is loaded from a service.
            //  A readonly instance will still verify the instance is different from the database and make it known
            //  to the instance.
            if (!args.PropertyValue.IsNull
                && BaselinesEnabled
                && args.PropertyValue.IsReadOnly
                ) {
                // Only with baselines on: a read-only property that receives a non-null value is
                // ignored when the baseline already held a non-null value for it. A read-only
                // property that was absent or null in the baseline still counts as a change.
                IECPropertyValue oldValue = element.m_baseline.GetPropertyValue(args.PropertyValue.AccessString);
                if ((oldValue != null) && !oldValue.IsNull) {
                    if (args.PropertyValue.Property != null) {
                        LoggerInstance.info(string.Format(CultureInfo.CurrentCulture, "The value of property '{0}' changed in memory but it is not added to the ChangeSet because it is ReadOnly.", args.PropertyValue.Property.Name));
                    }
                    return;
                }                
            }
            
            // Only Existing becomes Modified. New and Deleted keep their state, though the
            // property is still recorded for them.
            if (ChangeSetElementState.Existing == element.m_state) {
                SetChangeSetElementState(element, ChangeSetElementState.Modified);
            }
            element.AddChangedProperty(args.PropertyValue);            
            if (ChangeSetModified != null) {
                ChangeSetModified(this, args.PropertyValue);
            }
        }

        /// <summary>
        /// Expects args and args.Array to be set. The array value itself is recorded as the changed
        /// property.
        /// </summary>
        private void ArrayCountChangedHandler(object sender, ECArrayCountChangedEventArgs args) {
            ChangeSetElement element = GetChangeSetElement(args.Array.Instance);
            if (null == element) {
                return;
            }

            if (ChangeSetElementState.Existing == element.m_state) {
                SetChangeSetElementState(element, ChangeSetElementState.Modified);
            }
            element.AddChangedProperty(args.Array);            
            if (ChangeSetModified != null) {
                ChangeSetModified(this, args.Array);
            }
        }


        /// <summary>
        /// Only untracked relationships are added, as Existing together with their own
        /// relationships.
        /// </summary>
        private void RelationshipDelayInstantiatedHandler(object sender, ICCLRelationshipInstanceEventArgs args) {
            // Causes a Delay Instantiated Relationship to be added to the ChangeSet
            if (null == GetChangeSetElement(args.Instance)) {
                Add(args.Instance);
            }
        }

        /// <summary>
        /// args.Instance is the relationship instance. An untracked one joins as New with its own
        /// relationships; a tracked one is forced back to New. The Added entry goes onto the stack
        /// of the element whose instance holds the collection.
        /// </summary>
        private void RelationshipAddedHandler(object sender, ICCLRelationshipInstanceEventArgs args) {
            ChangeSetElement element = GetChangeSetElement(args.Instance);
            if (null == element) {
                Add(args.Instance, ChangeSetElementState.New);
                element = GetChangeSetElement(args.Instance);
            }
            else {
                // This instance already existed in the ChangeSet, just mark it as new again - forces an update to RelationshipChangeStack
                MarkNew(args.Instance);
            }

            // Alters the Push-down Stack used for reverting state in the future
            RelationshipChangeType relChange = new RelationshipChangeType();
            relChange.element = element;
            relChange.changeType = RelationshipChangeType.ChangeType.Added;
            GetCollectionOwner(sender).m_relationshipChangeStack.Push(relChange);

            // Notifications for the service to take care of tracking
            if (ChangeSetModified != null) {
                // ChangeSetModified carries a null property value for every relationship event, so
                // subscribers must accept null.
                ChangeSetModified(this, null);
            }
        }

        /// <summary>
        /// Removing an untracked relationship is ignored and raises nothing.
        /// </summary>
        private void RelationshipRemovedHandler(object sender, ICCLRelationshipInstanceEventArgs args) {
            ChangeSetElement element = GetChangeSetElement(args.Instance);
            if (element != null) {
                MarkDeleted(args.Instance);

                // Alters the Push-down Stack used for reverting state in the future
                RelationshipChangeType relChange = new RelationshipChangeType();
                relChange.element = element;
                relChange.changeType = RelationshipChangeType.ChangeType.Deleted;
                GetCollectionOwner(sender).m_relationshipChangeStack.Push(relChange);

                // Notifications for the service to take care of tracking
                if (ChangeSetModified != null) {
                    ChangeSetModified(this, null);
                }
            }
        }

        /// <summary>
        /// ChangeSetModified is raised even when the relationship is not tracked.
        /// </summary>
        private void RelationshipChangedHandler(object sender, ICCLRelationshipInstanceEventArgs args) {
            ChangeSetElement element = GetChangeSetElement(args.Instance);
            if (element != null) {
                if (element.m_state == ChangeSetElementState.Existing) {
                    // Only treat as a relationship modification, if previously existing, new ones are treated as add/delete only
                    SetChangeSetElementState(element, ChangeSetElementState.Modified);
                }
            }

            // Notifications for the service to take care of tracking
            if (ChangeSetModified != null) {
                ChangeSetModified(this, null);
            }
        }

        #endregion

        /// <summary>
        /// MarkDeleted ChangeSetElement will be considered to be deleted, and will not be enumerated via an enumerator.
        /// </summary>
        /// <param name="instance">Instance of the ChangeSetElement that will be removed.</param>
        public void MarkDeleted(ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }
            if (!InChangeSet(instance)) {
                // Adding the the ChangeSet as deleted doesn't warrant adding its relationships, should instead add the instance as deleted only
                Add(instance, ChangeSetElementState.Deleted);
                return;
            }

            // A tracked instance moves to the Deleted list; its recorded changed properties are
            // kept.
            ChangeSetElement element = GetChangeSetElement(instance);
            SetChangeSetElementState(element, ChangeSetElementState.Deleted);
        }

        /// <summary>
        /// MarkNew ChangeSetElement will switch the ChangeSetElement to a new state.
        /// </summary>
        /// <param name="instance">Instance of the ChangeSetElement to change.</param>        
        public void MarkNew(ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }
            if (!InChangeSet(instance)) {
                // Adding the the ChangeSet as new doesn't warrant adding its relationships, should instead add the instance as new only
                Add(instance, ChangeSetElementState.New);
                return;
            }

            ChangeSetElement element = GetChangeSetElement(instance);
            SetChangeSetElementState(element, ChangeSetElementState.New);
        }

        /// <summary>
        /// MarkModified ChangeSetElement will switch the ChangeSetElement to a new state.
        /// </summary>
        /// <param name="instance">Instance of the ChangeSetElement to change.</param>
        public void MarkModified(ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            MarkModified(instance, false);
        }

        /// <summary>
        /// MarkModified ChangeSetElement will switch the ChangeSetElement to a new state.
        /// </summary>
        /// <param name="instance">Instance of the ChangeSetElement to change.</param>
        /// <param name="setAllPropertyValuesAsModified">Mark all instance propertyValues as modified </param>
        public void MarkModified(ICCLInstance instance, bool setAllPropertyValuesAsModified) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            IEnumerable<IECPropertyValue> modifedPropertyValues = null;
            if (setAllPropertyValuesAsModified) {
                // The instance enumerates its own property values, so every value it holds is
                // recorded as changed.
                modifedPropertyValues = instance;
            }
            MarkModified(instance, modifedPropertyValues);
        }

        /// <summary>
        /// MarkModified ChangeSetElement will switch the ChangeSetElement to a new state.
        /// </summary>
        /// <param name="instance">Instance of the ChangeSetElement to change.</param>
        /// <param name="modifiedProperties">Enumerator of property values to mark as modified </param>
        public void MarkModified(ICCLInstance instance, IEnumerable<IECPropertyValue> modifiedProperties) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }
            if (!InChangeSet(instance)) {
                // This probably should should be a ProgrammerException - since we
                // could just invoke add but they need to verify if something should be added anyways
                Add(instance, ChangeSetElementState.Modified);
                // Debug.Assert acts only in debug builds. Either way the instance is already added
                // as Modified, so the code below only records properties.
                System.Diagnostics.Debug.Assert(false, "MarkModified was called for an instance that didn't exist in ChangeSet, ammending and adding to ChangeSet.");                
            }

            ChangeSetElement element = GetChangeSetElement(instance);
            if (ChangeSetElementState.Existing == element.m_state) {
                SetChangeSetElementState(element, ChangeSetElementState.Modified);
            }
            // A null sequence changes only the state. New and Deleted elements keep their state
            // but still record the given properties.
            if (null != modifiedProperties) {
                foreach (IECPropertyValue pv in modifiedProperties) {
                    element.AddChangedProperty(pv);
                }
            }
        }

        /// <summary>
        /// IsMarkedForDeletion will return true if the instance exists, and is marked for deletion
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public Boolean IsMarkedForDeletion(ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            ChangeSetElement element = GetChangeSetElement(instance);
            if (null == element) {
                return false;
            }

            return (ChangeSetElementState.Deleted == element.m_state);
        }

        /// <summary>
        /// Determines if the current instance is tracked as modified
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public Boolean IsModified(ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            ChangeSetElement element = GetChangeSetElement(instance);
            if (null == element) {
                return false;
            }

            return (ChangeSetElementState.Modified == element.m_state);
        }

        /// <summary>
        /// Returns this state for the specific instance.
        /// </summary>
        /// <param name="instance">Instance to get state for (Deleted, New, Modified, etc.)</param>
        /// <returns>State of the specified instance</returns>
        public ChangeSetElementState GetState(ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }

            ChangeSetElementState state;
            if (TryGetState(instance, out state)) {
                return state;
            }

            // A null instance fails earlier in TryGetState with ArgumentNullException, before this
            // message is built.
            throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "Can not obtain state in changeset for the instance of class '{0}' with id '{1}' because it does not belong to the set", instance.ClassDefinition.Name, instance.InstanceId));            
        }

        /// <summary>
        /// Returns this state for the specific instance using an exception free pattern.
        /// </summary>
        /// <param name="instance">Instance to get state for (Deleted, New, Modified, etc.)</param>
        /// <param name="state">State of the specified instance</param>
        /// <returns>true if found, otherwise false</returns>
        public Boolean TryGetState(ICCLInstance instance, out ChangeSetElementState state) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            ChangeSetElement element = GetChangeSetElement(instance);
            if (null == element) {
                // Existing is only a placeholder when the instance is not tracked; go by the
                // return value.
                state = ChangeSetElementState.Existing;
                return false;
            }

            state = element.m_state;
            return true;
        }

        /// <summary>
        /// Determines if the element is tracked as new.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public Boolean IsMarkedNew(ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            ChangeSetElement element = GetChangeSetElement(instance);
            if (null == element) {
                return false;
            }

            return (ChangeSetElementState.New == element.m_state);
        }

        /// <summary>
        /// ICCLInstance is part of the ChangeSet
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public Boolean InChangeSet(ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            if (null == GetChangeSetElement(instance)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetEnumerator method that returns an enumerator for the instances in the ChangeSet
        /// </summary>
        /// <returns>Enumerator of ICCLinstance</returns>
        public IEnumerator<ICCLInstance> GetEnumerator() {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            return GetEnumerator(ChangeSetEnumeratorFlags.None);
        }

        IEnumerator IEnumerable.GetEnumerator() {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            return GetEnumerator(ChangeSetEnumeratorFlags.None);
        }

        /// <summary>  
        /// GetEnumerator method that returns an enumerator for the instances in the ChangeSet (filtered by the flags)
        /// </summary> 
        /// <param name="flags">The filter to use for the enumerator</param> 
        /// <returns>states (New, Deleted, etc.) to filter enumeration on.</returns>
        public IEnumerator<ICCLInstance> GetEnumerator(ChangeSetEnumeratorFlags flags) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            return GetEnumerator(flags, null);
        }

        /// <summary>  
        /// GetEnumerable method that returns an enumerable for the instances in the ChangeSet (filtered by the flags)
        /// </summary> 
        /// <param name="flags">The filter to use for the enumerator</param> 
        /// <returns>states (New, Deleted, etc.) to filter enumeration on.</returns>
        public IEnumerable<ICCLInstance> GetEnumerable(ChangeSetEnumeratorFlags flags) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            return GetEnumerable(flags, null);
        }

        /// <summary>
        /// GetEnumerator method that returns an enumerator for the instances in the ChangeSet (filtered by the flags)
        /// </summary>
        /// <param name="flags">The filter to use for the enumerator</param>
        /// <param name="instanceTracker">The instance tracker for excluding an instances that have already been processed in another enumerator.</param> 
        /// <returns>states (New, Deleted, etc.) to filter enumeration on.</returns>
        public IEnumerable<ICCLInstance> GetEnumerable(ChangeSetEnumeratorFlags flags, ProcessedInstanceTracker instanceTracker) {
            // This is an iterator, so the disposed check and every filter run on the first
            // MoveNext, not when the method is called. The order is New, Modified, Deleted, then
            // Existing. Within each of the first three, relationship instances come before other
            // instances. Existing holds both kinds in one list. The tracker only filters; nothing
            // here marks an instance as processed.
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }

            if ((flags & ChangeSetEnumeratorFlags.ExcludeNewElements) == 0) {
                foreach (ICCLInstance instance in GetUnprocessedInstances(m_newRelationshipInstances, instanceTracker)) {
                    yield return instance;
                }
                foreach (ICCLInstance instance in GetUnprocessedInstances(m_newInstances, instanceTracker)) {
                    yield return instance;
                }
            }

            if ((flags & ChangeSetEnumeratorFlags.ExcludeModifiedElements) == 0) {
                foreach (ICCLInstance instance in GetUnprocessedInstances(m_modifiedRelationshipInstances, instanceTracker)) {
                    yield return instance;
                }
                foreach (ICCLInstance instance in GetUnprocessedInstances(m_modifiedInstances, instanceTracker)) {
                    yield return instance;
                }
            }

            if ((flags & ChangeSetEnumeratorFlags.ExcludeDeletedElements) == 0) {
                foreach (ICCLInstance instance in GetUnprocessedInstances(m_deletedRelationshipInstances, instanceTracker)) {
                    yield return instance;
                }
                foreach (ICCLInstance instance in GetUnprocessedInstances(m_deletedInstances, instanceTracker)) {
                    yield return instance;
                }
            }

            if ((flags & ChangeSetEnumeratorFlags.ExcludeExistingElements) == 0) {
                foreach (ICCLInstance instance in GetUnprocessedInstances(m_existingInstances, instanceTracker)) {
                    yield return instance;
                }
            }
        }

        /// <summary>
        /// GetEnumerator method that returns an enumerator for the instances in the ChangeSet (filtered by the flags)
        /// </summary>
        /// <param name="flags">The filter to use for the enumerator</param>
        /// <param name="instanceTracker">The instance tracker for excluding an instances that have already been processed in another enumerator.</param> 
        /// <returns>states (New, Deleted, etc.) to filter enumeration on.</returns>
        public IEnumerator<ICCLInstance> GetEnumerator(ChangeSetEnumeratorFlags flags, ProcessedInstanceTracker instanceTracker) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            return GetEnumerable(flags, instanceTracker).GetEnumerator();
        }
        #region Enumerator Free-Threaded Helpers
        /// <summary>
        /// Walks the list by hand instead of with the LinkedList enumerator, which throws once the
        /// list changes while handlers may add elements during a caller's enumeration. Next is read
        /// only when the consumer asks for the following item, so elements appended to the tail in
        /// the meantime are still yielded. If the element just yielded changes state or is removed
        /// before that, its node is detached, Next is null and the walk of this list ends there.
        /// </summary>
        private static IEnumerable<ICCLInstance> GetUnprocessedInstances(LinkedList<ChangeSetElement> elementList, ProcessedInstanceTracker instanceTracker) {
            // Code should be written to guarantee instances we don't skip anything in the enumeration, 
            // but should be mostly thread-safe.
            LinkedListNode<ChangeSetElement> node = elementList.First;
            LinkedListNode<ChangeSetElement> previousNode = null;
            while (true) {
                if (null != previousNode) {
                    node = previousNode.Next;                    
                }
                if (null == node) {
                    break;
                }

                ICCLInstance instance = node.Value.m_instance;
                // Set before the tracker check, so a skipped node still moves the walk forward.
                previousNode = node;
                if (null != instanceTracker) {
                    if (instanceTracker.IsProcessed(instance)) {
                        continue;
                    }
                }
                yield return instance;
            }
        }
        #endregion
        /// <summary>
        /// GetChangedPropertiesEnumerator will return an enumerator for the changed properties for an instance
        /// </summary>
        /// <param name="instance">Instance to get changed properties for</param>
        /// <returns>Enumerator of IECPropertyValue</returns>
        public IEnumerator<IECPropertyValue> GetChangedPropertiesEnumerator(ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            ChangeSetElement element = GetChangeSetElement(instance);
            if (null == element) {
                // Untracked instances get an enumerator over one shared empty list.
                return s_emptyPropertyValueList.GetEnumerator();
            }

            return element.ChangedProperties.GetEnumerator();
        }

        /// <summary>
        /// GetBaseline will return the original set of data as an ICCLInstance that reflects the startup state of the ChangeSet.
        /// This is not useful for filling information - but only to evaluate what this instance started with.
        ///
        /// BaselinesEnabled must be true for GetBaseline to work.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public ICCLInstance GetBaseline(ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            // The baselines check comes first, so a null instance on a set without baselines gets
            // BaselineNotEnabledException.
            if (!m_baselinesEnabled) {
                throw ThrowingPolicy.Apply(new BaselineNotEnabledException("The GetBaseline method can only be executed if the ChangeSet was constructed with baselines enabled.  Try checking the BaselinesEnabled property before invoking this method"));
            }
            if (null == instance) {
                throw new ArgumentNullException("instance");
            }

            ChangeSetElement elem = GetChangeSetElement(instance);
            if (null == elem) {
                throw new ArgumentException("Can not obtain instance baseline because it does not belong to the ChangeSet");
            }
            return elem.m_baseline;
        }
        /// <summary>
        /// ResetChangeSetForReuseAfterSuccessfulCommit should be called by the PersistenceService, to clear the ChangeSet,
        /// and start anew.
        /// Instances that are in the Deleted state are excluded from the new list.
        /// </summary>
        public void ResetChangeSetForReuseAfterSuccessfulCommit() {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            // Clear will remove all the HAT stuff, etc. so grab our items to re-add after resetting the changeset
            List<ICCLInstance> instances = new List<ICCLInstance>();
            foreach (ChangeSetElement element in m_elements) {
                if (ChangeSetElementState.Deleted != element.m_state) {
                    instances.Add(element.m_instance);
                }
            }
            Clear();
            foreach (ICCLInstance instance in instances) {
                // add the instance back to the ChangeSet
                if (!InChangeSet(instance)) {
                    Add(instance, ChangeSetElementState.Existing);
                }
            }
        }

        /// <summary>
        /// Clear ChangeSet
        /// </summary>
        public void Clear() {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            // Handlers are detached from every instance first, so cleared instances stop reporting
            // into this set.
            foreach (ChangeSetElement element in m_elements) {
                RemoveHATObjectrs(element);
            }

            m_elements.Clear();
            // Fresh lists replace the old ones. The id generator and this set's own event
            // subscribers are kept.
            InitializeStateLists();
        }

        private void RemoveHATObjectrs(ChangeSetElement element) {
            element.m_instance.ECPropertyValueChanged -= m_propChangeHandler;
            element.m_instance.ECArrayCountChanged -= m_arrayCountChangeHandler;
            if (null != element.m_relationshipInstanceCollection) {
                element.m_relationshipInstanceCollection.RelationshipAdded -= m_relAddedHandler;
                element.m_relationshipInstanceCollection.RelationshipRemoved -= m_relRemovedHandler;
                element.m_relationshipInstanceCollection.RelationshipDelayInstantiated -= m_relDelayInstantiatedHandler;
            }
            ICCLRelationshipInstance relationshipInstance = element.m_instance as ICCLRelationshipInstance;
            if (null != relationshipInstance) {
                relationshipInstance.RelationshipChanged -= m_relChangedHandler;
            }
        }

        /// <summary>
        /// Remove ICCLInstance from the ChangeSet
        /// </summary>
        /// <param name="instance">Instance to remove from the ChangeSet</param>
        public void Remove(ICCLInstance instance) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == instance) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instance"));
            }

            ChangeSetElement element = GetChangeSetElement(instance);
            if (null == element) {
                return;
            }
            RemoveHATObjectrs(element);

            // The element leaves its state list before m_elements so the two stay in step.
            // Relationships of the instance stay tracked, and its id stays with the generator.
            if (null != element.m_stateListNode) {
                element.m_stateListNode.List.Remove(element.m_stateListNode);
            }

            Int64 instanceLongId;
            if (TryGetIndexId(instance, out instanceLongId)) {
                m_elements.Remove(instanceLongId);
            }
        }

        /// <summary>
        /// Attempt to revert a ChangeSetElements state (New, Modified, Deleted, etc.) to a baseline state. - baseline representing the data obtained when the PersistenceService fills the Change.
        /// </summary>
        public void RevertToBaseline() {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (!m_baselinesEnabled) {
                throw ThrowingPolicy.Apply(new BaselineNotEnabledException("The RevertToBaseline method can only be executed if the ChangeSet was constructed with baselines enabled.  Try checking the BaselinesEnabled property before invoking this method"));
            }

            // New and Deleted elements are collected and removed after the loop, because removing
            // from m_elements while enumerating it throws. Their instances leave the set as they
            // are; their data is not restored.
            List<ICCLInstance> changeSetRemovalList = new List<ICCLInstance>();
            foreach (ChangeSetElement element in m_elements) {
                if (element.m_state == ChangeSetElementState.New ||
                    element.m_state == ChangeSetElementState.Deleted)
                {
                    changeSetRemovalList.Add(element.m_instance);
                }
                else {
                    ICCLRelationshipInstanceCollection relationshipCollection = element.m_relationshipInstanceCollection;
                    if (relationshipCollection != null) {
                        // Relationship events are detached while undoing, so the undo is not
                        // recorded as new additions or removals. They are hooked again afterwards.
                        relationshipCollection.RelationshipAdded -= m_relAddedHandler;
                        relationshipCollection.RelationshipRemoved -= m_relRemovedHandler;
                        relationshipCollection.RelationshipDelayInstantiated -= m_relDelayInstantiatedHandler;

                        // Pops last-in first-out, so the most recent add or remove is undone
                        // first.
                        while (element.m_relationshipChangeStack.Count > 0) {
                            RelationshipChangeType change = element.m_relationshipChangeStack.Pop() as RelationshipChangeType;
                            if (change.changeType == RelationshipChangeType.ChangeType.Added) {
                                relationshipCollection.Remove((ICCLRelationshipInstance)change.element.m_instance);
                            }
                            else if (change.changeType == RelationshipChangeType.ChangeType.Deleted) {
                                relationshipCollection.Add((ICCLRelationshipInstance)change.element.m_instance);
                            }
                        }

                        relationshipCollection.RelationshipAdded += m_relAddedHandler;
                        relationshipCollection.RelationshipRemoved += m_relRemovedHandler;
                        relationshipCollection.RelationshipDelayInstantiated += m_relDelayInstantiatedHandler;
                    }

                    // Detached for the same reason: restoring values must not mark the element
                    // Modified again or record new changed properties.
                    element.m_instance.ECPropertyValueChanged -= m_propChangeHandler;
                    element.m_instance.ECArrayCountChanged -= m_arrayCountChangeHandler;

                    foreach (IECPropertyValue changed in element.ChangedProperties) {
                        IECPropertyValue pvBaseline = element.m_baseline.GetPropertyValue(changed.AccessString);
                        // A value missing from the baseline was added later. It is removed from
                        // the instance, or from the array or struct containing it.
                        if (pvBaseline == null) {
                            // Added value, remove it back to null (new values get added in to objects)
                            if (changed.Container is ICCLInstance) {
                                element.m_instance.RemoveValue(changed);
                            }
                            else {
                                changed.Container.RemoveValue(changed);
                            }
                        }
                        else if (pvBaseline.IsNull) {
                            changed.SetToNull();
                        }
                        else if ((!pvBaseline.IsArray) && (!pvBaseline.IsStruct)) {
                            object nativeValue = pvBaseline.NativeValue;
                            changed.NativeValue = nativeValue;
                        }
                    }
                    // Cleared so a later revert or WriteXml does not see the undone changes.
                    element.ClearChangedProperties();

                    element.m_instance.ECPropertyValueChanged += m_propChangeHandler;
                    element.m_instance.ECArrayCountChanged += m_arrayCountChangeHandler;

                    ICCLRelationshipInstance relInstance = element.m_instance as ICCLRelationshipInstance;
                    if (relInstance != null) {
                        ICCLRelationshipInstance baselineInstance = element.m_baseline as ICCLRelationshipInstance;

                        // Endpoints are reset from the baseline with RelationshipChanged detached,
                        // so the element does not become Modified.
                        relInstance.RelationshipChanged -= m_relChangedHandler;
                        relInstance.Source = baselineInstance.Source;
                        relInstance.Target = baselineInstance.Target;
                        relInstance.RelationshipChanged += m_relChangedHandler;
                    }

                    // Returns to the state the element was added with. For example, an instance
                    // added as Modified goes back to Modified, not to Existing.
                    SetChangeSetElementState(element, element.m_originalState);
                }
            }

            foreach (ICCLInstance cl in changeSetRemovalList) {
                    Remove(cl);
            }

            // Raised after the removals, so listeners see the reverted set.
            if (ChangeSetReverted != null) {
                ChangeSetReverted(this);
            }
        }

        /// <summary>
        /// RaiseCommitted event notification that the ChangeSet has been commited via an PersistenceService external mechanism.
        /// Should be raised after resetting the ChangeSet in order that it is not in a mixed state.
        /// </summary>
        public void RaiseCommitted() {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (ChangeSetCommitted != null) {
                ChangeSetCommitted(this);
            }
        }

        /// <summary>
        /// Count is the number of items that are in the ChangeSet.
        /// </summary>
        public Int32 Count {
            get {
                if (m_disposed) {
                    throw new System.ObjectDisposedException("ChangeSet");
                }
                return m_elements.Count;
            }
        }

        /// <summary>
        /// Determines if this ChangeSet contains changes (new, deleted, or modified state elements)
        /// </summary>
        /// <returns>true if the ChangeSet contains state tracked instances, or false otherwise</returns>
        public Boolean HasChanges {
            get {
                if (m_disposed) {
                    throw new System.ObjectDisposedException("ChangeSet");
                }
                // True when any element sits outside the Existing list. For example, 5 elements
                // with 5 Existing gives false, and 5 with 4 Existing gives true. An empty set
                // gives false.
                if ((m_elements.Count > 0) && (m_elements.Count != m_existingInstances.Count)) {
                    return true;
                }
                return false;
            }
        }

        #region Serialize/Deserialize
        static string s_XmlElementNameChangeSet = "ChangeSet";
        static string s_XmlNamespace = "http://schemas.example/schemas/RENRALIO.ChangeSet.1.0";

        static string s_XmlAttributeID = "id";

        static string s_XmlAttributeBaselinesEnabled = "baselinesEnabled";
        static string s_XmlAttributeState = "state";
        static string s_XmlAttributeOriginalState = "originalState";
        static string s_XmlAttributePrimary = "primary";
        static string s_XmlAttributeSource = "source";
        static string s_XmlAttributeTarget = "target";
        static string s_XmlAttributeAccessor = "accessor";
        static string s_XmlElementNameCollection = "ChangeSetCollection";
        static string s_XmlElementNameChangeSetElement = "ChangeSetElement";
        static string s_XmlElementNameChangedProperties = "ChangedProperties";
        static string s_XmlElementNameProperty = "Property";
        static string s_XmlElementNameObject = "Object";
        static string s_XmlElementNameRelationshipObject = "RelationshipObject";
        /// <summary>
        /// WriteXml for the ChangeSet - without baselines.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="parameters"></param>
        public void WriteXml(XmlWriter writer, IExtendedParameters parameters) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == writer) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("writer"));
            }

            writer.WriteStartElement(s_XmlElementNameChangeSet, s_XmlNamespace);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);
            writer.WriteAttributeString(s_XmlAttributeID, m_changeSetId);
            // Boolean.ToString gives True or False. ReadXml parses this case-insensitively and
            // sets the receiving set's own baselines flag from it.
            writer.WriteAttributeString(s_XmlAttributeBaselinesEnabled, m_baselinesEnabled.ToString(CultureInfo.InvariantCulture));
            writer.WriteStartElement(s_XmlElementNameCollection);

            CCLInstanceSerializationBehaviors oldBehavior = null;
            if (NamedValueAccessor<CCLInstanceSerializationBehaviorsAccessor, CCLInstanceSerializationBehaviors>.IsContainedIn(parameters)) {
                oldBehavior = NamedValueAccessor<CCLInstanceSerializationBehaviorsAccessor, CCLInstanceSerializationBehaviors>.GetFrom(parameters);
            }
            // The serialization mode is forced to None while writing. The caller's setting is put
            // back in the finally block even on failure, or removed if there was none.
            CCLInstanceSerializationBehaviorsAccessor.SetIn(parameters, CCLInstanceSerializationMode.None);
            // Each instance's data is written once. Later references write only id attributes,
            // which ReadXml resolves through its id map.
            ProcessedInstanceTracker tracker = new ProcessedInstanceTracker();
            try {
                foreach (ChangeSetElement element in m_elements) {
                    // Existing elements are not written, so a round trip carries only changed
                    // elements.
                    if (ChangeSetElementState.Existing != element.m_state) {
                        writer.WriteStartElement(s_XmlElementNameChangeSetElement);
                        // Written as enum names. ReadXml parses them with Enum.Parse, which is
                        // case-sensitive and throws on an unknown name.
                        writer.WriteAttributeString(s_XmlAttributeState, element.m_state.ToString());
                        writer.WriteAttributeString(s_XmlAttributeOriginalState, element.m_originalState.ToString());
                        // Only accessor strings are written. ReadXml looks them up on the read
                        // instance to rebuild the changed-property list.
                        if (element.m_state == ChangeSetElementState.Modified) {
                            writer.WriteStartElement(s_XmlElementNameChangedProperties);
                            foreach (IECPropertyValue changed in element.ChangedProperties) {
                                writer.WriteStartElement(s_XmlElementNameProperty);
                                writer.WriteAttributeString(s_XmlAttributeAccessor, changed.AccessString);
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        ICCLRelationshipInstance relInstance = element.m_instance as ICCLRelationshipInstance;
                        if (relInstance != null) {
                            // Endpoints go before the relationship, so ReadXml already has them in
                            // its id map and points the relationship at those same objects. The
                            // relationship is the primary of this element.
                            WriteRelationshipEndpoint(writer, parameters, relInstance.Source, tracker);
                            WriteRelationshipEndpoint(writer, parameters, relInstance.Target, tracker);
                            WriteRelationshipObjectElement(writer, parameters, relInstance, (ICCLRelationshipInstance)element.m_baseline, tracker, true);
                        }
                        else {
                            ICCLInstance copyForSerialization = GetInstanceCopyForSerialization(element);
                            WriteObjectElement(writer, parameters, copyForSerialization, element.m_instance, element.m_baseline, tracker, true);
                            // A New instance carries its relationships, each written after its
                            // other endpoint and marked non-primary. ReadXml attaches these to the
                            // primary, which therefore has to be written first.
                            if (element.m_state == ChangeSetElementState.New) {
                                foreach (ICCLRelationshipInstance relInst in element.m_instance.GetRelationshipInstances()) {
                                    if (element.m_instance == relInst.Target) {
                                        WriteRelationshipEndpoint(writer, parameters, relInst.Source, tracker);
                                    }
                                    else {
                                        WriteRelationshipEndpoint(writer, parameters, relInst.Target, tracker);
                                    }
                                    // The live relationship stands in as its own baseline, so with
                                    // baselines on two objects are written, as ReadXml expects.
                                    WriteRelationshipObjectElement(writer, parameters, relInst, relInst, tracker, false);
                                }
                            }
                        }
                        writer.WriteEndElement(); // ChangeSetElement
                    }
                }
                writer.WriteEndElement(); // ChangeSetCollection
                writer.WriteEndElement(); // ChangeSet
            }
            finally {
                if (null != oldBehavior) {
                    NamedValueAccessor<CCLInstanceSerializationBehaviorsAccessor, CCLInstanceSerializationBehaviors>.SetIn(parameters, oldBehavior);
                }
                else {
                    NamedValueAccessor<CCLInstanceSerializationBehaviorsAccessor, CCLInstanceSerializationBehaviors>.RemoveFrom(parameters);
                }
            }
        }
        private void WriteObjectElement(XmlWriter writer, IExtendedParameters parameters, ICCLInstance instanceToSerialize, ICCLInstance originalInstance, ICCLInstance baselineInstance, ProcessedInstanceTracker tracker, bool isPrimary) {
            writer.WriteStartElement(s_XmlElementNameObject);
            WriteCommonObject(writer, parameters, instanceToSerialize, originalInstance, baselineInstance, tracker, isPrimary);
            writer.WriteEndElement(); // Object
        }
        private void WriteRelationshipEndpoint(XmlWriter writer, IExtendedParameters parameters, ICCLInstance endpoint, ProcessedInstanceTracker tracker) {
            ChangeSetElement endpointElement = GetChangeSetElement(endpoint);
            System.Diagnostics.Debug.Assert(endpointElement != null, "IsModified relationship-endpoint was null.");
            if (endpointElement != null) {
                // Only endpoints that are themselves changed and not yet written are written here.
                // For other endpoints the reader keeps the endpoint deserialized inside the
                // relationship.
                if ((endpointElement.m_state != ChangeSetElementState.Existing) 
                    && !tracker.IsProcessed(endpoint)
                    ) {
                    WriteObjectElement(writer, parameters, GetInstanceCopyForSerialization(endpointElement), endpoint, endpointElement.m_baseline, tracker, false);
                }
            }
        }
        private void WriteRelationshipObjectElement(XmlWriter writer, IExtendedParameters parameters, ICCLRelationshipInstance instanceToSerialize, ICCLRelationshipInstance baselineInstance, ProcessedInstanceTracker tracker, bool isPrimary) {
            writer.WriteStartElement(s_XmlElementNameRelationshipObject);

            Boolean firstTime;
            // GetId also numbers endpoints not tracked here, so every endpoint has an id to
            // reference.
            writer.WriteAttributeString(s_XmlAttributeSource, m_objectIDGenerator.GetId(instanceToSerialize.Source, out firstTime).ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(s_XmlAttributeTarget, m_objectIDGenerator.GetId(instanceToSerialize.Target, out firstTime).ToString(CultureInfo.InvariantCulture));

            WriteCommonObject(writer, parameters, instanceToSerialize, instanceToSerialize, baselineInstance, tracker, isPrimary);

            writer.WriteEndElement(); // RelationshipObject
        }

        private void WriteCommonObject(XmlWriter writer, IExtendedParameters parameters, ICCLInstance instanceToSerialize, ICCLInstance originalInstance, ICCLInstance baselineInstance, ProcessedInstanceTracker tracker, bool isPrimary) {
            Boolean firstTime;
            // The id is that of the tracked instance, not of the serialization copy, so the copy
            // and all later references share one id.
            writer.WriteAttributeString(s_XmlAttributeID, m_objectIDGenerator.GetId(originalInstance, out firstTime).ToString(CultureInfo.InvariantCulture));

            if (isPrimary) {
                writer.WriteAttributeString(s_XmlAttributePrimary, "1");
            }

            // Once processed, only the attributes are written and the element stays empty;
            // ReadObjectElement then reuses the object it mapped for that id.
            if (!tracker.IsProcessed(originalInstance)) {
                DynamicXmlSerializer.Serialize(writer, parameters, instanceToSerialize);
                // The baseline follows the instance inside the same element. ReadXml reads a
                // second object exactly when its baselines flag is on.
                if (BaselinesEnabled && (null != baselineInstance)) {
                    DynamicXmlSerializer.Serialize(writer, parameters, baselineInstance);
                }
                tracker.MarkProcessed(originalInstance);
            }
        }

        private static ICCLInstance GetInstanceCopyForSerialization(ChangeSetElement element) {
            // New elements are written live and whole. Deleted ones are written as a fresh
            // instance of the same class holding only the InstanceId. Modified ones are written as
            // a fresh instance holding only the changed top-level properties plus all extended
            // data.
            ICCLInstance instanceToSerialize = null;
            if (element.m_state == ChangeSetElementState.New) { // Not making a copy reduces the data - since we were probably just sent the data
                instanceToSerialize = element.m_instance;
            }
            else if (element.m_state == ChangeSetElementState.Deleted) {
                // Make a clean copy that only has the InstanceId (since deleting data via ChangeSet will only need id else it needs the schema)
                instanceToSerialize = element.m_instance.ClassDefinition.CreateInstance();
                instanceToSerialize.InstanceId = element.m_instance.InstanceId;
            }
            else { // Modified State
                instanceToSerialize = element.m_instance.ClassDefinition.CreateInstance();
                // Copies only the accessors from GetPropertyAccessors, so unchanged values are
                // left out.
                CCLInstanceHelper.CopyInstanceData(element.m_instance, instanceToSerialize, GetPropertyAccessors(element));

                // Copy Extended data
                foreach (string key in element.m_instance.ExtendedData.Keys) {
                    instanceToSerialize.ExtendedDataValueSetter.Add(key, element.m_instance.ExtendedData[key]);
                }
            }
            return instanceToSerialize;
        }
        /// <summary>
        /// ReadXml for the ChangeSet - without baselines.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="parameters"></param>
        public void ReadXml(XmlReader reader, IExtendedParameters parameters) {
            if (m_disposed) {
                throw new System.ObjectDisposedException("ChangeSet");
            }
            if (null == reader) {
                throw ThrowingPolicy.Apply(new ArgumentNullException("reader"));
            }

            if (!reader.IsStartElement(s_XmlElementNameChangeSet, s_XmlNamespace)) {
                throw ThrowingPolicy.Apply(new RENRALIO.Serialization.XmlFormatError(String.Format(CultureInfo.InvariantCulture, "Expected to find element '{0}'. ", s_XmlElementNameChangeSet), reader));
            }
            string changeSetIdAttribute = reader.GetAttribute(s_XmlAttributeID);
            if (changeSetIdAttribute != null) {
                // A deserialized set takes the id of the set it was written from; without the
                // attribute it keeps its own.
                m_changeSetId = changeSetIdAttribute;
            }

            string baselinesAtt = reader.GetAttribute(s_XmlAttributeBaselinesEnabled);
            if (!String.IsNullOrEmpty(baselinesAtt)) {
                // Overwrites this set's flag, which then decides whether baselines are read below
                // and whether later Add calls clone.
                if (!Boolean.TryParse(baselinesAtt, out m_baselinesEnabled)) {
                    throw ThrowingPolicy.Apply(new RENRALIO.Serialization.XmlFormatError(String.Format(CultureInfo.InvariantCulture, "Unable to parse the '{0}' attribute whose string value is '{1}'.", s_XmlAttributeBaselinesEnabled, baselinesAtt), reader));
                }
            }
            // An empty root element, whether self-closed or a start tag followed directly by its
            // end tag, leaves the set unchanged with the root consumed. Reading never clears
            // elements already in this set.
            if (CheckIsEmptyElementAndReadStart(reader, s_XmlElementNameChangeSet)) {
                return;
            }

            if (!reader.IsStartElement(s_XmlElementNameCollection, s_XmlNamespace)) {
                throw ThrowingPolicy.Apply(new RENRALIO.Serialization.XmlFormatError(String.Format(CultureInfo.InvariantCulture, "Expected to find element '{0}'. ", s_XmlElementNameCollection), reader));
            }

            if (CheckIsEmptyElementAndReadStart(reader, s_XmlElementNameCollection)) {
                reader.ReadEndElement(); // ChangeSet End Element
                reader.MoveToContent();
                return;
            }

            // Maps serialized ids to the instance and baseline read for them, so every later
            // reference to the same id, as object or as relationship endpoint, gets the same
            // objects. These ids belong to the writing set; this set numbers the instances afresh
            // when they are added.
            Dictionary<string, KeyValuePair<ICCLInstance, ICCLInstance>> idMapper = new Dictionary<string, KeyValuePair<ICCLInstance, ICCLInstance>>();
            while (reader.IsStartElement()) {
                if (reader.Name != s_XmlElementNameChangeSetElement) {
                    throw ThrowingPolicy.Apply(new RENRALIO.Serialization.XmlFormatError(String.Format(CultureInfo.InvariantCulture, "Expected to find element '{0}'. ", s_XmlElementNameChangeSetElement), reader));
                }
                string stateAttribString = reader.GetAttribute(s_XmlAttributeState);
                if (null == stateAttribString) {
                    throw ThrowingPolicy.Apply(new RENRALIO.Serialization.XmlFormatError(s_XmlElementNameChangeSetElement + " does not contain " + s_XmlAttributeState + " attribute", reader));
                }

                ChangeSetElementState state = (ChangeSetElementState)System.Enum.Parse(typeof(ChangeSetElementState), stateAttribString);

                // Read ChangeSetElement as a starting element
                XmlHelper.ReadStartElement(reader);

                // For ChangedProperties, load the list and skip to the end of the element
                IList<string> changedProperties = new List<string>();
                if (reader.Name == s_XmlElementNameChangedProperties) {
                    if (!CheckIsEmptyElementAndReadStart(reader, s_XmlElementNameChangedProperties)) {
                        while (reader.IsStartElement()) {
                            string prop = reader.GetAttribute(s_XmlAttributeAccessor);
                            if (prop != null) {
                                changedProperties.Add(prop);
                            }
                            reader.Skip();
                        }
                        reader.ReadEndElement(); // ChangedProperties End Element
                    }
                    reader.MoveToContent();
                }
                ICCLInstance primaryInstance = null;
                ICCLInstance baselinePrimaryInstance = null;

                // ObjectCollection is inside the Element
                while (reader.IsStartElement()) {
                    ICCLInstance instance = null;
                    ICCLInstance baselineInstance = null;
                    Boolean isPrimary = false;
                    if (reader.Name == s_XmlElementNameObject) {
                        instance = ReadObjectElement(reader, idMapper, BaselinesEnabled, out baselineInstance, out isPrimary, parameters);
                    }
                    else if (reader.Name == s_XmlElementNameRelationshipObject) {
                        ICCLRelationshipInstance baselineRelationshipInstance = null;
                        ICCLRelationshipInstance relInstance = ReadRelationshipObjectElement(reader, idMapper, BaselinesEnabled, out baselineRelationshipInstance, out isPrimary, parameters);
                        instance = relInstance;
                        baselineInstance = baselineRelationshipInstance;

                        // A non-primary relationship belongs to the primary of this element, which
                        // must have been read before it. The relationship is attached to the
                        // primary's relationships, and its baseline to the primary's baseline,
                        // with no duplicates.
                        if (!isPrimary) {
                            ICCLRelationshipInstanceCollection primaryRelationships = primaryInstance.GetRelationshipInstances();
                            if (!primaryRelationships.Contains(relInstance)) {
                                primaryRelationships.Add(relInstance);
                            }
                            if (baselineInstance != null && baselinePrimaryInstance != null) {
                                ICCLRelationshipInstanceCollection baselinePrimaryRelationships = baselinePrimaryInstance.GetRelationshipInstances();
                                if (!baselinePrimaryRelationships.Contains(baselineRelationshipInstance)) {
                                    baselinePrimaryRelationships.Add(baselineRelationshipInstance);
                                }
                            }
                        }
                    }
                    else {
                        // Unknown child elements are skipped.
                        reader.Skip();
                        reader.MoveToContent();
                    }

                    // If primary, ICCLInstance always comes first
                    if (isPrimary) {
                        // A later primary in the same element replaces this one.
                        primaryInstance = instance;
                        baselinePrimaryInstance = baselineInstance;
                    }
                }

                if (null == primaryInstance) {
                    throw ThrowingPolicy.Apply(new RENRALIO.Serialization.XmlFormatError("No primary instance declared.", reader));
                }

                // Also rejects an instance that an earlier element already made primary, since the
                // id map returns the same object for the same id. The read baseline is used as is,
                // without cloning.
                if (InChangeSet(primaryInstance)) {
                    throw ThrowingPolicy.Apply(new RENRALIO.Serialization.XmlFormatError("Instance already deserialized as a primary element", reader));
                }

                // Add to changeset (Runtime behavior of HATObject prevents InstanceId Collisions)
                Add(primaryInstance, baselinePrimaryInstance, state, false);

                // Changed properties are rebuilt through the instance indexer by accessor, only
                // for Modified, matching what WriteXml writes.
                if ((state == ChangeSetElementState.Modified) && (changedProperties != null)) {
                    ChangeSetElement elem = GetChangeSetElement(primaryInstance);
                    foreach (String prop in changedProperties) {
                        elem.AddChangedProperty(primaryInstance[prop]);
                    }
                }
                reader.ReadEndElement(); // ChangeSetElement end element
                reader.MoveToContent();
            }

            reader.ReadEndElement(); // ChangeSetCollection End Element
            reader.MoveToContent();
            reader.ReadEndElement(); // ChangeSet End Element
        }

        private static ICCLInstance ReadObjectElement(XmlReader reader, Dictionary<string, KeyValuePair<ICCLInstance, ICCLInstance>> mapper, Boolean baselinesEnabled, out ICCLInstance baselineInstance, out Boolean isPrimary, IExtendedParameters parameters) {
            ICCLInstance instance = null;

            string idAttribString = reader.GetAttribute(s_XmlAttributeID);
            if (null == idAttribString) {
                throw ThrowingPolicy.Apply(new RENRALIO.Serialization.XmlFormatError("Object element is missing ID attribute", reader));
            }

            if (reader.GetAttribute(s_XmlAttributePrimary) != null) {
                isPrimary = true;
            }
            else {
                isPrimary = false;
            }
            baselineInstance = null;
            // An id seen before means the element carries no data to read. It is skipped and the
            // mapped object reused.
            if (mapper.ContainsKey(idAttribString)) {
                KeyValuePair<ICCLInstance, ICCLInstance> pair = mapper[idAttribString];
                instance = pair.Key;
                baselineInstance = pair.Value;
                reader.Skip();
            }
            else {
                XmlHelper.ReadStartElement(reader);
                instance = (ICCLInstance)DynamicXmlSerializer.Deserialize(reader, parameters);
                // The baseline is the second serialized object, read only with baselines on.
                if (baselinesEnabled) {
                    baselineInstance = (ICCLInstance)DynamicXmlSerializer.Deserialize(reader, parameters);
                }
                mapper[idAttribString] = new KeyValuePair<ICCLInstance, ICCLInstance>(instance, baselineInstance);
                reader.ReadEndElement(); // Object End Element
            }

            // Position Reader to next element, or end element
            reader.MoveToContent();
            return instance;
        }

        private static ICCLRelationshipInstance ReadRelationshipObjectElement(XmlReader reader, Dictionary<string, KeyValuePair<ICCLInstance, ICCLInstance>> mapper, Boolean baselinesEnabled, out ICCLRelationshipInstance baselineRelInstance, out Boolean isPrimary, IExtendedParameters parameters) {
            ICCLRelationshipInstance instance = null;
            baselineRelInstance = null;

            string idAttribString = reader.GetAttribute(s_XmlAttributeID);
            if (null == idAttribString) {
                throw ThrowingPolicy.Apply(new RENRALIO.Serialization.XmlFormatError("Object element is missing ID attribute", reader));
            }

            if (reader.GetAttribute(s_XmlAttributePrimary) != null) {
                isPrimary = true;
            }
            else {
                isPrimary = false;
            }

            // Source and target ids are required even when the relationship itself was already
            // read.
            string sourceAttribString = reader.GetAttribute(s_XmlAttributeSource);
            if (null == sourceAttribString) {
                throw ThrowingPolicy.Apply(new RENRALIO.Serialization.XmlFormatError("Relationship object element is missing source attribute", reader));
            }
            string targetAttribString = reader.GetAttribute(s_XmlAttributeTarget);
            if (null == targetAttribString) {
                throw ThrowingPolicy.Apply(new RENRALIO.Serialization.XmlFormatError("Relationship object element is missing target attribute", reader));
            }

            // Check for existing instance
            if (mapper.ContainsKey(idAttribString)) {
                KeyValuePair<ICCLInstance, ICCLInstance> pair = mapper[idAttribString];
                instance = (ICCLRelationshipInstance)pair.Key;
                baselineRelInstance = (ICCLRelationshipInstance)pair.Value;
                reader.Skip();
            }
            else {
                XmlHelper.ReadStartElement(reader);
                instance = (ICCLRelationshipInstance)DynamicXmlSerializer.Deserialize(reader, parameters);
                if (baselinesEnabled) {
                    baselineRelInstance = (ICCLRelationshipInstance)DynamicXmlSerializer.Deserialize(reader, parameters);
                }
                // Store ICCLRelationshipInstance into mapper (avoid future Skip())
                mapper[idAttribString] = new KeyValuePair<ICCLInstance, ICCLInstance>(instance, baselineRelInstance);
                reader.ReadEndElement(); // RelationshipObject End Element

                // Ensure Source/Target are only set for proposed and baseline relationship instances in the same way as existing changeset instances logic but:
                // Not to call SetRelationshipOneEndPointInstances(relInstance) because adding/removing occurs via delayed instantiation
                //   which would cause problems with inadvertent instantiation of partners
                if (mapper.ContainsKey(sourceAttribString)) {
                    KeyValuePair<ICCLInstance, ICCLInstance> pair = mapper[sourceAttribString];
                    instance.Source = pair.Key;
                    if (null != baselineRelInstance) {
                        baselineRelInstance.Source = pair.Value;
                    }
                }
                else if (baselineRelInstance == null) {
                    mapper[sourceAttribString] = new KeyValuePair<ICCLInstance, ICCLInstance>(instance.Source, null);
                }
                else {
                    mapper[sourceAttribString] = new KeyValuePair<ICCLInstance, ICCLInstance>(instance.Source, baselineRelInstance.Source);
                }

                if (mapper.ContainsKey(targetAttribString)) {
                    KeyValuePair<ICCLInstance, ICCLInstance> pair = mapper[targetAttribString];
                    instance.Target = pair.Key;
                    if (null != baselineRelInstance) {
                        baselineRelInstance.Target = pair.Value;
                    }
                }
                else if (baselineRelInstance == null) {
                    mapper[targetAttribString] = new KeyValuePair<ICCLInstance, ICCLInstance>(instance.Target, null);
                }
                else {
                    mapper[targetAttribString] = new KeyValuePair<ICCLInstance, ICCLInstance>(instance.Target, baselineRelInstance.Target);
                }

                // Add in primary if it can be found
                if (isPrimary) {
                    SetRelationshipOneEndPointInstances(instance);
                    if (baselineRelInstance != null) {
                        SetRelationshipOneEndPointInstances(baselineRelInstance);
                    }
                }
            }

            // Position Reader to next element, or end element
            reader.MoveToContent();
            return instance;
        }
        /// <summary>
        /// Adds the relationship to each endpoint's collection unless it is already there, so
        /// repeated calls add nothing.
        /// </summary>
        private static void SetRelationshipOneEndPointInstances(ICCLRelationshipInstance relationshipInstance) {
            if (!relationshipInstance.Source.GetRelationshipInstances().Contains(relationshipInstance)) {
                relationshipInstance.Source.GetRelationshipInstances().Add(relationshipInstance);
            }
            if (!relationshipInstance.Target.GetRelationshipInstances().Contains(relationshipInstance)) {
                relationshipInstance.Target.GetRelationshipInstances().Add(relationshipInstance);
            }
        }

        /// <summary>
        /// Returns true after consuming an element with no content, whether self-closed or with an
        /// immediate end tag. Otherwise the start tag is consumed and the reader sits on the first
        /// content node.
        /// </summary>
        private static Boolean CheckIsEmptyElementAndReadStart(XmlReader reader, string XmlElementName) {
            if (reader.IsEmptyElement) {
                reader.Skip();
                return true;
            }
            reader.ReadStartElement();
            reader.MoveToContent();
            if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == XmlElementName) {
                reader.ReadEndElement();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reduces each changed value to the accessor copied into the serialization copy. Walking
        /// up from the value to the instance, the outermost array on the way wins. A change inside
        /// any element of an array yields the array's accessor, and two changes in the same array
        /// give one accessor. Every container between value and instance must be a property value,
        /// or the cast throws.
        /// </summary>
        private static IEnumerable<string> GetPropertyAccessors(ChangeSetElement element) {
            List<string> accessors = new List<string>();

            foreach (IECPropertyValue pv in element.ChangedProperties) {
                string pvAccessString = pv.AccessString;
                ICCLUnitContainer container = pv.Container;
                while (container != element.m_instance) {
                    IECArrayValue av = container as IECArrayValue;
                    if (av != null) {
                        pvAccessString = av.AccessString;
                    }
                    container = ((IECPropertyValue)container).Container;
                }

                if (!accessors.Contains(pvAccessString)) {
                    accessors.Add(pvAccessString);
                }
            }
            return accessors;
        }
        #endregion

        #region Private 
        /// <summary>
        /// RelationshipChangeStack - the ChangeSetElement needs to be able to undo add/remove release operations, this contains the stack data.
        /// pop -> undo last operation
        /// Add -> release before instance goes back to database
        /// Remove -> add back before instance goes back to database.
        /// </summary>
        private class RelationshipChangeType {
            /// <summary>
            /// Added entries are undone by removing the relationship, Deleted entries by adding it
            /// back.
            /// </summary>
            public enum ChangeType { Added, Deleted };
            public ChangeSetElement element;
            public ChangeType changeType;
        }
        /// <summary>
        /// Initialized with the type, before LoggerInstance can first lock on it.
        /// </summary>
        private static object s_logSyncRoot = new object();
        private static List<IECPropertyValue> s_emptyPropertyValueList = new List<IECPropertyValue>();

        #endregion
    }
}
#endregion
