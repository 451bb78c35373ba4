using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// The repository connection service: finds the repositories the plug-ins know, and opens and
    /// closes connections to them through their <see cref="RepositoryConnectionProvider"/>s.
    /// </summary>
    public abstract class RepositoryConnectionService : ECService<RepositoryConnectionServicePolicy, RepositoryConnectionProvider>
    {
        #region constructors

        /// <summary>
        /// Creates the service with the providers of the extension directory.
        /// </summary>
        public RepositoryConnectionService()
            : base()
        {
        }

        /// <summary>
        /// Creates the service with the given providers.
        /// </summary>
        /// <param name="providers">The providers.</param>
        public RepositoryConnectionService(IList<RepositoryConnectionProvider> providers)
            : base(providers)
        {
        }

        #endregion constructors

        #region abstract instance methods

        /// <summary>
        /// Gets the repositories known to the providers, whether connected or not.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="extendedParameters">Extended parameters; a <see cref="ProviderFilter"/> in them limits the providers asked.</param>
        /// <returns>The identifiers of the repositories.</returns>
        public abstract ICollection<RepositoryIdentifier> GetKnownRepositories(ECSession session, IExtendedParameters extendedParameters);

        /// <summary>
        /// Gets the repositories known to one provider, whether connected or not.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="pluginID">The plug-in ID of the provider.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>The identifiers of the repositories.</returns>
        public abstract ICollection<RepositoryIdentifier> GetKnownRepositories(ECSession session, string pluginID, IExtendedParameters extendedParameters);

        /// <summary>
        /// Gets the open connections of the providers.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="extendedParameters">Extended parameters; a <see cref="ProviderFilter"/> in them limits the providers asked.</param>
        /// <returns>The open connections.</returns>
        public abstract ICollection<RepositoryConnection> GetOpenConnections(ECSession session, IExtendedParameters extendedParameters);

        /// <summary>
        /// Gets the open connections of one provider.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="pluginID">The plug-in ID of the provider.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>The open connections.</returns>
        public abstract ICollection<RepositoryConnection> GetOpenConnections(ECSession session, string pluginID, IExtendedParameters extendedParameters);

        /// <summary>
        /// Gets the open connections to a repository.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="repository">The repository.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>The open connections.</returns>
        public abstract ICollection<RepositoryConnection> GetOpenConnections(ECSession session, RepositoryIdentifier repository, IExtendedParameters extendedParameters);

        /// <summary>
        /// Gets the identifier of the repository at a location of a provider.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="pluginID">The plug-in ID of the provider.</param>
        /// <param name="location">The location.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>The identifier, or null when no repository is at the location.</returns>
        public abstract RepositoryIdentifier GetIdentifier(ECSession session, string pluginID, string location, IExtendedParameters extendedParameters);

        /// <summary>
        /// Gets the format of the connection information a provider needs to open a connection.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="pluginID">The plug-in ID of the provider.</param>
        /// <param name="includeValues">Whether the fields carry their default values.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>The connection format.</returns>
        public abstract ConnectionFormatInfo GetConnectionFormat(ECSession session, string pluginID, bool includeValues, IExtendedParameters extendedParameters);

        /// <summary>
        /// Gets the state of a connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>The state.</returns>
        public abstract ConnectionState GetState(RepositoryConnection connection, IExtendedParameters extendedParameters);

        /// <summary>
        /// Opens a connection to the repository at a location of a provider.
        /// </summary>
        /// <param name="session">The session that owns the connection.</param>
        /// <param name="pluginID">The plug-in ID of the provider.</param>
        /// <param name="location">The location of the repository.</param>
        /// <param name="connectionInfo">The connection information, in the provider's connection format.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>The open connection.</returns>
        public abstract RepositoryConnection Open(ECSession session, string pluginID, string location, ConnectionInfo connectionInfo, IExtendedParameters extendedParameters);

        /// <summary>
        /// Closes a connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        public abstract void Close(RepositoryConnection connection, IExtendedParameters extendedParameters);

        /// <summary>
        /// Gets the classes describing the properties a provider needs to create a repository.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="pluginID">The plug-in ID of the provider.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>The classes.</returns>
        public abstract ICollection<ICCLan> GetCreationProperties(ECSession session, string pluginID, IExtendedParameters extendedParameters);

        /// <summary>
        /// Creates a repository through a provider.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="pluginID">The plug-in ID of the provider.</param>
        /// <param name="propertiesInstance">An instance of a class given by <see cref="GetCreationProperties"/>.</param>
        /// <param name="extendedParameters">Extended parameters.</param>
        /// <returns>The identifier of the new repository.</returns>
        public abstract RepositoryIdentifier Create(ECSession session, string pluginID, ICCLInstance propertiesInstance, IExtendedParameters extendedParameters);

        #endregion abstract instance methods
    }
}
