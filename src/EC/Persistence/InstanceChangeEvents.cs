using System;
using System.Collections.Generic;
using System.Diagnostics;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;
using RENRALIO.Logging;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Base arguments for "Instances or Relationships Changed" events.
    /// </summary>
    /// <threadsafety>Not threadsafe</threadsafety>
    public class BaseInstanceChangeEventArguments
    {
        private RepositoryConnection m_connection;
        private ChangeClassification m_changeClassification;

        /// <summary>
        /// The constructor for this type of object.
        /// </summary>
        /// <param name="connection">The connection to the FlowSolve Core.</param>
        /// <param name="changeClassification">The changeClassification passed along to the instance changed event args to identify the 'cause' of the instance change event.</param>
        public BaseInstanceChangeEventArguments(RepositoryConnection connection, ChangeClassification changeClassification)
        {
            // A connection is required for all change arguments.
            if (null == connection)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException(@"connection"));
            }

            this.m_connection = connection;
            this.m_changeClassification = changeClassification;
        }

        /// <summary>
        /// The connection to the FlowSolve Core.
        /// </summary>
        public RepositoryConnection Connection { [DebuggerStepThrough] get { return m_connection; } }

        /// <summary>
        /// The changeClassification passed along to the instance changed event args to identify the 'cause' of the instance change event.
        /// </summary>
        public ChangeClassification ChangeClassification { [DebuggerStepThrough] get { return m_changeClassification; } }
    }

    /// <summary>
    /// Arguments for "Instances or Relationships Changed" events.
    /// </summary>
    /// <threadsafety>Not threadsafe</threadsafety>
    public class InstanceChangedEventArguments
    {
        /// <summary>
        /// Duplicates the base class fields instead of inheriting, so this type is not a
        /// BaseInstanceChangeEventArguments.
        /// </summary>
        private RepositoryConnection m_connection;
        private ChangeClassification m_changeClassification;
        private IEnumerable<InstanceChangeRecord> m_instanceChangeRecords;
        private IEnumerable<RelationshipChangeRecord> m_relationshipChangeRecords;

        /// <summary>
        /// Filled only by the constructor that takes instances. The record fields are then null and
        /// records are generated on demand.
        /// </summary>
        private IEnumerable<ICCLInstance> m_changedInstances;
        private IEnumerable<ICCLRelationshipInstance> m_changedRelationshipInstances;
        private ChangeSetElementState m_changeState;

        #region Constructors

        /// <summary>
        /// The constructor for this type of object.
        /// </summary>
        /// <param name="connection">The connection to the FlowSolve Core.</param>
        /// <param name="changeClassification">The changeClassification passed along to the instance changed event args to identify the 'cause' of the instance change event.</param>
        /// <param name="instanceChangeRecords">The instance change records.</param>
        /// <param name="relationshipChangeRecords">The relationship change records.</param>
        public InstanceChangedEventArguments(RepositoryConnection connection, ChangeClassification changeClassification, IEnumerable<InstanceChangeRecord> instanceChangeRecords, IEnumerable<RelationshipChangeRecord> relationshipChangeRecords)
        {
            InitializeFields(connection, changeClassification, instanceChangeRecords, relationshipChangeRecords);
        }

        /// <summary>
        /// The constructor for this type of object.
        /// </summary>
        /// <param name="connection">The connection to the FlowSolve Core.</param>
        /// <param name="changeClassification">The changeClassification passed along to the instance changed event args to identify the 'cause' of the instance change event.</param>
        public InstanceChangedEventArguments(RepositoryConnection connection, ChangeClassification changeClassification)
        {
            // With no records and no instances, both record properties return empty sequences.
            InitializeFields(connection, changeClassification, null, null);
        }

        /// <summary>
        /// The constructor for this type of object.
        /// </summary>
        /// <param name="connection">The connection to the FlowSolve Core.</param>
        /// <param name="changeClassification">The changeClassification passed along to the instance changed event args to identify the 'cause' of the instance changed event args.</param>
        /// <param name="changedInstances">A collection of changed instances (either modified or deleted).</param>
        /// <param name="changedRelationships">A collection of changed relationships (either modified or deleted).</param>
        /// <param name="changeState">The type of change the relationship or instance collection is modified, deleted, created.</param>
        public InstanceChangedEventArguments(RepositoryConnection connection, ChangeClassification changeClassification, IEnumerable<ICCLInstance> changedInstances, IEnumerable<ICCLRelationshipInstance> changedRelationships, ChangeSetElementState changeState)
        {
            if (null == connection)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException(@"connection"));
            }

            this.m_connection = connection;
            this.m_changeClassification = changeClassification;
            // Collections are stored by reference, so later changes by the caller show up in the
            // generated records.
            this.m_changedInstances = changedInstances;
            this.m_changedRelationshipInstances = changedRelationships;
            this.m_changeState = changeState;
        }

        //----------- Private Initialize

        private void InitializeFields(RepositoryConnection connection, ChangeClassification changeClassification, IEnumerable<InstanceChangeRecord> instanceChangeRecords, IEnumerable<RelationshipChangeRecord> relationshipChangeRecords)
        {
            if (null == connection)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException(@"connection"));
            }

            this.m_connection = connection;
            this.m_changeClassification = changeClassification;
            this.m_instanceChangeRecords = instanceChangeRecords;
            this.m_relationshipChangeRecords = relationshipChangeRecords;
        }
		#endregion  // end constructors

        /// <summary>
        /// The connection to the FlowSolve Core.
        /// </summary>
        public RepositoryConnection Connection { [DebuggerStepThrough] get { return m_connection; } }

        /// <summary>
        /// The changeClassification passed along to the instance changed event args to identify the 'cause' of the instance change event.
        /// </summary>
        public ChangeClassification ChangeClassification{ [DebuggerStepThrough] get { return m_changeClassification; } }

        /// <summary>
        /// The collection of instance change records.
        /// </summary>
        public IEnumerable<InstanceChangeRecord> InstanceChangeRecords
        {
            get
            {
                // Stored records take priority. Generated records are used only when none were
                // given.
                if (m_instanceChangeRecords != null)
                {
                    return m_instanceChangeRecords;
                }
                else
                {
                    return GeneratedInstanceChangeRecords;
                }
            }
        }

        /// <summary>
        /// Lazily created collection of instance changed records.
        /// </summary>
        private IEnumerable<InstanceChangeRecord> GeneratedInstanceChangeRecords
        {
            get
            {
                // The iterator reruns on each enumeration, so every pass creates new record
                // objects. Identity is not kept between passes.
                if ( null != m_changedInstances )
                {
                    foreach (ICCLInstance instance in m_changedInstances)
                    {
                        // One state applies to the whole collection. Mixed states need separate
                        // argument objects.
                        if (m_changeState != ChangeSetElementState.Deleted)
                        {
                            // Generated records carry no property differences.
                            yield return new InstanceChangeRecord(m_changeState, instance.InstanceId, instance, null);
                        }
                        else
                        {
                            // Deleted instances are recorded by class and id only.
                            yield return new InstanceChangeRecord(m_changeState, instance.ClassDefinition, instance.InstanceId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The collection of relationship change records.
        /// </summary>
        public IEnumerable<RelationshipChangeRecord> RelationshipChangeRecords
        {
            get
            {
                if (m_relationshipChangeRecords != null)
                {
                    return m_relationshipChangeRecords;
                }
                else
                {
                    return GeneratedRelationshipChangeRecords;
                }
            }
        }

        /// <summary>
        /// Lazily created collection of relationship change records.
        /// </summary>
        private IEnumerable<RelationshipChangeRecord> GeneratedRelationshipChangeRecords
        {
            get
            {
                // Yields nothing when no relationship collection was given.
                if ( null != m_changedRelationshipInstances )
                {
                    foreach (ICCLRelationshipInstance relationship in m_changedRelationshipInstances)
                    {
                        if (ChangeSetElementState.Deleted != m_changeState)
                        {
                            yield return new RelationshipChangeRecord(m_changeState, relationship);
                        }
                        else
                        {
                            // Source and Target of each deleted relationship are dereferenced and
                            // must still be present.
                            yield return new RelationshipChangeRecord(m_changeState, relationship.ClassDefinition as ICCLRelationshipClass, relationship.InstanceId, relationship.Source.InstanceId, relationship.Source.ClassDefinition, relationship.Target.InstanceId, relationship.Target.ClassDefinition);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Arguments for "Instances or Relationships Changing" events.
    /// </summary>
    public class InstanceChangingEventArguments : BaseInstanceChangeEventArguments
    {
        private ICCLInstance m_previousStateOfInstance;
        private InstanceChangeRecord m_instanceChangeRecord;
        private RelationshipChangeRecord m_relationshipChangeRecord;

        /// <summary>
        /// The constructor for this type of object.
        /// </summary>
        /// <param name="connection">The connection to the FlowSolve Core.</param>
        /// <param name="changeClassification">The changeClassification passed along to the instance changed event args to identify the 'cause' of the instance change event.</param>
        /// <param name="instanceChangeRecord">The instance change record.</param>
        /// <param name="relationshipChangeRecord">The relationship change record.</param>
        /// <param name="previousStateOfInstance">The previous state of the instance that is being changed.</param>
        public InstanceChangingEventArguments(RepositoryConnection connection, ChangeClassification changeClassification, InstanceChangeRecord instanceChangeRecord, RelationshipChangeRecord relationshipChangeRecord, ICCLInstance previousStateOfInstance)
            : base(connection, changeClassification)
        {
            // Usually only one of the two records is set, for either an instance or a relationship
            // change.
            m_instanceChangeRecord = instanceChangeRecord;
            m_relationshipChangeRecord = relationshipChangeRecord;
            // May be null for New changes.
            m_previousStateOfInstance = previousStateOfInstance;
        }

        /// <summary>
        /// The instance change record.
        /// </summary>
        public InstanceChangeRecord InstanceChangeRecord { [DebuggerStepThrough] get { return m_instanceChangeRecord; } }

        /// <summary>
        /// The relationship change record.
        /// </summary>
        public RelationshipChangeRecord RelationshipChangeRecord { [DebuggerStepThrough] get { return m_relationshipChangeRecord; } }

        /// <summary>
        /// The previous state of the instance that is being changed.
        /// </summary>
        public ICCLInstance PreviousStateOfInstance { [DebuggerStepThrough] get { return m_previousStateOfInstance; } }
    }

    /// <summary>
    /// Arguments for "Instances or Relationships ChangedPreview" events.
    /// </summary>
    public class InstanceChangePreviewEventArguments : BaseInstanceChangeEventArguments
    {
        /// <summary>
        /// Starts false. Preview listeners set it, and whoever raised the preview reads it
        /// afterward.
        /// </summary>
        private bool m_excludeFromChangeManagementConsideration;
        private InstanceChangeRecord m_instanceChangeRecordPreview;
        private RelationshipChangeRecord m_relationshipChangeRecordPreview;

        /// <summary>
        /// The constructor for this type of object.
        /// </summary>
        /// <param name="connection">The connection to the FlowSolve Core.</param>
        /// <param name="changeClassification">The changeClassification passed along to the instance changed event args to identify the 'cause' of the instance change event.</param>
        /// <param name="instanceChangeRecordPreview">The instance change record that is being previewed.</param>
        /// <param name="relationshipChangeRecordPreview">The relationship change record that is being previewed.</param>
        public InstanceChangePreviewEventArguments(RepositoryConnection connection, ChangeClassification changeClassification, InstanceChangeRecord instanceChangeRecordPreview, RelationshipChangeRecord relationshipChangeRecordPreview)
            : base(connection, changeClassification)
        {
            m_instanceChangeRecordPreview = instanceChangeRecordPreview;
            m_relationshipChangeRecordPreview = relationshipChangeRecordPreview;
        }

        /// <summary>
        /// Don't consider for change management
        /// </summary>
        public bool ExcludeFromChangeManagementConsideration
        {
            [DebuggerStepThrough]
            get { return m_excludeFromChangeManagementConsideration; }
            // Writable so listeners can change it. Other fields here are read-only after
            // construction.
            set { m_excludeFromChangeManagementConsideration = value; }
        }

        /// <summary>
        /// The instance change record that is being previewed.
        /// </summary>
        public InstanceChangeRecord InstanceChangeRecordPreview { [DebuggerStepThrough] get { return m_instanceChangeRecordPreview; } }

        /// <summary>
        /// The relationship change record that is being previewed.
        /// </summary>
        public RelationshipChangeRecord RelationshipChangeRecordPreview { [DebuggerStepThrough] get { return m_relationshipChangeRecordPreview; } }
    }
}
