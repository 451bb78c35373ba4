using System;
using System.Collections.Generic;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Plugin
{
    /// <summary>
    /// This class is the EC Application View's interaction class with its repository providers, which process
    /// any CCL Schema or Instance required to interact with a Repository.
    /// </summary>
    public abstract class RepositoryConnectionProvider : ECProvider<RepositoryConnectionServicePolicy>
    {
        #region Methods

        #region IRepositoryConnectionService operations

        /// <summary>
        /// Retrieves the list of known repositories. "Repository" is defined as a specific
        /// set of instance data within the local context. The following rules determine whether
        /// a piece of instance data can be considered to constitute a repository:
        ///    -All repositories in a local context must have common inner class locator hints as provided by
        ///     <see cref="RepositoryConnectionProvider.GetConnectionFormat"/>. An inner class locator
        ///     hint describes how a repository is opened. For example an inner class locator for a relational database, might
        ///     be a table name. An inner class locator hint for an XML document might be an xpath.
        ///     Consider repositories defined in a Relational Database. All the tables are in one relational
        ///     database. The tables all have a set of columns named NAME and DESCRIPTION. Because the tables
        ///     return the same locator hints, they may be treated as mutliple repositories (i.e. the set of NAME and DESCRIPTION pairs are a repository, Since, the columns both have names and descriptions.)
        ///    -All repositories in a local context must have common RepositoryTag hints as provided by
        ///     <see cref="RepositoryConnectionProvider.GetConnectionFormat"/>. These tags describe
        ///     more broadly a repository-- for example they can include things such as the version of
        ///     the repository-- but they are more of an abstract identifier of the repository.
        ///     Multiple repositories, each beginning with a strange node of version 1.0, or a document
        ///     called idempontant.xml, could both be accepatble as repositories. Below we will refer to
        ///     these as "repository identifiers" and they contian, among other things, RepositoryTags and
        ///     RepositoryConnectionProviders
        ///    -Repositories are uniquely identified by a string that a RepositoryConnectionProvider can return
        ///     from GetLocation. So if the relational database has a table called NAME with description DESCRIPTION and a table
        ///     called NAME with no description. This could be viewed as two seperate repositories as long as the
        ///     RepositoryConnectionProvider recognizes two distinct GetLocation strings.
        /// </summary>
        /// <param name="session">Established ECSession credentials</param>
        /// <param name="extendedParameters">Extended data for plugin instantiation. See <see cref="IExtendedParameters"/></param>
        /// <returns>
        /// A collection of repository identifiers. Each of these can be used by <see cref="RepositoryConnectionProvider.GetIdentifier"/>
        /// to access the repository.
        /// </returns>
        public abstract ICollection<RepositoryIdentifier> GetKnownRepositories(ECSession session, IExtendedParameters extendedParameters);

        /// <summary>
        /// Retrieves the list of open connections to local repositories.
        /// The contract of this function is slightly complex because in some instances, multiple connections
        /// can be open to the same location (or same combination of repository tags and extended parameters). In particular,
        /// the following describe the behavior of the return value:
        /// 1. No two objects in the resulting collection can return the same value for RepositoryConnection.Identifier.Location
        ///     a. Even repositories that are open as read only and non read only should return the same hint if they would be represented by
        ///     the same identifier when opening the non read only version
        /// 2. No two objects in the resulting collection will both contain a repository identifier (i.e. RepositoryConnection.RepositoryIdentifier) with 
        ///     the same provider
        /// 3. While not recommended, providers may return connections created with insufficient connection duration to account for situations
        ///     in which there are multiple identical openings to the same repository, and at least one of those connections is still open.
        ///     For example, if Connection A (open forever) and Connection B (open forever) are both to the same location, it is allowable to 
        ///     return only connection A. In this instance, an external application may have multiple prior connections to the 
        ///     same location that it no longer realizes are still open.
        ///     Providers are recommended to avoid that situation. Also note, in example above, the provider could agree to transfer ownership of Connection A to the external application
        ///     and thereby remove A from the OpenConnections.
        /// </summary>
        /// <param name="session">Established ECSession credentials</param>
        /// <param name="extendedParameters">Extended data for plugin instantiation. See <see cref="IExtendedParameters"/></param>
        /// <returns>
        /// A collection of repository connections.
        /// </returns>
        public abstract ICollection<RepositoryConnection> GetOpenConnections(ECSession session, IExtendedParameters extendedParameters);

        /// <summary>
        /// Given an ECSession and an identifier, this operation returns a list of repository connections to the open connections that have tags indicated by the RepositoryIdentifier.
        /// </summary>
        /// <param name="session">Established session credentials</param>
        /// <param name="repository">Identifier to use to find matching repositories</param>
        /// <param name="extendedParameters">Extended data for plugin instantiation. See <see cref="IExtendedParameters"/></param>
        /// <returns>
        /// A collection of repository connections
        /// </returns>
        public abstract ICollection<RepositoryConnection> GetOpenConnections(ECSession session, RepositoryIdentifier repository, IExtendedParameters extendedParameters);

        /// <summary>
        /// This function provides an RepositoryIdentifier from which the Repository to which a particular
        /// location maps can be completely reproduced. (Subject to information loss if negotiated information is
        /// passed in, but no longer available, when the RepositoryIdentifier is used to reopen the repository.)
        /// In general, this operation makes a best effort to determine a RepositoryIdentifier from the location string. For information
        /// that was negotiated when opening the repository (for example considering inner class locators)
        /// If no identifier matches the location, this function should return null.
        /// </summary>
        /// <param name="session">Established ECSession credentials</param>
        /// <param name="location">A string identifying an Repository</param>
        /// <param name="extendedParameters">Extended data for plugin instantiation. See <see cref="IExtendedParameters"/></param>
        /// <returns>
        /// A RepositoryIdentifier that can completely reproduce the Repository which maps to <code>location</code>.
        /// </returns>
        public abstract RepositoryIdentifier GetIdentifier(ECSession session, string location, IExtendedParameters extendedParameters);

        /// <summary>
        /// Provides a ConnectionFormatInfo object that stores requirements for an ECConnectionInfo
        /// that should be passed to Open.
        /// </summary>
        /// <param name="session">Established ECSession credentials</param>
        /// <param name="includeValues">Indicates whether defaults and lists of values should be rendered - this can be expensive</param>
        /// <param name="extendedParameters">Extended data for plugin instantiation. See <see cref="IExtendedParameters"/></param>
        /// <returns>
        /// A ConnectionFormatInfo which describes information (see ConnectionFormatInfo)
        /// that should be passed into Open to open a repository
        /// </returns>
        public abstract ConnectionFormatInfo GetConnectionFormat(ECSession session, bool includeValues, IExtendedParameters extendedParameters);

        /// <summary>
        /// Return a ConnectionState, which indicates the readiness of the RepositoryConnectionProvider for Repository communication. Can be used just to ensure connection duration.
        /// </summary>
        /// <param name="connection">RepositoryConnection for the repository</param>
        /// <param name="extendedParameters">Extended data for plugin instantiation. See <see cref="IExtendedParameters"/></param>
        /// <returns>
        /// An object which describes the current state of the connection. Because repository Connections are thread specific, this information is
        /// only valid for the thread requesting a status.
        /// </returns>
        public abstract ConnectionState GetState(RepositoryConnection connection, IExtendedParameters extendedParameters);

        /// <summary>
        /// Provides a RepositoryConnection that can support communications with the repository specified by <paramref name="location"/> and <paramref name="connectionInfo"/>. Note that a code generator maitains knowledge of the type of schema.
        /// </summary>
        /// <param name="session">Established ECSession credentials</param>
        /// <param name="location">A string identifing a Repository</param>
        /// <param name="connectionInfo">All of the knowledge required to open
        /// a repository. GetConnectionFormat takes a repository provider namespace and version to return a ConnectionFormatInfo that should be
        /// used for the connectionInfo field
        /// </param>
        /// <param name="extendedParameters">Extended data for plugin instantiation. See <see cref="IExtendedParameters"/></param>
        /// <returns>
        /// A RepositoryConnection which allows an application to interact with a Repository (or a subset of a Repository
        /// if the location string implies that).
        /// </returns>
        public abstract RepositoryConnection Open(ECSession session, string location, ConnectionInfo connectionInfo, IExtendedParameters extendedParameters);

        /// <summary>
        /// Closes a RepositoryConnection
        /// </summary>
        /// <param name="connection">Reference to repository connection</param>
        /// <param name="extendedParameters">Extended data for plugin instantiation. See <see cref="IExtendedParameters"/></param>
        public abstract void Close(RepositoryConnection connection, IExtendedParameters extendedParameters);

        /// <summary>
        /// Returns the classes describing the properties required to create a repository.
        /// The default implementation does not support repository creation.
        /// </summary>
        /// <param name="session">An ECSession reference</param>
        /// <param name="extendedParameters">Extended data for plugin instantiation. See <see cref="IExtendedParameters"/></param>
        public virtual ICollection<ICCLan> GetCreationProperties(ECSession session, IExtendedParameters extendedParameters)
        {
            // The session is checked first because it is needed to name the plug-in in the
            // message.
            if (null == session)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("session"));
            }

            // Providers that support creation must override this together with Create.
            throw ThrowingPolicy.Apply(new NotSupportedException("Repository creation is not supported by " + this.GetECPluginIdentifier(session).ECPluginID));
        }

        /// <summary>
        /// This method can be used to cause a new instance of an ECProvider to create a
        /// repository. A RepositoryIdentifier will be returned where this repository can be accessed. 
        /// </summary>
        /// <param name="session">An ECSession reference</param>
        /// <param name="propertiesInstance">A configured instance conforming to a CCLan
        /// returned from the <see cref="RepositoryConnectionProvider.GetCreationProperties"/> operation.
        /// If any extended parameter sets were required to get the information returned to populate this instance, the extendedParameters reference will need to be passed in to this
        /// call.
        /// </param>
        /// <param name="extendedParameters">Extended data for plugin instantiation. See <see cref="IExtendedParameters"/></param>
        /// <returns>A RepositoryIdentifier which can be passed to <see cref="RepositoryConnectionProvider.Open"/> using the current thread's ECSession reference
        /// to recreate the identifier. Once an identifier has been obtained, the process of getting a connection to the repository proceeds in the
        /// normal manner.
        /// </returns>
        public virtual RepositoryIdentifier Create(ECSession session, ICCLInstance propertiesInstance, IExtendedParameters extendedParameters)
        {
            if (null == session)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("session"));
            }

            // Any override must also override GetCreationProperties so that callers can build the
            // propertiesInstance passed here.
            throw ThrowingPolicy.Apply(new NotSupportedException("Repository creation is not supported by " + this.GetECPluginIdentifier(session).ECPluginID));
        }

        #endregion

        #region Visitation operations

        /// <summary>
        /// Since, this object is a ECRepositoryConnectionProvider, it should invoke
        /// the ECRepositoryConnectionProvider method on the visitor.
        /// </summary>
        /// <param name="visitor">An IECProviderVisitor reference</param>
        public override void AcceptVisitor(IECProviderVisitor visitor)
        {
            ArgumentChecker.ThrowIfNull(visitor, "visitor");

            // This replaces the base CatchUnknown call, so visitors are sent to the
            // repository-connection handler.
            visitor.VisitRepositoryConnectionProvider(this);
        }
        #endregion Visitation operations

        #endregion // Methods
    }
}
