using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Basics;

namespace ZenriVio
{
    /// <summary>
    /// The start of the compliance test program.
    /// </summary>
    static class Program
    {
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
            ApplyInternalSettings(AppDir);
            Application.Run(new TestHarness());
        }

        /// <summary>
        /// Applies the internal settings of config.txt: the framework's from the program's folder,
        /// then the application's from its "app" folder.
        /// </summary>
        internal static void ApplyInternalSettings(string appDir)
        {
            InternalSettingsMgr.I.ProcessFwSettings(appDir);
            InternalSettingsMgr.I.ProcessAppSettings(Path.Combine(appDir, "app"));
        }
    }
}
