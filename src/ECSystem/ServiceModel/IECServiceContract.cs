/*
 * Declares the WCF duplex service contract through which clients ask for policy objects of type T,
 * derived from ECPolicy, at several scopes: plugin provider, repository, repository connection,
 * class, instance, and collections of classes or instances. Each lookup comes in a plain form and
 * in a form that takes extra policy assertion names, and the second form carries its own operation
 * Name so that the two overloads get distinct wire names. Operations that pass connections,
 * classes or schemas attach client-side parameter inspectors, and the class and schema operations
 * add a server-side one too. Every operation declares ExceptionSerializationInfo as its fault
 * detail.
 */
using System.Collections.Generic;
using System.ServiceModel;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// The contract is published under the fixed name ECService whatever T is, and its callback
    /// contract means it must be hosted on a binding that supports duplex communication.
    /// </summary>
    [ServiceContract(
        Namespace = "http://RENRALIO.ECSystem",
        Name = "ECService",
        CallbackContract = typeof (IECServiceContractCallback))]
    public interface IECServiceContract<T> where T : ECPolicy
    {
        /// <summary>
        /// Listing ExceptionSerializationInfo as the fault detail lets the service send
        /// FaultException&lt;ExceptionSerializationInfo&gt;, which clients can catch as a typed
        /// fault; the same attribute is repeated on every operation below.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        ICollection<ECPluginIdentifier> GetECPluginIdentifierCollection(ECSession session);

        /// <summary>
        /// Unlike the neighbouring identifier lookups, this check takes only the plugin ID and no
        /// ECSession.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        bool IsProviderRegistered(string pluginID);

        [OperationContract]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        ECPluginIdentifier GetECPluginIdentifier(ECSession session, string pluginID);

        /// <summary>
        /// Returns the policy for a provider by plugin ID; extendedParameters travels with every
        /// policy request in this contract.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        T GetProviderPolicy(string pluginID, IExtendedParameters extendedParameters);

        /// <summary>
        /// WCF does not allow two operations with the same name in one contract, so each overload
        /// that adds policyAssertions sets its own Name while the C# method name stays shared;
        /// removing the Name makes the contract fail when its description is built.
        /// </summary>
        [OperationContract(Name = "GetProviderPolicyByNamedAssertions")]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        T GetProviderPolicy(string pluginID, IExtendedParameters extendedParameters, params string[] policyAssertions);

        /// <summary>
        /// Repository-level lookups carry no parameter inspector, unlike the connection, class and
        /// instance lookups below.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        T GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters extendedParameters);

        [OperationContract(Name = "GetRepositoryPolicyByNamedAssertions")]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        T GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters extendedParameters,
                              params string[] policyAssertions);

        /// <summary>
        /// The attribute adds CreateProxyRepositoryConnectionParameterInspector on the client for
        /// this operation, and the typeof form ties it to that class at compile time.
        /// </summary>
        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof (CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        T GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters extendedParameters);

        [OperationContract(Name = "GetRepositoryConnectionPolicyByNamedAssertions")]
        [AddClientParameterInspectorBehavior(typeof (CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        T GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters extendedParameters,
                                        params string[] policyAssertions);

        /// <summary>
        /// Here the client inspectors are given as one string of full type names joined by ';', so
        /// renaming or moving either class is not caught by the compiler;
        /// RecreateClassParameterInspector is added on the server side.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        [AddClientParameterInspectorBehavior(
            "RENRALIO.ECSystem.ServiceModel.CreateProxyRepositoryConnectionParameterInspector"
                + ";" + "RENRALIO.ECSystem.ServiceModel.CreateProxyClassParameterInspector"
            )
        ]
        [AddServerParameterInspectorBehavior(typeof (RecreateClassParameterInspector))]
        T GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters extendedParameters);

        [OperationContract(Name = "GetClassPolicyByNamedAssertions")]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        [AddClientParameterInspectorBehavior(
            "RENRALIO.ECSystem.ServiceModel.CreateProxyRepositoryConnectionParameterInspector"
                + ";" + "RENRALIO.ECSystem.ServiceModel.CreateProxyClassParameterInspector"
            )
        ]
        [AddServerParameterInspectorBehavior(typeof(RecreateClassParameterInspector))]
        T GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters extendedParameters,
                         params string[] policyAssertions);

        /// <summary>
        /// Batch form of GetClassPolicy with the same three inspectors, returning one dictionary
        /// keyed by ICCLan instead of a single T.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        [AddClientParameterInspectorBehavior(
            "RENRALIO.ECSystem.ServiceModel.CreateProxyRepositoryConnectionParameterInspector"
                + ";" + "RENRALIO.ECSystem.ServiceModel.CreateProxyClassParameterInspector"
            )
        ]
        [AddServerParameterInspectorBehavior(typeof (RecreateClassParameterInspector))]
        IDictionary<ICCLan, T> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes,
                                                IExtendedParameters extendedParameters);

        [OperationContract(Name = "GetClassesPolicyByNamedAssertions")]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        [AddClientParameterInspectorBehavior(
            "RENRALIO.ECSystem.ServiceModel.CreateProxyRepositoryConnectionParameterInspector"
                + ";" + "RENRALIO.ECSystem.ServiceModel.CreateProxyClassParameterInspector"
            )
        ]
        [AddServerParameterInspectorBehavior(typeof(RecreateClassParameterInspector))]
        IDictionary<ICCLan, T> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes,
                                                IExtendedParameters extendedParameters, params string[] policyAssertions);

        /// <summary>
        /// Instance lookups by ECTypedKey use only the connection inspector, with no class
        /// inspector on either side.
        /// </summary>
        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof (CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        T GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters extendedParameters);

        [OperationContract(Name = "GetInstancePolicyByNamedAssertions")]
        [AddClientParameterInspectorBehavior(typeof (CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        T GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey,
                            IExtendedParameters extendedParameters, params string[] policyAssertions);

        /// <summary>
        /// Takes a collection of typed keys and answers with one dictionary from ECTypedKey to T.
        /// </summary>
        [OperationContract]
        [AddClientParameterInspectorBehavior(typeof (CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        IDictionary<ECTypedKey, T> GetInstancesPolicy(RepositoryConnection repositoryConnection,
                                                      ICollection<ECTypedKey> typedKeys,
                                                      IExtendedParameters extendedParameters);

        [OperationContract(Name = "GetInstancesPolicyByNamedAssertions")]
        [AddClientParameterInspectorBehavior(typeof (CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        IDictionary<ECTypedKey, T> GetInstancesPolicy(RepositoryConnection repositoryConnection,
                                                      ICollection<ECTypedKey> typedKeys,
                                                      IExtendedParameters extendedParameters,
                                                      params string[] policyAssertions);

        /// <summary>
        /// Overloads taking ICCLInstance rather than ECTypedKey need their own Name even without
        /// assertions, because the C# name GetInstancePolicy is already used by the key-based
        /// operation.
        /// </summary>
        [OperationContract(Name = "GetInstancePolicyByInstance")]
        [AddClientParameterInspectorBehavior(typeof (CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        T GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, IExtendedParameters extendedParameters);

        [OperationContract(Name = "GetInstancePolicyByInstanceAndNamedAssertions")]
        [AddClientParameterInspectorBehavior(typeof (CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        T GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance,
                            IExtendedParameters extendedParameters, params string[] policyAssertions);

        /// <summary>
        /// The same naming rule applies to the collection form, which yields a dictionary keyed by
        /// ICCLInstance.
        /// </summary>
        [OperationContract(Name = "GetInstancesPolicyByInstance")]
        [AddClientParameterInspectorBehavior(typeof (CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        IDictionary<ICCLInstance, T> GetInstancesPolicy(RepositoryConnection repositoryConnection,
                                                        ICollection<ICCLInstance> instances,
                                                        IExtendedParameters extendedParameters);

        [OperationContract(Name = "GetInstancesPolicyByInstanceAndNamedAssertions")]
        [AddClientParameterInspectorBehavior(typeof (CreateProxyRepositoryConnectionParameterInspector))]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        IDictionary<ICCLInstance, T> GetInstancesPolicy(RepositoryConnection repositoryConnection,
                                                        ICollection<ICCLInstance> instances,
                                                        IExtendedParameters extendedParameters,
                                                        params string[] policyAssertions);

        /// <summary>
        /// Unlike the other operations, this one takes schemas (ICCFWork) and returns ICCLan values
        /// rather than T; it pairs the connection inspector with a schema inspector on the client
        /// and RecreateSchemaParameterInspector on the server, and it has no form without
        /// policyAssertions.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        [AddClientParameterInspectorBehavior(
            "RENRALIO.ECSystem.ServiceModel.CreateProxyRepositoryConnectionParameterInspector"
                + ";" + "RENRALIO.ECSystem.ServiceModel.CreateProxySchemaParameterInspector"
            )
        ]
        [AddServerParameterInspectorBehavior(typeof(RecreateSchemaParameterInspector))]
        IEnumerable<ICCLan> GetClassesSupportingPolicyAssertions(RepositoryConnection repositoryConnection, ICollection<ICCFWork> schemas,
                                                                IExtendedParameters extendedParameters, params string[] policyAssertions);
    }
}
