using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using Agilent.Logic.Apps.DDR;
using TestStepLib;
using TestStepLib.Objects;
using TestStepLib.Steps;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The DDR Post Process Compliance Tool plug-in (003) on the stand-in logic analyzer. Its licence check
    /// refuses, so the program goes no further; the other tests begin behind the check.
    /// </summary>
    public class DdrTests
    {
        [Fact]
        public void StartedWithThePluginTheToolLoadsAndItsLicenceCheckRefuses()
        {
            // While the licence is refused, a remote client finds no program to drive.
            GetRemoteAteOptions client = new GetRemoteAteOptions();
            client.IpAddress = "localhost";
            client.TimeoutInSeconds = 1;
            Task<Exception> connect = null;
            using (ModalDialog dialogs = new ModalDialog(f =>
            {
                connect = connect ?? Task.Run(() => Record.Exception(() => RemoteAteUtilities.GetRemoteAteCustom(client).SelectedTests = new[] { 100 }));
                connect.Wait(20000);
                return ModalDialog.Click(f, "OK");
            }))
            {
                ZenriVio.Program.Start(ZenriVio.Program.AppDir);
                mForgetOfficialLimitSets();
                Settings.GetInstance().ApplicationDataDir = TestScope.NewFolder();
                Settings.GetInstance().UpdatePathSettings();
                Assert.Contains(typeof(Test4600), CustomTypes.TypeArray);
                ZenriVio.TestHarness window = new ZenriVio.TestHarness();
                TabPage setUp = window.Controls.OfType<TabControl>().Single().TabPages[0];
                Assert.Equal("Setup", setUp.Text);
                Assert.IsType<SetUpControl>(setUp.Controls[0]);
                ZenriVio.RemoteAte.Publish(window, ZenriVio.RemoteAte.PORT);

                // The tool's licence check refuses; the start ends and the window closes.
                window.Show();
                Application.DoEvents();
                Assert.True(window.IsDisposed);
                string message = Assert.Single(dialogs.Texts, t => t.Contains("License Not Available|"));
                Assert.Contains("No license for the \"DDR Post Process Compliance Tool\" is available on this system.", message);
                Assert.IsType<RemoteException>(connect.Result);
            }
        }

        [Theory]
        [InlineData("pass.trace", "")]
        [InlineData("violations.trace", "300:10   15=9.38 ns;300:10485757   10485762=9.38 ns;400:40   43=5.62 ns;1400:60=Failure;3600:40   43=5.62 ns")]
        public void TheAnalysisReadsTheTraceInChunksAndChecksItsTiming(string trace, string failures)
        {
            using (Tool tool = new Tool(trace))
            {
                tool.Choose("DDRTypeSelect", "DDR3");
                tool.Control<CheckBox>("acquireNewDataCheckBox").Checked = true;
                ComplianceStep result;
                tool.Run(100, true, out result);

                List<string> found = new List<string>();
                foreach (int id in ZenriVio.LimitModel.TestInfoProvider.Tests.Select(t => t.Header.ID).OrderBy(id => id))
                {
                    found.AddRange(tool.Run(id, false, out result).SkipWhile(l => !l.StartsWith("---")).Skip(1).Select(l => id + ":" + l));
                }
                Assert.Equal(failures, string.Join(";", found));
            }
        }

        [Fact]
        public void EachTimingParameterIsATestResultAgainstTheActiveLimitSet()
        {
            using (Tool tool = new Tool("pass.trace"))
            {
                tool.Choose("DDRTypeSelect", "DDR3");
                tool.Control<CheckBox>("acquireNewDataCheckBox").Checked = false;
                ComplianceStep result;
                Assert.Equal(new[] { "Number of tests =3", "Number of failures =0" }, tool.Run(200, true, out result));
                Assert.Equal("DDR3_1066_2K", Settings.LimitSetName);
                Assert.Equal("3.75E-8", result.PassLimits.Min);
                Assert.True(result.Passed);
                Assert.Equal(39.375e-9, result.DoubleActualValue, 15);

                // No read is followed by a write: the test has no value.
                Assert.Equal(new[] { "Number of tests =0", "Number of failures =0" }, tool.Run(600, false, out result));
                Assert.Equal("N/A", result.ActualText);

                // DDR2's limit set asks for a tRAS of 40 ns at least.
                tool.Choose("DDRTypeSelect", "DDR2");
                Assert.Equal("DDR2_400_444_2K", Settings.LimitSetName);
                List<string> lines = tool.Run(200, true, out result);
                Assert.Contains("Number of failures =1", lines);
                Assert.Equal("110   131=39.37 ns", lines.Last());
                Assert.False(result.Passed);
            }

            // The refresh window (tREFW) counts the time that self refresh lasts all through it.
            SelfRefreshIntervalInfo selfRefresh = new SelfRefreshIntervalInfo();
            selfRefresh.AddSelfRefreshStart(1, 1e-3);
            Assert.Equal(2e-3, selfRefresh.GetSelfRefreshTimeWithinTimeInterval(2e-3, 4e-3), 12);
            selfRefresh.NoteSelfRefreshEnd(2, 5e-3);
            Assert.Equal(2e-3, selfRefresh.GetSelfRefreshTimeWithinTimeInterval(2e-3, 4e-3), 12);
        }

        [Fact]
        public void TheSetUpChoicesPickTheLimitSetAndTheTestList()
        {
            using (Tool tool = new Tool("setup.trace"))
            {
                Assert.Equal(new[] { "DDR3", "LPDDR2" }, tool.Control<ComboBox>("cmbAvailableModules").Items.Cast<string>());
                Assert.True(tool.Control<CheckBox>("CB_CS1").Enabled);
                Assert.False(tool.Control<CheckBox>("CB_CS2").Enabled);
                tool.Control<CheckBox>("CB_CS1").Checked = true;
                tool.Choose("CKE_Select_CS1", "CKE1");
                tool.Control<CheckBox>("acquireNewDataCheckBox").Checked = false;
                Assert.True(MainModel.I.GetActivateCS(1));
                Assert.Equal(1, MainModel.I.GetActivateCKE(1));
                Assert.False(MainModel.I.GetAcquireNewLAData());

                tool.Choose("DDRTypeSelect", "DDR2");
                Assert.Equal("DDR2_400_444_2K", Settings.LimitSetName);
                Assert.Equal("DDR2 Tests", tool.Filters.Last().FilterStatusString);
                Assert.Equal(new[] { 100, 200, 300, 400, 600, 700, 900, 1000, 1100, 1500, 500, 800, 1200, 1300, 1400, 1600 },
                    tool.Filters.Last().AllowedTests);

                // DDR4 needs the tool's second licence, which the analyzer refuses too.
                tool.Choose("DDRTypeSelect", "DDR4");
                Assert.Contains("DDR4 support is enabled with the B4622B license.", Assert.Single(tool.Dialogs.Texts));
                Assert.Equal("DDR1", tool.Control<ComboBox>("DDRTypeSelect").Text);
                Assert.Equal("DDR1_400A", Settings.LimitSetName);
                Assert.Equal("DDR1 Tests", tool.Filters.Last().FilterStatusString);

                // The LPDDR2 module is a U4154A, which has limit sets of its own.
                tool.Choose("cmbAvailableModules", "LPDDR2");
                tool.Choose("DDRTypeSelect", "LPDDR2");
                Assert.Equal("LPDDR2_400_S4_U4154", Settings.LimitSetName);
                Assert.Equal("LPDDR2 Tests", tool.Filters.Last().FilterStatusString);
                tool.Control<CheckBox>("acquireNewDataCheckBox").Checked = true;
            }
        }

        /// <summary>The official limit sets that an earlier test's window read are of another install folder.</summary>
        private static void mForgetOfficialLimitSets()
        {
            typeof(ZenriVio.LimitModel).GetField("mOfficialLimitSets", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// The tool on a trace of the stand-in analyzer, set up as the program and its main window will set it
        /// up: the plug-in loaded, the application's name, limit sets and test list made known, the set-up tab
        /// shown, then the tool's OnAppStarted. Its dialogs are answered with OK.
        /// </summary>
        private sealed class Tool : IDisposable
        {
            public readonly SetUpControl SetUp;
            public readonly List<TestFilter> Filters = new List<TestFilter>();
            public readonly ModalDialog Dialogs;
            private readonly Form mWindow = new Form();

            public Tool(string trace)
            {
                mWindow.Show();
                Dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK"));
                Environment.SetEnvironmentVariable("AGTLA_TRACE_FILE", Path.Combine(ZenriVio.Program.AppDir, "ddr", trace));
                ZenriVio.Program.Start(ZenriVio.Program.AppDir);
                mForgetOfficialLimitSets();
                ATEApplicationAttribute app = (ATEApplicationAttribute)CustomTypes.CustomDeviceDescriptionType
                    .GetCustomAttributes(typeof(ATEApplicationAttribute), false)[0];
                Settings.GetInstance().LongAppName = app.ApplicationName;
                Settings.GetInstance().LimitSetDir = "config";
                ZenriVio.LimitModel.TestInfoProvider = new TestList("tests.xml", Evaluator.Instance);
                SetUp = (SetUpControl)Activator.CreateInstance(CustomTypes.CustomDeviceDescriptionType);
                SetUp.TestFilterChanged += (sender, e) => Filters.Add(e.Filter);
                mWindow.Controls.Add(SetUp);
                Application.DoEvents();
                CustomTypes.AppEventSinks[0].OnAppStarted();
            }

            public T Control<T>(string name) where T : Control
            {
                return (T)ModalDialog.AllControls(SetUp).First(c => c.Name == name);
            }

            /// <summary>Picks a choice of a set-up combo box as the user does.</summary>
            public void Choose(string combo, string choice)
            {
                ComboBox box = Control<ComboBox>(combo);
                box.SelectedIndex = box.Items.IndexOf(choice);
                typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(box, new object[] { EventArgs.Empty });
            }

            /// <summary>
            /// Runs a test of the tool's list as the run engine does (with or without its analysis step);
            /// returns its report lines ("caption=value") and its judged result.
            /// </summary>
            public List<string> Run(int testId, bool analyze, out ComplianceStep result)
            {
                Test test = ZenriVio.LimitModel.TestInfoProvider.GetTest(testId);
                List<string> lines = new List<string>();
                ComplianceStep judged = null;
                TestStep.ReportResultHandler report = (sender, e) =>
                {
                    if (e.compliancestep.PassLimits == null && string.IsNullOrEmpty(e.compliancestep.PassTest))
                    {
                        lines.Add(e.compliancestep.ActualDescriptor + "=" + e.compliancestep.ActualText);
                    }
                    else
                    {
                        judged = e.compliancestep;
                    }
                };
                test.NewResult += report;
                RunMgr.I.CurrentTest = test;
                test.Reset();
                bool lastStep = false;
                TestStep step;
                while ((step = test.NextStep(ref lastStep)) != null)
                {
                    if (analyze || !(step is Test10))
                    {
                        Assert.True(step.PerformStep());
                    }
                }
                test.NewResult -= report;
                result = judged;
                return lines;
            }

            public void Dispose()
            {
                Dialogs.Dispose();
                mWindow.Close();
                Environment.SetEnvironmentVariable("AGTLA_TRACE_FILE", null);
            }
        }
    }
}
