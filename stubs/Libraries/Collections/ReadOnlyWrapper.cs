// Stand-in for the maker's RENRALIO.Collections library: ReadOnlyWrapper (own code, written from its callers).
using System;
using System.Collections;
using System.Collections.Generic;
using RENRALIO.Exceptions;

namespace RENRALIO.Collections
{
    /// <summary>
    /// A read-only view of a list. It shows the wrapped list as it is at each access; every
    /// change through the view throws <see cref="NotSupportedException"/>.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class ReadOnlyWrapper<T> : IList<T>
    {
        private readonly IList<T> m_list;

        /// <summary>
        /// Initializes a new view of the list.
        /// </summary>
        /// <param name="list">The list to show.</param>
        public ReadOnlyWrapper(IList<T> list)
        {
            m_list = list;
        }

        /// <summary>
        /// Gets the item at the index; setting throws.
        /// </summary>
        /// <param name="index">The index.</param>
        public T this[int index]
        {
            get { return m_list[index]; }
            set { throw ReadOnlyError(); }
        }

        /// <summary>
        /// Gets the number of items.
        /// </summary>
        public int Count
        {
            get { return m_list.Count; }
        }

        /// <summary>
        /// Gets true: the view cannot be changed.
        /// </summary>
        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the index of the item, or -1.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The index.</returns>
        public int IndexOf(T item)
        {
            return m_list.IndexOf(item);
        }

        /// <summary>
        /// Tells whether the list holds the item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>true when the list holds it.</returns>
        public bool Contains(T item)
        {
            return m_list.Contains(item);
        }

        /// <summary>
        /// Copies the items into the array from the index on.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">The first index to fill.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            m_list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Enumerates the items.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void IList<T>.Insert(int index, T item)
        {
            throw ReadOnlyError();
        }

        void IList<T>.RemoveAt(int index)
        {
            throw ReadOnlyError();
        }

        void ICollection<T>.Add(T item)
        {
            throw ReadOnlyError();
        }

        void ICollection<T>.Clear()
        {
            throw ReadOnlyError();
        }

        bool ICollection<T>.Remove(T item)
        {
            throw ReadOnlyError();
        }

        private static Exception ReadOnlyError()
        {
            return ThrowingPolicy.Apply(new NotSupportedException("The list is read-only."));
        }
    }
}
