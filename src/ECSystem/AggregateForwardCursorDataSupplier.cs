using System;
using System.Collections.Generic;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// Supplies the elements of several suppliers one after the other: all elements of the first
   /// supplier, then all of the second, and so on.
   /// </summary>
   /// <typeparam name="T">The type of the elements.</typeparam>
   public class AggregateForwardCursorDataSupplier<T> : IPageableContainerDataSupplier<T>
   {
      /// <summary>
      /// Creates a supplier that joins the elements of the given suppliers. The aggregate owns
      /// them: when the sequence of suppliers is itself disposable, disposing the aggregate
      /// disposes the sequence, otherwise it disposes each supplier.
      /// </summary>
      /// <param name="suppliers">The suppliers, in the order their elements are supplied.</param>
      public AggregateForwardCursorDataSupplier( IEnumerable<IPageableContainerDataSupplier<T>> suppliers )
      {
         m_suppliers = suppliers;
      }

      #region IPageableContainerDataSupplier<T> Members

      /// <summary>
      /// The elements of all suppliers, read supplier by supplier as the enumeration proceeds.
      /// </summary>
      public IEnumerable<T> Items
      {
         get
         {
            if ( m_suppliers == null )
            {
               throw ThrowingPolicy.Apply( new ObjectDisposedException( "AggregateForwardCursorDataSupplier" ) );
            }

            foreach ( IPageableContainerDataSupplier<T> supplier in m_suppliers )
            {
               foreach ( T item in supplier.Items )
               {
                  yield return item;
               }
            }
         }
      }

      #endregion

      #region IDisposable Members

      /// <summary>
      /// Disposes the suppliers.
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
         if ( disposing && m_suppliers != null )
         {
            IDisposable disposableSequence = m_suppliers as IDisposable;
            if ( disposableSequence != null )
            {
               disposableSequence.Dispose();
            }
            else
            {
               foreach ( IPageableContainerDataSupplier<T> supplier in m_suppliers )
               {
                  supplier.Dispose();
               }
            }
         }
         m_suppliers = null;
      }

      #endregion PROTECTED METHODS

      #region ATTRIBUTES

      /// <summary>
      /// The suppliers whose elements are joined.
      /// </summary>
      private IEnumerable<IPageableContainerDataSupplier<T>> m_suppliers;

      #endregion ATTRIBUTES
   }
}
