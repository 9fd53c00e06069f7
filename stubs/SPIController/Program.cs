/*
 * Stand-in for the SPIController host program, which programs the board's chips and is not part
 * of this project. It reads its TCP port from the <TCPAddr Parameter="..."/> of the
 * <Section Type="SPI CFG"> in the SPI.cfg of its own folder, and serves a scriptable object named
 * Control on 127.0.0.1 through the project's own TcpScriptServer and XMLScriptManager until it is
 * killed. Control keeps the bytes written at each address in memory and has no hardware and no
 * user interface behind it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using RALDAREN.Scripting;

namespace SPIController
{
    /// <summary>
    /// The methods that SpiControllerAutomation calls as "Control.Method".
    /// </summary>
    public class Control : IScriptable
    {
        #region Fields
        private Dictionary<int, byte[]> _registers = new Dictionary<int, byte[]>();
        private string _deviceConfigurationFile;
        #endregion

        #region IScriptable Members
        public string Name { get; set; } = "Control";
        public string Description { get; set; } = "SPIController stand-in";
        #endregion

        #region Scriptable Methods
        /// <summary>
        /// Keeps the bytes of "b0, b1, ...", least significant first, at the address.
        /// </summary>
        [Scriptable]
        public void SPIWrite(int address, string values, int bitLength)
        {
            _registers[address] = values.Split(',').Select(v => Convert.ToByte(v.Trim())).ToArray();
        }

        /// <summary>
        /// Returns the kept bytes as "b0,b1,...", as many as bitLength needs, with zeros where
        /// nothing was written.
        /// </summary>
        [Scriptable]
        public string SPIRead(int address, int bitLength)
        {
            byte[] kept;
            _registers.TryGetValue(address, out kept);
            byte[] bytes = new byte[(bitLength + 7) / 8];
            if (kept != null)
            {
                Array.Copy(kept, bytes, Math.Min(kept.Length, bytes.Length));
            }
            return string.Join(",", bytes);
        }

        [Scriptable]
        public void UpdateUIPerAddrAndValArray(int address, ulong value, int bitLength)
        {
            Console.WriteLine("UI: 0x{0:X} = 0x{1:X} ({2} bits)", address, value, bitLength);
        }

        [Scriptable]
        public void NewCfg(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Configuration file not found.", file);
            }
            _deviceConfigurationFile = file;
            Console.WriteLine("Configuration: " + _deviceConfigurationFile);
        }

        [Scriptable]
        public void UpdateUserInterface()
        {
            Console.WriteLine("UI: updated");
        }
        #endregion
    }

    public static class Program
    {
        public static void Main()
        {
            string spiCfgFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SPI.cfg");
            XElement spiCfgSection = XDocument.Load(spiCfgFile).Root.Elements("Section")
                .Single(elem => (string)elem.Attribute("Type") == "SPI CFG");
            int port = (int)spiCfgSection.Element("TCPAddr").Attribute("Parameter");

            ScriptConfig config = new ScriptConfig("SPIController", "SPIController stand-in", "1.0");
            config.AddObject(new Control());

            TcpScriptServer server = new TcpScriptServer("127.0.0.1", port, new XMLScriptManager(config));
            server.Activate();
            Console.WriteLine("Serving Control on 127.0.0.1:" + server.LocalEndPoint.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
