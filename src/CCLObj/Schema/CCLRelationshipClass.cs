using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A relationship class: a class whose instances relate a source instance to a target
    /// instance. By default its strength is referencing, in the forward direction.
    /// </summary>
    public class CCLRelationshipClass : CCLan, ICCLRelationshipClass
    {
        private readonly CCLRelationshipConstraint m_source = new CCLRelationshipConstraint();
        private readonly CCLRelationshipConstraint m_target = new CCLRelationshipConstraint();
        private StrengthType m_strength = StrengthType.Referencing;
        private RelatedInstanceDirection m_strengthDirection = RelatedInstanceDirection.Forward;

        /// <summary>
        /// Creates a relationship class with empty constraints. Throws
        /// <see cref="CCLObjException.InvalidECNameException"/> when the name is not a valid name.
        /// </summary>
        public CCLRelationshipClass(string name)
            : base(name, false)
        {
        }

        /// <summary>
        /// Creates a relationship class to be read from XML.
        /// </summary>
        private CCLRelationshipClass()
        {
        }

        /// <summary>
        /// The constraint on the source end.
        /// </summary>
        public CCLRelationshipConstraint Source
        {
            get { return m_source; }
        }

        /// <summary>
        /// The constraint on the target end.
        /// </summary>
        public CCLRelationshipConstraint Target
        {
            get { return m_target; }
        }

        ICCLRelationshipConstraint ICCLRelationshipClass.Source
        {
            get { return m_source; }
        }

        ICCLRelationshipConstraint ICCLRelationshipClass.Target
        {
            get { return m_target; }
        }

        /// <summary>
        /// How strongly the related instances depend on each other.
        /// </summary>
        public StrengthType Strength
        {
            get { return m_strength; }
            set { m_strength = value; }
        }

        /// <summary>
        /// The direction in which the strength applies.
        /// </summary>
        public RelatedInstanceDirection StrengthDirection
        {
            get { return m_strengthDirection; }
            set { m_strengthDirection = value; }
        }

        /// <summary>
        /// Creates a new relationship instance of this class, without source and target.
        /// </summary>
        public override ICCLInstance CreateInstance()
        {
            return new CCLRelationshipInstance(this);
        }

        /// <summary>
        /// Returns the label of the relationship read in the direction: backward the role label of
        /// the target constraint, otherwise that of the source constraint; the display label of
        /// the relationship class when that role label is not defined.
        /// </summary>
        public static string GetRoleLabel(ICCLRelationshipClass relationshipClass, RelatedInstanceDirection direction)
        {
            ICCLRelationshipConstraint constraint = direction == RelatedInstanceDirection.Backward
                ? relationshipClass.Target
                : relationshipClass.Source;
            return string.IsNullOrEmpty(constraint.RoleLabel) ? relationshipClass.DisplayLabel : constraint.RoleLabel;
        }
    }
}
