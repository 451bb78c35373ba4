/*
 * Drives the repository connection service against a TestRepository, which supplies a folder, a
 * session and a connection and is disposed at the end of each test. Connections are opened through
 * the service that RepositoryConnectionServiceFactory returns. They are then checked from three
 * sides: the session's own index by connection ID, the service's lists and identifiers, and the
 * repository events seen by a hook registered with the shared EventHookManager. Further tests
 * cover XML round trips that map sessions and connections back to the live objects, an unknown
 * plugin ID, and creating a repository from its creation properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using Xunit;

namespace RENRALIO.Tests.ECSystem
{
    /// <summary>
    /// Sessions open, list, inspect and close connections to repository folders through the
    /// repository connection service of the factory, which hands each call to the stand-in's
    /// connection provider.
    /// </summary>
    public class ConnectionTests
    {
        /// <summary>
        /// Taken from TestRepository so that the ID used here and the one the repository works with
        /// cannot drift apart.
        /// </summary>
        private const string PluginId = TestRepository.PluginId;

        private static RepositoryConnectionService Service
        {
            get { return RepositoryConnectionServiceFactory.GetService(); }
        }

        [Fact]
        public void ASessionOpensListsAndClosesAConnection()
        {
            using (TestRepository repository = new TestRepository())
            using (RepositoryEventRecorder events = new RepositoryEventRecorder())
            {
                // A session apart from repository.Session, so the lists below can show that
                // connections are kept per session.
                ECSession session = SessionManager.CreateSession(false, null);
                // Opening registers the connection in this session under its ConnectionID, which
                // the indexer lookup on the next line relies on.
                RepositoryConnection connection = Service.Open(session, PluginId, repository.Folder, null, null);

                Assert.Same(connection, session[connection.ConnectionID]);
                // The same single connection is found whether the list is unfiltered, filtered by
                // plugin ID, or filtered by the connection's repository identifier.
                Assert.Equal(new[] { connection }, Service.GetOpenConnections(session, null));
                Assert.Equal(new[] { connection }, Service.GetOpenConnections(session, PluginId, null));
                Assert.Equal(new[] { connection }, Service.GetOpenConnections(session, connection.RepositoryIdentifier, null));
                // The repository's own session does not see a connection opened in another
                // session.
                Assert.DoesNotContain(connection, Service.GetOpenConnections(repository.Session, null));

                RepositoryIdentifier identifier = Service.GetIdentifier(session, PluginId, repository.Folder, null);
                Assert.Equal(PluginId, identifier.ECPluginID);
                // The identifier stores the folder as a full path, so it is compared with
                // Path.GetFullPath of the folder given.
                Assert.Equal(Path.GetFullPath(repository.Folder), identifier.Location);
                Assert.Equal(identifier.Location, connection.RepositoryIdentifier.Location);
                // Known repositories are matched by Location rather than by reference.
                Assert.Contains(Service.GetKnownRepositories(session, null), known => known.Location == identifier.Location);
                Assert.Contains(Service.GetKnownRepositories(session, PluginId, null), known => known.Location == identifier.Location);

                // The format has exactly one field, User. Asked with true, it comes filled with
                // the current user name; asked with false, its value is left null.
                ConnectionFieldInfo user = Service.GetConnectionFormat(session, PluginId, true, null).Fields.Single();
                Assert.Equal("User", user.ID);
                Assert.Equal(Environment.UserName, user.Value);
                Assert.Null(Service.GetConnectionFormat(session, PluginId, false, null).Fields.Single().Value);

                Assert.Equal(ConnectionState.Open, Service.GetState(connection, null));
                // After Close the state reads Closed, even though the session no longer holds the
                // connection.
                Service.Close(connection, null);

                Assert.Equal(ConnectionState.Closed, Service.GetState(connection, null));
                Assert.False(session.Contains(connection.ConnectionID));
                Assert.Empty(Service.GetOpenConnections(session, null));
                // For this connection only the two post events are recorded, the open one before
                // the close one.
                Assert.Equal(new[] { "OpenConnectionPost", "CloseConnectionPost" }, events.Codes(connection));
            }
        }

        [Fact]
        public void DeserializedSessionsAndConnectionsComeBackAsTheLiveOnes()
        {
            using (TestRepository repository = new TestRepository())
            {
                // Reading back the XML of a live connection or session yields the very object this
                // process holds, not a copy.
                Assert.Same(repository.Connection, XmlRoundTrip.Through(repository.Connection));
                Assert.Same(repository.Session, XmlRoundTrip.Through(repository.Session));

                // A session this process does not hold comes back as a new live session of its id.
                string newId = Guid.NewGuid().ToString();
                // The session ID in the XML is swapped for a new GUID, so the reader meets an ID
                // that SessionManager does not know yet.
                ECSession unknown = (ECSession)XmlRoundTrip.Read(XmlRoundTrip.Write(repository.Session).Replace(repository.Session.ID, newId));
                Assert.Equal(newId, unknown.ID);
                // The read registers the new session, so SessionManager then returns that same
                // object for its ID.
                Assert.Same(unknown, SessionManager.GetSession(newId));

                // A connection its session no longer holds stays the copy read, in the live session.
                RepositoryConnection closed = Service.Open(repository.Session, PluginId, repository.Folder, null, null);
                // The XML is taken while the connection is still open. After Close its session no
                // longer holds it, so the read below has no live connection to return.
                string closedXml = XmlRoundTrip.Write(closed);
                Service.Close(closed, null);
                RepositoryConnection copy = (RepositoryConnection)XmlRoundTrip.Read(closedXml);
                Assert.NotSame(closed, copy);
                Assert.Equal(closed.ConnectionID, copy.ConnectionID);
                // The copy's Session still resolves to the live repository session.
                Assert.Same(repository.Session, copy.Session);
            }
        }

        [Fact]
        public void AnUnknownPluginIdFailsWithProviderNotFound()
        {
            using (TestRepository repository = new TestRepository())
            {
                // Opening and listing known repositories fail the same way when no provider has
                // the plugin ID.
                Assert.Throws<ProviderNotFoundException>(() => Service.Open(repository.Session, "NoSuchPlugin", repository.Folder, null, null));
                Assert.Throws<ProviderNotFoundException>(() => Service.GetKnownRepositories(repository.Session, "NoSuchPlugin", null));
            }
        }

        [Fact]
        public void ARepositoryIsCreatedFromItsCreationProperties()
        {
            using (TestRepository repository = new TestRepository())
            {
                string folder = Path.Combine(repository.Folder, "created");
                // The plugin offers exactly one creation property class. An instance of it is
                // filled in with the folder where the new repository goes.
                ICCLInstance instance = Service.GetCreationProperties(repository.Session, PluginId, null).Single().CreateInstance();
                instance.SetAsString("Location", folder);

                RepositoryIdentifier created = Service.Create(repository.Session, PluginId, instance, null);

                Assert.Equal(PluginId, created.ECPluginID);
                // The returned identifier carries the plugin ID and the full path of the folder
                // that was set.
                Assert.Equal(Path.GetFullPath(folder), created.Location);
            }
        }

        /// <summary>
        /// Records the repository events raised while it is registered.
        /// </summary>
        private sealed class RepositoryEventRecorder : IEventHookHandler, IDisposable
        {
            /// <summary>
            /// Events in the order the hook received them.
            /// </summary>
            private readonly List<RepositoryConnectionEvent> m_events = new List<RepositoryConnectionEvent>();

            public RepositoryEventRecorder()
            {
                // The constructor registers and Dispose unregisters, so a using block bounds what
                // is recorded by this process-wide hook.
                EventHookManager.RegisterEventHook(this);
            }

            public string[] ApplicationTypes
            {
                // Only hooks listing the repository application type receive repository events.
                get { return new[] { RepositoryEvent.APPLICATION }; }
            }

            public bool EventCallback(string application, int hookCode, object args, ref int returnCode)
            {
                // Arguments of other kinds raised under the same application type are skipped.
                RepositoryConnectionEvent connectionEvent = args as RepositoryConnectionEvent;
                if (connectionEvent != null)
                {
                    m_events.Add(connectionEvent);
                }
                // Returning false reports the event as not handled, so this recorder's return code
                // takes no part in what the event returns.
                return false;
            }

            public IEnumerable<string> Codes(RepositoryConnection connection)
            {
                // Codes are matched to the connection with == and turned into RepositoryEventCode
                // names, so tests compare readable strings such as OpenConnectionPost.
                return m_events.Where(e => e.RepositoryConnection == connection).Select(e => ((RepositoryEventCode)e.EventCode).ToString());
            }

            public void Dispose()
            {
                EventHookManager.UnregisterEventHook(this);
            }
        }
    }
}
