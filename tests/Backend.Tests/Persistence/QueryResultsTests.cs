using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using Xunit;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// P3: the QueryResults a query gives: paging, traversal of the results and their related
    /// instances, DataSet export, dump and the removal of duplicate related instances.
    /// </summary>
    public class QueryResultsTests
    {
        private const string RemoveDuplicatesVariable = "WIP_RemoveDuplicatesFromQueryResults";

        [Fact]
        public void ResultsAreTraversedPagedExportedAndDumpedWithTheirRelatedInstances()
        {
            using (TestRepository repository = new TestRepository())
            {
                ECQuery query = QueryHelper.CreateQuery(RepositoryQueries.Schema(repository.Connection), false, false, "Document");
                QueryHelper.SelectProperties(query, "FileName");
                QueryHelper.SelectRelatedProperties(query, "DocumentInFolder:0:Folder", "Name");
                query.OrderBy = new OrderByCriterion("FileName", true);

                using (QueryResults results = RepositoryQueries.Service.ExecuteQuery(repository.Connection, query, new ECQuerySettings(3, LoadModifiers.None, null)))
                {
                    Assert.Same(query, results.ContainerQuery);
                    Assert.Equal(4, results.Count);
                    Assert.Equal(2, results.PageCount);
                    Assert.Equal("d-alpha-spec", results.GetResultAtPageIndex(0).InstanceId);

                    List<string> visits = new List<string>();
                    Assert.False(results.Traverse((index, instance, relationship, depth, path, context) =>
                    {
                        visits.Add(index + ":" + depth + ":" + instance.InstanceId + (relationship == null ? "" : "<-" + relationship.ClassDefinition.Name));
                        return false;
                    }, null));
                    // Each relationship is reported from both of its ends; the walk does not go back
                    // down the path it came from.
                    Assert.Equal(new[]
                    {
                        "0:0:d-alpha-spec", "0:1:f-alpha<-DocumentInFolder", "0:2:d-alpha-spec<-DocumentInFolder",
                        "1:0:d-beta-notes", "1:1:f-beta<-DocumentInFolder", "1:2:d-beta-notes<-DocumentInFolder",
                        "2:0:d-index",
                        "3:0:d-readme", "3:1:f-projects<-DocumentInFolder", "3:2:d-readme<-DocumentInFolder"
                    }, visits);

                    // The delegate ends the walk by returning true.
                    int visited = 0;
                    Assert.True(results.Traverse((index, instance, relationship, depth, path, context) => ++visited == 2, null));
                    Assert.Equal(2, visited);

                    DataTable page = results.GetPageAsDataSet().Tables["Document"];
                    Assert.Equal(new[] { "alpha-spec.txt", "beta-notes.txt", "index.txt" }, page.Rows.Cast<DataRow>().Select(row => row["FileName"]));
                    DataTable all = results.GetAllAsDataSet().Tables["Document"];
                    Assert.Equal(4, all.Rows.Count);
                    Assert.Equal("Alpha", all.Rows[0]["DocumentInFolder$Name"]);
                    Assert.Equal(DBNull.Value, all.Rows[2]["DocumentInFolder$Name"]);

                    List<string> lines = new List<string>();
                    results.Dump(lines.Add);
                    Assert.Contains("Dumping QueryResults for ECQuery:", lines);
                    Assert.Contains(lines, line => line.Contains("<ECQuery") && line.Contains("Document"));
                    Assert.Contains("[0000] Document:d-alpha-spec", lines);
                    Assert.Contains("        (DocumentInFolder)-->Folder:f-alpha", lines);
                    Assert.Contains("[0003] Document:d-readme", lines);
                }
            }
        }

        [Fact]
        public void AnInstanceOfADerivedClassHasNoTableOfItsOwn()
        {
            using (TestRepository repository = new TestRepository())
            using (QueryResults results = RepositoryQueries.Service.ExecuteQuery(repository.Connection, RepositoryQueries.Query(repository.Connection, "Equipment")))
            {
                Assert.Throws<RENRALIO.Exceptions.ProgrammerException>(() => results.GetAllAsDataSet());
            }
        }

        [Fact]
        public void DuplicateRelatedInstancesAreMergedWhenTheEnvironmentAsks()
        {
            using (TestRepository repository = new TestRepository())
            {
                // Alpha and Beta both lie in Projects, which is a result of the query as well.
                ECQuery query = RepositoryQueries.Query(repository.Connection, "Folder");
                QueryHelper.SelectRelatedProperties(query, "FolderInFolder:0:Folder", true);

                List<ICCLInstance> separate = RepositoryQueries.Run(repository.Connection, query);
                Environment.SetEnvironmentVariable(RemoveDuplicatesVariable, "true");
                List<ICCLInstance> merged;
                try
                {
                    merged = RepositoryQueries.Run(repository.Connection, query);
                }
                finally
                {
                    Environment.SetEnvironmentVariable(RemoveDuplicatesVariable, null);
                }

                Assert.NotSame(ParentOf(separate, "f-alpha"), ParentOf(separate, "f-beta"));
                Assert.NotSame(separate[0], ParentOf(separate, "f-alpha"));

                ICCLInstance projects = merged.Single(f => f.InstanceId == "f-projects");
                Assert.Same(projects, ParentOf(merged, "f-alpha"));
                Assert.Same(projects, ParentOf(merged, "f-beta"));
            }
        }

        private static ICCLInstance ParentOf(List<ICCLInstance> folders, string id)
        {
            ICCLInstance folder = folders.Single(f => f.InstanceId == id);
            return folder.GetRelationshipInstances().GetAllocatedRelationshipInstances().Single(r => r.Source == folder).Target;
        }
    }
}
