// Stand-in for the maker's RENRALIO.Collections library: IAddAndSetNamedValues (own code, written from its callers).
namespace RENRALIO.Collections
{
    /// <summary>
    /// Add and set access to values stored under string keys.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    public interface IAddAndSetNamedValues<T>
    {
        /// <summary>
        /// Sets the value stored under the key, replacing any value stored there.
        /// </summary>
        /// <param name="key">The key.</param>
        T this[string key] { set; }

        /// <summary>
        /// Adds a value under a key that holds none yet; throws <see cref="System.ArgumentException"/>
        /// when the key is taken.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        void Add(string key, T value);
    }
}
