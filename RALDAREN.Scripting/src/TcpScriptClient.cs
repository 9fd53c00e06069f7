/*
 * Sends one text command per call over TCP and returns one line of reply, using the base class to
 * track whether the connection is open.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace RALDAREN.Scripting
{
    public class TcpScriptClient : ScriptClientBase
    {
        private string _ip_string;
        private TcpClient _client;
        private int _port;

        /// <summary>
        /// The address string is kept as given and parsed only in ConnectClient, so a malformed
        /// address fails when connecting.
        /// </summary>
        public TcpScriptClient(string ip_string, int port)
        { _ip_string = ip_string; _port = port; }

        public int Port
        { get { return _port; } set { _port = value; } }

        protected override bool ConnectClient()
        {
            _client = new TcpClient();
            // IPAddress.Parse accepts only a literal address, not a host name.
            _client.Connect(IPAddress.Parse(_ip_string), _port);
            return true;
        }

        protected override bool DisconnectClient()
        { _client.Close(); return true; }

        public override string ProcessCommand(string command)
        {
            string ret_val;
            NetworkStream ns = _client.GetStream();
            System.IO.StreamReader reader = new StreamReader(ns, StringEncoding);
            System.IO.StreamWriter writer = new StreamWriter(ns, StringEncoding);
            // Each command ends with CRLF and is flushed at once; ReadLine then waits for a full
            // reply line.
            writer.Write(command + "\r\n");
            writer.Flush();
            ret_val = reader.ReadLine();
            reader.Close(); writer.Close(); ns.Close();
            return ret_val;
        }
    }
}
