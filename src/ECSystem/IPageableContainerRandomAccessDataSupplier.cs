using System;
using System.Collections.Generic;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// An interface added by and similar to <see cref="IPageableContainerDataSupplier{T}"/> for 
   /// unlimited random item access.
   /// </summary>
   /// <remarks>
   /// <para>
   /// In contrast to <see cref="IPageableContainerDataSupplier{T}"/>, arbitrary index values can be
   /// provided.
   /// </para>
   /// </remarks>
   public interface IPageableContainerRandomAccessDataSupplier<T> : IPageableContainerDataSupplier<T>, IDisposable
   {
      /// <summary>
      /// Total number of items the supplier can provide. Callers rely on it to bound the ranges
      /// they request through ItemsInRange.
      /// </summary>
      int Count { get; }
      /// <summary>
      /// Returns up to count items starting at index. Unlike the Items property, this allows random
      /// access at any offset, so a container can fetch any single page directly.
      /// </summary>
      IEnumerable<T> ItemsInRange(int index, int count);
   }
}
