using System;
using System.Collections;
using System.Collections.Generic;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// Interface to unify access on presentation pages.
   /// For more details search for the interface implementers.
   /// </summary>
   public interface IPageableContainer : IDisposable
   {
      /// <summary>
      /// For internal use only.
      /// 
      /// Attaches the container to the remote service that produced it.
      /// </summary>
      void AttachToRemoteService();

      #region Identification

      /// <summary>
      /// The identifier indicating the connection that produced the paging.
      /// </summary>
      string ID { get; }

      /// <summary>
      /// The RepositoryConnection that created this instance
      /// </summary>
      RepositoryConnection Connection { get; set; }

      /// <summary>
      /// The session the container is associated with.
      /// </summary>
      ECSession Session { get; }

      #endregion

      #region Data Manipulation

      /// <summary>
      /// The element at index elementIndex in the index sequence.
      /// </summary>
      /// <param name="elementIndex"> element index. </param>
      /// <returns> the element. </returns>
      object GetElement(int elementIndex);

      /// <summary>
      /// The element including fields the client asked for at index i.
      /// </summary>
      /// <param name="i"> element index. </param>
      /// <returns> the element as ECNavigationResult; <c>null</c> if that element is not loaded. </returns>
      object this[int i] { get; }

      /// <summary>
      /// An enumerator over the subset containing only ele that are loaded; may be empty but not null.
      /// </summary>
      /// <returns> the loaded elements; may be Empty but not null. </returns>
      IEnumerable ElementsInCurrentPage { get; }

      /// <summary>
      /// An enumerator over all elements from all pages
      /// </summary>
      /// <returns> the loaded elements; may be Empty but not null. </returns>
      IEnumerable ElementsInAllPages { get; }   

      #endregion

      #region Paging

      /// <summary>
      /// Gets the first page.
      /// </summary>
      void FirstPage();

      /// <summary>
      /// Gets the last page.
      /// </summary>
      void LastPage();

      /// <summary>
      /// Gets the next page.
      /// </summary>
      void NextPage();

      /// <summary>
      /// Gets the previous page.
      /// </summary>
      void PreviousPage();

      /// <summary>
      /// Goto the page 'index'.
      /// </summary>
      void GotoPage(int index);

      /// <summary>
      /// total element count.
      /// </summary>
      int Count { get; }

      /// <summary>
      /// The current page index.
      /// </summary>
      int CurrentPage { get; }

      /// <summary>
      /// Page count of the element order.
      /// </summary>
      int PageCount { get; }

      /// <summary>
      /// total size of each page in elements.
      /// </summary>
      int PageSize { get; }

      #endregion
   }
}
