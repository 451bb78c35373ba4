/*
 * Routes repository connection requests from this process to plug-in providers. Calls that carry a
 * plug-in ID, a connection or a repository identifier resolve exactly one provider through
 * GetProvider, which throws when none matches. Calls without one merge the answers of every
 * provider that GetProvidersInOrder yields. Open and Close also keep each session's table of
 * connections in step, keyed by ConnectionID. They raise post events only after the provider has
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// The repository connection service of this process. Each call is answered by the provider
    /// whose plug-in ID the call, its connection or its repository identifier names; the calls
    /// without one ask every provider that the <see cref="ProviderFilter"/> in the extended
    /// parameters lets through.
    /// </summary>
    [ECExtension]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [ErrorHandlerBehavior]
    [ChannelInitializerBehavior]
    [LocalizationBehavior]
    public class RepositoryConnectionServiceInProcess : RepositoryConnectionService, IRepositoryConnectionServiceContract
    {
        #region Constructors

        /// <summary>
        /// Creates the service with the providers of the extension directory.
        /// </summary>
        public RepositoryConnectionServiceInProcess() : base()
        {
        }

        /// <summary>
        /// Creates the service with the given providers.
        /// </summary>
        /// <param name="providers">The providers.</param>
        public RepositoryConnectionServiceInProcess(IList<RepositoryConnectionProvider> providers) : base(providers)
        {
        }

        #endregion

        #region RepositoryConnectionService Overrides

        /// <summary>
        /// Gets the shared read-only default policy, in which repositories are not openable.
        /// </summary>
        public sealed override RepositoryConnectionServicePolicy DefaultPolicy
        {
            get
            {
                // Every caller gets the one shared policy object, which was made read-only when it
                // was built, rather than a fresh copy.
                return RepositoryConnectionServicePolicy.DefaultPolicy;
            }
        }

        public sealed override ICollection<RepositoryIdentifier> GetKnownRepositories(ECSession session, IExtendedParameters extendedParameters)
        {
            // A new list is built per call, so callers may change the result without touching any
            // provider's collections.
            List<RepositoryIdentifier> result = new List<RepositoryIdentifier>();
            // Providers are visited in the order GetProvidersInOrder returns them, so the merged
            // list keeps that order; with no providers the result is empty.
            foreach (RepositoryConnectionProvider provider in GetProvidersInOrder(ProviderTypes.RepositoryConnection, extendedParameters))
            {
                // AddRange does not remove duplicates, so a repository reported by two providers
                // appears twice.
                result.AddRange(provider.GetKnownRepositories(session, extendedParameters));
            }
            return result;
        }

        public sealed override ICollection<RepositoryIdentifier> GetKnownRepositories(ECSession session, string pluginID, IExtendedParameters extendedParameters)
        {
            return GetProvider(pluginID).GetKnownRepositories(session, extendedParameters);
        }

        public sealed override ICollection<RepositoryConnection> GetOpenConnections(ECSession session, IExtendedParameters extendedParameters)
        {
            // This merges results the same way GetKnownRepositories does.
            List<RepositoryConnection> result = new List<RepositoryConnection>();
            foreach (RepositoryConnectionProvider provider in GetProvidersInOrder(ProviderTypes.RepositoryConnection, extendedParameters))
            {
                result.AddRange(provider.GetOpenConnections(session, extendedParameters));
            }
            return result;
        }

        public sealed override ICollection<RepositoryConnection> GetOpenConnections(ECSession session, string pluginID, IExtendedParameters extendedParameters)
        {
            return GetProvider(pluginID).GetOpenConnections(session, extendedParameters);
        }

        public sealed override ICollection<RepositoryConnection> GetOpenConnections(ECSession session, RepositoryIdentifier repository, IExtendedParameters extendedParameters)
        {
            if (repository == null)
            {
                // The null check must come before the lookup, because the provider is chosen from
                // repository.ECPluginID.
                throw ThrowingPolicy.Apply(new ArgumentNullException("repository"));
            }

            // The repository's own plug-in ID picks the provider, so a plug-in is only asked about
            // repositories that carry its ID.
            return GetProvider(repository.ECPluginID).GetOpenConnections(session, repository, extendedParameters);
        }

        public sealed override RepositoryIdentifier GetIdentifier(ECSession session, string pluginID, string location, IExtendedParameters extendedParameters)
        {
            return GetProvider(pluginID).GetIdentifier(session, location, extendedParameters);
        }

        public sealed override ConnectionFormatInfo GetConnectionFormat(ECSession session, string pluginID, bool includeValues, IExtendedParameters extendedParameters)
        {
            return GetProvider(pluginID).GetConnectionFormat(session, includeValues, extendedParameters);
        }

        public sealed override ConnectionState GetState(RepositoryConnection connection, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                // The check runs before the lookup, because the provider is chosen from the
                // connection's repository identifier.
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            // The state is answered by the provider whose plug-in ID the connection's repository
            // carries.
            return GetProvider(connection.RepositoryIdentifier.ECPluginID).GetState(connection, extendedParameters);
        }

        /// <summary>
        /// Opens the connection through the provider, registers it in its session under its
        /// ConnectionID and raises <see cref="OpenConnectionPostEvent"/>.
        /// </summary>
        public sealed override RepositoryConnection Open(ECSession session, string pluginID, string location, ConnectionInfo connectionInfo, IExtendedParameters extendedParameters)
        {
            if (session == null)
            {
                // Only the session argument is checked here; the connection is later registered in
                // the session that the returned connection reports.
                throw ThrowingPolicy.Apply(new ArgumentNullException("session"));
            }

            // If the provider throws, nothing is registered and no event is raised.
            RepositoryConnection connection = GetProvider(pluginID).Open(session, location, connectionInfo, extendedParameters);

            // Close removes the connection under this key again, so the session holds exactly the
            // connections opened and not yet closed here.
            connection.Session[connection.ConnectionID] = connection;
            // The event is raised after registration, so handlers already find the connection in
            // its session.
            new OpenConnectionPostEvent(connection).Trigger(false);

            return connection;
        }

        /// <summary>
        /// Closes the connection through its provider, removes it from its session and raises
        /// <see cref="CloseConnectionPostEvent"/>.
        /// </summary>
        public sealed override void Close(RepositoryConnection connection, IExtendedParameters extendedParameters)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            // The provider closes the connection first; if it throws, the connection stays in its
            // session and no close event is raised.
            GetProvider(connection.RepositoryIdentifier.ECPluginID).Close(connection, extendedParameters);

            // This undoes the registration that Open made under the same ConnectionID.
            connection.Session.Remove(connection.ConnectionID);
            // The event is raised after removal, so handlers no longer find the connection in its
            // session.
            new CloseConnectionPostEvent(connection).Trigger(false);
        }

        public sealed override ICollection<ICCLan> GetCreationProperties(ECSession session, string pluginID, IExtendedParameters extendedParameters)
        {
            return GetProvider(pluginID).GetCreationProperties(session, extendedParameters);
        }

        public sealed override RepositoryIdentifier Create(ECSession session, string pluginID, ICCLInstance propertiesInstance, IExtendedParameters extendedParameters)
        {
            return GetProvider(pluginID).Create(session, propertiesInstance, extendedParameters);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Gets the provider with a plug-in ID.
        /// </summary>
        /// <exception cref="ProviderNotFoundException">No provider has the plug-in ID.</exception>
        private RepositoryConnectionProvider GetProvider(string pluginID)
        {
            // GetProviderInstance answers null for an unknown ID. For example, pluginID "X" with
            // no matching provider goes to the throw below instead of causing a null dereference
            // in the caller.
            RepositoryConnectionProvider provider = GetProviderInstance(pluginID);
            if (provider == null)
            {
                // Every single-provider call shares this failure, passed through
                // ThrowingPolicy.Apply like the argument checks.
                throw ThrowingPolicy.Apply(new ProviderNotFoundException(pluginID, "The repository connection service has no provider for it."));
            }
            return provider;
        }

        #endregion
    }
}
