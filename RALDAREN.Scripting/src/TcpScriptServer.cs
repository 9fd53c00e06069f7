using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RALDAREN.Scripting
{
    public class TcpScriptServer : ScriptServerBase
    {
        private string _ip_string;
        private int _port;
        private SocketPermission _perm;
        private TcpListener _listener;
        private Thread _proc_thread;

        public TcpScriptServer(string ip_string, int port, IScriptCommandHandler command_handler) 
            : base(command_handler)
        {
            _ip_string = ip_string;
            _port = port;
            _perm = new SocketPermission(NetworkAccess.Accept, TransportType.Tcp, ip_string, port);
            _listener = new TcpListener(IPAddress.Parse(_ip_string), port);
        }

        public TcpScriptServer(string ip_string, int port)
       {
            _ip_string = ip_string;
            _port = port;
            _perm = new SocketPermission(NetworkAccess.Accept, TransportType.Tcp, ip_string, port);
            _listener = new TcpListener(IPAddress.Parse(_ip_string), port);
       }


       // this property is useful when we are passing 0 as the port - in that case it will dynamically assign a port number we don't otherwise know
       // don't use until after activating the server
       public IPEndPoint LocalEndPoint
       {
		   get
		   {
                return _listener.LocalEndpoint as IPEndPoint;
		   }
       }
        

       protected override bool ActivateServer()
       {
            if(_proc_thread == null)
            {
                _listener.Start();

                _proc_thread = new Thread(_AcceptClients);
                _proc_thread.Name = "Server Thread";
                _proc_thread.Priority = ThreadPriority.Highest;
                _proc_thread.Start();
            }

            return true;
        }

        protected override bool DeactivateServer()
        {
            if((_proc_thread != null) && _proc_thread.IsAlive)
            {
                _proc_thread.Abort();
                _proc_thread = null;
                _listener.Stop();
            }

            return true;
        }

        private void _AcceptClients()
        {
            while(true)
            {
                _ProcessClient();
            }
        }

        private void _ProcessClient()
        {
            Socket s = _listener.AcceptSocket();
            try
            {
                if(s.Connected)
                {
                    string sbuf;
                    byte[] buf;

                    NetworkStream stream = new NetworkStream(s);

                    // read the command which is a string of chars that ends with "\r\n"
                    buf = new byte[1];
                    sbuf = "";
                    do 
                    {
                        if (stream.Read(buf, 0, 1) == 0)
                        {
                            stream.Close();
                            s.Close();
                            return;
                        }
                        sbuf += StringEncoding.GetString(buf, 0, 1);
                    }
                    while (!sbuf.EndsWith("\r\n"));

                    // "ProcessCommand" returns a string, and here we finish this string with "\r\n" characters
                    string sresp = CommandHandler.ProcessCommand(sbuf) + "\r\n";

                    // return the response (note that we use a CRLF to terminate the string)
                    byte[] resp_bytes = StringEncoding.GetBytes(sresp);
                    stream.Write(resp_bytes, 0, resp_bytes.Length);

                    stream.Close();
                }
            }
            catch(Exception)
            {
                // A client that drops mid-command, or a handler that fails, ends only this client.
            }
            finally
            {
                s.Close();
            }
        }
    }
}
