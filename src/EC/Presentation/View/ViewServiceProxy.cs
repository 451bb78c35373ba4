#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;

using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;

using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

#endregion Using Directives

namespace RENRALIO.EC.Presentation.View
{
    //============================================================

    [ECExtension()]
    [CallbackBaseAddressBehavior(CallbackPort = 0)]
    [LocalizationBehavior()]
    internal class ViewServiceProxy : ViewService, IECServiceContractCallback, IDisposable
    {
        #region Nested Helper Classes

        /// <summary>
        /// Class that listens for the event that the View Service should be shut down.
        /// </summary>
        [ECExtension()]
        private class ShutdownHandler : IEventHookHandler
        {
            #region Construction

            #endregion Construction

            #region Interface IEventHookHandler

            /// <summary>
            /// Handles the received event.
            /// </summary>
            /// <param name="application">The type of ECSystem application on which the event occurred.</param>
            /// <param name="hookCode">The code denoting the type of event that has occurred.</param>
            /// <param name="args">Any additional arguments that the originator desired to be passed to the handler.</param>
            /// <param name="returnCode">A place for the handler to set a return code.</param>
            /// <returns>Should return true if the event was handled.</returns>
            public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
            {
                // Only one event is acted on. The application must equal
                // ExtensionDirectoryEvent.APPLICATION and the hook code must be exactly 1. The
                // channel closed belongs to whatever ViewServiceFactory.GetService() returns,
                // since this handler holds no proxy of its own.
                if (application == ExtensionDirectoryEvent.APPLICATION && 1 == hookCode)
                {
                    // note: We need to close the channel that the service is using.
                    ViewServiceFactory.GetService().CloseChannel();
                    // Returning true reports the event as handled. returnCode is left untouched on
                    // both paths.
                    return true;
                }

                // Any other application or hook code leaves the channel open and reports the event
                // as not handled.
                return false;
            }

            /// <summary>
            /// Return the collection of valid application identifiers.
            /// </summary>
            public string[] ApplicationTypes
            {
                // This list must stay in step with the application test in EventCallback. An
                // application listed here but not tested there would be delivered and then
                // ignored.
                get { return s_applicationTypes; }
            }

            #endregion Interface IEventHookHandler

            #region Private Data
            /// <summary>
            /// Defines the types of applications that we support.
            /// </summary>
            private static string[] s_applicationTypes = new[] { ExtensionDirectoryEvent.APPLICATION };
            #endregion Private Data
        }

        /// <summary>
        /// The client-side WCF client proxy.
        /// </summary>
        [DebuggerStepThrough()]
        private class ViewServiceWcfClient : ECServiceClient<IViewServiceContract, ViewServicePolicy>, IViewServiceContract
        {
            #region Construction

            /// <summary>
            /// Initializes a new instance of the <see cref="ViewServiceWcfClient"/> class.
            /// </summary>
            /// <param name="callbackInstance"></param>
            public ViewServiceWcfClient(InstanceContext callbackInstance) : base(callbackInstance) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="ViewServiceWcfClient"/> class.
            /// </summary>
            /// <param name="callbackInstance"></param>
            /// <param name="endpointConfigurationName"></param>
            public ViewServiceWcfClient(InstanceContext callbackInstance, string endpointConfigurationName) : base(callbackInstance, endpointConfigurationName) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="ViewServiceWcfClient"/> class.
            /// </summary>
            /// <param name="callbackInstance"></param>
            /// <param name="endpointConfigurationName"></param>
            /// <param name="remoteAddress"></param>
            public ViewServiceWcfClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }

            /// <summary>
            ///  Initializes a new instance of the <see cref="ViewServiceWcfClient"/> class.
            /// </summary>
            /// <param name="callbackInstance"></param>
            /// <param name="endpointConfigurationName"></param>
            /// <param name="remoteAddress"></param>
            public ViewServiceWcfClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress) : base(callbackInstance, endpointConfigurationName, remoteAddress) { }

            /// <summary>
            /// Initializes a new instance of the <see cref="ViewServiceWcfClient"/> class.
            /// </summary>
            /// <param name="callbackInstance"></param>
            /// <param name="binding"></param>
            /// <param name="remoteAddress"></param>
            public ViewServiceWcfClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress)
            { }
            #endregion Construction

            #region Interface IViewServiceContract

            /// <summary>
            /// Gets the root view.
            /// </summary>
            /// <param name="session">The ECSession.</param>
            /// <param name="requiredFields">Each element defines a field name that must be provided by an implementation.</param>
            /// <param name="preferredDisplayType"></param>
            /// <param name="extendedParameters">Extended support for other named parameters.</param>
            /// <returns>The resulting view.</returns>
            /// <exception cref="EnvironmentalException">Thrown if communication with the service fails.</exception>
            public ECView GetRootView(ECSession session, string[] requiredFields, string preferredDisplayType, IExtendedParameters extendedParameters)
            {
                // Only CommunicationException is translated. Every other exception passes through
                // unchanged. This includes System.TimeoutException, which WCF raises for timed-out
                // calls and which does not derive from CommunicationException.
                try
                {
                    return Channel.GetRootView(session, requiredFields, preferredDisplayType, extendedParameters);
                }
                catch (CommunicationException e)
                {
                    // The original exception is kept as the inner exception and its message is
                    // reused. The exception actually thrown is whatever ThrowingPolicy.Apply
                    // returns for the wrapped one.
                    throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
                }
            }

            /// <summary>
            /// Gets the view.
            /// </summary>
            /// <param name="connection">The repository connection used to define the set of instances for which a view should be constructed.</param>
            /// <param name="selectionControl">An object that defines what information should be included in the view.</param>
            /// <param name="requiredFields">Each element defines a field name that must be provided by an implementation.</param>
            /// <param name="preferredDisplayType">Defines if a specific field should be preferred from the view provider.</param>
            /// <param name="extendedParameters">Extended support for other named parameters.</param>
            /// <returns>The resulting view.</returns>
            /// <exception cref="EnvironmentalException">Thrown if communication with the service fails.</exception>
            public ECView GetView(RepositoryConnection connection, IAUISelectionControl selectionControl, string[] requiredFields, string preferredDisplayType, IExtendedParameters extendedParameters)
            {
                try
                {
                    // The connection context is opened before the channel call and disposed when
                    // the call returns or throws, so it has already ended by the time the catch
                    // block runs. Moving the call outside the using block would run it outside
                    // that context.
                    using (new RepositoryConnectionContext(connection))
                    {
                        return Channel.GetView(connection, selectionControl, requiredFields, preferredDisplayType, extendedParameters);
                    }
                }
                catch (CommunicationException e)
                {
                    throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
                }
            }

            #endregion Interface IViewServiceContract
        }

        #endregion Nested Helper Classes

        #region Construction

        public ViewServiceProxy()
        {
            // Wrapping this proxy in the InstanceContext makes it the callback target for the
            // service. That is how ServiceHostHasClosed reaches this instance.
            InstanceContext context = new InstanceContext(this);
            // The client is created up front, but CheckChannelState may later replace it. No other
            // code should keep its own reference to this instance.
            m_wcfClient = new ViewServiceWcfClient(context);
        }

        #endregion Construction

#region Instance Data

        // The WCF client proxy in use.
        ViewServiceWcfClient m_wcfClient;

        #endregion Instance Data

        #region Overrides of ViewService

        /// <summary>
        /// Gets the root view.
        /// </summary>
        /// <param name="session">The ECSession.</param>
        /// <param name="requiredFields">Each element defines a field name that must be provided by an implementation.</param>
        /// <param name="preferredDisplayType">Defines if a specific field should be preferred from the view provider.</param>
        /// <param name="extendedParameters">Extended support for other named parameters.</param>
        /// <returns>The resulting view.</returns>
        public override ECView GetRootView(ECSession session, string[] requiredFields, string preferredDisplayType, IExtendedParameters extendedParameters)
        {
            // Every forwarded call runs CheckChannelState first. CloseChannel sets m_wcfClient to
            // null after a shutdown event or a ServiceHostHasClosed callback, so calling through
            // the field without the check could reach null or a closed client.
            CheckChannelState();

            // The field is read only after the check, because the check may have replaced the
            // client instance.
            return m_wcfClient.GetRootView(session, requiredFields, preferredDisplayType, extendedParameters);
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <param name="connection">The repository connection used to define the set of instances for which a view should be constructed.</param>
        /// <param name="selectionControl">An object that defines what information should be included in the view.</param>
        /// <param name="requiredFields">Each element defines a field name that must be provided by an implementation.</param>
        /// <param name="preferredDisplayType">Defines if a specific field should be preferred from the view provider.</param>
        /// <param name="extendedParameters">Extended support for other named parameters.</param>
        /// <returns>The resulting view.</returns>
        public override ECView GetView(RepositoryConnection connection, IAUISelectionControl selectionControl, string[] requiredFields, string preferredDisplayType, IExtendedParameters extendedParameters)
        {
            // The precondition is the same as for GetRootView. The RepositoryConnectionContext
            // scope is set up inside the WCF client, not here.
            CheckChannelState();

            return m_wcfClient.GetView(connection, selectionControl, requiredFields, preferredDisplayType, extendedParameters);
        }

        /// <summary>
        /// Gets the policy definition that reflects the default implementation policy of the service provided by this ECServiceClient.
        /// </summary>
        public override ViewServicePolicy DefaultPolicy
        {
            // This is answered locally from ViewServicePolicy.DefaultPolicy, so it needs no
            // channel check and still works after CloseChannel.
            get { return ViewServicePolicy.DefaultPolicy; }
        }

        /// <summary>
        /// Gets the collection of plugin identifiers associated with plugins that are supporting this service.
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public override ICollection<ECPluginIdentifier> GetECPluginIdentifierCollection(ECSession session)
        {
            // This call and the policy calls below are not defined on ViewServiceWcfClient. The
            // CommunicationException translation written there does not wrap them; whatever the
            // base client does applies instead.
            CheckChannelState();

            return m_wcfClient.GetECPluginIdentifierCollection(session);
        }

        /// <summary>
        /// Identifies if a provider exists for the specified plugin.
        /// </summary>
        /// <param name="pluginID">The identifier of the plugin to check.</param>
        /// <returns>True if a provider exists for the specified plugin.</returns>
        public override bool IsProviderRegistered(string pluginID)
        {
            // Unlike the identifier lookups, this check takes no session. pluginID is forwarded as
            // given, including null or empty values.
            CheckChannelState();

            return m_wcfClient.IsProviderRegistered(pluginID);
        }

        /// <summary>
        /// Gets an identifier object that defines a particular plugin and also contains all identification and capability information.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="pluginID">The plugin identifier key whose full identifier is required.</param>
        /// <returns>The requested plugin identifier if it is registered.</returns>
        public override ECPluginIdentifier GetECPluginIdentifier(ECSession session, string pluginID)
        {
            CheckChannelState();

            return m_wcfClient.GetECPluginIdentifier(session, pluginID);
        }

        /// <summary>
        /// Gets the implementation policy of the specified request processor instance.
        /// </summary>
        /// <param name="pluginID">The identifier of the plugin for which the policy is requested.</param>
        /// <param name="contextData">Extended support for other named parameters.</param>
        /// <returns>The implementation policy.</returns>
        public override ViewServicePolicy GetProviderPolicy(string pluginID, IExtendedParameters contextData)
        {
            CheckChannelState();
            return m_wcfClient.GetProviderPolicy(pluginID, contextData);
        }

        /// <summary>
        /// Gets the implementation policy of the specified request processor instance.
        /// </summary>
        /// <param name="pluginID">The identifier of the plugin for which the policy is requested.</param>
        /// <param name="contextData">Extended support for other named parameters.</param>
        /// <param name="policyAssertions">Policy assertions that specify particular behaviors that the requested policy must support.</param>
        /// <returns>The implementation policy.</returns>
        public override ViewServicePolicy GetProviderPolicy(string pluginID, IExtendedParameters contextData,params string[] policyAssertions)
        {
            CheckChannelState();
            // When no assertion arguments are given, policyAssertions arrives as an empty array.
            // An explicit null is forwarded as null.
            return m_wcfClient.GetProviderPolicy(pluginID, contextData, policyAssertions);
        }

        /// <summary>
        /// Retrieves the service policy for a provider selected to support the specified repository identifier.
        /// </summary>
        ///<param name="repositoryIdentifier">The repository identifier.</param>
        /// <param name="contextData">Extended support for other named parameters.</param>
        /// <returns>The policy.</returns>
        public override ViewServicePolicy GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters contextData)
        {
            // All repository, class and instance policy calls follow the same order: channel check
            // first, then a direct forward with every argument unchanged. None of them inspects or
            // keeps the returned policy.
            CheckChannelState();

            return m_wcfClient.GetRepositoryPolicy(repositoryIdentifier, contextData);
        }

        /// <summary>
        /// Retrieves the service policy for a provider selected to support the specified repository identifier and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryIdentifier">The repository identifier.</param>
        /// <param name="contextData">Extended support for other named parameters.</param>
        /// <param name="policyAssertions">Policy assertions that specify particular behaviors that the requested policy must support.</param>
        /// <returns>The policy if the requested provider supports all of the assertions otherwise null.</returns>
        public override ViewServicePolicy GetRepositoryPolicy(RepositoryIdentifier repositoryIdentifier, IExtendedParameters contextData, params string[] policyAssertions)
        {
            CheckChannelState();

            return m_wcfClient.GetRepositoryPolicy(repositoryIdentifier, contextData, policyAssertions);
        }

        /// <summary>
        /// Retrieves the service policy for a provider selected to support the specified repository connection.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection.</param>
        /// <param name="contextData">Extended support for other named parameters.</param>
        /// <returns>The policy.</returns>
        public override ViewServicePolicy GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters contextData)
        {
            CheckChannelState();

            return m_wcfClient.GetRepositoryConnectionPolicy(repositoryConnection, contextData);
        }

        /// <summary>
        /// Retrieves the service policy for a provider selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection.</param>
        /// <param name="contextData">Extended support for other named parameters.</param>
        /// <param name="policyAssertions">Policy assertions that specify particular behaviors that the requested policy must support.</param>
        /// <returns>The policy if the requested provider supports all of the assertions otherwise null.</returns>
        public override ViewServicePolicy GetRepositoryConnectionPolicy(RepositoryConnection repositoryConnection, IExtendedParameters contextData, params string[] policyAssertions)
        {
            CheckChannelState();

            return m_wcfClient.GetRepositoryConnectionPolicy(repositoryConnection, contextData, policyAssertions);
        }

        /// <summary>
        /// Retrieves the capabilities of a provider selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection"></param>
        /// <param name="ccLan"></param>
        /// <param name="contextData"></param>
        /// <returns></returns>
        public override ViewServicePolicy GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters contextData)
        {
            CheckChannelState();

            return m_wcfClient.GetClassPolicy(repositoryConnection, ccLan, contextData);
        }

        /// <summary>
        /// Retrieves the capabilities of a provider selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection"></param>
        /// <param name="ccLan"></param>
        /// <param name="contextData">Extended support for other named parameters.</param>
        /// <param name="policyAssertions">Policy assertions that specify particular behaviors that the requested policy must support.</param>
        /// <returns></returns>
        public override ViewServicePolicy GetClassPolicy(RepositoryConnection repositoryConnection, ICCLan ccLan, IExtendedParameters contextData,params string[] policyAssertions)
        {
            CheckChannelState();

            return m_wcfClient.GetClassPolicy(repositoryConnection, ccLan, contextData, policyAssertions);
        }

        /// <summary>
        /// Retrieves the capabilities of a provider selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection"></param>
        /// <param name="ccLanes"></param>
        /// <param name="extendedParameters">Extended support for other named parameters.</param>
        /// <returns></returns>
        public override IDictionary<ICCLan, ViewServicePolicy> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters)
        {
            CheckChannelState();

            return m_wcfClient.GetClassesPolicy(repositoryConnection, ccLanes, extendedParameters);
        }

        /// <summary>
        /// Retrieves the capabilities of a provider(s) selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection"></param>
        /// <param name="ccLanes"></param>
        /// <param name="extendedParameters">Extended support for other named parameters.</param>
        /// <param name="policyAssertions">Policy assertions that specify particular behaviors that the requested policy must support.</param>
        /// <returns></returns>
        public override IDictionary<ICCLan, ViewServicePolicy> GetClassesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLan> ccLanes, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            CheckChannelState();

            return m_wcfClient.GetClassesPolicy(repositoryConnection, ccLanes, extendedParameters, policyAssertions);
        }

        /// <summary>
        /// Retrieves the capabilities of a provider selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection"></param>
        /// <param name="typedKey"></param>
        /// <param name="contextData"></param>
        /// <returns></returns>
        public override ViewServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters contextData)
        {
            // A literal null for typedKey is ambiguous between this overload and the ICCLInstance
            // one, so a caller must cast it to pick one.
            CheckChannelState();

            return m_wcfClient.GetInstancePolicy(repositoryConnection, typedKey, contextData);
        }

        /// <summary>
        /// Retrieves the capabilities of a provider selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection"></param>
        /// <param name="typedKey"></param>
        /// <param name="contextData"></param>
        /// <param name="policyAssertions">Policy assertions that specify particular behaviors that the requested policy must support.</param>
        /// <returns></returns>
        public override ViewServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ECTypedKey typedKey, IExtendedParameters contextData,params string[] policyAssertions)
        {
            CheckChannelState();

            return m_wcfClient.GetInstancePolicy(repositoryConnection, typedKey, contextData, policyAssertions);
        }

        /// <summary>
        /// Retrieves the capabilities of a provider selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection"></param>
        /// <param name="typedKeys"></param>
        /// <param name="extendedParameters">Extended support for other named parameters.</param>
        /// <returns></returns>
        public override IDictionary<ECTypedKey, ViewServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ECTypedKey> typedKeys, IExtendedParameters extendedParameters)
        {
            // Overloads are chosen by the collection's element type, ECTypedKey here and
            // ICCLInstance below. A collection typed with any other element type binds to neither.
            CheckChannelState();

            return m_wcfClient.GetInstancesPolicy(repositoryConnection, typedKeys, extendedParameters);
        }

        /// <summary>
        /// Retrieves the capabilities of a provider selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection"></param>
        /// <param name="typedKeys"></param>
        /// <param name="extendedParameters">Extended support for other named parameters.</param>
        /// <param name="policyAssertions">Policy assertions that specify particular behaviors that the requested policy must support.</param>
        /// <returns></returns>
        public override IDictionary<ECTypedKey, ViewServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ECTypedKey> typedKeys, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            CheckChannelState();

            return m_wcfClient.GetInstancesPolicy(repositoryConnection, typedKeys, extendedParameters, policyAssertions);
        }

        /// <summary>
        /// Retrieves the capabilities of a provider selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection"></param>
        /// <param name="instance"></param>
        /// <param name="contextData"></param>
        /// <returns></returns>
        public override ViewServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, IExtendedParameters contextData)
        {
            CheckChannelState();

            return m_wcfClient.GetInstancePolicy(repositoryConnection, instance, contextData);
        }

        /// <summary>
        /// Retrieves the capabilities of a provider selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection"></param>
        /// <param name="instance"></param>
        /// <param name="contextData"></param>
        /// <param name="policyAssertions">Policy assertions that specify particular behaviors that the requested policy must support.</param>
        /// <returns></returns>
        public override ViewServicePolicy GetInstancePolicy(RepositoryConnection repositoryConnection, ICCLInstance instance, IExtendedParameters contextData,params string[] policyAssertions)
        {
            CheckChannelState();

            return m_wcfClient.GetInstancePolicy(repositoryConnection, instance, contextData, policyAssertions);
        }

        /// <summary>
        /// Retrieves the capabilities of a provider(s) selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection"></param>
        /// <param name="instances"></param>
        /// <param name="extendedParameters">Extended support for other named parameters.</param>
        /// <returns></returns>
        public override IDictionary<ICCLInstance, ViewServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters)
        {
            CheckChannelState();

            return m_wcfClient.GetInstancesPolicy(repositoryConnection, instances, extendedParameters);
        }

        /// <summary>
        /// Retrieves the capabilities of a provider(s) selected to support the specified repository connection and having the requested policy assertions.
        /// </summary>
        /// <param name="repositoryConnection"></param>
        /// <param name="instances"></param>
        /// <param name="extendedParameters">Extended support for other named parameters.</param>
        /// <param name="policyAssertions">Policy assertions that specify particular behaviors that the requested policy must support.</param>
        /// <returns></returns>
        public override IDictionary<ICCLInstance, ViewServicePolicy> GetInstancesPolicy(RepositoryConnection repositoryConnection, ICollection<ICCLInstance> instances, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            CheckChannelState();

            return m_wcfClient.GetInstancesPolicy(repositoryConnection, instances, extendedParameters, policyAssertions);
        }

        /// <summary>
        /// Retrieves the classes supported by the indicated repository connection that support the indicated policy assertions.
        /// </summary>
        /// <param name="repositoryConnection">The repository connection to use.</param>
        /// <param name="schemas">Optional collection of schemas to limit the search to.</param>
        /// <param name="extendedParameters">Extended support for other named parameters.</param>
        /// <param name="policyAssertions">Policy assertions that specify particular behaviors that the requested policy must support.</param>
        /// <returns>The qualifying classes.</returns>
        public override IEnumerable<ICCLan> GetClassesSupportingPolicyAssertions(RepositoryConnection repositoryConnection, ICollection<ICCFWork> schemas, IExtendedParameters extendedParameters, params string[] policyAssertions)
        {
            // schemas is forwarded exactly as given, null included, and so is the assertion array.
            CheckChannelState();

            return m_wcfClient.GetClassesSupportingPolicyAssertions(repositoryConnection, schemas, extendedParameters, policyAssertions);
        }

        #endregion Overrides of ViewService

        #region Interface IECServiceCallback

        /// <summary>
        /// Called to notify this client that the service host has released the session we have been using.
        /// Client implementations must respond by immediately releasing our connection.
        /// </summary>
        public void ServiceHostHasClosed()
        {
            // Closing here only clears this proxy's client. The next forwarded call goes through
            // CheckChannelState rather than failing on the released session.
            CloseChannel();
        }

        #endregion Interface IECServiceCallback

        #region Helper Methods

        /// <summary>
        /// Checks the state of the channel and recreates it if needed.
        /// </summary>
        private void CheckChannelState()
        {
            // The base overload returns the client to use from now on, and it must be written back
            // to the field, because it may not be the instance passed in. The cast requires that
            // object to be a ViewServiceWcfClient; anything else raises InvalidCastException here.
            m_wcfClient = (ViewServiceWcfClient)ECServiceClient<IViewServiceContract, ViewServicePolicy>.CheckChannelState(m_wcfClient, typeof(ViewServiceWcfClient), this);
        }

        #endregion Helper Methods
        #region Overrides of ECServiceClient

        /// <summary>
        /// Immediately release the channel in use by this object.
        /// The client proxy will throw an exception if it is accessed after this method is called.
        /// </summary>
        public override void CloseChannel()
        {
            // The null check makes repeated calls harmless: a second CloseChannel, or one after
            // ServiceHostHasClosed, does nothing.
            if (m_wcfClient != null)
            {
                m_wcfClient.CloseChannel();
                // Clearing the field marks the channel as gone. The next forwarded call then hands
                // CheckChannelState a null client, and Dispose skips it.
                m_wcfClient = null;
            }
        }

        #endregion Overrides of ECServiceClient

        #region Implementation of IDisposable
        /// <summary>
        /// Releases all resources held by this instance.
        /// </summary>
        public void Dispose()
        {
            // Dispose of server objects, release any held references.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of all held managed resources if <paramref name="disposing"/> is true.
        /// </summary>
        /// <param name="disposing"></param>
        /// <remarks>
        /// If <paramref name="disposing"/> is false then only unmanaged resources should be released, as
        /// the managed resources may be invalid and unreleasable.
        /// Take care in overriden methods to not assume that a non- disposing situation should have a
        /// null value, avoid any (direct or indirect) reference to a member object that can be null.
        /// If a <c>ManagedPointer</c> class is used internally for an unmanaged resource then its member
        /// will be null on a non- disposing call and non- null on an actual dispose.
        /// </remarks>
        protected void Dispose(bool disposing)
        {
            // With disposing false nothing is released. The WCF client is a managed object and is
            // not touched on that path.
            if (disposing)
            {
                // The field is null after CloseChannel, and then there is nothing left to dispose.
                // Dispose does not clear the field, so a second Dispose reaches the same client
                // again.
                if (m_wcfClient != null)
                {
                    ((IDisposable)m_wcfClient).Dispose();
                }
            }
        }
        #endregion
    }
}
