namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// The number of instances allowed at one end of a relationship.
    /// </summary>
    public interface ICCLRelationshipCardinality
    {
        /// <summary>
        /// The least number of instances.
        /// </summary>
        int LowerLimit { get; }

        /// <summary>
        /// The greatest number of instances; <see cref="int.MaxValue"/> when unbounded.
        /// </summary>
        int UpperLimit { get; }
    }
}
