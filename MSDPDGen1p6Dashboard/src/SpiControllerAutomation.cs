/*
 * Drives an external SPI controller program. It finds the executable through the registry,
 * rewrites two XML configuration files so the device file, automation flag and TCP port agree, and
 * starts the process. It then exchanges small XML command documents with the program through a TCP
 * script client, using one connection per command. Writes also pass to the nested MacroRecorder,
 * which keeps them only while recording and can save them as a macro file. Settings travel either
 * through the XML-attribute properties or through an SPIAutomationSettings snapshot. The Exited
 * handler clears the active flag and forwards the exit.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using DortaTor.Common;
using RALDAREN.Scripting;
using System.Text;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using Microsoft.Win32;
using System.Xml;

namespace MSDPDGen1p6Dashboard
{
    [XmlRoot]
    public class SpiControllerAutomation
    {
        /// <summary>
        /// One Process object serves every launch. Its StartInfo.FileName is also where the
        /// executable path behind Path, IsLocated and the settings snapshot is stored.
        /// </summary>
        private Process _spiController;
        private TcpScriptClient _scriptClient;
        private MacroRecorder _recorder;
        /// <summary>
        /// When true, each Write is followed by a second command asking the controller to refresh
        /// its UI for that address.
        /// </summary>
        private bool _autoUpdateUI;
        /// <summary>
        /// Set only after Start succeeds and cleared by the Exited handler. IsActive combines it
        /// with HasExited.
        /// </summary>
        private bool _isActive;
        private string _devCfgFile;

        #region Constructors and Interface

        /// <summary>
        /// The default port 55000 is passed down to the script client.
        /// </summary>
        public SpiControllerAutomation()
            : this(55000)
        { }

        public SpiControllerAutomation(int tcpPort)
            : this(new TcpScriptClient("127.0.0.1", tcpPort))
        { }

        /// <summary>
        /// Looks up the install folder in the registry. If the executable is not there, FileName
        /// stays empty until Path or ApplyAutomationSettings sets it. EnableRaisingEvents must be
        /// on, or Exited never fires.
        /// </summary>
        public SpiControllerAutomation(TcpScriptClient scriptClient)
        {
            _spiController = new Process();
            _spiController.EnableRaisingEvents = true;
            _spiController.Exited += new EventHandler(_spiController_Exited);
            _spiController.StartInfo = new ProcessStartInfo();

            string spiPath = FindSPIControllerPath();
            string exePath = System.IO.Path.Combine(spiPath, "SPIController.exe");
            if (File.Exists(exePath))
            {
                _spiController.StartInfo.FileName = exePath;
            }

            _scriptClient = scriptClient;
            _recorder = new MacroRecorder();
            _autoUpdateUI = true;
            _isActive = false;
        }

        /// <summary>
        /// The finalizer kills a controller process that is still running. Kill acts only when
        /// IsActive, so a process that was never started is left alone.
        /// </summary>
        ~SpiControllerAutomation()
        {
            Kill();
        }

        public event EventHandler ProcessExited;

        /// <summary>
        /// Builds a new snapshot on each read, so editing it changes nothing here until it is
        /// passed to ApplyAutomationSettings.
        /// </summary>
        public SPIAutomationSettings AutomationSettingsControl
        {
            
            get 
            { 
                return new SPIAutomationSettings 
                { 
                    Port = _scriptClient.Port, 
                    Path = _spiController.StartInfo.FileName, 
                    DeviceConfigurationFile = _devCfgFile, 
                    AutoUpdateUI = _autoUpdateUI 
                };
            }

        }

        public MacroRecorder Recorder
        {
            get { return _recorder; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The port is stored on the script client itself. The next Launch writes this value into
        /// SPI.cfg.
        /// </summary>
        [XmlAttribute]
        public int TcpPort
        {
            get { return _scriptClient.Port; }
            
            set 
            {
                _scriptClient.Port = value;
            }
        }

        [XmlAttribute]
        public bool AutoUpdateUI
        {
            get { return _autoUpdateUI; }
            set { _autoUpdateUI = value; }
        }

        [XmlAttribute]
        public string DeviceConfigurationFile
        {
            get { return _devCfgFile; }
            set { _devCfgFile = value; }
        }

        [XmlAttribute]
        public string Path
        {
            get { return _spiController.StartInfo.FileName; }
            set { _spiController.StartInfo.FileName = value; }
        }

        /// <summary>
        /// True only after a successful Launch and while the process has not exited. The flag is
        /// checked first, so HasExited is never queried on a process that was never started.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive && !_spiController.HasExited; }            
        }

        /// <summary>
        /// Both the executable and the device configuration file must exist. A null path yields
        /// false instead of throwing.
        /// </summary>
        public bool IsLocated
        {
            get { return File.Exists(_spiController.StartInfo.FileName) && File.Exists(_devCfgFile); }
        }

        #endregion

        #region Public Interface

        public void ApplyAutomationSettings(SPIAutomationSettings settingsControl)
        {
            _scriptClient.Port = settingsControl.Port;
            _spiController.StartInfo.FileName = settingsControl.Path;
            _devCfgFile = settingsControl.DeviceConfigurationFile;
            _autoUpdateUI = settingsControl.AutoUpdateUI;
        }

        /// <summary>
        /// Both configuration files are rewritten before Start, so the controller reads the patched
        /// values when it starts. SPI.cfg is looked for beside the executable first, then in a
        /// fixed subfolder of the common application data folder. Launch throws if the process is
        /// already running, if either located file is missing, or if Start reports failure.
        /// </summary>
        public void Launch()
        {
            if (!IsActive)
            {
                if (IsLocated)
                {
                    string exePath = _spiController.StartInfo.FileName;
                    string exeDir = System.IO.Path.GetDirectoryName(exePath);
                    string spiCfgFile = System.IO.Path.Combine(exeDir, "SPI.cfg");
                    if (!File.Exists(spiCfgFile))
                    {
                        var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        spiCfgFile = System.IO.Path.Combine(programData, "DortaTor\\SPIController\\Auxiliary\\SPI.cfg");
                    }
                    
                    _PrepareDevCfgFile(_devCfgFile);
                    _PrepareSpiCfgFile(spiCfgFile, _devCfgFile);

                    // The process starts in the executable's own folder.
                    _spiController.StartInfo.WorkingDirectory = exeDir;
                    if (_spiController.Start())
                    {
                        _isActive = true;
                    }
                    else
                    {
                        throw new Exception("Error starting SPIController executable.");
                    }
                }
                else
                {
                    throw new Exception("SPIController executable not found.");
                }
            }
            else
            {
                throw new Exception("SPIController executable is already active.");
            }
        }
      
        /// <summary>
        /// Does nothing unless IsActive. The Exited handler then clears the flag.
        /// </summary>
        public void Kill()
        {
            if (IsActive)
            {
                _spiController.Kill();
            }
        }

        /// <summary>
        /// Bytes from ToBytes are sent as a comma-separated decimal list together with the bit
        /// length, so bytes 0x12 and 0xAB become "18, 171". The optional UI refresh sends the same
        /// data converted to ulong. The recorder is notified last, so a write whose command throws
        /// is never recorded.
        /// </summary>
        public void Write(int address, BitVector data)
        {
            string[] byteStrings = Array.ConvertAll<byte, String>(data.ToBytes(), Convert.ToString);
            string dataString = String.Join(", ", byteStrings);

            _ProcessCommand("Control.SPIWrite", address, dataString, data.Length);

            if (_autoUpdateUI)
            {
                _ProcessCommand("Control.UpdateUIPerAddrAndValArray", address, (ulong)data, data.Length);
            }

            _recorder.NotifyWrite(address, data);
        }

        /// <summary>
        /// Expects the reply as comma-separated byte numbers. Convert.ToByte accepts the space
        /// after each comma, so "18, 171" becomes bytes 18 and 171, which are wrapped in a
        /// BitVector of bitLength bits.
        /// </summary>
        public BitVector Read(int address, int bitLength)
        {
            string response = _ProcessCommand("Control.SPIRead", address, bitLength);
            string[] byteStrings = response.Split(new char[] { ',' });
            byte[] resultBytes = Array.ConvertAll<string, byte>(byteStrings, Convert.ToByte);
            return new BitVector(bitLength, resultBytes);
        }

        /// <summary>
        /// Patches the new file before asking the running controller to load it. The name is stored
        /// only after that command succeeds.
        /// </summary>
        public void LoadNewCfg(string filename)
        {
            _PrepareDevCfgFile(filename);
            _ProcessCommand("Control.NewCfg", filename);
            DeviceConfigurationFile = filename;
        }

        public void UpdateUI()
        {
            _ProcessCommand("Control.UpdateUserInterface");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each argument goes through Convert.ToString and is XML-escaped inside its own arg
        /// element. For example, ("Control.SPIRead", 5, 16) produces
        /// &lt;arg&gt;5&lt;/arg&gt;&lt;arg&gt;16&lt;/arg&gt; in the args element. Every call
        /// connects, sends and disconnects on its own.
        /// </summary>
        private string _ProcessCommand(string commandName, params object[] args )
        {
            string argsXml = "";
            foreach (object arg in args)
            {
                argsXml += String.Format("<arg>{0}</arg>", System.Security.SecurityElement.Escape(Convert.ToString(arg)));
            }

            string requestXml = String.Format("<command name=\"{0}\"><args>{1}</args></command>", commandName, argsXml);

            _scriptClient.Connect();
            string responseXml = _scriptClient.ProcessCommand(requestXml);
            _scriptClient.Disconnect();

            XElement docElem = XElement.Parse(responseXml);

            // A reply must contain a status element. Code 0 returns the text of the first retval,
            // or null when there is none. Any other code is raised as an exception carrying the
            // server's description.
            XElement statusElem = docElem.Element("status");
            if( statusElem != null )
            {
                int statusCode = (int)statusElem.Attribute("code");
                if (statusCode == 0)
                {
                    XElement retvalElem = docElem.Element("retvals").Element("retval");
                    if (retvalElem != null)
                    {
                        return retvalElem.Value;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    string statusDescription = (string)statusElem.Attribute("description");
                    throw new Exception(String.Format("Server error {0}: {1}", statusCode, statusDescription));
                }
            }
            else
            {
                throw new Exception("Response did not include \"status\" element.");
            }
        }

        /// <summary>
        /// Rewrites the device file in place. Inside the single section whose Type is DEVICE, it
        /// points DeviceCal at a .cal file with the same base name in the same folder, so
        /// C:\cfg\board.xml gives C:\cfg\board.cal. It also sets EnAutomation to True, and adds
        /// either element if it is missing. More than one DEVICE section makes SingleOrDefault
        /// throw.
        /// </summary>
        private void _PrepareDevCfgFile(string devCfgFile)
        {
            if (File.Exists(devCfgFile))
            {
                XDocument doc = XDocument.Load(devCfgFile);
                XElement spiCfgElem = doc.Element("SPICfg");

                XElement devCfgSection = spiCfgElem.Elements().Where(elem => ((string)elem.Attribute("Type")).Equals("DEVICE")).SingleOrDefault();

                if (devCfgSection != null)
                {
                    string deviceCalablesFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(devCfgFile), String.Format("{0}.{1}", System.IO.Path.GetFileNameWithoutExtension(devCfgFile), "cal"));

                    XElement deviceCalElem = devCfgSection.Element("DeviceCal");
                    if (deviceCalElem != null)
                    {
                        deviceCalElem.SetAttributeValue("Parameter", deviceCalablesFile);
                    }
                    else
                    {
                        deviceCalElem = new XElement("DeviceCal", new XAttribute("Parameter", deviceCalablesFile));
                        devCfgSection.Add(deviceCalElem);
                    }

                    XElement enAutomationElem = devCfgSection.Element("EnAutomation");
                    if (enAutomationElem != null)
                    {
                        enAutomationElem.SetAttributeValue("Parameter", "True");
                    }
                    else
                    {
                        enAutomationElem = XElement.Parse("<EnAutomation Parameter=\"True\" />");
                        devCfgSection.Add(enAutomationElem);
                    }

                    doc.Save(devCfgFile);
                }
                else
                {
                    throw new Exception("Could not find device element in configuration file.");
                }
            }
            else
            {
                throw new Exception(String.Format("Configuration file {0} not found.", devCfgFile));
            }
        }

        /// <summary>
        /// Follows the same pattern for SPI.cfg. In the section typed "SPI CFG", it sets DevCfg to
        /// the device file path and TCPAddr to the script client's port, creates whichever is
        /// missing, and then saves over the file.
        /// </summary>
        private void _PrepareSpiCfgFile(string spiCfgFile, string devCfgFile)
        {
            if (File.Exists(spiCfgFile))
            {
                XDocument doc = XDocument.Load(spiCfgFile);
                XElement sectionElem = doc.Element("SPICfg");

                XElement spiCfgSection = sectionElem.Elements().Where(elem => ((string)elem.Attribute("Type")).Equals("SPI CFG")).SingleOrDefault();

                if (spiCfgSection != null)
                {
                    XElement devCfgElem = spiCfgSection.Element("DevCfg");
                    if (devCfgElem != null)
                    {
                        devCfgElem.SetAttributeValue("Parameter", devCfgFile);
                    }
                    else
                    {
                        devCfgElem = new XElement("DevCfg", new XAttribute("Parameter", devCfgFile));
                        spiCfgSection.Add(devCfgElem);
                    }

                    XElement tcpAddrElem = spiCfgSection.Element("TCPAddr");
                    if (tcpAddrElem != null)
                    {
                        tcpAddrElem.SetAttributeValue("Parameter", _scriptClient.Port.ToString());
                    }
                    else
                    {
                        tcpAddrElem = XElement.Parse(string.Format("<TCPAddr Parameter=\"{0}\" />", _scriptClient.Port.ToString()));
                        spiCfgSection.Add(tcpAddrElem);
                    }

                    doc.Save(spiCfgFile);
                }
                else
                {
                    throw new Exception("Could not find \"<Section Type=\"SPI CFG\">\" element in SPI.cfg file.");
                }
            }
            else
            {
                throw new Exception("SPI.cfg file not found.");
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// With no SynchronizingObject set, Process raises Exited on a thread-pool thread, so
        /// ProcessExited subscribers run there too.
        /// </summary>
        private void _spiController_Exited(object sender, EventArgs e)
        {
            _isActive = false;
            if (ProcessExited != null)
            {
                ProcessExited(this, e);
            }
        }

        #endregion

        #region Find SPIController Path

        /// <summary>
        /// IntPtr.Size gives the process bitness. A 32-bit process reads the plain key, which
        /// Windows redirects to Wow6432Node on 64-bit systems. A 64-bit process names Wow6432Node
        /// explicitly, so both reach the 32-bit registry view. A missing key returns null and a
        /// missing value returns the empty default, and both end up as an empty string.
        /// </summary>
        public static string FindSPIControllerPath()
        {
            object spiControllerPath = null;

            if (IntPtr.Size == 4) // running as 32-bit app
            {
                spiControllerPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\DortaTor\SPIController", "Path", String.Empty);
            }
            else // running as 64-bit app
            {
                spiControllerPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\DortaTor\SPIController", "Path", String.Empty);
            }

            return spiControllerPath == null ? String.Empty : spiControllerPath.ToString();
        }

        #endregion

        /// <summary>
        /// Collects writes as Component elements while recording and saves them as a macro file
        /// holding one macro named Output. Collected elements survive StopRecording and
        /// StartRecording, and only Reset replaces the container.
        /// </summary>
        public class MacroRecorder
        {
            private XElement _macroElem;
            private bool _isRecording;

            #region Constructors and Interface

            public MacroRecorder()
            {
                _isRecording = false;
                Reset();
            }

            #endregion

            #region Properties

            public bool IsRecording
            {
                get { return _isRecording; }
            }

            public bool IsEmpty
            {
                get { return !_macroElem.HasElements; }
            }

            #endregion

            #region Public Methods

            public void NotifyWrite(int address, BitVector data)
            {
                if (_isRecording)
                {
                    // The address is written as uppercase hex with no prefix, so 26 becomes "1A".
                    // The value uses BitVector's base-16 string, and the remaining attributes are
                    // fixed.
                    XElement componentElem = new XElement(
                        "Component",
                        new XAttribute("Addr", Convert.ToString(address, 16).ToUpper()),
                        new XAttribute("Value", data.ToString(16)),
                        new XAttribute("R4Value", "0"),
                        new XAttribute("R5Value", "0"),
                        new XAttribute("WriteCommand", "True")
                        );
                    _macroElem.Add(componentElem);
                }
            }

            /// <summary>
            /// The file holds a comment with the file name, then SPIMacroGrp containing a GRPLEVEL
            /// section that selects Output and a MACRO section named Output that wraps the
            /// collected components. It is written as indented UTF-8 without a byte order mark.
            /// </summary>
            public void Save(string fileName)
            {
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true };
                XmlWriter macroWriter = XmlWriter.Create(fileName, xmlWriterSettings);

                XDocument doc = new XDocument();

                XComment comment = new XComment(System.IO.Path.GetFileName(fileName));

                XElement macroFileElem = new XElement("SPIMacroGrp");

                XElement groupLevelMacroElem = new XElement(
                    "Section",
                    new XAttribute("Type", "GRPLEVEL"),
                    new XElement("CurrentMacro", new XAttribute("Parameter", "Output"))
                    );

                XElement outputMacroElem = new XElement(
                    "Section",
                    new XAttribute("Type", "MACRO"),
                    new XElement("Name", new XAttribute("Parameter", "Output")),
                    new XElement("PageName", new XAttribute("Parameter", "PageOutput")),
                    new XElement("Enable", new XAttribute("Parameter", "True")),
                    new XElement("RunOnNewDUT", new XAttribute("Parameter", "False")),
                    new XElement("UpdateCtrlrAfterExec", new XAttribute("Parameter", "True")),
                    _macroElem
                    );

                // Follow the correct hierarchical element order.

                macroFileElem.Add(
                    groupLevelMacroElem,
                    outputMacroElem
                    );

                doc.Add(
                    comment,
                    macroFileElem
                    );

                // The writer is closed, which also flushes the file, even if writing throws.
                try
                {
                    doc.WriteTo(macroWriter);
                }
                finally
                {
                    macroWriter.Close();
                }
            }
 
            public void StartRecording()
            {
                _isRecording = true;
            }
 
            public void StopRecording()
            {
                _isRecording = false;
            }
 
            /// <summary>
            /// Starts a new empty components section, so IsEmpty becomes true. The recording flag
            /// is left unchanged.
            /// </summary>
            public void Reset()
            {
                _macroElem = new XElement(
                    "Section",
                    new XAttribute("Type", "MACROCOMPONENTS")
                    );
            }

            #endregion
        }
    }
}
