using System;
using System.Collections.Generic;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC;
using RENRALIO.EC.Persistence;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Logging;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Generates "Instance or Relationship Changed" events thrown by a backing repository connection.
    /// </summary>
    /// <remarks>Caches events up to a threshold and when invoked throws the CacheFlush method throws once per flush.</remarks>
    /// <threadsafety>Not threadsafe</threadsafety>
    public class InstanceChangeEventManager
    {
        /// <summary>
        /// Sentinel for MaxChangesCount. Only exactly -1 disables the size check; any other
        /// negative value is below every count, so it flushes after every change.
        /// </summary>
        private const int UNLIMITED_CACHE_SIZE = -1;

        private RepositoryConnection m_connection;
        private InstanceChangeEventOptions m_instanceChangeEventOptions;
        private ILogger m_logger;
        private string m_objectNameForLogger;
        private static ILogger s_emptyLogger = new EmptyLogger();
        private SEVERITY m_loggingSeverity = SEVERITY.SEV_DEVELOPERDEBUG;

        /// <summary>
        /// A later change whose record yields the same key replaces the earlier one, so only the
        /// latest record per key survives until the next flush.
        /// </summary>
        private Dictionary<string, InstanceChangeRecord> m_instanceChanges; //!< key is InstanceId, PropertyName, PropertyIndex
        /// <summary>
        /// Unlike instance changes, every relationship change is appended, so repeated changes to
        /// one relationship all reach listeners.
        /// </summary>
        private List<RelationshipChangeRecord> m_relationshipChanges;

        private int m_maxChangesCount;
        private bool m_suppressEventTrigger = false;

        /// <summary>
        /// The constructor for this type of object.
        /// </summary>
        /// <param name="connection">The connection to the FlowSolve Core.</param>
        public InstanceChangeEventManager(RepositoryConnection connection)
            : this(connection, s_emptyLogger)
        {
        }

        /// <summary>
        /// The constructor for this type of object.
        /// </summary>
        /// <param name="connection">The connection to the FlowSolve Core.</param>
        /// <param name="logger">The logging utility to use.</param>
        [CLSCompliant(false)]
        public InstanceChangeEventManager(RepositoryConnection connection, ILogger logger)
        {
            // Null is not rejected here, but the log call below calls connection.ToString(), so a
            // null connection ends in a NullReferenceException.
            this.m_connection = connection;
            this.m_logger = logger;

            m_instanceChanges = new Dictionary<string, InstanceChangeRecord>();

            m_relationshipChanges = new List<RelationshipChangeRecord>();
            m_maxChangesCount = UNLIMITED_CACHE_SIZE;
            m_objectNameForLogger = GetType().Name;

            // The log string is always built, even when the logger ignores this severity.
            m_logger.message(this.m_loggingSeverity, m_objectNameForLogger + ": " + m_objectNameForLogger + " was created for connection: " + connection.ToString());
        }

        /// <summary>
        /// Get the current instance change event options.
        /// </summary>
        public virtual InstanceChangeEventOptions CurrentInstanceChangeEventOptions
        {
            get
            {
                // Returns null without a connection. Every On* method dereferences the result
                // straight away, so they cannot run without a connection.
                if (null == m_connection)
                {
                    return null;
                }
                // Options are read from the connection once and then cached for the life of this
                // manager. Later changes to the stored options are not seen.
                if (null == m_instanceChangeEventOptions)
                {
                    m_instanceChangeEventOptions = InstanceChangeEventOptions.GetInstanceChangeEventOptions(m_connection);
                }
                return m_instanceChangeEventOptions;
            }
        }

        /// <summary>
        /// Sets the maximum number of changes to cache before triggering a CacheFlushed event. -1 is unlimited cache size.
        /// </summary>
        public int MaxChangesCount { get { return this.m_maxChangesCount; } set { this.m_maxChangesCount = value; } }

        /// <summary>
        /// Whether or not to suppress triggering events for cache flushes.
        /// </summary>
        public bool SuppressEventTrigger { get { return this.m_suppressEventTrigger; } set { this.m_suppressEventTrigger = value; } }

        /// <summary>
        /// The Logging severity for messages sent to the Logger.
        /// </summary>
        [CLSCompliant(false)]
        public SEVERITY LoggingSeverity { get { return m_loggingSeverity; } set { m_loggingSeverity = value; } }

        /// <summary>
        /// Erases the instance and relationship change caches.
        /// </summary>
        public virtual void Clear()
        {
            // Drops pending records without notifying listeners. Use TriggerInstanceChangedEvent
            // first if listeners must see them.
            m_instanceChanges.Clear();
            m_relationshipChanges.Clear();

            m_logger.message(this.m_loggingSeverity, m_objectNameForLogger + ": all cached records were cleared.");
            return;
        }

        /// <summary>
        /// Caches Instance changed events.
        /// </summary>
        /// <param name="instance">The Instance coming from the repository.</param>
        /// <param name="propertyDifferences">The what, who, and how of the change.</param>
        /// <param name="changeAction">The type of change that resulted from the change.</param>
        public virtual void OnInstanceChanged(ICCLInstance instance, IList<PropertyValueDifference> propertyDifferences, ChangeSetElementState changeAction)
        {
            OnInstanceChanged(instance, propertyDifferences, changeAction, ChangeClassification.Do);
            return;
        }

        /// <summary>
        /// Caches Instance changed events.
        /// </summary>
        /// <param name="instance">The Instance coming from the repository.</param>
        /// <param name="propertyDifferences">The what, who, and how of the change.</param>
        /// <param name="changeAction">The type of change that resulted from the change.</param>
        /// <param name="changeClassification">The classification of change (Do, Redo, Undo, Load)</param>
        public virtual void OnInstanceChanged(ICCLInstance instance, IList<PropertyValueDifference> propertyDifferences, ChangeSetElementState changeAction, ChangeClassification changeClassification)
        {
            if (null == instance)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException(@"instance"));
            }

            // When listening is off, nothing is cached and the size check is skipped.
            if (!this.CurrentInstanceChangeEventOptions.ListenToInstanceChangeEvents)
            {
                return;
            }

            m_logger.message(this.m_loggingSeverity, m_objectNameForLogger + ".OnInstanceChanged: An InstanceChangedRecord is being added to the cache.");

            InstanceChangeRecord changeRecord = null;
            // A full instance is kept only when options ask for it and the instance still exists.
            // Deleted instances are recorded by class and id.
            if (this.CurrentInstanceChangeEventOptions.IncludeInstanceInEvents && (changeAction != ChangeSetElementState.Deleted))
            {
                changeRecord = new InstanceChangeRecord(changeAction, instance.InstanceId, instance, propertyDifferences);
            }
            else
            {
                changeRecord = new InstanceChangeRecord(changeAction, instance.ClassDefinition, instance.InstanceId, propertyDifferences);
                // Set on every record built by this branch, including non-deleted changes when
                // IncludeInstanceInEvents is off.
                changeRecord.DeletedInstance = instance;
            }

            // The record's ToString() is the cache key, so de-duplication depends on that format.
            string instanceChangeKey = changeRecord.ToString();

            //< cache up to all the changes. key is the same so no permanant capture of multiple versions
            m_instanceChanges[instanceChangeKey] = changeRecord;

            // May flush the whole cache. A classification other than Do throws once the limit is
            // reached, after this record is already cached.
            this.CheckForMaxChangesCount(changeClassification);
        }

        /// <summary>
        /// Caches Instance deleted events.
        /// </summary>
        /// <param name="instanceId">The InstanceId of the deleted Instance.</param>
        /// <param name="ccLan">The CCLan of the class of the deleted Instance.</param>
        public virtual void OnInstanceDeleted(string instanceId, ICCLan ccLan)
        {
            // Takes an id and class instead of an instance, so it works after the instance is
            // gone. instanceId is not checked for null.
            if (!this.CurrentInstanceChangeEventOptions.ListenToInstanceChangeEvents)
            {
                return;
            }

            // The property differences are null. Listeners must expect no differences on these
            // delete records.
            InstanceChangeRecord changeRecord = new InstanceChangeRecord(ChangeSetElementState.Deleted, ccLan, instanceId, null);

            string instanceChangeKey = changeRecord.ToString();

            //< cache up to all the changes. key is the same so no permanant capture of multiple versions
            m_instanceChanges[instanceChangeKey] = changeRecord;

            // Always counted as Do, so reaching the limit here flushes normally.
            CheckForMaxChangesCount(ChangeClassification.Do);
        }

        /// <summary>
        /// Invoke the InstanceChangePreview event.
        /// </summary>
        /// <param name="instance">The Instance coming from the repository.</param>
        /// <param name="changeAction">The type of change that resulted from the change.</param>            
        public virtual InstanceChangePreviewEventArguments OnInstanceChangePreview(ICCLInstance instance, ChangeSetElementState changeAction)
        {
            if (instance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException(@"instance"));
            }

            // Returns null when previews are off. Callers must treat null as "no listener
            // opinion".
            if (!this.CurrentInstanceChangeEventOptions.ListenToInstanceChangePreviewEvents)
            {
                return null;
            }

            m_logger.message(this.m_loggingSeverity, m_objectNameForLogger + ".OnInstanceChangePreview: An InstanceChangedRecord is being previewed by listeners.");            
                 
            InstanceChangeRecord changeRecord = null;
            if (this.CurrentInstanceChangeEventOptions.IncludeInstanceInEvents && (changeAction != ChangeSetElementState.Deleted))
            {
                // Previews carry no property differences, unlike the records cached by
                // OnInstanceChanged.
                changeRecord = new InstanceChangeRecord(changeAction, instance.InstanceId, instance);
            }
            else
            {
                changeRecord = new InstanceChangeRecord(changeAction, instance.ClassDefinition, instance.InstanceId);
            }

            // invoke the event and get the resulting changes the caller has configured
            return this.TriggerChangeEventPreview(ChangeClassification.Do, changeRecord, null);
        }

        /// <summary>
        /// Invoke the InstanceChanging event
        /// </summary>
        /// <param name="previousInstance">The previous version of this instance (only applies to ChangeSetElementState.Modified case).</param>
        /// <param name="newInstance">The new version of this instance usually.</param>
        /// <param name="changeAction">The type of change that resulted from the change.</param>
        /// <returns>The arguments of the InstanceChanging event that was fired.</returns>
        public virtual InstanceChangingEventArguments OnInstanceChanging(ICCLInstance previousInstance, ICCLInstance newInstance, ChangeSetElementState changeAction)
        {
            // Arguments are checked only when changing events are enabled. When they are off, null
            // inputs pass silently.
            if (!this.CurrentInstanceChangeEventOptions.ListenToInstanceChangingEvents)
            {
                return null;
            }
            // Checks that the instance each state needs is present before it is dereferenced
            // below. Other states are not checked here.
            switch (changeAction)
            {
                case ChangeSetElementState.Deleted:
                    if (previousInstance == null)
                    {
                        throw ThrowingPolicy.Apply(new ArgumentNullException("previousInstance"));
                    }
                    break;
                case ChangeSetElementState.New:
                    if (newInstance == null)
                    {
                        throw ThrowingPolicy.Apply(new ArgumentNullException("newInstance"));
                    }
                    break;
                case ChangeSetElementState.Modified:
                    if (previousInstance == null)
                    {
                        throw ThrowingPolicy.Apply(new ArgumentNullException("previousInstance"));
                    }
                    if (newInstance == null)
                    {
                        throw ThrowingPolicy.Apply(new ArgumentNullException("newInstance"));
                    }
                    break;
            }
            m_logger.message(this.m_loggingSeverity, m_objectNameForLogger + ".OnInstanceChanging: InstanceChangingEvent is being triggered for listeners.");

            InstanceChangeRecord changeRecord = null;
            if (this.CurrentInstanceChangeEventOptions.IncludeInstanceInEvents && (changeAction != ChangeSetElementState.Deleted))
            {
                // Reached only for New or Modified, where newInstance was checked above.
                changeRecord = new InstanceChangeRecord(changeAction, newInstance.InstanceId, newInstance);
            }
            else
            {
                // A delete normally has no new instance, so the previous one supplies the class
                // and id.
                ICCLInstance recordInstance = (changeAction == ChangeSetElementState.Deleted && newInstance == null) ? previousInstance : newInstance;
                changeRecord = new InstanceChangeRecord(changeAction, recordInstance.ClassDefinition, recordInstance.InstanceId);
            }

            // invoke the event and get the resulting changes the caller has configured
            return this.TriggerChangingEvent(ChangeClassification.Do, changeRecord, null, previousInstance);
        }

        /// <summary>
        /// Invoke the RelationshipChanging event
        /// </summary>
        /// <param name="previousRelationshipInstance">The previous version of this relationship instance (only applies to ChangeSetElementState.Modified case).</param>
        /// <param name="newRelationshipInstance">The new version of this relationship instance usually.</param>
        /// <param name="changeAction">The type of change that resulted from the change.</param>
        public virtual InstanceChangingEventArguments OnRelationshipChanging(ICCLRelationshipInstance previousRelationshipInstance, ICCLRelationshipInstance newRelationshipInstance, ChangeSetElementState changeAction)
        {
            
            // The same option as OnInstanceChanging, so both instance and relationship changing
            // events share one switch.
            if (!this.CurrentInstanceChangeEventOptions.ListenToInstanceChangingEvents)
            {
                return null;
            }

            switch (changeAction)
            {
                case ChangeSetElementState.Deleted:
                    if (previousRelationshipInstance == null)
                    {
                        throw ThrowingPolicy.Apply(new ArgumentNullException("previousRelationshipInstance"));
                    }
                    break;
                case ChangeSetElementState.New:
                    if (newRelationshipInstance == null)
                    {
                        throw ThrowingPolicy.Apply(new ArgumentNullException("newRelationshipInstance"));
                    }
                    break;
                case ChangeSetElementState.Modified:
                    if (previousRelationshipInstance == null)
                    {
                        throw ThrowingPolicy.Apply(new ArgumentNullException("previousRelationshipInstance"));
                    }
                    if (newRelationshipInstance == null)
                    {
                        throw ThrowingPolicy.Apply(new ArgumentNullException("newRelationshipInstance"));
                    }
                    break;
            }

            m_logger.message(this.m_loggingSeverity, m_objectNameForLogger + ".OnRelationshipChanging: InstanceChangingEvent is being triggered for listeners.");            

            RelationshipChangeRecord changedRecord = null;
            // Unlike the other methods, the full relationship is kept only for New. Modified is
            // also recorded by ids and classes.
            if (this.CurrentInstanceChangeEventOptions.IncludeInstanceInEvents && (changeAction == ChangeSetElementState.New))
            {
                changedRecord = new RelationshipChangeRecord(changeAction, newRelationshipInstance);
            }
            else
            {
                // For Modified this takes the new relationship's id and class and also the new
                // relationship's endpoints.
                ICCLRelationshipInstance recordRelationship = (changeAction == ChangeSetElementState.Deleted && newRelationshipInstance == null) ? previousRelationshipInstance : newRelationshipInstance;
                ICCLInstance from = recordRelationship.Source;
                ICCLInstance to = recordRelationship.Target;

                // Source and Target are dereferenced without a null check.
                changedRecord = new RelationshipChangeRecord(changeAction, recordRelationship.ClassDefinition as ICCLRelationshipClass, recordRelationship.InstanceId, from.InstanceId, from.ClassDefinition, to.InstanceId, to.ClassDefinition);
            }

            // invoke the event and get the resulting changes the caller has configured
            return this.TriggerChangingEvent(ChangeClassification.Do, null, changedRecord, previousRelationshipInstance);
        }

        /// <summary>
        /// Invoke the RelationshipChangePreview event.
        /// </summary>
        /// <param name="relationshipInstance">The Instance coming from the repository.</param>
        /// <param name="changeAction">The type of change that resulted from the change.</param>            
        public virtual InstanceChangePreviewEventArguments OnRelationshipChangePreview(ICCLRelationshipInstance relationshipInstance, ChangeSetElementState changeAction)
        {            
            if (relationshipInstance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException(@"relationshipInstance"));
            }

            if (!this.CurrentInstanceChangeEventOptions.ListenToInstanceChangePreviewEvents)
            {
                return null;
            }

            m_logger.message(this.m_loggingSeverity, m_objectNameForLogger + ".OnRelationshipChangePreview: RelationshipChangeRecord is being previewed by listeners");

            RelationshipChangeRecord changeRecord = null;
            if (this.CurrentInstanceChangeEventOptions.IncludeInstanceInEvents && (changeAction != ChangeSetElementState.Deleted))
            {
                changeRecord = new RelationshipChangeRecord(changeAction, relationshipInstance);
            }
            else
            {
                // Source and Target must be non-null here.
                ICCLInstance from = relationshipInstance.Source;
                ICCLInstance to = relationshipInstance.Target;

                changeRecord = new RelationshipChangeRecord(changeAction, relationshipInstance.ClassDefinition as ICCLRelationshipClass, relationshipInstance.InstanceId, from.InstanceId, from.ClassDefinition, to.InstanceId, to.ClassDefinition);
            }

            // invoke the event and get the resulting changes the caller has configured
            return this.TriggerChangeEventPreview(ChangeClassification.Do, null, changeRecord);
        }

        /// <summary>
        /// Caches Relationship changed events.
        /// </summary>
        /// <param name="relationshipInstance">The Relationship coming from the repository.</param>
        /// <param name="changeAction">The type of change that resulted from the change.</param>
        public virtual void OnRelationshipChanged(ICCLRelationshipInstance relationshipInstance, ChangeSetElementState changeAction)
        {
            OnRelationshipChanged(relationshipInstance, changeAction, ChangeClassification.Do);
            return;
        }

        /// <summary>
        /// Caches Relationship changed events.
        /// </summary>
        /// <param name="relationshipInstance">The Relationship coming from the repository.</param>
        /// <param name="changeAction">The type of change that resulted from the change.</param>
        /// <param name="changeClassification">The classification of change (Do, Redo, Undo, Load)</param>
        public virtual void OnRelationshipChanged(ICCLRelationshipInstance relationshipInstance, ChangeSetElementState changeAction, ChangeClassification changeClassification)
        {
            if (null == relationshipInstance)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException(@"relationshipInstance"));
            }

            if (!this.CurrentInstanceChangeEventOptions.ListenToInstanceChangeEvents)
            {
                return;
            }

            m_logger.message(this.m_loggingSeverity, m_objectNameForLogger + ".OnRelationshipChanged: RelationshipChangeRecord was added to the cache");            

            RelationshipChangeRecord changeRecord = null;
            // Without full instances, records hold ids and classes only.
            if (!this.CurrentInstanceChangeEventOptions.IncludeInstanceInEvents )
            {
                ICCLInstance from = relationshipInstance.Source;
                ICCLInstance to = relationshipInstance.Target;

                changeRecord = new RelationshipChangeRecord(changeAction, relationshipInstance.ClassDefinition as ICCLRelationshipClass, relationshipInstance.InstanceId, from.InstanceId, from.ClassDefinition, to.InstanceId, to.ClassDefinition);
            }
            else if (changeAction == ChangeSetElementState.Deleted)
            {
                ICCLInstance from = relationshipInstance.Source;
                ICCLInstance to = relationshipInstance.Target;

                changeRecord = new RelationshipChangeRecord(changeAction, relationshipInstance, from.InstanceId, from.ClassDefinition, to.InstanceId, to.ClassDefinition);
            }
            else
            {
                changeRecord = new RelationshipChangeRecord(changeAction, relationshipInstance);
            }

            // Appended, so a relationship changed twice before a flush gives two records.
            m_relationshipChanges.Add(changeRecord);

            this.CheckForMaxChangesCount(changeClassification);
        }

        /// <summary>
        /// Caches Relationship changed events.
        /// </summary>
        /// <remarks>Samme rel name and same source and target must be the same rel type or it throws an exception.</remarks>
        /// <param name="previousRelationshipInstance">The old Relationship.</param>
        /// <param name="updatedRelationshipInstance">The new Relationship.</param>
        public virtual void OnRelationshipChanged(ICCLRelationshipInstance previousRelationshipInstance, ICCLRelationshipInstance updatedRelationshipInstance)
        {
            if (previousRelationshipInstance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException(@"previousRelationshipInstance"));
            }

            if (updatedRelationshipInstance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException(@"updatedRelationshipInstance"));
            }

            if (!this.CurrentInstanceChangeEventOptions.ListenToInstanceChangeEvents)
            {
                return;
            }

            m_logger.message(this.m_loggingSeverity, m_objectNameForLogger + ".OnRelationshipChange: RelationshipChangeRecord was added to the cache");

            RelationshipChangeRecord changeRecord = null;

            //---- get the source destination information of the old relationship which is left alone                   
            ICCLInstance from = previousRelationshipInstance.Source;
            // Endpoints come from the previous relationship, while the class and id come from the
            // updated one. The record mixes both versions.
            ICCLInstance to = previousRelationshipInstance.Target;
            // If an endpoint is missing, the change is dropped silently, with no record and no
            // size check.
            if ((null == from) || (null == to))
            {
                return;
            }            
            //---- create the change record

            changeRecord = new RelationshipChangeRecord(ChangeSetElementState.Modified, updatedRelationshipInstance.ClassDefinition as ICCLRelationshipClass, updatedRelationshipInstance.InstanceId, from.InstanceId, from.ClassDefinition, to.InstanceId, to.ClassDefinition);

            m_relationshipChanges.Add(changeRecord);

            this.CheckForMaxChangesCount(ChangeClassification.Do);
        }

        /// <summary>
        /// Checks the m_maxChangesCount to see if it is maxed out and triggers an event if it is.
        /// </summary>
        public virtual void CheckForMaxChangesCount(ChangeClassification changeClassification)
        {
            // With the default -1 the cache grows until TriggerInstanceChangedEvent is called by
            // hand.
            if (UNLIMITED_CACHE_SIZE == this.MaxChangesCount)
            {
                return;
            }

            // Suppression is lifted only for this check. Reaching the limit always flushes, so the
            // cache cannot grow past it, and the caller's setting is restored even if a listener
            // throws.
            bool savedSuppressEventTrigger = this.SuppressEventTrigger;
            try
            {
                this.SuppressEventTrigger = false;

                // Counts instance and relationship records together. For example, with a limit of
                // 100, 60 instance and 40 relationship records trigger a flush. A limit of 0
                // flushes on every change.
                if (this.MaxChangesCount <= (m_instanceChanges.Count + m_relationshipChanges.Count))
                {
                    this.TriggerInstanceChangedEvent(changeClassification);
                }
            }
            finally
            {
                this.SuppressEventTrigger = savedSuppressEventTrigger;
            }

            return;
        }

        /// <summary>
        /// Sets the ResourceChangeType to Deleted on deleted instance records if ListenToResourceChangeEvents is false.
        /// </summary>
        public virtual void CheckForDeletedResources()
        {
            foreach (KeyValuePair<string, InstanceChangeRecord> entry in m_instanceChanges)
            {
                InstanceChangeRecord entryValue = entry.Value;

                if (ChangeSetElementState.Deleted == entryValue.InstanceChangeType)
                {
                    // The option is read for each deleted entry, but it is cached, so the result
                    // is the same for all of them.
                    if (!this.CurrentInstanceChangeEventOptions.ListenToResourceChangeEvents)
                    {
                        // When no one listens to resource events, the resource side of a deleted
                        // instance is marked Deleted too.
                        entryValue.ResourceChangeType = ChangeSetElementState.Deleted;
                    }
                }
            }
        }

        /// <summary>
        /// Triggers the cache flush event for both instance and relationship changes.
        /// </summary>
        public virtual void TriggerInstanceChangedEvent(ChangeClassification changeClassification)
        {
            // When suppressed, records stay cached for a later flush.
            if (this.SuppressEventTrigger)
            {
                return;
            }

            if (ChangeClassification.Do == changeClassification)
            {
                // No event is raised for an empty cache.
                if ((m_instanceChanges.Count <= 0) && (m_relationshipChanges.Count <= 0))
                {
                    return;
                }

                try
                {
                    // Must run before the event so listeners see the resource state.
                    this.CheckForDeletedResources();
                    this.TriggerChangedEvent(changeClassification, m_instanceChanges.Values, m_relationshipChanges);
                }
                finally
                {
                    //< erase the change events so no temporary data remains on the client.
                    m_instanceChanges.Clear();
                    m_relationshipChanges.Clear();
                }
            }
            else
            {
                // Only Do can be flushed. Undo, Redo and Load reach here through
                // CheckForMaxChangesCount once the limit is hit.
                throw ThrowingPolicy.Apply(new ProgrammerException(@"Unsupported event type: " + changeClassification.ToString()));
            }

            return;
        }

        /// <summary>
        /// Trigger the event showing it what changed.
        /// </summary>
        /// <param name="changeClassification">The changeClassification passed along to the instance changed event args to identify the 'cause' of the instance change event.</param>
        /// <param name="instanceChangeRecords">The information about the instances that changed (could be multiple changes to the same instance + namedvalue key).</param>
        /// <param name="relationshipChangeRecords">The information about the relationships that changed (could be multiple changes for the same rel (source, name, target, index) key).</param>
        public virtual void TriggerChangedEvent(ChangeClassification changeClassification, ICollection<InstanceChangeRecord> instanceChangeRecords, ICollection<RelationshipChangeRecord> relationshipChangeRecords)
        {
            // Guarded because the message builds several strings and counts.
            if (m_logger.isSeverityEnabled(this.m_loggingSeverity))
            {
                m_logger.message(this.m_loggingSeverity, @"FSInstanceChangeEventManager: Triggering " + changeClassification.ToString() + " event with " + instanceChangeRecords.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + " InstanceChangeRecords and " + relationshipChangeRecords.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + " RelationshipChangeRecords.");
            }

            // The copies are needed because the caller clears the live dictionary and list right
            // after this returns. Without them, listeners holding the arguments would see empty
            // collections.
            IList<InstanceChangeRecord> changeRecords = new List<InstanceChangeRecord>(instanceChangeRecords);
            IList<RelationshipChangeRecord> relationshipChanges = new List<RelationshipChangeRecord>(relationshipChangeRecords);

            InstanceChangedEvent instanceChangedEvent;
            
            instanceChangedEvent = new InstanceChangedEvent(new InstanceChangedEventArguments(m_connection, changeClassification, changeRecords, relationshipChanges), null);
            // Listeners run synchronously on this call.
            instanceChangedEvent.Trigger(false);
                       

            return;
        }

        /// <summary>
        /// Fire the InstanceChanging event
        /// </summary>
        /// <param name="changeClassification">The changeClassification passed along to the instance changed event args to identify the 'cause' of the instance change event.</param>
        /// <param name="instanceChangeRecord">The information about the instance that is changing.</param>
        /// <param name="relationshipChangeRecord">The information about the relationship that is changing.</param>
        /// <param name="previousInstance">The previous state of the instance that is being changed.</param>
        public virtual InstanceChangingEventArguments TriggerChangingEvent(ChangeClassification changeClassification, InstanceChangeRecord instanceChangeRecord, RelationshipChangeRecord relationshipChangeRecord, ICCLInstance previousInstance)
        {
            m_logger.message(this.m_loggingSeverity, m_objectNameForLogger + ": Triggering Instance Changing event");
            
            // The manager fills in only one of the two records. The other is null.
            InstanceChangingEventArguments instanceChangingEventArguments = new InstanceChangingEventArguments(m_connection, changeClassification, instanceChangeRecord, relationshipChangeRecord, previousInstance);
            InstanceChangingEvent instanceChangingEvent = new InstanceChangingEvent(instanceChangingEventArguments, null);
            instanceChangingEvent.Trigger(false);
          
            return instanceChangingEventArguments;
        }

        /// <summary>
        /// Fire the InstanceChangePreviewEvent event.
        /// </summary>
        /// <param name="changeClassification">The changeClassification passed along to the instance changed event args to identify the 'cause' of the instance change event.</param>
        /// <param name="instanceChangeRecord">The change record of the instance to preview.</param>
        /// <param name="relationshipChangeRecord">The change record of the releationship to preview.</param>
        public virtual InstanceChangePreviewEventArguments TriggerChangeEventPreview(ChangeClassification changeClassification, InstanceChangeRecord instanceChangeRecord, RelationshipChangeRecord relationshipChangeRecord)
        {
            if (m_logger.isSeverityEnabled(this.m_loggingSeverity))
            {
                m_logger.message(this.m_loggingSeverity, m_objectNameForLogger + ": Triggering preview of " + changeClassification.ToString() + " instance change event");                
            }

            InstanceChangePreviewEventArguments instanceChangedPreviewEventArguments = new InstanceChangePreviewEventArguments(m_connection, changeClassification, instanceChangeRecord, relationshipChangeRecord);
            InstanceChangePreviewEvent instanceChangePreviewEvent = new InstanceChangePreviewEvent(instanceChangedPreviewEventArguments, null);
            // The arguments object is returned after the listeners run, so the caller sees what
            // they changed.
            instanceChangePreviewEvent.Trigger(false);

            return instanceChangedPreviewEventArguments;
        }

        /// <summary>
        /// Given a collection of instances (with or without modification-tracked property and index changes) produce a suitable collection of property data that can be used to determine, from the point of view of an InstanceChangeEventOption, the property changes to write from a set of instance changed/changing events.
        /// </summary>
        /// <param name="containerOfPropertyValues">Container of property values from which to report a set of removed property values.</param>
        /// <returns>The property value differences, or null if no container was given.</returns>
        /// <remarks>
        /// This is a utility method for implementors of the project change tracking service.
        /// Excludes null values since, being a basis for event arguments, actually writing the null value isn't useful.
        /// </remarks>
        public static IList<PropertyValueDifference> ConstructPropertyValueDifferencesFromPropertyValues(IECNamedValueContainer containerOfPropertyValues)
        {
            // A null container gives null, while an empty container gives an empty list.
            if (null == containerOfPropertyValues)
            {
                return null;
            }

            List<PropertyValueDifference> propertyValueDifferences = new List<PropertyValueDifference>();

            foreach (IECPropertyValue propertyValue in containerOfPropertyValues)
            {
                // Null values are skipped. A container with only null values gives an empty list.
                if (!propertyValue.IsNull)
                {
                    IECProperty property = propertyValue.Property;

                    PropertyValueDifference difference = new PropertyValueDifference();
                    // Only the property name is used, so no index is in the access string.
                    difference.AccessString = property.Name;
                    difference.Before = propertyValue.StringValue;
                    // After is null because each entry reports a value as removed.
                    difference.After = null;

                    propertyValueDifferences.Add(difference);
                }
            }

            return propertyValueDifferences;
        }

    }
}
