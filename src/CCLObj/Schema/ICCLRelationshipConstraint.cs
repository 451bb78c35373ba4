using System.Collections.Generic;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// One end of a relationship class: the classes allowed there and how many instances.
    /// </summary>
    public interface ICCLRelationshipConstraint
    {
        /// <summary>
        /// Tells whether classes derived from the constraint classes are allowed too.
        /// </summary>
        bool IsPolymorphic { get; }

        /// <summary>
        /// How many instances may be at this end for one instance at the other end.
        /// </summary>
        ICCLRelationshipCardinality Cardinality { get; }

        /// <summary>
        /// The label of the relationship read from this end, or null.
        /// </summary>
        string RoleLabel { get; }

        /// <summary>
        /// Returns the classes allowed at this end.
        /// </summary>
        IEnumerable<ICCLRelationshipConstraintClass> GetClasses();

        /// <summary>
        /// Tells whether instances of the class may be at this end.
        /// </summary>
        bool SupportsClass(ICCLan ccLan);
    }
}
