// Part of the stand-in repository plug-in: schemas, queries, change sets and operations on repository folders.
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Transformation;
using RENRALIO.Collections;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;

namespace StandInRepository
{
    /// <summary>
    /// The persistence provider of the stand-in plug-in. It answers for the connections its
    /// connection provider opened, working on the <see cref="RepositoryStore"/> they carry, and
    /// leaves every other connection to other providers.
    /// </summary>
    [ECExtension]
    public class StandInPersistenceProvider : PersistenceProvider
    {
        #region Identity

        /// <summary>
        /// Returns the identifier of the stand-in plug-in.
        /// </summary>
        public override ECPluginIdentifier GetECPluginIdentifier(ECSession session)
        {
            return StandInPlugin.GetIdentifier();
        }

        #endregion

        #region Schemas

        /// <summary>
        /// Returns the full names of the schemas the repository holds, or null for a connection
        /// of another plug-in.
        /// </summary>
        public override string[] GetLocalCCLNames(RepositoryConnection connection)
        {
            RepositoryStore store;
            if (!RepositoryStore.TryGetFrom(connection, out store))
            {
                return null;
            }
            lock (store)
            {
                List<string> names = new List<string>();
                foreach (ICCFWork schema in store.Schemas)
                {
                    names.Add(schema.FullName);
                }
                return names.ToArray();
            }
        }

        /// <summary>
        /// Returns the schema of the full name the repository holds, or null.
        /// </summary>
        public override ICCFWork GetSchema(RepositoryConnection connection, string schemaFullName)
        {
            RepositoryStore store;
            if (!RepositoryStore.TryGetFrom(connection, out store))
            {
                return null;
            }
            lock (store)
            {
                return store.FindSchema(schemaFullName);
            }
        }

        /// <summary>
        /// Adds the schema to the repository, in the place of a schema of the same name if it holds
        /// one.
        /// </summary>
        public override void ImportSchema(RepositoryConnection connection, ICCFWork schema, IExtendedParameters extendedParameters)
        {
            if (schema == null)
            {
                throw ThrowingPolicy.Apply(new System.ArgumentNullException("schema"));
            }
            RepositoryStore store = GetStore(connection);
            lock (store)
            {
                store.SetSchema(schema);
            }
        }

        /// <summary>
        /// Puts each schema of the graph in the place of the repository's schema of the same name;
        /// schemas of the graph the repository does not hold are schemas the updated ones refer
        /// to, and are left out. Instances keep the values of the properties their classes still
        /// have.
        /// </summary>
        /// <exception cref="SchemaNotSupportedException">The repository holds none of the schemas.</exception>
        public override void UpdateSchema(RepositoryConnection connection, SchemaGraph schemaGraph, SchemaMapCollection schemaMaps,
            bool deleteSchemasMarkedForDeletion, IExtendedParameters extendedParameters)
        {
            if (schemaGraph == null)
            {
                throw ThrowingPolicy.Apply(new System.ArgumentNullException("schemaGraph"));
            }
            RepositoryStore store = GetStore(connection);
            lock (store)
            {
                List<ICCFWork> updated = new List<ICCFWork>();
                foreach (ICCFWork schema in schemaGraph.Schemas)
                {
                    foreach (ICCFWork held in store.Schemas)
                    {
                        if (held.Name == schema.Name)
                        {
                            updated.Add(schema);
                        }
                    }
                }
                if (updated.Count == 0)
                {
                    throw ThrowingPolicy.Apply(new SchemaNotSupportedException("The repository holds none of the schemas to update."));
                }
                foreach (ICCFWork schema in updated)
                {
                    store.SetSchema(schema);
                }
            }
        }

        #endregion

        #region Queries

        /// <summary>
        /// Runs the query on the repository; returns null for a connection of another plug-in.
        /// </summary>
        public override QueryResults ExecuteQuery(RepositoryConnection connection, ECQuery query, ECQuerySettings querySettings)
        {
            RepositoryStore store;
            if (!RepositoryStore.TryGetFrom(connection, out store))
            {
                return null;
            }
            lock (store)
            {
                return new QueryExecutor(connection, store, querySettings.LoadModifiers).Execute(query, querySettings);
            }
        }

        #endregion

        #region Writing

        /// <summary>
        /// Commits the new, changed and deleted elements of the change set to the repository.
        /// </summary>
        public override void CommitChangeSet(RepositoryConnection connection, ChangeSet changeSet, string comments, WriteModifiers writeModifiers,
            IList<ECOperation> preCommitSequence, IList<ECOperation> postCommitSequence, BatchExecutionController<ICCLInstance> batchExecutionController,
            IExtendedParameters extendedParameters)
        {
            RepositoryStore store;
            if (!RepositoryStore.TryGetFrom(connection, out store))
            {
                return;
            }
            lock (store)
            {
                new OperationExecutor(connection, store, LoadModifiers.None, writeModifiers, batchExecutionController, extendedParameters)
                    .Commit(changeSet, preCommitSequence, postCommitSequence);
            }
        }

        /// <summary>
        /// Runs the operation sequence on each instance of the container.
        /// </summary>
        public override void ExecuteOperations(RepositoryConnection connection, PageableContainer<ICCLInstance> container, string comments,
            IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers,
            BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
        {
            RepositoryStore store;
            if (!RepositoryStore.TryGetFrom(connection, out store))
            {
                return;
            }
            lock (store)
            {
                new OperationExecutor(connection, store, loadModifiers, writeModifiers, batchExecutionController, extendedParameters)
                    .Execute(container.ElementsInAllPages, operationSequence);
            }
        }

        #endregion

        #region Policies

        /// <summary>
        /// Tells what the provider supports in any repository.
        /// </summary>
        public override void GetProviderPolicy(PersistenceServicePolicy policy, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
            SetSupported(policy, policyAssertions, null, null);
        }

        /// <summary>
        /// Tells what the provider supports in its repositories.
        /// </summary>
        public override void GetRepositoryPolicy(PersistenceServicePolicy policy, RepositoryIdentifier repositoryIdentifier, ICollection<string> policyAssertions,
            IExtendedParameters extendedParameters)
        {
            if (StandInPlugin.IsOwnID(repositoryIdentifier.ECPluginID))
            {
                SetSupported(policy, policyAssertions, null, null);
            }
        }

        /// <summary>
        /// Tells what the provider supports through its connections.
        /// </summary>
        public override void GetRepositoryConnectionPolicy(PersistenceServicePolicy policy, RepositoryConnection repositoryConnection, ICollection<string> policyAssertions,
            IExtendedParameters extendedParameters)
        {
            if (RepositoryStore.IsContainedIn(repositoryConnection))
            {
                SetSupported(policy, policyAssertions, null, null);
            }
        }

        /// <summary>
        /// Tells what the provider supports for a class the repository holds: documents are file
        /// backed and folders folder backed.
        /// </summary>
        public override void GetClassPolicy(PersistenceServicePolicy policy, RepositoryConnection repositoryConnection, ICCLan ccLan, ICollection<string> policyAssertions,
            IExtendedParameters extendedParameters)
        {
            RepositoryStore store;
            if (RepositoryStore.TryGetFrom(repositoryConnection, out store) && store.HoldsClass(ccLan))
            {
                SetSupported(policy, policyAssertions, repositoryConnection, ccLan);
            }
        }

        /// <summary>
        /// Tells what the provider supports for an instance: what it supports for its class.
        /// </summary>
        public override void GetInstancePolicy(PersistenceServicePolicy policy, RepositoryConnection repositoryConnection, ICCLInstance instance, ICollection<string> policyAssertions,
            IExtendedParameters extendedParameters)
        {
            GetClassPolicy(policy, repositoryConnection, instance.ClassDefinition, policyAssertions, extendedParameters);
        }

        /// <summary>
        /// Tells what the provider supports for the instance the key names: what it supports for
        /// the instance's class; nothing when the repository holds no such instance.
        /// </summary>
        public override void GetInstancePolicy(PersistenceServicePolicy policy, RepositoryConnection repositoryConnection, ECTypedKey typedKey, ICollection<string> policyAssertions,
            IExtendedParameters extendedParameters)
        {
            RepositoryStore store;
            if (RepositoryStore.TryGetFrom(repositoryConnection, out store))
            {
                StoredInstance stored;
                lock (store)
                {
                    stored = store.FindInstance(typedKey.InstanceId);
                }
                if (stored != null)
                {
                    GetClassPolicy(policy, repositoryConnection, stored.Instance.ClassDefinition, policyAssertions, extendedParameters);
                }
            }
        }

        /// <summary>
        /// Sets the asked assertions the provider supports: every one but the result range offset,
        /// spatial and distinct value queries, units, supplemented schemas and stream backing.
        /// For a class, file and folder backing only where it is the document or folder class.
        /// </summary>
        private static void SetSupported(PersistenceServicePolicy policy, ICollection<string> policyAssertions, RepositoryConnection connection, ICCLan ccLan)
        {
            bool notFileBacked = ccLan != null && !IsStandardClass(ccLan, RepositoryStandardClassesHelper.DocumentClass(connection));
            bool notFolderBacked = ccLan != null && !IsStandardClass(ccLan, RepositoryStandardClassesHelper.FolderClass(connection));
            foreach (string name in policyAssertions)
            {
                PolicyAssertion assertion = CreateSupported(name, notFileBacked, notFolderBacked);
                if (assertion != null)
                {
                    policy.SetAssertionValue(name, assertion);
                }
            }
        }

        private static bool IsStandardClass(ICCLan ccLan, ICCLan standardClass)
        {
            return standardClass != null && ccLan.Is(standardClass);
        }

        /// <summary>
        /// Returns the supported value of an assertion, or null when it is not supported.
        /// </summary>
        private static PolicyAssertion CreateSupported(string name, bool notFileBacked, bool notFolderBacked)
        {
            if (name == PersistenceServicePolicy.PolicyAssertionNames.SortableQueries)
            {
                return new SortableQueriesPolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.SupportsMaxResults)
            {
                return new SupportsMaxResultsPolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.SupportsMonikers)
            {
                return new MonikerPolicyAssertion(true, false);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.SchemaImport)
            {
                return new SchemaImportPolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.SchemaUpdate)
            {
                SchemaUpdatePolicyAssertion schemaUpdate = new SchemaUpdatePolicyAssertion(true);
                schemaUpdate.SupportsAddedClasses = true;
                schemaUpdate.SupportsAddedProperties = true;
                return schemaUpdate;
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.Selectable)
            {
                return new SelectablePolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.SelectablePolymorphically)
            {
                return new SelectablePolymorphicallyPolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.Insertable)
            {
                return new InsertablePolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.Updateable)
            {
                return new UpdateablePolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.Deleteable)
            {
                return new DeleteablePolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.Replaceable)
            {
                return new ReplaceablePolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.BulkUpdate)
            {
                BulkUpdatePolicyAssertion bulkUpdate = new BulkUpdatePolicyAssertion(true);
                bulkUpdate.SupportsSetPropertyValueOperation = true;
                bulkUpdate.SupportsUpdatePropertyValueOperation = true;
                return bulkUpdate;
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.Lockable)
            {
                return new LockablePolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.ChangeTrackable)
            {
                return new ChangeTrackablePolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.SupportsInstanceChangeEvents)
            {
                InstanceChangeEventsPolicyAssertion instanceChangeEvents = new InstanceChangeEventsPolicyAssertion(true);
                instanceChangeEvents.SupportsInstancesInEvents = true;
                instanceChangeEvents.SupportsInstanceChangePreviewEvents = true;
                instanceChangeEvents.SupportsInstanceChangingEvents = true;
                return instanceChangeEvents;
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.FileBackable && !notFileBacked)
            {
                return new FileBackedPolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.FolderBackable && !notFolderBacked)
            {
                return new FolderBackedPolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.SupportsWorkingDirectory)
            {
                return new SupportsWorkingDirectoryPolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.SupportsMultipleSearchClasses)
            {
                return new SupportsMultipleSearchClassesPolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.SupportsFilterExpressions)
            {
                return new SupportsFilterExpressionsPolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.AssignsIDsOnInsert)
            {
                return new AssignsIdOnInsertPolicyAssertion(true);
            }
            if (name == PersistenceServicePolicy.PolicyAssertionNames.EnsuresUniqueInstanceIds)
            {
                return new EnsuresUniqueInstanceIdsPolicyAssertion(true);
            }
            return null;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Returns the repository of a connection of this plug-in.
        /// </summary>
        private static RepositoryStore GetStore(RepositoryConnection connection)
        {
            RepositoryStore store;
            if (connection == null || !RepositoryStore.TryGetFrom(connection, out store))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("The connection is not a connection of the stand-in repository plug-in."));
            }
            return store;
        }

        #endregion
    }
}
