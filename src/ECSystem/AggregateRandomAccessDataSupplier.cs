using System;
using System.Collections.Generic;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// Joins several containers into one sequence with random access: index 0 is the first element
   /// of the first container, and the elements of each further container follow those of the
   /// containers before it.
   /// </summary>
   /// <typeparam name="T">The type of the elements.</typeparam>
   public class AggregateRandomAccessDataSupplier<T> : IPageableContainerRandomAccessDataSupplier<T>
   {
      /// <summary>
      /// Creates a supplier over the given containers. The aggregate owns them and disposes them
      /// when it is disposed.
      /// </summary>
      /// <param name="containers">The containers, in the order of their elements.</param>
      public AggregateRandomAccessDataSupplier( ICollection<PageableContainer<T>> containers )
      {
         m_containers = containers;
      }

      #region IPageableContainerRandomAccessDataSupplier<T> Members

      /// <summary>
      /// The elements of all containers, container by container.
      /// </summary>
      public IEnumerable<T> Items
      {
         get
         {
            foreach ( PageableContainer<T> container in Containers )
            {
               foreach ( T item in container.ElementsInAllPages )
               {
                  yield return item;
               }
            }
         }
      }

      /// <summary>
      /// The sum of the counts of the containers.
      /// </summary>
      public int Count
      {
         get
         {
            int count = 0;
            foreach ( PageableContainer<T> container in Containers )
            {
               count += container.Count;
            }
            return count;
         }
      }

      /// <summary>
      /// Returns the elements from index on, at most count of them, taking them from whichever
      /// containers hold that range.
      /// </summary>
      /// <param name="index">The index of the first element in the joined sequence.</param>
      /// <param name="count">The number of elements wanted.</param>
      /// <returns>The elements of the range.</returns>
      public IEnumerable<T> ItemsInRange( int index, int count )
      {
         int position = index;
         int remaining = count;
         int containerStart = 0;
         foreach ( PageableContainer<T> container in Containers )
         {
            if ( remaining <= 0 )
            {
               yield break;
            }

            int containerCount = container.Count;
            if ( position < containerStart + containerCount )
            {
               int localIndex = position - containerStart;
               int take = Math.Min( remaining, containerCount - localIndex );
               IPageableContainerRandomAccessDataSupplier<T> supplier = container;
               foreach ( T item in supplier.ItemsInRange( localIndex, take ) )
               {
                  yield return item;
               }
               position += take;
               remaining -= take;
            }
            containerStart += containerCount;
         }
      }

      #endregion

      #region IDisposable Members

      /// <summary>
      /// Disposes the containers.
      /// </summary>
      public void Dispose()
      {
         Dispose( true );
         GC.SuppressFinalize( this );
      }

      #endregion

      #region PROTECTED METHODS

      /// <summary>
      /// Called when <see cref="Dispose()"/> is invoked.
      /// </summary>
      /// <param name="disposing"><c>true</c> when called from <see cref="Dispose()"/>.</param>
      protected virtual void Dispose( bool disposing )
      {
         if ( disposing && m_containers != null )
         {
            foreach ( PageableContainer<T> container in m_containers )
            {
               container.Dispose();
            }
         }
         m_containers = null;
      }

      #endregion PROTECTED METHODS

      #region PRIVATE MEMBERS

      private ICollection<PageableContainer<T>> Containers
      {
         get
         {
            if ( m_containers == null )
            {
               throw ThrowingPolicy.Apply( new ObjectDisposedException( "AggregateRandomAccessDataSupplier" ) );
            }
            return m_containers;
         }
      }

      /// <summary>
      /// The containers whose elements are joined.
      /// </summary>
      private ICollection<PageableContainer<T>> m_containers;

      #endregion PRIVATE MEMBERS
   }
}
