namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Data of a relationship event.
    /// </summary>
    public interface ICCLRelationshipInstanceEventArgs
    {
        /// <summary>
        /// Gets the relationship concerned.
        /// </summary>
        ICCLRelationshipInstance Instance { get; }
    }
}
