/*
 * Wraps a random-access NavNode supplier so that every node it yields is bound to one repository
 * connection, while Count and index lookups pass straight through to the wrapped supplier.
 */
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.EC.Presentation.Navigation;

namespace RENRALIO.EC.Presentation.Navigation
{
    internal class NavNodeRandomAccessDataSupplier : NavNodeDataSupplier, IPageableContainerRandomAccessDataSupplier<NavNode>, IIndexedDataSupplier<NavNode>
    {
        RepositoryConnection m_repositoryConnection;
        IPageableContainerRandomAccessDataSupplier<NavNode> m_supplier;
        public NavNodeRandomAccessDataSupplier(RepositoryConnection connection, IPageableContainerRandomAccessDataSupplier<NavNode> supplier)
            : base(connection, supplier)
        {
            m_repositoryConnection = connection;
            // The wrapped supplier is kept here so that Count, ItemsInRange and TryGetIndex can
            // reach it directly.
            m_supplier = supplier;
        }

        #region IPageableContainerRandomAccessDataSupplier<NavNode> Members

        public int Count
        {
            get { return m_supplier.Count; }
        }

        public System.Collections.Generic.IEnumerable<NavNode> ItemsInRange(int index, int count)
        {
            if (m_supplier != null)
            {
                // Nodes are stamped one by one as the caller enumerates, and a null supplier
                // yields an empty range.
                foreach (NavNode navNode in m_supplier.ItemsInRange(index, count))
                {
                    navNode.Connection = m_repositoryConnection;
                    yield return navNode;
                }
            }
        }


        #endregion

        #region IIndexedDataSupplier<NavNode> Members

        public bool TryGetIndex(NavNode item, out int index)
        {
            index = -1;

            // When the wrapped supplier cannot look up indexes, the answer is false with index -1,
            // and no scan is made.
            IIndexedDataSupplier<NavNode> indexedDataSupplier = m_supplier as IIndexedDataSupplier<NavNode>;
            if (indexedDataSupplier != null)
            {
                if (indexedDataSupplier.TryGetIndex(item, out index))
                {
                    return true;
                }
            }

            
            //else just turn back a false
            
            return false;
        }

        #endregion
    }
}
