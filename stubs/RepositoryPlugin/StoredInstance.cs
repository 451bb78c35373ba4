// Part of the stand-in repository plug-in: one instance and one relationship as a repository holds them.
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;

namespace StandInRepository
{
    /// <summary>
    /// An instance held by a repository: the instance with all its stored values, the path of its
    /// backing file under the repository folder (documents only), its lock and its tracked change.
    /// </summary>
    internal class StoredInstance
    {
        private readonly ICCLInstance m_instance;
        private string m_filePath;
        private string m_lockOwner;
        private LockState m_lockState = LockState.NoLock;
        private ChangeTrackedState m_changeState = ChangeTrackedState.Unchanged;
        private bool m_trackingSuspended;

        /// <summary>
        /// Creates the stored form of an instance.
        /// </summary>
        /// <param name="instance">The instance with its class, id and stored values.</param>
        internal StoredInstance(ICCLInstance instance)
        {
            m_instance = instance;
        }

        /// <summary>
        /// Gets the instance with all its stored values.
        /// </summary>
        internal ICCLInstance Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Gets the id of the instance.
        /// </summary>
        internal string Id
        {
            get { return m_instance.InstanceId; }
        }

        /// <summary>
        /// Gets or sets the path of the backing file relative to the repository folder, or null.
        /// </summary>
        internal string FilePath
        {
            get { return m_filePath; }
            set { m_filePath = value; }
        }

        /// <summary>
        /// Gets or sets the user holding the lock, or null.
        /// </summary>
        internal string LockOwner
        {
            get { return m_lockOwner; }
            set { m_lockOwner = value; }
        }

        /// <summary>
        /// Gets or sets the kind of lock held.
        /// </summary>
        internal LockState LockState
        {
            get { return m_lockState; }
            set { m_lockState = value; }
        }

        /// <summary>
        /// Gets or sets the change recorded since change tracking was last cleared.
        /// </summary>
        internal ChangeTrackedState ChangeState
        {
            get { return m_changeState; }
            set { m_changeState = value; }
        }

        /// <summary>
        /// Gets or sets whether changes of the instance are not recorded.
        /// </summary>
        internal bool TrackingSuspended
        {
            get { return m_trackingSuspended; }
            set { m_trackingSuspended = value; }
        }

        /// <summary>
        /// Records a change unless tracking is suspended; a created instance stays created.
        /// </summary>
        internal void RecordChange(ChangeTrackedState state)
        {
            if (m_trackingSuspended || (state == ChangeTrackedState.Modified && m_changeState == ChangeTrackedState.Created))
            {
                return;
            }
            m_changeState = state;
        }
    }

    /// <summary>
    /// A relationship held by a repository: the relationship with its class, id and stored values,
    /// and the ids of its source and target instances.
    /// </summary>
    internal class StoredRelationship
    {
        private readonly ICCLRelationshipInstance m_relationship;
        private string m_sourceId;
        private string m_targetId;

        /// <summary>
        /// Creates the stored form of a relationship.
        /// </summary>
        /// <param name="relationship">The relationship with its class, id and stored values; its
        /// ends are not set.</param>
        /// <param name="sourceId">The id of the source instance.</param>
        /// <param name="targetId">The id of the target instance.</param>
        internal StoredRelationship(ICCLRelationshipInstance relationship, string sourceId, string targetId)
        {
            m_relationship = relationship;
            m_sourceId = sourceId;
            m_targetId = targetId;
        }

        /// <summary>
        /// Gets the relationship with its stored values.
        /// </summary>
        internal ICCLRelationshipInstance Relationship
        {
            get { return m_relationship; }
        }

        /// <summary>
        /// Gets the id of the relationship.
        /// </summary>
        internal string Id
        {
            get { return m_relationship.InstanceId; }
        }

        /// <summary>
        /// Gets or sets the id of the source instance.
        /// </summary>
        internal string SourceId
        {
            get { return m_sourceId; }
            set { m_sourceId = value; }
        }

        /// <summary>
        /// Gets or sets the id of the target instance.
        /// </summary>
        internal string TargetId
        {
            get { return m_targetId; }
            set { m_targetId = value; }
        }
    }
}
