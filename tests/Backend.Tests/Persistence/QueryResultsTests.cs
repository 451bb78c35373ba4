/*
 * Exercises QueryResults built either directly around an in-memory list of instances or by running
 * queries through the shared service on a TestRepository. The tests cover export to a DataSet,
 * where each class gets a table and an array property gets a table of its own, paging by the page
 * size in ECQuerySettings, traversal with depth tracking, a text dump of results with their
 * related instances, and the merging of duplicate related instances. The merging is switched on by
 * a process environment variable that one test sets and then clears around a single run. ParentOf
 * finds a folder's parent through the relationship whose source is that folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem;
using Xunit;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// The QueryResults a query gives: paging, traversal of the results and their related
    /// instances, DataSet export, dump and the removal of duplicate related instances.
    /// </summary>
    public class QueryResultsTests
    {
        /// <summary>
        /// The environment variable that turns on merging of duplicate related instances; it is set
        /// only around one run and cleared in a finally block, so other tests see the default
        /// behaviour.
        /// </summary>
        private const string RemoveDuplicatesVariable = "WIP_RemoveDuplicatesFromQueryResults";

        [Fact]
        public void AnArrayElementWithoutAValueLeavesItsCellEmpty()
        {
            CCFWork schema = new CCFWork("QueryResultsTests", 1, 0, "qrt");
            CCLan pump = new CCLan("Pump", false);
            pump.Add(new ECProperty("Ratings", new ECArrayType(CCLObj.CCLObj.IntegerType)));
            schema.AddClass(pump);
            ICCLInstance instance = pump.CreateInstance();
            ((IECArrayValue)instance["Ratings"])[1].NativeValue = 5;
            ECQuery query = new ECQuery(new ICCLan[] { pump });
            query.SelectClause.SelectAllProperties = true;

            // The results are built directly over a one-element list-backed cursor, so no
            // repository or connection is involved in this case.
            using (QueryResults results = new QueryResults(null, 1, new ECQuerySettings(LoadModifiers.None),
                new ListBasedRandomCursorDataSupplier<ICCLInstance>(new List<ICCLInstance> { instance }), query))
            {
                // An array property's table is named class-dash-property, and its value column is
                // named after the element type, here int.
                DataTable ratings = results.GetAllAsDataSet().Tables["Pump-Ratings"];
                Assert.Equal(new object[] { DBNull.Value, 5 }, ratings.Rows.Cast<DataRow>().Select(row => row["int"]));
            }
        }

        [Fact]
        public void ResultsAreTraversedPagedExportedAndDumpedWithTheirRelatedInstances()
        {
            using (TestRepository repository = new TestRepository())
            {
                ECQuery query = QueryHelper.CreateQuery(RepositoryQueries.Schema(repository.Connection), false, false, "Document");
                QueryHelper.SelectProperties(query, "FileName");
                QueryHelper.SelectRelatedProperties(query, "DocumentInFolder:0:Folder", "Name");
                query.OrderBy = new OrderByCriterion("FileName", true);

                // A page size of 3 over the four documents gives two pages, three rows then one,
                // which is why PageCount is 2 and GetPageAsDataSet below yields 3 rows.
                using (QueryResults results = RepositoryQueries.Service.ExecuteQuery(repository.Connection, query, new ECQuerySettings(3, LoadModifiers.None, null)))
                {
                    Assert.Equal(2, results.PageCount);

                    // Each relationship is reported from both of its ends; the walk does not go back
                    // down the path it came from.
                    List<string> visits = new List<string>();
                    // The callback records depth and id and returns false; the trace shows
                    // alpha-spec at depth 0, its folder at 1, the same document again at 2 from
                    // the folder's end, then beta-notes back at depth 0.
                    results.Traverse((index, instance, relationship, depth, path, context) => { visits.Add(depth + ":" + instance.InstanceId); return false; }, null);
                    Assert.Equal(new[] { "0:d-alpha-spec", "1:f-alpha", "2:d-alpha-spec", "0:d-beta-notes" }, visits.Take(4));

                    DataTable all = results.GetAllAsDataSet().Tables["Document"];
                    Assert.Equal(new[] { "alpha-spec.txt", "beta-notes.txt", "index.txt", "readme.txt" }, all.Rows.Cast<DataRow>().Select(row => row["FileName"]));
                    // A related property becomes a column named relationship$property on the
                    // document's row, and row 0 is alpha-spec.txt because FileName is sorted
                    // ascending.
                    Assert.Equal("Alpha", all.Rows[0]["DocumentInFolder$Name"]);
                    Assert.Equal(3, results.GetPageAsDataSet().Tables["Document"].Rows.Count);

                    List<string> lines = new List<string>();
                    results.Dump(lines.Add);
                    // Dump hands each line to the callback; a related instance is indented and
                    // written as (relationship)-->Class:id.
                    Assert.Contains("        (DocumentInFolder)-->Folder:f-alpha", lines);
                }
            }
        }

        [Fact]
        public void AnInstanceOfADerivedClassHasNoTableOfItsOwn()
        {
            using (TestRepository repository = new TestRepository())
            using (QueryResults results = RepositoryQueries.Service.ExecuteQuery(repository.Connection, RepositoryQueries.Query(repository.Connection, "Equipment")))
            {
                // The polymorphic Equipment query returns Pump and Valve instances, and the
                // DataSet export throws ProgrammerException for them instead of making tables for
                // the derived classes.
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
                // Each folder result also loads the Folder at the other end of FolderInFolder, so
                // a child folder carries its parent instance.
                QueryHelper.SelectRelatedProperties(query, "FolderInFolder:0:Folder", true);

                List<ICCLInstance> separate = RepositoryQueries.Run(repository.Connection, query);
                // The same query runs once before the variable is set and once while it is set, so
                // the two lists differ only in how the related parents are materialized.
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

                // Without merging, Alpha and Beta each hold their own copy of the parent folder.
                Assert.NotSame(ParentOf(separate, "f-alpha"), ParentOf(separate, "f-beta"));
                Assert.NotSame(separate[0], ParentOf(separate, "f-alpha"));

                // With merging, both children point at the very Projects instance that the query
                // also returned as a result.
                ICCLInstance projects = merged.Single(f => f.InstanceId == "f-projects");
                Assert.Same(projects, ParentOf(merged, "f-alpha"));
                Assert.Same(projects, ParentOf(merged, "f-beta"));
            }
        }

        private static ICCLInstance ParentOf(List<ICCLInstance> folders, string id)
        {
            ICCLInstance folder = folders.Single(f => f.InstanceId == id);
            // Keeping only the relationship whose source is the folder leaves the one that leads
            // to its parent; Single throws if there is none or more than one.
            return folder.GetRelationshipInstances().GetAllocatedRelationshipInstances().Single(r => r.Source == folder).Target;
        }
    }
}
