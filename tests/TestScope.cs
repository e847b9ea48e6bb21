using System.IO;
using RalroTra;
using ScopeSim;
using TestStepLib;

namespace Tests
{
    /// <summary>
    /// The stand-in oscilloscope for the tests, started once, and an install folder whose
    /// devices.xml points the program's "scope" at it.
    /// </summary>
    public static class TestScope
    {
        private static ScopeServer sServer;

        public static string InstallDir { get; private set; }

        public static ScopeServer Server
        {
            get
            {
                // Any use of the server sets up the server and the paths first.
                Start();
                return sServer;
            }
        }

        /// <summary>The program's connection to the stand-in scope, after a *RST.</summary>
        public static Sicl Connection
        {
            get
            {
                Start();
                Sicl scope = IOManager.I.Scope;
                // Each caller gets the scope reset and its status cleared.
                scope.Output("*RST;*CLS");
                return scope;
            }
        }

        public static string Address
        {
            get { return "TCPIP0::127.0.0.1::" + Server.Port + "::SOCKET"; }
        }

        /// <summary>Starts the scope once; points the program's folders at the test install folder.</summary>
        public static void Start()
        {
            if (sServer == null)
            {
                sServer = new ScopeServer(0);
                sServer.Start();
                InstallDir = NewFolder();
                // The config folder must exist before devices.xml is written to it.
                Directory.CreateDirectory(Path.Combine(InstallDir, "app/config"));
                sDataDir = NewFolder();
            }
            // Another test may have pointed the settings elsewhere, so they are set again whenever
            // they differ, not only on the first start.
            if (Settings.GetInstance().ProgramFilesDir != InstallDir)
            {
                Settings.GetInstance().ProgramFilesDir = InstallDir;
                Settings.GetInstance().ApplicationDataDir = sDataDir;
                Settings.GetInstance().UpdatePathSettings();
                CustomTypes.LoadSatelliteAssemblies(null);
                string address = "TCPIP0::127.0.0.1::" + sServer.Port + "::SOCKET";
                // devices.xml must be written before it is read back.
                WriteDevices(address);
                SiclDevices.ReadFromFile("devices.xml");
                // Connections that other tests made to other scopes are made again to this one.
                IOManager.I.GetConnection("scope", address);
                IOManager.I.GetConnection("dut", address);
            }
        }

        private static string sDataDir;

        /// <summary>Writes the install folder's devices.xml with the scope at the given address.</summary>
        public static void WriteDevices(string scopeAddress)
        {
            File.WriteAllText(Path.Combine(Settings.GetInstance().ConfigDir, "devices.xml"),
                "<SiclDevices><Devices>" +
                "<Device><DeviceName>scope</DeviceName><ConnectionMethod>SCPI_SOCKET</ConnectionMethod>" +
                "<DefaultTimeoutMs>5000</DefaultTimeoutMs><FullAddress>" + scopeAddress + "</FullAddress></Device>" +
                "<Device><DeviceName>dut</DeviceName><ConnectionMethod>SCPI_SOCKET</ConnectionMethod>" +
                "<FullAddress>" + scopeAddress + "</FullAddress></Device>" +
                "</Devices></SiclDevices>");
        }

        public static string NewFolder()
        {
            // A random name gives every call its own folder, so tests never share files.
            string dir = Path.Combine(Path.GetTempPath(), "th-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
