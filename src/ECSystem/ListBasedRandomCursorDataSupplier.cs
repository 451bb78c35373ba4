using System;
using System.Collections.Generic;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// Supplies the elements of a list to a <see cref="PageableContainer{T}"/>, giving access to any
   /// range of them.
   /// </summary>
   /// <typeparam name="T">The type of the elements.</typeparam>
   public class ListBasedRandomCursorDataSupplier<T> : IPageableContainerRandomAccessDataSupplier<T>
   {
      /// <summary>
      /// Creates a supplier of the elements of a list.
      /// </summary>
      /// <param name="items">The elements to supply.</param>
      public ListBasedRandomCursorDataSupplier( IList<T> items )
      {
         m_items = items;
      }

      #region IPageableContainerRandomAccessDataSupplier<T> Members

      /// <summary>
      /// The elements of the list in list order.
      /// </summary>
      public IEnumerable<T> Items
      {
         get { return m_items; }
      }

      /// <summary>
      /// The number of elements in the list.
      /// </summary>
      public int Count
      {
         get { return m_items.Count; }
      }

      /// <summary>
      /// Returns the elements from index on, at most count of them; the range ends at the end of
      /// the list.
      /// </summary>
      /// <param name="index">The index of the first element.</param>
      /// <param name="count">The number of elements wanted.</param>
      /// <returns>The elements of the range.</returns>
      public IEnumerable<T> ItemsInRange( int index, int count )
      {
         int end = Math.Min( index + count, m_items.Count );
         for ( int i = index; i < end; ++i )
         {
            yield return m_items[i];
         }
      }

      #endregion

      #region IDisposable Members

      /// <summary>
      /// Releases the list; the list itself belongs to the caller and is left as it is.
      /// </summary>
      public void Dispose()
      {
         m_items = new T[0];
      }

      #endregion

      #region ATTRIBUTES

      /// <summary>
      /// The elements to supply.
      /// </summary>
      private IList<T> m_items;

      #endregion ATTRIBUTES
   }
}
