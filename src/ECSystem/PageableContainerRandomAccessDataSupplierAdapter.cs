using System;
using System.Collections.Generic;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;
using System.Collections;

namespace RENRALIO.ECSystem
{
   #region PUBLIC CLASSES

   /// <summary>
   /// This class adapts an <see cref="IPageableContainerRandomAccessDataSupplier{TAdaptedType}"/> to an
   /// <see cref="IPageableContainerRandomAccessDataSupplier{T}"/>.  It can be a helpful base class when 
   /// adapting types at the repository level.
   /// </summary>
   /// <typeparam name="T">The <see cref="IPageableContainerDataSupplier{T}"/>'s type.</typeparam>
   /// <typeparam name="TAdaptedType">The <see cref="IPageableContainerDataSupplier{T}"/> being adapted's 
   /// type.</typeparam>
   public class PageableContainerRandomAccessDataSupplierAdapter<T, TAdaptedType> : IPageableContainerRandomAccessDataSupplier<T>
      where T : class
   {
      /// <summary>
      /// Default constructor.
      /// </summary>
      /// <param name="adaptedSupplier">The <see cref="IPageableContainerRandomAccessDataSupplier{TAdaptedType}"/> to 
      /// adapt.</param>
      /// <exception cref="ArgumentNullException">
      /// If <paramref name="adaptedSupplier"/> is <see langword="null"/>.
      /// </exception>
      public PageableContainerRandomAccessDataSupplierAdapter( IPageableContainerRandomAccessDataSupplier<TAdaptedType> adaptedSupplier )
      {
         // Rejecting null here lets every member below use m_adaptedSupplier directly.
         if ( adaptedSupplier == null )
         {
            throw ThrowingPolicy.Apply( new ArgumentNullException( "adaptedSupplier" ) );
         }

         m_adaptedSupplier = adaptedSupplier;
      }

      #region IPageableContainerDataSupplier<T> Members

      /// <summary>
      /// Retrieves the <see cref="IPageableContainerDataSupplier{T}.Items"/> in the specified range
      /// of the container.
      /// </summary>
      /// <param name="index">The starting index of the range.</param>
      /// <param name="count">The number of elements in the range.</param>
      /// <exception cref="ArgumentException">If <paramref name="index"/> is negative.
      /// </exception>
      /// <exception cref="ArgumentException">If <paramref name="count"/> is not at least <c>1</c>.
      /// </exception>
      /// <exception cref="ArgumentException">
      /// If <paramref name="index"/> and <paramref name="count"/> define a range that exceeds the number
      /// of elements available in the <see cref="IPageableContainer"/>.
      /// </exception>
      /// <exception cref="InvalidCastException">
      /// If an object within the range defined by <paramref name="index"/> and <paramref name="count"/>
      /// is not an instance of type <typeparamref name="T"/>.
      /// </exception>
      /// <returns>An <see cref="IEnumerable{T}"/> containing the interfaces controlling
      /// elements of type <typeparamref name="T"/>.</returns>
      public IEnumerable<T> ItemsInRange( int index, int count )
      {
         // Because this is an iterator, neither this call nor the argument checks it makes run
         // until the first MoveNext, not when ItemsInRange is called.
         foreach ( TAdaptedType adaptedType in m_adaptedSupplier.ItemsInRange( index, count ) )
         {
            // Elements are converted one at a time, so an InvalidCastException surfaces at the bad
            // element after earlier ones have already been yielded.
            yield return Convert( adaptedType );
         }
      }

      public IEnumerable<T> Items
      {
         get
         {
            // Each enumeration reads the adapted supplier afresh and converts lazily, just as
            // ItemsInRange does.
            foreach ( TAdaptedType adaptedType in m_adaptedSupplier.Items )
            {
               yield return Convert( adaptedType );
            }
         }
      }
      #endregion

      #region IPageableContainerRandomAccessDataSupplier<T> Members

      /// <include file='../IPageableContainerRandomAccessDataSupplier.xml' path='/IPageableContainerRandomAccessDataSupplier/Count/*'/>
      public int Count
      {
         // Forwarded unchanged, so this counts adapted elements whether or not they will convert
         // to T.
         get
         { return m_adaptedSupplier.Count; }
      }

      #endregion

      #region IDisposable Members

      /// <summary>
      /// Implements <see cref="System.IDisposable.Dispose"/>.
      /// </summary>
      public void Dispose()
      {
         // The adapter owns the adapted supplier, so disposing the adapter disposes it as well.
         Dispose( true );
         // Keeps a finalizer declared by a subclass from running after an explicit Dispose.
         GC.SuppressFinalize( this );
      }

      #endregion

      #region PROTECTED METHODS

      /// <summary>
      /// Called when <see cref="Dispose()"/> is invoked.
      /// </summary>
      /// <remarks><para>This method is called by IDisposable.Dispose().  Sub-classes should override this method prior to invoking
      /// the base implementation.
      /// </para></remarks>
      /// <param name="disposing">This parameter is true if the Dispose operation is intentional, instead of the object being
      /// finalized.</param>
      protected virtual void Dispose( bool disposing )
      {
         // When disposing is false, the adapted supplier is left alone because it is a managed
         // object.
         if ( disposing && m_adaptedSupplier != null )
         {
            m_adaptedSupplier.Dispose();
         }
      }

      /// <summary>
      /// Converts an object found in the <see cref="m_adaptedSupplier"/> to an instance of type
      /// <typeparamref name="T"/>.
      /// </summary>
      /// <param name="item">The object to convert.</param>
      /// <returns>An instance of <typeparamref name="T"/>.</returns>
      protected virtual T Convert( TAdaptedType item )
      {
         // The as cast depends on the T : class constraint; a null item becomes null without an
         // error.
         T result = item as T;
         // Only a non-null item that is not a T fails. For example, with T as string, an object
         // holding "a" converts, while one holding 5 throws.
         if ( result == null && item != null )
         {
            throw ThrowingPolicy.Apply( new InvalidCastException( "Unable to cast object of type '" + typeof( TAdaptedType ).Name + "' to type '" + typeof( T ).Name + "'." ) );
         }
         return result;
      }
      #endregion PROTECTED METHODS

      #region ATTRIBUTES

      /// <summary>
      /// The <see cref="IPageableContainerRandomAccessDataSupplier{TAdaptedType}"/> being adapted to an
      /// <see cref="IPageableContainerRandomAccessDataSupplier{T}"/>.
      /// </summary>
      private IPageableContainerRandomAccessDataSupplier<TAdaptedType> m_adaptedSupplier;
      #endregion ATTRIBUTES
   }
   #endregion
}
