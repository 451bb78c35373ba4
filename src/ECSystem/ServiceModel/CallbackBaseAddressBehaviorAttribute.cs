using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// Chooses the port for the client callback listener on a WSDualHttpBinding endpoint.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CallbackBaseAddressBehaviorAttribute : System.Attribute, IEndpointBehavior
    {
        /// <summary>
        /// Cached for the whole process. After the first search, every FindPort call returns the
        /// same port.
        /// </summary>
        private static int m_foundPort = -1;

        /// <summary>
        /// 80 means the binding is left untouched, and 0 means a free port is searched for.
        /// </summary>
        private int m_callbackPort = 80;

        public int CallbackPort
        {
            get { return m_callbackPort; }
            set { m_callbackPort = value; }
        }

        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            // Nothing to do so get outta here
            if (80 == CallbackPort)
                return;

            lock (typeof(CallbackBaseAddressBehaviorAttribute))
            {
                // Several proxies may edit the ClientBaseAddress, so the port check and the
                // address update happen under one lock.

                Uri clientBase = null;

                // Get the client base address.  For WSDualHttpBinding this is a single easy property to check
                WSDualHttpBinding duBind = endpoint.Binding as WSDualHttpBinding;
                if (duBind != null)
                {
                    clientBase = duBind.ClientBaseAddress;
                }

                // Check if we are bound and listening on the port specified in the config file
                if (null != clientBase)
                {
                    try
                    {
                        // Check the callbackport first to see if we are bound to what the config file tells us
                        IPEndPoint ipEndPt = new IPEndPoint(IPAddress.Any, clientBase.Port);
                        // The test bind on all IPv4 interfaces is released at once, so the port is
                        // free again for the callback listener but not reserved.
                        using (Socket Bind = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                            Bind.Bind(ipEndPt);

                        // If we get this far then we are free on the port we picked so return it
                        CallbackPort = clientBase.Port;
                    }
                    catch
                    {
                        // Override the baseaddress first so that we cant mix setting the port with setting the baseAddress from the config
                        CallbackPort = FindPort();
                        // duBind is non-null here because clientBase is only ever read from it.
                        Logger.Instance.warning("Client failed to bind to clientBaseAddress specified in config file ({0}) for service {1}. Using port {2} instead",
                            duBind.ClientBaseAddress, endpoint.Contract.Name, CallbackPort);
                    }
                }
                else
                {
                    // Without a configured client base address, only 0 triggers a search, and any
                    // other value is used as given.
                    if (0 == CallbackPort)
                        CallbackPort = FindPort();
                }

                if (duBind != null)
                {
                    if (null != clientBase)
                    {
                        // Keep the host name but replace the port number
                        duBind.ClientBaseAddress = new Uri("http://" + clientBase.Host + ":" + CallbackPort + clientBase.PathAndQuery);
                    }
                    else
                    {
                        // Otherwise set it to the ip that we just got
                        duBind.ClientBaseAddress = new Uri("http://localhost:" + CallbackPort + "/");
                    }
                }
            }
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
        public void Validate(ServiceEndpoint endpoint) { }
        #endregion

        #region Other

        internal static int FindPort()
        {
            // Later calls skip the probe and return the cached port even if another process has
            // since taken it.
            if (m_foundPort != -1)
                return m_foundPort;

            // Let the system pick a free port
            IPEndPoint anyPort = new IPEndPoint(IPAddress.Any, 0);
            using (Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // Port 0 asks the OS for a free ephemeral port. The assigned number is read from
                // LocalEndPoint before the socket closes.
                probe.Bind(anyPort);
                IPEndPoint bound = (IPEndPoint)probe.LocalEndPoint;
                m_foundPort = bound.Port;
                return bound.Port;
            }
        }
        #endregion
    }
}
