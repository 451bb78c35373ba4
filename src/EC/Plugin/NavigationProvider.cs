using System;
using System.Collections.Generic;

using RENRALIO.Collections;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Plugin
{
    /// <summary>
    /// Interface that Navigation providers implement to provide the 
    /// <see cref="NavNode"/> elements.
    /// </summary>
    /// <seealso cref="NavigationServicePolicy" />
    public abstract class NavigationProvider : ECProvider<NavigationServicePolicy>
    {
        /// <summary>
        /// Provides the root <see cref="NavNode" /> elements to the caller.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <returns>
        /// A <see cref="PageableContainer{T}"/> containing the root <see 
        /// cref="NavNode" /> elements.  For more information about paging, see 
        /// the plugin user manual.
        /// </returns>
        /// <seealso cref="IECPresentationProviderVisitor.VisitNavigationProvider"/>
        /// <seealso cref="NavNode"/>
        public abstract PageableContainer<NavNode> GetRootNodes(RepositoryConnection connection, IExtendedParameters extendedParameters);

        /// <summary>
        /// Provides current subfolders to the caller.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="ecNavNode">
        /// <see cref="NavNode"/> for which a list of child <see 
        /// cref="NavNode"/> should be returned.  When <see langword="null"/> 
        /// is passed, then this should provide a list of root <see 
        /// cref="NavNode"/>.
        /// </param>
        /// <param name="pageSize">
        /// The number of expected child <see cref="NavNode"/> instances to 
        /// provide for the caller.
        /// </param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <returns>
        /// A list of child <see cref="NavNode"/> encapsulated in a <see
        /// cref="PageableContainer{T}"/> instance.
        /// </returns>
        /// <seealso cref="IECPresentationProviderVisitor.VisitNavigationProvider"/>
        /// <seealso cref="NavNode"/>
        public abstract PageableContainer<NavNode> GetChildren(RepositoryConnection connection, NavNode ecNavNode, int pageSize, IExtendedParameters extendedParameters);

        /// <summary>
        /// Provides current parent to the caller.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="ecNavNode">
        /// <see cref="NavNode"/> for which a parent is to be returned.
        /// </param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <returns>
        /// The parent <see cref="NavNode"/>.
        /// </returns>
        /// <remarks>
        /// <para>
        /// If there are multiple parents in the provider then they would have
        /// returned the first parent.
        /// </para>
        /// </remarks>
        /// <seealso cref="IECPresentationProviderVisitor.VisitNavigationProvider"/>
        /// <seealso cref="NavNode"/>
        public abstract NavNode GetParent(RepositoryConnection connection, NavNode ecNavNode, IExtendedParameters extendedParameters);

        /// <summary>
        /// Returns the <see cref="NavNode" /> which is associated with a given
        /// <see cref="ECTypedKey"/>.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="key">The <see cref="ECTypedKey"/> of 
        /// interest.</param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <returns>
        /// The node that has the corresponding <see cref="ECTypedKey"/>.
        /// </returns>
        /// <seealso cref="IECPresentationProviderVisitor.VisitNavigationProvider"/>
        /// <seealso cref="NavNode"/>
        public abstract NavNode GetNodeFromKey(RepositoryConnection connection, ECTypedKey key, IExtendedParameters extendedParameters);

        /// <summary>
        /// Returns the <see cref="NavNode"/> which is associated with a given
        /// <see cref="String"/> of KeyModel(s) or ECTypedKey(s) separated by
        /// pipes [|]. Each key inside of the string presented describes how to
        /// get from a <see cref="ECTreeType"/> to a <see cref="NavNode"/> by 
        /// traversing a <see cref="ECTree"/>. This operation 
        /// involves querying the database. Caller should call 
        /// <see cref="ECSessionClosedEvent"/>s to dispose of any
        /// server resources if it is known that the 
        /// <see cref="ECProvider"/> maintains <see cref="ECOpenCursor"/> 
        /// objects.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="moniker">The moniker describing the node path.</param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <returns>
        /// The node that the moniker resolves to.
        /// </returns>
        /// <seealso cref="IECPresentationProviderVisitor.VisitNavigationProvider"/>
        /// <seealso cref="NavNode"/>
        public abstract NavNode GetNodeByMoniker(RepositoryConnection connection, string moniker, IExtendedParameters extendedParameters);

        /// <summary>
        /// Returns a string of <see cref="RENRALIO.ECSystem.ECKeys.KeyModel"/>(s)
        /// or <see cref="ECTypedKey"/>(s) separated by pipes[|], which
        /// describes the navigational path to a given <see cref="NavNode"/> in
        /// the tree graph. The sequence of keys proceeds from the root tree
        /// type of the <see cref="ECGraph"/> to the supplied
        /// <see cref="NavNode"/>. The resulting path may be shorter than the
        /// actual node path if a cross-tree reference resides between the root
        /// and the end node. This operation may involve querying the database.
        /// Caller should call <see cref="ECSessionClosedEvent"/>s to dispose of
        /// any server resources if it is known that the <see
        /// cref="ECProvider"/> maintains <see cref="ECOpenCursor"/> objects.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The current implementation in the implementors should throw a
        /// <see cref="NotImplementedException"/> if
        /// <see cref="NavigationServicePolicy.ConsistentMonikerResolution"/>
        /// option is set to <see langword="false"/>. The Navigation Services
        /// will require that this operation be implemented. Also if consistent
        /// resolution is set to <see langword="true"/> then the first character
        /// should be '+' if consistent resolution is supported.
        /// </para>
        /// <example>
        /// <para>
        /// E.g. "+RENRALIO.Type.General[Key1]|RENRALIO.Type.Default.Category[Key2]|RENRALIO.Type.General[Key3]"
        /// </para>
        /// <para>
        /// In the above example property "RENRALIO.Property.Common.IDSRN[Key1]" is
        /// the key of the ECRoot node, followp by
        /// "RENRALIO.Property.EC.Category.Code[Key2]" the key of a
        /// CategoryFolderNode, followed by the key of a MenuItemNode
        /// "RENRALIO.Property.Common.LongName[Key3]".
        /// </para>
        /// </example>
        /// <para>
        /// If monikers are to be persisted by the client then implementors
        /// should consider the default strategy of using
        /// <see cref="RENRALIO.ECSystem.ECKeys.KeyModel"/>s as the preferred
        /// method of composing the moniker. This method will guarantee that
        /// the moniker is consistent across different databases if the
        /// respective providers comply to a common base format.
        /// </para>
        /// </remarks>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="navNode">
        /// <see cref="NavNode"/> for which a moniker is supplied.
        /// </param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <returns>
        /// Moniker representing the navNode path.
        /// </returns>
        /// <seealso cref="IECPresentationProviderVisitor.VisitNavigationProvider"/>
        /// <seealso cref="NavNode"/>
        public abstract string GetMonikerByNode(RepositoryConnection connection, NavNode navNode, IExtendedParameters extendedParameters);

        /// <summary>
        /// Updates the node that contains this node and adjacent nodes by
        /// examining from the ChangeSet set.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The provider will examine the ChangeSet for changes that would
        /// affect the types of nodes that would be added or removed under
        /// the parent node. This includes the following:
        /// <list type="bullet">
        /// <item>
        /// <description>
        /// Removal, Insertion, New Classification or Reclassification of
        /// child ECInstances under the parent node while using a
        /// Classification Tree.
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// Removal, Insertion, New Classification or Reclassification of
        /// parent ECInstances while using a Classification Tree.
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// Removal, Insertion, New Classification or Reclassification of
        /// related ECInstances under the parent node while using a
        /// qualified Relationship Tree.
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// Removal, Insertion, New Classification or Reclassification of
        /// related parent ECInstances for a parent node while using a
        /// qualified Relationship Tree.
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// Removal, Insertion, New Classification or Reclassification of
        /// related ECInstances while using a parent node with a
        /// ECPropertyValueRelationship, ECInstanceRelationship or
        /// ECClassRelationship.
        /// </description>
        /// </item>
        /// </list>
        /// </para>
        /// <para>
        /// The provider can handle determining whether or not the
        /// relationship between the parent node and child nodes might have
        /// changed by examining the changeset. Changeset can be null and
        /// if ChangeSet is given, present provider is free to chose either
        /// the changes in the ChangeSet or the entries in
        /// instanceChangeRecords and relationshipChangeRecords.
        /// </para>
        /// <para>
        /// Visit any nodes that would be part of the common path to the same
        /// parent node when moving downward from the root of the navigation
        /// tree to the <paramref name="parentNode"/>.
        /// </para>
        /// <example>
        /// Example for node types
        /// <list type="bullet">
        /// <listheader>
        /// <description>
        /// The navigation tree has already been updated for the
        /// following ChangeSet:
        /// </description>
        /// </listheader>
        /// <item>
        /// <description>
        /// <para>
        /// Root node - 5
        /// </para>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <para>
        /// ECObj1 instance, ECObj1 node - 6
        /// </para>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <para>
        /// ECClass1 instance, ECClass1 node - 10
        /// </para>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <para>
        /// ECObj2 instance, ECObj2 node - 15
        /// </para>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <para>
        /// ECObj3 instance, ECObj3 node - 20
        /// </para>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <para>
        /// ECObj2 instance, ECObj2 node - 25
        /// </para>
        /// </description>
        /// </item>
        /// <item>
        /// <description>
        /// <para>
        /// ECObj3 instance, ECObj3 node - 30
        /// </para>
        /// </description>
        /// </item>
        /// </list>
        /// </example>
        /// </remarks>
        /// <param name="parentNode">
        /// The parent <see cref="NavNode" /> dictates 
        /// what query should be used to determine the newly
        /// queried set of child <see cref="NavNode"/>s.
        /// </param>
        /// <param name="childNodeContainer">
        /// A <see cref="PageableContainer{T}"/> instance 
        /// containing the original set of child <see cref="NavNode"/>s. The elements
        /// of the container may be modified or the container size may change. If a 
        /// new container is created to reflect changes then it may be assigned
        /// to this out parameter.
        /// </param>
        /// <param name="mapIndexes">
        /// A list of old indices (i.e., out <paramref name="childNodeContainer"/>) 
        /// corresponding to new positions (i.e., in <paramref name="childNodeContainer"/>)
        /// of the children <see cref="NavNode"/>. When the provider is unable to
        /// resolve the exact indices for the new position of the old elements, it may
        /// specify <c>-1</c> for the respective index values in the map indices.
        /// <para>
        /// Caution: Either the provider incorporates the changes in the passed
        /// PageableContainer or in the mapIndexes.
        /// </para>
        /// </param>
        /// <param name="instanceChangeRecords">The set of ECInstance change
        /// records that indicate particular actions taken upon an
        /// ECInstance and the old and new properties of that instance as a
        /// result. For example, if a property changes then this map will
        /// have an entry for that ECInstance that will include an entry
        /// for the long name of the property indicating the updated
        /// value.</param>
        /// <param name="relationshipChangeRecords">The set of ECInstance
        /// relationship change records that indicate particular actions
        /// taken upon an ECInstance in relationship to other ECInstances
        /// and what qualifiers and properties have changed as a result.
        /// For example, if a new category assignment is added to a
        /// classified ECInstance, then this map would have an entry for
        /// the ECInstance indicating what category the ECInstance was
        /// classified into.</param>
        /// <param name="extendedParameters">Provider specific parameters.
        /// </param>
        /// <returns>
        /// A value of <see cref="HierarchyUpdateStatus" /> indicating what 
        /// actions were taken upon the node. For more information, see 
        /// <see cref="HierarchyUpdateStatus" /> and it's members.
        /// </returns>
        /// <seealso cref="NavNode"/>
        /// <seealso cref="HierarchyUpdateStatus" />
        /// <seealso cref="PageableContainer{T}"/>
        /// <seealso cref="IECPresentationProviderVisitor.VisitNavigationProvider"/>
        public virtual HierarchyUpdateStatus UpdateNodes(NavNode parentNode, ref PageableContainer<NavNode> childNodeContainer,
            out IList<int> mapIndexes, IDictionary<IECKey, InstanceChangeRecord> instanceChangeRecords,
            IDictionary<IECKey, RelationshipChangeRecord> relationshipChangeRecords, IExtendedParameters extendedParameters)
        {
            // Providers that support incremental node updates must override this method; the base
            // version always throws and leaves the out mapping unassigned for callers.
            throw ThrowingPolicy.Apply(new NotSupportedException("NavigationProvider does not support nodes update."));
        }

        /// <summary>
        /// Returns the <see cref="NavNode" /> which is associated with a given
        /// <see cref="ECTypedKey"/> and parent node.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="parentNode">
        /// <see cref="NavNode"/>.
        /// </param>
        /// <param name="key">The <see cref="ECTypedKey"/> of 
        /// interest.</param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <returns>
        /// The node that has the corresponding <see cref="ECTypedKey"/> and
        /// parent node.
        /// </returns>
        /// <seealso cref="IECPresentationProviderVisitor.VisitNavigationProvider"/>
        /// <seealso cref="NavNode"/>
        public virtual NavNode GetNodeFromKey(RepositoryConnection connection, NavNode parentNode, ECTypedKey key, IExtendedParameters extendedParameters)
        {
            // The parent node is ignored by default, so keys must be unique across the whole tree
            // unless a provider overrides this to scope the lookup by parent.
            return GetNodeFromKey(connection, key, extendedParameters);
        }

        /// <summary>
        /// Returns the array of <see cref="ICCLan"/> used, to populate the 
        /// <see cref="NavigationPresenter"/> on the monoTree tab page for Tree 
        /// Presentation Options Information.
        /// </summary>
        /// <param name="repositoryConnection">Repository connection to
        /// persistent object repository.</param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <returns>
        /// A collection of <see cref="ICCLan"/> used to get info for the
        /// <see cref="NavigationPresenter"/> options page on the monoTree tab
        /// page.
        /// </returns>
        /// <seealso cref="IECPresentationProviderVisitor.VisitNavigationProvider"/>
        /// <seealso cref="ICCLan"/>
        public virtual ICollection<ICCLan> GetTreePresentationOptionsInfo(RepositoryConnection repositoryConnection, IExtendedParameters extendedParameters)
        {
            // The default returns null rather than an empty collection, so callers must check for
            // null before enumerating.
            return null;
        }

        /// <summary>
        /// Extension point for the visitor pattern.
        /// </summary>
        /// <param name="visitor">The <see cref="IECProviderVisitor"/> we are
        /// accepting.</param>
        public override void AcceptVisitor(IECProviderVisitor visitor)
        {
            // A null visitor is rejected before the type test, because the test alone would send
            // null to the base implementation.
            ArgumentChecker.ThrowIfNull(visitor, "visitor");
            // Presentation visitors get the navigation callback; any other visitor falls through
            // to the base class.
            if (visitor is IECPresentationProviderVisitor)
            {
                (visitor as IECPresentationProviderVisitor).VisitNavigationProvider(this);
            }
            else
            {
                base.AcceptVisitor(visitor);
            }
        }
    }
}
