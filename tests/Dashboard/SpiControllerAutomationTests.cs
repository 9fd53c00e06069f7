/*
 * Runs the SPIController executable through SpiControllerAutomation the way the dashboard does.
 * Each test instance copies the executable, its scripting library and its configuration files into
 * a fresh temporary folder and picks a free loopback port. Dispose kills the process and deletes
 * that folder. LaunchAndWait retries UpdateUI until the process accepts connections, so every test
 * that talks to the controller calls it first. The tests then check the configuration files that
 * Launch and LoadNewCfg rewrite, writes and reads of several widths, the macro recorder, and the
 * refusal to launch without a device configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using DortaTor.Common;
using MSDPDGen1p6Dashboard;
using Xunit;

namespace MSDPDGen1p6Dashboard.Tests
{
    /// <summary>
    /// Drives the SPIController stand-in, copied with its files into a folder of its own, through
    /// SpiControllerAutomation as the dashboard does.
    /// </summary>
    public class SpiControllerAutomationTests : IDisposable
    {
        #region Helpers
        private const string _CFG_NAME = "ADMSDPDGen1p6_AD9434spiengR03.cfg";
        private readonly string _dir;
        private readonly SpiControllerAutomation _automation;

        public SpiControllerAutomationTests()
        {
            string built = Path.GetDirectoryName(typeof(SpiControllerAutomationTests).Assembly.Location);
            _dir = Path.Combine(Path.GetTempPath(), "spictl-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_dir, "Cfgs"));
            // The executable and these files are expected beside the test assembly; File.Copy
            // throws if any one is missing, and the Cfgs/ entries keep their subfolder.
            foreach (string name in new[] { "SPIController.exe", "RALDAREN.Scripting.dll", "SPI.cfg", "Cfgs/" + _CFG_NAME, "Cfgs/ADMSDPDGen1p6_AD6641spiengR03.cfg" })
            {
                File.Copy(Path.Combine(built, name), Path.Combine(_dir, name));
            }

            // Binding to port 0 lets the operating system choose a free port; the listener is
            // stopped at once so the controller can listen on that number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            _automation = new SpiControllerAutomation(port);
            _automation.Path = Path.Combine(_dir, "SPIController.exe");
            _automation.DeviceConfigurationFile = Path.Combine(_dir, "Cfgs", _CFG_NAME);
        }

        public void Dispose()
        {
            _automation.Kill();
            // A short pause after Kill gives the process time to exit before the recursive delete
            // removes the folder that holds its executable.
            Thread.Sleep(200);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Launches the stand-in and waits, at most 30 seconds, until it answers.
        /// </summary>
        private void LaunchAndWait()
        {
            _automation.Launch();
            DateTime limit = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try
                {
                    // UpdateUI throws SocketException while the controller is not yet listening;
                    // any other exception ends the wait and fails the test.
                    _automation.UpdateUI();
                    return;
                }
                catch (SocketException)
                {
                    Assert.True(DateTime.Now < limit, "SPIController did not answer");
                    Thread.Sleep(200);
                }
            }
        }

        private static string Parameter(string file, string type, string name)
        {
            // Single throws unless exactly one root child has the given Type attribute; the value
            // returned is the Parameter attribute of that child's element called name.
            XElement section = XDocument.Load(file).Root.Elements().Single(e => (string)e.Attribute("Type") == type);
            return (string)section.Element(name).Attribute("Parameter");
        }
        #endregion

        [Fact]
        public void LaunchesThenWritesReadsAndLoadsConfigurationsUntilKilled()
        {
            Assert.True(_automation.IsLocated);
            LaunchAndWait();
            Assert.True(_automation.IsActive);
            // A second Launch while the process is still active throws.
            Assert.Throws<Exception>(() => _automation.Launch());

            string devCfg = _automation.DeviceConfigurationFile;
            // Launch is expected to have rewritten the device file, pointing DeviceCal at the same
            // path with a .cal extension and setting EnAutomation, and to have made SPI.cfg name
            // that device file and the chosen TCP port.
            Assert.Equal(Path.ChangeExtension(devCfg, "cal"), Parameter(devCfg, "DEVICE", "DeviceCal"));
            Assert.Equal("True", Parameter(devCfg, "DEVICE", "EnAutomation"));
            string spiCfg = Path.Combine(_dir, "SPI.cfg");
            Assert.Equal(devCfg, Parameter(spiCfg, "SPI CFG", "DevCfg"));
            Assert.Equal(_automation.TcpPort.ToString(), Parameter(spiCfg, "SPI CFG", "TCPAddr"));

            _automation.Write(0x0A, new BitVector(8, 0x80));
            // 2064532 is 0x1F8094, a 24-bit value, while 0x8C0ED5E0 fills all 32 bits.
            _automation.Write(0x400, new BitVector(24, 2064532));
            _automation.Write(0x205, new BitVector(32, 0x8C0ED5E0u));
            Assert.Equal(new BitVector(8, 0x80), _automation.Read(0x0A, 8));
            Assert.Equal(new BitVector(24, 2064532), _automation.Read(0x400, 24));
            Assert.Equal("8C0ED5E0", _automation.Read(0x205, 32).ToString(16));
            // An address that was never written reads back equal to a fresh 16-bit BitVector.
            Assert.Equal(new BitVector(16), _automation.Read(0x19, 16));

            _automation.AutoUpdateUI = false;
            _automation.Write(0x0A, new BitVector(8, 0x81));
            Assert.Equal(new BitVector(8, 0x81), _automation.Read(0x0A, 8));

            string other = Path.Combine(_dir, "Cfgs", "ADMSDPDGen1p6_AD6641spiengR03.cfg");
            _automation.LoadNewCfg(other);
            Assert.Equal(other, _automation.DeviceConfigurationFile);
            Assert.Equal("True", Parameter(other, "DEVICE", "EnAutomation"));
            // A missing file fails with a message containing "not found" and leaves the current
            // device configuration as it was.
            Exception missing = Assert.Throws<Exception>(() => _automation.LoadNewCfg(Path.Combine(_dir, "absent.cfg")));
            Assert.Contains("not found", missing.Message);
            Assert.Equal(other, _automation.DeviceConfigurationFile);

            ManualResetEvent exited = new ManualResetEvent(false);
            // The handler is attached before Kill so the event cannot be missed; the wait gives up
            // after 10 seconds.
            _automation.ProcessExited += (sender, e) => exited.Set();
            _automation.Kill();
            Assert.True(exited.WaitOne(TimeSpan.FromSeconds(10)), "ProcessExited was not raised");
            Assert.False(_automation.IsActive);
        }

        [Fact]
        public void RecorderKeepsWritesMadeWhileRecording()
        {
            LaunchAndWait();
            SpiControllerAutomation.MacroRecorder recorder = _automation.Recorder;
            Assert.True(recorder.IsEmpty);

            // This write comes before StartRecording and the 0x11 write after StopRecording, so
            // neither should appear in the macro.
            _automation.Write(0x10, new BitVector(8, 0x01));
            recorder.StartRecording();
            Assert.True(recorder.IsRecording);
            _automation.Write(0x1A, new BitVector(8, 0xF0));
            _automation.Write(0x302, new BitVector(24, 0x1F8090));
            recorder.StopRecording();
            _automation.Write(0x11, new BitVector(8, 0x02));
            Assert.False(recorder.IsEmpty);

            string macro = Path.Combine(_dir, "output.mgp");
            recorder.Save(macro);
            XElement group = XDocument.Load(macro).Root;
            Assert.Equal("SPIMacroGrp", group.Name.LocalName);
            XElement[] components = group.Descendants("Component").ToArray();
            // Components keep the order of the writes, with address and value in uppercase hex
            // with no prefix and no leading zeros.
            Assert.Equal(new[] { "1A", "302" }, components.Select(c => (string)c.Attribute("Addr")));
            Assert.Equal(new[] { "F0", "1F8090" }, components.Select(c => (string)c.Attribute("Value")));

            recorder.Reset();
            Assert.True(recorder.IsEmpty);
        }

        [Fact]
        public void LaunchRefusesWhenNotLocated()
        {
            // Pointing at an absent device file clears IsLocated, and Launch then throws without
            // starting a process.
            _automation.DeviceConfigurationFile = Path.Combine(_dir, "absent.cfg");

            Assert.False(_automation.IsLocated);
            Assert.Throws<Exception>(() => _automation.Launch());
            Assert.False(_automation.IsActive);
        }
    }
}
