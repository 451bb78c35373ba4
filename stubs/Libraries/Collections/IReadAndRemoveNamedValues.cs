// Stand-in for the maker's RENRALIO.Collections library: IReadAndRemoveNamedValues (own code, written from its callers).
using System.Collections.Generic;

namespace RENRALIO.Collections
{
    /// <summary>
    /// Read and remove access to values stored under string keys.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    public interface IReadAndRemoveNamedValues<T>
    {
        /// <summary>
        /// Gets the value stored under the key; throws <see cref="KeyNotFoundException"/> when
        /// there is none.
        /// </summary>
        /// <param name="key">The key.</param>
        T this[string key] { get; }

        /// <summary>
        /// Gets the keys of the stored values.
        /// </summary>
        IEnumerable<string> Keys { get; }

        /// <summary>
        /// Tells whether a value is stored under the key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>true when a value is stored under the key.</returns>
        bool ContainsKey(string key);

        /// <summary>
        /// Removes the value stored under the key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>true when a value was removed.</returns>
        bool Remove(string key);

        /// <summary>
        /// Gets the value stored under the key when it is of the requested type.
        /// </summary>
        /// <typeparam name="TValue">The requested type.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="value">The value, or the default of the type when there is none of that type.</param>
        /// <returns>true when a value of the requested type (or null) is stored under the key.</returns>
        bool TryGetValueAs<TValue>(string key, out TValue value);
    }
}
