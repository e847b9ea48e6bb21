/*
 * Exercises the run engine directly through RunSession, which the tests drive as Run(trials, test
 * IDs...), as the trial counts they assert show. Each test runs tests from the list, then checks
 * the stored results, the raw log, the statistics, the report files or the project files. Several
 * tests change static settings of ComplianceReporter, RunMgr or the engine's events and put them
 * back in finally, since test parallelization is off and state carries into later tests. The Ramp
 * test climbs 0.1 V a trial, which makes its pass and fail counts predictable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Agilent.Infiniium.AppFW.Basics;
using TestStepLib;
using TestStepLib.Objects;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The run engine with the tests of Data/RunTests.xml: 1 Ramp (0.1 V more each trial, passes up to
    /// 0.35 V, reports a step count and an image), 2 Broken (a step throws), 3 Skew (negative values),
    /// 4 Two verdicts (two compliance results), 5 Screen (a result with a scope screenshot).
    /// </summary>
    public class RunEngineTests
    {
        [Fact]
        public void ResultsKeepTheWorstTrialsWithRawLogAndStatistics()
        {
            int storedBefore = ComplianceReporter.NumExtremeTrialsToStore;
            // With 3 extreme trials kept, the five Ramp trials (0.1 to 0.5 V) keep only the three
            // worst.
            ComplianceReporter.NumExtremeTrialsToStore = 3;
            try
            {
                using (RunSession session = new RunSession())
                {
                    session.Run(5, 1);

                    ReportedTest ramp = session.Result(1);
                    // Values above 0.35 fail, so 0.4 and 0.5 give 2 failed trials of 5.
                    Assert.False(ramp.TrialSummary.Pass);
                    Assert.Equal(5, ramp.TrialSummary.NumTrials);
                    Assert.Equal(2, ramp.TrialSummary.NumFailedTrials);
                    // The stored trials carry TrialNum 4, 3 and 2. The raw log uses the same
                    // numbering, writing the fifth trial's 0.5 as "1,4,-1,0.5".
                    Assert.Equal(new long[] { 4, 3, 2 }, ramp.ReportedTestTrials.mExtremeTrialResults.Select(t => t.TrialNum));
                    Assert.Equal(0.5, ramp.ReportedTestTrials.GetExtremeStoredTrialResult().SummaryDoubleActualValue, 6);
                    // The average is (0.1 + 0.2 + 0.3 + 0.4 + 0.5) / 5 = 0.3.
                    Assert.Equal(0.3, ramp.ReportedTestTrials.ActualValueStats.Average, 6);
                    ResultStat steps = Assert.Single(ramp.ReportedTestTrials.ResultsStatList);
                    Assert.Equal("Step count", steps.Name);
                    Assert.Equal(5, steps.Count);
                    Assert.Equal(5.0, steps.Max, 6);
                    // The images of the trials that are no longer stored are deleted.
                    Assert.Equal(new[] { "1_3_Ramp_probe.png", "1_4_Ramp_probe.png", "1_5_Ramp_probe.png" },
                        Directory.GetFiles(Settings.GetInstance().ReportFilesDir, "*probe.png").Select(Path.GetFileName).OrderBy(n => n));

                    string[] raw = File.ReadAllLines(Path.Combine(session.ProjectDir, "RawResults.txt"));
                    // Each trial writes one start marker, so there are five markers for five
                    // trials.
                    Assert.Equal(5, raw.Count(line => line.StartsWith("===== Trial Started")));
                    Assert.Contains("1,4,-1,0.5", raw);
                    Assert.Contains("1,0,0,1", raw);
                    ResultStat margins = session.Engine.RawResults.CalculateStatsForItemId(1, CoreResultInfo.RAW_DATA_MARGIN_ITEM_ID, "Margin", "Margin", "%");
                    // Margins are worked out from the raw log, one per trial.
                    Assert.Equal(5, margins.Count);
                }
            }
            finally
            {
                ComplianceReporter.NumExtremeTrialsToStore = storedBefore;
            }
        }

        [Fact]
        public void StopEndsARunStartedOnAWorkerThread()
        {
            using (RunSession session = new RunSession())
            {
                int ended = 0;
                RunEngine.RunEndedEventArgs end = null;
                // Run events arrive on the worker thread, so the count is changed with
                // Interlocked.
                EventHandler<RunEngine.TestEventArgs> onTestEnded = (s, e) => Interlocked.Increment(ref ended);
                EventHandler<RunEngine.RunEndedEventArgs> onRunEnded = (s, e) => end = e;
                session.Engine.TestEnded += onTestEnded;
                session.Engine.RunEnded += onRunEnded;
                try
                {
                    RunMgr.I.ActivateRunRepetition(AteConstants.RUN_UNTIL_MANUAL_STOP);
                    Thread run = session.Engine.StartRun(new List<int> { 1 });
                    // Two ended tests mean at least one trial has finished before Stop comes.
                    Assert.True(SpinWait.SpinUntil(() => ended >= 2, 20000));
                    session.Engine.Stop();
                    Assert.True(run.Join(20000));

                    Assert.False(session.Engine.IsRunning);
                    Assert.True(end.UserStopped);
                    Assert.Equal("Run stopped by user.", end.CompletionMessage);
                    // The completed trials reported when the run ends match the trials that were
                    // stored.
                    Assert.Equal(end.CompletedTrials, session.Result(1).TrialSummary.NumTrials);
                    // The stop flags are cleared after the run, so the next run is not stopped at
                    // once.
                    Assert.False(RunMgr.I.UserStopped);
                    Assert.False(RalroTra.Sicl.UserStopped);   // the instrument waits again after the run
                }
                finally
                {
                    session.Engine.TestEnded -= onTestEnded;
                    session.Engine.RunEnded -= onRunEnded;
                }
            }
        }

        [Fact]
        public void ARunUntilFailStopsOrPausesAtTheFailure()
        {
            using (RunSession session = new RunSession())
            {
                RunEngine.RunEndedEventArgs end = null;
                int pauses = 0;
                EventHandler<RunEngine.RunEndedEventArgs> onRunEnded = (s, e) => end = e;
                // The first pause returns true and the run continues; the second returns false,
                // which ends the run.
                EventHandler<RunEngine.PauseEventArgs> onPause = (s, e) => e.Continue = ++pauses < 2;
                session.Engine.RunEnded += onRunEnded;
                session.Engine.PauseRequested += onPause;
                try
                {
                    RunMgr.I.ActivateRunRepetition(AteConstants.RUN_UNTIL_MANUAL_STOP);
                    RunMgr.I.RunEventActionEnabled = true;
                    RunMgr.I.RunEventAction = RunMgr.RunEventActionType.Stop;
                    RunMgr.I.ActivatePrimaryRunEvent(AteConstants.RUN_UNTIL_FAIL);
                    // Ramp first fails at 0.4 V on the fourth trial, and the Stop action ends the
                    // run there.
                    session.Engine.Run(new List<int> { 1 });
                    Assert.Equal(4, session.Result(1).TrialSummary.NumTrials);
                    Assert.Equal("Stop reason: Event\n\nEvent detected: \"Fail\"", end.CompletionMessage);

                    session.Engine.ClearResults();
                    // Clears the stored results and resets the ramp variable to 0, so the second
                    // run climbs from 0.1 V again.
                    Evaluator.Instance.SetVar("ramp", 0);
                    RunMgr.I.RunEventAction = RunMgr.RunEventActionType.Pause;
                    session.Engine.Run(new List<int> { 1 });
                    Assert.Equal(2, pauses);
                    // Trial 4 fails and pauses, the run continues, trial 5 fails and pauses, and
                    // the run ends. That gives 5 trials, and the ending counts as a user stop.
                    Assert.Equal(5, session.Result(1).TrialSummary.NumTrials);
                    Assert.True(end.UserStopped);
                }
                finally
                {
                    session.Engine.RunEnded -= onRunEnded;
                    session.Engine.PauseRequested -= onPause;
                }
            }
        }

        [Fact]
        public void AFailingTestEndsWithTheFrameworkMessageAndTheRunGoesOnOrStopsAsRunMgrSays()
        {
            using (RunSession session = new RunSession())
            using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
            {
                List<string> aborts = new List<string>();
                EventHandler<RunEngine.TestEventArgs> onTestEnded = (s, e) => aborts.Add(e.TestName + ": " + e.AbortMessage);
                session.Engine.TestEnded += onTestEnded;
                try
                {
                    // Two trials of Broken, Two verdicts and Ramp: the first two abort each trial,
                    // so there are 4 dialogs. The aborted tests store no result, and Ramp still
                    // runs twice.
                    session.Run(2, 2, 4, 1);
                    Assert.Equal(2, session.Result(1).TrialSummary.NumTrials);
                    Assert.Null(session.Result(2));
                    Assert.Null(session.Result(4));
                    Assert.Equal(4, dialogs.Texts.Count);
                    Assert.Contains("Error Evaluating Expression: nosuchfunction(1)", dialogs.Texts[0]);
                    Assert.Contains("must report exactly one compliance result; test 'Two verdicts' reported 2", dialogs.Texts[1]);
                    // The ended events go in the order Broken, Two verdicts, Ramp, so index 2 is
                    // Ramp, which has an empty abort message.
                    Assert.Equal("Ramp: ", aborts[2]);

                    RunEngine.RunEndedEventArgs end = null;
                    EventHandler<RunEngine.RunEndedEventArgs> onRunEnded = (s, e) => end = e;
                    session.Engine.RunEnded += onRunEnded;
                    RunMgr.I.StopRunOnTestAbort = true;
                    // With StopRunOnTestAbort set, Broken's abort ends the run before Ramp, so
                    // Ramp stays at 2 trials.
                    session.Run(1, 2, 1);
                    session.Engine.RunEnded -= onRunEnded;
                    Assert.True(end.AbortedByTest);
                    Assert.StartsWith("Run stopped: the test 'Broken' was aborted.", end.CompletionMessage);
                    Assert.Equal(2, session.Result(1).TrialSummary.NumTrials);
                }
                finally
                {
                    session.Engine.TestEnded -= onTestEnded;
                }
            }
        }

        [Fact]
        public void HtmlReportShowsEachTestsResultValueMarginLimitsAndImages()
        {
            using (RunSession session = new RunSession())
            {
                session.Run(4, 1, 3);

                string html = File.ReadAllText(Settings.GetInstance().GetReportFile());
                Assert.Equal(Path.Combine(session.ProjectDir, "report.html"), Settings.GetInstance().GetReportFile());
                // Four Ramp trials give 0.4 V against a 350mV cap. The margin is (350 − 400) / 350
                // = −14.3 %, and 0.1 to 0.3 pass, which is 3 of 4.
                Assert.Contains("<td><a href=\"#test1\">Ramp (ID 1)</a></td><td class=\"fail\">Fail</td><td>400mV</td>" +
                                "<td>-14.3 %</td><td>VALUE &lt;= 350mV</td><td>3 of 4 passed</td>", html);
                Assert.Contains("<a href=\"#test3\">Skew (ID 3)</a></td><td class=\"pass\">Pass</td>", html);
                Assert.Contains("<tr><td>Trial 4 (Worst)</td><td>FAIL</td><td>400mV</td><td class=\"fail\">-14.3%</td><td>4.000</td></tr>", html);
                Assert.Contains("<img src=\"report_files/1_4_Ramp_probe.png\"", html);
                Assert.True(File.Exists(Path.Combine(session.ProjectDir, "report_files", "1_4_Ramp_probe.png")));
                // No "%%" may be left in the finished report.
                Assert.DoesNotContain("%%", html);
            }
        }

        [Fact]
        public void ASavedProjectOpensWithItsResultsAndFiles()
        {
            using (RunSession session = new RunSession())
            {
                session.Run(2, 1);
                // Save makes a folder named after the project inside the root and writes the .proj
                // file and files.dat there.
                string project = session.Projects.Save(session.Root, "Bench 1");
                Assert.Equal(Path.Combine(session.Root, "Bench 1", "Bench 1.proj"), project);
                Assert.True(File.Exists(Path.Combine(session.Root, "Bench 1", "files.dat")));
                string image = Path.Combine(Settings.GetInstance().ReportFilesDir, "1_2_Ramp_probe.png");

                session.Projects.New();
                Assert.Null(session.Result(1));
                // A new project drops the results and deletes their image files.
                Assert.False(File.Exists(image));

                // Open returns an empty string when it has nothing to report about the project.
                Assert.Equal(string.Empty, session.Projects.Open(project));
                Assert.Equal("Bench 1", Settings.GetInstance().UserProjectName);
                Assert.Equal(2, session.Result(1).TrialSummary.NumTrials);
                Assert.True(File.Exists(image));
                Assert.Contains(image, File.ReadAllText(Path.Combine(session.ProjectDir, "files.dat")));
                Assert.Contains("Ramp (ID 1)", File.ReadAllText(Settings.GetInstance().GetReportFile()));

                // The test goes on from its third trial, and its files are still managed: with 1 trial
                // kept, the older trials' images go.
                int filesBefore = ComplianceReporter.MaxTrialsToStoreFiles;
                ComplianceReporter.MaxTrialsToStoreFiles = 1;
                try
                {
                    session.Run(1, 1);
                }
                finally
                {
                    ComplianceReporter.MaxTrialsToStoreFiles = filesBefore;
                }
                Assert.Equal(3, session.Result(1).TrialSummary.NumTrials);
                // The third trial has the raw index 2, so Ramp went on from its state and did not
                // restart. Its value is 0.1 + 0.1 + 0.1 added in double arithmetic, which is
                // 0.30000000000000004.
                Assert.Contains("1,2,-1,0.30000000000000004", File.ReadAllLines(Path.Combine(session.ProjectDir, "RawResults.txt")));
                // Only 1 trial's files are kept, so the image of trial 2 is deleted.
                Assert.False(File.Exists(image));
            }
        }

        [Fact]
        public void AProjectOfAnOlderDataFormatIsBroughtUpToDate()
        {
            using (RunSession session = new RunSession())
            {
                session.Run(2, 1);
                string project = session.Projects.Save(session.Root, "Old");
                // As the previous format kept them: DataFormat 3, raw entries "test,item,value" without trials.
                string folder = Path.GetDirectoryName(project);
                string report = Path.Combine(folder, "report.dat");
                // Lowers the DataFormat recorded in report.dat to 3.
                File.WriteAllText(report, File.ReadAllText(report).Replace("<DataFormat>4</DataFormat>", "<DataFormat>3</DataFormat>"));
                string rawFile = Path.Combine(folder, "RawResults.txt");
                // Drops the trial marker lines and removes field 1, the trial, from each raw line,
                // so "1,1,-1,0.2" becomes "1,-1,0.2".
                File.WriteAllLines(rawFile, File.ReadAllLines(rawFile).Where(l => !l.StartsWith("=")).Select(
                    l => string.Join(",", l.Split(',').Where((field, i) => i != 1).ToArray())).ToArray());
                session.Projects.New();

                // Opening the older project upgrades it and returns notes on what changed.
                string notes = session.Projects.Open(project);

                Assert.Contains("individual trial deletion", notes);
                Assert.Equal(2, session.Result(1).TrialSummary.NumTrials);
                Assert.Equal(ComplianceReporter.CurrentDataFormat, session.Engine.Reporter.DataFormat);
                Assert.Contains("<DataFormat>4</DataFormat>", File.ReadAllText(Path.Combine(session.ProjectDir, "report.dat")));
                string[] raw = File.ReadAllLines(Path.Combine(session.ProjectDir, "RawResults.txt"));
                // The upgraded raw log starts with a legacy trial marker, and its entries carry
                // trial numbers again.
                Assert.Equal("===== Trial Started (Legacy Data Format)", raw[0]);
                Assert.Contains("1,1,-1,0.2", raw);
                Assert.Equal(2, session.Engine.RawResults.CalculateStatsForItemId(1, CoreResultInfo.RAW_DATA_ACTUAL_VALUE_ITEM_ID, "", "", "V").Count);
            }
        }

        [Fact]
        public void TheReportShowsAHistogramOfATestsValues()
        {
            using (RunSession session = new RunSession())
            {
                // Three trials of Skew, the test with negative values.
                session.Run(3, 3);

                string histogram = Path.Combine(Settings.GetInstance().ReportFilesDir, "3_histogram.png");
                Assert.Contains("<img class=\"histogram\" src=\"report_files/3_histogram.png\"",
                                File.ReadAllText(Settings.GetInstance().GetReportFile()));
                // The three values (all negative) make three bars standing on the axis.
                using (Bitmap image = new Bitmap(histogram))
                {
                    // 22 + (int)(300 × 0.9) = 292. The scan runs along the row 20 pixels above
                    // that, at y 272.
                    int axisY = 22 + (int)(300 * 0.9);
                    // Counts the columns where a bar pixel follows a non-bar pixel, starting at x
                    // 1 so that the pixel to the left exists.
                    int barEdges = Enumerable.Range(1, image.Width - 1).Count(
                        x => mIsBar(image.GetPixel(x, axisY - 20)) && !mIsBar(image.GetPixel(x - 1, axisY - 20)));
                    Assert.Equal(6, barEdges);
                }
            }
        }

        [Fact]
        public void AResultThatAsksForAnImageGetsTheScopesScreenshot()
        {
            using (RunSession session = new RunSession())
            {
                // The server is given 0, and the port it then reports is written into devices.xml,
                // so the device entry points to it.
                ScopeSim.ScopeServer scope = new ScopeSim.ScopeServer(0);
                scope.Start();
                try
                {
                    File.WriteAllText(Path.Combine(Settings.GetInstance().ConfigDir, "devices.xml"),
                        "<SiclDevices><Devices><Device><DeviceName>scope</DeviceName><ConnectionMethod>SCPI_SOCKET</ConnectionMethod>" +
                        "<Port>" + scope.Port + "</Port><Address>127.0.0.1</Address></Device></Devices></SiclDevices>");
                    SiclDevices.ReadFromFile("devices.xml");
                    IOManager.I.GetConnection("scope", "127.0.0.1");
                    // Turning the scope on lets the result that asks for an image take a
                    // screenshot; finally turns it off again and closes the connection and the
                    // server.
                    InternalSettingsMgr.I.NoScope = false;

                    session.Run(1, 5);

                    ReportedTestTrialItem result = session.Result(5).ReportedTestTrials.GetExtremeStoredTrialResult().ReportedTestTrialComplianceItems[0];
                    Assert.Equal(Settings.GetInstance().ReportFilesDir, Path.GetDirectoryName(result.ImageFile));
                    byte[] gif = File.ReadAllBytes(result.ImageFile);
                    // A GIF file starts with "GIF8" and ends with the trailer byte 0x3B, so both
                    // ends show the screenshot was saved whole.
                    Assert.Equal("GIF8", System.Text.Encoding.ASCII.GetString(gif, 0, 4));
                    Assert.Equal(0x3B, gif[gif.Length - 1]);
                }
                finally
                {
                    InternalSettingsMgr.I.NoScope = true;
                    IOManager.I.Scope.Close();
                    scope.Stop();
                }
            }
        }

        private static bool mIsBar(Color pixel)
        {
            // A pixel counts as bar when green exceeds both red and blue by more than 5: (40, 200,
            // 40) does, gray (128, 128, 128) does not.
            return pixel.G > pixel.R + 5 && pixel.G > pixel.B + 5;
        }
    }
}
