using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem.Operations;
using RENRALIO.Serialization;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.ECSystem.Repository
{
   #region RepositoryConnectionService inteface
   /// <summary>
   /// Represent the RepositoryConnectionService service contract.
   /// </summary>
   [ServiceContract(Namespace = "http://RENRALIO.ECSystem.Repository",
      Name = "RepositoryConnectionService", CallbackContract = typeof(IECServiceContractCallback))]
   [ServiceKnownType(typeof(DynamicType))]
   internal interface IRepositoryConnectionServiceContract : IECServiceContract<RepositoryConnectionServicePolicy>
   {
      /// <summary>
      /// Gets a collection of all Repositories known to the service, whether currently
      /// connected or not.
      /// </summary>
      /// <param name="session"> The session to enable us to find precedence RepositoryConnectionProviders. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. This service contract operation uses no parameters; just pass null. </param>
      /// <returns> The collection of known repositories. </returns>
      [OperationContract]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ICollection<RepositoryIdentifier> GetKnownRepositories(ECSession session, IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets a collection of all Repositories known to the service and belonging to a specific
      /// Provider, whether currently connected or not.
      /// </summary>
      [OperationContract(Name = "GetKnownRepositoriesByPluginID")]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ICollection<RepositoryIdentifier> GetKnownRepositories(ECSession session, string pluginID,
         IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets all of the currently-open RepositoryConnections known to the service.
      /// </summary> 
      /// <param name="session"> The session to enable us to find precedence RepositoryConnectionProviders. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. This service contract operation uses no parameters; just pass null. </param>
      /// <returns> the RepositoryConnection. </returns>
      [OperationContract]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ICollection<RepositoryConnection> GetOpenConnections(ECSession session, IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets the subset of currently-open RepositoryConnections known to the service that were
      /// created using a specific Provider.
      /// </summary> 
      /// <param name="session"> The session to enable us to find precedence RepositoryConnectionProviders. </param>
      /// <param name="pluginID"> The identifier of the plug-in whose connections are sought. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. This service contract operation uses no parameters; just pass null. </param>
      /// <returns> the RepositoryConnection. </returns>
      [OperationContract(Name = "GetOpenConnectionsByPluginID")]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ICollection<RepositoryConnection> GetOpenConnections(ECSession session, string pluginID, IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets the subset of currently-open RepositoryConnections known to the service that were
      /// created using a specific Repository.
      /// </summary> 
      /// <param name="session"> The session to enable us to find precedence RepositoryConnectionProviders. </param>
      /// <param name="repository"> The repository and Provider whose connections are sought. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. This service contract operation uses no parameters; just pass null. </param>
      /// <returns> the RepositoryConnection. </returns>
      [OperationContract(Name = "GetOpenConnectionsByRepository")]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ICollection<RepositoryConnection> GetOpenConnections(ECSession session, RepositoryIdentifier repository,
         IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets an identifier for a repository, given its location.
      /// </summary>
      /// <param name="session"> The session to enable us to find precedence RepositoryConnectionProviders. </param>
      /// <param name="pluginID"> The identifier of the repository supplier. </param>
      /// <param name="location"> Uniquely identifies the data source; the type interpretation is
      /// completely supplier-specific. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. This service contract operation uses no parameters; just pass null. </param>
      /// <returns> the RepositoryIdentifier. </returns>
      [OperationContract]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      RepositoryIdentifier GetIdentifier(ECSession session, string pluginID, string location,
         IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets a ConnectionFormatInfo object required to create a data source connection.
      /// </summary>
      /// <remarks> If includeValues is false, then the returned object can be used be
      /// a GUI, perhaps after conversion to a friendlier format, to obtain the required
      /// values from the user, otherwise, the values serve the same purpose and are pre-initialized
      /// to their default values. </remarks>
      /// <param name="session"> The session to enable us to find precedence RepositoryConnectionProviders. </param>
      /// <param name="pluginID"> The identifier of the repository supplier. </param>
      /// <param name="includeValues"> Indicates whether the object should be populated. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. This service contract operation uses no parameters; just pass null. </param>
      /// <returns> The initialized object. </returns>
      [OperationContract]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ConnectionFormatInfo GetConnectionFormat(ECSession session, string pluginID,
         bool includeValues, IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets the connection state.
      /// </summary>
      /// <param name="connection"> The connection to examine. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. </param>
      /// <returns> The ConnectionState, indicating whether the repository is connected (e.g., operational). </returns>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ConnectionState GetState(RepositoryConnection connection, IExtendedParameters extendedParameters);
 
      /// <summary>
      /// Open a repository connection given the repository supplier and a provider -specific location.
      /// </summary>
      /// <param name="session"> The session to enable us to find precedence RepositoryConnectionProviders. </param>
      /// <param name="pluginID"> The identifier of the repository supplier. </param>
      /// <param name="location"> Uniquely identifies the data source; the type interpretation is
      /// completely supplier-specific. </param>
      /// <param name="connectionInfo"> The required parameters accompanying a connection request. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. </param>
      /// <returns> An open connection to a repository. </returns>
      [OperationContract]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      RepositoryConnection Open(ECSession session, string pluginID, string location, ConnectionInfo connectionInfo,
         IExtendedParameters extendedParameters);

      /// <summary>
      /// Closes the provided repository.
      /// </summary>
      /// <param name="connection"> The connection to close. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. </param>
      [OperationContract]
      [AddClientParameterInspectorBehavior(typeof(CreateProxyRepositoryConnectionParameterInspector))]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      void Close(RepositoryConnection connection, IExtendedParameters extendedParameters);

      /// <summary>
      /// Gets an enumeration of the properties required to create a repository.
      /// </summary>
      /// <param name="session"> The session to enable us to find precedence RepositoryConnectionProviders. </param>
      /// <param name="pluginID"> The identifier of the data source. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. </param>
      /// <returns> The enumeration. </returns>
      [OperationContract]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      ICollection<ICCLan> GetCreationProperties(ECSession session, string pluginID,
         IExtendedParameters extendedParameters);

      /// <summary>
      /// Creates a repository given the identifier and a provider -specific location.
      /// </summary>
      /// <param name="session"> The session to enable us to find precedence RepositoryConnectionProviders. </param>
      /// <param name="pluginID"> The identifier of the data source. </param>
      /// <param name="propertiesInstance"> The instance derived from the schema returned by calling
      /// <see cref="GetCreationProperties"/>. </param>
      /// <param name="extendedParameters"> Provides a way to pass any number of additional 
      /// parameters to the server. </param>
      [OperationContract]
      [FaultContract(typeof(ExceptionSerializationInfo))]
      RepositoryIdentifier Create(ECSession session, string pluginID, ICCLInstance propertiesInstance,
         IExtendedParameters extendedParameters);
   }
 #endregion
}
