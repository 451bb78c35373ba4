namespace RENRALIO.CCLObj.Standards
    {
    /// <summary>
    /// Marks schema metadata (schemas, classes, relationship classes and properties) that can carry
    /// standard custom attributes, read through <see cref="EncapsulatedECCustomAttribute{TContainer, T}"/>.
    /// </summary>
    public interface IExtensibleMetadata
        {
        }
    }
