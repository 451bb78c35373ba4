using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;
using System.ServiceModel.MsmqIntegration;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Xml.Schema;
using System.Xml.Serialization;
using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.Serialization;
using RENRALIO.ECSystem.Session;
using RENRALIO.ECSystem.Logging;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.ECSystem.ServiceModel
{
	#region class ECServiceClient
	
	/// <summary>
	/// Client for the ComputedContent service that abstracts away the 
    /// definition of the endpoint contract for the service.
	/// </summary>
    public class ECServiceClient<T,TPolicyType>:DuplexClientBase<T> 
        where T:class, IECServiceContract<TPolicyType>
        where TPolicyType:ECPolicy
    {
    	
        // C'tor
        /// <summary>
        /// Initializes a new instance of the ECService class that is configured -
        /// with the default client endpoint.
        /// </summary>
        /// <param name="callbackInstance">Callback object methods invoked by the client.</param>
        public ECServiceClient(InstanceContext callbackInstance)
            : base(callbackInstance)
        {
            this.Initialize(callbackInstance);
        }


		/// <summary>
		/// Initializes a new instance of the ECService class that is configured -
		/// with the named client endpoint configuration.
		/// </summary>
        /// <param name="callbackInstance">Callback object methods invoked by the client.</param>        
        /// <param name="endpointConfigurationName">The configuration name.</param>
        public ECServiceClient(InstanceContext callbackInstance, string endpointConfigurationName)
			: base(callbackInstance, endpointConfigurationName) 
		{
            this.Initialize(callbackInstance);
		}


		/// <summary>
		/// Initializes a new instance of the ECService class that is configured with -
		/// the client endpoint to the specified endpoint address.
		/// </summary>
        /// <param name="callbackInstance">Callback object methods invoked by the client.</param>        
		/// <param name="endpointConfigurationName">The configuration name.</param>
		/// <param name="remoteAddress">The endpoint's url.</param>
        public ECServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress)
			: base(callbackInstance, endpointConfigurationName, remoteAddress) 
		{
            this.Initialize(callbackInstance);
		}


		/// <summary>
		/// Initializes a new instance of the ECService class that is configured with -
		/// the endpoint address.
		/// </summary>
        /// <param name="callbackInstance">Callback object methods invoked by the client.</param>
		/// <param name="endpointConfigurationName">The configuration name.</param>
		/// <param name="remoteAddress">The endpoint's address.</param>
        public ECServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress)
			: base(callbackInstance, endpointConfigurationName, remoteAddress) 
		{
            this.Initialize(callbackInstance);
		}
		
		
		/// <summary>
		/// Initializes a new instance of the ECService class using -
		/// the binding configuration object.
		/// </summary>
        /// <param name="callbackInstance">Callback object methods invoked by the client.</param>
		/// <param name="binding">The binding object </param>
		/// <param name="remoteAddress">The endpoint address. </param>
        public ECServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
			: base(callbackInstance, binding, remoteAddress) 
		{
            this.Initialize(callbackInstance);
		}

        /// <summary>
        /// Initialize the client.
        /// </summary>
        private void Initialize(InstanceContext callbackInstance)
        {
            // This behavior is added in every constructor, before any channel is opened. WCF
            // rejects changes to endpoint behaviors once the channel factory has been opened.
            this.Endpoint.Behaviors.Add(new FaultExceptionClientInspector());

            // The localization behavior of the callback class joins the endpoint also where the
            // runtime does not take the endpoint behaviors of the callback class by itself.
            Attribute localization = Attribute.GetCustomAttribute(callbackInstance.GetServiceInstance().GetType(), typeof(LocalizationBehaviorAttribute));
            if (localization != null && !this.Endpoint.Behaviors.Contains(typeof(LocalizationBehaviorAttribute)))
            {
                this.Endpoint.Behaviors.Add((LocalizationBehaviorAttribute)localization);
            }
        }

        /// <summary>
        /// Create the Message transaction instance.
        /// </summary>
        /// <returns>The service contract definition</returns>
        protected override T CreateChannel()
        {
            // The surrogate is set on every operation of the contract before the base class builds
            // the channel. It has to be in place before the channel is created, because the
            // serializer is chosen per operation when the channel is built.
            DynamicTypeSurrogate.SetSurrogateOnAllOperations(ChannelFactory.Endpoint.Contract);

            return FaultExceptionChannelProxy.Create(base.CreateChannel());
        }

        #region Plugin Operations

        /// <summary>
        /// Retrieves a collection of ECPluginIdentifier, one for each plugin registered with the core.
        /// </summary>
        /// <param name="session">The identification of the session opened with the core.</param>
        /// <returns>A collection of ECPluginIdentifier, one for each plugin registered with the core.</returns>
        public ICollection<ECPluginIdentifier> GetECPluginIdentifierCollection(ECSession session)
        {
            try
            {
                return Channel.GetECPluginIdentifierCollection(session);
            }
            catch (CommunicationException e)
            {
                // Only CommunicationException is wrapped. FaultException derives from it, so
                // service faults are wrapped too. TimeoutException does not derive from it, so it
                // reaches the caller unchanged. Whatever ThrowingPolicy.Apply returns is what gets
                // thrown. The same rule applies to every operation below.
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Determines whether an ExtendedCore provider is registered.
        /// </summary>
        /// <param name="pluginID">The registration ID for the plugin.</param>
        /// <returns>True if the ExtendedCore provider is registered, false otherwise.</returns>
        public bool IsProviderRegistered(string pluginID)
        {
            try
            {
                return Channel.IsProviderRegistered(pluginID);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves an ECPluginIdentifier object  belonging to the plugin registered with the core
        /// that is identified by the pluginID parameter.
        /// </summary>
        /// <param name="session">The identification of the session opened with the core.</param>
        /// <param name="pluginID">The identification of the registration Id for the plugin.</param>
        /// <returns>An ECPluginIdentifier object  belonging to the plugin registered with the core.</returns>
        public ECPluginIdentifier GetECPluginIdentifier(ECSession session, string pluginID)
        {
            try
            {
                return Channel.GetECPluginIdentifier(session, pluginID);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the complete policy available from a given provider that is identified by 
        /// its plugin Id and supplied with certain initialization parameters.
        /// </summary>
        /// <param name="pluginID">The identification of the plugin's registration Id.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <returns>The policy that is available from a given provider.</returns>
        public TPolicyType GetProviderPolicy(string pluginID, IExtendedParameters extendedParameters)
        {
            try
            {
                return Channel.GetProviderPolicy(pluginID, extendedParameters);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the specific policy assertions available from a given provider that is identified by 
        /// its plugin Id and supplied with certain initialization parameters.
        /// </summary>
        /// <param name="pluginID">The identification of the plugin's registration Id.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <param name="policyAssertions">An array of policy assertion names.</param>
        /// <returns>The policy that is available from a given provider.</returns>
        public TPolicyType GetProviderPolicy(string pluginID, IExtendedParameters extendedParameters, 
            params string[] policyAssertions)
        {
            try
            {
                return Channel.GetProviderPolicy(pluginID, extendedParameters, policyAssertions);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }
        #endregion

        #region Repository related services

        /// <summary>
        /// Retrieves the complete policy that is available in the repository under the main branch that is supplied as the repositoryIdentifier. 
        /// </summary>
        /// <param name="repositoryIdentifier">The repository branch identification.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <returns>The available policy in the repository.</returns>
        public TPolicyType GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters extendedParameters)
        {
            try
            {
                return Channel.GetRepositoryPolicy(repositoryIdentifier, extendedParameters);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the specific policy assertions that is available in the repository under the main branch that is supplied as the repositoryIdentifier. 
        /// </summary>
        /// <param name="repositoryIdentifier">The repository branch identification.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <param name="policyAssertions">An array of policy assertion names.</param>
        /// <returns>The specific policy assertions that is available in the repository.</returns>
        public TPolicyType GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            try
            {
                return Channel.GetRepositoryPolicy(repositoryIdentifier, extendedParameters, policyAssertions);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the complete policy that is available in the repository under the main branch that is supplied as the repositoryConnection. 
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <returns>The available policy in the repository.</returns>
        public TPolicyType GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters extendedParameters)
        {
            try
            {
                return Channel.GetRepositoryConnectionPolicy(repositoryConnection, extendedParameters);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the specific policy assertions that is available in the repository under the main branch that is supplied as the repositoryConnection. 
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <param name="policyAssertions">An array of policy assertion names.</param>
        /// <returns>The available policy in the repository.</returns>
        public TPolicyType GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            try
            {
                return Channel.GetRepositoryConnectionPolicy(repositoryConnection, extendedParameters, policyAssertions);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the complete policy assertions that is available in the repository under the main branch that is supplied as the repositoryConnection, 
        /// and the additional policy provider(s) that is/are supplied with ClassPoliyProvider at its ExtendedParameters. 
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification</param>
        /// <param name="ccLan">Class linguistics definition</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <returns>The complete policy assertions that is available in the repository under the main branch that.</returns>
        public TPolicyType GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters extendedParameters)
        {
            try
            {
                return Channel.GetClassPolicy(repositoryConnection, ccLan, extendedParameters);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the specific policy assertions that is available in the repository under the main branch that is supplied as the repositoryConnection, 
        /// and the additional policy provider(s) that is/are supplied with ClassPoliyProvider at its ExtendedParameters.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification</param>
        /// <param name="ccLan">Class linguistics definition</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <param name="policyAssertions">An array of policy assertion names.</param>
        /// <returns>The specific policy assertions of the class.</returns>
        public TPolicyType GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, 
            IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            try
            {
                return Channel.GetClassPolicy(repositoryConnection, ccLan, extendedParameters, policyAssertions);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }


        /// <summary>
        /// Retrieves the complete policy assertions that is available in the repository under the main branch that is supplied as the repositoryConnection, 
        /// and the additional policy provider(s) that is/are supplied with ClassPoliyProvider at its ExtendedParameters.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification</param>
        /// <param name="ccLanes">A collection of class linguistics definitions</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <returns>The specific policy assertions of the class.</returns>
        public IDictionary<ICCLan, TPolicyType> GetClassesPolicy(RepositoryConnection repositoryConnection,
            ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters)
        {
            try
            {
                return Channel.GetClassesPolicy(repositoryConnection, ccLanes, extendedParameters);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the complete policy assertions that is available in the repository under the main branch that is supplied as the repositoryConnection, 
        /// and the additional policy provider(s) that is/are supplied with ClassPoliyProvider at its ExtendedParameters.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification</param>
        /// <param name="ccLanes">A collection of class linguistics definitions</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <param name="policyAssertions">An array of policy assertion names.</param>
        /// <returns>The specific policy assertions of the class.</returns>
        public IDictionary<ICCLan, TPolicyType> GetClassesPolicy(RepositoryConnection repositoryConnection,
            ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            try
            {
                return Channel.GetClassesPolicy(repositoryConnection, ccLanes, extendedParameters, policyAssertions);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the complete policy assertions of the instance that is supplied as the ICCLInstance and 
        /// available in the repository under the main branch that is supplied as the repositoryConnection.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification.</param>
        /// <param name="typedKey">The typed instance key.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <returns>The complete policy assertions of the instance.</returns>
        public TPolicyType GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters extendedParameters)
        {
            try
            {
                return Channel.GetInstancePolicy(repositoryConnection, typedKey, extendedParameters);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the complete policy assertions of the instance that is supplied as the ICCLInstance and 
        /// available in the repository under the main branch that is supplied as the repositoryConnection.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification.</param>
        /// <param name="typedKey">The typed instance key.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <param name="policyAssertions">An array of policy assertion names.</param>
        /// <returns>The specific policy assertions of the instance.</returns>
        public TPolicyType GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey,
            IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            try
            {
                return Channel.GetInstancePolicy(repositoryConnection, typedKey, extendedParameters, policyAssertions);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the complete policy assertions of the instance that is supplied as the ICCLInstance and 
        /// available in the repository under the main branch that is supplied as the repositoryConnection.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification.</param>
        /// <param name="typedKeys">A collection of typed instance keys.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <returns>The complete policy assertions of the instance.</returns>
        public IDictionary<ECTypedKey, TPolicyType> GetInstancesPolicy(RepositoryConnection repositoryConnection,
            ICollection<ECTypedKey> typedKeys, IExtendedParameters extendedParameters)
        {
            try
            {
                return Channel.GetInstancesPolicy(repositoryConnection, typedKeys, extendedParameters);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the complete policy assertions of the instance that is supplied as the ICCLInstance and 
        /// available in the repository under the main branch that is supplied as the repositoryConnection.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification.</param>
        /// <param name="typedKeys">A collection of typed instance keys.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <param name="policyAssertions">An array of policy assertion names.</param>
        /// <returns>The specific policy assertions of the instance.</returns>
        public IDictionary<ECTypedKey, TPolicyType> GetInstancesPolicy(RepositoryConnection repositoryConnection,
            ICollection<ECTypedKey> typedKeys, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            try
            {
                return Channel.GetInstancesPolicy(repositoryConnection, typedKeys, extendedParameters, policyAssertions);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the complete policy assertions of the instance that is supplied as the ICCLInstance and 
        /// available in the repository under the main branch that is supplied as the repositoryConnection.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification.</param>
        /// <param name="instance">An instance that may or may not exist in the repository.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <returns>The complete policy assertions of the instance.</returns>
        public TPolicyType GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, IExtendedParameters extendedParameters)
        {
            try
            {
                return Channel.GetInstancePolicy(repositoryConnection, instance, extendedParameters);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the specific policy assertions of the instance that is supplied as the ICCLInstance and 
        /// available in the repository under the main branch that is supplied as the repositoryConnection.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification.</param>
        /// <param name="instance">An instance that may or may not exist in the repository.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <param name="policyAssertions">An array of policy assertion names.</param>
        /// <returns>The specific policy assertions of the instance.</returns>
        public TPolicyType GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, 
            IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            try
            {
                return Channel.GetInstancePolicy(repositoryConnection, instance, extendedParameters, policyAssertions);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the complete policy of each given instance from the repository under the
        /// branch in repositoryConnection. The result is keyed by the instance objects that were
        /// passed in.
        /// </summary>
        public IDictionary<ICCLInstance, TPolicyType> GetInstancesPolicy(RepositoryConnection repositoryConnection,
            ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters)
        {
            try
            {
                return Channel.GetInstancesPolicy(repositoryConnection, instances, extendedParameters);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the specific policy assertions of the instance that is supplied as the ICCLInstance and 
        /// available in the repository under the main branch that is supplied as the repositoryConnection.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification.</param>
        /// <param name="instances">A collection of instances that may or may not exist in the repository.</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <param name="policyAssertions">An array of policy assertion names.</param>
        /// <returns>The specific policy assertions of the instance.</returns>
        public IDictionary<ICCLInstance, TPolicyType> GetInstancesPolicy(RepositoryConnection repositoryConnection,
            ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            try
            {
                return Channel.GetInstancesPolicy(repositoryConnection, instances, extendedParameters, policyAssertions);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        /// <summary>
        /// Retrieves the classes of the given schemas that support the specified policy assertions
        /// in the repository under the main branch that is supplied as the repositoryConnection.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection containing branch identification.</param>
        /// <param name="schemas">A collection of schemes to be used to search classes</param>
        /// <param name="extendedParameters">A list of initialization parameters sent to the plugin.</param>
        /// <param name="policyAssertions">An array of policy assertion names.</param>
        /// <returns>The classes supporting the policy assertions.</returns>
        public IEnumerable<ICCLan> GetClassesSupportingPolicyAssertions(RepositoryConnection repositoryConnection, 
            ICollection<ICCFWork> schemas, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            try
            {
                return Channel.GetClassesSupportingPolicyAssertions(repositoryConnection, schemas, extendedParameters, policyAssertions);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }
        #endregion
        #region Generic Service Methods

        /// <summary>
        /// Returns a usable client, creating a new one when the given client is missing, closed or faulted.
        /// </summary>
        /// <param name="client">The client object to use for the services.</param>
        /// <param name="clientType">The type of the client.</param>
        /// <param name="instanceContext">An object that will receive event callbacks.</param>
        /// <returns></returns>
        public static ECServiceClient<T, TPolicyType> CheckChannelState(ECServiceClient<T, TPolicyType> client, Type clientType, object instanceContext)
        {
            // Any state other than Closed or Faulted, including Created, Opening and Opened,
            // returns the given client unchanged.
            var returnClient = client;

            // If the client is null or closed ...
            if (client == null || client.State == CommunicationState.Closed)
            {
                // Create a new instance of the client ...
                var instance = new InstanceContext(instanceContext);
                // clientType must have a public constructor that takes a single InstanceContext
                // and must be castable to this client type. Otherwise Activator or the cast
                // throws. The new client is not opened here.
                returnClient = (ECServiceClient<T, TPolicyType>)Activator.CreateInstance(clientType, new Object[] { instance });
            }
            // If the client is faulted ...
            else if (client.State == CommunicationState.Faulted)
            {
                // Abort the client ...
                client.Abort();

                // Create a new instance of the client ...
                var instance = new InstanceContext(instanceContext);
                returnClient = (ECServiceClient<T, TPolicyType>)Activator.CreateInstance(clientType, new Object[] { instance });
            }
            return returnClient;
        }

        /// <summary>
        /// Closes the ECServiceClient in a safe manner.
        /// </summary>
        public void CloseChannel()
        {
            // Close on a faulted channel throws, so that state goes straight to Abort.
            if (State != CommunicationState.Faulted)
            {
                try
                {
                    // Close can throw, for example on a timeout or a communication error. Any
                    // exception falls back to Abort, so the channel is always released and nothing
                    // is thrown to the caller.
                    Close();
                }
                catch (Exception)
                {
                    Abort();
                }
            }
            else
            {
                Abort();
            }
        }

        /// <summary>
        /// Breaks all looping references by creating a new instance without loops and replacing looped references in the original instance.
        /// </summary>
        private static ICCLInstance GetProxyInstance(Dictionary<string, ICCLInstance> processedInstances, ICCLInstance instance)
        {
            // Lookups are keyed by InstanceId, so two distinct objects sharing an id collapse into
            // one proxy. The dictionary is filled in place, so the caller sees every proxy created
            // during the walk.
            if (processedInstances.ContainsKey(instance.InstanceId))
            {
                return processedInstances[instance.InstanceId] ;
            }

            // A fresh instance of the same class is built rather than reusing the original, so the
            // copy carries only the relationships rebuilt below. It keeps the original's
            // InstanceId so the dictionary lookups and later references still match it.
            ICCLInstance retval = instance.ClassDefinition.CreateInstance();
            retval.InstanceId = instance.InstanceId;

            // The copy is registered before the relationships are walked. When a relationship
            // leads back to an instance already being processed, the lookup above returns this
            // entry instead of recursing again, which is what stops a cycle. Two instances that
            // refer to each other therefore end up as two proxies that point at each other, not as
            // an endless chain.
            processedInstances[retval.InstanceId] = retval;

            foreach (ICCLRelationshipInstance relationship in instance.GetRelationshipInstances())
            {
                RelatedInstanceDirection direction = RelatedInstanceDirection.Forward;
                ICCLInstance otherSide = relationship.Source;

                // The direction is judged from this instance's side. If it is the source, the
                // other end is the target and the link is added as Backward; otherwise the other
                // end is the source and the link is added as Forward.
                if (relationship.Source.InstanceId == instance.InstanceId)
                {
                    direction = RelatedInstanceDirection.Backward;
                    otherSide = relationship.Target;
                }

                // Recursion depth grows with the longest chain of not-yet-visited related
                // instances.
                ICCLInstance proxyOtherSide = GetProxyInstance(processedInstances, otherSide);
                // The rebuilt link keeps the relationship's own InstanceId and class, so it can be
                // matched to the original relationship.
                retval.GetRelationshipInstances().Add(relationship.ClassDefinition as ICCLRelationshipClass, direction, proxyOtherSide, relationship.InstanceId);
            }

            // If the instance is itself a relationship, its Source and Target are copied from the
            // original instance as they are. They are not replaced with proxies.
            ICCLRelationshipInstance relInstance = instance as ICCLRelationshipInstance;
            if (relInstance != null)
            {
                (retval as ICCLRelationshipInstance).Source = relInstance.Source;
                (retval as ICCLRelationshipInstance).Target = relInstance.Target;
            }

            return retval;
        }

        #endregion

    }

    #endregion

    #region CollabWorks Callback Services
    
    /// <summary>
    /// Hosted as an extension. It receives multi-user hook events and forwards them to subscribed
    /// clients over their duplex callbacks.
    /// </summary>
    [ECExtension()]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class EventsService : IEventsServiceContract, IEventHookHandler
    {
        /// <summary>
        /// Holds one entry per subscribed client channel. Entries are added by Subscribe and
        /// removed by Unsubscribe, when the client's channel closes or faults, or when a relay to it
        /// fails on its channel.
        /// </summary>
        private List<IEventHookTriggerCallback> m_callbackList = new List<IEventHookTriggerCallback>();
        public EventsService() { }

        /// <summary>
        /// Called from EventsWindow.  Adds the event subscriber to the callback list.
        /// A client's callback is added only once.  If the client's channnel is closed, the callback
        /// will be removed from the callback list.
        /// </summary>
        public void Subscribe()
        {
            // The callback channel of the current caller. This is only valid inside a service
            // operation, where OperationContext.Current is set.
            IEventHookTriggerCallback callback = OperationContext.Current.GetCallbackChannel<IEventHookTriggerCallback>();
            // Contains relies on the callback proxy's equality, so a client that calls Subscribe
            // twice is stored once. The Closing and Faulted handlers are also attached only on the first
            // subscription, so they are not registered twice.
            if (!m_callbackList.Contains(callback))
            {
                m_callbackList.Add(callback);
                // The handler is hooked to the caller's incoming channel, so a client that closes
                // its connection without calling Unsubscribe is still removed from the list.
                OperationContext.Current.Channel.Closing += new EventHandler(ClientChannelClosing);
                OperationContext.Current.Channel.Faulted += new EventHandler(ClientChannelClosing);
            }
        }

        /// <summary>
        /// Called from EventsWindow.  Removes the subscriber client's callback from the callback list.
        /// </summary>
        public void Unsubscribe()
        {
            IEventHookTriggerCallback callback = OperationContext.Current.GetCallbackChannel<IEventHookTriggerCallback>();
            // Remove does nothing when the callback is absent, so unsubscribing twice, or without
            // subscribing first, is harmless.
            m_callbackList.Remove(callback);
        }

        /// <summary>
        /// The client has closed his connection.  Remove all references to the client's callback.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClientChannelClosing(object sender, EventArgs e)
        {
            // The channel that raised Closing or Faulted arrives as sender and is cast to the callback type.
            // That cast throws if the channel does not implement the callback contract.
            m_callbackList.Remove((IEventHookTriggerCallback) sender);
        }

        /// <summary>
        /// Event subscribers only handle multi-user events.
        /// </summary>
        public string[] ApplicationTypes
        {
            // A new array is returned on each call, so callers cannot change the stored set of
            // applications.
            get { return new string[] { SessionEvent.APPLICATION }; }
        }

        /// <summary>
        /// EventsWindow subscribes to multiuser events in order to update the client UI with
        /// changes that are made by other client processes.
        /// </summary>
        /// <param name="application"></param>
        /// <param name="hookCode"></param>
        /// <param name="args"></param>
        /// <param name="returnCode"></param>
        /// <returns></returns>
        public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
        {
            switch (hookCode)
            {
                // Only hookCode 2 is relayed to subscribers. Every other code is ignored but still
                // reported as handled.
                case 2:
                    // The original application, hookCode and args are passed on unchanged to every
                    // subscriber.
                    Action<IEventHookTriggerCallback> action = (IEventHookTriggerCallback callback) =>
                    {
                        try
                        {
                            callback.EventHookTrigger(application, hookCode, args);
                        }
                        catch (CommunicationException)
                        {
                            m_callbackList.Remove(callback);
                        }
                        catch (ObjectDisposedException)
                        {
                            m_callbackList.Remove(callback);
                        }
                    };
                    // Subscribers are called one at a time in the order they subscribed, over a
                    // copy of the list. A subscriber whose channel can no longer be used is
                    // removed, and the relay goes on to the callbacks after it.
                    new List<IEventHookTriggerCallback>(m_callbackList).ForEach(action);
                    break;
            }
            // True is returned for every hook code, whether or not anything was relayed.
            // returnCode is never changed.
            return true;
        }
    }

    #endregion
}
