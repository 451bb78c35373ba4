// Stand-in for the maker's RENRALIO.Collections library: IExtendedParameters (own code, written from its callers).
using System.Collections.Generic;

namespace RENRALIO.Collections
{
    /// <summary>
    /// The bag of extra values passed along with an operation. The bag that
    /// <see cref="ExtendedParameters.Create"/> returns is also an
    /// <see cref="IReadAndRemoveNamedValues{T}"/> and an <see cref="IAddAndSetNamedValues{T}"/> of object.
    /// </summary>
    public interface IExtendedParameters : IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Gets or sets the value stored under the key; getting throws
        /// <see cref="KeyNotFoundException"/> when there is none.
        /// </summary>
        /// <param name="key">The key.</param>
        object this[string key] { get; set; }

        /// <summary>
        /// Tells whether a value is stored under the key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>true when a value is stored under the key.</returns>
        bool ContainsKey(string key);

        /// <summary>
        /// Gets the value stored under the key when it is of the requested type.
        /// </summary>
        /// <typeparam name="T">The requested type.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="value">The value, or the default of the type when there is none of that type.</param>
        /// <returns>true when a value of the requested type (or null) is stored under the key.</returns>
        bool TryGetValueAs<T>(string key, out T value);
    }
}
