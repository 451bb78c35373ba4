/*
 * Decorates an inner NavNode supplier so that each node it yields carries the stored repository
 * connection. The wrapper owns the inner supplier and disposes it, but it never disposes the
 * connection.
 */
using System;
using System.Collections.Generic;
using RENRALIO.ECSystem;

namespace RENRALIO.EC.Presentation.Navigation
{
    /// <summary>
    /// This wraps another IPageableContainerDataSupplier to set the Connection on each NavNode it returns.
    /// This is used when paging results to ensure that the NavNodes have a valid connection.
    /// </summary>
    class NavNodeDataSupplier : RENRALIO.ECSystem.IPageableContainerDataSupplier<NavNode>, IDisposable
    {
        public NavNodeDataSupplier(RENRALIO.ECSystem.Repository.RepositoryConnection connection, IPageableContainerDataSupplier<NavNode> supplier)
        {
            m_repositoryConnection = connection;
            m_supplier = supplier;
        }

        public IEnumerable<NavNode> Items
        {
            get
            {
                // A null supplier, whether passed in or cleared by Dispose, gives an empty
                // sequence instead of an exception.
                if (m_supplier != null)
                {
                    // The getter is an iterator, so each node is stamped only when the caller
                    // pulls it. Every new enumeration assigns the connection again on the inner
                    // supplier's node objects.
                    foreach (NavNode nn in m_supplier.Items)
                    {
                        nn.Connection = m_repositoryConnection;
                        yield return nn;
                    }
                }
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && m_supplier != null)
            {
                m_supplier.Dispose();
                // Clearing the field makes a second Dispose call do nothing.
                m_supplier = null;
            }
        }

        #endregion IDisposable

        RENRALIO.ECSystem.Repository.RepositoryConnection m_repositoryConnection;
        IPageableContainerDataSupplier<NavNode> m_supplier;
    }
}
