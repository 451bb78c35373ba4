// Stand-in for the maker's RENRALIO.Collections library: IExtendable (own code, written from its callers).
namespace RENRALIO.Collections
{
    /// <summary>
    /// An object that carries extended data: values stored under string keys by code that does
    /// not own the object's class.
    /// </summary>
    public interface IExtendable
    {
        /// <summary>
        /// Gets read and remove access to the extended data; never null.
        /// </summary>
        IReadAndRemoveNamedValues<object> ExtendedData { get; }

        /// <summary>
        /// Gets add and set access to the extended data.
        /// </summary>
        IAddAndSetNamedValues<object> ExtendedDataValueSetter { get; }
    }
}
