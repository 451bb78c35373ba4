using System;
using System.Data;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// An extension of IPageableContainer that windows access to the paged content via ADO DataSets.
   /// </summary>
   public interface IPageableContainerExposingDataSets : IPageableContainer, IDisposable
   {
      /// <summary>
      /// Returns all pages (i.e., all of the elements) as untyped ADO DataSets, one DataTable per type
      /// (for content, type is concrete type; for navigation, the base class NavNode).
      /// </summary>
      /// <returns> A data set, one table per element type. </returns>
      DataSet GetAllAsDataSet();

      /// <summary>
      /// Returns the elements in the current page as as untyped ADO DataSets, one DataTable per type
      /// (for content, type is concrete type; for navigation, the base class NavNode).
      /// </summary>
      /// <returns> A data set, one table per element type. </returns>
      DataSet GetPageAsDataSet();
   }
}
