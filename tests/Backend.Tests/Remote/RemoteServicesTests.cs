using System;
using System.IO;
using Xunit;

namespace RENRALIO.Tests.Remote
{
    /// <summary>
    /// The example host serves a copy of the sample repository in one process ("serve",
    /// ExtensionDirectory.StartWcfServiceHosting on the endpoints of its App.config) and uses it
    /// from another ("client", whose client.ecom.config makes the factories hand out the proxies).
    /// </summary>
    public class RemoteServicesTests : IDisposable
    {
        private readonly TestRepository m_repository = new TestRepository();

        public void Dispose()
        {
            m_repository.Dispose();
        }

        [Fact]
        public void HostedServicesReturnFaultsAsTheServersExceptionsAndTellTheirClientsWhenTheyStop()
        {
            using (ExampleHostProcess server = Serve())
            using (ExampleHostProcess client = Client())
            {
                Assert.Equal("Fault: RENRALIO.EC.Persistence.Operations.ResourceNotExistException: The folder '"
                    + Path.Combine(m_repository.Folder, "no-repository") + "' does not hold a repository.", client.WaitForLine("Fault: "));
                client.WaitForLine("Subscribed");

                server.WriteLine("");
                server.WaitForLine("Services stopped");
                Assert.Equal(0, server.WaitForExit());
                client.WaitForLine("Told: the server has shut down");
            }
        }

        [Fact]
        public void ClientWorksThroughTheProxiesTheFactoriesHandOut()
        {
            using (ExampleHostProcess server = Serve())
            using (ExampleHostProcess client = Client())
            {
                Assert.Equal("Services: RepositoryConnectionServiceProxy, PersistenceServiceProxy, NavigationServiceProxy, ViewServiceProxy, ContentServiceProxy, ImageServiceProxy",
                    client.WaitForLine("Services: "));
                // The results come over from the server's container page by page.
                Assert.Equal("Query: 4 documents in 2 pages: readme.txt, alpha-spec.txt, beta-notes.txt, index.txt", client.WaitForLine("Query: "));
                client.WaitForLine("Committed: ");
                Assert.Equal("Navigation: " + Path.GetFileName(m_repository.Folder) + " holds Archive, Projects", client.WaitForLine("Navigation: "));
                Assert.Contains("StandInRepository:Document", client.WaitForLine("View: "));
                Assert.Equal("Contents: Projects, Archive", client.WaitForLine("Contents: "));
                Assert.Equal("Image: CCLanImage://StandInRepository:Document 16x16", client.WaitForLine("Image: "));

                // The server wrote the change back to its repository.
                Assert.Contains("Changed by a remote client", File.ReadAllText(Path.Combine(m_repository.Folder, "instances.xml")));
            }
        }

        [Fact]
        public void SessionEventsRaisedInTheServerReachTheSubscribedClient()
        {
            using (ExampleHostProcess server = Serve())
            {
                // A subscriber that ends without closing its channel does not stop the relay to
                // the subscribers after it.
                using (ExampleHostProcess ended = Client())
                {
                    ended.WaitForLine("Subscribed");
                }
                using (ExampleHostProcess client = Client())
                {
                    client.WaitForLine("Subscribed");

                    server.WriteLine("relayed to the client");

                    Assert.Equal("Session event: relayed to the client", client.WaitForLine("Session event: "));
                }
            }
        }

        private ExampleHostProcess Serve()
        {
            ExampleHostProcess server = new ExampleHostProcess("serve \"" + m_repository.Folder + "\"");
            server.WaitForLine("Type a line");
            return server;
        }

        private ExampleHostProcess Client()
        {
            return new ExampleHostProcess("client \"" + m_repository.Folder + "\" -ecconfig:client.ecom.config");
        }
    }
}
