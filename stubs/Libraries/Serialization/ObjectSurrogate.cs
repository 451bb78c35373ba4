// Stand-in for the maker's RENRALIO.Serialization library: ObjectSurrogate (own code, written from its callers).
using System;

namespace RENRALIO.Serialization
{
    /// <summary>
    /// A step applied to every object that <see cref="DynamicXmlSerializer"/> and
    /// <see cref="DynamicTypeSurrogate"/> deserialize, which may put another object in its place
    /// (for example a live object with the same identity). Surrogates are registered in
    /// <see cref="DynamicXmlSerializer.ObjectSurrogateList"/>.
    /// </summary>
    public abstract class ObjectSurrogate
    {
        /// <summary>
        /// Returns the object to use in place of the deserialized one; by default the object itself.
        /// </summary>
        /// <param name="obj">The deserialized object.</param>
        /// <param name="targetType">The type the object is read as.</param>
        /// <returns>The object to use.</returns>
        public virtual object GetObject(object obj, Type targetType)
        {
            return obj;
        }
    }
}
