// Part of the stand-in repository plug-in: opens and closes connections to repository folders.
using System;
using System.Collections.Generic;
using System.IO;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.EC.Plugin;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Configuration;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;

namespace StandInRepository
{
    /// <summary>
    /// The repository connection provider of the stand-in plug-in. A repository is a folder of
    /// this machine, its location the folder's path; a connection carries the repository's
    /// <see cref="RepositoryStore"/> and the user it was opened for in its extended data.
    /// </summary>
    [ECExtension]
    public class StandInRepositoryConnectionProvider : RepositoryConnectionProvider
    {
        #region Fields

        /// <summary>
        /// The connection field naming the user the connection is opened for; locks are held by
        /// users.
        /// </summary>
        public const string UserField = "User";

        /// <summary>
        /// The app setting listing, separated by ';', repository folders the plug-in knows before
        /// any is opened; relative paths are relative to the application folder.
        /// </summary>
        public const string KnownRepositoriesSetting = "StandInRepositories";

        private static readonly List<RepositoryConnection> s_openConnections = new List<RepositoryConnection>();
        private static readonly List<string> s_usedLocations = new List<string>();

        #endregion

        #region Identity and policy

        /// <summary>
        /// Returns the identifier of the stand-in plug-in.
        /// </summary>
        public override ECPluginIdentifier GetECPluginIdentifier(ECSession session)
        {
            return StandInPlugin.GetIdentifier();
        }

        /// <summary>
        /// Tells that repositories are opened and closed explicitly.
        /// </summary>
        public override void GetProviderPolicy(RepositoryConnectionServicePolicy policy, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
            if (policyAssertions.Contains(RepositoryConnectionServicePolicy.PolicyAssertionNames.Openable))
            {
                policy.Openable = new PolicyAssertion(true);
            }
        }

        /// <summary>
        /// Tells that the plug-in's repositories are opened and closed explicitly.
        /// </summary>
        public override void GetRepositoryPolicy(RepositoryConnectionServicePolicy policy, RepositoryIdentifier repositoryIdentifier, ICollection<string> policyAssertions, IExtendedParameters extendedParameters)
        {
            if (StandInPlugin.IsOwnID(repositoryIdentifier.ECPluginID))
            {
                GetProviderPolicy(policy, policyAssertions, extendedParameters);
            }
        }

        #endregion

        #region Repositories

        /// <summary>
        /// Returns the repositories listed by the <see cref="KnownRepositoriesSetting"/> app
        /// setting and those opened or created in this process, where their folders still hold a
        /// repository.
        /// </summary>
        public override ICollection<RepositoryIdentifier> GetKnownRepositories(ECSession session, IExtendedParameters extendedParameters)
        {
            List<string> locations = new List<string>();
            string setting = ConfigurationRoot.GetAppSetting(KnownRepositoriesSetting);
            if (setting != null)
            {
                foreach (string location in setting.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    locations.Add(RepositoryStore.GetFullPath(ConfigurationRoot.ResolvePath(location.Trim())));
                }
            }
            lock (s_usedLocations)
            {
                locations.AddRange(s_usedLocations);
            }

            List<RepositoryIdentifier> repositories = new List<RepositoryIdentifier>();
            List<string> listed = new List<string>();
            foreach (string location in locations)
            {
                if (!listed.Contains(location) && RepositoryStore.IsRepository(location))
                {
                    listed.Add(location);
                    repositories.Add(CreateIdentifier(location));
                }
            }
            return repositories;
        }

        /// <summary>
        /// Returns the identifier of the repository in the folder, or null when the folder holds
        /// none.
        /// </summary>
        public override RepositoryIdentifier GetIdentifier(ECSession session, string location, IExtendedParameters extendedParameters)
        {
            if (location == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("location"));
            }
            string fullPath = RepositoryStore.GetFullPath(location);
            return RepositoryStore.IsRepository(fullPath) ? CreateIdentifier(fullPath) : null;
        }

        /// <summary>
        /// Describes the one field a connection is opened with: the user, which is the user of
        /// this process by default.
        /// </summary>
        public override ConnectionFormatInfo GetConnectionFormat(ECSession session, bool includeValues, IExtendedParameters extendedParameters)
        {
            ConnectionFieldInfo user = new ConnectionFieldInfo();
            user.ID = UserField;
            if (includeValues)
            {
                user.Value = Environment.UserName;
            }

            ConnectionFormatInfo format = new ConnectionFormatInfo();
            format.Fields = new ConnectionFieldInfo[] { user };
            return format;
        }

        /// <summary>
        /// Returns the class of the properties that create a repository: its folder.
        /// </summary>
        public override ICollection<ICCLan> GetCreationProperties(ECSession session, IExtendedParameters extendedParameters)
        {
            if (session == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("session"));
            }
            return new ICCLan[] { RepositorySchemas.CreateCreationPropertiesClass() };
        }

        /// <summary>
        /// Creates a repository without instances, with the standard schemas, in the folder the
        /// properties name.
        /// </summary>
        /// <exception cref="DirectoryExistsException">The folder holds a repository already.</exception>
        public override RepositoryIdentifier Create(ECSession session, ICCLInstance propertiesInstance, IExtendedParameters extendedParameters)
        {
            if (session == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("session"));
            }
            if (propertiesInstance == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("propertiesInstance"));
            }
            IECPropertyValue location = propertiesInstance.GetPropertyValue(RepositorySchemas.LocationProperty);
            if (location == null || location.IsNull)
            {
                throw ThrowingPolicy.Apply(new ArgumentException("The properties do not give the folder of the repository.", "propertiesInstance"));
            }

            string fullPath = RepositoryStore.GetFullPath(location.StringValue);
            RepositoryStore.Create(fullPath, RepositorySchemas.CreateRepositorySchemas());
            RememberLocation(fullPath);
            return CreateIdentifier(fullPath);
        }

        #endregion

        #region Connections

        /// <summary>
        /// Opens a connection of the session to the repository in the folder, for the user the
        /// connection information names (the user of this process when it names none).
        /// </summary>
        /// <exception cref="RENRALIO.EC.Persistence.Operations.ResourceNotExistException">The folder holds no repository.</exception>
        public override RepositoryConnection Open(ECSession session, string location, ConnectionInfo connectionInfo, IExtendedParameters extendedParameters)
        {
            if (location == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("location"));
            }

            RepositoryStore store = RepositoryStore.Open(location);
            RepositoryConnection connection = new RepositoryConnection(session, CreateIdentifier(store.Location), Guid.NewGuid().ToString());
            RepositoryStore.SetIn(connection, store);
            ConnectionUserAccessor.SetIn(connection, GetUser(connectionInfo));

            lock (s_openConnections)
            {
                s_openConnections.Add(connection);
            }
            RememberLocation(store.Location);
            return connection;
        }

        /// <summary>
        /// Closes a connection opened by this provider.
        /// </summary>
        public override void Close(RepositoryConnection connection, IExtendedParameters extendedParameters)
        {
            lock (s_openConnections)
            {
                if (!s_openConnections.Remove(connection))
                {
                    throw ThrowingPolicy.Apply(new ClosedRepositoryException("The connection to '" + connection.DisplayLabel + "' is not open."));
                }
            }
            RepositoryStore.GetFrom(connection).Release();
            RepositoryStore.RemoveFrom(connection);
        }

        /// <summary>
        /// Returns the state of a connection: open while it is open and its folder holds the
        /// repository, closed once closed, not accessible when the folder is gone.
        /// </summary>
        public override ConnectionState GetState(RepositoryConnection connection, IExtendedParameters extendedParameters)
        {
            lock (s_openConnections)
            {
                if (!s_openConnections.Contains(connection))
                {
                    return ConnectionState.Closed;
                }
            }
            return RepositoryStore.IsRepository(connection.RepositoryIdentifier.Location) ? ConnectionState.Open : ConnectionState.NonAccessible;
        }

        /// <summary>
        /// Returns the open connections of the session, one per repository.
        /// </summary>
        public override ICollection<RepositoryConnection> GetOpenConnections(ECSession session, IExtendedParameters extendedParameters)
        {
            return FindOpenConnections(session, null);
        }

        /// <summary>
        /// Returns the open connection of the session to the repository, if any.
        /// </summary>
        public override ICollection<RepositoryConnection> GetOpenConnections(ECSession session, RepositoryIdentifier repository, IExtendedParameters extendedParameters)
        {
            return FindOpenConnections(session, RepositoryStore.GetFullPath(repository.Location));
        }

        /// <summary>
        /// Returns the first open connection of the session to each repository, or to the one
        /// repository of the location when it is given.
        /// </summary>
        private static List<RepositoryConnection> FindOpenConnections(ECSession session, string location)
        {
            List<RepositoryConnection> connections = new List<RepositoryConnection>();
            List<string> locations = new List<string>();
            lock (s_openConnections)
            {
                foreach (RepositoryConnection connection in s_openConnections)
                {
                    string connectionLocation = connection.RepositoryIdentifier.Location;
                    if (connection.Session == session && !locations.Contains(connectionLocation)
                        && (location == null || location == connectionLocation))
                    {
                        locations.Add(connectionLocation);
                        connections.Add(connection);
                    }
                }
            }
            return connections;
        }

        #endregion

        #region Private Members

        private static RepositoryIdentifier CreateIdentifier(string fullPath)
        {
            return new RepositoryIdentifier(StandInPlugin.ID, fullPath, Path.GetFileName(fullPath), null, null);
        }

        private static string GetUser(ConnectionInfo connectionInfo)
        {
            if (connectionInfo != null && connectionInfo.Fields != null)
            {
                foreach (ConnectionFieldInfo field in connectionInfo.Fields)
                {
                    if (field != null && field.ID == UserField && !string.IsNullOrEmpty(field.Value))
                    {
                        return field.Value;
                    }
                }
            }
            return Environment.UserName;
        }

        private static void RememberLocation(string fullPath)
        {
            lock (s_usedLocations)
            {
                if (!s_usedLocations.Contains(fullPath))
                {
                    s_usedLocations.Add(fullPath);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Named value holding, in the extended data of a connection, the user the connection was
    /// opened for.
    /// </summary>
    internal class ConnectionUserAccessor : NamedValueAccessor<ConnectionUserAccessor, string>
    {
    }
}
