/*
 * Exposes a Greeter object through a TCP script server on the loopback interface and calls it with
 * a client. It first sends the CONFIG? query, then an XML command that names Greeter.Greet and
 * passes both arguments as text. The client reconnects before each command, and a standalone
 * ExpressionEvaluator then computes an expression over a named variable.
 */
using System;
using System.Linq;
using RALDAREN.Scripting;
using RALDAREN.Scripting.Expression;

namespace ScriptingExample
{
    /// <summary>
    /// A scriptable object that the server exposes as "Greeter".
    /// </summary>
    public class Greeter : IScriptable
    {
        public string Name { get; set; } = "Greeter";
        public string Description { get; set; } = "Says hello.";

        [Scriptable(Description = "Greets someone a number of times.")]
        public string Greet(string who, int times)
        {
            // With times 2 this gives "Hello world! Hello world!", and with times 0 an empty
            // string. A negative count makes Enumerable.Repeat throw ArgumentOutOfRangeException.
            return string.Join(" ", Enumerable.Repeat("Hello " + who + "!", times));
        }
    }

    public static class Program
    {
        public static void Main()
        {
            ScriptConfig config = new ScriptConfig("Example", "Scripting example", "1.0");
            config.AddObject(new Greeter());

            // Port 0 lets the operating system pick a free port, which is why the actual port is
            // read back from LocalEndPoint before the client connects.
            TcpScriptServer server = new TcpScriptServer("127.0.0.1", 0, new XMLScriptManager(config));
            server.Activate();
            int port = server.LocalEndPoint.Port;

            // The server answers one command for each connection.
            TcpScriptClient client = new TcpScriptClient("127.0.0.1", port);
            client.Connect();
            Console.WriteLine(client.ProcessCommand("CONFIG?"));
            client.Disconnect();

            client.Connect();
            // The command is addressed as object Name dot method, and both arguments travel as
            // text, so "2" must be converted to the int parameter times.
            Console.WriteLine(client.ProcessCommand(
                "<command name=\"Greeter.Greet\"><args><arg>world</arg><arg>2</arg></args></command>"));
            client.Disconnect();

            server.Deactivate();

            ExpressionEvaluator evaluator = new ExpressionEvaluator();
            evaluator.Variables.Add("rate", 61.44);
            // With rate 61.44 the expression evaluates to 61.44 * 2 + 1 = 123.88.
            Console.WriteLine("rate * 2 + 1 = " + evaluator.Evaluate("rate * 2 + 1"));
        }
    }
}
