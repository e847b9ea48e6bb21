/*
 * Tests for a sample compliance application's set-up tab, configuration choice, keypad entry,
 * custom menu and event sink, all driven through the program's main window. Each test builds an
 * App. App points the program's settings at a fresh folder, copies the Data/AppSetUp files and a
 * custom-menu XML into its config folder, registers this assembly as the plug-in and shows the
 * window. Disposing the App closes the window and clears the test-plan flag for the next test.
 * SampleSetUp supplies the tab whose Family choice filters the test tree, and RecordingSink logs
 * every event it hears in a static list shared by all tests. Protected or private members are
 * reached by reflection, and ModalDialog answers the dialogs that appear and keeps their texts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Basics;
using TestStepLib;
using TestStepLib.Objects;
using Xunit;

namespace Tests
{
    /// <summary>
    /// An application's set-up in the main window: the tests' application (SampleSetUp, RecordingSink and the
    /// files of Data/AppSetUp) installed as the program's plug-in.
    /// </summary>
    public class AppSetUpTests
    {
        [Fact]
        public void TheSetUpTabKeepsItsValuesInTheProjectAndTheReportAndFiltersTheTests()
        {
            using (App app = new App())
            {
                Assert.Equal("Sample Setup", app.Control<TabControl>().TabPages[0].Text);
                Assert.Equal("Sample Compliance App", Settings.GetInstance().LongAppName);
                TreeView tests = app.Control<TreeView>();
                // Each tree node's Tag holds a test id. With Family at its first choice ("All")
                // the filter shows tests 1, 2 and 3.
                Assert.Equal(new[] { 1, 2, 3 }, tests.Nodes.Cast<TreeNode>().Select(n => (int)n.Tag).OrderBy(id => id));
                // Index 1 is "Odd". SelectedIndexChanged raises a new filter from
                // mOnNeedStartupFilter, so the tree drops test 2 at once.
                app.SetUp.Family.SelectedIndex = 1;
                Assert.Equal(new[] { 1, 3 }, tests.Nodes.Cast<TreeNode>().Select(n => (int)n.Tag).OrderBy(id => id));

                app.SetUp.Board.Text = "Board 7";
                app.SetUp.Probe.Checked = true;
                // The controls write through to Config variables straight away. A checked Probe is
                // stored as "1.0".
                Assert.Equal("Board 7", Config.GetInstance().GetVariable("Board"));
                Assert.Equal("1.0", Config.GetInstance().GetVariable("Probe"));
                // Save returns the project's path, which is reopened further down.
                string project = app.Projects.Save(app.Root, "first");
                app.Projects.New();
                // A new project resets every set-up control to its default and lifts the filter,
                // so all three tests are back.
                Assert.Equal(new object[] { "", false, "All" }, new object[] { app.SetUp.Board.Text, app.SetUp.Probe.Checked, app.SetUp.Family.Text });
                Assert.Equal(3, tests.Nodes.Count);

                app.Projects.Open(project);
                // Reopening restores the three values and re-applies the "Odd" filter, leaving 2
                // nodes.
                Assert.Equal(new object[] { "Board 7", true, "Odd" }, new object[] { app.SetUp.Board.Text, app.SetUp.Probe.Checked, app.SetUp.Family.Text });
                Assert.Equal(2, tests.Nodes.Count);
                app.Run(1, 3);
                string report = File.ReadAllText(Settings.GetInstance().GetReportFile());
                // The report shows Probe as "Yes", not the stored "1.0". Line breaks are stripped
                // so the match does not depend on how the HTML is wrapped.
                Assert.Contains("<caption>Device Description</caption><tr><th>Board</th><td>Board 7</td></tr>" +
                                "<tr><th>Probe</th><td>Yes</td></tr><tr><th>Family</th><td>Odd</td></tr>", report.Replace("\n", "").Replace("\r", ""));
            }
        }

        [Fact]
        public void TheConfigurationTabShowsValidatesAndRestoresEachChoice()
        {
            using (App app = new App())
            using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
            {
                OneOfNCombo speed = app.Control<OneOfNCombo>();
                Assert.Contains(speed.Parent.Controls.OfType<Label>(), l => l.Text == "Data rate");
                Assert.Equal(new[] { "Gen 1", "Gen 2", "Gen 3" }, speed.Items.Cast<Choice>().Select(c => c.Name));
                // Gen 1 is the default choice, stored as "1.5".
                Assert.Equal("1.5", Config.GetInstance().GetVariable("Speed"));

                // RecordingSink.OnValidatingControl refuses the new value "6" with this message.
                // The refusal shows exactly one dialog and the combo falls back to Gen 1.
                App.Choose(speed, "Gen 3");
                Assert.Contains("Gen 3 needs the 8 GHz probe.", dialogs.Texts.Single());
                Assert.Equal("Gen 1", speed.Text);
                App.Choose(speed, "Gen 2");
                Assert.Equal("3", Config.GetInstance().GetVariable("Speed"));
                app.Run(1, 1);
                // Running test 1 hands the Speed variable to the evaluator as "speed", here 3.0
                // for Gen 2.
                Assert.Equal(3.0, Evaluator.Instance.GetVar("speed"));

                app.Projects.New();
                Assert.Equal("Gen 1", speed.Text);
                Assert.Equal("1.5", Config.GetInstance().GetVariable("Speed"));
            }
        }

        [Fact]
        public void ANumberIsEnteredThroughThePopupKeypad()
        {
            // The keypad's decimal button carries the culture's separator, so the click has to use
            // the same text.
            string point = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            using (App app = new App())
            using (ModalDialog keypad = new ModalDialog(f => ModalDialog.Click(f, "2") & ModalDialog.Click(f, point) &
                                                             ModalDialog.Click(f, "5") & ModalDialog.Click(f, "OK")))
            {
                // OnMouseDown is protected, so it is invoked by reflection. A left click inside
                // Level opens the keypad dialog, which the handler above answers.
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(app.SetUp.Level, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 4, 4, 0) });
                Assert.Equal("2" + point + "5", app.SetUp.Level.Text);
            }
        }

        [Fact]
        public void ACustomMenuItemRunsItsAction()
        {
            using (App app = new App())
            {
                // The Tools menu and its item come from the menuPath in the customMenus.xml that
                // App writes.
                MenuItem tools = app.Window.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Tools");
                tools.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Write Marker").PerformClick();
                string marker = Path.Combine(app.Root, "marker.txt");
                // The shell command runs on its own, so the file is polled for up to 100 × 50 ms =
                // 5 s before the test fails.
                for (int i = 0; i < 100 && !File.Exists(marker); i++)
                {
                    Thread.Sleep(50);
                }
                Assert.True(File.Exists(marker));
            }
        }

        [Fact]
        public void TheApplicationsEventSinkHearsTheStartRunsTrialsAndProjects()
        {
            // Heard is static, so it is cleared before the App starts and only this window's
            // start-up events are counted.
            RecordingSink.Heard.Clear();
            using (App app = new App())
            {
                Assert.Equal(new[] { "NeedUserDefinedAppInfo", "AppStartup", "AppStarted", "AppShown" }, RecordingSink.Heard);
                RecordingSink.Heard.Clear();
                // Two trials of tests 2 and 3 give one StartingTrial per trial, followed by one
                // StartingTest per test.
                app.Run(2, 2, 3);
                Assert.Equal(new[] { "StartingRun", "StartingTrial", "StartingTest", "StartingTest",
                                     "StartingTrial", "StartingTest", "StartingTest", "RunEnded" }, RecordingSink.Heard);
                RecordingSink.Heard.Clear();
                // Save, then open, then new give their three events in that order.
                app.Projects.Open(app.Projects.Save(app.Root, "second"));
                app.Projects.New();
                Assert.Equal(new[] { "SavingProject", "ProjectLoaded", "NewProjectCreated" }, RecordingSink.Heard);
                RecordingSink.Heard.Clear();
                // Closing the window raises AppExit. Dispose then finds the window disposed and
                // does not close it again.
                app.Window.Close();
                Assert.Equal(new[] { "AppExit" }, RecordingSink.Heard);
            }
        }

        [Fact]
        public void ASinkThatRefusesATrialCancelsTheRunWithItsReason()
        {
            using (App app = new App())
            using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
            {
                // While RefusedTrial is set, OnStartingTrial throws AbortRunException with this
                // reason. The finally block clears it so later tests are not refused.
                RecordingSink.RefusedTrial = "No fixture is attached.";
                try
                {
                    app.Run(1, 2);
                }
                finally
                {
                    RecordingSink.RefusedTrial = null;
                }
                Assert.Contains("No fixture is attached.", dialogs.Texts.First());
                // The run was aborted at the trial's start, so test 2 has no reported result.
                Assert.Null(RunEngine.I.Reporter.GetReportedTest(2, false));
            }
        }

        /// <summary>
        /// The program started from an install folder of its own with the files of Data/AppSetUp and a
        /// customMenus.xml, and with this assembly loaded as its plug-in; its main window shown, no scope.
        /// </summary>
        internal sealed class App : IDisposable
        {
            /// <summary>
            /// Every App gets a folder of its own, so files left by one test do not reach the next.
            /// </summary>
            public readonly string Root = TestScope.NewFolder();
            public readonly ZenriVio.TestHarness Window;
            public readonly ProjectMgr Projects;
            public readonly SampleSetUp SetUp;

            public App()
            {
                // The window is built without an instrument connection.
                InternalSettingsMgr.I.NoScope = true;
                Settings settings = Settings.GetInstance();
                settings.ProgramFilesDir = Path.Combine(Root, "install");
                settings.ApplicationDataDir = Path.Combine(Root, "data");
                // The config directory and other paths are derived from the two folders set above,
                // so this must run before ConfigDir is used.
                settings.UpdatePathSettings();
                Directory.CreateDirectory(settings.ConfigDir);
                // The Data/AppSetUp folder sits next to the test assembly.
                string data = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data", "AppSetUp");
                foreach (string file in Directory.GetFiles(data))
                {
                    File.Copy(file, Path.Combine(settings.ConfigDir, Path.GetFileName(file)));
                }
                // The item at Tools/Write Marker runs /bin/sh -c "echo done > marker.txt" in Root.
                // &quot; and &gt; are the XML escapes for the quotes and the redirect.
                File.WriteAllText(Path.Combine(settings.ConfigDir, "customMenus.xml"),
                    "<ArrayOfCustomMenuItemBase xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                    "<CustomMenuItemBase xsi:type=\"MenuShellExecute\" menuPath=\"Tools/Write Marker\" file=\"/bin/sh\" " +
                    "arguments=\"-c &quot;echo done &gt; " + Path.Combine(Root, "marker.txt") + "&quot;\" /></ArrayOfCustomMenuItemBase>");

                CustomTypes.LoadSatelliteAssemblies(null);
                // mLoadAssembly is private, so it is invoked by reflection. It registers this
                // assembly so that SampleSetUp and RecordingSink are picked up, and it is done
                // before the window is created.
                typeof(CustomTypes).GetMethod("mLoadAssembly", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { typeof(App).Assembly });
                Window = new ZenriVio.TestHarness();
                Window.Show();
                // Handles the window's queued messages so it is fully shown before any controls
                // are looked up.
                Application.DoEvents();
                // The window keeps its project manager in the private field mProjects.
                Projects = (ProjectMgr)typeof(ZenriVio.TestHarness).GetField("mProjects", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window);
                SetUp = Control<SampleSetUp>();
            }

            public T Control<T>()
            {
                // Returns the first control of type T anywhere in the window. First throws if
                // there is none.
                return ModalDialog.AllControls(Window).OfType<T>().First();
            }

            /// <summary>Picks a choice as the user does, committed as when the focus leaves the list.</summary>
            public static void Choose(OneOfNCombo combo, string choice)
            {
                // Single throws if no choice, or more than one, has that name.
                combo.SelectedItem = combo.Items.Cast<Choice>().Single(c => c.Name == choice);
                // The protected commit handler is invoked by reflection, just as a real selection
                // would fire it.
                typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(combo, new object[] { EventArgs.Empty });
                combo.ProcessEntry();
            }

            /// <summary>Runs the tests N times on this thread, as the main window's Run does on its run thread.</summary>
            public void Run(int times, params int[] testIds)
            {
                // Puts the run in "run N times" mode. N is read from the config key
                // RUNREP_<mode>_NumRuns, so times = 2 gives two trials.
                RunMgr.I.ActivateRunRepetition(AteConstants.RUN_UNTIL_N_TIMES);
                RunMgr.I.SetConfig("RUNREP_" + AteConstants.RUN_UNTIL_N_TIMES + "_NumRuns", times.ToString());
                RunEngine.I.Run(new List<int>(testIds));
            }

            public void Dispose()
            {
                // A test may already have closed the window, and a closed form is disposed.
                if (!Window.IsDisposed)
                {
                    Window.Close();
                }
                CustomTypes.LoadSatelliteAssemblies(null);
                // The program has one window: the next test's window starts without this application's test plans.
                typeof(TestStepLib.TestPlan.TestPlanMgr).GetField("mCapabilityEnabled", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(TestStepLib.TestPlan.TestPlanMgr.I, false);
            }
        }
    }

    /// <summary>The set-up tab of the tests' application; its Family choice filters the tests.</summary>
    [ATEApplication("Sample Compliance App", "Sample Setup")]
    public class SampleSetUp : CustomDeviceDescription
    {
        public readonly PersistentTextbox Board = new PersistentTextbox();
        public readonly PersistentCheckBox Probe = new PersistentCheckBox();
        public readonly PersistentCfgCombo Family = new PersistentCfgCombo();
        public readonly NumericEntry Level = new NumericEntry();
        /// <summary>
        /// Two test-plan variables, Lane and Rate, get two values each and one check box per value.
        /// </summary>
        public readonly PersistentCheckBox[] Plan = { PlanBox("Lane", "LaneA"), PlanBox("Lane", "LaneB"), PlanBox("Rate", "Slow"), PlanBox("Rate", "Fast") };

        public SampleSetUp()
        {
            Board.Name = "Board";
            // Gives Board a row header of its own in the report's Device Description table.
            Board.ReportHeaderName = "Board";
            Board.SetBounds(10, 10, 200, 20);
            Probe.Name = "Probe";
            // Puts Probe in the report, where a checked box reads "Yes".
            Probe.ShowInReport = true;
            Probe.SetBounds(10, 40, 200, 20);
            Family.Name = "Family";
            Family.Choices = new[] { "All", "Odd" };
            Family.ReportFieldName = "Family";
            Family.SetBounds(10, 70, 200, 20);
            // Makes the tree follow the Family choice as soon as it changes, not only at start-up.
            Family.SelectedIndexChanged += delegate { RaiseTestFilterChanged(mOnNeedStartupFilter()); };
            Level.Text = "1";
            Level.SetBounds(10, 100, 200, 20);
            Controls.AddRange(new Control[] { Board, Probe, Family, Level });
            // The plan boxes are stacked 30 px apart from y = 130, below the four controls placed
            // at y = 10 to 100.
            for (int i = 0; i < Plan.Length; i++)
            {
                Plan[i].SetBounds(10, 130 + 30 * i, 200, 20);
                Controls.Add(Plan[i]);
            }
        }

        /// <summary>A test-plan setting: the value (a check box of its own Config variable) of a test-plan variable.</summary>
        private static PersistentCheckBox PlanBox(string variable, string value)
        {
            PersistentCheckBox box = new PersistentCheckBox();
            // The box's name and caption are both the value. TestPlanConfigVar ties the box to the
            // test-plan variable.
            box.Name = box.Text = value;
            box.TestPlanConfigVar = variable;
            return box;
        }

        protected override TestFilter mOnNeedStartupFilter()
        {
            // "Odd" keeps tests 1 and 3. Any other text, "All" included, keeps all three. The
            // Family text is passed along with the ids.
            return new TestFilter(Family.Text == "Odd" ? new[] { 1, 3 } : new[] { 1, 2, 3 }, Family.Text);
        }
    }

    /// <summary>The event sink of the tests' application: it records what it hears, refuses Gen 3 and, when told, a trial.</summary>
    public class RecordingSink : AppEventSink
    {
        /// <summary>
        /// Static, and so shared by every App and every test. Tests clear it before counting.
        /// </summary>
        public static readonly List<string> Heard = new List<string>();
        /// <summary>
        /// Null means trials are not refused.
        /// </summary>
        public static string RefusedTrial;

        public override void OnNeedUserDefinedAppInfo() { Heard.Add("NeedUserDefinedAppInfo"); }
        public override void OnAppStartup() { Heard.Add("AppStartup"); }
        public override void OnAppStarted() { Heard.Add("AppStarted"); }
        public override void OnAppShown(bool licensesPresent) { Heard.Add("AppShown"); }
        public override void OnAppExit() { Heard.Add("AppExit"); }
        public override void OnStartingRun() { Heard.Add("StartingRun"); }
        public override void OnStartingTest() { Heard.Add("StartingTest"); }
        public override void OnRunEnded() { Heard.Add("RunEnded"); }
        public override void OnNewProjectCreated() { Heard.Add("NewProjectCreated"); }
        public override void OnProjectLoaded() { Heard.Add("ProjectLoaded"); }
        public override void OnSavingProject() { Heard.Add("SavingProject"); }

        public override void OnStartingTrial()
        {
            Heard.Add("StartingTrial");
            if (RefusedTrial != null)
            {
                // Throwing here aborts the whole run. The exception's message is the reason shown
                // to the user.
                throw new TestStepLib.Test.AbortRunException(RefusedTrial);
            }
        }

        public override void OnValidatingControl(OneOfNCombo cbo, ControlValidationInfo info)
        {
            // The combo is not checked, so any OneOfNCombo whose new value is "6" is refused.
            if (info.NewValue == "6")
            {
                info.Refuse("Gen 3 needs the 8 GHz probe.");
            }
        }
    }
}
