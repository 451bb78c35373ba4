using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// Keeps the callback channels of a service's clients so that the clients can be told when the
    /// host closes: adds the <see cref="ClientCallbackStorage"/> extension to the host and registers
    /// the callback channel of each client that calls the service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ChannelInitializerBehaviorAttribute : Attribute, IServiceBehavior
    {
        #region IServiceBehavior Members

        /// <summary>
        /// Empty implementation
        /// </summary>
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        /// <summary>
        /// Adds the callback storage to the host and the registering inspector to every endpoint.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            ClientCallbackStorage storage = serviceHostBase.Extensions.Find<ClientCallbackStorage>();
            if (storage == null)
            {
                storage = new ClientCallbackStorage();
                serviceHostBase.Extensions.Add(storage);
            }

            CallbackRegistrationInspector inspector = new CallbackRegistrationInspector(storage);
            foreach (ChannelDispatcherBase item in serviceHostBase.ChannelDispatchers)
            {
                foreach (EndpointDispatcher endpointDispatcher in ((ChannelDispatcher)item).Endpoints)
                {
                    endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);
                }
            }
        }

        /// <summary>
        /// Empty implementation
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

        #endregion

        /// <summary>
        /// Registers the callback channel of the client of each request in the storage, once per
        /// client session, and removes it when the channel closes or faults.
        /// </summary>
        private class CallbackRegistrationInspector : IDispatchMessageInspector
        {
            private ClientCallbackStorage m_storage;
            private HashSet<object> m_registered = new HashSet<object>();

            public CallbackRegistrationInspector(ClientCallbackStorage storage)
            {
                m_storage = storage;
            }

            public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
            {
                // Only the channels of duplex contracts with an ECService callback are kept.
                IECServiceContractCallback callback = OperationContext.Current.GetCallbackChannel<object>() as IECServiceContractCallback;
                if (callback == null)
                {
                    return null;
                }

                // A client is known by its session, since a runtime may hand out a new callback proxy
                // for each request of the same session.
                object client = (object)OperationContext.Current.SessionId ?? callback;
                lock (m_registered)
                {
                    if (!m_registered.Add(client))
                    {
                        return null;
                    }
                }

                m_storage.AddClientCallback(callback);

                EventHandler remove = delegate(object sender, EventArgs e)
                {
                    m_storage.RemoveClientCallback(callback);
                    lock (m_registered)
                    {
                        m_registered.Remove(client);
                    }
                };
                ICommunicationObject communicationObject = (ICommunicationObject)callback;
                communicationObject.Closed += remove;
                communicationObject.Faulted += remove;

                return null;
            }

            public void BeforeSendReply(ref Message reply, object correlationState)
            {
            }
        }
    }
}
