/*
 * Defines the duplex WCF contract through which a client reaches a remote persistence provider,
 * with each operation scoped by a RepositoryConnection. It covers schema lookup, support checks
 * and updates, queries, change-set commits and operation batches. The callback contract runs the
 * other way: it lets the service ask for a container's current page by id, report batch results
 * and ask whether a batch should continue. Every operation declares ExceptionSerializationInfo as
 * its fault type. DynamicType and QueryResults are registered as known types so they can be
 * serialized where the declared types don't name them.
 */
namespace RENRALIO.EC.Persistence
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ServiceModel;
    using RENRALIO.CCLObj.Instance;
    using RENRALIO.CCLObj.Schema;
    using RENRALIO.CCLObj.Transformation;
    using RENRALIO.Collections;
    using RENRALIO.EC.Persistence.Query;
    using RENRALIO.EC.Persistence.ServiceModel;
    using RENRALIO.ECSystem;
    using RENRALIO.ECSystem.Operations;
    using RENRALIO.ECSystem.Repository;
    using RENRALIO.ECSystem.ServiceModel;
    using RENRALIO.Serialization;

    /// <summary>The service contract through which clients reach a remote persistence provider</summary>
    [ServiceContract(Namespace = "http://RENRALIO.EC.Persistence", Name = "PersistenceService", CallbackContract = typeof(IPersistenceServiceContractCallback))]
    [ServiceKnownType(typeof(DynamicType))]
    [ServiceKnownType(typeof(QueryResults))]
    internal interface IPersistenceServiceContract : IECServiceContract<PersistenceServicePolicy>
    {
        /// <summary>
        /// A schema is located by its name together with its major and minor version numbers.
        /// </summary>
        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        ICCFWork LocateSchema(RepositoryConnection connection, string schemaName, int versionMajor, int versionMinor);

        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        string[] GetSchemaFullNames(RepositoryConnection connection);

        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        string[] GetSupplementalCCLNames(RepositoryConnection connection, string schemaFullName);

        /// <summary>
        /// Returns the results wrapped in QueryResults, with the page size and load modifiers
        /// carried by ECQuerySettings.
        /// </summary>
        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        QueryResults ExecuteQuery(RepositoryConnection connection, ECQuery query, ECQuerySettings querySettings);

        /// <summary>
        /// WCF needs a distinct operation name for each overload, so this one is published as
        /// ExecuteQueryReturningResults. Without that Name, the contract would fail to load
        /// alongside the first ExecuteQuery. It takes LoadModifiers and extended parameters
        /// directly and returns a list of instances.
        /// </summary>
        [OperationContract(Name = "ExecuteQueryReturningResults")]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        IList<ICCLInstance> ExecuteQuery(RepositoryConnection connection, ECQuery query, LoadModifiers loadModifiers, IExtendedParameters extendedParameters);

        /// <summary>
        /// Runs several queries and returns one QueryResults per query that found instances.
        /// </summary>
        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        ICollection<QueryResults> ExecuteQueries(RepositoryConnection connection, IEnumerable<ECQuery> queries, ECQuerySettings querySettings);

        /// <summary>
        /// The pre-commit and post-commit sequences are operation lists kept separate from the
        /// change set. The batch controller has the same type that the callback contract passes
        /// back in BatchExecutionResultsCallback and ContinuingBatchCallback.
        /// </summary>
        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        void CommitChangeSet(RepositoryConnection connection, ChangeSet changeSet, string comments, WriteModifiers writeModifiers, IList<ECOperation> preCommitSequence, IList<ECOperation> postCommitSequence, BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters);

        /// <summary>
        /// Published as ExecuteOperationsOnContainer so it doesn't clash with the query overload.
        /// It registers the working-directory parameter inspector instead of the proxy-connection
        /// inspector that most other operations use.
        /// </summary>
        [OperationContract(Name = "ExecuteOperationsOnContainer")]
        [AddClientParameterInspectorBehavior(typeof(AddWorkingDirectoryToExtendedParametersParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        void ExecuteOperations(RepositoryConnection connection, PageableContainer<ICCLInstance> container, string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers, BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters);

        /// <summary>
        /// Takes the same operation list, modifiers and batch controller as the container overload,
        /// but an ECQuery gives the target; it is published as ExecuteOperationsOnQuery.
        /// </summary>
        [OperationContract(Name = "ExecuteOperationsOnQuery")]
        [AddClientParameterInspectorBehavior(typeof(AddWorkingDirectoryToExtendedParametersParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        void ExecuteOperations(RepositoryConnection connection, ECQuery query, string comments, IList<ECOperation> operationSequence, LoadModifiers loadModifiers, WriteModifiers writeModifiers, BatchExecutionController<ICCLInstance> batchExecutionController, IExtendedParameters extendedParameters);

        /// <summary>
        /// Answers with a string rather than a bool, for a schema identified by name plus major and
        /// minor version and compared according to matchType.
        /// </summary>
        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        string SupportsSchema(RepositoryConnection connection, string providerID, string schemaName, int versionMajor, int versionMinor, SchemaMatchType matchType);

        /// <summary>
        /// There are three UpdateSchema overloads, so this one and the map-collection one carry
        /// explicit names while the single-schema overload keeps the plain name UpdateSchema.
        /// </summary>
        [OperationContract(Name = "UpdateSchemaWithGraphNodeDictionary")]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        void UpdateSchema(RepositoryConnection connection, string providerID, SchemaGraph schemas, bool deleteSchemasMarkedForDeletion, IExtendedParameters extendedParameters);

        /// <summary>
        /// Same as the graph-only overload, with a SchemaMapCollection added.
        /// </summary>
        [OperationContract(Name = "UpdateSchemaWithMapCollection")]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        void UpdateSchema(RepositoryConnection connection, string providerID, SchemaGraph schemas, SchemaMapCollection schemaMaps, bool deleteSchemasMarkedForDeletion, IExtendedParameters extendedParameters);

        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        void UpdateSchema(RepositoryConnection connection, string providerID, ICCFWork schema, IExtendedParameters extendedParameters);

        /// <summary>
        /// Takes the same arguments as the single-schema UpdateSchema.
        /// </summary>
        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        void ImportSchema(RepositoryConnection connection, string providerID, ICCFWork schema, IExtendedParameters extendedParameters);
    }

    /// <summary>The callbacks a remote persistence provider makes on its client</summary>
    [ServiceKnownType(typeof(DynamicType))]
    internal interface IPersistenceServiceContractCallback : IECServiceContractCallback
    {
        /// <summary>
        /// Implemented on the client side: the service asks for the current page of a container
        /// that is identified only by its string id, and receives an untyped IEnumerable.
        /// </summary>
        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        IEnumerable GetPageableContainerCurrentPage(RepositoryConnection connection, string containerId);

        /// <summary>
        /// Delivers a list of ExecutionResult values for the batch driven by the given controller.
        /// </summary>
        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        void BatchExecutionResultsCallback(RepositoryConnection connection, BatchExecutionController<ICCLInstance> controller, List<ExecutionResult<ICCLInstance>> results);

        /// <summary>
        /// Returns a bool about whether the batch continues; reasonForCancel is an out parameter
        /// that WCF carries back alongside that result.
        /// </summary>
        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        bool ContinuingBatchCallback(RepositoryConnection connection, BatchExecutionController<ICCLInstance> controller, out string reasonForCancel);
    }
}
