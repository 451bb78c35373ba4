/*
 * Checks that the client parameter inspector swaps a connection argument for a new connection
 * holding only its session, connection id and repository identifier, with empty extended data,
 * while leaving other arguments as they were.
 */
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.ServiceModel;
using Xunit;

namespace RENRALIO.Tests.Remote
{
    /// <summary>
    /// The client parameter inspector of the contracts sends a connection as the bare identity
    /// the host recovers its own connection from.
    /// </summary>
    public class ParameterInspectorTests
    {
        [Fact]
        public void AConnectionTravelsAsItsIdentityOnly()
        {
            using (TestRepository repository = new TestRepository())
            {
                RepositoryConnection connection = repository.Connection;
                object[] inputs = new object[] { connection, "other" };

                // BeforeCall changes the inputs array in place, so the test reads the outcome back
                // from that array.
                new CreateProxyRepositoryConnectionParameterInspector().BeforeCall("GetState", inputs);

                RepositoryConnection sent = Assert.IsType<RepositoryConnection>(inputs[0]);
                Assert.NotSame(connection, sent);
                Assert.Same(connection.Session, sent.Session);
                Assert.Equal(connection.ConnectionID, sent.ConnectionID);
                Assert.Equal(connection.RepositoryIdentifier.ECPluginID, sent.RepositoryIdentifier.ECPluginID);
                Assert.Equal(connection.RepositoryIdentifier.Location, sent.RepositoryIdentifier.Location);
                Assert.Empty(sent.ExtendedData.Keys);
                Assert.Equal("other", inputs[1]);
                // The session still maps the id to the original connection, so sending the copy
                // did not register it in its place.
                Assert.Same(connection, repository.Session[connection.ConnectionID]);
            }
        }
    }
}
