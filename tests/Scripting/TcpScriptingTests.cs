/*
 * Runs a TcpScriptServer on a loopback port chosen by the system and drives it with
 * TcpScriptClient, one connection per command. One test sends ID? and a Calc.Add call twice, then
 * checks that deactivation closes the port. The other shows that a handler exception ends only
 * that connection's exchange.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml;
using RALDAREN.Scripting;
using Xunit;

namespace RALDAREN.Scripting.Tests
{
    /// <summary>
    /// A command handler that fails on one command.
    /// </summary>
    public class FailingHandler : IScriptCommandHandler
    {
        /// <summary>
        /// Throws for any command beginning with FAIL and answers done to everything else, so the
        /// server's handling of a handler exception can be observed.
        /// </summary>
        public string ProcessCommand(string command)
        {
            if (command.StartsWith("FAIL")) { throw new InvalidOperationException("broken"); }
            return "done";
        }
    }

    public class TcpScriptingTests
    {
        #region Helpers
        /// <summary>
        /// Runs one client exchange with a time limit, so that a hang fails the test.
        /// </summary>
        private static string Exchange(int port, string command)
        {
            // The exchange runs on a pool thread so that the wait below can give up on it.
            Task<string> exchange = Task.Run(() =>
            {
                TcpScriptClient client = new TcpScriptClient("127.0.0.1", port);
                Assert.True(client.Connect());
                string response = client.ProcessCommand(command);
                Assert.True(client.Disconnect());
                return response;
            });
            // Wait returns false after ten seconds, which fails the test; an assertion failing
            // inside the task makes Wait throw an AggregateException instead.
            Assert.True(exchange.Wait(TimeSpan.FromSeconds(10)), "no response to " + command);
            return exchange.Result;
        }
        #endregion

        [Fact]
        public void ClientAndServerExchangeCommandsUntilDeactivated()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndPoint once
            // Activate succeeds.
            TcpScriptServer server = new TcpScriptServer("127.0.0.1", 0, XMLScriptManagerTests.CreateManager());
            Assert.True(server.Activate());
            int port = server.LocalEndPoint.Port;
            Assert.NotEqual(0, port);

            // Two rounds show the server accepts a new connection after the previous client has
            // disconnected.
            for (int round = 0; round < 2; round++)
            {
                XmlDocument id = new XmlDocument();
                id.LoadXml(Exchange(port, "ID?"));
                Assert.Equal("Bench", ((XmlElement)id.SelectSingleNode("response/id")).GetAttribute("name"));

                XmlDocument sum = new XmlDocument();
                sum.LoadXml(Exchange(port, XMLScriptManagerTests.Call("Calc.Add", "20", "22")));
                Assert.Equal("42", sum.SelectSingleNode("response/retvals/retval").InnerText);
            }

            Assert.True(server.Deactivate());
            Assert.False(server.IsActive);
            TcpScriptClient late = new TcpScriptClient("127.0.0.1", port);
            // Nothing listens on the port after Deactivate, so connecting throws.
            Assert.Throws<SocketException>(() => late.Connect());
        }

        [Fact]
        public void AFailingHandlerEndsOnlyItsOwnExchange()
        {
            TcpScriptServer server = new TcpScriptServer("127.0.0.1", 0, new FailingHandler());
            Assert.True(server.Activate());
            int port = server.LocalEndPoint.Port;

            // The failed exchange gives a null response, yet the next connection is still served.
            Assert.Null(Exchange(port, "FAIL"));
            Assert.Equal("done", Exchange(port, "ID?"));
            Assert.True(server.Deactivate());
        }
    }
}
