using System;
using System.Collections;
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Standards;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A class of a schema: its base classes, its properties and its custom attributes. A struct
    /// class is also the type of struct properties. Enumerating a class gives its properties,
    /// inherited ones included.
    /// </summary>
    public interface ICCLan : IECType, IECNamed, IECCustomAttributeContainer, IExtensibleMetadata, IEnumerable
    {
        /// <summary>
        /// The name of the class, unique within its schema.
        /// </summary>
        new string Name { get; }

        /// <summary>
        /// The label shown to users; the name when no label is defined.
        /// </summary>
        new string DisplayLabel { get; set; }

        /// <summary>
        /// The description of the class.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// The schema that holds the class; set when the class is added to a schema.
        /// </summary>
        ICCFWork Schema { get; set; }

        /// <summary>
        /// Tells whether the class is a struct, used as a property type, rather than a class of
        /// instances.
        /// </summary>
        bool IsStruct { get; }

        /// <summary>
        /// The direct base classes.
        /// </summary>
        IEnumerable<ICCLan> BaseClasses { get; }

        /// <summary>
        /// Returns the property of the given name, its own or inherited, or null.
        /// </summary>
        IECProperty this[string propertyName] { get; }

        /// <summary>
        /// Tells whether this class is the given class or derives from it.
        /// </summary>
        bool Is(ICCLan ccLan);

        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>
        ICCLInstance CreateInstance();

        /// <summary>
        /// Enumerates the properties: with base classes, the inherited ones first (a property
        /// redefined here takes the place of the inherited one), then the class's own;
        /// without, only its own.
        /// </summary>
        IEnumerator GetEnumerator(bool includeBaseClasses);

        /// <summary>
        /// Calls the visitor with each base class, and with their base classes too when
        /// recursive, until it returns true.
        /// </summary>
        /// <param name="visitor">Called with a base class and the argument; returning true stops the traversal.</param>
        /// <param name="recursive">Whether base classes of base classes are visited.</param>
        /// <param name="arg">Passed to each call of the visitor.</param>
        /// <returns>True when the visitor returned true for a base class.</returns>
        bool TraverseBaseClasses(Func<ICCLan, object, bool> visitor, bool recursive, object arg);

        /// <summary>
        /// Adds a property to the class; the property's class definition becomes this class.
        /// </summary>
        void Add(IECProperty property);
    }
}
