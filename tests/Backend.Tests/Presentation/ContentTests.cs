/*
 * Six xUnit tests, each over a fresh sample repository, drive the content service. Group picks the
 * content group for a class out of the view of a selection, and the service returns a
 * ContentServicePageableContainer that each test disposes. The tests read rows, edit and commit
 * them, export DataSets and ask for updates after a change. The selection decides what fills a
 * group: the projects folder shows two folders, the repository root or no selection shows both
 * pumps, and folder alpha shows no pumps. Changed builds the single-entry change map that
 * UpdateContents takes.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Presentation;
using RENRALIO.EC.Presentation.Content;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.EC.Presentation.View;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Tests.Persistence;
using Xunit;

namespace RENRALIO.Tests.Presentation
{
    /// <summary>
    /// The content service lists what a selection shows, from the stand-in plug-in's content
    /// provider, in the content groups of its view: editable rows committed through the
    /// persistence service, data sets, updates; and the root contents from the navigation service.
    /// </summary>
    public class ContentTests
    {
        [Fact]
        public void RowsOfAFolderAreEditableAndTheirChangeCommits()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                // The Folder group of the view for this node lists two folders, Alpha first and
                // Beta second.
                NavNode projects = NavigationServiceFactory.GetService().GetNodeByMoniker(connection, "StandInRepository:f-projects");
                IAUISelectionControl selection = PresentationSupport.Select(projects);
                ContentGroup folders = Group(connection, selection, "Folder");
                ContentService service = ContentServiceFactory.GetService();

                // The last argument is the page size; 10 keeps both rows on one page, whereas a
                // size of 1 gives two pages in the next test.
                using (ContentServicePageableContainer rows = service.GetContents(connection, folders, selection, 10))
                {
                    Assert.Equal(2, rows.Count);
                    // Rows backed by instances that are not read-only are edited in place, and the
                    // rename below marks the instance Modified in the container's change set with
                    // no explicit add.
                    Assert.True(rows.IsCCLInstanceBacked);
                    Assert.False(rows.IsReadOnly);

                    ICCLInstance alpha = rows.GetElementAsCCLInstance(0);
                    Assert.Equal("Alpha", alpha["Name"].StringValue);
                    alpha["Name"].StringValue = "Alpha renamed";
                    Assert.Equal(ChangeSetElementState.Modified, rows.GetPersistenceChangeSet().GetState((ICCLInstance)rows[0].Element));

                    // CommitChanges writes the container's change set; the reload after the block
                    // and a second GetContents both show that the new name was stored.
                    service.CommitChanges(rows, "rename", WriteModifiers.None, null, null, new BatchExecutionController<ICCLInstance>(false), null);
                }

                Assert.Equal("Alpha renamed", RepositoryQueries.Load(connection, "Folder", "f-alpha")["Name"].StringValue);
                using (ContentServicePageableContainer rows = service.GetContents(connection, folders, selection, 10))
                {
                    Assert.Equal("Alpha renamed", rows.GetElementAsCCLInstance(0)["Name"].StringValue);
                }
            }
        }

        [Fact]
        public void TheRepositoryRootCountsAsNoSelection()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                // Selecting the connection node gives the same pumps as passing no selection,
                // which is why the group itself is built with a null selection.
                NavNode root = NavigationServiceFactory.GetService().GetRepositoryConnectionNode(connection);

                // Page size 1 splits the two pumps over two pages, while ElementsInAllPages still
                // yields both in the order e-p101, e-p102.
                using (ContentServicePageableContainer rows = ContentServiceFactory.GetService().GetContents(connection, Group(connection, null, "Pump"), PresentationSupport.Select(root), 1))
                {
                    Assert.Equal(new[] { "e-p101", "e-p102" }, Ids(rows));
                    Assert.Equal(2, rows.PageCount);
                }
            }
        }

        [Fact]
        public void ContentsExportToADataSetWithAColumnPerField()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ContentService service = ContentServiceFactory.GetService();
                ContentGroup pumps = Group(connection, null, "Pump");

                using (ContentServicePageableContainer rows = service.GetContents(connection, pumps, null, 1))
                {
                    // The single table has one column per field display info of the group, in the
                    // same order, with typed values: the second pump's Weight is the double 80.25,
                    // and FlowRate is a double column.
                    DataTable table = rows.GetAllAsDataSet().Tables.Cast<DataTable>().Single();
                    Assert.Equal(pumps.FieldDisplayInfos.Select(field => field.Name), table.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
                    Assert.Equal(2, table.Rows.Count);
                    Assert.Equal("P-102", table.Rows[1]["Tag"]);
                    Assert.Equal(80.25, table.Rows[1]["Weight"]);
                    Assert.Equal(typeof(double), table.Columns["FlowRate"].DataType);

                    // With page size 1, GetPageAsDataSet holds only the current page, which is the
                    // first pump, P-101.
                    DataTable page = rows.GetPageAsDataSet().Tables.Cast<DataTable>().Single();
                    Assert.Equal("P-101", page.Rows.Cast<DataRow>().Single()["Tag"]);

                    // Passing true yields formatted values, so FlowRate becomes a string column
                    // and the second pump's value reads "12.5".
                    DataTable formatted = rows.GetAllAsDataSet(true).Tables.Cast<DataTable>().Single();
                    Assert.Equal(typeof(string), formatted.Columns["FlowRate"].DataType);
                    Assert.Equal("12.5", formatted.Rows[1]["FlowRate"]);
                }

                // No contents: the table has the columns and no rows.
                NavNode alpha = NavigationServiceFactory.GetService().GetNodeByMoniker(connection, "StandInRepository:f-alpha");
                // Folder alpha shows no pumps, yet the exported table still has one column per
                // field of the group.
                using (ContentServicePageableContainer rows = service.GetContents(connection, pumps, PresentationSupport.Select(alpha), 10))
                {
                    DataTable table = rows.GetAllAsDataSet().Tables.Cast<DataTable>().Single();
                    Assert.Equal(0, table.Rows.Count);
                    Assert.Equal(pumps.FieldDisplayInfos.Count, table.Columns.Count);
                }
            }
        }

        [Fact]
        public void RootContentsAreTheRootNodesOfTheSession()
        {
            using (TestRepository repository = new TestRepository())
            {
                // Single fails the test unless the root view has exactly one content group, the
                // navigation node group that GetRootContents understands.
                ContentGroup navNodes = ViewServiceFactory.GetService().GetRootView(repository.Session, null, null, null).ContentGroups.Single();

                using (ContentServicePageableContainer rows = ContentServiceFactory.GetService().GetRootContents(repository.Session, navNodes, 10, null))
                {
                    // Here the session has one root node, the node of the repository's connection,
                    // and root contents are read-only.
                    NavNode root = (NavNode)rows.ElementsInAllPages.Single().Element;
                    Assert.Same(repository.Connection, root.Connection);
                    Assert.True(rows.IsReadOnly);

                    // The table name is CONTENTGROUP_NAVNODES plus _TABLE. Its name column holds
                    // the connection's display label, and its node column holds the NavNode object
                    // itself.
                    DataRow row = rows.GetAllAsDataSet().Tables[PresentationConstants.CONTENTGROUP_NAVNODES + "_TABLE"].Rows.Cast<DataRow>().Single();
                    Assert.Equal(repository.Connection.DisplayLabel, row[PresentationConstants.FIELD_NAME]);
                    Assert.Same(root, row[PresentationConstants.FIELD_NODE]);
                }

                // Any other group has no root contents.
                using (ContentServicePageableContainer rows = ContentServiceFactory.GetService().GetRootContents(repository.Session, new ContentGroup(), 10, null))
                {
                    // An empty ContentGroup is not the navigation node group, so GetRootContents
                    // returns an empty container rather than failing.
                    Assert.Equal(0, rows.Count);
                }
            }
        }

        [Fact]
        public void UpdateContentsReadsTheContentsAgainWhenAChangeConcernsThem()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                ContentService service = ContentServiceFactory.GetService();
                NavNode projects = NavigationServiceFactory.GetService().GetNodeByMoniker(connection, "StandInRepository:f-projects");
                IAUISelectionControl selection = PresentationSupport.Select(projects);
                ContentGroup folders = Group(connection, selection, "Folder");
                // No relationship changes are passed, so only the instance change map decides
                // whether the contents are read again.
                Dictionary<IECKey, RelationshipChangeRecord> noRelationships = new Dictionary<IECKey, RelationshipChangeRecord>();
                ContentServicePageableContainer updated;

                // The rename is committed first, so the record built by Changed carries the stored
                // instance; UpdateContents then returns Update and a new container with Beta
                // renamed at row 1.
                PresentationSupport.SetValue(connection, "Folder", "f-beta", "Name", "Beta renamed");
                Assert.Equal(ContentUpdateStatus.Update, service.UpdateContents(connection, out updated, folders, selection, 10,
                    Changed(connection, "Folder", "f-beta"), noRelationships, null));
                Assert.Equal("Beta renamed", updated.GetElementAsCCLInstance(1)["Name"].StringValue);

                // A change no provider takes up, or no change at all, leaves the contents.
                Assert.Equal(ContentUpdateStatus.NothingToUpdate, service.UpdateContents(connection, out updated, folders, selection, 10,
                    Changed(connection, "Pump", "e-p101"), noRelationships, null));
                // With NothingToUpdate the out container is null, so a caller has to check the
                // status before using it.
                Assert.Null(updated);
                // An empty change map also yields NothingToUpdate.
                Assert.Equal(ContentUpdateStatus.NothingToUpdate, service.UpdateContents(connection, out updated, folders, selection, 10,
                    new Dictionary<IECKey, InstanceChangeRecord>(), noRelationships, null));
            }
        }

        [Fact]
        public void AnInstanceListAskedForAgainReportsAnEditOnceAndNoneAfterDisposal()
        {
            using (TestRepository repository = new TestRepository())
            {
                ICCLInstance alpha = RepositoryQueries.Load(repository.Connection, "Folder", "f-alpha");
                ContentServicePageableContainer rows = new ContentServicePageableContainer(repository.Connection, 1, 10, new object[] { new CCLInstanceList { alpha } }, null);
                int modified = 0;
                // ContainerModified is counted to see how often an edit of alpha, held in the
                // container's one CCLInstanceList element, reaches the container.
                rows.ContainerModified += (container, value) => modified++;

                // Asking twice for the same list element must not hook alpha twice, so one rename
                // raises ContainerModified once rather than twice.
                rows.GetElementAsCCLInstanceList(0);
                rows.GetElementAsCCLInstanceList(0);
                alpha["Name"].StringValue = "Alpha renamed";
                Assert.Equal(1, modified);

                // After Dispose the container no longer reacts to alpha, so a further rename
                // leaves the count at 1.
                rows.Dispose();
                alpha["Name"].StringValue = "Alpha again";
                Assert.Equal(1, modified);
            }
        }

        /// <summary>The content group of the class in the view of the selection.</summary>
        internal static ContentGroup Group(RepositoryConnection connection, IAUISelectionControl selection, string className)
        {
            // Single throws if the view for the selection (null for none) has no group, or more
            // than one group, with the schema prefix and class name.
            return ViewServiceFactory.GetService().GetView(connection, selection, null, null, null).ContentGroups
                .Single(group => group.Name == "StandInRepository:" + className);
        }

        private static List<string> Ids(ContentServicePageableContainer rows)
        {
            // The ids follow the container's order over all pages, so the assertions see the order
            // in which the service returned the instances.
            return rows.ElementsInAllPages.Select(row => ((ICCLInstance)row.Element).InstanceId).ToList();
        }

        private static Dictionary<IECKey, InstanceChangeRecord> Changed(RepositoryConnection connection, string className, string instanceId)
        {
            // The stored instance is loaded so that the record carries its current values; its
            // ECKey keys the single Modified record.
            ICCLInstance instance = RepositoryQueries.Load(connection, className, instanceId);
            return new Dictionary<IECKey, InstanceChangeRecord> { { new ECKey(instance), new InstanceChangeRecord(ChangeSetElementState.Modified, instanceId, instance) } };
        }
    }
}
