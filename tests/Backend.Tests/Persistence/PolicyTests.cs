/*
 * Checks the policy answers of the shared persistence service at each level it offers: a
 * repository identifier, a connection, one class or several, a schema's classes filtered by
 * assertion, and one or several instances given as instances or as typed keys. Each case runs on a
 * fresh TestRepository whose schema is read through RepositoryQueries, so class and instance names
 * refer to that sample repository. Some calls name assertions from PolicyAssertionNames and read
 * them back through IsAssertionSupported, while others read typed properties such as
 * FileBackable.Supported.
 */
using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using Xunit;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// The persistence service answers what its providers support per provider, repository,
    /// connection, class and instance; the stand-in backs documents by files and folders by
    /// folders, and supports neither for other classes.
    /// </summary>
    public class PolicyTests
    {
        /// <summary>
        /// The assertion names are read from PersistenceServicePolicy.PolicyAssertionNames, so the
        /// calls below pass the service its own strings when they ask for specific assertions.
        /// </summary>
        private static readonly string FileBackable = PersistenceServicePolicy.PolicyAssertionNames.FileBackable;
        private static readonly string FolderBackable = PersistenceServicePolicy.PolicyAssertionNames.FolderBackable;
        private static readonly string Lockable = PersistenceServicePolicy.PolicyAssertionNames.Lockable;

        [Fact]
        public void PoliciesAreAnsweredPerRepositoryConnectionClassAndInstance()
        {
            // Every call below runs on this repository's connection, so all of them stay inside
            // the using block that disposes the repository.
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                PersistenceService service = RepositoryQueries.Service;
                ICCFWork schema = RepositoryQueries.Schema(connection);

                // The repository-level question takes an identifier rather than a connection,
                // which is what lets the next lines ask about another plug-in's repository that
                // has no connection here.
                PersistenceServicePolicy repositoryPolicy = service.GetRepositoryPolicy(connection.RepositoryIdentifier, null);
                Assert.True(repositoryPolicy.Lockable.Supported);
                Assert.True(repositoryPolicy.BulkUpdate.SupportsSetPropertyValueOperation);
                Assert.True(repositoryPolicy.SchemaUpdate.SupportsAddedProperties);
                // Result range offset and stream backing are expected to be unsupported, which
                // matches QueryTests, where the service skips the offset itself.
                Assert.False(repositoryPolicy.SupportsResultRangeOffset.Supported);
                Assert.False(repositoryPolicy.StreamBackable.Supported);

                // Another plug-in's repository gets only the default's answers.
                RepositoryIdentifier elsewhere = new RepositoryIdentifier("OtherPlugin", repository.Folder, "other", null, null);
                Assert.False(service.GetRepositoryPolicy(elsewhere, null).Lockable.Supported);
                Assert.True(service.GetRepositoryConnectionPolicy(connection, null).Insertable.Supported);

                Assert.True(service.GetClassPolicy(connection, schema["Document"], null).FileBackable.Supported);
                Assert.False(service.GetClassPolicy(connection, schema["Document"], null).FolderBackable.Supported);
                // Passing FolderBackable as a trailing argument asks the service for that named
                // assertion, which is then read back by name rather than through the typed
                // property.
                Assert.True(service.GetClassPolicy(connection, schema["Folder"], null, FolderBackable).IsAssertionSupported(FolderBackable));
                // The dictionary is keyed by the class objects passed in, so lookups use
                // schema[...] again; Pump is Lockable but not FileBackable.
                IDictionary<ICCLan, PersistenceServicePolicy> classes = service.GetClassesPolicy(connection, new[] { schema["Pump"], schema["Document"] }, null, FileBackable, Lockable);
                Assert.False(classes[schema["Pump"]].IsAssertionSupported(FileBackable));
                Assert.True(classes[schema["Pump"]].IsAssertionSupported(Lockable));
                Assert.True(classes[schema["Document"]].IsAssertionSupported(FileBackable));

                // Of the whole schema only Document passes the FileBackable filter, so the
                // selected names equal a one-element sequence; Folder is folder-backed, not
                // file-backed.
                Assert.Equal(new[] { "Document" }, service.GetClassesSupportingPolicyAssertions(connection, new[] { schema }, null, FileBackable).Select(c => c.Name));

                ICCLInstance readme = RepositoryQueries.Load(connection, "Document", "d-readme");
                Assert.True(service.GetInstancePolicy(connection, readme, null).FileBackable.Supported);
                // The missing key copies the type system and class name of a real folder's key but
                // names an id the repository does not hold; it still gets an entry in the
                // dictionary, only without FolderBackable.
                ECTypedKey folderKey = new ECTypedKey(RepositoryQueries.Load(connection, "Folder", "f-alpha"));
                ECTypedKey missingKey = new ECTypedKey(folderKey.TypeSystem, folderKey.CCLName, "Folder", "f-missing");
                IDictionary<ECTypedKey, PersistenceServicePolicy> keys = service.GetInstancesPolicy(connection, new[] { folderKey, missingKey }, null, FolderBackable);
                Assert.True(keys[folderKey].IsAssertionSupported(FolderBackable));
                Assert.False(keys[missingKey].IsAssertionSupported(FolderBackable));
                // The instance overload without named assertions still fills the typed
                // FileBackable and FolderBackable answers.
                IDictionary<ICCLInstance, PersistenceServicePolicy> instances = service.GetInstancesPolicy(connection, new[] { readme }, null);
                Assert.True(instances[readme].FileBackable.Supported);
                Assert.False(instances[readme].FolderBackable.Supported);
            }
        }
    }
}
