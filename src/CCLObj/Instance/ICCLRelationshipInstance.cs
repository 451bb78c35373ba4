namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// An instance of a relationship class, relating its source instance to its target instance.
    /// </summary>
    public interface ICCLRelationshipInstance : ICCLInstance
    {
        /// <summary>
        /// Gets or sets the source instance.
        /// </summary>
        ICCLInstance Source { get; set; }

        /// <summary>
        /// Gets or sets the target instance.
        /// </summary>
        ICCLInstance Target { get; set; }

        /// <summary>
        /// Raised when the source or target changes.
        /// </summary>
        event CCLRelationshipInstanceEventHandler RelationshipChanged;
    }
}
