/*
 * Runs the steps of a test list against a simulated oscilloscope and checks the scope's resulting
 * settings, the evaluator's variables, the reported trials and the files the steps write. Each
 * test builds a ScopeRun, which copies the test list into the config folder, loads it with the
 * shared Evaluator, connects to the scope, resets it and sends the test's setup commands. The test
 * then runs test ids through the session and queries the scope over the same connection. Disposing
 * the ScopeRun unhooks its handlers and sets NoScope back to true, so each ScopeRun must sit in a
 * using block.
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
using RalroTra;
using ScopeSim;
using TestStepLib;
using TestStepLib.Objects;
using TestStepLib.Steps;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The scope steps as the program runs them: the tests of Data/ScopeSteps.xml loaded from the
    /// config folder into a TestList (with CustomTypes.TypeArray) and run by the run engine against
    /// the stand-in scope, which the test first sets up as a user would.
    /// </summary>
    public class ScopeStepTests
    {
        [Fact]
        public void SettingUpTheScope()
        {
            // An empty setup sends no commands after the reset, because the constructor checks
            // setup.Length.
            using (ScopeRun run = new ScopeRun(string.Empty))
            {
                // Verdict also fails the test if any dialog appeared or test 1 left no trial.
                Assert.True(run.Verdict(1).Passed);

                Assert.Equal(2000, run.Ask(":ACQ:POIN?"));
                Assert.Equal("THR,VOLT,1.5E-01,1E-01,5E-02", run.Text(":MEAS:DEF? THR,CHAN1"));
                Assert.Equal("\"Bench A\"", run.Text(":DISP:ANN2:TEXT?"));
                Assert.Equal(20, run.Ask(":DISP:ANN2:YPOS?"));
                // CHAN1 spans 0.8 of the screen; WindowData doubled the time range and gave CHAN2 0.75.
                Assert.Equal(run.Var("c1_Scale") * 8, run.Ask(":CHAN1:RANG?"), 9);
                // The range must put 0.8 to 0.85 on the 0.8-screen span, so the bounds work out to
                // 1.0 to 1.0625.
                Assert.InRange(run.Ask(":CHAN1:RANG?"), 0.8 / 0.8, 0.85 / 0.8);
                Assert.Equal(1e-7, run.Ask(":TIM:RANG?"));
                // With CHAN2 at 0.75 of the screen, the bounds are 0.8/0.75 ≈ 1.067 to 0.85/0.75 ≈
                // 1.133.
                Assert.InRange(run.Ask(":CHAN2:RANG?"), 0.8 / 0.75, 0.85 / 0.75);
                Assert.Equal("WIND", run.Text(":TIM:VIEW?"));
                Assert.Equal(1e-8, run.Ask(":TIM:WIND:RANG?"));
                Assert.Equal(5e-9, run.Ask(":TIM:WIND:POS?"));
            }
        }

        [Fact]
        public void TheTestListOfTheScopesInstallFolderPassesOnTheStandInScope()
        {
            // The shipped tests.xml is copied under the name ScopeSteps.xml, so it is loaded the
            // same way as the test data file.
            string shipped = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "scope", "app", "config", "tests.xml");
            using (ScopeRun run = new ScopeRun(string.Empty, null, shipped))
            {
                Assert.True(run.Verdict(1).Passed);
                Assert.True(run.Verdict(2).Passed);
            }
        }

        [Fact]
        public void MeasuringIntoVariables()
        {
            // Frequency is measured on CHAN1 before the run, so the steps find a measurement trend
            // to read.
            using (ScopeRun run = new ScopeRun(":MEAS:FREQ CHAN1"))
            {
                Assert.True(run.Verdict(2).Passed);

                // The mean must lie between the recorded minimum and maximum, which holds for any
                // nonempty set of samples.
                Assert.InRange(run.Var("freq_mean"), run.Var("freq_min"), run.Var("freq_max"));
                Assert.True(run.Var("freq_count") >= 2);
                Assert.Equal(5, run.Var("vpp_count"));
                Assert.InRange(run.Var("vpp_mean"), 800, 860);
                Assert.Equal(3, run.Var("dfreq_count"));
                Assert.InRange(run.Var("dfreq_mean"), 99e6, 101e6);
                // The zoom window shows 4 UI around the largest TIE of the trend, which the marker marks.
                Assert.Equal(run.Data("MTR").Where(v => v < 9e37).Max(), run.Ask(":MARK:Y1P?"), 15);
                Assert.Equal("WIND", run.Text(":TIM:VIEW?"));
                Assert.Equal(4e-8, run.Ask(":TIM:WIND:RANG?"));
                Assert.Equal(run.Ask(":TIM:WIND:POS?"), run.Ask(":MARK:X1P?"), 15);
            }
        }

        [Fact]
        public void ReportingAMeasurementWithTheScreenAndAnImage()
        {
            using (ScopeRun run = new ScopeRun(string.Empty))
            {
                string screen = Path.Combine(Settings.GetInstance().ConfigDir, "screen.gif");
                run.Scope.Output(":DISK:SIM \"" + screen + "\",GIF");
                ReportedTestTrial trial = run.Trial(3);

                ReportedTestTrialItem amplitude = mItem(trial, "Amplitude");
                Assert.Equal(0.8, amplitude.DoubleActualValue);
                Assert.Equal(Settings.GetInstance().ReportFilesDir, Path.GetDirectoryName(amplitude.ImageFile));
                // The first four bytes of a GIF file are "GIF8", which shows a real GIF was
                // written rather than just a file name recorded.
                Assert.Equal("GIF8", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(amplitude.ImageFile), 0, 4));
                Assert.Equal(2.5, mItem(trial, "RMS").DoubleActualValue);
                ReportedTestTrialItem image = mItem(trial, "Screen");
                // The image is renamed into the report folder with the test id and trial number
                // prefixed.
                Assert.Equal(Path.Combine(Settings.GetInstance().ReportFilesDir, "3_1_Report_screen.gif"), image.ImageFile);
                Assert.True(File.Exists(image.ImageFile));
                Assert.False(File.Exists(screen));
            }
        }

        [Fact]
        public void MaskTestsCountFailuresPerRegionAlignAndRunUntil()
        {
            // The mask's top is set too low: the signal's top level hits region 2 (above the mask).
            using (ScopeRun run = new ScopeRun(":MTES:SCAL:BIND 0;:MTES:SCAL:Y2 0.2;:MARK:MODE MAN"))
            {
                ReportedTestTrial trial = run.Trial(4);

                Assert.True(trial.ReportedTestTrialComplianceItems[0].Passed);
                // Comparing the two arrays at once checks that regions 1 and 3 have no failures
                // and that C_REG2 agrees with M_REG2.
                Assert.Equal(new double[] { 0, run.Var("M_REG2Failures"), 0 },
                             new[] { run.Var("M_REG1Failures"), run.Var("C_REG2Failures"), run.Var("M_REG3Failures") });
                Assert.True(run.Var("M_REG2Failures") > 0);
                Assert.Equal(run.Var("M_REG2Failures"), run.Var("CTotalFailures"));
                // The failure table lists the region number, padding, then its count, so the text
                // must match this exact spacing.
                Assert.Contains("2        " + run.Var("M_REG2Failures"), mItem(trial, "Eye -- Failure Details").ActualValue);
                // The descriptor has two spaces before '#', and mItem needs an exact match.
                Assert.Equal("20", mItem(trial, "Eye --  #Waveforms Tested").ActualValue);
                string report = File.ReadAllText(Settings.GetInstance().GetReportFile());
                // The search starts at the trial's table, so a match in an earlier part of the
                // report does not count.
                Assert.Contains("<td>Eye -- Failure Details</td><td><pre>", report.Substring(report.IndexOf("Trial 1: reported items")));
                Assert.Contains(trial.ReportedTestTrialItems, i => i.ActualDescriptor == "Eye -- " + run.Var("MTotalFailures") + " FAILURES" && i.HasImage);
                // Aligned, the mask passes; the run until 10 waveforms stopped after the 11th.
                Assert.InRange(run.Ask(":MTES:SCAL:Y2?"), 0.3, 0.6);
                Assert.Equal(11, run.Ask(":MTES:COUN:WAV?"));
                Assert.Equal(0, run.Ask(":MTES:COUN:FAIL? REGION0"));
                // The setup put the markers in manual mode; the steps must have changed the mode.
                Assert.NotEqual("MAN", run.Text(":MARK:MODE?"));
            }
        }

        [Fact]
        public void JitterTrendsAreWrittenToWfmFilesAndLoadedBack()
        {
            using (ScopeRun run = new ScopeRun(":MEAS:FREQ CHAN1"))
            {
                Assert.True(run.Verdict(5).Passed);

                // The long-term trend of 3 acquisitions and the rest of the 160 ns, one point per 10 ns.
                Assert.Equal(1e-8, run.Ask(":WAV:SOUR WMEM2;:WAV:XINC?"));
                // Three acquisitions of 4000 points give 12000, so the trend must hold more than
                // that.
                Assert.True(run.Ask(":WAV:POIN?") > 3 * 4000);
                // The filtered trend is in WMEM3; the raw file holds the trend's values (its first point 0).
                double numEdges = run.Var("hp_NumEdges");
                Assert.Equal(numEdges, run.Ask(":WAV:SOUR WMEM3;:WAV:POIN?"));
                Assert.Equal(1e-8, run.Ask(":WAV:XINC?"));
                // Values of 9e37 and above are dropped before counting, and the count must equal
                // hp_NumEdges.
                double[] trend = run.Data("FUNC4").Where(v => v < 9e37).ToArray();
                Assert.Equal(numEdges, trend.Length);
                Assert.True(File.Exists(Path.Combine(Settings.GetInstance().ApplicationDataAppDir, "lt_mtrend.wfm")));
                Assert.True(File.Exists(Path.Combine(Settings.GetInstance().ProjectDir, "hp_jitfilt.wfm")));
                string raw = Path.Combine(Settings.GetInstance().ProjectDir, "hp_jitraw.wfm");
                run.Scope.Output(":DISK:LOAD \"" + raw + "\",WMEM4");
                // Reloaded values may differ from the trend by one vertical step of FUNC4, since
                // the file goes through the scope's quantization.
                mAssertClose(trend.Skip(1), run.Data("WMEM4").Skip(1), run.Ask(":WAV:SOUR FUNC4;:WAV:YINC?"));
            }
        }

        [Fact]
        public void AStoredWaveformReloadsWithTheWrittenScript()
        {
            using (ScopeRun run = new ScopeRun(string.Empty))
            {
                // CHAN1 is read before test 6 so the reloaded WMEM1 can be compared with what was
                // stored.
                double[] stored = run.Data("CHAN1");
                ReportedTestTrial trial = run.Trial(6);

                string batch = Path.Combine(Settings.GetInstance().ProjectDir, "reload.bat");
                Assert.Equal(batch, mItem(trial, "Saved WFM Data").LinkFile);
                Assert.Contains("<td>Saved WFM Data</td><td><a href=\"reload.bat\">Click Here</a></td>", File.ReadAllText(Settings.GetInstance().GetReportFile()));
                // The batch file holds one command line that runs the script executable on the
                // .gpb file next to it.
                Assert.Equal("c:\\scope\\util\\executegpibscript.exe " + batch + ".gpb", File.ReadAllText(batch).Trim());
                // The reset clears memory and thresholds, so the checks that follow can only pass
                // if the script restores them.
                run.Scope.Output("*RST");
                run.Scope.RunCmdFile(batch + ".gpb", null);
                mAssertClose(stored, run.Data("WMEM1"), run.Ask(":WAV:SOUR CHAN1;:WAV:YINC?"));
                Assert.Equal("THR,VOLT,3E-01,0,-3E-01", run.Text(":MEAS:DEF? THR,WMEM1"));
            }
        }

        [Fact]
        public void ADepthTheScopeCannotReachIsReportedOrCancelsTheTest()
        {
            // The lambda captures the variable, not its value, so setting answer to "Cancel"
            // changes the reply to the next dialog.
            string answer = "OK";
            using (ScopeRun run = new ScopeRun(string.Empty, f => ModalDialog.Click(f, answer)))
            {
                ReportedTestTrial trial = run.Trial(7);
                Assert.Contains("requested 10,000,000 points, but the memory depth has been set to 4,000,000 points", mItem(trial, "Warning").ActualValue);
                Assert.Single(run.Dialogs);

                answer = "Cancel";
                run.Trial(7);
                Assert.Equal("The test was cancelled.", run.Aborts.Last());
                // The cancelled run adds no trial, so the count stays at the one from the first
                // run.
                Assert.Equal(1, run.Session.Result(7).TrialSummary.NumTrials);
            }
        }

        [Fact]
        public void AFailedSignalCheckIsRetriedAfterTheFixOrStopsTheTest()
        {
            // The dialog callback uses the server directly because a lambda passed to ScopeRun's
            // constructor cannot refer to run, which is not yet assigned.
            ScopeServer server = TestScope.Server;
            string answer = "Retry";
            using (ScopeRun run = new ScopeRun(":SIM:CHAN1:FREQ 50E6", f =>
            {
                // The user fixes the signal before pressing Retry.
                if (answer == "Retry")
                {
                    server.Execute(":SIM:CHAN1:FREQ 100E6");
                }
                return ModalDialog.Click(f, answer);
            }))
            {
                try
                {
                    Assert.True(run.Trial(8).ReportedTestTrialComplianceItems[0].Passed);
                    Assert.Contains("The signal check failed: SigCheckFrequencyRange.", Assert.Single(run.Dialogs));

                    answer = "Abort";
                    // The frequency goes back to 50 MHz so the signal check fails again and the
                    // dialog is answered with Abort.
                    run.Scope.Output(":SIM:CHAN1:FREQ 50E6");
                    run.Trial(8);
                    Assert.Equal("The test was cancelled.", run.Aborts.Last());
                }
                finally
                {
                    // Restoring 100 MHz in finally keeps a failed assertion from leaving the
                    // shared simulator at 50 MHz.
                    run.Scope.Output(":SIM:CHAN1:FREQ 100E6");
                }
            }
        }

        [Fact]
        public void AMaskRunUntilStopsAtTheFirstFailingWaveformAndFailsTheStepOrAtTheUsersStop()
        {
            using (ScopeRun run = new ScopeRun(":MTES:SCAL:BIND 0;:MTES:SCAL:Y2 0.2"))
            {
                // The setup sets the mask too low, so the first waveform fails, the step does not
                // complete and no result is stored.
                Assert.Null(run.Trial(9));
                Assert.Equal("The step 'MaskRunUntilStep' did not complete.", run.Aborts.Last());
                Assert.Equal(1, run.Ask(":MTES:COUN:WAV?"));

                // Aligned, no waveform fails: a run until forever ends when the run is stopped.
                run.Scope.Output(":MTES:ALIG");
                // The step left over from test 9 is remembered so the wait below does not mistake
                // it for test 10's step.
                TestStep failed = TestStep.CurrentStep;
                Thread thread = run.Session.Engine.StartRun(new List<int> { 10 });
                // Waits up to 20 s for test 10 to reach its own MaskRunUntilStep; the sleep then
                // lets some waveforms pass before Stop.
                Assert.True(SpinWait.SpinUntil(() => TestStep.CurrentStep is MaskRunUntilStep && TestStep.CurrentStep != failed, 20000));
                Thread.Sleep(500);
                run.Session.Engine.Stop();
                // Stop must end the run thread within 20 s; after the alignment no waveform may
                // have failed.
                Assert.True(thread.Join(20000));
                Assert.Equal(0, run.Ask(":MTES:COUN:FWAV?"));
            }
        }

        [Fact]
        public void ShowWorstInContextMarksTheSmallestTrendValueOrTellsThatThereIsNone()
        {
            using (ScopeRun run = new ScopeRun(":MEAS:FREQ CHAN1;:TIM:WIND:RANG 2E-8"))
            {
                // ShowWorstInContext talks to the scope through the static IO, so it is set to
                // this run's connection first.
                AnalysisFunctions.IO = run.Scope;
                try
                {
                    AnalysisFunctions.ShowWorstInContext("min");
                    Assert.Equal(run.Data("MTR").Where(v => v < 9e37).Min(), run.Ask(":MARK:Y1P?"), 15);
                    // The window range of 2E-8 from the setup is kept.
                    Assert.Equal(2e-8, run.Ask(":TIM:WIND:RANG?"));

                    // With no simulated signal the trend has no values, so the call must throw
                    // instead of marking anything.
                    run.Scope.Output(":SIM:CHAN1:FUNC NONE");
                    Exception e = Assert.Throws<InvalidOperationException>(() => AnalysisFunctions.ShowWorstInContext("MAX"));
                    Assert.StartsWith("The oscilloscope's measurement trend holds no values, so there is no MAX to show.", e.Message);
                }
                finally
                {
                    // Restoring the square wave in finally keeps the emptied signal from reaching
                    // later tests on the shared simulator.
                    run.Scope.Output(":SIM:CHAN1:FUNC SQU");
                }
            }
        }

        [Fact]
        public void TheJitterMemoryDepthHoldsAMillionEdgesAtMost()
        {
            // This test opens its own connection instead of a ScopeRun, so it resets the scope
            // before and after.
            Sicl scope = IOManager.I.GetConnection("scope", TestScope.Address);
            scope.Output("*RST;:TIM:RANG 1E-3");
            // The same 100 MHz rate gives a different depth for each timebase range and for the
            // last argument, as the three expected values show.
            Assert.Equal(25000, Utils.SetMaxJitterMemDepth(scope, 100e6, true));
            scope.Output(":ACQ:POIN 5000");
            Assert.Equal(50000, Utils.SetMaxJitterMemDepth(scope, 100e6, false));
            scope.Output(":TIM:RANG 1E-6");
            Assert.Equal(4e6, Utils.SetMaxJitterMemDepth(scope, 100e6, true));
            scope.Output("*RST");
        }

        private static ReportedTestTrialItem mItem(ReportedTestTrial trial, string descriptor)
        {
            // Single throws if no item or more than one has the descriptor, so a missing or
            // duplicated item fails the test.
            return trial.ReportedTestTrialItems.Single(i => i.ActualDescriptor == descriptor);
        }

        private static void mAssertClose(IEnumerable<double> expected, IEnumerable<double> actual, double tolerance)
        {
            // Zip stops at the shorter sequence, so the counts are compared first; otherwise a
            // truncated waveform could pass.
            Assert.Equal(expected.Count(), actual.Count());
            // Each difference actual minus expected must lie within plus or minus the tolerance.
            Assert.All(expected.Zip(actual, (e, a) => a - e), d => Assert.InRange(d, -tolerance, tolerance));
        }

        /// <summary>
        /// A run session (RunSession, in new folders) whose tests are those of Data/ScopeSteps.xml and whose
        /// scope is the stand-in, reset and then set up with the given commands. Dialogs are answered with OK
        /// unless another answer is given; their texts are kept.
        /// </summary>
        private sealed class ScopeRun : IDisposable
        {
            private const string TEST_FILE = "ScopeSteps.xml";
            public readonly RunSession Session;
            public readonly Sicl Scope;
            /// <summary>
            /// One entry per ended test, in order; tests read the last one for the run they just
            /// made.
            /// </summary>
            public readonly List<string> Aborts = new List<string>();
            private readonly ModalDialog mDialogs;

            /// <summary>
            /// A null answer makes every dialog be clicked with OK; testFile replaces the test data
            /// file.
            /// </summary>
            public ScopeRun(string setup, Func<Form, bool> answer = null, string testFile = null)
            {
                // TestScope points the settings at its own folders when it starts, so it starts first.
                string address = TestScope.Address;
                Session = new RunSession();
                string dataDir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data");
                // File.Copy without overwrite throws if ScopeSteps.xml is already in the config
                // folder, so each run needs a config folder that does not yet hold it.
                File.Copy(testFile ?? Path.Combine(dataDir, TEST_FILE), Path.Combine(Settings.GetInstance().ConfigDir, TEST_FILE));
                // The list is loaded by file name alone after the copy, with the same Evaluator
                // that Var reads, so variables set by steps are visible to the tests.
                Session.Engine.TestList = new TestList(TEST_FILE, Evaluator.Instance);
                // Subscribed before any run so that every test's end is recorded in Aborts.
                Session.Engine.TestEnded += mOnTestEnded;
                // The devices file is written for the scope's address before it is read, so the
                // "scope" connection resolves to the simulator.
                TestScope.WriteDevices(address);
                SiclDevices.ReadFromFile("devices.xml");
                Scope = IOManager.I.GetConnection("scope", address);
                // The reset and clear come before the setup, so the setup always starts from
                // default settings.
                Scope.Output("*RST;*CLS");
                if (setup.Length > 0)
                {
                    Scope.Output(setup);
                }
                // Turned off only once the connection is ready, and turned back on in Dispose.
                InternalSettingsMgr.I.NoScope = false;
                mDialogs = new ModalDialog(answer ?? (f => ModalDialog.Click(f, "OK")));
            }

            public List<string> Dialogs
            {
                get { return mDialogs.Texts; }
            }

            /// <summary>Runs a test once; its trial, or null when it has no result.</summary>
            public ReportedTestTrial Trial(int id)
            {
                Session.Run(1, id);
                ReportedTest result = Session.Result(id);
                // The session keeps results per id; when the run left none, null is returned
                // instead of a trial.
                return (result == null) ? null : result.ReportedTestTrials.GetExtremeStoredTrialResult();
            }

            /// <summary>Runs a test once that is to end without an error; its verdict.</summary>
            public ReportedTestTrialComplianceItem Verdict(int id)
            {
                ReportedTestTrial trial = Trial(id);
                Assert.Empty(Dialogs);
                Assert.NotNull(trial);
                // Single asserts there is exactly one compliance item and returns it as the
                // verdict.
                return Assert.Single(trial.ReportedTestTrialComplianceItems);
            }

            public double Var(string name)
            {
                return Evaluator.Instance.GetVar(name);
            }

            public double Ask(string query)
            {
                return Scope.QueryDouble(query);
            }

            public string Text(string query)
            {
                return Scope.Query(query).Trim();
            }

            /// <summary>The values of a waveform source.</summary>
            public double[] Data(string source)
            {
                // ASCII format is switched on only to read the values as text; WORD is restored
                // after the read.
                Scope.Output(":WAV:SOUR " + source + ";:WAV:FORM ASC");
                string[] values = Text(":WAV:DATA?").Split(',');
                Scope.Output(":WAV:FORM WORD");
                // The invariant culture parses the '.' decimal point the same way under any system
                // locale.
                return values.Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            }

            private void mOnTestEnded(object sender, RunEngine.TestEventArgs e)
            {
                Aborts.Add(e.AbortMessage);
            }

            public void Dispose()
            {
                // The dialog handler is released first, then the event handler, so later runs in
                // other tests do not reach this ScopeRun.
                mDialogs.Dispose();
                Session.Engine.TestEnded -= mOnTestEnded;
                InternalSettingsMgr.I.NoScope = true;
                Session.Dispose();
            }
        }
    }
}
