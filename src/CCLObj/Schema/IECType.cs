namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// The type of a property: a primitive type, an array type or a struct class.
    /// </summary>
    public interface IECType
    {
        /// <summary>
        /// The name of the type.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The label of the type shown to users.
        /// </summary>
        string DisplayLabel { get; }
    }
}
