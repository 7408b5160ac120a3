/*
 * Checks the client's connection lifecycle against the listed databases: listing them, connecting
 * with or without an impersonated login, rejecting ids that cannot be used, ending the connection
 * through Disconnect or Dispose, and draining the queued log. Most tests take a connected client
 * from TestSupport.Connect, whose default target is database 45 according to these assertions. The
 * failure cases build a bare client instead, so no earlier connection state affects them.
 */
using System.Linq;
using Xunit;
using PriraTor.Connectors.HPRecordsManager.Library;

namespace RecordsManagerClient.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void GetDatabasesListsOnlyValidDatabases()
        {
            IRecordsManagerClient client = new PriraTor.Connectors.HPRecordsManager.Library.RecordsManagerClient();
            string[] names, ids;
            string error_message;

            // GetDatabases reports success through its return value and fills names and ids as
            // parallel arrays in the same order, so index 0 of each describes database 45.
            Assert.True(client.GetDatabases(out names, out ids, out error_message));
            Assert.Equal(new[] { "45", "71" }, ids);
            Assert.Equal(new[] { "Records Main", "Records Legacy" }, names);
        }

        [Fact]
        public void ConnectSetsTheConnectionState()
        {
            using (var client = TestSupport.Connect())
            {
                Assert.True(client.IsConnected);
                Assert.Equal("45", client.CurrentDatabaseID);
                Assert.Equal("Mr John Smith -lu 1", client.CurrentUserID);
                // Connection is tracked per database: being connected to 45 does not make the
                // other listed database, 71, report as connected.
                Assert.True(client.IsDatabaseConnected("45"));
                Assert.False(client.IsDatabaseConnected("71"));
            }
        }

        [Fact]
        public void ConnectFailsForUnknownOrUnavailableDatabases()
        {
            var client = new PriraTor.Connectors.HPRecordsManager.Library.RecordsManagerClient();
            string error_message;

            // An empty login string is passed. The two failures are told apart only by their
            // message: an id that cannot be found versus one that is found but cannot be opened.
            Assert.False(client.Connect("XX", "", out error_message));
            Assert.Equal("Could not find Database Id XX.", error_message);
            Assert.False(client.Connect("99", "", out error_message));
            Assert.Equal("Could not connect to the database.", error_message);
            Assert.False(client.IsConnected);
        }

        [Fact]
        public void ImpersonatedConnectUsesThatLogin()
        {
            using (var client = TestSupport.Connect(TestSupport.MainDatabase, "mjones"))
            {
                Assert.Equal("mjones", client.ImpersonatedLoginName);
                Assert.Equal("Ms Mary Jones -lu 2", client.CurrentUserID);
            }

            var other = new PriraTor.Connectors.HPRecordsManager.Library.RecordsManagerClient();
            string error_message;
            // An unknown login makes Connect fail outright, and the client is left unconnected.
            Assert.False(other.Connect(TestSupport.MainDatabase, "nobody", out error_message));
            Assert.False(other.IsConnected);
        }

        [Fact]
        public void DisconnectAndDisposeEndTheConnection()
        {
            var client = TestSupport.Connect();
            // Disconnect resets the identifying properties to empty strings, not null.
            client.Disconnect();
            Assert.False(client.IsDatabaseConnected("45"));
            Assert.Equal("", client.CurrentDatabaseID);
            Assert.Equal("", client.ImpersonatedLoginName);

            var disposed = TestSupport.Connect();
            disposed.Dispose();
            Assert.False(disposed.IsConnected);
        }

        [Fact]
        public void GetQueuedLogMessagesEmptiesTheQueue()
        {
            var client = TestSupport.Connect();

            var messages = client.GetQueuedLogMessages();
            Assert.Contains(messages, m => m.LogMessage == "Found Database ID = 45" && m.LogLevel == LogLevel.InfoNormal);
            // The queue is drained by the call, so a second call straight afterwards returns
            // nothing.
            Assert.Empty(client.GetQueuedLogMessages());
        }
    }
}
