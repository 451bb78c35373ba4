using System;
using System.Collections.Generic;

using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Transformation;
using RENRALIO.Collections;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Plugin
{
    /// <summary>
    /// Partial implementation of <see cref="IProvider"/> that allows to create
    /// service providers that manage content classification.
    /// </summary>
    /// <remarks>
    /// Developers can use this class to provide additional methods and deal
    /// with persistance issues.
    /// </remarks>
    /// <seealso cref="PersistenceServicePolicy" />
    public abstract class PersistenceProvider : ECProvider<PersistenceServicePolicy>
    {
        /// <summary>
        /// Gets the schema work items from the data repository using a specific 
        /// repository connection.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <returns>List of names as <c>string</c> <c>array</c>.</returns>
        /// <seealso cref="IECPersistenceProviderVisitor.VisitPersistenceProvider"/>
        public abstract string[] GetLocalCCLNames(RepositoryConnection connection);

        /// <summary>
        /// Gets the complete <see cref="ICCFWork"/> with all referenced 
        /// <see cref="ICCFWork"/>s.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="schemaFullName">Name of the schema work item that shall
        /// be loaded.</param>
        /// <returns>A fully populated <see cref="ICCFWork"/>.</returns>
        /// <seealso cref="IECPersistenceProviderVisitor.VisitPersistenceProvider"/>
        public abstract ICCFWork GetSchema(RepositoryConnection connection, string schemaFullName);

        /// <summary>
        /// Executes a single <see cref="ECQuery"/> against the Persistence 
        /// Layer connected to an <see cref="ECProvider"/>.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="query">The query to execute.</param>
        /// <param name="querySettings">
        /// Settings (and optionally limitations) to be applied to the execution
        /// of the query.
        /// </param>
        /// <returns>
        /// A <see cref="QueryResults"/> containing the objects found to match 
        /// the query.
        /// </returns>
        public abstract QueryResults ExecuteQuery(RepositoryConnection connection, ECQuery query, ECQuerySettings querySettings);

        /// <summary>
        /// Executes 0 or more <see cref="ECQuery"/>s against the Persistence 
        /// Layer connected to an <see cref="ECProvider"/>.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="queries">The queries to execute.</param>
        /// <param name="querySettings">
        /// Settings (and optionally limitations) to be applied to the execution
        /// of each query.
        /// </param>
        /// <returns>
        /// A list of existing <see cref="QueryResults"/>, containing the 
        /// objects found to match each of the queries.
        /// </returns>
        public virtual ICollection<QueryResults> ExecuteQueries(RepositoryConnection connection, IEnumerable<ECQuery> queries,
            ECQuerySettings querySettings)
        {
            // A null sequence fails fast here, before any query runs, so no partial result list is
            // ever produced; an empty sequence yields an empty list.
            if (queries == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("queries"));
            }

            // Results keep the order of the input queries, one entry per query, so callers can
            // pair each result with its query by position.
            List<QueryResults> queryResults = new List<QueryResults>();
            foreach (ECQuery query in queries)
            {
                // Each query is executed through the abstract single-query method, so a provider
                // that overrides only ExecuteQuery gets batch execution for free; an exception
                // from one query stops the loop and discards results gathered so far.
                queryResults.Add(ExecuteQuery(connection, query, querySettings));
            }
            return queryResults;
        }

        /// <summary>
        /// Commits a set of changes to the persistence system.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="changeSet">
        /// An <see cref="IChangeSet"/> containing the indications about what
        /// must be deleted, saved or filed.
        /// </param>
        /// <param name="comments">
        /// Comments documenting the commit operation by the user.
        /// </param>
        /// <param name="writeModifiers">
        /// Indications about how the commit operation must occur.
        /// </param>
        /// <param name="preCommitSequence">
        /// List of <see cref="ECOperation"/>s to be performed by the provider on 
        /// all <see cref="ECElement"/>s which are part of the changeSet and agree 
        /// to the current <paramref name="writeModifiers"/> as part of the commit 
        /// operation. The corresponding operation will be executed before the actual 
        /// commit.
        /// </param>
        /// <param name="postCommitSequence">
        /// List of <see cref="ECOperation"/>s to be performed by the provider on 
        /// all the <see cref="ECElement"/>s which are part of the changeSet and 
        /// agree to the current <paramref name="writeModifiers"/> as part of the
        /// commit operation. The corresponding operation will be executed during 
        /// or after the actual commit.
        /// </param>
        /// <param name="batchExecutionController">
        /// When not <see langword="null"/>, the provided batch execution 
        /// controller allows to handle possible errors that might arise during 
        /// the execution of a batch of operations (for one operation and one 
        /// element).
        /// </param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <seealso cref="IECPersistenceProviderVisitor.VisitPersistenceProvider"/>
        public abstract void CommitChangeSet(RepositoryConnection connection, ChangeSet changeSet,
            string comments, WriteModifiers writeModifiers, IList<ECOperation> preCommitSequence, 
            IList<ECOperation> postCommitSequence, BatchExecutionController<ICCLInstance> batchExecutionController,
            IExtendedParameters extendedParameters);

        /// <summary>
        /// Executes a sequence of operations on the elements of a 
        /// <see cref="PageableContainer{T}"/> of <see cref="ICCLInstance"/>s.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="container">
        /// <see cref="PageableContainer{T}"/> of <see cref="ICCLInstance"/>s from
        /// which <see cref="ICCLInstance"/>s will be retrieved.
        /// </param>
        /// <param name="comments">
        /// Comments documenting an associated commit operation by the user.
        /// </param>
        /// <param name="operationSequence">
        /// List of <see cref="ECOperation"/>s to be performed by the provider on 
        /// all the <see cref="ECElement"/>s of the container. The corresponding
        /// operations will be executed in the where appropriated.
        /// </param>
        /// <param name="loadModifiers">
        /// Indications about what parts of persistent data must be fetched from
        /// the persistence system and loaded in memory as 
        /// <see cref="ICCLInstance"/> objects. This must have been used in the 
        /// creation of the <paramref name="container"/> parameter.
        /// </param>
        /// <param name="writeModifiers">
        /// Indications about how the commit operation must occur.
        /// </param>
        /// <param name="batchExecutionController">
        /// When not <see langword="null"/>, the provided batch execution 
        /// controller allows to handle possible errors that might arise during 
        /// the execution of a batch of operations (for one operation and one 
        /// element).
        /// </param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        public abstract void ExecuteOperations(RepositoryConnection connection, PageableContainer<ICCLInstance> container,
            string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers,
            WriteModifiers writeModifiers, BatchExecutionController<ICCLInstance> batchExecutionController,
            IExtendedParameters extendedParameters);

        /// <summary>
        /// Executes a sequence of operations on the elements of a 
        /// <see cref="ECQuery"/>.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="query">The <see cref="ECQuery"/>.</param>
        /// <param name="comments">
        /// Comments documenting an associated commit operation by the user.
        /// </param>
        /// <param name="operationSequence">
        /// List of <see cref="ECOperation"/>s to be performed by the provider on 
        /// all the <see cref="ECElement"/>s matched by the <see cref="ECQuery"/>. 
        /// The corresponding operations will be executed in the appropriated time.
        /// </param>
        /// <param name="loadModifiers">
        /// Indications about what parts of persistent data must be fetched from
        /// the persistence system and loaded in memory as 
        /// <see cref="ICCLInstance"/> objects. This must have been used in the 
        /// creation of the <paramref name="query"/> object.
        /// </param>
        /// <param name="writeModifiers">
        /// Indications about how the commit operation must occur.
        /// </param>
        /// <param name="batchExecutionController">
        /// When not <see langword="null"/>, the provided batch execution 
        /// controller allows to handle possible errors that might arise during 
        /// the execution of a batch of operations (for one operation and one 
        /// element).
        /// </param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        public virtual void ExecuteOperations(RepositoryConnection connection, ECQuery query,
            string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers,
            WriteModifiers writeModifiers, BatchExecutionController<ICCLInstance> batchExecutionController,
            IExtendedParameters extendedParameters)
        {
            // The connection and query are checked before the query settings are built, so a null
            // argument never reaches the provider's ExecuteQuery.
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            if (query == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));
            }

            // Create a query settings.
            ECQuerySettings querySettings = new ECQuerySettings(
                -1, loadModifiers, extendedParameters);

            // The query results are disposed as soon as the container overload returns or throws,
            // so the container overload must finish all work on them before returning and must not
            // keep a reference for later use.
            using (QueryResults queryResults = ExecuteQuery(connection, query, querySettings))
            {
                // This forwards to the container overload with the same load modifiers used to
                // build the query settings, which keeps the rule that the container was created
                // with those modifiers.
                ExecuteOperations(connection, queryResults, comments, operationSequence, loadModifiers,
                    writeModifiers, batchExecutionController, extendedParameters);
            }
        }

        /// <summary>
        /// Updates a model in the <see cref="SchemaGraph">SchemaGraph</see>
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="schemaGraph"><see cref="SchemaGraph">SchemaGraph</see>
        /// of the model.</param>
        /// <param name="schemaMaps">
        /// <see cref="CCLObj.Transformation.SchemaMapCollection">SchemaMapCollection</see>
        /// </param>
        /// <param name="deleteSchemasMarkedForDeletion">Flag that specifies
        /// whether items flaged for deletion should be deleted in the
        /// destination &amp; global databases.</param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <remarks>When the process is complete, a
        /// UnqualifiedSchemaNameChanges would have been used to horziontally
        /// rename schema items in the persistence files.  The SchemaGraph
        /// returned by this process would reflect the shorthanded "unqualified"
        /// schema item relationships to each other.</remarks>
        public virtual void UpdateSchema(RepositoryConnection connection, SchemaGraph schemaGraph, SchemaMapCollection schemaMaps,
            bool deleteSchemasMarkedForDeletion, IExtendedParameters extendedParameters)
        {
            // The arguments are validated even though the base class cannot update schemas, so
            // callers see an argument error before the not-implemented error; overriding providers
            // should keep this order.
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            if (schemaGraph == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("schemaGraph"));
            }

            // Providers that support schema update must override this method; the base version
            // always throws after the argument checks.
            throw ThrowingPolicy.Apply(new NotImplementedException("Provider does not support schema update."));
        }

        /// <summary>
        /// Imports a published schema model and associated packages into the
        /// persistent store.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="schema">The previously extracted schema in its
        /// memory-model.</param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        public virtual void ImportSchema(RepositoryConnection connection, ICCFWork schema, IExtendedParameters extendedParameters)
        {
            // As with schema update, null arguments are reported first and the unsupported
            // operation only after both checks pass.
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            if (schema == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("schema"));
            }

            // Providers that support schema import must override this method; the base version
            // always throws.
            throw ThrowingPolicy.Apply(new NotImplementedException("Provider does not support schema import."));
        }

        /// <summary>
        /// Creates a tracker object for the extended parameters, by default
        /// this method does NOT ensure that the extendedParameters is writable,
        /// when this method returns it <b>SHOULD</b> be writable.
        /// </summary>
        /// <param name="extendedParameters">
        /// Pass in the extendedParameters container.
        /// </param>
        /// <returns>
        /// A <see cref="ProcessedInstanceTracker"/> object to track processed
        /// instances.
        /// </returns>
        protected static ProcessedInstanceTracker CreateProcessedInstancesList(ref IExtendedParameters extendedParameters)
        {
            ProcessedInstanceTracker processedInstancesList;

            // A new writable container is built when none was passed or when the passed one has no
            // tracker yet, because the passed container may not accept new entries.
            if (extendedParameters == null || !ProcessedInstancesAccessor.IsContainedIn(extendedParameters))
            {
                // Need to have a working copy that is Writable to party with.
                IExtendedParameters tempExtendedParameters = ExtendedParameters.Create();
                if (extendedParameters != null)
                {
                    // Every existing entry is copied so the caller loses no parameters when the
                    // reference is replaced; keys already present are overwritten rather than
                    // duplicated.
                    foreach (KeyValuePair<string, object> kVPair in extendedParameters)
                    {
                        tempExtendedParameters[kVPair.Key] = kVPair.Value;
                    }
                }

                processedInstancesList = new ProcessedInstanceTracker();
                // The tracker is stored in the new container so later calls receiving the same
                // parameters find and reuse it instead of creating another one.
                ProcessedInstancesAccessor.SetIn(tempExtendedParameters, processedInstancesList);

                // Reassign the ref param to our new instance
                extendedParameters = tempExtendedParameters;
            }
            else
            {
                // When a tracker already exists, the caller's container is left unchanged and the
                // existing tracker is shared, so instances processed earlier stay recorded.
                processedInstancesList = ProcessedInstancesAccessor.GetFrom(extendedParameters);
            }

            return processedInstancesList;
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
            // Only persistence visitors get the specific callback; any other visitor falls through
            // to the base class, so visitors of other families still see this provider.
            if (visitor is IECPersistenceProviderVisitor)
            {
                (visitor as IECPersistenceProviderVisitor).VisitPersistenceProvider(this);
            }
            else
            {
                base.AcceptVisitor(visitor);
            }
        }
    }
}
