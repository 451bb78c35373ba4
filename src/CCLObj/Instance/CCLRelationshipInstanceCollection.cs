using System.Collections;
using System.Collections.Generic;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// The relationships an instance takes part in. All of them are held in memory.
    /// </summary>
    internal class CCLRelationshipInstanceCollection : ICCLRelationshipInstanceCollection
    {
        private readonly ICCLInstance m_owner;
        private readonly List<ICCLRelationshipInstance> m_relationships = new List<ICCLRelationshipInstance>();

        /// <summary>
        /// Creates the empty collection of an instance.
        /// </summary>
        internal CCLRelationshipInstanceCollection(ICCLInstance owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// Adds a relationship whose source or target is the instance; a relationship already in
        /// the collection is not added again.
        /// </summary>
        public void Add(ICCLRelationshipInstance relationship)
        {
            if (m_relationships.Contains(relationship))
            {
                return;
            }

            m_relationships.Add(relationship);
            Raise(RelationshipAdded, relationship);
        }

        /// <summary>
        /// Creates a relationship of the class between the instance and the related instance and
        /// adds it. Backward makes the related instance the source; any other direction makes it
        /// the target.
        /// </summary>
        public ICCLRelationshipInstance Add(ICCLRelationshipClass relationshipClass, RelatedInstanceDirection direction, ICCLInstance relatedInstance, string instanceId)
        {
            ICCLRelationshipInstance relationship = (ICCLRelationshipInstance)relationshipClass.CreateInstance();
            relationship.InstanceId = instanceId;
            if (direction == RelatedInstanceDirection.Backward)
            {
                relationship.Source = relatedInstance;
                relationship.Target = m_owner;
            }
            else
            {
                relationship.Source = m_owner;
                relationship.Target = relatedInstance;
            }

            Add(relationship);
            return relationship;
        }

        /// <summary>
        /// Removes a relationship.
        /// </summary>
        public void Remove(ICCLRelationshipInstance relationship)
        {
            if (m_relationships.Remove(relationship))
            {
                Raise(RelationshipRemoved, relationship);
            }
        }

        /// <summary>
        /// Gets whether the relationship is in the collection.
        /// </summary>
        public bool Contains(ICCLRelationshipInstance relationship)
        {
            return m_relationships.Contains(relationship);
        }

        /// <summary>
        /// Gets the relationships; all of them are held in memory.
        /// </summary>
        public IEnumerable<ICCLRelationshipInstance> GetAllocatedRelationshipInstances()
        {
            return m_relationships.ToArray();
        }

        /// <summary>
        /// Gets the instances at the other end of every relationship.
        /// </summary>
        public IEnumerable<ICCLInstance> GetRelatedInstances()
        {
            foreach (ICCLRelationshipInstance relationship in m_relationships.ToArray())
            {
                yield return ReferenceEquals(relationship.Source, m_owner) ? relationship.Target : relationship.Source;
            }
        }

        /// <summary>
        /// Gets the instances related through relationships of the class (or a derived class) in the
        /// direction, that are of the related class (or a derived class); a null class matches any.
        /// </summary>
        public IEnumerable<ICCLInstance> GetRelatedInstances(ICCLRelationshipClass relationshipClass, RelatedInstanceDirection direction, ICCLan relatedClass)
        {
            foreach (ICCLRelationshipInstance relationship in m_relationships.ToArray())
            {
                ICCLInstance related = GetRelated(relationship, relationshipClass, direction, relatedClass);
                if (related != null)
                {
                    yield return related;
                }
            }
        }

        /// <summary>
        /// Gets the relationships of the class (or a derived class) in the direction whose other end
        /// is of the related class (or a derived class); a null class matches any.
        /// </summary>
        public IEnumerable<ICCLRelationshipInstance> GetRelationshipInstances(ICCLRelationshipClass relationshipClass, RelatedInstanceDirection direction, ICCLan relatedClass)
        {
            foreach (ICCLRelationshipInstance relationship in m_relationships.ToArray())
            {
                if (GetRelated(relationship, relationshipClass, direction, relatedClass) != null)
                {
                    yield return relationship;
                }
            }
        }

        /// <summary>
        /// Enumerates the relationships.
        /// </summary>
        public IEnumerator<ICCLRelationshipInstance> GetEnumerator()
        {
            return ((IEnumerable<ICCLRelationshipInstance>)m_relationships.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Raised when a relationship is added.
        /// </summary>
        public event CCLRelationshipInstanceEventHandler RelationshipAdded;

        /// <summary>
        /// Raised when a relationship is removed.
        /// </summary>
        public event CCLRelationshipInstanceEventHandler RelationshipRemoved;

        /// <summary>
        /// Raised for relationships loaded on demand. This collection holds all its relationships
        /// in memory from the start, so it does not raise it.
        /// </summary>
        public event CCLRelationshipInstanceEventHandler RelationshipDelayInstantiated;

        /// <summary>
        /// Gets the instance at the other end of the relationship when the relationship matches the
        /// class, direction and related class; otherwise null.
        /// </summary>
        private ICCLInstance GetRelated(ICCLRelationshipInstance relationship, ICCLRelationshipClass relationshipClass, RelatedInstanceDirection direction, ICCLan relatedClass)
        {
            if (relationshipClass != null && !relationship.ClassDefinition.Is(relationshipClass))
            {
                return null;
            }

            ICCLInstance related = null;
            if (direction != RelatedInstanceDirection.Backward && ReferenceEquals(relationship.Source, m_owner))
            {
                related = relationship.Target;
            }
            else if (direction != RelatedInstanceDirection.Forward && ReferenceEquals(relationship.Target, m_owner))
            {
                related = relationship.Source;
            }

            if (related == null || (relatedClass != null && !related.ClassDefinition.Is(relatedClass)))
            {
                return null;
            }
            return related;
        }

        private void Raise(CCLRelationshipInstanceEventHandler handler, ICCLRelationshipInstance relationship)
        {
            if (handler != null)
            {
                handler(this, new CCLRelationshipInstanceEventArgs(relationship));
            }
        }
    }
}
