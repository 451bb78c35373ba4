namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// An end, or both ends, of a relationship class.
    /// </summary>
    public enum RelationshipEndpoint
    {
        /// <summary>
        /// The source end.
        /// </summary>
        Source,

        /// <summary>
        /// The target end.
        /// </summary>
        Target,

        /// <summary>
        /// Either end.
        /// </summary>
        Both,
    }
}
