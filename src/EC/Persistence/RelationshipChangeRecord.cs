using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Describes one change of a relationship instance: what an <see cref="InstanceChangeRecord"/>
    /// holds, plus the ids and classes of the source and target instances before the change.
    /// </summary>
    public class RelationshipChangeRecord : InstanceChangeRecord
    {
        private string m_sourceInstanceIdBeforeChange;
        private ICCLan m_sourceClassBeforeChange;
        private string m_targetInstanceIdBeforeChange;
        private ICCLan m_targetClassBeforeChange;

        /// <summary>
        /// Records a change that carries the relationship instance after the change; its current
        /// source and target are taken as the endpoints.
        /// </summary>
        /// <param name="instanceChangeType">The kind of change.</param>
        /// <param name="relationshipAfterChange">The relationship instance after the change.</param>
        public RelationshipChangeRecord(ChangeSetElementState instanceChangeType, ICCLRelationshipInstance relationshipAfterChange)
            : base(instanceChangeType, relationshipAfterChange.InstanceId, relationshipAfterChange)
        {
            if (relationshipAfterChange.Source != null)
            {
                m_sourceInstanceIdBeforeChange = relationshipAfterChange.Source.InstanceId;
                m_sourceClassBeforeChange = relationshipAfterChange.Source.ClassDefinition;
            }

            if (relationshipAfterChange.Target != null)
            {
                m_targetInstanceIdBeforeChange = relationshipAfterChange.Target.InstanceId;
                m_targetClassBeforeChange = relationshipAfterChange.Target.ClassDefinition;
            }
        }

        /// <summary>
        /// Records a change that carries the relationship instance after the change and the
        /// endpoints it had before the change.
        /// </summary>
        /// <param name="instanceChangeType">The kind of change.</param>
        /// <param name="relationshipAfterChange">The relationship instance after the change.</param>
        /// <param name="sourceInstanceId">The id of the source instance before the change.</param>
        /// <param name="sourceClass">The class of the source instance before the change.</param>
        /// <param name="targetInstanceId">The id of the target instance before the change.</param>
        /// <param name="targetClass">The class of the target instance before the change.</param>
        public RelationshipChangeRecord(ChangeSetElementState instanceChangeType, ICCLRelationshipInstance relationshipAfterChange,
            string sourceInstanceId, ICCLan sourceClass, string targetInstanceId, ICCLan targetClass)
            : base(instanceChangeType, relationshipAfterChange.InstanceId, relationshipAfterChange)
        {
            m_sourceInstanceIdBeforeChange = sourceInstanceId;
            m_sourceClassBeforeChange = sourceClass;
            m_targetInstanceIdBeforeChange = targetInstanceId;
            m_targetClassBeforeChange = targetClass;
        }

        /// <summary>
        /// Records a change by the relationship class, the relationship id and the endpoints only.
        /// </summary>
        /// <param name="instanceChangeType">The kind of change.</param>
        /// <param name="relationshipClass">The class of the changed relationship instance.</param>
        /// <param name="instanceIdBeforeChange">The id of the relationship instance before the change.</param>
        /// <param name="sourceInstanceId">The id of the source instance before the change.</param>
        /// <param name="sourceClass">The class of the source instance before the change.</param>
        /// <param name="targetInstanceId">The id of the target instance before the change.</param>
        /// <param name="targetClass">The class of the target instance before the change.</param>
        public RelationshipChangeRecord(ChangeSetElementState instanceChangeType, ICCLRelationshipClass relationshipClass, string instanceIdBeforeChange,
            string sourceInstanceId, ICCLan sourceClass, string targetInstanceId, ICCLan targetClass)
            : base(instanceChangeType, relationshipClass, instanceIdBeforeChange)
        {
            m_sourceInstanceIdBeforeChange = sourceInstanceId;
            m_sourceClassBeforeChange = sourceClass;
            m_targetInstanceIdBeforeChange = targetInstanceId;
            m_targetClassBeforeChange = targetClass;
        }

        /// <summary>
        /// The id of the source instance before the change.
        /// </summary>
        public string SourceInstanceIdBeforeChange
        {
            get { return m_sourceInstanceIdBeforeChange; }
        }

        /// <summary>
        /// The class of the source instance before the change.
        /// </summary>
        public ICCLan SourceClassBeforeChange
        {
            get { return m_sourceClassBeforeChange; }
        }

        /// <summary>
        /// The id of the target instance before the change.
        /// </summary>
        public string TargetInstanceIdBeforeChange
        {
            get { return m_targetInstanceIdBeforeChange; }
        }

        /// <summary>
        /// The class of the target instance before the change.
        /// </summary>
        public ICCLan TargetClassBeforeChange
        {
            get { return m_targetClassBeforeChange; }
        }
    }
}
