using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.EC.Presentation.Content;
using RENRALIO.EC.Presentation.Image;
using RENRALIO.EC.Presentation.Navigation;
using RENRALIO.EC.Presentation.View;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.ECSystem.Session;

namespace ExampleHost
{
    /// <summary>
    /// The remote modes of the example. "serve" hosts the in-process services on the endpoints of
    /// the application configuration; "client", started with a configuration that names the
    /// proxies (-ecconfig:client.ecom.config), uses them from another process.
    /// </summary>
    public static class RemoteModes
    {
        /// <summary>The hook code of the session events <see cref="EventsService"/> relays.</summary>
        private const int RELAYED_SESSION_EVENT = 2;

        #region Serve

        /// <summary>
        /// Hosts the repository connection, persistence, navigation, content, view, image, pageable
        /// container and events services. Each line typed is raised as a session event, which the
        /// events service relays to its subscribers; an empty line or Ctrl+C stops the services,
        /// which tells the connected clients.
        /// </summary>
        /// <param name="repositoryFolder">The repository folder the clients are to open.</param>
        public static int Serve(string repositoryFolder)
        {
            ExtensionDirectory.Initialize();
            ExtensionDirectory.StartWcfServiceHosting(RepositoryConnectionServiceFactory.GetService());
            ExtensionDirectory.StartWcfServiceHosting(PersistenceServiceFactory.GetService());
            ExtensionDirectory.StartWcfServiceHosting(NavigationServiceFactory.GetService());
            ExtensionDirectory.StartWcfServiceHosting(ContentServiceFactory.GetService());
            ExtensionDirectory.StartWcfServiceHosting(ViewServiceFactory.GetService());
            ExtensionDirectory.StartWcfServiceHosting(ImageServiceFactory.GetService());
            ExtensionDirectory.StartWcfServiceHosting(typeof(PageableContainerService));
            // The shared events service is the one registered for the hooks (ecom.config lists the
            // product assembly as an extension).
            ExtensionDirectory.StartWcfServiceHosting(ExtensionDirectory.GetSharedImplementationsOf(typeof(EventsService)).GetValue(0));
            Console.WriteLine("Serving; clients open the repository " + Path.GetFullPath(repositoryFolder));
            Console.WriteLine("Type a line to raise it as a session event; an empty line or Ctrl+C stops.");

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                stop.Set();
            };
            Thread console = new Thread(delegate()
            {
                // At the end of the input (a server without a console) only Ctrl+C stops.
                string line;
                while ((line = Console.ReadLine()) != null && line.Length > 0)
                {
                    EventHookManager.TriggerEvent(SessionEvent.APPLICATION, RELAYED_SESSION_EVENT, line, false);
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
        /// Uses the services of a server through the proxies the factories hand out: subscribes to
        /// the session events the server relays, opens a connection, runs a query and pages through
        /// its results, commits a change, walks the navigation tree, reads a view, contents and an
        /// image, then prints the relayed events until the server tells it that it has shut down.
        /// </summary>
        /// <param name="repositoryFolder">The repository folder to open on the server.</param>
        public static int Client(string repositoryFolder)
        {
            ExtensionDirectory.Initialize();
            ECSession session = SessionManager.CreateSession(true, null);
            RepositoryConnectionService connections = RepositoryConnectionServiceFactory.GetService();
            PersistenceService persistence = PersistenceServiceFactory.GetService();
            NavigationService navigation = NavigationServiceFactory.GetService();
            ViewService views = ViewServiceFactory.GetService();
            ContentService contents = ContentServiceFactory.GetService();
            ImageService images = ImageServiceFactory.GetService();
            Console.WriteLine("Services: " + string.Join(", ", new object[] { connections, persistence, navigation, views, contents, images }.Select(service => service.GetType().Name)));

            // Session events raised in the server come back through the events service, and the
            // server tells its clients when it stops.
            ManualResetEvent told = new ManualResetEvent(false);
            EventHookManager.RegisterEventHook(new SessionEventPrinter());
            IEventsServiceContract events = (IEventsServiceContract)ExtensionDirectory.GetSharedImplementationsOf(Type.GetType("RENRALIO.ECSystem.ServiceModel.EventsServiceClient, RENRALIO.Backend")).GetValue(0);
            events.Subscribe();
            new ServerNoticeClient(told).IsProviderRegistered(Program.PLUGIN_ID);
            Console.WriteLine("Subscribed to session events");

            int result = 0;
            try
            {
                // A fault of the server comes back as the exception the server threw.
                string folder = Path.GetFullPath(repositoryFolder);
                try
                {
                    connections.Open(session, Program.PLUGIN_ID, Path.Combine(folder, "no-repository"), null, null);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Fault: " + e.GetType().FullName + ": " + e.Message);
                }

                RepositoryConnection connection = connections.Open(session, Program.PLUGIN_ID, folder, null, null);
                Console.WriteLine("Opened " + connection.DisplayLabel);

                // The results stay on the server and come over page by page.
                ICCFWork schema = persistence.LocateSchema(connection, Program.PLUGIN_ID, 1, 0, SchemaMatchType.LatestReadCompatible);
                ICCLInstance readme;
                using (QueryResults documents = persistence.ExecuteQuery(connection, QueryHelper.CreateQuery(schema, false, true, "Document"), new ECQuerySettings(2, LoadModifiers.None, null)))
                {
                    List<ICCLInstance> all = documents.ElementsInAllPages.ToList();
                    Console.WriteLine("Query: " + documents.Count + " documents in " + documents.PageCount + " pages: " + string.Join(", ", all.Select(document => document["FileName"].StringValue)));
                    readme = all.First(document => document.InstanceId == "d-readme");
                }

                ChangeSet changeSet = new ChangeSet();
                changeSet.Add(readme, ChangeSetElementState.Existing);
                readme.SetAsString("Description", "Changed by a remote client");
                persistence.CommitChangeSet(connection, changeSet);
                Console.WriteLine("Committed: " + readme["FileName"].StringValue + " is '" + readme["Description"].StringValue + "'");

                NavNode root = navigation.GetRootNodes(session, 10, null).ElementsInAllPages.Single();
                NavigationResults children = navigation.GetChildren(connection, root, 10);
                Console.WriteLine("Navigation: " + root.Label + " holds " + string.Join(", ", children.ElementsInAllPages.Select(node => node.Label)));

                ECView view = views.GetView(connection, null, null, null, null);
                Console.WriteLine("View: " + string.Join(", ", view.ContentGroups.Select(group => group.Name)));

                ContentGroup folders = view.ContentGroups.First(group => group.Name == Program.PLUGIN_ID + ":Folder");
                using (ContentServicePageableContainer rows = contents.GetContents(connection, folders, null, 10))
                {
                    Console.WriteLine("Contents: " + string.Join(", ", rows.ElementsInAllPages.Select(row => ((ICCLInstance)row.Element)["Name"].StringValue)));
                }

                ImageKey key = images.GetKeyFromClass(connection, schema.GetClass("Document"), new Size(16, 16), null);
                ECImage image = images.GetImage(connection, key);
                Console.WriteLine("Image: " + key.Moniker + " " + image.Image.Width + "x" + image.Image.Height);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed: " + e.GetType().Name + ": " + e.Message);
                result = 1;
            }

            Console.WriteLine("Waiting for the server to stop");
            told.WaitOne();
            return result;
        }

        /// <summary>
        /// Prints the session events relayed to this process.
        /// </summary>
        private class SessionEventPrinter : IEventHookHandler
        {
            public string[] ApplicationTypes
            {
                get { return new string[] { SessionEvent.APPLICATION }; }
            }

            public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
            {
                Console.WriteLine("Session event: " + args);
                return true;
            }
        }

        /// <summary>
        /// The repository connection service seen as an ECService only: a client of it is told
        /// through <see cref="IECServiceContractCallback.ServiceHostHasClosed"/> when the server
        /// closes the service.
        /// </summary>
        [ServiceContract(ConfigurationName = "ServerNotices", CallbackContract = typeof(IECServiceContractCallback))]
        public interface IServerNotices : IECServiceContract<RepositoryConnectionServicePolicy>
        {
        }

        /// <summary>
        /// A client of <see cref="IServerNotices"/> that prints and signals when the server has shut
        /// down.
        /// </summary>
        private class ServerNoticeClient : ECServiceClient<IServerNotices, RepositoryConnectionServicePolicy>
        {
            public ServerNoticeClient(ManualResetEvent told)
                : base(new InstanceContext(new ServerNotices(told)), "ServerNotices")
            {
            }

            private class ServerNotices : IECServiceContractCallback
            {
                private readonly ManualResetEvent m_told;

                public ServerNotices(ManualResetEvent told)
                {
                    m_told = told;
                }

                public void ServiceHostHasClosed()
                {
                    Console.WriteLine("Told: the server has shut down");
                    m_told.Set();
                }
            }
        }

        #endregion
    }
}
