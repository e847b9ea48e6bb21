using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Agilent.Infiniium.AppFW.Basics;
using TestStepLib;
using TestStepLib.Objects;

namespace Tests
{
    /// <summary>
    /// The program's run set up in temporary folders: the tests of Data/RunTests.xml loaded as a TestList,
    /// joined to the run engine, in a new project, no scope, store mode Worst.
    /// </summary>
    public sealed class RunSession : IDisposable
    {
        public const string TEST_FILE = "RunTests.xml";
        private static RunEngine sEngine;
        /// <summary>
        /// Each session gets a fresh random folder, and all settings folders sit below it.
        /// File.Copy therefore never meets an existing file, and Dispose can remove everything.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "run_" + Path.GetRandomFileName());
        public readonly RunEngine Engine;
        public readonly TestList Tests;
        public readonly ProjectMgr Projects;

        public RunSession()
            : this(TEST_FILE)
        {
        }

        /// <summary>The run set up with the tests of the given file of Data/.</summary>
        public RunSession(string testFile)
        {
            Settings settings = Settings.GetInstance();
            settings.ProgramFilesDir = Path.Combine(Root, "install");
            settings.ApplicationDataDir = Path.Combine(Root, "data");
            settings.TestHarnessLoaded = true;
            InternalSettingsMgr.I.NoScope = true;
            Directory.CreateDirectory(settings.ConfigDir);
            CustomTypes.LoadSatelliteAssemblies(null);
            // The engine is made once per process and reused; each session only gives it a new
            // TestList.
            if (sEngine == null)
            {
                // As in the program, the engine is made once the main window has registered its context help.
                using (new ZenriVio.TestHarness())
                {
                    sEngine = RunEngine.I;
                }
            }
            Engine = sEngine;
            string dataDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data");
            File.Copy(Path.Combine(dataDir, testFile), Path.Combine(settings.ConfigDir, testFile));
            using (Bitmap probe = new Bitmap(4, 4))
            {
                // This is the image the Ramp test reports. Report files take its name, as in
                // 1_4_Ramp_probe.png.
                probe.Save(Path.Combine(settings.ConfigDir, "probe.png"), ImageFormat.Png);
            }
            // Evaluator.Instance is shared, so values left by earlier sessions are reset here.
            Evaluator.Instance.SetVar("ramp", 0);
            Evaluator.Instance.SetVar("skew", 0);
            Tests = new TestList(testFile, Evaluator.Instance);
            Engine.TestList = Tests;
            Projects = new ProjectMgr(Engine);
            Projects.New();
            RunMgr.I.SetStoreMode(RunMgr.StoreModeType.Worst, true);
            RunMgr.I.StopRunOnTestAbort = false;
        }

        public string ProjectDir
        {
            get { return Settings.GetInstance().ProjectDir; }
        }

        /// <summary>Runs the tests N times on this thread.</summary>
        public void Run(int times, params int[] testIds)
        {
            // A single run uses Once, which reads no count. A times of 0 goes to N Times, where
            // SetConfig refuses it.
            if (times == 1)
            {
                RunMgr.I.ActivateRunRepetition(AteConstants.RUN_UNTIL_ONCE);
            }
            else
            {
                RunMgr.I.ActivateRunRepetition(AteConstants.RUN_UNTIL_N_TIMES);
                RunMgr.I.SetConfig("RUNREP_" + AteConstants.RUN_UNTIL_N_TIMES + "_NumRuns", times.ToString());
            }
            Engine.Run(new List<int>(testIds));
        }

        public ReportedTest Result(int testId)
        {
            // This is null when the test has no stored result.
            return Engine.Reporter.GetReportedTest(testId, false);
        }

        public void Dispose()
        {
            try
            {
                // An IOException, for example from a file still open, leaves the folder behind
                // without failing the test.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
