/*
 * Runs queries through the shared service against a TestRepository, and through private services
 * built over TestPersistenceProvider instances, checking which instances come back and in what
 * order. The provider cases record the MaxResults and ResultRangeOffset each provider was handed.
 * They show how the service changes a query before passing it down, according to the assertions
 * each provider claims, and how it then sorts, skips and cuts the returned list itself. Ids builds
 * a one-provider private service on each call, so each call sees only that provider's instances.
 * The caller's query keeps its own offset and maximum after a run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.EC.Plugin;
using Xunit;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// The persistence service runs queries across its providers and emulates sorting, the
    /// result range offset and the maximum number of results where a provider's policy lacks them.
    /// The stand-in sorts and cuts but does not skip; the tests' own providers claim what each test
    /// gives them.
    /// </summary>
    public class QueryTests
    {
        /// <summary>
        /// These names are given to TestPersistenceProvider to declare which abilities it claims;
        /// any it is not given are emulated by the service.
        /// </summary>
        private static readonly string Sortable = PersistenceServicePolicy.PolicyAssertionNames.SortableQueries;
        private static readonly string MaxResults = PersistenceServicePolicy.PolicyAssertionNames.SupportsMaxResults;
        private static readonly string Offset = PersistenceServicePolicy.PolicyAssertionNames.SupportsResultRangeOffset;

        [Fact]
        public void ExecuteQueryReturnsTheMatchingInstancesOfTheRepository()
        {
            using (TestRepository repository = new TestRepository())
            {
                ECQuery query = RepositoryQueries.Query(repository.Connection, "Equipment");
                // Rating greater than 2 drops the Equipment instance e-e301, leaving the two pumps
                // and the valve from the polymorphic query.
                QueryHelper.WherePropertyExpressions(query, "Rating", RelationalOperator.GT, 2);

                List<ICCLInstance> found = RepositoryQueries.Run(repository.Connection, query);

                Assert.Equal(new[] { "e-p101", "e-p102", "e-v201" }, found.Select(i => i.InstanceId));
                Assert.Equal(new[] { "Pump", "Pump", "Valve" }, found.Select(i => i.ClassDefinition.Name));
                Assert.Equal("Feed pump", RepositoryQueries.Value(found[0], "Description"));
                // Value returns the string form, so Size is compared as text.
                Assert.Equal("50", RepositoryQueries.Value(found[2], "Size"));

                // Without polymorphism only the class's own instances match.
                ECQuery own = QueryHelper.CreateQuery(RepositoryQueries.Schema(repository.Connection), false, true, "Equipment");
                Assert.Equal(new[] { "e-e301" }, RepositoryQueries.Ids(repository.Connection, own));

                // The list form of the in-process service gives the same instances.
                IList<ICCLInstance> list = ((PersistenceServiceInProcess)RepositoryQueries.Service).ExecuteQuery(repository.Connection, query, LoadModifiers.None, null);
                // The two forms are compared id by id in sequence, so the list form must keep the
                // same order as the QueryResults form.
                Assert.Equal(found.Select(i => i.InstanceId), list.Select(i => i.InstanceId));
            }
        }

        [Fact]
        public void AQueryOfAClassNoProviderKnowsComesBackEmpty()
        {
            // This schema is built here and never imported, so no provider of the repository
            // recognizes Thing.
            CCFWork elsewhere = new CCFWork("Elsewhere", 1, 0, "els");
            CCLan thing = new CCLan("Thing", false);
            elsewhere.AddClass(thing);

            using (TestRepository repository = new TestRepository())
            using (QueryResults results = RepositoryQueries.Service.ExecuteQuery(repository.Connection, new ECQuery(new ICCLan[] { thing })))
            {
                // The service returns an empty QueryResults rather than null.
                Assert.NotNull(results);
                Assert.Equal(0, results.Count);
                Assert.Empty(results.ElementsInAllPages);
            }
        }

        [Fact]
        public void TheServiceSkipsTheOffsetTheStandInCannotSkip()
        {
            using (TestRepository repository = new TestRepository())
            {
                ECQuery query = RepositoryQueries.Query(repository.Connection, "Equipment");
                query.OrderBy = new OrderByCriterion("Tag", false);
                // With the four tags descending, skipping one and taking two leaves P-102 and
                // P-101.
                query.ResultRangeOffset = 1;
                query.MaxResults = 2;

                // Tags in descending order: V-201, P-102, P-101, E-301.
                Assert.Equal(new[] { "e-p102", "e-p101" }, RepositoryQueries.Ids(repository.Connection, query));
                // The caller's query still holds its own offset and maximum after the run, so no
                // adjustment made for the provider is left on it.
                Assert.Equal(1, query.ResultRangeOffset);
                Assert.Equal(2, query.MaxResults);

                // An offset of 4 skips all four matches, and a maximum of 0 returns nothing even
                // with no offset; the next test uses -1 for no limit.
                query.ResultRangeOffset = 4;
                Assert.Empty(RepositoryQueries.Ids(repository.Connection, query));
                query.ResultRangeOffset = 0;
                query.MaxResults = 0;
                Assert.Empty(RepositoryQueries.Ids(repository.Connection, query));
            }
        }

        [Fact]
        public void SortingIsEmulatedBeforeTheOffsetAndTheMaximumAreApplied()
        {
            // Unsorted claims skipping and cutting but not sorting, and holds its tags out of
            // order; Cutting claims sorting and cutting but not skipping.
            TestPersistenceProvider unsorted = new TestPersistenceProvider("Unsorted", Offset, MaxResults);
            unsorted.Tags.AddRange(new[] { "b", "d", "a", "c" });
            TestPersistenceProvider cutting = new TestPersistenceProvider("Cutting", Sortable, MaxResults);
            cutting.Tags.AddRange(new[] { "a", "b", "c", "d" });

            using (TestRepository repository = new TestRepository())
            {
                ECQuery query = RepositoryQueries.Query(repository.Connection, "Equipment");
                query.OrderBy = new OrderByCriterion("Tag", true);
                query.ResultRangeOffset = 1;
                query.MaxResults = 2;

                // A provider that cannot sort is asked for everything, although it can skip and cut; the
                // service sorts, then skips and cuts.
                Assert.Equal(new[] { "Unsorted-b", "Unsorted-c" }, Ids(unsorted, repository, query));
                // Since the service must sort first, the provider gets -1 for the maximum and 0
                // for the offset; sorted as a, b, c, d, skipping 1 and taking 2 leaves b and c.
                Assert.Equal(-1, unsorted.LastMaxResults);
                Assert.Equal(0, unsorted.LastResultRangeOffset);

                // A provider that sorts and cuts but cannot skip is asked for the offset and the maximum together.
                Assert.Equal(new[] { "Cutting-b", "Cutting-c" }, Ids(cutting, repository, query));
                // Cutting cannot skip, so it is asked for offset plus maximum, 1 + 2 = 3, and
                // returns a, b, c already sorted; the service then drops a to leave b and c.
                Assert.Equal(3, cutting.LastMaxResults);

                // Without paging the service still sorts for the provider that cannot.
                query.ResultRangeOffset = 0;
                // A maximum of -1 means no limit here, unlike 0, which returned nothing in the
                // previous test.
                query.MaxResults = -1;
                query.OrderBy = new OrderByCriterion("Tag", false);
                // Unsorted returns b, d, a, c, and the service alone puts them into descending
                // order.
                Assert.Equal(new[] { "Unsorted-d", "Unsorted-c", "Unsorted-b", "Unsorted-a" }, Ids(unsorted, repository, query));
            }
        }

        [Fact]
        public void ExecuteQueriesAnswersEachQueryThatFindsInstances()
        {
            using (TestRepository repository = new TestRepository())
            {
                ECQuery pumps = RepositoryQueries.Query(repository.Connection, "Pump");
                pumps.OrderBy = new OrderByCriterion("Tag", false);
                ECQuery valves = RepositoryQueries.Query(repository.Connection, "Valve");
                ECQuery none = RepositoryQueries.Query(repository.Connection, "Folder");
                QueryHelper.WherePropertyExpressions(none, "Name", RelationalOperator.EQ, "Nowhere");

                // Each result is matched back to its query by reference through ContainerQuery,
                // not by position in the returned collection.
                ICollection<QueryResults> batch = RepositoryQueries.Service.ExecuteQueries(repository.Connection, new[] { pumps, valves, none }, new ECQuerySettings());

                // A query that finds nothing has no entry.
                Assert.Equal(2, batch.Count);
                QueryResults pumpResults = batch.Single(r => ReferenceEquals(r.ContainerQuery, pumps));
                Assert.Equal(new[] { "e-p102", "e-p101" }, pumpResults.ElementsInAllPages.Select(i => i.InstanceId));
                Assert.Equal(new[] { "e-v201" }, batch.Single(r => ReferenceEquals(r.ContainerQuery, valves)).ElementsInAllPages.Select(i => i.InstanceId));
                // These results were not created in using blocks, so each is disposed here.
                foreach (QueryResults results in batch)
                {
                    results.Dispose();
                }

                // A null entry in the query array is rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => RepositoryQueries.Service.ExecuteQueries(repository.Connection, new[] { pumps, null }, new ECQuerySettings()));
            }
        }

        private static IEnumerable<string> Ids(PersistenceProvider provider, TestRepository repository, ECQuery query)
        {
            // A private service over only the given provider, so its query reaches no other
            // provider.
            PersistenceService service = PersistenceServiceFactory.GetPrivateService(new[] { provider });
            using (QueryResults results = service.ExecuteQuery(repository.Connection, query))
            {
                // The ids are copied into a list before the using block disposes the results; a
                // deferred Select would otherwise enumerate them after disposal.
                return results.ElementsInAllPages.Select(i => i.InstanceId).ToList();
            }
        }
    }
}
