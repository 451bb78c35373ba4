using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Standards;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A property of a class.
    /// </summary>
    public interface IECProperty : IECNamed, IECCustomAttributeContainer, IExtensibleMetadata
    {
        /// <summary>
        /// The type: an <see cref="IECPrimitiveType"/>, an <see cref="IECArrayType"/> or a struct
        /// <see cref="ICCLan"/>.
        /// </summary>
        IECType Type { get; }

        /// <summary>
        /// The class that defines the property; set when the property is added to a class.
        /// </summary>
        ICCLan ClassDefinition { get; set; }

        /// <summary>
        /// Tells whether values of the property cannot be changed.
        /// </summary>
        bool IsReadOnly { get; set; }

        /// <summary>
        /// Returns the custom attributes attached to this property itself, without those it
        /// inherits from the properties of the same name in base classes.
        /// </summary>
        IList<ICCLInstance> GetLocalCustomAttributes();
    }
}
