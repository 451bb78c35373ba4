using System;
using System.Collections.Generic;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// Supplies the elements of an enumerable to a <see cref="PageableContainer{T}"/> in the order
   /// the enumerable yields them.
   /// </summary>
   /// <typeparam name="T">The type of the elements.</typeparam>
   public class ForwardCursorDataSupplier<T> : IPageableContainerDataSupplier<T>
   {
      /// <summary>
      /// Creates a supplier of the elements of an enumerable.
      /// </summary>
      /// <param name="items">The elements to supply.</param>
      public ForwardCursorDataSupplier( IEnumerable<T> items )
         : this( items, null )
      {
      }

      /// <summary>
      /// Creates a supplier of the elements of an enumerable that is read from a container; the
      /// supplier owns that container and disposes it when it is disposed itself.
      /// </summary>
      /// <param name="items">The elements to supply.</param>
      /// <param name="owner">The container the elements come from, or <c>null</c>.</param>
      public ForwardCursorDataSupplier( IEnumerable<T> items, IPageableContainer owner )
      {
         m_items = items;
         m_owner = owner;
      }

      #region IPageableContainerDataSupplier<T> Members

      /// <summary>
      /// The elements to supply.
      /// </summary>
      /// <exception cref="ObjectDisposedException">If the supplier has been disposed.</exception>
      public IEnumerable<T> Items
      {
         get
         {
            if ( m_disposed )
            {
               throw ThrowingPolicy.Apply( new ObjectDisposedException( "ForwardCursorDataSupplier" ) );
            }
            return m_items;
         }
      }

      #endregion

      #region IDisposable Members

      /// <summary>
      /// Disposes the owning container, if any.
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
         if ( disposing && m_owner != null )
         {
            m_owner.Dispose();
            m_owner = null;
         }
         m_items = null;
         m_disposed = true;
      }

      #endregion PROTECTED METHODS

      #region ATTRIBUTES

      /// <summary>
      /// The elements to supply.
      /// </summary>
      private IEnumerable<T> m_items;

      /// <summary>
      /// The container the elements come from.
      /// </summary>
      private IPageableContainer m_owner;

      /// <summary>
      /// Disposal state of the supplier.
      /// </summary>
      private bool m_disposed;

      #endregion ATTRIBUTES
   }
}
