using System;

using RENRALIO.Exceptions;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.ECSystem.VersionControl;
using RENRALIO.ECSystem.Repository;


namespace RENRALIO.EC.Persistence.FileSystemResource
{
	/// <summary>
	/// A cached resource manager-type resource manager utilizing file system as its cache.
	/// </summary>
	public abstract class CachedResourceManager : ECResourceManager
	{
        private string m_workingDirectory;
        private RepositoryConnection m_connection;


        /// <summary>
        /// Constructs an instance of cached resource manager.
        /// </summary>
        /// <param name="connection">Repository connection.</param>
        protected CachedResourceManager(RepositoryConnection connection)
        {
            // The connection is required because the working directory is derived from it
            // immediately below.
            if (connection == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));

            m_connection = connection;
            // The working directory is resolved once, at construction. If WorkingDirectoryManager
            // later returns a different path for this connection, this instance does not see it.
            m_workingDirectory = WorkingDirectoryManager.Get(connection);
        }

        /// <summary>
        /// Repository connection.
        /// </summary>
        public RepositoryConnection Connection
        {
            get { return m_connection; }
        }

        /// <summary>
        /// Working directory of this instance.
        /// <para />
        /// This is a directory within <see cref="ECResourceManager"/>s cache.
        /// </summary>
        public string WorkingDirectory
        {
            get { return m_workingDirectory; }
        }
	}
}
