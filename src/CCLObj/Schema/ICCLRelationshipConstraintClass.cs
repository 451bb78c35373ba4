namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A class allowed at one end of a relationship class.
    /// </summary>
    public interface ICCLRelationshipConstraintClass
    {
        /// <summary>
        /// The class.
        /// </summary>
        ICCLan Class { get; }
    }
}
