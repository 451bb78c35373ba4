using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A relationship class: a class whose instances relate a source instance to a target
    /// instance. Its constraints tell which classes may be at each end and how many.
    /// </summary>
    public interface ICCLRelationshipClass : ICCLan
    {
        /// <summary>
        /// The constraint on the source end.
        /// </summary>
        ICCLRelationshipConstraint Source { get; }

        /// <summary>
        /// The constraint on the target end.
        /// </summary>
        ICCLRelationshipConstraint Target { get; }

        /// <summary>
        /// How strongly the related instances depend on each other.
        /// </summary>
        StrengthType Strength { get; }

        /// <summary>
        /// The direction in which the strength applies: forward, from source to target, or
        /// backward.
        /// </summary>
        RelatedInstanceDirection StrengthDirection { get; }
    }
}
