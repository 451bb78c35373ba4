using System;
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Standards;
using RENRALIO.ECSystem;
using RENRALIO.Collections;
using RENRALIO.EC.Plugin;
using RENRALIO.Exceptions;
using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Repository;
using RENRALIO.CCLObj;
using RENRALIO.EC.Persistence;

namespace RENRALIO.EC.Presentation.Navigation
{
    /// <summary>
    /// NavigationService ADP provides a service utilized by ADPs for navigating the C3P6 CCL Information Hierarchy of datastores, schema, and instances.  
    /// Access to the service can be via either a generic or specific repository connection.
    /// </summary>
    public abstract class NavigationService : ECService<NavigationServicePolicy, NavigationProvider>
    {
        #region constructors
        /// <summary>
        /// With no providers passed in, any provider setup is left to the base service.
        /// </summary>
        public NavigationService()
            :base()
        {
        }

        public NavigationService(IList<NavigationProvider> providers)
            : base(providers)
        {
        }

        #endregion constructors

        #region abstract instance methods
        /// <summary>
        /// return root level nodes starting at the given index and for the given page size.
        /// </summary>
        /// <param name="session">the session to use for the navigation.</param>
        /// <param name="pageSize">the number of nodes to return in this call.  if pagesize is 
        /// less than or equal to zero, a default value of a service run-time parameter is used.</param>
        /// <param name="extendedParameters">parameters provide a mechanism to pass additional query refinements.  these parameters are service specific.</param>
        /// <returns>Returns the navigation nodes contained in a NavigationResults object as dictated by the arguments provided.</returns>
        public abstract NavigationResults GetRootNodes(ECSession session, int pageSize, IExtendedParameters extendedParameters);

        /// <summary>
        /// Get the children of the given node starting at the given index and for the given page size.
        /// If pageSize is less than 0, the RunTimeParameter with key=DefaultPageSizeParameterKey will be used for the page size.
        /// </summary>
        /// <param name="connection">the repository connection to use for the navigation.</param>
        /// <param name="ecNavNode">the node for which to obtain the children.</param>
        /// <param name="pageSize">the number of nodes to return in this call.  if pagesize is 
        /// less than or equal to zero, a default value of a service run-time parameter is used.</param>
        /// <returns>NavigationResults object, as dictated by the arguments provided.</returns>
        public abstract NavigationResults GetChildren(RepositoryConnection connection, NavNode ecNavNode, int pageSize);


        /// <summary>
        /// Get the children of the given node starting at the given index and for the given page size.
        /// </summary>
        /// <param name="connection">the repository connection to use for the navigation.</param>
        /// <param name="ecNavNode">the node for which to obtain the children.</param>
        /// <param name="pageSize">the number of nodes to return in this call.  if pagesize is 
        /// less than or equal to zero, a default value of a service run-time parameter is used.</param>
        /// <param name="extendedParameters">parameters provide a mechanism to pass additional query refinements.  these parameters are service specific.</param>
        /// <returns>NavigationResults object, as dictated by the arguments provided.</returns>
        public abstract NavigationResults GetChildren(RepositoryConnection connection, NavNode ecNavNode, int pageSize, IExtendedParameters extendedParameters);

        /// <summary>
        /// Get the parent of the given node.
        /// </summary>
        /// <param name="connection">the repository connection to use for the navigation.</param>
        /// <param name="ecNavNode">the node for which to obtain the parent.</param>
        /// <param name="extendedParameters">parameters provide a mechanism to pass additional query refinements.  these parameters are service specific.</param>
        /// <returns>NavNode as parent of the given ecNavNode.</returns>
        public abstract NavNode GetParent(RepositoryConnection connection, NavNode ecNavNode, IExtendedParameters extendedParameters);

        /// <summary>
        /// obtain the NavNode corresponding to the given key.  this node may be used as an
        /// entry point into the navigation tree, ie: implicit start location for getchildren.
        /// </summary>
        /// <param name="connection">the repository connection to use for the navigation.</param>
        /// <param name="key">the ECKey corresponsing to the node being requested.</param>
        /// <returns>NavNode for the corresponding Key as provided.</returns>
        public abstract NavNode GetNodeFromKey(RepositoryConnection connection, ECTypedKey key);


        /// <summary>
        /// obtain the NavNode corresponding to the given key.  this node may be used as an
        /// entry point into the navigation tree, ie: implicit start location for getchildren.
        /// </summary>
        /// <param name="connection">the repository connection to use for the navigation.</param>
        /// <param name="key">the ECKey corresponsing to the node being requested.</param>
        /// <param name="extendedParameters">parameters provide a mechanism to pass additional query refinements.  these parameters are service specific.</param>
        /// <returns>NavNode for the corresponding Key as provided.</returns>
        public abstract NavNode GetNodeFromKey(RepositoryConnection connection, ECTypedKey key, IExtendedParameters extendedParameters);

        /// <summary>
        /// obtain the NavNode corresponding to the given key.  this node may be used as an
        /// entry point into the navigation tree, ie: implicit start location for getchildren.
        /// </summary>
        /// <param name="connection">the repository connection to use for the navigation.</param>
        /// <param name="parentNode">the node to which the node corresponding to "key" is child.</param>
        /// <param name="key">the ECKey corresponsing to the node being requested.</param>
        /// <param name="extendedParameters">parameters provide a mechanism to pass additional query refinements.  these parameters are service specific.</param>
        /// <returns>NavNode for the corresponding Key as provided.</returns>
        public abstract NavNode GetNodeFromKey(RepositoryConnection connection, NavNode parentNode, ECTypedKey key,
            IExtendedParameters extendedParameters);

        /// <summary>
        /// Find the node location corresponding to the given moniker.  
        /// </summary>
        /// <param name="connection">the repository connection to use for determining the node in the tree corresponding to the given moniker string.</param>
        /// <param name="moniker">the unique string corresponding to a location that can be determined within a given hierarchy</param>
        public abstract NavNode GetNodeByMoniker(RepositoryConnection connection, string moniker);

        /// <summary>
        /// Find the node location corresponding to the given moniker.
        /// </summary>
        /// <param name="connection">the repository connection to use for determining the node in the tree corresponding to the given moniker string.</param>
        /// <param name="extendedParameters">parameters provide a mechanism to pass additional query refinements.  these parameters are service specific.</param>
        /// <param name="moniker">the unique string corresponding to a location that can be determined within a given hierarchy</param>
        public abstract NavNode GetNodeByMoniker(RepositoryConnection connection,
            string moniker, IExtendedParameters extendedParameters);

        /// <summary>
        /// Find the unigue moniker that can be used to re-visit the given node (by passing the 
        /// moniker to GetNodeByMoniker.
        /// </summary>
        /// <param name="connection">the repository connection to use for determining the node in the tree corresponding to the given moniker string.</param>
        /// <param name="navNode">the node for which to obtain the moniker.</param>
        /// <returns>the unique string corresponding to a location that can be determined within a given hierarchy.</returns>
        public abstract String GetMonikerByNode(RepositoryConnection connection, NavNode navNode);

        /// <summary>
        /// Find the unigue moniker that can be used to re-visit the given node (by passing the 
        /// moniker to GetNodeByMoniker.
        /// </summary>
        /// <param name="connection">the repository connection to use for determining the node in the tree corresponding to the given moniker string.</param>
        /// <param name="extendedParameters">parameters provide a mechanism to pass additional query refinements.  these parameters are service specific.</param>
        /// <param name="navNode">the node for which to obtain the moniker.</param>
        /// <returns>the unique string corresponding to a location that can be determined within a given hierarchy.</returns>
        public abstract String GetMonikerByNode(RepositoryConnection connection, NavNode navNode,
            IExtendedParameters extendedParameters);

        /// <summary>
        /// Get a String that contains the display path for the given NavigationNode.  This
        /// String substitutes for what would be known as a moniker in the plm world.
        /// </summary>
        /// <param name="connection">the repository connection to use for determining the node in the tree corresponding to the given moniker string.</param>
        /// <param name="navNode">the node.</param>
        /// <returns>a display string.</returns>
        public abstract String GetDisplayPath(RepositoryConnection connection, NavNode navNode);

        /// <summary>
        /// Get a String that contains the display path for the given NavigationNode.  This
        /// String substitutes for what would be known as a moniker in the plm world.
        /// </summary>
        /// <param name="connection">the repository connection to use for determining the node in the tree corresponding to the given moniker string.</param>
        /// <param name="extendedParameters">parameters provide a mechanism to pass additional query refinements.  these parameters are service specific.</param>
        /// <param name="navNode">the node.</param>
        /// <returns>a display string.</returns>
        public abstract String GetDisplayPath(RepositoryConnection connection, NavNode navNode, IExtendedParameters extendedParameters);

        /// <summary>
        /// Get the TreePresentationOptionsInfo for the given connection
        /// </summary>
        public abstract ICollection<ICCLan> GetTreePresentationOptionsInfo(RepositoryConnection repositoryConnection, IExtendedParameters extendedParameters);

        #endregion abstract instance methods


        #region virtual instance methods
        /// <summary>
        /// Default for services that cannot apply change records. It sets mapIndexes to null,
        /// leaves childNodeContainer untouched and reports NothingToUpdate, so callers must check
        /// the status before using mapIndexes. Overrides must assign mapIndexes on every path,
        /// since it is an out parameter.
        /// </summary>
        public virtual HierarchyUpdateStatus UpdateNodes(NavNode parentNode, ref NavigationResults childNodeContainer, out IList<int> mapIndexes,
            IDictionary<IECKey, InstanceChangeRecord> instanceChangeRecords,
            IDictionary<IECKey, RelationshipChangeRecord> relationshipChangeRecords,
            IExtendedParameters extendedParameters)
        {
            mapIndexes = null;
            return HierarchyUpdateStatus.NothingToUpdate;
        }
        /// <summary>
        /// Passes null extended parameters, so every override of the two-argument form must accept
        /// null there.
        /// </summary>
        public virtual ICollection<ICCLan> GetTreePresentationOptionsInfo(RepositoryConnection repositoryConnection)
        {
            return GetTreePresentationOptionsInfo(repositoryConnection,null);
        }
        /// <summary>
        /// By default the connection's root node comes from the shared factory. Override only to
        /// give a service its own root node for the connection.
        /// </summary>
        public virtual NavNode GetRepositoryConnectionNode(RepositoryConnection repositoryConnection)
        {
            return RepositoryRootNavNodeFactory.Get(repositoryConnection);
        }
        #endregion virtual instance methods
    }
}
