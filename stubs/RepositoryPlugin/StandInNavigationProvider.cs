// Part of the stand-in repository plug-in: the navigation tree of a repository, its folders and documents.
using System;
using System.Collections.Generic;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Plugin;
using RENRALIO.EC.Presentation;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace StandInRepository
{
    /// <summary>
    /// The navigation provider of the stand-in plug-in. The tree of a repository shows its folders
    /// as the folder parent relationships nest them, and, when the presentation options ask for
    /// non-container nodes, the documents the folders hold; each level sorted naturally by label.
    /// A node names one instance, which has at most one parent, so the instance's permanent
    /// moniker is the node's moniker. Connections of other plug-ins get no nodes.
    /// </summary>
    [ECExtension]
    public class StandInNavigationProvider : NavigationProvider
    {
        #region Fields

        private const string OptionsSchemaName = "StandInTreePresentationOptions";
        private const string OptionsClassName = "TreePresentationOptions";

        /// <summary>
        /// The property of the tree presentation options class that stands for
        /// <see cref="PresentationOptions.ShowNonContainerNodes"/>.
        /// </summary>
        private const string ShowNonContainerNodesProperty = "ShowNonContainerNodes";

        private static ICCLan s_optionsClass;

        #endregion

        #region Identity and policy

        /// <summary>
        /// Returns the identifier of the stand-in plug-in.
        /// </summary>
        public override ECPluginIdentifier GetECPluginIdentifier(ECSession session)
        {
            return StandInPlugin.GetIdentifier();
        }

        /// <summary>
        /// Tells that the provider updates the child nodes it gave.
        /// </summary>
        public override void GetProviderPolicy(NavigationServicePolicy policy, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
            if (policyAssertions.Contains(NavigationServicePolicy.PolicyAssertionNames.SupportsUpdate))
            {
                policy.SupportsUpdate = new SupportsUpdatePolicyAssertion(true);
            }
        }

        #endregion

        #region Nodes

        /// <summary>
        /// Returns the top-level nodes of the repository in one page.
        /// </summary>
        public override PageableContainer<NavNode> GetRootNodes(RepositoryConnection connection, IExtendedParameters extendedParameters)
        {
            RepositoryHierarchy hierarchy;
            if (!RepositoryHierarchy.TryCreate(connection, out hierarchy))
            {
                return null;
            }
            bool showNonContainers = PresentationOptions.ShowNonContainerNodes(extendedParameters);
            lock (hierarchy.Store)
            {
                return new NavNodeContainer(connection, null, showNonContainers, CreateChildNodes(connection, hierarchy, null, showNonContainers),
                    PageableContainer<NavNode>.AllRemainingData);
            }
        }

        /// <summary>
        /// Returns the nodes of the instances the folder of the node holds, in pages of the given
        /// size; none for a document. Gives null for a node naming no instance of the repository.
        /// </summary>
        public override PageableContainer<NavNode> GetChildren(RepositoryConnection connection, NavNode ecNavNode, int pageSize, IExtendedParameters extendedParameters)
        {
            RepositoryHierarchy hierarchy;
            if (!RepositoryHierarchy.TryCreate(connection, out hierarchy))
            {
                return null;
            }
            bool showNonContainers = PresentationOptions.ShowNonContainerNodes(extendedParameters);
            lock (hierarchy.Store)
            {
                StoredInstance parent = hierarchy.Find(ecNavNode.Key);
                if (parent == null)
                {
                    return null;
                }
                List<NavNode> nodes = hierarchy.IsFolder(parent) ? CreateChildNodes(connection, hierarchy, parent, showNonContainers) : new List<NavNode>();
                return new NavNodeContainer(connection, parent.Id, showNonContainers, nodes, pageSize);
            }
        }

        /// <summary>
        /// Returns the node of the folder holding the instance of the node; null at the top level
        /// and for a node naming no instance of the repository.
        /// </summary>
        public override NavNode GetParent(RepositoryConnection connection, NavNode ecNavNode, IExtendedParameters extendedParameters)
        {
            RepositoryHierarchy hierarchy;
            if (!RepositoryHierarchy.TryCreate(connection, out hierarchy))
            {
                return null;
            }
            lock (hierarchy.Store)
            {
                StoredInstance child = hierarchy.Find(ecNavNode.Key);
                StoredInstance parent = child == null ? null : hierarchy.GetParent(child);
                return parent == null ? null : CreateNode(connection, hierarchy, parent, PresentationOptions.ShowNonContainerNodes(extendedParameters));
            }
        }

        /// <summary>
        /// Returns the node of the folder or document the key names, or null.
        /// </summary>
        public override NavNode GetNodeFromKey(RepositoryConnection connection, ECTypedKey key, IExtendedParameters extendedParameters)
        {
            RepositoryHierarchy hierarchy;
            if (!RepositoryHierarchy.TryCreate(connection, out hierarchy))
            {
                return null;
            }
            lock (hierarchy.Store)
            {
                return CreateTreeNode(connection, hierarchy, hierarchy.Find(key), extendedParameters);
            }
        }

        /// <summary>
        /// Returns the node of the folder or document whose permanent moniker is given, or null.
        /// </summary>
        public override NavNode GetNodeByMoniker(RepositoryConnection connection, string moniker, IExtendedParameters extendedParameters)
        {
            RepositoryHierarchy hierarchy;
            string prefix = StandInPlugin.GetPermanentMoniker(string.Empty);
            if (!moniker.StartsWith(prefix, StringComparison.Ordinal) || !RepositoryHierarchy.TryCreate(connection, out hierarchy))
            {
                return null;
            }
            lock (hierarchy.Store)
            {
                return CreateTreeNode(connection, hierarchy, hierarchy.Store.FindInstance(moniker.Substring(prefix.Length)), extendedParameters);
            }
        }

        /// <summary>
        /// Returns the permanent moniker of the instance of the node, or null for a node naming no
        /// instance of the repository.
        /// </summary>
        public override string GetMonikerByNode(RepositoryConnection connection, NavNode navNode, IExtendedParameters extendedParameters)
        {
            RepositoryHierarchy hierarchy;
            if (!RepositoryHierarchy.TryCreate(connection, out hierarchy))
            {
                return null;
            }
            lock (hierarchy.Store)
            {
                StoredInstance stored = hierarchy.Find(navNode.Key);
                return stored == null ? null : StandInPlugin.GetPermanentMoniker(stored.Id);
            }
        }

        /// <summary>
        /// Returns the class of the options the tree of a repository of this plug-in offers: a
        /// boolean property for each, standing for the presentation option of the same name.
        /// </summary>
        public override ICollection<ICCLan> GetTreePresentationOptionsInfo(RepositoryConnection repositoryConnection, IExtendedParameters extendedParameters)
        {
            if (!RepositoryStore.IsContainedIn(repositoryConnection))
            {
                return null;
            }
            if (s_optionsClass == null)
            {
                CCFWork schema = new CCFWork(OptionsSchemaName, 1, 0, "sito");
                CCLan options = new CCLan(OptionsClassName, false);
                ECProperty showNonContainers = new ECProperty(ShowNonContainerNodesProperty, CCLObj.BooleanType);
                showNonContainers.DisplayLabel = "Show documents";
                options.Add(showNonContainers);
                schema.AddClass(options);
                s_optionsClass = options;
            }
            return new ICCLan[] { s_optionsClass };
        }

        #endregion

        #region Updates

        /// <summary>
        /// Reads the child nodes of a container this provider gave again. When they differ from
        /// those it holds, the container takes the new nodes in place and the map gives, for each
        /// new position, the old position of the node with the same key, or -1 for a new node.
        /// Gives RefreshAll when the folder of the nodes is gone.
        /// </summary>
        public override HierarchyUpdateStatus UpdateNodes(NavNode parentNode, ref PageableContainer<NavNode> childNodeContainer, out IList<int> mapIndexes,
            IDictionary<IECKey, InstanceChangeRecord> instanceChangeRecords, IDictionary<IECKey, RelationshipChangeRecord> relationshipChangeRecords,
            IExtendedParameters extendedParameters)
        {
            mapIndexes = null;
            NavNodeContainer children = childNodeContainer as NavNodeContainer;
            RepositoryHierarchy hierarchy;
            if (children == null || !RepositoryHierarchy.TryCreate(children.Connection, out hierarchy))
            {
                return HierarchyUpdateStatus.NothingToUpdate;
            }

            List<NavNode> nodes;
            lock (hierarchy.Store)
            {
                StoredInstance parent = children.ParentId == null ? null : hierarchy.Store.FindInstance(children.ParentId);
                if (children.ParentId != null && parent == null)
                {
                    return HierarchyUpdateStatus.RefreshAll;
                }
                nodes = CreateChildNodes(children.Connection, hierarchy, parent, children.ShowNonContainerNodes);
            }

            List<int> map = new List<int>(nodes.Count);
            bool changed = nodes.Count != children.Nodes.Count;
            for (int i = 0; i < nodes.Count; i++)
            {
                int oldIndex = children.Nodes.FindIndex(delegate(NavNode old) { return old.Key.Equals(nodes[i].Key); });
                map.Add(oldIndex);
                changed = changed || oldIndex != i || children.Nodes[i].Label != nodes[i].Label || children.Nodes[i].HasChildren != nodes[i].HasChildren;
            }
            if (!changed)
            {
                return HierarchyUpdateStatus.NothingToUpdate;
            }

            children.Replace(nodes);
            mapIndexes = map;
            return HierarchyUpdateStatus.Update;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Returns the nodes of the folders the folder holds (the top-level folders when it is
        /// null) and, when non-container nodes are shown, of its documents, sorted naturally by
        /// label.
        /// </summary>
        private static List<NavNode> CreateChildNodes(RepositoryConnection connection, RepositoryHierarchy hierarchy, StoredInstance folder, bool showNonContainers)
        {
            List<NavNode> nodes = new List<NavNode>();
            foreach (StoredInstance child in hierarchy.GetChildren(folder))
            {
                if (IsShown(hierarchy, child, showNonContainers))
                {
                    nodes.Add(CreateNode(connection, hierarchy, child, showNonContainers));
                }
            }
            nodes.Sort(new NaturalSortComparer(true));
            return nodes;
        }

        /// <summary>
        /// Returns the node of a folder or document, or null for another instance or none.
        /// </summary>
        private static NavNode CreateTreeNode(RepositoryConnection connection, RepositoryHierarchy hierarchy, StoredInstance stored, IExtendedParameters extendedParameters)
        {
            if (stored == null || !IsShown(hierarchy, stored, true))
            {
                return null;
            }
            return CreateNode(connection, hierarchy, stored, PresentationOptions.ShowNonContainerNodes(extendedParameters));
        }

        /// <summary>
        /// Returns the node of a folder or document, holding a copy of its instance; a folder has
        /// children when it holds a node that is shown.
        /// </summary>
        private static NavNode CreateNode(RepositoryConnection connection, RepositoryHierarchy hierarchy, StoredInstance stored, bool showNonContainers)
        {
            bool hasChildren = false;
            if (hierarchy.IsFolder(stored))
            {
                foreach (StoredInstance child in hierarchy.GetChildren(stored))
                {
                    hasChildren = hasChildren || IsShown(hierarchy, child, showNonContainers);
                }
            }
            NavNode node = NavigationNodeCreationHelper.CreateInstanceNavigationNode(InstanceValues.Copy(stored.Instance), hasChildren);
            node.Label = RepositoryHierarchy.GetLabel(stored);
            node.Connection = connection;
            return node;
        }

        private static bool IsShown(RepositoryHierarchy hierarchy, StoredInstance stored, bool showNonContainers)
        {
            return hierarchy.IsFolder(stored) || (showNonContainers && hierarchy.IsDocument(stored));
        }

        #endregion
    }

    /// <summary>
    /// The child nodes the stand-in navigation provider gives for a folder, or for the top level
    /// of a repository: a pageable container over a list of nodes that an update replaces in
    /// place, so that the navigation results holding the container show the new nodes.
    /// </summary>
    internal class NavNodeContainer : PageableContainer<NavNode>
    {
        private readonly List<NavNode> m_nodes;
        private readonly string m_parentId;
        private readonly bool m_showNonContainerNodes;

        /// <summary>
        /// Creates the container of the nodes.
        /// </summary>
        /// <param name="connection">The connection the nodes belong to.</param>
        /// <param name="parentId">The id of the folder holding the nodes; null for the top level.</param>
        /// <param name="showNonContainerNodes">Whether the nodes include documents.</param>
        /// <param name="nodes">The nodes.</param>
        /// <param name="pageSize">The number of nodes per page.</param>
        internal NavNodeContainer(RepositoryConnection connection, string parentId, bool showNonContainerNodes, List<NavNode> nodes, int pageSize)
            : base(connection, nodes.Count, pageSize, new ListBasedRandomCursorDataSupplier<NavNode>(nodes))
        {
            m_nodes = nodes;
            m_parentId = parentId;
            m_showNonContainerNodes = showNonContainerNodes;
        }

        /// <summary>
        /// Gets the number of nodes held now.
        /// </summary>
        public override int Count
        {
            get { return m_nodes.Count; }
        }

        /// <summary>
        /// Gets the id of the folder holding the nodes; null for the top level.
        /// </summary>
        internal string ParentId
        {
            get { return m_parentId; }
        }

        /// <summary>
        /// Gets whether the nodes include documents.
        /// </summary>
        internal bool ShowNonContainerNodes
        {
            get { return m_showNonContainerNodes; }
        }

        /// <summary>
        /// Gets the nodes held now.
        /// </summary>
        internal List<NavNode> Nodes
        {
            get { return m_nodes; }
        }

        /// <summary>
        /// The supplier reads the list of nodes, which an update changes, so it is kept.
        /// </summary>
        protected override bool CanDisposeSupplierEarly
        {
            get { return false; }
        }

        /// <summary>
        /// Puts the given nodes in the place of those held, and drops the pages read.
        /// </summary>
        internal void Replace(List<NavNode> nodes)
        {
            m_nodes.Clear();
            m_nodes.AddRange(nodes);
            ClearPageCache();
        }
    }
}
