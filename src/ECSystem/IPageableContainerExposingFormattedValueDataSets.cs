using System;
using System.Data;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// An interface that exposes the formatted values of the paged content via ADO DataSets.
   /// </summary>
   public interface IPageableContainerExposingFormattedValueDataSets : IDisposable
   {
      /// <summary>
      /// Returns the formatted values for all pages (i.e., all of the elements) as
      /// untyped ADO DataSets, one DataTable per type (for content, type is concrete type; for
      /// navigation, the base class NavNode).
      /// </summary>
      /// <returns> A data set, one table per element type. </returns>
      DataSet GetAllAsFormattedValuesDataSet();

      /// <summary>
      /// Returns the formatted values in the current page, if any, as untyped ADO DataSets, one 
      /// DataTable per type (for content, type is concrete type; for navigation, the base class 
      /// NavNode).
      /// </summary>
      /// <returns> A data set, one table per element type. </returns>
      DataSet GetPageAsFormattedValuesDataSet();
   }
}
