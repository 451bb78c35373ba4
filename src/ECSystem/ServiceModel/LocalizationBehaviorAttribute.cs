using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// Installs the <see cref="LocalizationMessageInspector"/>, which carries the caller's cultures
    /// to the service: on a service class it inspects the incoming requests of every endpoint, and
    /// on the callback class of a duplex client it inspects the outgoing requests.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LocalizationBehaviorAttribute : Attribute, IServiceBehavior, IEndpointBehavior
    {
        #region IServiceBehavior Members

        /// <summary>
        /// Empty implementation
        /// </summary>
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        /// <summary>
        /// Adds the inspector to every endpoint of the host.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase item in serviceHostBase.ChannelDispatchers)
            {
                foreach (EndpointDispatcher endpointDispatcher in ((ChannelDispatcher)item).Endpoints)
                {
                    endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new LocalizationMessageInspector());
                }
            }
        }

        /// <summary>
        /// Empty implementation
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

        #endregion

        #region IEndpointBehavior Members

        /// <summary>
        /// Empty implementation
        /// </summary>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        /// <summary>
        /// Adds the inspector to the client.
        /// </summary>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(new LocalizationMessageInspector());
        }

        /// <summary>
        /// Empty implementation
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

        /// <summary>
        /// Empty implementation
        /// </summary>
        public void Validate(ServiceEndpoint endpoint) { }

        #endregion
    }
}
