// Stand-in for the maker's RENRALIO.Collections library: SerializeExtendedDataAttribute (own code, written from its callers).
using System;

namespace RENRALIO.Collections
{
    /// <summary>
    /// Marks a class whose extended data belongs to its serialized form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class SerializeExtendedDataAttribute : Attribute
    {
    }
}
