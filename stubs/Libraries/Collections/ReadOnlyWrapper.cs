// Stand-in for the maker's RENRALIO.Collections library: ReadOnlyWrapper (own code, written from its callers).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RENRALIO.Collections
{
    /// <summary>
    /// A read-only view of a list. It shows the wrapped list as it is at each access; every
    /// change through the view throws <see cref="System.NotSupportedException"/>.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class ReadOnlyWrapper<T> : ReadOnlyCollection<T>
    {
        /// <summary>
        /// Initializes a new view of the list.
        /// </summary>
        /// <param name="list">The list to show.</param>
        public ReadOnlyWrapper(IList<T> list)
            : base(list)
        {
        }
    }
}
