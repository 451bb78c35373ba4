using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// The registry of the pageable containers of this process, and the service through which a
   /// remote client pages through one of them.
   /// </summary>
   /// <remarks>
   /// <para>
   /// Every <see cref="PageableContainer{T}"/> registers itself here under its ID when it is
   /// created and is removed when it is disposed. <see cref="FindContainer"/> looks a container up
   /// for a session.
   /// </para>
   /// <para>
   /// Hosted as a WCF service, one instance serves one client session: <see cref="Attach"/> binds
   /// the session to a registered container, the other operations forward to that container, and
   /// the container is disposed when the session ends.
   /// </para>
   /// </remarks>
   [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
   [ErrorHandlerBehavior]
   public class PageableContainerService : IPageableContainerServiceContract
   {
      #region Registry

      /// <summary>
      /// Returns the container registered under the given ID, provided it belongs to the given
      /// session; <c>null</c> otherwise. A container without a session is found for any session.
      /// </summary>
      /// <param name="session">The session asking for the container.</param>
      /// <param name="containerId">The ID of the container.</param>
      /// <returns>The container, or <c>null</c>.</returns>
      public static IPageableContainer FindContainer(ECSession session, string containerId)
      {
         IPageableContainer container;
         lock (s_containers)
         {
            if (containerId == null || !s_containers.TryGetValue(containerId, out container))
            {
               return null;
            }
         }

         ECSession containerSession = container.Session;
         if (containerSession != null && (session == null || session.ID != containerSession.ID))
         {
            return null;
         }
         return container;
      }

      /// <summary>
      /// Registers a container under its ID.
      /// </summary>
      /// <param name="container">The container.</param>
      internal static void Register(IPageableContainer container)
      {
         lock (s_containers)
         {
            s_containers[container.ID] = container;
         }
      }

      /// <summary>
      /// Removes a container from the registry. Only the registered object itself is removed, not
      /// a copy of it that carries the same ID.
      /// </summary>
      /// <param name="container">The container.</param>
      internal static void Unregister(IPageableContainer container)
      {
         lock (s_containers)
         {
            IPageableContainer registered;
            if (container.ID != null && s_containers.TryGetValue(container.ID, out registered) && ReferenceEquals(registered, container))
            {
               s_containers.Remove(container.ID);
            }
         }
      }

      /// <summary>
      /// The registered containers by ID.
      /// </summary>
      private static readonly Dictionary<string, IPageableContainer> s_containers = new Dictionary<string, IPageableContainer>();

      #endregion

      #region IPageableContainerServiceContract Members

      /// <summary>
      /// Binds this session to the registered container with the given ID.
      /// </summary>
      /// <param name="session">The session of the client.</param>
      /// <param name="containerID">The ID of the container.</param>
      /// <exception cref="EnvironmentalException">If the session has no container with that ID.</exception>
      public void Attach(ECSession session, string containerID)
      {
         IPageableContainer container = FindContainer(session, containerID);
         if (container == null)
         {
            throw ThrowingPolicy.Apply(new EnvironmentalException(string.Format("The containerID {0} does not exist in the context of session {1}", containerID, session != null ? session.ID : null)));
         }
         m_container = container;
      }

      /// <summary>
      /// The element at the given index.
      /// </summary>
      public object GetElement(int elementIndex)
      {
         return m_container.GetElement(elementIndex);
      }

      /// <summary>
      /// The elements of the current page.
      /// </summary>
      public IEnumerable ElementsInCurrentPage()
      {
         return ToArray(m_container.ElementsInCurrentPage);
      }

      /// <summary>
      /// The elements of all pages.
      /// </summary>
      public IEnumerable ElementsInAllPages()
      {
         return ToArray(m_container.ElementsInAllPages);
      }

      /// <summary>
      /// Moves the container to its first page.
      /// </summary>
      public void FirstPage()
      {
         m_container.FirstPage();
      }

      /// <summary>
      /// Moves the container to its last page.
      /// </summary>
      public void LastPage()
      {
         m_container.LastPage();
      }

      /// <summary>
      /// Moves the container to its next page.
      /// </summary>
      public void NextPage()
      {
         m_container.NextPage();
      }

      /// <summary>
      /// Moves the container to its previous page.
      /// </summary>
      public void PreviousPage()
      {
         m_container.PreviousPage();
      }

      /// <summary>
      /// Moves the container to the page with the given zero-based index.
      /// </summary>
      public void GotoPage(int index)
      {
         m_container.GotoPage(index);
      }

      /// <summary>
      /// The number of elements of the container.
      /// </summary>
      public int Count()
      {
         return m_container.Count;
      }

      /// <summary>
      /// The index of the current page of the container.
      /// </summary>
      public int CurrentPage()
      {
         return m_container.CurrentPage;
      }

      /// <summary>
      /// The number of pages of the container.
      /// </summary>
      public int PageCount()
      {
         return m_container.PageCount;
      }

      /// <summary>
      /// The page size of the container.
      /// </summary>
      public int PageSize()
      {
         return m_container.PageSize;
      }

      /// <summary>
      /// All elements as a data set, for a container that exposes data sets.
      /// </summary>
      public DataSet GetAllAsDataSet()
      {
         return DataSetContainer.GetAllAsDataSet();
      }

      /// <summary>
      /// The elements of the current page as a data set, for a container that exposes data sets.
      /// </summary>
      public DataSet GetPageAsDataSet()
      {
         return DataSetContainer.GetPageAsDataSet();
      }

      #endregion

      #region IDisposable Members

      /// <summary>
      /// Disposes the container this session was attached to.
      /// </summary>
      public void Dispose()
      {
         if (m_container != null)
         {
            m_container.Dispose();
            m_container = null;
         }
      }

      #endregion

      #region Private members

      private IPageableContainerExposingDataSets DataSetContainer
      {
         get
         {
            IPageableContainerExposingDataSets container = m_container as IPageableContainerExposingDataSets;
            if (container == null)
            {
               throw ThrowingPolicy.Apply(new ProgrammerException("The container {0} does not expose its elements as data sets.", m_container.ID));
            }
            return container;
         }
      }

      /// <summary>
      /// Copies the elements into an array, so that the reply does not depend on the container's
      /// state once the operation has returned.
      /// </summary>
      private static object[] ToArray(IEnumerable elements)
      {
         ArrayList list = new ArrayList();
         foreach (object element in elements)
         {
            list.Add(element);
         }
         return list.ToArray();
      }

      /// <summary>
      /// The container this session is attached to.
      /// </summary>
      private IPageableContainer m_container;

      #endregion
   }
}
