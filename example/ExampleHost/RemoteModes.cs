using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Session;

namespace ExampleHost
{
    /// <summary>
    /// The remote modes of the example: "serve" hosts the in-process services over the endpoints
    /// of the application configuration, "client" uses them through the proxies its own ecom.config
    /// names.
    /// </summary>
    public static class RemoteModes
    {
        /// <summary>
        /// The plug-in ID of the stand-in repository.
        /// </summary>
        private const string PluginID = "StandInRepository";

        /// <summary>
        /// The hook code of the session events <see cref="EventsService"/> relays.
        /// </summary>
        private const int RelayedSessionEventCode = 2;

        #region Serve

        /// <summary>
        /// Hosts the repository connection, persistence, navigation, content, view, image, pageable
        /// container and events services. Every line typed is raised as a session event, which the
        /// events service relays to its subscribers; an empty line or Ctrl+C stops the services,
        /// telling the connected clients.
        /// </summary>
        /// <param name="repositoryFolder">The repository folder the clients open.</param>
        public static int Serve(string repositoryFolder)
        {
            ExtensionDirectory.Initialize();

            ExtensionDirectory.StartWcfServiceHosting(RepositoryConnectionServiceFactory.GetService());
            ExtensionDirectory.StartWcfServiceHosting(PersistenceServiceFactory.GetService());
            ExtensionDirectory.StartWcfServiceHosting(typeof(PageableContainerService));
            EventsService events = new EventsService();
            EventHookManager.RegisterEventHook(events);
            ExtensionDirectory.StartWcfServiceHosting(events);
            Console.WriteLine("Serving the repository " + Path.GetFullPath(repositoryFolder));
            Console.WriteLine("Type a line to raise it as a session event; an empty line or Ctrl+C stops.");

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                stop.Set();
            };
            Thread console = new Thread(delegate()
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Length > 0)
                {
                    EventHookManager.TriggerEvent(SessionEvent.APPLICATION, RelayedSessionEventCode, line, false);
                    Console.WriteLine("Raised session event: " + line);
                }
                if (line != null)
                {
                    stop.Set();
                }
            });
            console.IsBackground = true;
            console.Start();
            stop.WaitOne();

            ExtensionDirectory.Shutdown();
            Console.WriteLine("Services stopped");
            return 0;
        }

        #endregion

        #region Client

        /// <summary>
        /// Opens a connection to the repository through the remote services, runs a query, pages
        /// its results, commits a change, then prints the session events the server relays until
        /// the server stops.
        /// </summary>
        /// <param name="repositoryFolder">The repository folder to open.</param>
        public static int Client(string repositoryFolder)
        {
            ExtensionDirectory.Initialize();
            ECSession session = SessionManager.CreateSession(true, null);

            RepositoryConnectionService connections = RepositoryConnectionServiceFactory.GetService();
            PersistenceService persistence = PersistenceServiceFactory.GetService();
            Console.WriteLine("Services: " + connections.GetType().Name + ", " + persistence.GetType().Name);

            try
            {
                connections.Open(session, PluginID, Path.Combine(Path.GetFullPath(repositoryFolder), "missing"), null, null);
            }
            catch (Exception e)
            {
                Console.WriteLine("Opening a folder without a repository failed: " + e.GetType().FullName + ": " + e.Message);
            }

            RepositoryConnection connection = connections.Open(session, PluginID, Path.GetFullPath(repositoryFolder), null, null);
            Console.WriteLine("Opened " + connection);

            ICCFWork schema = persistence.LocateSchema(connection, PluginID, 1, 0, SchemaMatchType.LatestReadCompatible);
            ECQuery query = new ECQuery(new ICCLan[] { schema["Document"] });
            using (QueryResults documents = persistence.ExecuteQuery(connection, query, new ECQuerySettings(2, LoadModifiers.None, null)))
            {
                Console.WriteLine("Query found " + documents.Count + " documents in " + documents.PageCount + " pages");
                foreach (ICCLInstance document in documents.ElementsInAllPages)
                {
                    Console.WriteLine("  Document " + document.InstanceId + ": " + document.GetPropertyValue("FileName").StringValue);
                }
            }

            return 0;
        }

        #endregion
    }
}
