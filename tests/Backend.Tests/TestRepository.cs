using System;
using System.IO;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;

namespace RENRALIO.Tests
{
    /// <summary>
    /// A copy of the sample repository in a temporary folder, opened through the repository
    /// connection service the way a host opens it; closed and deleted on Dispose.
    /// </summary>
    public sealed class TestRepository : IDisposable
    {
        /// <summary>The plug-in id of the stand-in repository plug-in.</summary>
        public const string PluginId = "StandInRepository";

        public TestRepository()
        {
            Folder = Path.Combine(Path.GetTempPath(), "BackendTests_" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleRepository"), Folder);
            Session = SessionManager.CreateSession(false, null);
            Connection = RepositoryConnectionServiceFactory.GetService().Open(Session, PluginId, Folder, null, null);
        }

        public string Folder { get; private set; }

        public ECSession Session { get; private set; }

        public RepositoryConnection Connection { get; private set; }

        public void Dispose()
        {
            if (Session.Contains(Connection.ConnectionID))
            {
                RepositoryConnectionServiceFactory.GetService().Close(Connection, null);
            }
            Directory.Delete(Folder, true);
        }

        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }
    }
}
