using System.Collections;
using System.Collections.Generic;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// Presents an enumerable as an enumerable of another element type by casting each element as
   /// it is enumerated.
   /// </summary>
   public static class EnumerableAdapter
   {
      /// <summary>
      /// Returns the elements of source cast to <typeparamref name="TOut"/>.
      /// </summary>
      /// <typeparam name="TOut">The element type wanted.</typeparam>
      /// <typeparam name="TIn">The element type of the source.</typeparam>
      /// <param name="source">The elements to cast.</param>
      /// <returns>The cast elements, read lazily from source.</returns>
      /// <exception cref="System.InvalidCastException">When an element is enumerated that is not a <typeparamref name="TOut"/>.</exception>
      public static IEnumerable<TOut> Create<TOut, TIn>( IEnumerable<TIn> source )
      {
         foreach ( TIn item in source )
         {
            yield return (TOut)(object)item;
         }
      }

      /// <summary>
      /// Returns the elements of an untyped source cast to <typeparamref name="TOut"/>.
      /// </summary>
      /// <typeparam name="TOut">The element type wanted.</typeparam>
      /// <param name="source">The elements to cast.</param>
      /// <returns>The cast elements, read lazily from source.</returns>
      /// <exception cref="System.InvalidCastException">When an element is enumerated that is not a <typeparamref name="TOut"/>.</exception>
      public static IEnumerable<TOut> Create<TOut>( IEnumerable source )
      {
         foreach ( object item in source )
         {
            yield return (TOut)item;
         }
      }
   }
}
