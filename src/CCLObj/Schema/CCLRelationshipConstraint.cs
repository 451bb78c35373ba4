using System;
using System.Collections.Generic;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// One end of a <see cref="CCLRelationshipClass"/>: the classes allowed there, whether their
    /// derived classes are allowed too (by default they are), the cardinality (by default any
    /// number) and the role label.
    /// </summary>
    public class CCLRelationshipConstraint : ICCLRelationshipConstraint
    {
        private readonly List<ICCLRelationshipConstraintClass> m_classes = new List<ICCLRelationshipConstraintClass>();
        private bool m_isPolymorphic = true;
        private ICCLRelationshipCardinality m_cardinality = RelationshipCardinality.ZeroMany;
        private string m_roleLabel;

        /// <summary>
        /// Creates a constraint without classes.
        /// </summary>
        internal CCLRelationshipConstraint()
        {
        }

        /// <summary>
        /// Tells whether classes derived from the constraint classes are allowed too.
        /// </summary>
        public bool IsPolymorphic
        {
            get { return m_isPolymorphic; }
            set { m_isPolymorphic = value; }
        }

        /// <summary>
        /// How many instances may be at this end for one instance at the other end.
        /// </summary>
        public ICCLRelationshipCardinality Cardinality
        {
            get { return m_cardinality; }
            set
            {
                if (value == null)
                {
                    throw ThrowingPolicy.Apply(new ArgumentNullException("value"));
                }
                m_cardinality = value;
            }
        }

        /// <summary>
        /// The label of the relationship read from this end, or null.
        /// </summary>
        public string RoleLabel
        {
            get { return m_roleLabel; }
            set { m_roleLabel = value; }
        }

        /// <summary>
        /// Allows instances of the class at this end.
        /// </summary>
        public void AddClass(ICCLan ccLan)
        {
            if (ccLan == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("ccLan"));
            }
            m_classes.Add(new CCLRelationshipConstraintClass(ccLan));
        }

        /// <summary>
        /// Returns the classes allowed at this end.
        /// </summary>
        public IEnumerable<ICCLRelationshipConstraintClass> GetClasses()
        {
            return m_classes.ToArray();
        }

        /// <summary>
        /// Tells whether the class is one of the constraint classes or, when the constraint is
        /// polymorphic, derives from one.
        /// </summary>
        public bool SupportsClass(ICCLan ccLan)
        {
            if (ccLan == null)
            {
                return false;
            }
            foreach (ICCLRelationshipConstraintClass constraintClass in m_classes)
            {
                if (CCLanHelper.AreEqual(ccLan, constraintClass.Class)
                    || (m_isPolymorphic && ccLan.Is(constraintClass.Class)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
