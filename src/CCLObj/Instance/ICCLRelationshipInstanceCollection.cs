using System.Collections.Generic;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// The relationships an instance takes part in, as source or as target.
    /// </summary>
    public interface ICCLRelationshipInstanceCollection : IEnumerable<ICCLRelationshipInstance>
    {
        /// <summary>
        /// Adds a relationship whose source or target is the instance.
        /// </summary>
        void Add(ICCLRelationshipInstance relationship);

        /// <summary>
        /// Creates a relationship of the class from the instance to the related instance and adds it.
        /// </summary>
        /// <param name="relationshipClass">The class of the relationship.</param>
        /// <param name="direction">Forward makes the instance the source and the related instance the
        /// target; Backward the other way round.</param>
        /// <param name="relatedInstance">The instance at the other end.</param>
        /// <param name="instanceId">The id of the new relationship.</param>
        /// <returns>The new relationship.</returns>
        ICCLRelationshipInstance Add(ICCLRelationshipClass relationshipClass, RelatedInstanceDirection direction, ICCLInstance relatedInstance, string instanceId);

        /// <summary>
        /// Removes a relationship.
        /// </summary>
        void Remove(ICCLRelationshipInstance relationship);

        /// <summary>
        /// Gets whether the relationship is in the collection.
        /// </summary>
        bool Contains(ICCLRelationshipInstance relationship);

        /// <summary>
        /// Gets the relationships already held in memory.
        /// </summary>
        IEnumerable<ICCLRelationshipInstance> GetAllocatedRelationshipInstances();

        /// <summary>
        /// Gets the instances at the other end of every relationship.
        /// </summary>
        IEnumerable<ICCLInstance> GetRelatedInstances();

        /// <summary>
        /// Gets the instances related through relationships of the class (or a class derived from it)
        /// in the direction, that are of the related class (or a class derived from it).
        /// </summary>
        IEnumerable<ICCLInstance> GetRelatedInstances(ICCLRelationshipClass relationshipClass, RelatedInstanceDirection direction, ICCLan relatedClass);

        /// <summary>
        /// Gets the relationships of the class (or a class derived from it) in the direction whose
        /// other end is of the related class (or a class derived from it).
        /// </summary>
        IEnumerable<ICCLRelationshipInstance> GetRelationshipInstances(ICCLRelationshipClass relationshipClass, RelatedInstanceDirection direction, ICCLan relatedClass);

        /// <summary>
        /// Raised when a relationship is added.
        /// </summary>
        event CCLRelationshipInstanceEventHandler RelationshipAdded;

        /// <summary>
        /// Raised when a relationship is removed.
        /// </summary>
        event CCLRelationshipInstanceEventHandler RelationshipRemoved;

        /// <summary>
        /// Raised when a relationship that was not held in memory is loaded into the collection.
        /// </summary>
        event CCLRelationshipInstanceEventHandler RelationshipDelayInstantiated;
    }
}
