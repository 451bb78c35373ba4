using System;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A primitive property type, whose values are CLR values of one type.
    /// </summary>
    public interface IECPrimitiveType : IECType
    {
        /// <summary>
        /// The CLR type of the values.
        /// </summary>
        Type NativeCLRType { get; }
    }
}
