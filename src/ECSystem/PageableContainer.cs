using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem
{
   /// <summary>
   /// A container that presents the elements of a data supplier page by page. A forward cursor
   /// supplier is read in order, one page after the other; a random access supplier is asked for
   /// exactly the page that is needed. Loaded pages are cached as the cached page count says.
   /// </summary>
   /// <remarks>
   /// <para>
   /// Every container is registered with <see cref="PageableContainerService"/> under its
   /// <see cref="ID"/> until it is disposed, so that a remote party can attach to it. Only the
   /// identity, the counts and the session and connection travel when the container is serialized;
   /// a copy received from a service reads its pages from the original through
   /// <see cref="AttachToRemoteService"/>.
   /// </para>
   /// <para>
   /// The element count given to the constructor is taken as it is until a forward cursor reaches
   /// the end of its data; from then on the number of elements actually read is the count. A
   /// negative count means the count is not known yet and is worked out when it is first asked
   /// for.
   /// </para>
   /// </remarks>
   /// <typeparam name="T">The type of the elements.</typeparam>
   [DataContract]
   public class PageableContainer<T> : IPageableContainer, IPageableContainerRandomAccessDataSupplier<T>, IEnumerable<T>
   {
      #region Constants

      /// <summary>
      /// Page size that puts all elements into one page.
      /// </summary>
      public const int AllRemainingData = -1;

      #endregion

      #region Constructors

      /// <summary>
      /// Creates a container of the elements the supplier provides for a repository connection;
      /// all pages read are cached.
      /// </summary>
      /// <param name="connection">The connection that produced the elements.</param>
      /// <param name="count">The number of elements; negative if not known.</param>
      /// <param name="pageSize">The number of elements per page, or <see cref="AllRemainingData"/>.</param>
      /// <param name="supplier">The supplier of the elements; the container owns it.</param>
      public PageableContainer(RepositoryConnection connection, int count, int pageSize, IPageableContainerDataSupplier<T> supplier)
         : this(connection, count, pageSize, -1, supplier)
      {
      }

      /// <summary>
      /// Creates a container of the elements the supplier provides for a repository connection.
      /// </summary>
      /// <param name="connection">The connection that produced the elements.</param>
      /// <param name="count">The number of elements; negative if not known.</param>
      /// <param name="pageSize">The number of elements per page, or <see cref="AllRemainingData"/>.</param>
      /// <param name="cachedPageCount">
      /// The number of recently used pages kept besides the page read last, when pages can be read
      /// again; 0 keeps only the page read last, a negative value keeps all pages.
      /// </param>
      /// <param name="supplier">The supplier of the elements; the container owns it.</param>
      public PageableContainer(RepositoryConnection connection, int count, int pageSize, int cachedPageCount, IPageableContainerDataSupplier<T> supplier)
         : this(connection != null ? connection.Session : null, connection, count, pageSize, cachedPageCount, supplier)
      {
      }

      /// <summary>
      /// Creates a container of the elements the supplier provides for a session without a
      /// repository connection; all pages read are cached.
      /// </summary>
      /// <param name="session">The session the container belongs to.</param>
      /// <param name="count">The number of elements; negative if not known.</param>
      /// <param name="pageSize">The number of elements per page, or <see cref="AllRemainingData"/>.</param>
      /// <param name="supplier">The supplier of the elements; the container owns it.</param>
      public PageableContainer(ECSession session, int count, int pageSize, IPageableContainerDataSupplier<T> supplier)
         : this(session, null, count, pageSize, -1, supplier)
      {
      }

      /// <summary>
      /// Creates a container holding the elements of a list in one page.
      /// </summary>
      /// <param name="connection">The connection the elements belong to.</param>
      /// <param name="elements">The elements.</param>
      public PageableContainer(RepositoryConnection connection, IList<T> elements)
         : this(connection, elements.Count, AllRemainingData, new ListBasedRandomCursorDataSupplier<T>(elements))
      {
      }

      private PageableContainer(ECSession session, RepositoryConnection connection, int count, int pageSize, int cachedPageCount, IPageableContainerDataSupplier<T> supplier)
      {
         m_id = Guid.NewGuid().ToString();
         m_session = session;
         m_connection = connection;
         m_count = count;
         m_pageSize = pageSize;
         m_cachedPageCount = cachedPageCount;
         m_supplier = supplier;
         m_randomSupplier = supplier as IPageableContainerRandomAccessDataSupplier<T>;
         m_hasRandomAccess = m_randomSupplier != null;
         InitializePageCache();

         PageableContainerService.Register(this);
      }

      #endregion

      #region Identification

      /// <summary>
      /// The identifier under which the container is registered with
      /// <see cref="PageableContainerService"/>.
      /// </summary>
      public string ID
      {
         get { return m_id; }
      }

      /// <summary>
      /// The repository connection the elements belong to; <c>null</c> for a container made for a
      /// session only.
      /// </summary>
      public RepositoryConnection Connection
      {
         get { return m_connection; }
         set { m_connection = value; }
      }

      /// <summary>
      /// The session the container belongs to.
      /// </summary>
      public ECSession Session
      {
         get
         {
            if (m_session == null && m_connection != null)
            {
               return m_connection.Session;
            }
            return m_session;
         }
      }

      /// <summary>
      /// <c>true</c> once the container has been disposed.
      /// </summary>
      public bool Disposed
      {
         get { return m_disposed; }
      }

      /// <summary>
      /// <c>true</c> when any page can be read directly, that is when the supplier is a random
      /// access supplier or the container reads its pages from a remote service.
      /// </summary>
      public bool HasRandomAccessDataSupplier
      {
         get { return m_hasRandomAccess; }
      }

      #endregion

      #region Elements

      /// <summary>
      /// The element at the given index of the whole sequence.
      /// </summary>
      /// <param name="elementIndex">The index of the element.</param>
      /// <returns>The element.</returns>
      /// <exception cref="ArgumentOutOfRangeException">If there is no element at that index.</exception>
      public T GetElement(int elementIndex)
      {
         if (elementIndex < 0)
         {
            throw ThrowingPolicy.Apply(new ArgumentOutOfRangeException("elementIndex"));
         }

         int page = 0;
         int offset = elementIndex;
         if (m_pageSize > 0)
         {
            page = elementIndex / m_pageSize;
            offset = elementIndex % m_pageSize;
         }

         List<T> elements = LoadPage(page);
         if (offset >= elements.Count)
         {
            throw ThrowingPolicy.Apply(new ArgumentOutOfRangeException("elementIndex"));
         }
         return elements[offset];
      }

      /// <summary>
      /// The element at the given index of the whole sequence.
      /// </summary>
      /// <param name="i">The index of the element.</param>
      /// <returns>The element.</returns>
      public T this[int i]
      {
         get { return GetElement(i); }
      }

      /// <summary>
      /// The elements of the current page; empty when the current page holds none.
      /// </summary>
      public IEnumerable<T> ElementsInCurrentPage
      {
         get { return new ReadOnlyCollection<T>(LoadPage(m_currentPage)); }
      }

      /// <summary>
      /// The elements of all pages, read page by page as the enumeration proceeds. The current
      /// page does not change.
      /// </summary>
      public IEnumerable<T> ElementsInAllPages
      {
         get
         {
            for (int page = 0; page < PageCount || MoreDataAvailable; ++page)
            {
               List<T> elements = LoadPage(page);
               if (elements.Count == 0)
               {
                  yield break;
               }
               foreach (T element in elements)
               {
                  yield return element;
               }
            }
         }
      }

      #endregion

      #region Paging

      /// <summary>
      /// The total number of elements.
      /// </summary>
      public virtual int Count
      {
         get
         {
            if (m_count < 0)
            {
               ResolveCount();
            }
            return m_count;
         }
      }

      /// <summary>
      /// The number of elements per page; zero or negative when all elements are in one page.
      /// </summary>
      public int PageSize
      {
         get { return m_pageSize; }
      }

      /// <summary>
      /// The number of pages.
      /// </summary>
      public int PageCount
      {
         get
         {
            int count = Count;
            if (count <= 0)
            {
               return 0;
            }
            if (m_pageSize <= 0)
            {
               return 1;
            }
            return (count + m_pageSize - 1) / m_pageSize;
         }
      }

      /// <summary>
      /// The zero-based index of the current page.
      /// </summary>
      public int CurrentPage
      {
         get { return m_currentPage; }
      }

      /// <summary>
      /// Makes the first page the current page.
      /// </summary>
      public void FirstPage()
      {
         m_currentPage = 0;
      }

      /// <summary>
      /// Makes the last page the current page.
      /// </summary>
      public void LastPage()
      {
         m_currentPage = Math.Max(0, PageCount - 1);
      }

      /// <summary>
      /// Moves to the next page; stays on the last page when there is no further page.
      /// </summary>
      public void NextPage()
      {
         if (m_currentPage + 1 < PageCount || MoreDataAvailable)
         {
            ++m_currentPage;
         }
      }

      /// <summary>
      /// Moves to the previous page; stays on the first page.
      /// </summary>
      public void PreviousPage()
      {
         if (m_currentPage > 0)
         {
            --m_currentPage;
         }
      }

      /// <summary>
      /// Makes the page with the given zero-based index the current page.
      /// </summary>
      /// <param name="index">The page index.</param>
      /// <exception cref="ArgumentOutOfRangeException">If there is no such page.</exception>
      public void GotoPage(int index)
      {
         if (index < 0 || (index > 0 && index >= PageCount && !MoreDataAvailable))
         {
            throw ThrowingPolicy.Apply(new ArgumentOutOfRangeException("index"));
         }
         m_currentPage = index;
      }

      #endregion

      #region Remote access

      /// <summary>
      /// Attaches a container received from a service to the container it was made from, so that
      /// its pages are read from there. When a <see cref="RepositoryConnectionContext"/> for the
      /// same connection is open, the container takes that connection object.
      /// </summary>
      public virtual void AttachToRemoteService()
      {
         RepositoryConnection contextConnection = RepositoryConnectionContext.Connection;
         if (contextConnection != null && (m_connection == null || m_connection.ConnectionID == contextConnection.ConnectionID))
         {
            m_connection = contextConnection;
         }

         PageableContainerServiceWCFClient client = new PageableContainerServiceWCFClient();
         client.Attach(Session, m_connection, m_id);
         m_serviceClient = client;
         m_hasRandomAccess = true;
         ClearPageCache();
      }

      /// <summary>
      /// The client of the remote container this container is attached to; <c>null</c> when the
      /// container reads its elements locally.
      /// </summary>
      protected PageableContainerServiceWCFClient ServiceClient
      {
         get { return m_serviceClient; }
      }

      #endregion

      #region Overridables

      /// <summary>
      /// Called for each element as it is read from the supplier; the element returned is the one
      /// the container keeps.
      /// </summary>
      /// <param name="element">The element just read.</param>
      /// <returns>The element to keep.</returns>
      protected virtual T OnElementLoaded(T element)
      {
         return element;
      }

      /// <summary>
      /// Whether the supplier may be disposed as soon as every element is held in the page cache.
      /// </summary>
      protected virtual bool CanDisposeSupplierEarly
      {
         get { return true; }
      }

      /// <summary>
      /// Drops the cached pages, so that they are read again from the supplier or the remote
      /// container; a forward cursor starts again from the beginning of the supplier's data. Pages
      /// are kept when there is nothing left to read them from.
      /// </summary>
      protected void ClearPageCache()
      {
         if (m_supplier == null && m_serviceClient == null)
         {
            return;
         }
         m_pageCache.Clear();
         m_recentPages.Clear();
         ResetCursor();
      }

      #endregion

      #region Page loading

      /// <summary>
      /// <c>true</c> while a forward cursor may still deliver elements beyond the ones read.
      /// </summary>
      private bool MoreDataAvailable
      {
         get { return m_serviceClient == null && m_randomSupplier == null && m_supplier != null && !m_endOfData; }
      }

      /// <summary>
      /// Whether a page dropped from the cache can be read again.
      /// </summary>
      private bool CanReloadPages
      {
         get { return m_serviceClient != null || m_randomSupplier != null; }
      }

      /// <summary>
      /// Returns the elements of a page, from the cache or from the source of the elements. A page
      /// beyond the data is empty.
      /// </summary>
      private List<T> LoadPage(int page)
      {
         if (m_disposed)
         {
            throw ThrowingPolicy.Apply(new ObjectDisposedException(GetType().Name));
         }

         List<T> elements;
         if (m_pageCache.TryGetValue(page, out elements))
         {
            m_recentPages.Remove(page);
            m_recentPages.AddLast(page);
            return elements;
         }

         if (m_serviceClient != null)
         {
            elements = ReadPageFromService(page);
         }
         else if (m_randomSupplier != null)
         {
            elements = ReadPageFromRandomAccessSupplier(page);
         }
         else if (m_supplier != null)
         {
            return ReadPageFromCursor(page);
         }
         else
         {
            throw ThrowingPolicy.Apply(new ProgrammerException("Page {0} of container {1} is neither cached nor can it be read: the container has no data supplier and is not attached to a remote service.", page, m_id));
         }

         CachePage(page, elements);
         ReleaseSupplierIfAllCached();
         return elements;
      }

      private List<T> ReadPageFromService(int page)
      {
         m_serviceClient.GotoPage(page);
         List<T> elements = new List<T>();
         foreach (object element in m_serviceClient.ElementsInCurrentPage())
         {
            elements.Add(OnElementLoaded((T)element));
         }
         return elements;
      }

      private List<T> ReadPageFromRandomAccessSupplier(int page)
      {
         List<T> elements = new List<T>();
         int supplierCount = m_randomSupplier.Count;
         int start = m_pageSize > 0 ? page * m_pageSize : (page == 0 ? 0 : supplierCount);
         int size = m_pageSize > 0 ? m_pageSize : supplierCount;
         size = Math.Min(size, supplierCount - start);
         if (size > 0)
         {
            foreach (T element in m_randomSupplier.ItemsInRange(start, size))
            {
               elements.Add(OnElementLoaded(element));
            }
         }
         return elements;
      }

      /// <summary>
      /// Reads pages from the forward cursor up to the requested one. Every page read is cached,
      /// since the cursor cannot go back to it.
      /// </summary>
      private List<T> ReadPageFromCursor(int page)
      {
         if (m_cursor == null)
         {
            m_cursor = m_supplier.Items.GetEnumerator();
         }

         while (m_cursorPage <= page && !m_endOfData)
         {
            List<T> elements = new List<T>();
            while (m_pageSize <= 0 || elements.Count < m_pageSize)
            {
               if (!m_cursor.MoveNext())
               {
                  m_endOfData = true;
                  break;
               }
               elements.Add(OnElementLoaded(m_cursor.Current));
            }
            m_cursorCount += elements.Count;

            if (elements.Count > 0)
            {
               CachePage(m_cursorPage, elements);
               ++m_cursorPage;
            }
            if (m_endOfData)
            {
               m_count = m_cursorCount;
            }
         }

         ReleaseSupplierIfAllCached();

         List<T> result;
         if (!m_pageCache.TryGetValue(page, out result))
         {
            result = new List<T>();
         }
         return result;
      }

      /// <summary>
      /// Works out an unknown count from the source of the elements.
      /// </summary>
      private void ResolveCount()
      {
         if (m_serviceClient != null)
         {
            m_count = m_serviceClient.Count();
         }
         else if (m_randomSupplier != null)
         {
            m_count = m_randomSupplier.Count;
         }
         else if (m_supplier != null && !m_disposed)
         {
            ReadPageFromCursor(int.MaxValue);
         }
      }

      /// <summary>
      /// Puts a page into the cache and drops the least recently used pages the caching mode does
      /// not keep.
      /// </summary>
      private void CachePage(int page, List<T> elements)
      {
         m_pageCache[page] = elements;
         m_recentPages.Remove(page);
         m_recentPages.AddLast(page);

         if (!CanReloadPages || CachingMode == PageCachingMode.AllPages)
         {
            return;
         }

         int capacity = CachingMode == PageCachingMode.CurrentPageOnly ? 1 : m_cachedPageCount + 1;
         while (m_recentPages.Count > capacity)
         {
            int oldest = m_recentPages.First.Value;
            m_recentPages.RemoveFirst();
            m_pageCache.Remove(oldest);
         }
      }

      private PageCachingMode CachingMode
      {
         get
         {
            if (m_cachedPageCount < 0)
            {
               return PageCachingMode.AllPages;
            }
            return m_cachedPageCount == 0 ? PageCachingMode.CurrentPageOnly : PageCachingMode.RecentPages;
         }
      }

      /// <summary>
      /// Disposes the supplier once every element is in the page cache, if the container allows
      /// it.
      /// </summary>
      private void ReleaseSupplierIfAllCached()
      {
         if (m_supplier == null)
         {
            return;
         }

         bool allCached;
         if (m_randomSupplier == null)
         {
            allCached = m_endOfData;
         }
         else
         {
            allCached = CachingMode == PageCachingMode.AllPages && m_count >= 0 && m_pageCache.Count >= PageCount;
         }

         if (allCached && CanDisposeSupplierEarly)
         {
            ReleaseSupplier();
         }
      }

      private void ReleaseSupplier()
      {
         if (m_cursor != null)
         {
            m_cursor.Dispose();
            m_cursor = null;
         }
         if (m_supplier != null)
         {
            m_supplier.Dispose();
            m_supplier = null;
            m_randomSupplier = null;
         }
      }

      /// <summary>
      /// Puts a forward cursor back to the beginning of the supplier's data.
      /// </summary>
      private void ResetCursor()
      {
         if (m_cursor != null)
         {
            m_cursor.Dispose();
            m_cursor = null;
         }
         m_cursorPage = 0;
         m_cursorCount = 0;
         m_endOfData = false;
      }

      private void InitializePageCache()
      {
         m_pageCache = new Dictionary<int, List<T>>();
         m_recentPages = new LinkedList<int>();
      }

      [OnDeserializing]
      private void OnDeserializing(StreamingContext context)
      {
         InitializePageCache();
      }

      #endregion

      #region IPageableContainer Members

      object IPageableContainer.GetElement(int elementIndex)
      {
         return GetElement(elementIndex);
      }

      object IPageableContainer.this[int i]
      {
         get { return GetElement(i); }
      }

      IEnumerable IPageableContainer.ElementsInCurrentPage
      {
         get { return ElementsInCurrentPage; }
      }

      IEnumerable IPageableContainer.ElementsInAllPages
      {
         get { return ElementsInAllPages; }
      }

      #endregion

      #region IEnumerable<T> Members

      /// <summary>
      /// Enumerates the elements of all pages, as <see cref="ElementsInAllPages"/> does.
      /// </summary>
      /// <returns>The enumerator.</returns>
      public IEnumerator<T> GetEnumerator()
      {
         return ElementsInAllPages.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      #endregion

      #region IPageableContainerRandomAccessDataSupplier<T> Members

      IEnumerable<T> IPageableContainerDataSupplier<T>.Items
      {
         get { return ElementsInAllPages; }
      }

      IEnumerable<T> IPageableContainerRandomAccessDataSupplier<T>.ItemsInRange(int index, int count)
      {
         int position = index;
         int end = index + count;
         while (position < end)
         {
            int page = m_pageSize > 0 ? position / m_pageSize : 0;
            int offset = m_pageSize > 0 ? position % m_pageSize : position;
            List<T> elements = LoadPage(page);
            if (offset >= elements.Count)
            {
               yield break;
            }
            for (int i = offset; i < elements.Count && position < end; ++i, ++position)
            {
               yield return elements[i];
            }
         }
      }

      #endregion

      #region IDisposable Members

      /// <summary>
      /// Disposes the supplier, closes the connection to a remote container and removes the
      /// container from <see cref="PageableContainerService"/>.
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Releases what the container holds.
      /// </summary>
      /// <param name="disposing"><c>true</c> when called from <see cref="Dispose()"/>.</param>
      protected virtual void Dispose(bool disposing)
      {
         if (m_disposed)
         {
            return;
         }

         if (disposing)
         {
            PageableContainerService.Unregister(this);
            ReleaseSupplier();

            if (m_serviceClient != null)
            {
               try
               {
                  m_serviceClient.Close();
               }
               catch
               {
                  m_serviceClient.Abort();
               }
               m_serviceClient = null;
            }

            m_pageCache.Clear();
            m_recentPages.Clear();
         }
         m_disposed = true;
      }

      #endregion

      #region Fields

      [DataMember]
      private string m_id;

      [DataMember]
      private ECSession m_session;

      [DataMember]
      private RepositoryConnection m_connection;

      [DataMember]
      private int m_count;

      [DataMember]
      private int m_pageSize;

      [DataMember]
      private int m_cachedPageCount;

      private int m_currentPage;
      private bool m_disposed;
      private bool m_hasRandomAccess;

      /// <summary>
      /// The source of the elements; <c>null</c> once released or for a container received from a
      /// service.
      /// </summary>
      private IPageableContainerDataSupplier<T> m_supplier;

      /// <summary>
      /// <see cref="m_supplier"/> when it gives random access, else <c>null</c>.
      /// </summary>
      private IPageableContainerRandomAccessDataSupplier<T> m_randomSupplier;

      private PageableContainerServiceWCFClient m_serviceClient;

      /// <summary>
      /// The enumerator of a forward cursor supplier, positioned after the last element read.
      /// </summary>
      private IEnumerator<T> m_cursor;

      /// <summary>
      /// The index of the page the forward cursor reads next.
      /// </summary>
      private int m_cursorPage;

      /// <summary>
      /// The number of elements the forward cursor has read.
      /// </summary>
      private int m_cursorCount;

      /// <summary>
      /// <c>true</c> once the forward cursor has reached the end of its data.
      /// </summary>
      private bool m_endOfData;

      private Dictionary<int, List<T>> m_pageCache;

      /// <summary>
      /// The cached page indexes, the least recently used first.
      /// </summary>
      private LinkedList<int> m_recentPages;

      #endregion
   }
}
