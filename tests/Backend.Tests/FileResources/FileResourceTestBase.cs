using System;
using System.Collections.Generic;
using System.IO;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.Tests.FileResources
{
    /// <summary>
    /// A copy of the sample repository opened through the connection service, with a working
    /// directory of its own: a temporary folder set in the connection's extended data, where
    /// WorkingDirectoryManager reads it. Both are deleted after the test.
    /// </summary>
    public abstract class FileResourceTestBase : IDisposable
    {
        /// <summary>The document Projects/Alpha/alpha-spec.txt of the sample repository.</summary>
        protected const string AlphaSpec = "StandInRepository:d-alpha-spec";

        /// <summary>The path of alpha-spec.txt relative to a working directory.</summary>
        protected static readonly string AlphaSpecPath = Path.Combine("Projects", "Alpha", "alpha-spec.txt");

        private readonly TestRepository m_repository = new TestRepository();
        private readonly string m_workingDirectory = NewTempFolder();
        private readonly List<RepositoryConnection> m_otherConnections = new List<RepositoryConnection>();

        protected FileResourceTestBase()
        {
            WorkingDirectory.SetIn(m_repository.Connection, new WorkingDirectory(m_workingDirectory));
        }

        protected TestRepository Repository
        {
            get { return m_repository; }
        }

        protected RepositoryConnection Connection
        {
            get { return m_repository.Connection; }
        }

        protected string WorkingFolder
        {
            get { return m_workingDirectory; }
        }

        /// <summary>
        /// Opens another connection of the session to the repository for a user, with a working
        /// directory of its own; it is closed and its working directory deleted after the test.
        /// </summary>
        protected RepositoryConnection OpenOtherConnection(string user)
        {
            ConnectionInfo info = new ConnectionInfo(1);
            info.Fields[0] = new ConnectionFieldInfo { ID = "User", Value = user };
            RepositoryConnection connection = RepositoryConnectionServiceFactory.GetService().Open(m_repository.Session, TestRepository.PluginId, m_repository.Folder, info, null);
            m_otherConnections.Add(connection);
            WorkingDirectory.SetIn(connection, new WorkingDirectory(NewTempFolder()));
            return connection;
        }

        /// <summary>Returns the path of a backing file in the repository folder.</summary>
        protected string RepositoryFile(string name)
        {
            return Path.Combine(m_repository.Folder, "files", name);
        }

        /// <summary>Returns the path of a file in the working directory.</summary>
        protected string LocalFile(string relativePath)
        {
            return Path.Combine(m_workingDirectory, relativePath);
        }

        /// <summary>Reads the instance of a moniker with the descriptors the modifiers ask for.</summary>
        protected ICCLInstance Load(string moniker, LoadModifiers loadModifiers)
        {
            return Load(Connection, moniker, loadModifiers);
        }

        protected static ICCLInstance Load(RepositoryConnection connection, string moniker, LoadModifiers loadModifiers)
        {
            ECQuery query = new ECQuery(new MonikerExpression(moniker));
            query.SelectClause.SelectAllProperties = true;
            using (QueryResults results = PersistenceServiceFactory.GetService().ExecuteQuery(connection, query, new ECQuerySettings(loadModifiers)))
            {
                return results.Count == 1 ? results[0] : null;
            }
        }

        /// <summary>Changes a local file that may be read-only, keeping its attributes.</summary>
        protected static void Write(string path, string text)
        {
            FileAttributes attributes = File.GetAttributes(path);
            File.SetAttributes(path, FileAttributes.Normal);
            File.WriteAllText(path, text);
            File.SetAttributes(path, attributes);
        }

        protected static string NewTempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "FileResourceTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        protected static void DeleteFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(path, true);
        }

        public virtual void Dispose()
        {
            foreach (RepositoryConnection connection in m_otherConnections)
            {
                RepositoryConnectionServiceFactory.GetService().Close(connection, null);
                DeleteFolder(WorkingDirectory.GetFrom(connection).Path);
            }
            m_repository.Dispose();
            DeleteFolder(m_workingDirectory);
        }
    }
}
