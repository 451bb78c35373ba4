namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// An array property type.
    /// </summary>
    public interface IECArrayType : IECType
    {
        /// <summary>
        /// The type of the elements: a primitive type or a struct class.
        /// </summary>
        IECType ElementType { get; }
    }
}
