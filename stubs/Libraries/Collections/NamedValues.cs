// Stand-in for the maker's RENRALIO.Collections library: helper of the named-value bags (own code, written from its callers).
namespace RENRALIO.Collections
{
    /// <summary>
    /// Conversion of a stored value to the type a reader asks for.
    /// </summary>
    internal static class NamedValues
    {
        /// <summary>
        /// Gives the stored value as TValue when it is one, or when it is null and TValue can hold
        /// null.
        /// </summary>
        /// <param name="stored">The stored value.</param>
        /// <param name="value">The value as TValue, or the default of TValue.</param>
        /// <returns>true when the value could be given as TValue.</returns>
        internal static bool TryConvert<TValue>(object stored, out TValue value)
        {
            if (stored is TValue)
            {
                value = (TValue)stored;
                return true;
            }
            value = default(TValue);
            return stored == null && value == null;
        }
    }
}
