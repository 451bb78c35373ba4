using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Transformation;
using RENRALIO.Collections;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Configuration;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.EC.Persistence.ServiceModel;
using RENRALIO.EC.Plugin;
using RENRALIO.Exceptions;
using RENRALIO.Logging;

namespace RENRALIO.EC.Persistence
{
    #region PersistenceServiceInProcess

    /// <summary>
    ///     Service contract for implementing a Persistence Service.
    /// </summary>
    [ECExtension]
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple),
     ErrorHandlerBehavior, ChannelInitializerBehavior, LocalizationBehavior]
    public class PersistenceServiceInProcess : PersistenceService, IEventHookHandler, IPersistenceServiceContract, IECServiceContract<PersistenceServicePolicy>
    {
        #region Private Fields

        /// <summary>
        ///   Logger used by the service.
        /// </summary>
        private static ILogger s_logInstance = ECSystem.Logging.LoggerManager.CreateLogger(typeof(PersistenceService).Name);

        /// <summary>
        ///   Key under which the schema context is stored in the connection's extended data.
        /// </summary>
        private const string SchemaExtendedDataKey = "RENRALIO.EC.Persistence:schema";

        #endregion Private Fields

        #region Constructors

        public PersistenceServiceInProcess()
        {
        }

        /// <param name="providers">The persistence providers used by the service.</param>
        public PersistenceServiceInProcess(IList<PersistenceProvider> providers)
            : base(providers)
        {
        }

        #endregion Constructors

        #region Private IPersistenceLocater Implementation

        private bool LocaterRegistered
        {
            get
            {
                return CCLObj.CCLObj.IsSchemaLocaterRegistered(this);
            }
        }

        #endregion Private IPersistenceLocater Implementation

        #region Overrides PersistenceService

        /// <summary>
        ///   The default policy of the service.
        /// </summary>
        public sealed override PersistenceServicePolicy DefaultPolicy
        {
            get
            {
                return PersistenceServicePolicy.DefaultPolicy;
            }
        }

        public override sealed string[] GetSchemaFullNames(RepositoryConnection connection)
        {
            var context = GetSchemaContext(connection) as SchemaContext;
            var fullNames = new ArrayList();
            if (context != null)
            {
                foreach (SchemaDescriptor descriptor in context.SchemaMap.Values)
                {
                    // Schemas whose lookup failed earlier are left out, so only names that can be
                    // resolved are listed.
                    if (descriptor.FailedToLocate)
                        continue;

                    fullNames.Add(descriptor.FullName);
                }
            }
            return (string[])fullNames.ToArray(typeof(string));
        }

        public override sealed string[] GetSupplementalCCLNames(RepositoryConnection connection, string schemaFullName)
        {
            ICollection<ECPluginIdentifier> ids = GetECPluginIdentifierCollection(connection.Session);
            foreach (ECPluginIdentifier id in ids)
            {
                PersistenceProvider persistenceProvider = GetProviderInstance(id.ECPluginID);
                string[] cclNames = persistenceProvider.GetLocalCCLNames(connection);
                if (cclNames != null)
                {
                    foreach (string name in cclNames)
                    {
                        // Name comparison is ordinal and case-sensitive. The first provider that
                        // lists the schema and has supplemental data decides the result; otherwise
                        // the method returns null.
                        if (name.Equals(schemaFullName))
                        {
                            ICCFWork schema = persistenceProvider.GetSchema(connection, schemaFullName);
                            if (schema != null && schema.IsSupplemented)
                                return schema.SupplementalInformation.SupplementalCCLNames;
                        }
                    }
                }
            }

            return null;
        }

        public override sealed object GetSchemaContext(RepositoryConnection connection)
        {
            SchemaContext context;
            if (connection.ExtendedData.TryGetValueAs(SchemaExtendedDataKey, out context))
                return context;

            // The lock on the connection keeps concurrent callers from each building and storing
            // their own context. The first lookup above stays lock-free for the common cached
            // case.
            lock (connection)
            {
                // This is double-checked registration. The outer check avoids locking the service
                // on every miss, and the inner check under lock(this) stops two connections from
                // registering the locater twice.
                if (!LocaterRegistered)
                {
                    lock (this)
                    {
                        if (!LocaterRegistered)
                        {
                            CCLObj.CCLObj.AddSchemaLocater(this);
                        }
                    }
                }

                // Find and create the data if needed
                if (connection.ExtendedData.TryGetValueAs(SchemaExtendedDataKey, out context))
                    return context;

                context = new SchemaContext(connection);

                ICollection<ECPluginIdentifier> ids = GetECPluginIdentifierCollection(connection.Session);
                foreach (ECPluginIdentifier id in ids)
                {
                    PersistenceProvider persistenceProvider = GetProviderInstance(id.ECPluginID);
                    string[] cclNames = persistenceProvider.GetLocalCCLNames(connection);
                    if (cclNames != null)
                    {
                        string providerID = persistenceProvider.GetECPluginIdentifier(connection.Session).ECPluginID;
                        foreach (string name in cclNames)
                        {
                            // The descriptor's schema is not loaded here. It holds only the name
                            // and owning provider, and is looked up later by name.
                            var test = new SchemaDescriptor(name, providerID, null);
                            // A schema name may come from only one provider per connection. A
                            // duplicate from another provider throws and leaves nothing cached for
                            // this connection, so the next call tries again. Of the versions that
                            // one provider lists, the last one listed stays in the map.
                            if (context.SchemaMap.Contains(test.Name) && ((SchemaDescriptor)context.SchemaMap[test.Name]).ProviderID != providerID)
                                throw ThrowingPolicy.Apply(
                                    new ProgrammerException(
                                        "Two providers are exposing the same schema for the current connection.  This behavior is not supported." +
                                        "\nSchema: " + name + "\nProvider 1:" +
                                        ((SchemaDescriptor)context.SchemaMap[test.Name]).ProviderID + "\nProvider2: " +
                                        providerID));

                            context.SchemaMap[test.Name] = test;
                        }
                    }
                }

                // The context is stored only after every provider has been listed without error,
                // so a half-built map is never published.
                connection.ExtendedDataValueSetter[SchemaExtendedDataKey] = context;
            }

            return context;
        }

        /// <summary>
        ///   Executes the given query against the underlying providers of the service and returns all the
        ///   instances matched.
        /// </summary>
        /// <param name="connection">The repository connection.</param>
        /// <param name="query">The query to execute.</param>
        /// <param name="loadModifiers">The load modifiers that controls additional loading behavior that should be performed after loading.</param>
        /// <param name="extendedParameters">Extended parameters. These are parameters that were added after the signatures of the methods were finalized.</param>
        /// <returns>This method never returns null.  If the query does not match any instances an empty array of instances is returned.</returns>
        [OperationBehavior(AutoDisposeParameters = false)]
        public IList<ICCLInstance> ExecuteQuery(RepositoryConnection connection, ECQuery query, LoadModifiers loadModifiers, IExtendedParameters extendedParameters)
        {
            // The wrapper disposes the QueryResults, so the instances are copied into a new list
            // first. A MaxResults of -1 in the settings is passed straight through to the settings
            // object.
            using (
                QueryResults queryResults = ExecuteQuery(connection, query,
                                                         new ECQuerySettings(-1, loadModifiers, extendedParameters)))
            {
                return new List<ICCLInstance>(queryResults.ElementsInAllPages);
            }
        }

        /// <summary>
        /// Results from every provider are merged without a global re-sort. When a provider sorts
        /// or pages, that applies only to its own slice; the total order across providers is just
        /// one provider's rows after another's.
        /// </summary>
        [OperationBehavior(AutoDisposeParameters = false)]
        public override sealed QueryResults ExecuteQuery(RepositoryConnection connection, ECQuery query,
                                                         ECQuerySettings querySettings)
        {
            if (connection == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));

            if (query == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("query"));

            if (querySettings == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("querySettings"));

            // PrepareForExecution runs once, before the query is passed to each provider in turn.
            query.PrepareForExecution();

            // MaxResults of 0 counts as a limit and yields no rows, while any negative value means
            // "no limit". An offset counts only when it is above 0.
            bool queryContainsOrderBy = query.OrderBy != null && query.OrderBy.Count > 0;
            bool queryContainsResultRangeOffset = query.ResultRangeOffset > 0;
            bool queryContainsMaxResults = query.MaxResults >= 0;

            IEnumerable<PersistenceProvider> providers = GetProvidersInOrder(querySettings.ExtendedParameters);

            var resultsList = new List<QueryResults>();
            int count = 0;
            bool noCount = false;

            try
            {
                foreach (PersistenceProvider provider in providers)
                {
                    QueryResults providerResults = ExecuteQueryAgainstProvider(provider, connection, query,
                                                                               queryContainsOrderBy,
                                                                               queryContainsResultRangeOffset,
                                                                               queryContainsMaxResults, querySettings);

                    if (providerResults == null)
                        continue;

                    // A negative count means the provider returned rows without counting them.
                    // Such a result is kept, but noCount makes the aggregate report -1 instead of
                    // a partial total.
                    int providerResultsCount = providerResults.Count;
                    // An empty result is disposed at once and not added, so resultsList holds only
                    // results that are non-empty or uncounted.
                    if (providerResultsCount == 0)
                        providerResults.Dispose();
                    else
                    {
                        if (providerResultsCount > 0)
                            count += providerResultsCount;
                        else
                            noCount = true;

                        resultsList.Add(providerResults);
                    }
                }

                // If no provider returns anything, resultsList is empty and AggregateQueryResults
                // builds an aggregate over zero suppliers rather than returning null.
                return AggregateQueryResults(connection, query, querySettings, resultsList, count, noCount);
            }
            catch (Exception)
            {
                foreach (QueryResults results in resultsList)
                {
                    results.Dispose();
                }
                throw;
            }
        }

        private QueryResults ExecuteQueryAgainstProvider(PersistenceProvider provider,
                                                         RepositoryConnection connection, ECQuery query,
                                                         bool queryContainsOrderBy, bool queryContainsResultRangeOffset,
                                                         bool queryContainsMaxResults, ECQuerySettings querySettings)
        {
            if (s_logInstance.isSeverityEnabled(SEVERITY.VERBOSE))
                LogQueryInfo(query, provider.GetECPluginIdentifier(connection.Session).ECPluginID);

            // If the provider is not able to provide the requested result range offset or is not able
            // to produce the requested maximum number of results or is not able to sort the query then
            // we need to guard against this here.  We do this by finding out if the provider supports
            // these features and if it does not then we will handle them here.
            if (queryContainsResultRangeOffset | queryContainsMaxResults)
            {
                return ExecuteQueryWithOffsetOrMaxResults(provider, connection, query, queryContainsOrderBy,
                                                          queryContainsResultRangeOffset, queryContainsMaxResults,
                                                          querySettings);
            }

            // If we are here, the caller did not ask for a maximum bound nor did they ask for a result range
            // offset so we just pass the query to the provider and we check to see if the provider did not
            // support a requested sorting we will roll that emulation in...
            return ExecuteQueryWithoutOffsetOrMaxResults(provider, connection, query, queryContainsOrderBy,
                                                         querySettings);
        }

        private QueryResults ExecuteQueryWithoutOffsetOrMaxResults(PersistenceProvider provider,
                                                                   RepositoryConnection connection, ECQuery query,
                                                                   bool queryContainsOrderBy,
                                                                   ECQuerySettings querySettings)
        {
            QueryResults queryResults = provider.ExecuteQuery(connection, query, querySettings);

            if (queryResults == null)
                return null;

            // Empty results are disposed and turned into null, so the aggregation step never keeps
            // an empty provider result.
            if (queryResults.Count == 0)
            {
                queryResults.Dispose();
                return null;
            }

            // Check the policy only if if the query is trying to sort the result.  If they didn't 
            // say to sort then there is no work to be done...
            if (!queryContainsOrderBy || CheckSortableQueriesPolicyAssertion(provider, connection))
                return queryResults;

            return PostprocessQueryResults(connection, query, querySettings, false, false, true, queryResults);
        }

        private static bool CheckSortableQueriesPolicyAssertion(PersistenceProvider provider,
                                                                RepositoryConnection connection)
        {
            string[] test = { PersistenceServicePolicy.PolicyAssertionNames.SortableQueries };

            var policy = new PersistenceServicePolicy();
            provider.GetRepositoryConnectionPolicy(policy, connection, test, null);

            return policy.IsAssertionSupported(PersistenceServicePolicy.PolicyAssertionNames.SortableQueries);
        }

        private QueryResults PostprocessQueryResults(RepositoryConnection connection, ECQuery query,
                                                                 ECQuerySettings querySettings,
                                                                bool requiresResultRangeOffsetEmulation,
                                                                bool requiresMaxResultsEmulation,
                                                                bool requiresSortingEmulation, QueryResults result)
                                                                
        {
            // Null and empty results both become null and are released here. Callers only ever get
            // back a non-empty QueryResults or null.
            if (result == null)
                return null;

            if (result.Count == 0)
            {
                result.Dispose();
                return null;
            }

            if (!requiresSortingEmulation && !requiresResultRangeOffsetEmulation && !requiresMaxResultsEmulation)
                return result;
            try
            {
                // The steps run in a fixed order: sort over the full list, then Skip, then Take.
                // Changing that order changes which rows are returned.
                IEnumerable<ICCLInstance> resultChunk = result;
                if (requiresSortingEmulation)
                {
                    // If we run into trouble we should encapsulate this in a lazy enumerable instead
                    // so the instances would be enumerated when the client wants them...
                    IList<ICCLInstance> allResults = resultChunk.ToList();
                    if (allResults.Count == 0)
                        return null;

                    // Sorting needs every instance in memory at once. The schema context supplies
                    // the class information that the sort uses.
                    resultChunk = QueryHelper.SortQueryResultsInMemory(allResults, GetSchemaContext(connection), query);
                }

                if (requiresResultRangeOffsetEmulation)
                {
                    resultChunk = resultChunk.Skip(query.ResultRangeOffset);
                }

                if (requiresMaxResultsEmulation)
                {
                    resultChunk = resultChunk.Take(query.MaxResults);
                }

                // Skip and Take are lazy, so the rows must be materialised here, before the
                // finally block disposes the provider's results they are read from.
                IList<ICCLInstance> finalResults = resultChunk.ToList();
                // Returning null instead of an empty QueryResults lets ExecuteQuery skip this
                // provider entirely. Null is returned when the offset goes past the end or when
                // Take(0) leaves nothing.
                if (finalResults.Count == 0)
                    return null;

                // The count passed here is exact, because all remaining rows are held in memory.
                return new QueryResults(connection, finalResults.Count, querySettings,
                                        new ListBasedRandomCursorDataSupplier<ICCLInstance>(finalResults), query);
            }
            finally
            {
                // The provider's results are always disposed. On success the rows already live in
                // finalResults, and the new QueryResults wraps that list, not the disposed object.
                result.Dispose();
            }
        }

        private QueryResults ExecuteQueryWithOffsetOrMaxResults(PersistenceProvider provider, RepositoryConnection connection, ECQuery query, bool queryContainsOrderBy, bool queryContainsResultRangeOffset, bool queryContainsMaxResults, ECQuerySettings querySettings)
        {
            bool requiresResultRangeOffsetEmulation = false;
            bool requiresMaxResultsEmulation = false;
            bool requiresSortingEmulation = false;

            int? resultRangeOffsetOverride = default(int?);
            int? maxResultsOverride = default(int?);

            CheckPolicyBeforeQuery(provider, connection, queryContainsOrderBy, queryContainsResultRangeOffset,
                                   queryContainsMaxResults, out requiresSortingEmulation,
                                   out requiresResultRangeOffsetEmulation, out requiresMaxResultsEmulation);

            // If the provider cannot perform sorting or must emulate it, then we MUST
            // emulate the resultRangeOffset to avoid screwing up the sorting.
            if (requiresSortingEmulation)
            {
                // Disable provider's max results emulation
                if (queryContainsMaxResults && !requiresMaxResultsEmulation)
                {
                    // Ask provider for entire data.  Save the MaxResults.

                    // When postprocessing start from the first element and return MaxResults number of elements.
                    maxResultsOverride = -1;
                    requiresMaxResultsEmulation = true;
                }

                // Disable provider's result range offset emulation
                if (queryContainsResultRangeOffset && !requiresResultRangeOffsetEmulation)
                {
                    // Ask provider for entire data.  Save ResultRangeOffset.

                    // When postprocessing start from the ResultRangeOffset element.
                    // However, if the max results need emulation, start from the first element, because MaxResults
                    // need to be processed.
                    resultRangeOffsetOverride = 0;
                    requiresResultRangeOffsetEmulation = true;
                }
            }
            else
            {
                // We have to emulate the result range offset but not the MaxResults, so ask the provider for enough results to cover the offset...
                if (requiresResultRangeOffsetEmulation && !requiresMaxResultsEmulation && queryContainsMaxResults)
                    maxResultsOverride = (query.MaxResults + query.ResultRangeOffset);
            }

            // Only the per-provider copy of the query is touched by the overrides, and
            // ExecuteQueryWithOverrides restores the original values afterwards.
            // PostprocessQueryResults therefore still sees the caller's ResultRangeOffset and
            // MaxResults.
            QueryResults queryResult = ExecuteQueryWithOverrides(provider, connection, query, querySettings,
                                                                 resultRangeOffsetOverride, maxResultsOverride);

            return PostprocessQueryResults(connection, query, querySettings, requiresResultRangeOffsetEmulation,
                                           requiresMaxResultsEmulation, requiresSortingEmulation, queryResult);
        }

        private static void CheckPolicyBeforeQuery(PersistenceProvider provider, RepositoryConnection connection, bool queryContainsOrderBy, bool queryContainsResultRangeOffset, bool queryContainsMaxResults, out bool requiresSortingEmulation, out bool requiresResultRangeOffsetEmulation, out bool requiresMaxResultsEmulation)
        {
            string[] test = { PersistenceServicePolicy.PolicyAssertionNames.SortableQueries,
                        PersistenceServicePolicy.PolicyAssertionNames.SupportsResultRangeOffset,
                        PersistenceServicePolicy.PolicyAssertionNames.SupportsMaxResults};

            var policy = new PersistenceServicePolicy();
            provider.GetRepositoryConnectionPolicy(policy, connection, test, null);

            requiresSortingEmulation = queryContainsOrderBy && !policy.IsAssertionSupported(PersistenceServicePolicy.PolicyAssertionNames.SortableQueries);

            requiresResultRangeOffsetEmulation = queryContainsResultRangeOffset &&
                                                 !policy.IsAssertionSupported(
                                                     PersistenceServicePolicy.PolicyAssertionNames.
                                                         SupportsResultRangeOffset);
            requiresMaxResultsEmulation = queryContainsMaxResults && !policy.IsAssertionSupported(PersistenceServicePolicy.PolicyAssertionNames.SupportsMaxResults);
        }

        private static QueryResults ExecuteQueryWithOverrides(PersistenceProvider provider,
                                                              RepositoryConnection connection, ECQuery query,
                                                              ECQuerySettings querySettings,
                                                              int? resultRangeOffsetOverride,
                                                              int? maxResultsOverride)
        {
            if (!resultRangeOffsetOverride.HasValue && !maxResultsOverride.HasValue)
                return provider.ExecuteQuery(connection, query, querySettings);

            // The old values are captured only for the fields that get overridden. The finally
            // block restores exactly those fields, even when the provider throws, so the shared
            // query object is never left modified.
            int oldResultRangeOffset = 0, oldMaxResults = 0;
            try
            {
                if (resultRangeOffsetOverride.HasValue)
                {
                    oldResultRangeOffset = query.ResultRangeOffset;
                    query.ResultRangeOffset = resultRangeOffsetOverride.Value;
                }

                if (maxResultsOverride.HasValue)
                {
                    oldMaxResults = query.MaxResults;
                    query.MaxResults = maxResultsOverride.Value;
                }

                return provider.ExecuteQuery(connection, query, querySettings);
            }
            finally
            {
                if (resultRangeOffsetOverride.HasValue)
                    query.ResultRangeOffset = oldResultRangeOffset;

                if (maxResultsOverride.HasValue)
                    query.MaxResults = oldMaxResults;
            }
        }

        /// <summary>
        ///   Execute a set of queries in a batch.
        /// </summary>
        /// <param name="connection">The ECSession.</param>
        /// <param name="queries">An enumerable witht the set of queries to execute.</param>
        /// <param name="querySettings">The ECQuerySettings object containing information on how the query should be executed.</param>
        /// <returns>List of QueryResults.</returns>
        [OperationBehavior(AutoDisposeParameters = false)]
        public override sealed ICollection<QueryResults> ExecuteQueries(RepositoryConnection connection,
                                                                 IEnumerable<ECQuery> queries,
                                                                 ECQuerySettings querySettings)
        {
            if (connection == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));

            if (queries == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("queries"));

            if (querySettings == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("querySettings"));

            foreach (ECQuery query in queries)
            {
                if (query == null)
                {
                    throw ThrowingPolicy.Apply(new ArgumentException("One of the input queries is null.", "queries"));
                }

                query.PrepareForExecution();
            }

            ICollection<QueryResults> results;

            var queryMap = new Dictionary<ECQuery, QueryResultsList>();
            IEnumerable<string> providers = FilterProviderCollection(ProviderTypes.Persistence, querySettings.ExtendedParameters);

            foreach (string provider in providers)
            {
                PersistenceProvider providerInstance = GetProviderInstance(provider);
                try
                {
                    if (s_logInstance.isSeverityEnabled(SEVERITY.VERBOSE))
                    {
                        foreach (ECQuery query in queries)
                            LogQueryInfo(query, provider);
                    }

                    // Execute the query and get the query results.
                    results = providerInstance.ExecuteQueries(connection, queries, querySettings);
                    #region Aggregate results

                    var list = new List<QueryResults>(results);
                    for (int i = 0; i < list.Count; i++)
                    {
                        QueryResults result = list[i];
                        if (result == null)
                            continue;

                        // Each result is sorted against the query it belongs to before it is
                        // merged with other providers' results.
                        QueryHelper.SortQueryResults(this, connection, result.ContainerQuery, ref result, provider);

                        // Check if the resultant instance list is empty.
                        // If it is empty, dispose the query results & continue.
                        if (result.Count == 0)
                        {
                            result.Dispose();
                            continue;
                        }

                        // If the query map doesn't already contain the temporary query, add it to the map.
                        QueryResultsList collection;
                        if (!queryMap.TryGetValue(result.ContainerQuery, out collection))
                        {
                            collection = new QueryResultsList();
                            queryMap.Add(result.ContainerQuery, collection);
                        }

                        // Make sure the total counter is incremented only if the counting is not disabled at all
                        if (result.Count < 0)
                            collection.NoCount = true;
                        else
                            collection.TotalCount += result.Count;

                        collection.Add(result);
                    }

                    #endregion Aggregate results
                }
                catch (Exception e)
                {
                    // The handling policy sees the exception first, and it is then rethrown
                    // unchanged. Results already collected in queryMap are not disposed on this
                    // path.
                    HandlingPolicy.Apply(e);
                    throw;
                }
            }

            results = new List<QueryResults>();

            // Queries for which every provider returned nothing or empty results are missing from
            // the output, so the returned collection can be shorter than the input batch.
            foreach (var keyValuePair in queryMap)
            {
                int queryCount = keyValuePair.Value.TotalCount;
                QueryResults pageableQueryResult = AggregateQueryResults(connection, keyValuePair.Key, querySettings, keyValuePair.Value, queryCount, keyValuePair.Value.NoCount);
                results.Add(pageableQueryResult);
            }

            return results;
        }

        /// <summary>
        ///   Execute the given set of queries in batch.
        /// </summary>
        /// <param name="connection">The ECSession.</param>
        /// <param name="queries">The list of queries to be executed.</param>
        /// <param name="ecQuerySettings">The ECQuerySettings object containing information on how the query should be executed.</param>
        /// <returns>List of instances.</returns>
        [OperationBehavior(AutoDisposeParameters = false)]
        public ICollection<IList<ICCLInstance>> ExecuteQueriesInstances(RepositoryConnection connection, IEnumerable<ECQuery> queries, ECQuerySettings ecQuerySettings)
        {
            var returnResults = new List<IList<ICCLInstance>>();
            ICollection<QueryResults> results = null;
            try
            {
                // The copied lists are returned and every QueryResults is disposed in finally,
                // even if copying one of them throws partway through.
                results = ExecuteQueries(connection, queries, ecQuerySettings);

                foreach (QueryResults result in results)
                {
                    returnResults.Add(new List<ICCLInstance>(result.ElementsInAllPages));
                }
            }
            finally
            {
                if (results != null)
                {
                    foreach (QueryResults result in results)
                    {
                        if (result != null)
                            result.Dispose();
                    }
                }
            }

            return returnResults;
        }

        private static void LogQueryInfo(ECQuery query, string providerID)
        {
            string logMessage = "Executing query against '" + providerID + "' for class of type ";
            foreach (ICCLan classObject in query.Classes)
            {
                logMessage = logMessage + classObject.DisplayLabel + " ";
            }

            logMessage = logMessage + " with where criteria:\n" + query.WhereClause;

            s_logInstance.trace(logMessage);
        }

        private static QueryResults AggregateQueryResults(RepositoryConnection connection, ECQuery query, ECQuerySettings querySettings, List<QueryResults> resultsList, int count, bool resultsReturnedWithoutCount)
        {
            // No further processing is needed if we just have one result
            QueryResults queryResult;
            // A single result is returned as it is, keeping its own count and paging. Two or more
            // are chained through a forward cursor, and the count is the sum, or -1 if any part
            // was uncounted.
            if (resultsList.Count == 1)
            {
                queryResult = resultsList[0];
            }
            else
            {
                int countArg = resultsReturnedWithoutCount ? -1 : count;
                queryResult = new QueryResults(connection, countArg, querySettings, new AggregateForwardCursorDataSupplier<ICCLInstance>(EnumerableAdapter.Create<IPageableContainerDataSupplier<ICCLInstance>, QueryResults>(resultsList)), query);
            }
            return queryResult;
        }

        /// <summary>
        ///   Commits the instance and/or relationship changes in the given change set.
        /// </summary>
        /// <param name="connection">The ECSession.</param>
        /// <param name="changeSet">The change set to commit.</param>
        /// <param name="comments">User supplied comments.</param>
        /// <param name="writeModifiers">The write modifiers that controls additional commit behavior that should be performed after writing.</param>
        /// <param name="preCommitSequence">An ordered list of operations to perform before performing write operation.</param>
        /// <param name="postCommitSequence">An ordered list of operations to perform after performing write operation.</param>
        /// <param name="batchExecutionController">The batch execution controller.</param>
        /// <param name="extendedParameters">Extended parameters. These are parameters that were added after the signatures of the methods were finalized.</param>
        [AddServerParameterInspectorBehavior(typeof(PersistenceCallbackParameterInspector))]
        public sealed override void CommitChangeSet(RepositoryConnection connection, ChangeSet changeSet, string comments, WriteModifiers writeModifiers, IList<ECOperation> preCommitSequence, IList<ECOperation> postCommitSequence, BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            if (changeSet == null)
                throw new ArgumentNullException("changeSet");

            if (batchExecutionController == null)
                batchExecutionController = new BatchExecutionController<ICCLInstance>(false);

            ICollection<string> providers = FilterProviderCollection(ProviderTypes.Persistence, extendedParameters);

            try
            {
                foreach (string provider in providers)
                {
                    string batchExecutionAbortReason;
                    // The controller is checked before each provider, so a cancelled batch stops
                    // between providers. The resulting exception passes through unwrapped.
                    if (!batchExecutionController.CanContinue(out batchExecutionAbortReason))
                        throw new BatchExecutionTerminatedException(batchExecutionAbortReason);

                    PersistenceProvider providerInstance = GetProviderInstance(provider);
                    if (providerInstance == null)
                    {
                        throw new ProviderNotFoundException(provider, "while committing ChangeSet");
                    }

                    providerInstance.CommitChangeSet(connection, changeSet, comments, writeModifiers, preCommitSequence, postCommitSequence, batchExecutionController, extendedParameters);
                }

                // RaiseCommitted fires only after every provider has committed. If any provider
                // fails, no event is raised, and the other failure is wrapped as
                // BatchExecutionTerminatedException.
                changeSet.RaiseCommitted();
            }
            catch (BatchExecutionTerminatedException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Every failure other than batch termination is wrapped, so callers see only one
                // exception type, with the cause kept as the inner exception.
                throw ThrowingPolicy.Apply(new BatchExecutionTerminatedException("CommitChangeSet has fatally terminated before commiting all instances because of the following exception: " + e.Message, e));
            }
        }

        [AddServerParameterInspectorBehavior("RENRALIO.EC.Persistence.ServiceModel.PersistenceCallbackParameterInspector, RENRALIO.Backend;RENRALIO.EC.Persistence.ServiceModel.PullWorkingDirectoryFromExtendedParametersParameterInspector, RENRALIO.Backend")]
        public sealed override void ExecuteOperations(RepositoryConnection connection, ECQuery query, string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers, BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
        {
            ExecuteOperations(connection, (object)query, comments, operationSequence, loadModifiers, writeModifiers, batchExecutionController, extendedParameters);
        }

        [AddServerParameterInspectorBehavior("RENRALIO.EC.Persistence.ServiceModel.PersistenceCallbackParameterInspector, RENRALIO.Backend;RENRALIO.EC.Persistence.ServiceModel.PullWorkingDirectoryFromExtendedParametersParameterInspector, RENRALIO.Backend")]
        public sealed override void ExecuteOperations(RepositoryConnection connection, PageableContainer<ICCLInstance> container, string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers, BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
        {
            ExecuteOperations(connection, (object)container, comments, operationSequence, loadModifiers, writeModifiers, batchExecutionController, extendedParameters);
        }

        private void ExecuteOperations(RepositoryConnection connection, object instances, string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers, BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            if (instances == null)
                throw new ArgumentNullException("instances");

            if (batchExecutionController == null)
                batchExecutionController = new BatchExecutionController<ICCLInstance>(false);

            ICollection<string> providers = FilterProviderCollection(ProviderTypes.Persistence, extendedParameters);

            try
            {
                foreach (string provider in providers)
                {
                    string batchExecutionAbortReason;
                    if (!batchExecutionController.CanContinue(out batchExecutionAbortReason))
                        throw new BatchExecutionTerminatedException(batchExecutionAbortReason);

                    PersistenceProvider providerInstance = GetProviderInstance(provider);
                    if (providerInstance == null)
                    {
                        throw new ProviderNotFoundException(provider, "while executing operations");
                    }

                    // The caller passes either an ECQuery or a PageableContainer. Anything that is
                    // not an ECQuery is cast to the container type, so any other type throws
                    // InvalidCastException, which is then wrapped below.
                    var query = instances as ECQuery;
                    if (query != null)
                    {
                        providerInstance.ExecuteOperations(connection, query, comments, operationSequence, loadModifiers, writeModifiers, batchExecutionController, extendedParameters);
                    }
                    else
                    {
                        var container = (PageableContainer<ICCLInstance>)instances;
                        providerInstance.ExecuteOperations(connection, container, comments, operationSequence, loadModifiers, writeModifiers, batchExecutionController, extendedParameters);
                    }
                }
            }
            catch (BatchExecutionTerminatedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new BatchExecutionTerminatedException("ExecuteOperations has fatally terminated because of the following exception: " + e.Message, e);
            }
        }

        /// <summary>
        ///   Checks to see if the specified schema is managed by the provider specified.  This call will also try to find
        ///   different versions of the schema requested if no exact version match is found but the persistence provider exposes
        ///   other schemas of the same name but with different versions.
        /// </summary>
        /// <param name="connection">Connection to the repository.</param>
        /// <param name="providerID">Identifies the provider in which to look for the schema.</param>
        /// <param name="schemaName">Name of the schema. It can also be the full name (name + version) of the schema.</param>
        /// <param name="versionMajor">Major version of the schema.</param>
        /// <param name="versionMinor">Minor version of the schema.</param>
        /// <param name="matchType">Indicates how strict the match criteria for the version should be.</param>
        /// <returns>
        ///   Returns the schema full name if the provider exposes a CCL supported by the provider (depending on matchType, returns
        ///   null if the provider does not expose a CCL supported by the provider).
        /// </returns>
        public sealed override string SupportsSchema(RepositoryConnection connection, string providerID, string schemaName, int versionMajor, int versionMinor, SchemaMatchType matchType)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if (providerID == null)
                throw new ArgumentNullException("providerID");
            if (schemaName == null)
                throw new ArgumentNullException("schemaName");
            PersistenceProvider persistenceProvider = GetProviderInstance(providerID);
            if (persistenceProvider == null)
                throw ThrowingPolicy.Apply(new ProviderNotFoundException(providerID, "while checking for support of schema '" + schemaName + "'"));

            string[] names = persistenceProvider.GetLocalCCLNames(connection);
            if (names == null)
                return null;
            foreach (string name in names)
            {
                var descriptor = new SchemaDescriptor(name, providerID, null);
                if (descriptor.FullName == schemaName)
                    return descriptor.FullName;
                if (descriptor.Name == schemaName)
                {
                    if (matchType == SchemaMatchType.Exact)
                    {
                        if (versionMajor == descriptor.VersionMajor && versionMinor == descriptor.VersionMinor)
                            return descriptor.FullName;
                    }
                    else if (matchType == SchemaMatchType.OutMajor)
                    {
                        // OutMajor accepts the same major version with a minor version equal to or
                        // newer than the one requested. For example, a request for 2.3 matches 2.3
                        // or 2.5, but not 2.2 or 3.0.
                        if (versionMajor == descriptor.VersionMajor && versionMinor <= descriptor.VersionMinor)
                            return descriptor.FullName;
                    }
                    else if (matchType == SchemaMatchType.First)
                        return descriptor.FullName;
                }
            }
            return null;
        }
        /// <summary>
        ///   Updates all the schemas that are marked for update as well as all the schemas that are marked for deletion.
        /// </summary>
        /// <param name="connection">Repository to work against.</param>
        /// <param name="providerId">The provider to use to process the schemas.</param>
        /// <param name="schemaGraph">The graph of schemas that should be imported or updated.</param>
        /// <param name="deleteSchemasMarkedForDeletion">true if schemas marked for deletion should be deleted.</param>
        /// <param name="extendedParameters">Extended parameters. These are parameters that were added after the signatures of the methods were finalized.</param>
        public sealed override void UpdateSchema(RepositoryConnection connection, string providerId, SchemaGraph schemaGraph, bool deleteSchemasMarkedForDeletion, IExtendedParameters extendedParameters)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if (providerId == null)
                throw new ArgumentNullException("providerId");
            if (schemaGraph == null)
                throw new ArgumentNullException("schemaGraph");

            UpdateSchemaGraph(connection, providerId, schemaGraph, null, deleteSchemasMarkedForDeletion, extendedParameters);
        }
        /// <summary>
        ///   Updates all the schemas that are marked for update as well as all the schemas that are marked for deletion using
        ///   the specified <see cref="RENRALIO.CCLObj.Transformation.SchemaMapCollection">schema maps</see> as definition of <see cref="KeyTransformation">transformations </see>
        ///   that should be applied durring the update.
        /// </summary>
        /// <param name="connection">Repository to work against.</param>
        /// <param name="providerId">The provider to use to process the schemas.</param>
        /// <param name="schemaGraph">The graph of schemas that should be imported or updated.</param>
        /// <param name="schemaMaps"> The collection that represents a key transformation operation that needs to be performed on the schema if the provider supports it. </param>
        /// <param name="deleteSchemasMarkedForDeletion">true if schemas marked for deletion should be deleted.</param>
        /// <param name="extendedParameters">Extended parameters. These are parameters that were added after the signatures of the methods were finalized.</param>
        public sealed override void UpdateSchema(RepositoryConnection connection, string providerId, SchemaGraph schemaGraph, SchemaMapCollection schemaMaps, bool deleteSchemasMarkedForDeletion, IExtendedParameters extendedParameters)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if (providerId == null)
                throw new ArgumentNullException("providerId");
            if (schemaGraph == null)
                throw new ArgumentNullException("schemaGraph");
            if (schemaMaps == null)
                throw new ArgumentNullException("schemaMaps");

            UpdateSchemaGraph(connection, providerId, schemaGraph, schemaMaps, deleteSchemasMarkedForDeletion, extendedParameters);
        }
        /// <summary>
        ///   Updates the schema.
        /// </summary>
        /// <param name="connection">Repository to work against.</param>
        /// <param name="providerId">The provider to use to process the schemas.</param>
        /// <param name="schema">The schemas that needs to be imported.</param>
        /// <param name="extendedParameters">Extended parameters. These are parameters that were added after the signatures of the methods were finalized.</param>
        public sealed override void UpdateSchema(RepositoryConnection connection, string providerId, ICCFWork schema, IExtendedParameters extendedParameters)
        {
            SchemaGraph graph = SchemaGraphFactory.Create(new ICCFWork[] { schema });
            UpdateSchema(connection, providerId, graph, false, extendedParameters);
        }

        private void UpdateSchemaGraph(RepositoryConnection connection, string providerId, SchemaGraph schemas, SchemaMapCollection schemaMaps, bool deleteSchemasMarkedForDeletion, IExtendedParameters extendedParameters)
        {
            PersistenceProvider provider = GetProviderInstance(providerId);
            if (provider == null)
                throw ThrowingPolicy.Apply(new ProviderNotFoundException(providerId, "while updating schemas"));

            // The cached context is dropped before the provider changes the schemas, and the
            // shared cache is cleared afterwards. The next GetSchemaContext then rebuilds from the
            // updated provider lists. If the provider throws, the cached context stays removed but
            // the shared cache is not cleared.
            connection.ExtendedData.Remove(SchemaExtendedDataKey);
            provider.UpdateSchema(connection, schemas, schemaMaps, deleteSchemasMarkedForDeletion, extendedParameters);
            PersistenceService.ClearSchemaCache(connection);
        }
        /// <summary>
        ///   Imports the specified schema into the repository targeted by the open connection.
        /// </summary>
        /// <param name="connection">The connection that points to the target repository.</param>
        /// <param name="providerID">The provider that should be used to import.</param>
        /// <param name="schema">The schemas to import.</param>
        /// <param name="extendedParameters">Extended parameters. These are parameters that were added after the signatures of the methods were finalized.</param>
        /// <exception langword="RENRALIO.ECSystem.ProviderNotFoundException">
        ///   The given provider ID cannot be resolved.
        /// </exception>
        /// <exception langword="RENRALIO.ECSystem.Repository.SchemaAlreadyExistsException">
        ///   Another schema with the same name and version already exists in the repository.
        /// </exception>
        /// <remarks>
        ///   This call adheres to the <see cref="ApplySchemaCorrectionsMetadataAccessor">
        ///     ApplySchemaCorrectionsMetadata
        ///   </see>
        ///   extended parameter.
        /// </remarks>
        public sealed override void ImportSchema(RepositoryConnection connection, string providerID, ICCFWork schema, IExtendedParameters extendedParameters)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if (providerID == null)
                throw new ArgumentNullException("providerID");
            if (schema == null)
                throw new ArgumentNullException("schema");
            PersistenceProvider provider = GetProviderInstance(providerID);
            if (provider == null)
                throw ThrowingPolicy.Apply(new ProviderNotFoundException(providerID, "while importing schema '" + schema.Name + "'"));
            bool suppressExistsRequirement = false;

            NamedValueAccessor<NORLANIA.EC.Persistence.SuppressSchemaExistsRequirementAccessor, bool>.TryGetFrom(extendedParameters, out suppressExistsRequirement);

            // Check whether the schema already exists unless the caller suppressed that requirement
            string existingName = null;
            // The existence check matches by name with SchemaMatchType.First, so any version of
            // the same name counts as already existing, not only the same version. The version
            // arguments of 0 are ignored in that mode.
            if (suppressExistsRequirement == false)
            {

                existingName = SupportsSchema(connection, providerID, schema.Name, 0, 0, SchemaMatchType.First);
                if (existingName != null)
                    throw ThrowingPolicy.Apply(new SchemaAlreadyExistsException(existingName));
            }

            provider.ImportSchema(connection, schema, extendedParameters);
            // The schema is recorded only after the provider import succeeds, so a failed import
            // leaves no entry behind.
            AddInsertedSchema(connection, providerID, schema);
        }

        /// <summary>
        ///   Returns a CCL that is supported by the repository.
        /// </summary>
        /// <param name="connection">Connection to the repository.</param>
        /// <param name="schemaName">Name or full name (name + version) of the schema to locate.</param>
        /// <param name="versionMajor">Major version of the schema.</param>
        /// <param name="versionMinor">Minor version of the schema.</param>
        /// <returns>The CCL object supported by the repository.</returns>
        public ICCFWork LocateSchema(RepositoryConnection connection, string schemaName, int versionMajor, int versionMinor)
        {
            return LocateSchema(connection, schemaName, versionMajor, versionMinor, SchemaMatchType.Exact);
        }

        #endregion Overrides PersistenceService

        #region Private Members

        /// <summary>
        ///   Get the schema from the provider.
        /// </summary>
        /// <param name="connection"> an existing ECSession, which is the current user session.</param>
        /// <param name="descriptor"> the schema descriptor.</param>
        /// <param name="failedToFindProvider"> whether or not the provider was not found.</param>
        /// <returns> the schema CCL work object.</returns>
        protected override ICCFWork GetSchema(RepositoryConnection connection, SchemaDescriptor descriptor,
                                              out bool failedToFindProvider)
        {
            PersistenceProvider provider = null;
            ICCFWork work = null;

            failedToFindProvider = false;

            if (descriptor.ProviderID != null)
            {
                provider = GetProviderInstance(descriptor.ProviderID);
                if (provider != null)
                {
                    work =
                        provider.GetSchema(connection,
                                           CCLObj.CCLObj.FormatFullCCLName(descriptor.Name, descriptor.VersionMajor,
                                                                    descriptor.VersionMinor));
                }
                else
                {
                    s_logInstance.warning("Failed to locate schema '" + descriptor.Name +
                                          "' because the owning ECServices provider '" + descriptor.ProviderID +
                                          "' was not found.");
                    // A missing owning provider is reported through the out flag, not by throwing,
                    // so the caller can treat that schema as unlocatable.
                    failedToFindProvider = true;
                    return null;
                }
            }
            else
            {
                ICollection<ECPluginIdentifier> ids = GetECPluginIdentifierCollection(connection.Session);
                foreach (ECPluginIdentifier id in ids)
                {
                    provider = GetProviderInstance(id.ECPluginID);
                    work =
                        provider.GetSchema(connection,
                                           CCLObj.CCLObj.FormatFullCCLName(descriptor.Name, descriptor.VersionMajor,
                                                                    descriptor.VersionMinor));
                    // A descriptor with no provider takes the first provider that can supply the
                    // schema. The provider ID is written back to the descriptor, so later lookups
                    // go straight to that provider.
                    if (work != null)
                    {
                        descriptor.ProviderID =
                            provider.GetECPluginIdentifier(connection.Session).ECPluginID;
                        break;
                    }
                }
            }

            return work;
        }
        #endregion Private Members

        #region IEventHookHandler Members

        /// <summary>
        ///   Provides a collection of application types the hook should handle.
        /// </summary>
        public string[] ApplicationTypes
        {
            get
            {
                return new[] { RepositoryEvent.APPLICATION };
            }
        }

        /// <summary>
        ///   Event hooked to clear the schema cache of a connection when it is opened, closed or refreshed.
        /// </summary>
        /// <param name="application"> The string representing the integrating system.</param>
        /// <param name="hookCode"> The int representing the public event being raised.</param>
        /// <param name="args"> The event arguments</param>
        /// <param name="returnCode"> The return code from the event call to be set by your code handler.</param>
        /// <returns> true if your handler processed the event, otherwise false.</returns>
        public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
        {
            RepositoryConnection connection = null;
            // Open, close and refresh all invalidate the cached schemas. Other codes leave
            // connection null and the method returns false, meaning the event was not handled.
            switch ((RepositoryEventCode)hookCode)
            {
                case RepositoryEventCode.CloseConnectionPost:
                    connection = ((CloseConnectionPostEvent)args).RepositoryConnection;
                    break;

                case RepositoryEventCode.OpenConnectionPost:
                    connection = ((OpenConnectionPostEvent)args).RepositoryConnection;
                    break;

                case RepositoryEventCode.RefreshConnectionStarted:
                    connection = ((RefreshConnectionStartedEvent)args).RepositoryConnection;
                    break;
            }

            if (connection != null)
            {
                s_logInstance.info("Removing schemas cache for '" + connection.ToString() + "' connection");

                PersistenceService.ClearSchemaCache(connection);
                return true;
            }

            return false;
        }

        #endregion IEventHookHandler Members

        /// <summary>
        ///   Muting container that is used to record <see cref="QueryResults" /> returned by the <see
        ///    cref="PersistenceProvider" />.
        ///   We use a custom container to mimic list and manipulate the results before we return the data back to the caller.
        /// </summary>
        private class QueryResultsList : List<QueryResults>
        {
            private int m_totalCount;
            private bool m_noCount;

            /// <summary>
            ///   Total number of instances in a list of <see cref="QueryResults" />.
            /// </summary>
            public int TotalCount
            {
                get { return m_totalCount; }
                set { m_totalCount = value; }
            }

            /// <summary>
            ///   Whether any <see cref="QueryResults" /> in the list was returned without a count.
            /// </summary>
            public bool NoCount
            {
                get { return m_noCount; }
                set { m_noCount = value; }
            }
        }
    }

    #endregion PersistenceServiceInProcess
}
