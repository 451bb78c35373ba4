/*
 * Checks the persistence and connection services: the one instance each factory shares, private
 * services built from given provider lists, ordering by explicit reorder and by configured
 * priority, per-call provider filters, and policy merging. Tests build providers with the
 * CreateProvider helpers, wrap a ProviderFilter into IExtendedParameters with Filter, and read
 * results back through IdsOf and QueryIds. QueryIds runs an Equipment query against a fresh
 * TestRepository and collects the instance ids of all pages, so expected arrays show both which
 * providers answered and in what order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;
using RENRALIO.Tests.Persistence;
using Xunit;

namespace RENRALIO.Tests.ECSystem
{
    /// <summary>
    /// The services the factories hand out gather their providers from the directory, keep
    /// them in order, filter them per call and merge the providers' policies over the service's
    /// default policy. The private services are built with the stand-in's persistence provider
    /// and the tests' own providers, whose priorities ecom.config gives (ProviderPriorities).
    /// </summary>
    public class ServiceTests
    {
        /// <summary>
        /// The plug-in id of TestRepository, used to find its shared provider, to test registration
        /// and to build filters naming it.
        /// </summary>
        private const string StandInID = TestRepository.PluginId;

        [Fact]
        public void FactoriesHandOutOneServiceWithTheProvidersOfTheDirectory()
        {
            PersistenceService persistence = PersistenceServiceFactory.GetService();
            RepositoryConnectionService connections = RepositoryConnectionServiceFactory.GetService();

            // A second call returns the very same object, so each factory keeps one shared
            // service.
            Assert.Same(persistence, PersistenceServiceFactory.GetService());
            Assert.IsType<PersistenceServiceInProcess>(persistence);
            // The factory's service is also the single PersistenceServiceInProcess the directory
            // shares, so both routes reach one object.
            Assert.Same(persistence, ExtensionDirectory.GetSharedImplementationsOf<PersistenceServiceInProcess>().Single());
            Assert.Same(connections, RepositoryConnectionServiceFactory.GetService());
            Assert.IsType<RepositoryConnectionServiceInProcess>(connections);

            Assert.Contains(persistence.GetECPluginIdentifierCollection(null), id => id.ECPluginID == StandInID);
            Assert.True(persistence.IsProviderRegistered(StandInID));
            Assert.True(connections.IsProviderRegistered(StandInID));
            Assert.Equal("Stand-in repository", persistence.GetECPluginIdentifier(null, StandInID).DisplayLabel);
            // An unknown id gives null here, whereas GetProviderPolicy below throws for the same
            // id.
            Assert.Null(persistence.GetECPluginIdentifier(null, "NoSuchPlugin"));

            // The provider's answer, gaps filled from the default policy, which supports nothing.
            PersistenceServicePolicy policy = persistence.GetProviderPolicy(StandInID, null);
            Assert.True(policy.SortableQueries.Supported);
            Assert.False(policy.SupportsResultRangeOffset.Supported);
            Assert.False(policy.SpatialQueries.Supported);
            Assert.Equal(ECPolicyEnforcement.None, policy.PolicyEnforcement);
            // Every assertion name of PersistenceServicePolicy has a value, so the merged policy
            // is complete even where the provider gives none.
            Assert.All(ECPolicy.GetAllPolicyAssertionNames<PersistenceServicePolicy>(), name => Assert.True(policy.ContainsAssertionValue(name)));
            // The connection service answers for the same plug-in from its own policy type.
            Assert.True(connections.GetProviderPolicy(StandInID, null).Openable.Supported);

            Assert.Throws<ProviderNotFoundException>(() => persistence.GetProviderPolicy("NoSuchPlugin", null));
        }

        [Fact]
        public void PrivateServicesKeepTheirProvidersInTheOrderGiven()
        {
            // Each tag yields one query result whose id is the provider id, a hyphen and the tag,
            // as the expected ids below show.
            TestPersistenceProvider first = CreateProvider("First", "a");
            TestPersistenceProvider second = CreateProvider("Second", "b");
            TestPersistenceProvider third = CreateProvider("Third", "c");

            PersistenceService service = PersistenceServiceFactory.GetPrivateService(new PersistenceProvider[] { first, second });
            Assert.NotSame(PersistenceServiceFactory.GetService(), service);
            Assert.False(service.IsProviderRegistered(StandInID));
            // AddProvider appends after the existing providers.
            service.AddProvider(third);
            Assert.Equal(new[] { "First", "Second", "Third" }, IdsOf(service));
            // A different object with an id already registered is refused, so duplicates are
            // judged by id.
            Assert.Throws<ArgumentException>(() => service.AddProvider(CreateProvider("Second")));

            // ReorderProviders takes identifiers, not providers, and the list is the whole new
            // order.
            service.ReorderProviders(new[] { third, first, second }.Select(p => p.GetECPluginIdentifier(null)).ToList());

            Assert.Equal(new[] { "Third", "First", "Second" }, IdsOf(service));
            using (TestRepository repository = new TestRepository())
            {
                // The results of the providers follow one another in the provider order.
                Assert.Equal(new[] { "Third-c", "First-a", "Second-b" }, QueryIds(service, repository, null));
            }

            // The new order must name each registered provider: a shorter list or an unknown one fails.
            Assert.Throws<ProgrammerException>(() => service.ReorderProviders(new[] { first.GetECPluginIdentifier(null) }));
            // The same count as registered still fails, because one id names no registered
            // provider.
            Assert.Throws<ProgrammerException>(() => service.ReorderProviders(new[] { "First", "Second", "Unknown" }.Select(id => new ECPluginIdentifier(id, id, 1, 0)).ToList()));
        }

        [Fact]
        public void ProvidersAreSortedByTheirConfiguredPriority()
        {
            // Their priorities come from the ProviderPriorities of ecom.config, looked up by id.
            TestPersistenceProvider low = CreateProvider("Low");
            TestPersistenceProvider high = CreateProvider("High");
            TestPersistenceProvider derived = new DerivedTestPersistenceProvider("Derived");
            TestPersistenceProvider unreadable = CreateProvider("Unreadable");
            TestPersistenceProvider unlisted = CreateProvider("Unlisted");

            // Derived has no node of its own and takes its base type's; a priority that does not
            // parse and a plug-in the node does not list give 0.
            Assert.Equal(new[] { 1, 9, 5, 0, 0 }, new[] { low, high, derived, unreadable, unlisted }.Select(p => p.Priority));

            // A priority set in code replaces the configured one.
            unlisted.Priority = 7;
            // Given in an order unlike the priority order, so the sort has work to do.
            PersistenceService service = PersistenceServiceFactory.GetPrivateService(new PersistenceProvider[] { low, unreadable, high, unlisted, derived });
            // Sorting is by descending priority: High 9, Unlisted 7, Derived 5, Low 1, Unreadable
            // 0.
            service.SortProvidersByPriority();

            Assert.Equal(new[] { "High", "Unlisted", "Derived", "Low", "Unreadable" }, IdsOf(service));
        }

        [Fact]
        public void AProviderFilterLimitsTheProvidersOfACall()
        {
            TestPersistenceProvider other = CreateProvider("Other", "x");
            PersistenceService service = PersistenceServiceFactory.GetPrivateService(new PersistenceProvider[] { StandInProvider(), other });

            using (TestRepository repository = new TestRepository())
            {
                Assert.Equal(new[] { "e-p101", "e-p102", "e-v201", "e-e301", "Other-x" }, QueryIds(service, repository, null));
                // A filter naming only Other leaves just its result.
                Assert.Equal(new[] { "Other-x" }, QueryIds(service, repository, Filter(new ProviderFilter(new[] { "Other" }))));
                Assert.Equal(4, QueryIds(service, repository, Filter(new ProviderFilter(new[] { StandInID }))).Count);

                // Hidden from a policy, the stand-in leaves the default's answer.
                string lockable = PersistenceServicePolicy.PolicyAssertionNames.Lockable;
                Assert.True(service.GetRepositoryConnectionPolicy(repository.Connection, null, lockable).IsAssertionSupported(lockable));
                Assert.False(service.GetRepositoryConnectionPolicy(repository.Connection, Filter(new ProviderFilter(new[] { "Other" })), lockable).IsAssertionSupported(lockable));

                // A filter for providers of another kind leaves the persistence providers of a batch alone.
                ECQuerySettings settings = new ECQuerySettings(-1, LoadModifiers.None, Filter(new ProviderFilter(new[] { "Other" }, ProviderTypes.Navigation)));
                // ExecuteQueries gives one QueryResults per query; Single checks that one query
                // yields one result set.
                QueryResults batch = service.ExecuteQueries(repository.Connection, new[] { RepositoryQueries.Query(repository.Connection, "Equipment") }, settings).Single();
                Assert.Equal(5, batch.Count);
                // Not in a using block, so the batch is disposed by hand.
                batch.Dispose();
            }
        }

        [Fact]
        public void MergedPoliciesCombineTheProvidersOverTheDefaultPolicy()
        {
            string offset = PersistenceServicePolicy.PolicyAssertionNames.SupportsResultRangeOffset;
            string lockable = PersistenceServicePolicy.PolicyAssertionNames.Lockable;
            string spatial = PersistenceServicePolicy.PolicyAssertionNames.SpatialQueries;
            // Other has no tags and adds no query results, but its policy supports the offset
            // assertion.
            PersistenceService service = PersistenceServiceFactory.GetPrivateService(new PersistenceProvider[] { StandInProvider(), CreateProvider("Other", new string[0], offset) });

            using (TestRepository repository = new TestRepository())
            {
                PersistenceServicePolicy policy = service.GetRepositoryPolicy(repository.Connection.RepositoryIdentifier, null);

                // Each provider adds what it supports; what none supports comes from the default.
                Assert.True(policy.IsAssertionSupported(lockable));
                Assert.True(policy.IsAssertionSupported(offset));
                // Spatial has a value from the default policy although no provider supports it.
                Assert.True(policy.ContainsAssertionValue(spatial));
                Assert.False(policy.IsAssertionSupported(spatial));

                // Only the asked assertions are answered.
                PersistenceServicePolicy asked = service.GetRepositoryPolicy(repository.Connection.RepositoryIdentifier, null, lockable);
                Assert.True(asked.IsAssertionSupported(lockable));
                // Offset was not asked for, so the answer holds no value for it at all.
                Assert.False(asked.ContainsAssertionValue(offset));
            }
        }

        /// <summary>
        /// Builds a provider that supports no assertions.
        /// </summary>
        private static TestPersistenceProvider CreateProvider(string id, params string[] tags)
        {
            return CreateProvider(id, tags, new string[0]);
        }

        private static TestPersistenceProvider CreateProvider(string id, string[] tags, params string[] supportedAssertions)
        {
            // The supported assertions go to the constructor; the tags are appended after.
            TestPersistenceProvider provider = new TestPersistenceProvider(id, supportedAssertions);
            provider.Tags.AddRange(tags);
            return provider;
        }

        /// <summary>
        /// The stand-in's persistence provider as the directory shares it.
        /// </summary>
        private static PersistenceProvider StandInProvider()
        {
            return ExtensionDirectory.GetSharedImplementationsOf<PersistenceProvider>().Single(p => p.GetECPluginIdentifier(null).ECPluginID == StandInID);
        }

        private static IExtendedParameters Filter(ProviderFilter filter)
        {
            IExtendedParameters parameters = ExtendedParameters.Create();
            // The filter is set into a fresh parameter set, which the service calls then read to
            // limit their providers.
            NamedValueAccessor<ProviderFilter, ProviderFilter>.SetIn(parameters, filter);
            return parameters;
        }

        private static string[] IdsOf(PersistenceService service)
        {
            // The ids come in the service's current provider order.
            return service.GetECPluginIdentifierCollection(null).Select(id => id.ECPluginID).ToArray();
        }

        private static List<string> QueryIds(PersistenceService service, TestRepository repository, IExtendedParameters parameters)
        {
            ECQuery query = RepositoryQueries.Query(repository.Connection, "Equipment");
            using (QueryResults results = service.ExecuteQuery(repository.Connection, query, new ECQuerySettings(-1, LoadModifiers.None, parameters)))
            {
                // ToList copies the ids before the using block disposes the results.
                return results.ElementsInAllPages.Select(instance => instance.InstanceId).ToList();
            }
        }
    }
}
