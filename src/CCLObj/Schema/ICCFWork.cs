using System.Collections.Generic;
using RENRALIO.CCLObj.Standards;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A schema: a named and versioned set of classes and relationship classes.
    /// </summary>
    public interface ICCFWork : IECNamed, IECCustomAttributeContainer, IExtensibleMetadata
    {
        /// <summary>
        /// The name with the version, "Name.MM.mm".
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// The description of the schema.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// The short prefix that stands for the schema's namespace.
        /// </summary>
        string NamespacePrefix { get; }

        /// <summary>
        /// The major version.
        /// </summary>
        int VersionMajor { get; }

        /// <summary>
        /// The minor version.
        /// </summary>
        int VersionMinor { get; }

        /// <summary>
        /// Tells whether supplemental schemas have been applied to this schema.
        /// </summary>
        bool IsSupplemented { get; }

        /// <summary>
        /// What was applied to the schema when it is supplemented, otherwise null.
        /// </summary>
        SupplementalInformation SupplementalInformation { get; }

        /// <summary>
        /// Returns the class of the given name, or null.
        /// </summary>
        ICCLan GetClass(string className);

        /// <summary>
        /// Returns the class of the given name, or null.
        /// </summary>
        ICCLan this[string className] { get; }

        /// <summary>
        /// Returns all classes, relationship classes included, in the order they were added.
        /// </summary>
        IEnumerable<ICCLan> GetClasses();

        /// <summary>
        /// Returns the relationship classes.
        /// </summary>
        IEnumerable<ICCLRelationshipClass> GetRelationshipClasses();

        /// <summary>
        /// Adds a class; the class's schema becomes this schema.
        /// </summary>
        void AddClass(ICCLan ccLan);
    }
}
