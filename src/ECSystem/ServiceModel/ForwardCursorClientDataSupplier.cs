using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using RENRALIO.EC.Persistence;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// Supplies, on the service side, the elements of a pageable container that lives on the
    /// client: each page is fetched through the client's persistence callback, which returns the
    /// client container's current page and moves it on to the next one.
    /// </summary>
    /// <typeparam name="T">The type of the elements.</typeparam>
    internal class ForwardCursorClientDataSupplier<T> : IPageableContainerDataSupplier<T>
    {
        /// <summary>
        /// Creates a supplier for the client container with the given ID.
        /// </summary>
        /// <param name="connection">The connection of the elements; the pages are fetched inside a
        /// <see cref="RepositoryConnectionContext"/> of it.</param>
        /// <param name="containerId">The ID of the container on the client.</param>
        /// <param name="callback">The callback channel to the client.</param>
        /// <param name="pageCount">The number of pages of the client container.</param>
        public ForwardCursorClientDataSupplier(RepositoryConnection connection, string containerId, IPersistenceServiceContractCallback callback, int pageCount)
        {
            m_connection = connection;
            m_containerId = containerId;
            m_callback = callback;
            m_pageCount = pageCount;
        }

        #region IPageableContainerDataSupplier<T> Members

        /// <summary>
        /// The elements of the client container, fetched page by page as the enumeration proceeds.
        /// </summary>
        public IEnumerable<T> Items
        {
            get
            {
                if (m_disposed)
                {
                    throw ThrowingPolicy.Apply(new ObjectDisposedException("ForwardCursorClientDataSupplier"));
                }

                for (int page = 0; page < m_pageCount; ++page)
                {
                    foreach (T item in FetchPage())
                    {
                        yield return item;
                    }
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Marks the supplier as disposed; the callback channel belongs to the operation.
        /// </summary>
        public void Dispose()
        {
            m_disposed = true;
        }

        #endregion

        /// <summary>
        /// Fetches the current page of the client container. A fault from the client is rethrown
        /// as the exception the client raised.
        /// </summary>
        private IEnumerable FetchPage()
        {
            try
            {
                using (m_connection != null ? new RepositoryConnectionContext(m_connection) : null)
                {
                    return m_callback.GetPageableContainerCurrentPage(m_connection, m_containerId);
                }
            }
            catch (FaultException<ExceptionSerializationInfo> exception)
            {
                Exception ex = exception.Detail.Deserialize();
                if (ex != null)
                {
                    throw ex;
                }
                throw;
            }
        }

        private RepositoryConnection m_connection;
        private string m_containerId;
        private IPersistenceServiceContractCallback m_callback;
        private int m_pageCount;
        private bool m_disposed;
    }
}
