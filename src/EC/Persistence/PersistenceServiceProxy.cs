/*
 * Implements the persistence service on the client side. Each call goes over a WCF duplex channel,
 * and this object also receives the service's callbacks. PersistenceServiceProxy owns a
 * PersistenceServiceWcfClient built on an InstanceContext wrapping itself. Every method that
 * forwards to the service first calls CheckChannelState, which may replace that client. The nested
 * client turns CommunicationException into EnvironmentalException. Batch calls put their
 * BatchExecutionController into the session under "BEC_" plus its key for the length of the remote
 * call, and the callbacks find it there. Unpaged queries (page size -1) are copied into local
 * forward cursors; paged ones keep a supplier keyed by the remote container ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;

using RENRALIO.Collections;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Operations;

using RENRALIO.ECSystem.ServiceModel;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.Transformation;
using RENRALIO.EC.Persistence.Query;

using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
    // The callback attributes govern how WCF dispatches the service's calls back into this object,
    // which acts as the callback instance for its own client.
    [ECExtension]
    [CallbackBaseAddressBehavior(CallbackPort = 0)]
    [CallbackErrorHandlerBehavior]
    [LocalizationBehavior]
#pragma warning disable 612
    [CallbackBehavior(ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
#pragma warning restore 612
    internal class PersistenceServiceProxy : PersistenceService, IPersistenceServiceContractCallback, IDisposable 
    {

        /// <summary>
        /// The current channel client. CheckChannelState may replace it and CloseChannel sets it to
        /// null, so each forwarding method reads it only after CheckChannelState has run.
        /// </summary>
        private PersistenceServiceWcfClient m_wcfClient;
        /// <summary>
        /// Asks CCLObj on every read instead of caching a flag, so it reflects whether this exact
        /// instance is currently in CCLObj's locater registry.
        /// </summary>
        private bool LocaterRegistered
        {
            get
            {
                return CCLObj.CCLObj.IsSchemaLocaterRegistered(this);
            }

        }

        /// <summary>
        /// The InstanceContext wraps this proxy, so callbacks from the service arrive on this
        /// object's callback methods rather than on a separate handler.
        /// </summary>
        public PersistenceServiceProxy() : base()
        {
            InstanceContext instanceCtx = new InstanceContext(this);
            m_wcfClient = new PersistenceServiceWcfClient(instanceCtx);
        }

        /// <summary>
        /// Exposes the field as it is at the moment of reading; after CloseChannel this is null,
        /// and after CheckChannelState it may be a different object than before.
        /// </summary>
        internal PersistenceServiceWcfClient Client
        {
            get { return m_wcfClient; }
        }

        /// <summary>
        /// Same wiring as the parameterless constructor, but the channel uses the given binding and
        /// remote address instead of the client base's one-argument setup.
        /// </summary>
        public PersistenceServiceProxy(System.ServiceModel.Channels.Binding binding,
                                       System.ServiceModel.EndpointAddress remoteAddress)
        {
            InstanceContext instanceCtx = new InstanceContext(this);
            m_wcfClient = new PersistenceServiceWcfClient(instanceCtx, binding, remoteAddress);
        }

        /// <summary>
        /// Marked as an extension like the outer class; it reacts to the extension directory's
        /// shutdown event by closing the service's channel.
        /// </summary>
        [ECExtension]
        private class ShutdownHandler : IEventHookHandler
        {
            /// <summary>
            /// Returns true only when both the application name and the hook code match the
            /// shutting-down event. In that case it closes the channel of the service returned by
            /// PersistenceServiceFactory.GetService, not necessarily this proxy. returnCode is
            /// never written. Any other application or code returns false and does nothing.
            /// </summary>
            public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
            {
                if (ExtensionDirectoryEvent.APPLICATION == application &&
                    ExtensionDirectoryShuttingDownEvent.EVENTCODE == hookCode)
                {
                    PersistenceServiceFactory.GetService().CloseChannel();
                    return true;
                }

                return false;

            }


            /// <summary>
            /// A single static array shared by all handler instances, naming the one application
            /// this hook listens to.
            /// </summary>
            private static string[] s_applicationTypes = new string[] { ExtensionDirectoryEvent.APPLICATION };

            public string[] ApplicationTypes
            {
                get { return s_applicationTypes; }
            }
        }

        /// <summary>
        /// Builds or returns the per-connection SchemaContext, cached in the connection's extended
        /// data under one fixed key. Only the names of the schemas are fetched here; each
        /// SchemaDescriptor is created with null for its other two arguments. The remote call
        /// happens at most once per connection as long as the cached value stays in place.
        /// </summary>
        public override object GetSchemaContext(RepositoryConnection connection)
        {
            SchemaContext context;
            // Lock-free fast path: once a context has been stored for this connection, later calls
            // return it without taking any lock or touching the channel.
            if (connection.ExtendedData.TryGetValueAs<SchemaContext>("RENRALIO.EC.Persistence:schema", out context))
            {
                return context;
            }
            // Locking on the connection means two threads building a context for the same
            // connection run one after the other, while different connections do not block each
            // other here.
            lock (connection)
            {
                // Registering this proxy as a schema locater is tied to the first context request
                // rather than to construction.
                if (!this.LocaterRegistered)
                {
                    // The second LocaterRegistered check inside lock(this) stops a thread that
                    // waited on this lock from adding the locater again after another thread
                    // already added it.
                    lock (this)
                    {
                        if (!this.LocaterRegistered) 
                        {
                            CCLObj.CCLObj.AddSchemaLocater(this);
                        }
                    }
                }
                // Checked again under the connection lock because a thread that was blocked above
                // may find that the thread ahead of it has already built and stored the context.
                if (connection.ExtendedData.TryGetValueAs<SchemaContext>("RENRALIO.EC.Persistence:schema", out context))
                {
                    return context;
                }
                // The context is built locally, and CheckChannelState runs just before the channel
                // is used, so a replaced client is the one asked for the names.
                context = new SchemaContext(connection);
                this.CheckChannelState();
                string[] fullNames = m_wcfClient.GetSchemaFullNames(connection);

                foreach (string fullName in fullNames)
                {
                    // Only the full name is supplied. If two full names yield the same
                    // descriptor.Name, the later one overwrites the earlier entry in SchemaMap.
                    SchemaDescriptor descriptor = new SchemaDescriptor(fullName, null, null);
                    context.SchemaMap[descriptor.Name] = descriptor;
                }
                // The context is stored on the connection only after the map is filled.
                connection.ExtendedDataValueSetter["RENRALIO.EC.Persistence:schema"] = context;
            }
            return context;
        }

        /// <summary>
        /// Pass-through pattern used by most of the overrides below: refresh the client through
        /// CheckChannelState, then forward the arguments unchanged and return the service's answer.
        /// </summary>
        public override string[] GetSupplementalCCLNames(RepositoryConnection connection, string schemaFullName)
        {
            this.CheckChannelState();
            return m_wcfClient.GetSupplementalCCLNames(connection, schemaFullName);
        }


        public override string[] GetSchemaFullNames(RepositoryConnection connection)
        {
            this.CheckChannelState();
            return m_wcfClient.GetSchemaFullNames(connection);
        }


        public override ECPluginIdentifier GetECPluginIdentifier(ECSession session, string pluginID)
        {
            this.CheckChannelState();
            return m_wcfClient.GetECPluginIdentifier(session, pluginID);
        }

        /// <summary>
        /// Forwards the plugin ID and extended parameters unchanged; the overload below also passes
        /// the policy assertions through.
        /// </summary>
        public override PersistenceServicePolicy GetProviderPolicy(string pluginID, IExtendedParameters parameters)
        {
            this.CheckChannelState();
            return m_wcfClient.GetProviderPolicy(pluginID, parameters);
        }

        /// <summary>
        /// The params array reaches the channel as given; an empty assertion list is forwarded as
        /// an empty array.
        /// </summary>
        public override PersistenceServicePolicy GetProviderPolicy(string pluginID, IExtendedParameters parameters, params string[] policyAssertions)
        {
            this.CheckChannelState();
            return m_wcfClient.GetProviderPolicy(pluginID, parameters, policyAssertions);
        }

        public override PersistenceServicePolicy GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters parameters)
        {
            this.CheckChannelState();
            return m_wcfClient.GetRepositoryPolicy(repositoryIdentifier, parameters);
        }

        public override PersistenceServicePolicy GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters parameters, params string[] policyAssertions)
        {
            this.CheckChannelState();
            return m_wcfClient.GetRepositoryPolicy(repositoryIdentifier, parameters, policyAssertions);
        }

        public override PersistenceServicePolicy GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters parameters)
        {
            this.CheckChannelState();
            return m_wcfClient.GetRepositoryConnectionPolicy(repositoryConnection, parameters);
        }

        public override PersistenceServicePolicy GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters parameters, params string[] policyAssertions)
        {
            this.CheckChannelState();
            return m_wcfClient.GetRepositoryConnectionPolicy(repositoryConnection, parameters, policyAssertions);
        }

        public override PersistenceServicePolicy GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters parameters)
        {
            this.CheckChannelState();
            return m_wcfClient.GetClassPolicy(repositoryConnection, ccLan, parameters);
        }

        public override PersistenceServicePolicy GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters parameters, params string[] policyAssertions)
        {
            this.CheckChannelState();
            return m_wcfClient.GetClassPolicy(repositoryConnection, ccLan, parameters, policyAssertions);
        }

        /// <summary>
        /// Asks for policies of several classes in one round trip; the returned dictionary comes
        /// straight from the service without being copied.
        /// </summary>
        public override IDictionary<ICCLan, PersistenceServicePolicy> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters)
        {
            this.CheckChannelState();
            return m_wcfClient.GetClassesPolicy(repositoryConnection, ccLanes, extendedParameters);
        }

        public override IDictionary<ICCLan, PersistenceServicePolicy> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            this.CheckChannelState();
            return m_wcfClient.GetClassesPolicy(repositoryConnection, ccLanes, extendedParameters, policyAssertions);
        }

        public override PersistenceServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters parameters)
        {
            this.CheckChannelState();
            return m_wcfClient.GetInstancePolicy(repositoryConnection, typedKey, parameters);
        }

        public override PersistenceServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters parameters, params string[] policyAssertions)
        {
            this.CheckChannelState();
            return m_wcfClient.GetInstancePolicy(repositoryConnection, typedKey, parameters, policyAssertions);
        }

        /// <summary>
        /// Keyed by ECTypedKey; the overloads further down take ICCLInstance objects instead and
        /// return a dictionary keyed by those.
        /// </summary>
        public override IDictionary<ECTypedKey, PersistenceServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ECTypedKey> typedKeys, IExtendedParameters extendedParameters)
        {
            this.CheckChannelState();
            return m_wcfClient.GetInstancesPolicy(repositoryConnection, typedKeys, extendedParameters);
        }

        public override IDictionary<ECTypedKey, PersistenceServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ECTypedKey> typedKeys, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            this.CheckChannelState();
            return m_wcfClient.GetInstancesPolicy(repositoryConnection, typedKeys, extendedParameters, policyAssertions);
        }


        public override PersistenceServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, IExtendedParameters parameters)
        {
            this.CheckChannelState();
            return m_wcfClient.GetInstancePolicy(repositoryConnection, instance, parameters);
        }

        public override PersistenceServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, IExtendedParameters parameters, params string[] policyAssertions)
        {
            this.CheckChannelState();
            return m_wcfClient.GetInstancePolicy(repositoryConnection, instance, parameters, policyAssertions);
        }

        public override IDictionary<ICCLInstance, PersistenceServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters)
        {
            this.CheckChannelState();
            return m_wcfClient.GetInstancesPolicy(repositoryConnection, instances, extendedParameters);
        }

        public override IDictionary<ICCLInstance, PersistenceServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            this.CheckChannelState();
            return m_wcfClient.GetInstancesPolicy(repositoryConnection, instances, extendedParameters, policyAssertions);
        }

        /// <summary>
        /// Returns the service's sequence as is, so any enumeration cost or deferral is whatever
        /// the returned object has.
        /// </summary>
        public override IEnumerable<ICCLan> GetClassesSupportingPolicyAssertions(RepositoryConnection repositoryConnection, ICollection<ICCFWork> schemas, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            this.CheckChannelState();
            return m_wcfClient.GetClassesSupportingPolicyAssertions(repositoryConnection, schemas, extendedParameters, policyAssertions);
        }

        /// <summary>
        /// Handles the notice that the service host has closed by closing this proxy's channel,
        /// which leaves m_wcfClient null.
        /// </summary>
        public void ServiceHostHasClosed()
        {
            this.CloseChannel();
        }


        /// <summary>
        /// Pass-through; the session is forwarded as the argument for the remote lookup.
        /// </summary>
        public override ICollection<ECPluginIdentifier> GetECPluginIdentifierCollection(ECSession session)
        {
            this.CheckChannelState();
            return this.m_wcfClient.GetECPluginIdentifierCollection(session);
        }

        /// <summary>
        /// Pass-through asking the service whether a provider with this plugin ID is registered.
        /// </summary>
        public override bool IsProviderRegistered(string pluginID)
        {
            this.CheckChannelState();
            return this.m_wcfClient.IsProviderRegistered(pluginID);
        }

        /// <summary>
        /// Serves a page of a container held in this process's session. The container is looked up
        /// by ID in the connection's session. Its current elements are read first and the container
        /// is then advanced with NextPage, so repeated calls with the same ID move one page further
        /// each time.
        /// </summary>
        public IEnumerable GetPageableContainerCurrentPage(RepositoryConnection connection, string containerID)
        {
            IPageableContainer container = PageableContainerService.FindContainer(connection.Session, containerID);
            if (container == null)
            {
                // A missing container is reported as an EnvironmentalException naming both the
                // container ID and the session ID.
                throw ThrowingPolicy.Apply(new EnvironmentalException(string.Format("The containerID {0} does not exist in the context of session {1}", containerID, connection.Session.ID)));

            }
            IEnumerable currentPage = container.ElementsInCurrentPage;
            container.NextPage();
            return currentPage;
        }

        /// <summary>
        /// Receives results that the service streams back during CommitChangeSet or
        /// ExecuteOperations. Each result in the list is raised on the controller in list order.
        /// </summary>
        public void BatchExecutionResultsCallback(RepositoryConnection connection, BatchExecutionController<ICCLInstance> controller, System.Collections.Generic.List<ExecutionResult<ICCLInstance>> results)
        {
            // We get the controller that was sent in the call to CommitChangeSet or ExecuteOperations in the first callback.
            // We then check in the session (which was loaded from the original call) for a new controller and
            // use that one instead if it exists. We can then raise the ExecutionResultsAvailable event on that controller.
            Logger.Instance.info("In BatchExecutionResultsCallback");
            // The session entry, added by the nested client just before the remote call and
            // removed after it, wins over the controller object that arrived with the callback. If
            // the session has no such key, the received object is used.
            if (connection.Session.Contains("BEC_" + controller.Key))
            {
                controller = connection.Session["BEC_" + controller.Key] as BatchExecutionController<ICCLInstance>;
            }
            // The `as` cast above gives null when the session holds something that is not a
            // BatchExecutionController<ICCLInstance>; that case ends in the exception below
            // instead of raising results.
            if (controller != null)
            {
                foreach (ExecutionResult<ICCLInstance> result in results)
                {
                    controller.RaiseExecutionResultAvailable(result);
                }
            }
            else
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException("BatchExecutionController is missing from session in callback."));
            }
        }

        /// <summary>
        /// Lets the service ask, between batch steps, whether it may go on. The controller is
        /// resolved the same way as in BatchExecutionResultsCallback.
        /// </summary>
        public bool ContinuingBatchCallback(RepositoryConnection connection, BatchExecutionController<ICCLInstance> controller, out string reasonForCancel)
        {
            if (connection.Session.Contains("BEC_" + controller.Key))
            {
                controller = connection.Session["BEC_" + controller.Key] as BatchExecutionController<ICCLInstance>;
            }

            if (controller != null)
            {
                // The controller decides; reasonForCancel is filled by CanContinue and goes back
                // to the service through the out parameter.
                return controller.CanContinue(out reasonForCancel);
            }
            throw ThrowingPolicy.Apply(new EnvironmentalException("BatchExecutionController is missing from session in callback."));
        }

        /// <summary>
        /// Every forwarding method calls this first. The base class's static CheckChannelState
        /// receives the current client, the concrete client type and this proxy as callback target,
        /// and whatever it returns replaces m_wcfClient.
        /// </summary>
        private void CheckChannelState()
        {
            m_wcfClient = (PersistenceServiceWcfClient)ECServiceClient<IPersistenceServiceContract, PersistenceServicePolicy>.CheckChannelState(m_wcfClient, typeof(PersistenceServiceWcfClient), this);

        }

        /// <summary>
        /// Closes and forgets the current client; calling it again while m_wcfClient is null does
        /// nothing.
        /// </summary>
        public override void CloseChannel()
        {
            if (m_wcfClient!= null)
            {
                m_wcfClient.CloseChannel();
                m_wcfClient = null;
            }
        }


        /// <summary>
        /// Page size -1 means "no paging". For example, with PageSize -1 and 3 matching instances,
        /// the remote container is drained into a 3-element list. The result is then a local
        /// QueryResults with Count 3 and a ForwardCursorDataSupplier over that list. Any other page
        /// size returns the client's remotely backed results.
        /// </summary>
        public override QueryResults ExecuteQuery(RepositoryConnection connection, ECQuery query, ECQuerySettings querySettings)
        {
            this.CheckChannelState();
            if (querySettings.PageSize == -1)
            {
                // The remote results are disposed when the using block ends, which happens after
                // all their elements have been copied into the list.
                using (QueryResults remoteResults = m_wcfClient.ExecuteQuery(connection, query, querySettings))
                {
                    IList<ICCLInstance> instances = new List<ICCLInstance>(remoteResults.ElementsInAllPages);
                    return new QueryResults(connection, 
                                            instances.Count,
                                            querySettings,
                                            new ForwardCursorDataSupplier<ICCLInstance>(instances),
                                            query);
                }
            }
            else
            {
                // Paged path: the returned QueryResults keeps pulling pages from the service by
                // container ID, so the caller owns and must dispose it.
                return m_wcfClient.ExecuteQuery(connection, query, querySettings);
            }
        }


        /// <summary>
        /// Overload taking loose settings. An ECQuerySettings is built from them up front so both
        /// branches report the same settings on the result.
        /// </summary>
        public QueryResults ExecuteQuery(RepositoryConnection connection, ECQuery query, int pageSize, LoadModifiers loadModifiers, IExtendedParameters extendedParameters)
        {
            this.CheckChannelState();
            ECQuerySettings qs = new ECQuerySettings(pageSize, loadModifiers, extendedParameters);
            
            // With pageSize -1 the service's list-returning ExecuteQuery overload is used, so no
            // remote container is created and nothing needs disposing. The list is wrapped exactly
            // as in the unpaged path above.
            if (pageSize == -1)
            {
                IList<ICCLInstance> instances = m_wcfClient.ExecuteQuery(connection, query, loadModifiers, extendedParameters);
                return new QueryResults(connection, 
                                        instances.Count,
                                        qs,
                                        new ForwardCursorDataSupplier<ICCLInstance>(instances),
                                        query);
            }
            else
            {
                return m_wcfClient.ExecuteQuery(connection, query, qs);
            }
        }

        /// <summary>
        /// Same two paths as ExecuteQuery, applied to a batch of queries returned together by the
        /// service.
        /// </summary>
        public override ICollection<QueryResults> ExecuteQueries(RepositoryConnection connection, IEnumerable<ECQuery> queries, ECQuerySettings querySettings)
        {
            this.CheckChannelState();
            if (querySettings.PageSize == -1)
            {
                List<QueryResults> resultList = new List<QueryResults>();
                ICollection<QueryResults> results = null;
                try
                {
                    // resultList is separate from results so the remote containers can be disposed
                    // in the finally block while the local copies are returned.
                    results = m_wcfClient.ExecuteQueries(connection, queries, querySettings);
                    foreach (QueryResults container in results)
                    {
                        // Null entries from the service are skipped, so the returned list can have
                        // fewer entries than queries were sent.
                        if (container != null)
                        {
                            // Each non-null container is drained in full and rewrapped with its
                            // own ContainerQuery, so every result still names the query that
                            // produced it.
                            List<ICCLInstance> instances = new List<ICCLInstance>(container.ElementsInAllPages);
                            resultList.Add(new QueryResults(connection, 
                                                            instances.Count,
                                                            querySettings,
                                                            new ForwardCursorDataSupplier<ICCLInstance>(instances),
                                                            container.ContainerQuery));
                        }
                    }
                }
                finally
                {
                    // If the code above executes several queries with IDLayout and it fails to complete
                    // we must still close all IDQueryResults
                    if (results != null)
                    {
                        // Runs whether or not the copying finished, disposing every non-null
                        // remote container, including ones not yet copied when an exception
                        // stopped the loop.
                        foreach (QueryResults container in results)
                        {
                            if (container != null)
                            {
                                container.Dispose();
                            }
                        }
                    }
                }

                // Only the local copies leave this method; none of them depend on the disposed
                // remote containers.
                return resultList;
            }
            else
            {
                // Paged path: each returned QueryResults is remotely backed and left undisposed
                // for the caller.
                return m_wcfClient.ExecuteQueries(connection, queries, querySettings);
            }
        }



        /// <summary>
        /// The nested client exposes the batch controller through the session during the call, so
        /// results arrive through BatchExecutionResultsCallback while the call is still running.
        /// </summary>
        public override void CommitChangeSet(RepositoryConnection connection, ChangeSet changeSet, string comments, WriteModifiers writeModifiers, IList<ECOperation> preCommitSequence, IList<ECOperation> postCommitSequence, RENRALIO.ECSystem.Operations.BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
        {
            this.CheckChannelState();
            // RaiseCommitted runs only after this call returns normally; if the service call
            // throws, the change set is not marked committed.
            m_wcfClient.CommitChangeSet(connection, changeSet, comments, writeModifiers, preCommitSequence, postCommitSequence, batchExecutionController, extendedParameters);
            // The following will result in all objects in the changeset being marked as committed and will fire the event PropertyBag.Committed
            changeSet.RaiseCommitted();
        }

        /// <summary>
        /// Runs an operation sequence over the elements of an existing container. Batch results
        /// come back through the same callbacks as CommitChangeSet, and no committed event is
        /// raised here.
        /// </summary>
        public override void ExecuteOperations(RepositoryConnection connection, PageableContainer<ICCLInstance> container, string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers, RENRALIO.ECSystem.Operations.BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
        {
            this.CheckChannelState();
            m_wcfClient.ExecuteOperations(connection, container, comments, operationSequence, loadModifiers, writeModifiers, batchExecutionController, extendedParameters);
        }

        /// <summary>
        /// Same as the container overload, but the service selects the target instances with the
        /// query.
        /// </summary>
        public override void ExecuteOperations(RepositoryConnection connection, ECQuery query, string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers, RENRALIO.ECSystem.Operations.BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
        {
            this.CheckChannelState();
            m_wcfClient.ExecuteOperations(connection, query, comments, operationSequence, loadModifiers, writeModifiers, batchExecutionController, extendedParameters);
        }

        /// <summary>
        /// Returns the service's string answer unchanged for the given name, major and minor
        /// version and match type.
        /// </summary>
        public override string SupportsSchema(RepositoryConnection connection, string providerID, string schemaName, int versionMajor, int versionMinor, SchemaMatchType matchType)
        {
            this.CheckChannelState();
            return m_wcfClient.SupportsSchema(connection, providerID, schemaName, versionMajor, versionMinor, matchType);
        }


        /// <summary>
        /// Pass-through; deleteSchemasMarkedForDeletion is forwarded so the service decides what is
        /// removed.
        /// </summary>
        public override void UpdateSchema(RepositoryConnection connection, string providerID, SchemaGraph schemaGraph, bool deleteSchemasMarkedForDeletion, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
                m_wcfClient.UpdateSchema(connection, providerID, schemaGraph,
                                deleteSchemasMarkedForDeletion, extendedParameters);
        }

        /// <summary>
        /// Variant that also sends a SchemaMapCollection along with the schema graph.
        /// </summary>
        public override void UpdateSchema(RepositoryConnection connection, string providerID, SchemaGraph schemaGraph, SchemaMapCollection schemaMaps, bool deleteSchemasMarkedForDeletion, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            m_wcfClient.UpdateSchema(connection, providerID, schemaGraph, schemaMaps,
                                      deleteSchemasMarkedForDeletion, extendedParameters);
        }

        /// <summary>
        /// Single-schema variant of UpdateSchema.
        /// </summary>
        public override void UpdateSchema(RepositoryConnection connection, string providerID, ICCFWork schema, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            m_wcfClient.UpdateSchema(connection, providerID, schema, extendedParameters);
        }

        /// <summary>
        /// Pass-through to the service's ImportSchema with the same argument shape as the
        /// single-schema UpdateSchema.
        /// </summary>
        public override void ImportSchema(RepositoryConnection connection, string providerID, ICCFWork schema, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            m_wcfClient.ImportSchema(connection, providerID, schema, extendedParameters);
        }

        protected override ICCFWork GetSchema(RepositoryConnection connection, SchemaDescriptor descriptor, out bool failedToFindProvider)
        {
            // This locater always reports that a provider was found. Name and both version numbers
            // are taken from the descriptor as given. Like the public members, this one calls
            // CheckChannelState before using m_wcfClient.
            failedToFindProvider = false;
            this.CheckChannelState();
            return m_wcfClient.LocateSchema(connection, descriptor.Name, descriptor.VersionMajor, descriptor.VersionMinor);
        }

        /// <summary>
        /// Answered locally from PersistenceServicePolicy.DefaultPolicy, with no CheckChannelState
        /// and no remote call.
        /// </summary>
        public override PersistenceServicePolicy DefaultPolicy
        {
            get { return PersistenceServicePolicy.DefaultPolicy; }
        }


        #region IDisposable implementation
        /// <summary>
        /// Disposes the current client, then tells the GC not to run finalization for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released. Disposal goes through the IDisposable
        /// interface on whatever client is in m_wcfClient at that moment.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_wcfClient != null)
                {
                    ((IDisposable)m_wcfClient).Dispose();
                }
            }
        }
        #endregion

        /// <summary>
        /// Typed WCF client over IPersistenceServiceContract. Each method calls this.Channel and
        /// turns CommunicationException into an EnvironmentalException carrying the original
        /// message and inner exception. DebuggerStepThrough makes the debugger step over these
        /// methods.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        internal class PersistenceServiceWcfClient : ECServiceClient<IPersistenceServiceContract, PersistenceServicePolicy>, IPersistenceServiceContract
        {
            /// <summary>
            /// The constructors differ only in how the endpoint is chosen. Each takes the callback
            /// InstanceContext and hands it to the ECServiceClient base.
            /// </summary>
            public PersistenceServiceWcfClient(InstanceContext callbackInstance)
                : base(callbackInstance) { }

            public PersistenceServiceWcfClient(InstanceContext callbackInstance, string endpointConfigurationName) :
                base(callbackInstance, endpointConfigurationName) { }

            public PersistenceServiceWcfClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) :
                base(callbackInstance, endpointConfigurationName, remoteAddress) { }

            public PersistenceServiceWcfClient(InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(callbackInstance, endpointConfigurationName, remoteAddress) { }

            public PersistenceServiceWcfClient(InstanceContext callbackInstance,
                               System.ServiceModel.Channels.Binding binding,
                               System.ServiceModel.EndpointAddress remoteAddress) :
                base(callbackInstance, binding, remoteAddress) { }

            /// <summary>
            /// The call runs inside a RepositoryConnectionContext scope that is disposed as soon as
            /// the channel returns or throws. The same scope is used by the query methods below,
            /// but not by the schema-name, update or batch methods.
            /// </summary>
            public ICCFWork LocateSchema(RepositoryConnection connection, string schemaName, int versionMajor, int versionMinor)
            {
                try
                {
                    using (RepositoryConnectionContext context = new RepositoryConnectionContext(connection))
                    {
                        return this.Channel.LocateSchema(connection, schemaName, versionMajor, versionMinor);
                    }
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }

            }

            /// <summary>
            /// No connection-context scope here; the connection is only passed as an argument.
            /// </summary>
            public string[] GetSchemaFullNames(RepositoryConnection connection)
            {
                try
                {
                    return this.Channel.GetSchemaFullNames(connection);
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
            }

            /// <summary>
            /// Same shape as GetSchemaFullNames, with the schema's full name added to the request.
            /// </summary>
            public string[] GetSupplementalCCLNames(RepositoryConnection connection, string schemaFullName)
            {
                try
                {
                    return this.Channel.GetSupplementalCCLNames(connection, schemaFullName);
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
            }

            /// <summary>
            /// The channel's result is used only for its Count and ID and is then disposed. The
            /// returned QueryResults reads its data through a
            /// ForwardCursorRemoteServiceDataSupplier keyed by that container ID, with null as its
            /// first argument.
            /// </summary>
            public QueryResults ExecuteQuery(RepositoryConnection connection, ECQuery query, ECQuerySettings querySettings)
            {
                try
                {
                    using (RepositoryConnectionContext context = new RepositoryConnectionContext(connection))
                    {
                        using (QueryResults container = this.Channel.ExecuteQuery(connection, query, querySettings))
                        {
                            return new QueryResults(connection, 
                                                    container.Count,
                                                    querySettings,
                                                    new ForwardCursorRemoteServiceDataSupplier<ICCLInstance>(null, connection, container.ID),
                                                    query);
                        }
                    }
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
            }

            /// <summary>
            /// Unpaged variant: the service returns the instances themselves as a list, so nothing
            /// remote has to be released afterwards.
            /// </summary>
            public IList<ICCLInstance> ExecuteQuery(RepositoryConnection connection, ECQuery query, LoadModifiers loadModifiers, IExtendedParameters extendedParameters)
            {
                try
                {
                    using (RepositoryConnectionContext context = new RepositoryConnectionContext(connection))
                    {
                        return this.Channel.ExecuteQuery(connection, query, loadModifiers, extendedParameters);
                    }
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
            }

            /// <summary>
            /// Builds one remotely backed QueryResults per returned container, from its Count, ID
            /// and ContainerQuery, in the order the service returned them.
            /// </summary>
            public ICollection<QueryResults> ExecuteQueries(RepositoryConnection connection, IEnumerable<ECQuery> queries, ECQuerySettings querySettings)
            {
                try
                {
                    using (RepositoryConnectionContext context = new RepositoryConnectionContext(connection))
                    {
                        ICollection<QueryResults> resultList = new List<QueryResults>();
                        ICollection<QueryResults> results = null;
                        try
                        {
                            // results is assigned before the loop so the finally block can dispose
                            // whatever arrived, even when building the wrappers throws partway.
                            results = this.Channel.ExecuteQueries(connection, queries, querySettings);
                            foreach (QueryResults container in results)
                            {
                                QueryResults result = new QueryResults(connection, 
                                                                       container.Count, 
                                                                       querySettings,
                                                                       new ForwardCursorRemoteServiceDataSupplier<ICCLInstance>(null, connection, container.ID),
                                                                       container.ContainerQuery);
                                    resultList.Add(result);
                            }
                            return resultList;
                        }
                        finally
                        {
                            // Disposes every non-null container the channel returned; each
                            // returned wrapper holds only its container's ID.
                            if (results != null)
                            {
                                foreach (QueryResults container in results)
                                {
                                    if (container != null)
                                    {
                                        container.Dispose();
                                    }
                                }
                            }
                            
                        }
                    }
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
            }


            /// <summary>
            /// The controller is in the session for exactly the span of the remote call. The
            /// finally block removes it whether the call succeeds, fails with a communication error
            /// or throws anything else.
            /// </summary>
            public void CommitChangeSet(RepositoryConnection connection, ChangeSet changeSet, string comments, WriteModifiers writeModifiers, IList<ECOperation> preCommitSequence, IList<ECOperation> postCommitSequence, RENRALIO.ECSystem.Operations.BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
            {
                if (batchExecutionController != null)
                {
                    // if the client is local to the server, we need to make it available for the round trip back to the client
                    // so that it can receive notification of the operation results
                    connection.Session.Add("BEC_" + batchExecutionController.Key, batchExecutionController);
                }
                // A CommunicationException becomes an EnvironmentalException; other exceptions
                // pass through unchanged, but the finally block still runs for them.
                try
                {
                    this.Channel.CommitChangeSet(connection, changeSet, comments, writeModifiers, preCommitSequence, postCommitSequence, batchExecutionController, extendedParameters);
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
                finally
                {
                    // Uses the same "BEC_" plus key name as the Add above and as the lookups in
                    // the proxy's callback methods.
                    if (batchExecutionController != null)
                    {
                        connection.Session.Remove("BEC_" + batchExecutionController.Key);
                    }
                }
            }

            /// <summary>
            /// Same session handling as CommitChangeSet: controller added under "BEC_" plus its key
            /// before the call and removed in finally afterwards.
            /// </summary>
            public void ExecuteOperations(RepositoryConnection connection, PageableContainer<ICCLInstance> container, string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers, RENRALIO.ECSystem.Operations.BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
            {
                if (batchExecutionController != null)
                {
                    // if the client is local to the server, we need to make it available for the round trip back to the client
                    // so that it can receive notification of the operation results
                    connection.Session.Add("BEC_" + batchExecutionController.Key, batchExecutionController);
                }
                try
                {
                    this.Channel.ExecuteOperations(connection, container, comments, operationSequence, loadModifiers, writeModifiers, batchExecutionController, extendedParameters);
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
                finally
                {
                    if (batchExecutionController != null)
                    {
                        connection.Session.Remove("BEC_" + batchExecutionController.Key);
                    }
                }
            }

            /// <summary>
            /// Query-based twin of the container overload above, with identical controller
            /// registration and cleanup.
            /// </summary>
            public void ExecuteOperations(RepositoryConnection connection, ECQuery query, string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers, RENRALIO.ECSystem.Operations.BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters)
            {
                if (batchExecutionController != null)
                {
                    // if the client is local to the server, we need to make it available for the round trip back to the client
                    // so that it can receive notification of the operation results
                    connection.Session.Add("BEC_" + batchExecutionController.Key, batchExecutionController);
                }
                try
                {
                    this.Channel.ExecuteOperations(connection, query, comments, operationSequence, loadModifiers, writeModifiers, batchExecutionController, extendedParameters);
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
                finally
                {
                    if (batchExecutionController != null)
                    {
                        connection.Session.Remove("BEC_" + batchExecutionController.Key);
                    }
                }
            }


            /// <summary>
            /// Pass-through with exception translation; the result string comes back unchanged.
            /// </summary>
            public string SupportsSchema(RepositoryConnection connection, string providerID, string schemaName, int versionMajor, int versionMinor, SchemaMatchType matchType)
            {
                try
                {
                    return this.Channel.SupportsSchema(connection, providerID, schemaName, versionMajor, versionMinor, matchType);
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
            }


            /// <summary>
            /// Pass-through with exception translation; the proxy has already called
            /// CheckChannelState before reaching here.
            /// </summary>
            public void UpdateSchema(RepositoryConnection connection, string providerID, SchemaGraph schemaGraph, bool deleteSchemasMarkedForDeletion, IExtendedParameters extendedParameters)
            {
                try
                {
                    this.Channel.UpdateSchema(connection, providerID, schemaGraph,
                                deleteSchemasMarkedForDeletion, extendedParameters);
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
            }

            /// <summary>
            /// Forwards the schema maps together with the graph in a single channel call.
            /// </summary>
            public void UpdateSchema(RepositoryConnection connection, string providerID, SchemaGraph schemas, SchemaMapCollection schemaMaps, bool deleteSchemasMarkedForDeletion, IExtendedParameters extendedParameters)
            {
                try
                {
                    this.Channel.UpdateSchema(connection, providerID, schemas, schemaMaps, deleteSchemasMarkedForDeletion, extendedParameters);
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
            }

            /// <summary>
            /// Single-schema update; exception handling is the same as in the graph overloads.
            /// </summary>
            public void UpdateSchema(RepositoryConnection connection, string providerID, ICCFWork schema, IExtendedParameters extendedParameters)
            {
                try
                {
                    this.Channel.UpdateSchema(connection, providerID, schema, extendedParameters);
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
            }

            /// <summary>
            /// Same shape as the single-schema UpdateSchema but calls the service's ImportSchema
            /// operation.
            /// </summary>
            public void ImportSchema(RepositoryConnection connection, string providerID, ICCFWork schema, IExtendedParameters extendedParameters)
            {
                try
                {
                    this.Channel.ImportSchema(connection, providerID, schema, extendedParameters);
                }
                catch (CommunicationException ce)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(ce.Message, ce));
                }
            }
        }
    }
}
