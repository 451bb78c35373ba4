using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// One step from a class to related instances: the relationship class, the direction in which
    /// it is followed and the class of the related instances.
    /// </summary>
    public class RelatedClassSpecifier
    {
        private ICCLRelationshipClass m_relationshipClass;
        private RelatedInstanceDirection m_relatedDirection;
        private ICCLan m_relatedClass;

        /// <summary>
        /// Creates an empty specifier whose parts a derived class sets.
        /// </summary>
        protected RelatedClassSpecifier()
        {
        }

        /// <summary>
        /// Creates the specifier.
        /// </summary>
        public RelatedClassSpecifier(ICCLRelationshipClass relationshipClass, RelatedInstanceDirection relatedDirection, ICCLan relatedClass)
        {
            m_relationshipClass = relationshipClass;
            m_relatedDirection = relatedDirection;
            m_relatedClass = relatedClass;
        }

        /// <summary>
        /// The relationship class followed.
        /// </summary>
        public ICCLRelationshipClass RelationshipClass
        {
            get { return m_relationshipClass; }
            protected set { m_relationshipClass = value; }
        }

        /// <summary>
        /// The direction in which the relationship is followed: forward from source to target.
        /// </summary>
        public RelatedInstanceDirection RelatedDirection
        {
            get { return m_relatedDirection; }
            protected set { m_relatedDirection = value; }
        }

        /// <summary>
        /// The class of the related instances.
        /// </summary>
        public ICCLan RelatedClass
        {
            get { return m_relatedClass; }
            protected set { m_relatedClass = value; }
        }

        /// <summary>
        /// Tells whether the object is a specifier of equal relationship class, direction and
        /// related class.
        /// </summary>
        public override bool Equals(object obj)
        {
            RelatedClassSpecifier other = obj as RelatedClassSpecifier;
            return other != null
                && m_relatedDirection == other.m_relatedDirection
                && CCLanHelper.AreEqual(m_relationshipClass, other.m_relationshipClass)
                && CCLanHelper.AreEqual(m_relatedClass, other.m_relatedClass);
        }

        /// <summary>
        /// Returns a hash code from the names of the classes and the direction.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = m_relatedDirection.GetHashCode();
            if (m_relationshipClass != null)
            {
                hash = hash * 31 + m_relationshipClass.Name.GetHashCode();
            }
            if (m_relatedClass != null)
            {
                hash = hash * 31 + m_relatedClass.Name.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Returns the specifier as a related class accessor, "Relationship:0:Class" forward and
        /// "Relationship:1:Class" backward.
        /// </summary>
        public override string ToString()
        {
            return (m_relationshipClass == null ? string.Empty : m_relationshipClass.Name)
                + (m_relatedDirection == RelatedInstanceDirection.Backward ? ":1:" : ":0:")
                + (m_relatedClass == null ? string.Empty : m_relatedClass.Name);
        }
    }
}
