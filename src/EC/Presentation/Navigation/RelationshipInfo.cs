/*
 * Holds an immutable pairing of a relationship class with the direction to follow it, and declares
 * typed NamedValueAccessor specializations for a NodeRelationshipInfo, a parent AUIDisplayItem and
 * a bool flag.
 */
using System;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.ECSystem;
using RENRALIO.CCLObj;
using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.EC.AbstractUI;

namespace RENRALIO.EC.Presentation.Navigation
{
    public class NodeRelationshipInfo
    {
        private ICCLRelationshipClass m_relationshipClass;

        public ICCLRelationshipClass RelationshipClass
        {
            get { return m_relationshipClass; }
        }
        /// <summary>
        /// Set only by the constructor, and exposed as RelationshipDirection.
        /// </summary>
        private RelatedInstanceDirection m_searchDirection;

        public RelatedInstanceDirection RelationshipDirection
        {
            get { return m_searchDirection; }

        }

        public NodeRelationshipInfo(ICCLRelationshipClass relationshipClass, RelatedInstanceDirection searchDirection)
        {
            // A null relationship class is refused, while the direction is stored unchecked.
            if (relationshipClass == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("relationshipClass"));
            m_relationshipClass = relationshipClass;
            m_searchDirection = searchDirection;
        }
    }

    /// <summary>
    /// Each accessor passes itself as the first type argument.
    /// </summary>
    class NodeRelationshipInfoAccessor : NamedValueAccessor<NodeRelationshipInfoAccessor, NodeRelationshipInfo> { }
    class ParentNodeAccessor : NamedValueAccessor<ParentNodeAccessor, AUIDisplayItem> { }
    class FirstRepeatValueAccessor : NamedValueAccessor<FirstRepeatValueAccessor, bool> { }
}
