namespace RENRALIO.EC.Presentation.Image
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using RENRALIO.Collections;
    using System.ServiceModel;
    using RENRALIO.CCLObj.Instance;
    using RENRALIO.CCLObj.Schema;
    using RENRALIO.ECSystem;
    using RENRALIO.ECSystem.ServiceModel;
    using RENRALIO.ECSystem.Repository;
    using RENRALIO.ECSystem.Session;
    using RENRALIO.ECSystem.Extensibility;

    /// <summary>
    ///	This is the implementation of ImageService interface acts as a proxy which connects to the service server via WCF
    /// </summary>  
    [ECExtension, CallbackBaseAddressBehavior(CallbackPort = 0), LocalizationBehavior]
    internal class ImageServiceProxy : ImageService, IECServiceContractCallback, IDisposable
    {
        /// <summary>
        /// A WCF channel wrapper to send service calls to the service server
        /// </summary>
        private ImageServiceWcfClient m_wcfClient;

        #region extension handling

        /// <summary>
        /// An extension hook handler to react to an application shutdown event and close the WCF channel
        /// </summary>
        [RENRALIO.ECSystem.Extensibility.ECExtension]
        private class ShutdownHandler : IEventHookHandler
        {
            /// <summary>
            /// The handler subscribes only to the application event type, so EventCallback is not
            /// called for events from other sources.
            /// </summary>
            private static string[] s_applicationTypes = new string[] { ExtensionDirectoryEvent.APPLICATION };

            /// <summary>
            /// Returns true only when the event was handled. returnCode is never written, so the
            /// caller's value passes through unchanged.
            /// </summary>
            public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
            {
                // Only hook code 1 from the application closes the channel. Any other code or
                // source returns false and leaves the link open.
                if ((application == ExtensionDirectoryEvent.APPLICATION) && (1 == hookCode))
                {
                    // This closes the channel on whatever instance the factory returns, not on an
                    // instance held by the handler. If the factory creates a fresh proxy here, its
                    // new channel is closed at once.
                    ImageServiceFactory.GetService().CloseChannel();
                    return true;
                }
                return false;
            }

            public string[] ApplicationTypes
            {
                get { return s_applicationTypes; }
            }
        }

        #endregion

        #region construction / destruction

        /// <summary>
        /// Creates a proxy instance and its WCF channel and callback interface
        /// </summary>
        public ImageServiceProxy()
            : base() 
        {
            // The instance context wraps this proxy, so callbacks from the service, such as
            // ServiceHostHasClosed, reach it. It must exist before the client is built, because
            // every client constructor takes it.
            InstanceContext callbackInstance = new InstanceContext(this);
            m_wcfClient = new ImageServiceWcfClient(callbackInstance);
        }

        #endregion


        #region ImageService interface implementation

        public override ECImage GetImage(RepositoryConnection connection, ImageKey imageKey)
        {
            // Every service call checks the channel first, because m_wcfClient may be faulted,
            // closed or set to null by CloseChannel. The same step comes first in each method
            // below; dropping it would send calls through a dead link.
            this.CheckChannelState();

            return m_wcfClient.GetImage(connection, imageKey);
        }

        public override ECImage GetImage(RepositoryConnection connection, ImageKey imageKey, IExtendedParameters extendedParameters)
        {
            this.CheckChannelState();

            return m_wcfClient.GetImage(connection, imageKey, extendedParameters);
        }

        public override ImageKey GetKeyFromClass(RepositoryConnection connection, ICCLan ccLan, System.Drawing.Size size, IExtendedParameters extendedParameters)
        {
            this.CheckChannelState();

            // The class goes over the wire as two strings, the schema full name and the class
            // name, not as the object. A null ccLan or a null Schema throws here, after the
            // channel check has already run.
            return m_wcfClient.GetKeyFromClass(connection, ccLan.Schema.FullName, ccLan.Name, size, extendedParameters);
        }

        #endregion

        /// <summary>
        /// the default policy that is implemented for the ImageService server plugin
        /// </summary>
        public override ImageServicePolicy DefaultPolicy
        {
            // The default policy is returned locally with no service call, so no channel check is
            // needed.
            get { return ImageServicePolicy.DefaultPolicy; }
        }

        /// <summary>
        /// Enumerates the ECPluginIdentifiers representing all plugins registered for the ImageService
        /// </summary>
        public override ICollection<ECPluginIdentifier> GetECPluginIdentifierCollection(ECSession session)
        {
            this.CheckChannelState();

            return m_wcfClient.GetECPluginIdentifierCollection(session);
        }

        /// <summary>
        /// Checks whether a plugin with the specified ID is registered for the ImageService
        /// </summary>
        public override bool IsProviderRegistered(string pluginID)
        {
            this.CheckChannelState();

            return m_wcfClient.IsProviderRegistered(pluginID);
        }

        /// <summary>
        /// Gets the ECPluginIdentifier representing the plugin registered for the ImageService with the specified ID 
        /// </summary>
        public override ECPluginIdentifier GetECPluginIdentifier(ECSession session, string pluginID)
        {
            this.CheckChannelState();

            return m_wcfClient.GetECPluginIdentifier(session, pluginID);
        }

        /// <summary>
        /// The policy holding the applicable policy assertions for the specified plugin 
        /// </summary>
        public override ImageServicePolicy GetProviderPolicy(string pluginID, IExtendedParameters contextData)
        {
            this.CheckChannelState();

            return m_wcfClient.GetProviderPolicy(pluginID, contextData);
        }

        /// <summary>
        /// The policy holding the applicable policy assertions for the specified plugin 
        /// </summary>
        public override ImageServicePolicy GetProviderPolicy(string pluginID, IExtendedParameters contextData, params string[] policyAssertions)
        {
            this.CheckChannelState();

            return m_wcfClient.GetProviderPolicy(pluginID, contextData, policyAssertions);
        }

        /// <summary>
        /// The policy holding the applicable policy assertions for the specified Repository 
        /// </summary>
        public override ImageServicePolicy GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters contextData)
        {
            this.CheckChannelState();

            return m_wcfClient.GetRepositoryPolicy(repositoryIdentifier, contextData);
        }

        /// <summary>
        /// The policy holding the applicable policy assertions for the specified Repository 
        /// </summary>
        public override ImageServicePolicy GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters contextData, params string[] policyAssertions)
        {
            this.CheckChannelState();

            return m_wcfClient.GetRepositoryPolicy(repositoryIdentifier, contextData, policyAssertions);
        }

        /// <summary>
        /// The policy holding the applicable policy assertions for the specified repository connection 
        /// </summary>
        public override ImageServicePolicy GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters contextData)
        {
            this.CheckChannelState();

            return m_wcfClient.GetRepositoryConnectionPolicy(repositoryConnection, contextData);
        }

        /// <summary>
        /// The policy holding the applicable policy assertions for the specified repository connection 
        /// </summary>
        public override ImageServicePolicy GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters contextData, params string[] policyAssertions)
        {
            this.CheckChannelState();

            return m_wcfClient.GetRepositoryConnectionPolicy(repositoryConnection, contextData, policyAssertions);
        }

        /// <summary>
        /// The policy holding the applicable policy assertions for instances of the specified class 
        /// </summary>
        public override ImageServicePolicy GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters contextData)
        {
            this.CheckChannelState();

            return m_wcfClient.GetClassPolicy(repositoryConnection, ccLan, contextData);
        }

        /// <summary>
        /// The policy holding the applicable policy assertions for instances of the specified class 
        /// </summary>
        public override ImageServicePolicy GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters contextData, params string[] policyAssertions)
        {
            this.CheckChannelState();

            return m_wcfClient.GetClassPolicy(repositoryConnection, ccLan, contextData, policyAssertions);
        }

        /// <summary>
        /// The policies holding the applicable policy assertions for each specified class 
        /// </summary>
        public override IDictionary<ICCLan, ImageServicePolicy> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters)
        {
            // The result maps each requested class to its own policy, fetched in one service call
            // instead of one call per class.
            this.CheckChannelState();

            return m_wcfClient.GetClassesPolicy(repositoryConnection, ccLanes, extendedParameters);
        }

        /// <summary>
        /// The policies holding the applicable policy assertions for each specified class 
        /// </summary>
        public override IDictionary<ICCLan, ImageServicePolicy> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            this.CheckChannelState();

            return m_wcfClient.GetClassesPolicy(repositoryConnection, ccLanes, extendedParameters, policyAssertions);
        }

        /// <summary>
        /// The policy holding the applicable policy assertions for the instance with the specified key
        /// </summary>
        public override ImageServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters contextData)
        {
            this.CheckChannelState();

            return m_wcfClient.GetInstancePolicy(repositoryConnection, typedKey, contextData);
        }

        /// <summary>
        /// The policy holding the applicable policy assertions for the instance with the specified key
        /// </summary>
        public override ImageServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters contextData, params string[] policyAssertions)
        {
            this.CheckChannelState();

            return m_wcfClient.GetInstancePolicy(repositoryConnection, typedKey, contextData, policyAssertions);
        }

        /// <summary>
        /// The policies holding the applicable policy assertions for each specified instance 
        /// </summary>
        public override IDictionary<ECTypedKey, ImageServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ECTypedKey> typedKeys, IExtendedParameters extendedParameters)
        {
            this.CheckChannelState();

            return m_wcfClient.GetInstancesPolicy(repositoryConnection, typedKeys, extendedParameters);
        }

        /// <summary>
        /// The policies holding the applicable policy assertions for each specified instance 
        /// </summary>
        public override IDictionary<ECTypedKey, ImageServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ECTypedKey> typedKeys, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            this.CheckChannelState();

            return m_wcfClient.GetInstancesPolicy(repositoryConnection, typedKeys, extendedParameters, policyAssertions);
        }

        /// <summary>
        /// The policy holding the applicable policy assertions for the specified instance
        /// </summary>
        public override ImageServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, IExtendedParameters contextData)
        {
            this.CheckChannelState();

            return m_wcfClient.GetInstancePolicy(repositoryConnection, instance, contextData);
        }

        /// <summary>
        /// The policy holding the applicable policy assertions for the specified instance
        /// </summary>
        public override ImageServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, IExtendedParameters contextData, params string[] policyAssertions)
        {
            this.CheckChannelState();

            return m_wcfClient.GetInstancePolicy(repositoryConnection, instance, contextData, policyAssertions);
        }

        /// <summary>
        /// The policies holding the applicable policy assertions for each specified instance 
        /// </summary>
        public override IDictionary<ICCLInstance, ImageServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters)
        {
            this.CheckChannelState();

            return m_wcfClient.GetInstancesPolicy(repositoryConnection, instances, extendedParameters);
        }

        /// <summary>
        /// The policies holding the applicable policy assertions for each specified instance 
        /// </summary>
        public override IDictionary<ICCLInstance, ImageServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            this.CheckChannelState();

            return m_wcfClient.GetInstancesPolicy(repositoryConnection, instances, extendedParameters, policyAssertions);
        }

        /// <summary>
        /// Gets all classes from the specified schemas on the specified repository connection that support all specified policy assertions
        /// </summary>
        public override IEnumerable<ICCLan> GetClassesSupportingPolicyAssertions(RepositoryConnection repositoryConnection, ICollection<ICCFWork> schemas, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            this.CheckChannelState();

            return m_wcfClient.GetClassesSupportingPolicyAssertions(repositoryConnection, schemas, extendedParameters, policyAssertions);
        }

        #region IECServiceContractCallback implementation

        /// <summary>
        /// Closes the WCF channel in case the host has been closed
        /// </summary>
        public void ServiceHostHasClosed()
        {
            // The service calls this when its host closes. The local channel is then released, and
            // the next call goes through the channel check again.
            this.CloseChannel();
        }

        #endregion

        #region WCF channel handling

        /// <summary>
        /// Creates a new channel in case the passed channel has faulted or has closed
        /// </summary>
        private void CheckChannelState()
        {
            // The check may return a different client object, so the result must be stored back in
            // the field. Otherwise a faulted client would stay in use. Passing this as the
            // callback target keeps callbacks on any new channel routed to this proxy.
            m_wcfClient = (ImageServiceWcfClient)ECServiceClient<IImageServiceContract, ImageServicePolicy>.CheckChannelState(m_wcfClient, typeof(ImageServiceWcfClient), this);
        }

        /// <summary>
        /// Closes the WCF channel
        /// </summary>
        public override void CloseChannel()
        {
            // The null guard makes repeated closes harmless, whether they come from the shutdown
            // hook, the host-closed callback or direct calls.
            if (null != m_wcfClient)
            {
                m_wcfClient.CloseChannel();
                // After clearing the field, a later service call hands a null client to the
                // channel check.
                m_wcfClient = null;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            // The client is the only resource released, so finalization is skipped once Dispose
            // has run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released, because the client is a managed object that
        /// may already be finalized.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The field is null after CloseChannel, so Dispose after a close does nothing.
                if (null != m_wcfClient)
                {
                    ((IDisposable)m_wcfClient).Dispose();
                }
            }
        }

        #endregion

        #region nested type ImageServiceWcfClient

        /// <summary>
        /// A strongly typed wrapper for the WCF channel to encapsulate and handle exceptions during the WCF service call
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private class ImageServiceWcfClient : RENRALIO.ECSystem.ServiceModel.ECServiceClient<IImageServiceContract, ImageServicePolicy>, IImageServiceContract
        {
            /// <summary>
            /// Every constructor takes an instance context because the contract has a callback
            /// side. Only this one is called in the code shown.
            /// </summary>
            public ImageServiceWcfClient(InstanceContext callbackInstance)
                : base(callbackInstance)
            {
            }

            public ImageServiceWcfClient(InstanceContext callbackInstance, string endpointConfigurationName)
                : base(callbackInstance, endpointConfigurationName)
            {
            }

            public ImageServiceWcfClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress)
                : base(callbackInstance, endpointConfigurationName, remoteAddress)
            {
            }

            public ImageServiceWcfClient(InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
                : base(callbackInstance, endpointConfigurationName, remoteAddress)
            {
            }

            public ImageServiceWcfClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
                : base(callbackInstance, binding, remoteAddress)
            {
            }

            /// <summary>
            /// Only these three members are written out here. The policy calls that the proxy makes
            /// on this client come from the base class.
            /// </summary>
            public ECImage GetImage(RepositoryConnection connection, ImageKey imageKey)
            {
                // Each call goes to the channel directly. Only CommunicationException is
                // translated; TimeoutException and other exceptions reach the caller unchanged.
                try
                {
                    return this.Channel.GetImage(connection, imageKey);
                }
                catch (System.ServiceModel.CommunicationException exception)
                {
                    // FaultException derives from CommunicationException, so faults returned by
                    // the service are wrapped the same way as transport failures. The original
                    // exception is kept as the inner exception, and the throwing policy decides
                    // which exception is actually thrown.
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.EnvironmentalException(exception.Message, exception));
                }
            }

            public ECImage GetImage(RepositoryConnection connection, ImageKey imageKey, IExtendedParameters extendedParameters)
            {
                try
                {
                    return this.Channel.GetImage(connection, imageKey, extendedParameters);
                }
                catch (System.ServiceModel.CommunicationException exception)
                {
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.EnvironmentalException(exception.Message, exception));
                }
            }

            /// <summary>
            /// The parameters match the contract operation, which takes names rather than the class
            /// object. The proxy splits ICCLan into the schema and class names before calling.
            /// </summary>
            public ImageKey GetKeyFromClass(RepositoryConnection connection, string schemaName, string className, System.Drawing.Size size, IExtendedParameters extendedParameters)
            {
                try
                {
                    return this.Channel.GetKeyFromClass(connection, schemaName, className, size, extendedParameters);
                }
                catch (System.ServiceModel.CommunicationException exception)
                {
                    throw RENRALIO.Exceptions.ThrowingPolicy.Apply(new RENRALIO.Exceptions.EnvironmentalException(exception.Message, exception));
                }
            }
        }

        #endregion
    }
}
