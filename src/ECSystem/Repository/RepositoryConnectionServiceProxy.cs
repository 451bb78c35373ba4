using System.Collections.Generic;
using System.ServiceModel;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// The repository connection service of a remote host: every call goes to the hosted
    /// <see cref="RepositoryConnectionServiceInProcess"/> through the client endpoint of
    /// <see cref="IRepositoryConnectionServiceContract"/>, so the connections it opens live in the
    /// host, where the other remote services find them.
    /// </summary>
    [LocalizationBehavior]
    [CallbackBaseAddressBehavior(CallbackPort = 0)]
    internal class RepositoryConnectionServiceProxy : RepositoryConnectionService, IECServiceContractCallback
    {
        #region Constructors

        /// <summary>
        /// Creates the proxy; the callbacks of the host arrive on it.
        /// </summary>
        public RepositoryConnectionServiceProxy()
        {
            m_wcfClient = new RepositoryConnectionServiceWcfClient(new InstanceContext(this));
        }

        #endregion

        #region RepositoryConnectionService Overrides

        /// <summary>
        /// Gets the shared read-only default policy.
        /// </summary>
        public override RepositoryConnectionServicePolicy DefaultPolicy
        {
            get { return RepositoryConnectionServicePolicy.DefaultPolicy; }
        }

        public override ICollection<RepositoryIdentifier> GetKnownRepositories(ECSession session, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            return Call(() => m_wcfClient.Channel.GetKnownRepositories(session, extendedParameters));
        }

        public override ICollection<RepositoryIdentifier> GetKnownRepositories(ECSession session, string pluginID, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            return Call(() => m_wcfClient.Channel.GetKnownRepositories(session, pluginID, extendedParameters));
        }

        public override ICollection<RepositoryConnection> GetOpenConnections(ECSession session, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            return Call(() => m_wcfClient.Channel.GetOpenConnections(session, extendedParameters));
        }

        public override ICollection<RepositoryConnection> GetOpenConnections(ECSession session, string pluginID, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            return Call(() => m_wcfClient.Channel.GetOpenConnections(session, pluginID, extendedParameters));
        }

        public override ICollection<RepositoryConnection> GetOpenConnections(ECSession session, RepositoryIdentifier repository, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            return Call(() => m_wcfClient.Channel.GetOpenConnections(session, repository, extendedParameters));
        }

        public override RepositoryIdentifier GetIdentifier(ECSession session, string pluginID, string location, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            return Call(() => m_wcfClient.Channel.GetIdentifier(session, pluginID, location, extendedParameters));
        }

        public override ConnectionFormatInfo GetConnectionFormat(ECSession session, string pluginID, bool includeValues, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            return Call(() => m_wcfClient.Channel.GetConnectionFormat(session, pluginID, includeValues, extendedParameters));
        }

        public override ConnectionState GetState(RepositoryConnection connection, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            return Call(() => m_wcfClient.Channel.GetState(connection, extendedParameters));
        }

        /// <summary>
        /// Opens the connection in the host and registers the copy received in its session under
        /// its ConnectionID, as the host does with the connection itself.
        /// </summary>
        public override RepositoryConnection Open(ECSession session, string pluginID, string location, ConnectionInfo connectionInfo, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            RepositoryConnection connection = Call(() => m_wcfClient.Channel.Open(session, pluginID, location, connectionInfo, extendedParameters));
            connection.Session[connection.ConnectionID] = connection;
            return connection;
        }

        /// <summary>
        /// Closes the connection in the host and removes it from its session.
        /// </summary>
        public override void Close(RepositoryConnection connection, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            try
            {
                m_wcfClient.Channel.Close(connection, extendedParameters);
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
            connection.Session.Remove(connection.ConnectionID);
        }

        public override ICollection<ICCLan> GetCreationProperties(ECSession session, string pluginID, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            return Call(() => m_wcfClient.Channel.GetCreationProperties(session, pluginID, extendedParameters));
        }

        public override RepositoryIdentifier Create(ECSession session, string pluginID, ICCLInstance propertiesInstance, IExtendedParameters extendedParameters)
        {
            CheckChannelState();
            return Call(() => m_wcfClient.Channel.Create(session, pluginID, propertiesInstance, extendedParameters));
        }

        /// <summary>
        /// Closes the channel to the host; the next call opens a new one.
        /// </summary>
        public override void CloseChannel()
        {
            if (m_wcfClient != null)
            {
                m_wcfClient.CloseChannel();
                m_wcfClient = null;
            }
        }

        #endregion

        #region IECServiceContractCallback Members

        /// <summary>
        /// The host calls this when it closes: the channel to it is closed.
        /// </summary>
        public void ServiceHostHasClosed()
        {
            CloseChannel();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Replaces a missing, closed or faulted client by a new one.
        /// </summary>
        private void CheckChannelState()
        {
            m_wcfClient = (RepositoryConnectionServiceWcfClient)ECServiceClient<IRepositoryConnectionServiceContract, RepositoryConnectionServicePolicy>.CheckChannelState(m_wcfClient, typeof(RepositoryConnectionServiceWcfClient), this);
        }

        /// <summary>
        /// Runs a call over the channel; a communication failure is thrown as an
        /// <see cref="EnvironmentalException"/>.
        /// </summary>
        private static T Call<T>(System.Func<T> call)
        {
            try
            {
                return call();
            }
            catch (CommunicationException e)
            {
                throw ThrowingPolicy.Apply(new EnvironmentalException(e.Message, e));
            }
        }

        private RepositoryConnectionServiceWcfClient m_wcfClient;

        /// <summary>
        /// The duplex client of the hosted service.
        /// </summary>
        private class RepositoryConnectionServiceWcfClient : ECServiceClient<IRepositoryConnectionServiceContract, RepositoryConnectionServicePolicy>
        {
            public RepositoryConnectionServiceWcfClient(InstanceContext callbackInstance)
                : base(callbackInstance)
            {
            }

            /// <summary>
            /// Gets the channel to the host.
            /// </summary>
            internal new IRepositoryConnectionServiceContract Channel
            {
                get { return base.Channel; }
            }
        }

        #endregion
    }
}
