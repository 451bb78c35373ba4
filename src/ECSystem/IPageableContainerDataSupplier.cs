using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// An interface used for supplying new elements into the container.
   /// </summary>
   /// <typeparam name="T"> The presented type instances. </typeparam>
   public interface IPageableContainerDataSupplier<T> : IDisposable
   {
      /// <summary>
      /// Gets an enumerable data items source.
      /// </summary>
      IEnumerable<T> Items { get; }
   }
}
