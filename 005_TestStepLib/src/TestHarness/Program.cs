using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Basics;
using RalroTra;
using TestStepLib;

namespace ZenriVio
{
    /// <summary>
    /// The start of the compliance test program.
    /// </summary>
    static class Program
    {
        internal const string APP_NAME = "Compliance Test Harness";
        /// <summary>An environment variable that names another install folder.</summary>
        internal const string INSTALL_DIR_VARIABLE = "TESTHARNESS_INSTALL_DIR";

        /// <summary>
        /// The folder that holds the program and the framework's config.txt.
        /// </summary>
        internal static string AppDir
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Start(AppDir);
            TestHarness window = new TestHarness();
            UserMsg.Initialize(APP_NAME, Settings.GetInstance().ProgramFilesDir, Settings.GetInstance().ApplicationDataLogDir, window);
            try
            {
                RemoteAte.Publish(window, RemoteAte.PORT);
            }
            catch (SocketException e)
            {
                UserMsg.Tell("Remote control is not available: port " + RemoteAte.PORT + " is in use.\n\n" + e.Message, "Remote Control", UserMsg.EMsgType.Warning);
            }
            Application.Run(window);
        }

        /// <summary>
        /// Sets the program's folders, applies the internal settings of config.txt (the framework's from the
        /// program's folder, the application's from its install folder) and loads the plug-in assemblies.
        /// </summary>
        internal static void Start(string appDir)
        {
            Settings settings = Settings.GetInstance();
            settings.ProgramFilesDir = Environment.GetEnvironmentVariable(INSTALL_DIR_VARIABLE) ?? appDir;
            settings.ApplicationDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), APP_NAME);
            settings.CommonDocumentsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), APP_NAME);
            settings.UpdatePathSettings();
            InternalSettingsMgr.I.ProcessFwSettings(appDir);
            CustomTypes.LoadSatelliteAssemblies(null);
            InternalSettingsMgr.I.ProcessAppSettings(settings.ProgramFilesAppDir);
        }
    }
}
