/*
 * Three xUnit tests run the persistence service's schema calls against a fresh sample repository,
 * which each test opens and disposes in a using block. The first test takes one connection through
 * listing, locating, importing and updating a schema. It then reopens the folder to show that the
 * changes were written to schema.xml, and that a second minor version added by hand is listed. The
 * second test pins down how each match type and an unknown plug-in id are answered. The third test
 * imports through a second connection to show that the first connection's answers go stale until a
 * refresh event clears them.
 */
using System.IO;
using System.Xml;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;
using NORLANIA.EC.Persistence;
using Xunit;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// The schemas of a repository are listed, located (the persistence service being the
    /// schema locater of CCLObj for a connection), checked for support, imported and updated
    /// through the persistence service; its cache of a connection's schemas is cleared when the
    /// connection is opened, refreshed or closed.
    /// </summary>
    public class SchemaTests
    {
        /// <summary>
        /// SupportsSchema, ImportSchema and UpdateSchema take this id to pick the provider; an
        /// unknown id throws ProviderNotFoundException, as the second test shows.
        /// </summary>
        private const string PluginId = TestRepository.PluginId;

        private static PersistenceService Service
        {
            get { return RepositoryQueries.Service; }
        }

        [Fact]
        public void SchemasAreListedLocatedImportedAndUpdated()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                // Sorted puts the names in ordinal order, so the assertion does not depend on the
                // order in which the service lists them. Each full name is the schema name plus a
                // two-digit major and minor version.
                Assert.Equal(new[] { "Quaretro_Standard_CustomAttributes.01.00", "RENRALIO_Standard_CustomAttributes.01.00", "StandInRepository.01.00" },
                    Sorted(Service.GetSchemaFullNames(connection)));
                Assert.Equal(3, Service.GetConnectionSchemas(connection).Count);

                // Latest with 1.0 finds the repository's own schema, and Assert.Same then requires
                // CCLObj's global lookup by full name to hand back this very object.
                ICCFWork schema = Service.LocateSchema(connection, "StandInRepository", 1, 0, SchemaMatchType.Latest);
                Assert.NotNull(schema.GetClass("Pump"));
                Assert.True(CCLObj.CCLObj.IsSchemaLocaterRegistered(Service));
                Assert.Same(schema, CCLObj.CCLObj.LocateSchema("StandInRepository.01.00", SchemaMatchType.Exact, null, connection));
                // SupportsSchema answers with the full name of the matching schema rather than a
                // bool; the second test shows that it gives null when nothing matches.
                Assert.Equal("StandInRepository.01.00", Service.SupportsSchema(connection, PluginId, "StandInRepository", 1, 0, SchemaMatchType.Exact));

                ICCFWork inventory = CreateInventorySchema();
                // With null extended parameters this is a plain import, so a second import of the
                // same name and version fails below unless the exists check is suppressed.
                Service.ImportSchema(connection, PluginId, inventory, null);

                Assert.Contains("Inventory.01.00", Service.GetSchemaFullNames(connection));
                Assert.Same(inventory, Service.LocateSchema(connection, "Inventory", 1, 0, SchemaMatchType.Latest));
                // CreateInventorySchema builds a new object on each call, so this is a distinct
                // schema object, yet its name and version alone cause
                // SchemaAlreadyExistsException.
                Assert.Throws<SchemaAlreadyExistsException>(() => Service.ImportSchema(connection, PluginId, CreateInventorySchema(), null));
                IExtendedParameters suppress = ExtendedParameters.Create();
                // Setting SuppressSchemaExistsRequirement to true in the extended parameters lets
                // the same duplicate import pass without throwing.
                NamedValueAccessor<SuppressSchemaExistsRequirementAccessor, bool>.SetIn(suppress, true);
                Service.ImportSchema(connection, PluginId, CreateInventorySchema(), suppress);

                // The updated schema gives the equipment a property more; the instances keep their values.
                ICCFWork updated = RepositoryQueries.CopySchema(connection, schema);
                ((CCLan)updated["Equipment"]).Add(new ECProperty("Notes", CCLObj.CCLObj.StringType));
                Service.UpdateSchema(connection, PluginId, updated, null);

                // Notes was added on Equipment but is looked up on Pump, so this check relies on
                // Pump taking Equipment's properties once the update is in place.
                Assert.NotNull(Service.LocateSchema(connection, "StandInRepository", 1, 0, SchemaMatchType.Latest)["Pump"]["Notes"]);
                ICCLInstance pump = RepositoryQueries.Load(connection, "Pump", "e-p101");
                // Tag still reads P-101 after the update, so an existing instance keeps its values
                // under the changed schema.
                Assert.Equal("P-101", RepositoryQueries.Value(pump, "Tag"));
                BatchExecutionController<ICCLInstance> controller = new BatchExecutionController<ICCLInstance>(false);
                // The operation sets the new Notes property on the loaded pump; the reload on the
                // next line shows that the value was stored, not only set in memory.
                Service.ExecuteOperations(connection, new[] { pump }, new ECOperation[] { new SetPropertyValueOperation("Notes", "checked") }, null,
                    LoadModifiers.None, WriteModifiers.None, controller);
                Assert.Equal("checked", RepositoryQueries.Value(RepositoryQueries.Load(connection, "Pump", "e-p101"), "Notes"));

                // Imported and updated schemas are kept in the repository folder.
                RepositoryConnectionService connections = RepositoryConnectionServiceFactory.GetService();
                // Closing the first connection clears its schema cache, so the reopened connection
                // must read the imported and updated schemas back from the folder.
                connections.Close(connection, null);
                RepositoryConnection reopened = connections.Open(repository.Session, PluginId, repository.Folder, null, null);
                Assert.NotNull(Service.LocateSchema(reopened, "Inventory", 1, 0, SchemaMatchType.Latest)["Spare"]);
                Assert.NotNull(Service.LocateSchema(reopened, "StandInRepository", 1, 0, SchemaMatchType.Latest)["Equipment"]["Notes"]);
                connections.Close(reopened, null);

                // A repository that holds two versions of a schema lists and locates the last one.
                XmlDocument schemas = new XmlDocument();
                schemas.Load(Path.Combine(repository.Folder, "schema.xml"));
                // The element for the repository's own schema is cloned with versionMinor set to 1
                // and appended, so the saved file holds 1.0 and 1.1 side by side.
                XmlElement newer = (XmlElement)schemas.DocumentElement.SelectSingleNode("CCFWork[@name='StandInRepository']").CloneNode(true);
                newer.SetAttribute("versionMinor", "1");
                schemas.DocumentElement.AppendChild(newer);
                schemas.Save(Path.Combine(repository.Folder, "schema.xml"));
                reopened = connections.Open(repository.Session, PluginId, repository.Folder, null, null);
                // versionMinor 1 shows up as 01 in the full name, and FullVersion with 1.1 now
                // finds a schema, where the second test shows it found none while only 1.0
                // existed.
                Assert.Contains("StandInRepository.01.01", Service.GetSchemaFullNames(reopened));
                Assert.NotNull(Service.LocateSchema(reopened, "StandInRepository", 1, 1, SchemaMatchType.FullVersion));
                connections.Close(reopened, null);
            }
        }

        [Fact]
        public void LocatingFollowsTheVersionMatchType()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;

                // Relaxed accepts 1.0 when 1.5 is asked for but rejects a request for major
                // version 2, so under Relaxed only the major version has to match here.
                Assert.NotNull(Service.LocateSchema(connection, "StandInRepository", 1, 5, SchemaMatchType.Relaxed));
                Assert.Null(Service.LocateSchema(connection, "StandInRepository", 2, 0, SchemaMatchType.Relaxed));
                // FullVersion needs both numbers to match, so 1.1 finds nothing against 1.0. An
                // unknown name also gives null, but an empty name throws ProgrammerException
                // instead.
                Assert.Null(Service.LocateSchema(connection, "StandInRepository", 1, 1, SchemaMatchType.FullVersion));
                Assert.Null(Service.LocateSchema(connection, "NoSuchSchema", 1, 0, SchemaMatchType.Latest));
                Assert.Throws<ProgrammerException>(() => Service.LocateSchema(connection, "", 1, 0, SchemaMatchType.Latest));

                // Exact with 1.1 gives null. A full name with versions 0.0 still matches under
                // Exact, and First with 0.0 also finds 1.0.
                Assert.Null(Service.SupportsSchema(connection, PluginId, "StandInRepository", 1, 1, SchemaMatchType.Exact));
                Assert.Equal("StandInRepository.01.00", Service.SupportsSchema(connection, PluginId, "StandInRepository.01.00", 0, 0, SchemaMatchType.Exact));
                Assert.Equal("StandInRepository.01.00", Service.SupportsSchema(connection, PluginId, "StandInRepository", 0, 0, SchemaMatchType.First));
                // OutMajor fails for a requested 1.1 yet matches 1.0, so here it does not accept a
                // higher minor version than the repository holds.
                Assert.Null(Service.SupportsSchema(connection, PluginId, "StandInRepository", 1, 1, SchemaMatchType.OutMajor));
                Assert.Equal("StandInRepository.01.00", Service.SupportsSchema(connection, PluginId, "StandInRepository", 1, 0, SchemaMatchType.OutMajor));

                Assert.Throws<ProviderNotFoundException>(() => Service.SupportsSchema(connection, "NoSuchPlugin", "StandInRepository", 1, 0, SchemaMatchType.Exact));
                Assert.Throws<ProviderNotFoundException>(() => Service.ImportSchema(connection, "NoSuchPlugin", CreateInventorySchema(), null));
                // Updating a schema that the repository does not hold throws
                // SchemaNotSupportedException rather than importing it.
                Assert.Throws<SchemaNotSupportedException>(() => Service.UpdateSchema(connection, PluginId, CreateInventorySchema(), null));
            }
        }

        [Fact]
        public void TheSchemaCacheOfAConnectionIsClearedWhenTheConnectionIsRefreshed()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection cached = repository.Connection;
                // A second connection on the same folder, in a session of its own, imports without
                // going through the first connection, so the first connection's stored answers can
                // be seen going stale.
                RepositoryConnection other = RepositoryConnectionServiceFactory.GetService().Open(SessionManager.CreateSession(false, null), PluginId, repository.Folder, null, null);
                try
                {
                    // A failed lookup is remembered until the cache is cleared.
                    Assert.Null(Service.LocateSchema(cached, "Inventory", 1, 0, SchemaMatchType.Latest));
                    // The import is written to the shared folder, but the cached connection keeps
                    // its earlier miss, so the next two checks still see no Inventory.
                    Service.ImportSchema(other, PluginId, CreateInventorySchema(), null);
                    Assert.Null(Service.LocateSchema(cached, "Inventory", 1, 0, SchemaMatchType.Latest));
                    Assert.DoesNotContain("Inventory.01.00", Service.GetSchemaFullNames(cached));

                    // Triggering RefreshConnectionStartedEvent for the cached connection clears
                    // its schema cache, so listing and locating read the folder again and find
                    // what the other connection imported.
                    new RefreshConnectionStartedEvent(cached).Trigger(false);

                    Assert.Contains("Inventory.01.00", Service.GetSchemaFullNames(cached));
                    Assert.NotNull(Service.LocateSchema(cached, "Inventory", 1, 0, SchemaMatchType.Latest));
                }
                finally
                {
                    // The second connection is closed in finally so that a failed assertion does
                    // not leave it open; the cached connection is left to the TestRepository.
                    RepositoryConnectionServiceFactory.GetService().Close(other, null);
                }
            }
        }

        /// <summary>
        /// A schema the sample repository does not hold, with one class.
        /// </summary>
        private static ICCFWork CreateInventorySchema()
        {
            // Each call returns a new object, which the first test needs for its duplicate import
            // of the same name and version.
            CCFWork inventory = new CCFWork("Inventory", 1, 0, "inv");
            CCLan spare = new CCLan("Spare", false);
            spare.Add(new ECProperty("PartNumber", CCLObj.CCLObj.StringType));
            // The first test locates Spare after reopening the folder, to show that the import
            // reached the repository files.
            inventory.AddClass(spare);
            return inventory;
        }

        private static string[] Sorted(string[] names)
        {
            // The sort works on a copy, so the array returned by the service is left unchanged;
            // ordinal comparison keeps the order independent of culture.
            string[] sorted = (string[])names.Clone();
            System.Array.Sort(sorted, System.StringComparer.Ordinal);
            return sorted;
        }
    }
}
