namespace RENRALIO.EC.Presentation.Navigation
{
   /// <summary>
   /// The interface to be implemented by class implementing IPageableContainerDataSupplier
   /// that are expected to contain monotonically increasing instance identifiers; this is
   /// true of <see cref="NavigationModelPageableContainer"/> (of <see cref="NavNode"/>'s),
   /// <see cref="ContentServicePageableContainer"/> (of <see cref="RENRALIO.CCLObj.Instance.ICCLInstance"/>'s),
   /// and QueryResultPageableContainer with ordered query results.
   /// </summary>
   /// <typeparam name="T"> the item type returned by <see cref="IPageableContainerDataSupplier.Items"/>. </typeparam>
   public interface IIndexedDataSupplier<T>
   {
      /// <summary>
      /// Looks up the position of an item among the supplied items. It returns false when the item
      /// has no index, and the out value should not be used in that case. Implementers are expected
      /// to assign monotonically increasing identifiers, so indexes follow the order of the items.
      /// </summary>
      bool TryGetIndex(T item, out int index);
   }
}
