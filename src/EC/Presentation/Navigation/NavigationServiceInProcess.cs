/*
 * Serves navigation requests by fanning each one out across the filtered navigation providers and
 * merging what they return. GetRootNodes turns each open repository connection into a root node,
 * while GetChildren asks every provider for a child container and wraps them in one aggregated
 * result whose count is their sum. UpdateNodes later walks those same per-provider containers,
 * keyed by provider, to apply change records and build one combined index map. The single-node
 * lookups return the first non-null provider answer, after handling the repository root
 * themselves. The WCF behavior makes one instance serve concurrent calls, so per-call state is
 * kept in locals and only the logger is shared.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Text;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.EC.Plugin;
using RENRALIO.EC.Persistence;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Logging;
using RENRALIO.Logging;
using RENRALIO.Exceptions;
using RENRALIO.Collections;

namespace RENRALIO.EC.Presentation.Navigation
{

    /// <summary>
    ///  The in-process implementation for the <see cref="NavigationService" />.
    /// </summary>
    [ECExtension]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [ErrorHandlerBehavior]
    [ChannelInitializerBehavior]
    [LocalizationBehavior]
    public class NavigationServiceInProcess : NavigationService, INavigationServiceContract
    {

        #region Constructors

        /// <summary>
        /// Leaves the provider list to the base class; the factory's private-service path uses the
        /// other constructor to pass an explicit list of providers.
        /// </summary>
        public NavigationServiceInProcess() : base()
        {
        }

        /// <summary>
        /// Used by NavigationServiceFactory.GetPrivateService, which also registers any provider
        /// that is an event hook handler after building the instance.
        /// </summary>
        public NavigationServiceInProcess(IList<NavigationProvider> providers) : base(providers)
        {
        }

        #endregion

        #region NavigationService Overrides

        /// <summary>
        /// Returns the shared read-only policy, whose SupportsUpdate assertion is false and whose
        /// enforcement is None.
        /// </summary>
        public sealed override NavigationServicePolicy DefaultPolicy
        {
            get
            {
                return NavigationServicePolicy.DefaultPolicy;
            }
        }

        [OperationBehavior(AutoDisposeParameters = false)]
        public sealed override NavigationResults GetRootNodes(ECSession session, int pageSize, IExtendedParameters extendedParameters)
        {
            if (session == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("session"));
            }

            // A session that is present but no longer valid gets its own exception type rather
            // than going through ThrowingPolicy.
            if (!session.IsValid)
            {
                throw new InvalidSessionException();
            }

            // get the service for connections from the parameters if provided, then try the manager
            RepositoryConnectionService connectionService = null;
            // A caller may inject a connection service through the extended parameters; if the
            // lookup leaves it null, the factory's shared service is used instead.
            if (extendedParameters != null && extendedParameters.ContainsKey("RepositoryConnectionService"))
            {
                extendedParameters.TryGetValueAs("RepositoryConnectionService", out connectionService);
            }

            if (connectionService == null)
            {
                connectionService = RepositoryConnectionServiceFactory.GetService();
            }

            ICollection<RepositoryConnection> repositoryConnections = connectionService.GetOpenConnections(session, extendedParameters);

            // create a list of nav nodes from the open connections
            List<NavNode> rootNodes = new List<NavNode>(repositoryConnections.Count);
            foreach (RepositoryConnection repositoryConnection in repositoryConnections)
            {
                // Each open connection becomes exactly one root node, so the result count equals
                // the number of open connections, and zero open connections give an empty result.
                rootNodes.Add(RepositoryRootNavNodeFactory.Get(repositoryConnection));
            }

            // Root nodes are already fully built in memory, so a simple forward cursor over the
            // list is enough.
            ForwardCursorDataSupplier<NavNode> dataSupplier = new ForwardCursorDataSupplier<NavNode>(rootNodes);

            return new NavigationResults(session, rootNodes.Count, pageSize, dataSupplier);
        }

        [OperationBehavior(AutoDisposeParameters = false)]
        public sealed override NavigationResults GetChildren(RepositoryConnection connection, NavNode ecNavNode, int pageSize)
        {
            return GetChildren(connection, ecNavNode, pageSize, null);
        }

        [OperationBehavior(AutoDisposeParameters = false)]
        public sealed override NavigationResults GetChildren(RepositoryConnection connection, NavNode ecNavNode, int pageSize, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            // if the client is asking for the children of the repo root, treat it as if they
            // asked for the children of nothing..
            if (RepositoryRootNavNodeFactory.IsDefaultRootNode(ecNavNode))
            {
                // Nulling the node switches every provider below from GetChildren to GetRootNodes.
                ecNavNode = null;
            }

            // combinedCount sums the providers' container counts; for example, containers of 10
            // and 5 nodes give a result reporting 15. hasRAS starts true and stays true only if
            // every container offers random access, so with no containers it remains true.
            int combinedCount = 0;
            bool hasRAS = true;
            ICollection<string> providers = FilterProviderCollection(ProviderTypes.Navigation, extendedParameters);
            // Keyed by provider key so UpdateNodes can later find each provider's container; Add
            // would throw if the same key appeared twice in the filtered collection.
            IDictionary<string, PageableContainer<NavNode>> containers = new Dictionary<string, PageableContainer<NavNode>>();
            foreach (string providerKey in providers)
            {
                NavigationProvider provider = GetProviderInstance(providerKey);
                if (provider != null)
                {
                    NavProviderPreGetChildrenEvent navProviderPreTranslateEvent = new NavProviderPreGetChildrenEvent(provider);
                    // The provider is queried only when the aggregated return code from the event
                    // handlers is positive; a zero or negative code skips it and logs the skip.
                    int rc = navProviderPreTranslateEvent.Trigger(false, EventHookManager.TriggerEventFlags.AggragateZero);

                    PageableContainer<NavNode> providerChildNodeContainer = null;
                    if (0 < rc)
                    {
                        if (ecNavNode == null)
                        {
                            providerChildNodeContainer = provider.GetRootNodes(connection, extendedParameters);
                        }
                        else
                        {
                            providerChildNodeContainer = provider.GetChildren(connection, ecNavNode, pageSize, extendedParameters);
                        }
                        // A provider that returns null contributes nothing and does not affect
                        // hasRAS or the count.
                        if (providerChildNodeContainer != null)
                        {
                            containers.Add(providerKey, providerChildNodeContainer);
                            combinedCount += providerChildNodeContainer.Count;
                            hasRAS = hasRAS && providerChildNodeContainer.HasRandomAccessDataSupplier;
                        }
                    }
                    else
                    {
                        log("A handler of NavProviderPreGetChildrenEvent requested that provider '{0}' not be called for getting nodes.", provider);
                    }
                }
                else
                {
                    log(SEVERITY.SEVERE, "GetChildren can not locate provider: " + providerKey);
                }
            }

            // One container without random access forces the whole result onto a forward cursor;
            // for example, providers A and B with random access and C without yield the
            // forward-cursor branch.
            if (hasRAS)
            {
                AggregateRandomAccessDataSupplier<NavNode> randomAccessDataSupplier = new AggregateRandomAccessDataSupplier<NavNode>(containers.Values);
                NavNodeRandomAccessDataSupplier hierarchyDataSupplier = new NavNodeRandomAccessDataSupplier(connection, randomAccessDataSupplier);

                // Both branches pass the per-provider containers through so the result can be
                // handed back to UpdateNodes.
                return new NavigationResults(connection, combinedCount, pageSize, hierarchyDataSupplier, containers, extendedParameters);
            }
            else
            {
                AggregateForwardCursorDataSupplier<NavNode> forwardCursorDataSupplier = new AggregateForwardCursorDataSupplier<NavNode>(containers.Values);
                NavNodeDataSupplier hierarchyDataSupplier = new NavNodeDataSupplier(connection, forwardCursorDataSupplier);

                return new NavigationResults(connection, combinedCount, pageSize, hierarchyDataSupplier, containers, extendedParameters);
            }
        }

        public sealed override NavNode GetParent(RepositoryConnection connection, NavNode ecNavNode, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            if (ecNavNode == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("ecNavNode"));
            }

            // The repository root has no parent, and returning null here is what stops the loop in
            // GetDisplayPath.
            if (RepositoryRootNavNodeFactory.IsRepositoryRoot(ecNavNode))
            {
                return null;
            }

            ICollection<string> providers = FilterProviderCollection(ProviderTypes.Navigation, extendedParameters);
            // Providers are asked in the filtered order and the first non-null parent wins, after
            // its Connection is set to the caller's connection.
            foreach (string providerKey in providers)
            {
                NavigationProvider provider = GetProviderInstance(providerKey);

                NavNode parentNode = provider.GetParent(connection, ecNavNode, extendedParameters);

                if (parentNode != null)
                {
                    parentNode.Connection = connection;
                    return parentNode;
                }
            }

            // A non-root node that no provider claims is treated as a direct child of the
            // repository root.
            return RepositoryRootNavNodeFactory.Get(connection);
        }

        [OperationBehavior(AutoDisposeParameters = false)]
        public sealed override HierarchyUpdateStatus UpdateNodes(NavNode parentNode, ref NavigationResults childNodeContainer, out IList<int> mapIndexes, IDictionary<IECKey, InstanceChangeRecord> instanceChangeRecords, IDictionary<IECKey, RelationshipChangeRecord> relationshipChangeRecords, IExtendedParameters extendedParameters)
        {
            // we will create a new map from this
            mapIndexes = new List<int>();

            // quick null checks
            if (childNodeContainer == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("childNodeContainer"));
            }

            if (instanceChangeRecords == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instanceChangeRecords"));
            }

            if (relationshipChangeRecords == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("relationshipChangeRecords"));
            }

            // if nothing changed, then return
            if (0 == instanceChangeRecords.Count && 0 == relationshipChangeRecords.Count)
            {
                return HierarchyUpdateStatus.NothingToUpdate; // That job's done!
            }

            // can we do anything in this section?
            NavigationResults containers = childNodeContainer;
            // A list with no per-provider containers, such as the session's root nodes, is read again whole.
            if (containers.PageableContainers == null)
            {
                // Returning RefreshAll tells the caller to rebuild the whole list rather than
                // patch it.
                return HierarchyUpdateStatus.RefreshAll; // no tearing down and upping
            }

            // as long as all providers that returned the results agree that they support a smart refresh ...
            HierarchyUpdateStatus result = HierarchyUpdateStatus.NothingToUpdate;
            foreach (string providerKey in containers.PageableContainers.Keys)
            {
                // Every provider that contributed results must support updates; if any one does
                // not, the whole call returns RefreshAll before any provider is asked to
                // update.
                if (!GetProviderPolicy(providerKey, extendedParameters).SupportsUpdate.Supported)
                {
                    return HierarchyUpdateStatus.RefreshAll;
                }
            }

            // Each provider updates its own container by reference, so container may be replaced
            // and its new Count drives the index loop below.
            foreach (string providerKey in containers.PageableContainers.Keys)
            {
                NavigationProvider provider = GetProviderInstance(providerKey);
                if (provider != null)
                {
                    IList<int> providerMapIndexes = null;
                    HierarchyUpdateStatus providerResult = HierarchyUpdateStatus.NothingToUpdate;
                    PageableContainer<NavNode> container = containers.PageableContainers[providerKey];
                    providerResult = provider.UpdateNodes(parentNode, ref container, out providerMapIndexes, instanceChangeRecords, relationshipChangeRecords, extendedParameters);

                    // Any single provider asking for a full refresh ends the merge immediately,
                    // leaving mapIndexes only partly built.
                    if (HierarchyUpdateStatus.RefreshAll == providerResult)
                    {
                        return HierarchyUpdateStatus.RefreshAll;
                    }

                    // (either NothingToUpdate or Update, in which case we need to ensure that we return Update at the end)
                    if (HierarchyUpdateStatus.Update == providerResult)
                    {
                        result = providerResult;
                    }

                    // join the index map from this result to the combined one, keeping track of the number of indexes that we already have
                    int offset = mapIndexes.Count;
                    for (int mapIndex = 0; mapIndex < container.Count; mapIndex++)
                    {
                        // -1 is kept as is rather than shifted; positions past the end of a
                        // shorter provider map, or when no map is given, map to themselves plus
                        // the offset.
                        if (providerMapIndexes != null && mapIndex < providerMapIndexes.Count)
                        {
                            mapIndexes.Add((-1) == providerMapIndexes[mapIndex] ? -1 : providerMapIndexes[mapIndex] + offset);
                        }
                        else
                        {
                            mapIndexes.Add(mapIndex + offset);
                        }
                    }
                }
            }

            // Only Update reaches this point as a non-NothingToUpdate value, so the cache is
            // cleared only when some provider actually changed its nodes.
            if ((HierarchyUpdateStatus.NothingToUpdate != result) && (containers != null))
            {
                // the underlying containers may have cached cursors that they will now need to flush
                containers.ClearCache();
            }

            return result;
        }

        public sealed override NavNode GetNodeFromKey(RepositoryConnection connection, ECTypedKey key)
        {
            return GetNodeFromKey(connection, key, null);
        }

        public sealed override NavNode GetNodeFromKey(RepositoryConnection connection, ECTypedKey key, IExtendedParameters extendedParameters)
        {
            return GetNodeFromKey(connection, null, key, extendedParameters);
        }

        public sealed override NavNode GetNodeFromKey(RepositoryConnection connection, NavNode parentNode, ECTypedKey key, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            // The cast to object forces a reference null check, so any equality operator defined
            // on ECTypedKey is not invoked.
            if ((object)key == null)
            {
                throw new ArgumentNullException("key");
            }

            // check to see if it's asking for a repository connection
            if (ECTypedKey.TYPESYSTEM_CLR == key.TypeSystem && PresentationConstants.CLASS_REPOSITORYCONNECTION == key.ClassName)
            {
                return RepositoryRootNavNodeFactory.Get(connection);
            }

            ICollection<string> providers = FilterProviderCollection(ProviderTypes.Navigation, extendedParameters);
            // The first provider that recognizes the key wins; later providers are not asked.
            foreach (string providerKey in providers)
            {
                NavigationProvider provider = GetProviderInstance(providerKey);

                NavNode navNode = provider.GetNodeFromKey(connection, parentNode, key, extendedParameters);

                if (navNode != null)
                {
                    // IMPORTANT - we must explicitly set the Connection of any node we create after we have created it!
                    navNode.Connection = connection;

                    NavNodePreReturnEvent navNodePreReturnEvent = new NavNodePreReturnEvent(navNode, null);

                    // Handlers can see the node before it is returned, but their return code
                    // cannot stop the return.
                    navNodePreReturnEvent.Trigger(false, EventHookManager.TriggerEventFlags.IgnoreReturnCode);

                    return navNode;
                }
            }

            // Null means no provider recognized the key.
            return null;
        }

        public sealed override NavNode GetNodeByMoniker(RepositoryConnection connection, string moniker)
        {
            return GetNodeByMoniker(connection, moniker, null);
        }

        public sealed override NavNode GetNodeByMoniker(RepositoryConnection connection, string moniker, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (moniker == null)
            {
                throw new ArgumentNullException("moniker");
            }

            // check for the repository connection
            if (connection.RepositoryIdentifier.Location == moniker)
            {
                return RepositoryRootNavNodeFactory.Get(connection);
            }

            ICollection<string> providers = FilterProviderCollection(ProviderTypes.Navigation, extendedParameters);
            foreach (string providerKey in providers)
            {
                NavigationProvider provider = GetProviderInstance(providerKey);

                NavNode navNode = provider.GetNodeByMoniker(connection, moniker, extendedParameters);
                if (navNode != null)
                {
                    navNode.Connection = connection;

                    NavNodePreReturnEvent navNodePreReturnEvent = new NavNodePreReturnEvent(navNode, null);

                    navNodePreReturnEvent.Trigger(false, EventHookManager.TriggerEventFlags.IgnoreReturnCode);

                    return navNode;
                }
            }

            return null;
        }

        public sealed override string GetMonikerByNode(RepositoryConnection connection, NavNode navNode)
        {
            return GetMonikerByNode(connection, navNode, null);
        }

        public sealed override string GetMonikerByNode(RepositoryConnection connection, NavNode navNode, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (navNode == null)
            {
                throw new ArgumentNullException("navNode");
            }

            // Root nodes are never passed to providers; a root only gets a moniker when the
            // connection's extended data holds a nav node with the same key, otherwise the method
            // falls through to null.
            if (RepositoryRootNavNodeFactory.IsRepositoryRoot(navNode))
            {
                // check the connection for an attached nav node
                if (connection.ExtendedData.ContainsKey(PresentationConstants.EXTENDEDDATA_NAVNODE))
                {
                    NavNode repositoryNavNode = (NavNode)connection.ExtendedData[PresentationConstants.EXTENDEDDATA_NAVNODE];
                    if (repositoryNavNode.Key.Equals(navNode.Key))
                    {
                        return connection.RepositoryIdentifier.Location;
                    }
                }
            }
            else
            {
                // For non-root nodes the first non-null moniker from the filtered providers is
                // returned.
                ICollection<string> providers = FilterProviderCollection(ProviderTypes.Navigation, extendedParameters);
                foreach (string providerKey in providers)
                {
                    NavigationProvider provider = GetProviderInstance(providerKey);

                    string moniker = provider.GetMonikerByNode(connection, navNode, extendedParameters);
                    if (moniker != null)
                    {
                        return moniker;
                    }
                }
            }

            return null;
        }

        public sealed override string GetDisplayPath(RepositoryConnection connection, NavNode navNode)
        {
            return GetDisplayPath(connection, navNode, null);
        }

        public sealed override string GetDisplayPath(RepositoryConnection connection, NavNode navNode, IExtendedParameters extendedParameters)
        {
            // Labels are prepended while walking up through GetParent until it returns null at the
            // root. For example, a node "Docs" under "Project" under root "Repo" yields
            // "Repo\Project\Docs". A null node gives an empty string.
            StringBuilder displayPath = new StringBuilder();
            while (navNode != null)
            {
                // The separator goes in only once a label is already present, so the path has no
                // leading or trailing backslash.
                if (displayPath.Length > 0)
                {
                    displayPath.Insert(0, "\\");
                }

                displayPath.Insert(0, navNode.Label);
                navNode = this.GetParent(connection, navNode, extendedParameters);
            }
            return displayPath.ToString();
        }

        public sealed override ICollection<ICCLan> GetTreePresentationOptionsInfo(RepositoryConnection repositoryConnection, IExtendedParameters extendedParameters)
        {
            if (repositoryConnection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("repositoryConnection"));
            }

            // Options from every provider are concatenated in provider order; null or empty
            // collections are skipped, so the result is an empty list rather than null when
            // nothing is offered.
            List<ICCLan> options = new List<ICCLan>();
            // Find any properties from a navigation provider that implements ITreePresentationOptions
            ICollection<string> providers = FilterProviderCollection(ProviderTypes.Navigation, extendedParameters);
            foreach (string providerKey in providers)
            {
                NavigationProvider navProvider = GetProviderInstance(providerKey);
                if (navProvider != null)
                {
                    ICollection<ICCLan> categoryOptions = navProvider.GetTreePresentationOptionsInfo(repositoryConnection, extendedParameters);
                    if (categoryOptions != null && categoryOptions.Count > 0)
                    {
                        options.AddRange(categoryOptions);
                    }
                }
                else
                {
                    // A missing provider is logged and skipped so the remaining providers still
                    // contribute.
                    log(SEVERITY.SEVERE, "GetTreePresentationOptionsInfo can not locate provider: " + providerKey);
                }
            }
            return options;
        }

        #endregion

        #region Private Members
        // Logging methods
        private static void log(string message, params object[] args)
        {
            // Convenience overload that logs at INFO severity; GetChildren uses it to record
            // providers skipped by an event handler.
            log(SEVERITY.INFO, message, args);
        }

        private static void log(SEVERITY sev, string message, params object[] args)
        {
            // All logging funnels through the single static logger created for this class.
            s_logger.message(sev, message, args);
        }

        /// <summary>
        /// Static and shared by every instance, since the class's methods are all static-free but
        /// the log helpers are static.
        /// </summary>
        private static ILogger s_logger = LoggerManager.CreateLogger("RENRALIO.EC.Presentation.Navigation.NavigationServiceInProcess");
        #endregion

    }

}
