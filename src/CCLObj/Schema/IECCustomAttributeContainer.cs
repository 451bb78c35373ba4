using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// Schema metadata that carries custom attributes: instances of classes (usually of a custom
    /// attribute schema) attached to it, at most one per class.
    /// </summary>
    public interface IECCustomAttributeContainer
    {
        /// <summary>
        /// Returns the custom attributes, its own first and then those it inherits.
        /// </summary>
        ICCLInstance[] GetCustomAttributes();

        /// <summary>
        /// Returns the custom attribute whose class has the given name and belongs to the schema
        /// of the given name, or null.
        /// </summary>
        ICCLInstance GetCustomAttributes(string schemaName, string className);

        /// <summary>
        /// Attaches a custom attribute, replacing the one of the same class.
        /// </summary>
        void SetCustomAttribute(ICCLInstance customAttribute);
    }
}
