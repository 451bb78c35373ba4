/*
 * Holds navigation results as a pageable NavNode container that may also own one sub-container per
 * provider, keyed by provider name. With sub-containers present, Count adds up their counts, and
 * TryGetIndex offsets a match by the counts of the containers enumerated before it. Both fall back
 * to the container's own data when sub-containers are disposed. Disposing the results disposes
 * every sub-container and drops the dictionary, and early disposal of the supplier is refused
 * while any registered provider in the dictionary supports updates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RENRALIO.Collections;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.EC.Presentation.Navigation
{
    /// <summary>
    /// This class is the implementation of the Navigation services NavigationResults object.
    /// </summary>
    [DataContract]
    public class NavigationResults : PageableContainer<NavNode>, IIndexedDataSupplier<NavNode>
    {
        /// <summary>
        /// Session-based results have no sub-containers, so counting and indexing use only the base
        /// container.
        /// </summary>
        public NavigationResults( ECSession session, int elementCount, int pageSize, IPageableContainerDataSupplier<NavNode> supplier)
            : base(session, elementCount, pageSize, supplier)
        {
            this.PageableContainers = null;
            this.ExtendedParameters = null;
        }

        /// <summary>
        /// Dispose later disposes every container in the dictionary passed here, so that
        /// dictionary's containers belong to these results from now on.
        /// </summary>
        public NavigationResults(RepositoryConnection connection, int elementCount, int pageSize, IPageableContainerDataSupplier<NavNode> supplier, IDictionary<string, PageableContainer<NavNode>> pageableContainers, IExtendedParameters extendedParameters)
            : base(connection, elementCount, pageSize, supplier)
        {
            this.PageableContainers = pageableContainers;
            this.ExtendedParameters = extendedParameters;
        }

        private IExtendedParameters ExtendedParameters
        {
            get;
            set;
        }

        internal IDictionary<string, PageableContainer<NavNode>> PageableContainers
        {
            get;
            private set;
        }

        protected override bool CanDisposeSupplierEarly
        {
            get
            {
                // Without sub-containers the answer is false, not the base class's value.
                if (PageableContainers == null)
                {
                    return false;
                }

                
                NavigationService navigationService = NavigationServiceFactory.GetService();

                foreach (string providerName in PageableContainers.Keys)
                {
                    // One registered provider that supports updates is enough to keep the supplier
                    // alive; names of unregistered providers are skipped.
                    if (navigationService.IsProviderRegistered(providerName) && navigationService.GetProviderPolicy(providerName, this.ExtendedParameters).SupportsUpdate.Supported)
                    {
                        return false;
                    }
                }
                return base.CanDisposeSupplierEarly;
            }
        }

        /// <summary>
        /// Returns the sum of all of the NavigationResults counts.
        /// </summary>
        /// <remarks>This will force all of the containers to be loaded</remarks>
        public override int Count
        {
            get
            {
                if (Disposed)
                {
                    throw new System.ObjectDisposedException("NavigationResults");
                }

                
                if (PageableContainers == null)
                {
                    return base.Count;
                }

                int sum = 0;
                foreach (PageableContainer<NavNode> pageableContainer in PageableContainers.Values)
                {
                    // One disposed sub-container abandons the partial sum and uses the base count
                    // for the whole result; otherwise, e.g., containers of 3 and 5 elements give
                    // 8.
                    if (pageableContainer.Disposed)
                    {
                        return base.Count;                       
                    }

                    sum = sum + pageableContainer.Count;
                }
                return sum;
            }
        }

        private static bool TryGetIndex(PageableContainer<NavNode> container, NavNode navNode, out int index)
        {
            // This is a linear scan over every page; null elements are skipped but still advance
            // the position, so the index matches the element's place in the full sequence.
            index = -1;
            int count = 0;
            foreach (NavNode navElement in container.ElementsInAllPages)
            {
                if (navElement != null && navElement.Key.Equals(navNode.Key))
                {
                    index = count;
                    return true;
                }
                count++;
            }
            return false;
        }

        #region IIndexedDataSupplier<NavNode> Members

        public bool TryGetIndex(NavNode item, out int index)
        {
            index = -1;
            if (item == null)
            {
                return false;
            }

            if (this.PageableContainers != null)
            {
                // retVal stays true only when every sub-container is disposed or the dictionary is
                // empty, and only then are the results' own elements searched.
                bool retVal = true;
                int startIndex = 0;
                foreach (PageableContainer<NavNode> pageableContainer in this.PageableContainers.Values)
                {
                    if (!pageableContainer.Disposed)
                    {
                        retVal = false;

                        IIndexedDataSupplier<NavNode> indexedDataSupplier = pageableContainer as IIndexedDataSupplier<NavNode>;
                        if (indexedDataSupplier != null)
                        {
                            if (indexedDataSupplier.TryGetIndex(item, out index))
                            {
                                // The local index is offset by the counts of the undisposed
                                // containers enumerated before this one; e.g. a first container of
                                // 3 elements and a match at 1 in the second give 4.
                                index = index + startIndex;
                                return true;
                            }
                        }
                        else
                        {
                            if (TryGetIndex(pageableContainer, item, out index))
                            {
                                index = index + startIndex;
                                return true;
                            } 
                        }
                        // Disposed containers add nothing to the offset.
                        startIndex += pageableContainer.Count;

                    }
                }

                if (retVal && TryGetIndex(this, item, out index))
                {
                    return true;
                }
            }
            else
            {
                if (TryGetIndex(this, item, out index))
                {
                    return true;
                } 
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Exposes the base page-cache clearing to other code in the assembly.
        /// </summary>
        internal void ClearCache()
        {
            ClearPageCache();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && PageableContainers != null)
            {
                foreach (PageableContainer<NavNode> pageableContainer in PageableContainers.Values)
                {
                    pageableContainer.Dispose();
                }
                // Setting the dictionary to null makes a repeated Dispose skip the loop.
                PageableContainers = null;
            }
            base.Dispose(disposing);
        }
        
    }
}
