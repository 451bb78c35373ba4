/*
 * Tests the navigation service on the sample tree of a TestRepository: the folders Projects,
 * Alpha, Beta and Archive, and documents such as index.txt, readme.txt and alpha-spec.txt. Each
 * test gets the service from NavigationServiceFactory and reaches nodes either by walking down
 * from the root with GetChildren or directly with GetNodeByMoniker. Documents appear as children
 * only when the extended parameters ask for non-container nodes, so most calls pass the parameters
 * from PresentationSupport.ShowingDocuments. Changes go through PresentationSupport.SetValue,
 * which commits to the repository before the service reads the tree again.
 */
using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Presentation;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Tests.Persistence;
using Xunit;

namespace RENRALIO.Tests.Presentation
{
    /// <summary>
    /// The navigation service walks the tree of a repository that the stand-in plug-in's
    /// navigation provider gives: root nodes, children, parents, nodes from keys and monikers,
    /// display paths, updates and the presentation options.
    /// </summary>
    public class NavigationTests
    {
        [Fact]
        public void WalksTheTreeFromTheRootNodeToADocumentAndBack()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                NavigationService service = NavigationServiceFactory.GetService();
                // Without these parameters GetChildren leaves documents out, so index.txt and
                // alpha-spec.txt would be missing from the asserted lists.
                IExtendedParameters showingDocuments = PresentationSupport.ShowingDocuments();

                // The session has a single open connection, so exactly one root node comes back.
                // The page size of 10 only bounds a page.
                NavNode root = service.GetRootNodes(repository.Session, 10, null).ElementsInAllPages.Single();
                Assert.Equal(connection.DisplayLabel, root.Label);
                Assert.Same(connection, root.Connection);
                Assert.True(root.HasChildren);

                NavigationResults top = service.GetChildren(connection, root, 10, showingDocuments);
                // Folders and documents are sorted together by label, and case is ignored. With an
                // ordinal compare, "index.txt" would sort after "Projects".
                Assert.Equal(new[] { "Archive", "index.txt", "Projects" }, PresentationSupport.Labels(top));
                NavNode projects = PresentationSupport.Node(top, "Projects");
                Assert.Same(connection, projects.Connection);
                NavNode alpha = PresentationSupport.Node(service.GetChildren(connection, projects, 10, showingDocuments), "Alpha");
                // Alpha's only child is the document, so Single holds.
                NavNode spec = service.GetChildren(connection, alpha, 10, showingDocuments).ElementsInAllPages.Single();
                Assert.Equal("alpha-spec.txt", spec.Label);
                Assert.False(spec.HasChildren);
                Assert.Equal("d-alpha-spec", spec.ICCLInstance.InstanceId);
                // A leaf gives an empty container rather than null.
                Assert.Equal(0, service.GetChildren(connection, spec, 10, showingDocuments).Count);

                Assert.Equal("Alpha", service.GetParent(connection, spec, null).Label);
                // Assert.Same: the parent of a top-level folder is the very root node object, and
                // the root itself has no parent.
                Assert.Same(root, service.GetParent(connection, projects, null));
                Assert.Null(service.GetParent(connection, root, null));
                // The display path joins the labels from the connection's display label down to
                // the node with backslashes.
                Assert.Equal(string.Join("\\", connection.DisplayLabel, "Projects", "Alpha", "alpha-spec.txt"), service.GetDisplayPath(connection, spec));

                // An instance node's moniker is the repository name, a colon and the instance id.
                // The root's moniker is the repository location, and both monikers round-trip to
                // the same node.
                string moniker = service.GetMonikerByNode(connection, spec);
                Assert.Equal("StandInRepository:d-alpha-spec", moniker);
                Assert.Equal(spec.Key, service.GetNodeByMoniker(connection, moniker).Key);
                Assert.Equal(connection.RepositoryIdentifier.Location, service.GetMonikerByNode(connection, root));
                Assert.Same(root, service.GetNodeByMoniker(connection, connection.RepositoryIdentifier.Location));
                // An unknown instance id gives null rather than an exception.
                Assert.Null(service.GetNodeByMoniker(connection, "StandInRepository:no-such-instance"));

                Assert.Equal("Alpha", service.GetNodeFromKey(connection, alpha.Key).Label);
                // A key built from the node's instance finds the same node as the node's own key.
                Assert.Equal("Alpha", service.GetNodeFromKey(connection, new ECTypedKey(alpha.ICCLInstance)).Label);
                // A CLR-typed key of the repository-connection class gives the root whatever its
                // id part holds, here "any".
                Assert.Same(root, service.GetNodeFromKey(connection, new ECTypedKey(ECTypedKey.TYPESYSTEM_CLR, PresentationConstants.CLASS_REPOSITORYCONNECTION, "any")));
                // The pump e-p101 is a stored instance of the repository, but it is not part of
                // the navigation tree, so no node is found.
                Assert.Null(service.GetNodeFromKey(connection, new ECTypedKey(Utility.TYPESYSTEM_CCLOBJ, "StandInRepository", "Pump", "e-p101")));
            }
        }

        [Fact]
        public void RootNodesAreOnePerOpenConnectionOfTheSession()
        {
            using (TestRepository repository = new TestRepository())
            using (TestRepository other = new TestRepository())
            {
                RepositoryConnectionService connections = RepositoryConnectionServiceFactory.GetService();
                // A second connection is opened in the same session on the other repository's
                // folder with the same plug-in id. From this point the session has two roots.
                RepositoryConnection second = connections.Open(repository.Session, TestRepository.PluginId, other.Folder, null, null);
                NavigationService service = NavigationServiceFactory.GetService();

                // The page size of 1 splits the roots into two pages, and ElementsInAllPages still
                // yields both, in the order the connections were opened.
                List<NavNode> roots = service.GetRootNodes(repository.Session, 1, null).ElementsInAllPages.ToList();
                Assert.Equal(new[] { repository.Connection, second }, roots.Select(node => node.Connection));
                // GetRepositoryConnectionNode returns the same node object that is listed among
                // the roots.
                Assert.Same(roots[1], service.GetRepositoryConnectionNode(second));

                // Closing the second connection removes its root. The other repository is still
                // disposed later by its using block.
                connections.Close(second, null);
                Assert.Same(repository.Connection, service.GetRootNodes(repository.Session, 1, null).ElementsInAllPages.Single().Connection);
            }
        }

        [Fact]
        public void ChildrenComeInPagesOfTheRequestedSizeSortedNaturally()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                // The renames test natural sorting: "phase 9" comes before "Phase 10" because the
                // numbers are compared by value and case is ignored, while a plain string compare
                // would put "Phase 10" first.
                PresentationSupport.SetValue(connection, "Folder", "f-alpha", "Name", "Phase 10");
                PresentationSupport.SetValue(connection, "Folder", "f-beta", "Name", "phase 9");
                NavigationService service = NavigationServiceFactory.GetService();
                NavNode projects = service.GetNodeByMoniker(connection, "StandInRepository:f-projects");

                // With a page size of 2, the three children span two pages. The using block
                // disposes the results.
                using (NavigationResults children = service.GetChildren(connection, projects, 2, PresentationSupport.ShowingDocuments()))
                {
                    // Count covers all pages, and PageCount is 3 divided by 2, rounded up, which
                    // is 2.
                    Assert.Equal(3, children.Count);
                    Assert.Equal(2, children.PageCount);
                    Assert.Equal(new[] { "phase 9", "Phase 10" }, children.ElementsInCurrentPage.Select(node => node.Label));
                    // NextPage moves only the current page. The indexer still counts across all
                    // pages, so children[1] is "Phase 10" while the second page is current.
                    children.NextPage();
                    Assert.Equal("readme.txt", children.ElementsInCurrentPage.Single().Label);
                    Assert.Equal("Phase 10", children[1].Label);

                    int index;
                    // TryGetIndex gives the position across all pages, here 2 for readme.txt.
                    Assert.True(children.TryGetIndex(children[2], out index));
                    Assert.Equal(2, index);
                }
            }
        }

        [Fact]
        public void ThePresentationOptionsDecideWhetherTheTreeShowsDocuments()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                NavigationService service = NavigationServiceFactory.GetService();

                // The options info is a single class that carries a ShowNonContainerNodes
                // property.
                ICCLan options = service.GetTreePresentationOptionsInfo(connection).Single();
                Assert.NotNull(options["ShowNonContainerNodes"]);

                IExtendedParameters parameters = ExtendedParameters.Create();
                // The same parameters object goes to both calls, so setting the option later
                // changes what GetChildren returns.
                NavNode projects = service.GetNodeByMoniker(connection, "StandInRepository:f-projects", parameters);
                NavigationResults folders = service.GetChildren(connection, projects, 10, parameters);
                Assert.Equal(new[] { "Alpha", "Beta" }, PresentationSupport.Labels(folders));
                // Without documents Alpha reports no children, because its only child is a
                // document.
                Assert.False(PresentationSupport.Node(folders, "Alpha").HasChildren);

                // SetShowNonContainerNodes returns the value the option had before the call: false
                // while it is unset, then true once it has been set.
                Assert.False(PresentationOptions.SetShowNonContainerNodes(parameters, true));
                NavigationResults all = service.GetChildren(connection, projects, 10, parameters);
                Assert.Equal(new[] { "Alpha", "Beta", "readme.txt" }, PresentationSupport.Labels(all));
                Assert.True(PresentationSupport.Node(all, "Alpha").HasChildren);

                Assert.True(PresentationOptions.SetShowNonContainerNodes(parameters, false));
                Assert.False(PresentationOptions.ShowNonContainerNodes(parameters));
            }
        }

        [Fact]
        public void UpdateNodesReadsTheChildrenAgainAndMapsTheirPositions()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                NavigationService service = NavigationServiceFactory.GetService();
                IExtendedParameters showingDocuments = PresentationSupport.ShowingDocuments();
                NavNode projects = service.GetNodeByMoniker(connection, "StandInRepository:f-projects");
                NavigationResults children = service.GetChildren(connection, projects, 2, showingDocuments);
                IList<int> map;
                // Every UpdateNodes call below reuses this empty set of relationship changes.
                Dictionary<IECKey, RelationshipChangeRecord> noRelationships = new Dictionary<IECKey, RelationshipChangeRecord>();

                // With no instance changes the status is NothingToUpdate. The children are passed
                // by ref because an update may replace the container.
                Assert.Equal(HierarchyUpdateStatus.NothingToUpdate, service.UpdateNodes(projects, ref children, out map,
                    new Dictionary<IECKey, InstanceChangeRecord>(), noRelationships, showingDocuments));

                // The folder is renamed in the repository and then loaded again, so that the
                // change record carries the new value.
                PresentationSupport.SetValue(connection, "Folder", "f-alpha", "Name", "Zeta");
                ICCLInstance renamedAlpha = RepositoryQueries.Load(connection, "Folder", "f-alpha");
                Dictionary<IECKey, InstanceChangeRecord> renamed = new Dictionary<IECKey, InstanceChangeRecord>
                {
                    { new ECKey(renamedAlpha), new InstanceChangeRecord(ChangeSetElementState.Modified, "f-alpha", renamedAlpha) }
                };
                // The rename yields Update, and children is replaced by a freshly read and
                // resorted list.
                Assert.Equal(HierarchyUpdateStatus.Update, service.UpdateNodes(projects, ref children, out map, renamed, noRelationships, showingDocuments));
                Assert.Equal(new[] { "Beta", "readme.txt", "Zeta" }, PresentationSupport.Labels(children));
                // The map gives, for each new position, the node's old position. Beta moved from 1
                // to 0, readme.txt from 2 to 1, and Zeta, the old Alpha, from 0 to 2.
                Assert.Equal(new[] { 1, 2, 0 }, map);

                // The session's root nodes come from no provider; a change asks for them to be read again.
                NavigationResults roots = service.GetRootNodes(repository.Session, 10, null);
                // With no parent node, the roots cannot be updated in place, so any change gives
                // RefreshAll.
                Assert.Equal(HierarchyUpdateStatus.RefreshAll, service.UpdateNodes(null, ref roots, out map, renamed, noRelationships, null));
            }
        }
    }
}
