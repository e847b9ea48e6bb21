/*
 * Drives RunMgr's run settings through the main window and directly, each test inside its own
 * RunSession so that folders and settings start fresh. mOpenWindow copies the session's test file
 * to tests.xml before showing the window. mField reads the window's private controls by reflection
 * so a test can set them as a user would, and mChoose selects a combo entry and pumps messages so
 * its change handlers run before the next step. The email test runs mReceiveMail on a background
 * thread as a minimal SMTP server on a loopback port. Static state that a test changes is put back
 * in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using TestStepLib;
using TestStepLib.Objects;
using TestStepLib.RunUntil;
using Xunit;

namespace Tests
{
    /// <summary>
    /// RunMgr's run settings on the main window's Run Tests tab, with the Ramp test of Data/RunTests.xml
    /// (0.1 V more each trial, passes up to 0.35 V: margins 71, 43, 14, -14 %).
    /// </summary>
    public class RunSettingsTests
    {
        /// <summary>
        /// Allows 5 runs with a primary Margin &lt; 20 % event; the Ramp margins are 71, 43 and 14
        /// %, so trial 3 is the first below 20 % and the run stops there, before the limit of 5.
        /// </summary>
        [Fact]
        public void TheRunTabRepeatsUntilTheMarginEventAndTellsTheRemainingEffort()
        {
            using (RunSession session = new RunSession())
            using (ZenriVio.TestHarness window = mOpenWindow(session))
            {
                mChoose(window, "cmbRunRepetition", AteConstants.RUN_UNTIL_N_TIMES);
                // The N-times panel holds a RunEventConfigurationNTimes; Single fails the test if
                // it holds none or more than one.
                mField<Control>(window, "pnlRepetitionConfig").Controls.OfType<RunEventConfigurationNTimes>().Single().Nud.Value = 5;
                mField<CheckBox>(window, "chkRunEventAction").Checked = true;
                mChoose(window, "cmbPrimaryRunEvent", AteConstants.RUN_UNTIL_MARGIN);
                ModalDialog.AllControls(mField<Control>(window, "pnlPrimaryConfig")).OfType<NumericUpDown>().Single().Value = 20;
                // Only the node whose Tag is 1 stays checked, so the Run button runs test 1 alone.
                foreach (TreeNode node in ModalDialog.AllControls(window).OfType<TreeView>().Single().Nodes)
                {
                    node.Checked = (int)node.Tag == 1;
                }

                // Every text the label shows is recorded, because it changes several times during
                // the run and is cleared to the empty string when the run ends.
                List<string> remaining = new List<string>();
                Label lblRemaining = mField<Label>(window, "lblRemainingEffort");
                lblRemaining.TextChanged += delegate { remaining.Add(lblRemaining.Text); };
                ModalDialog.AllControls(window).OfType<TabControl>().Single().SelectedIndex = 1;
                // First takes the first button whose text is Run, found anywhere in the window's
                // control tree.
                ModalDialog.AllControls(window).OfType<Button>().First(b => b.Text == "Run").PerformClick();
                // DoEvents lets the window process the queued label updates while waiting; the
                // wait gives up after 30 s and the assertion then fails.
                Assert.True(SpinWait.SpinUntil(delegate { Application.DoEvents(); return remaining.LastOrDefault() == string.Empty; }, 30000));

                // Mono's X11 queues may hand on the label's updates out of order; each must be shown.
                Assert.Equal(new[] { "Remaining: 5 more runs OR until result margin < 20%", "Remaining: 4 more runs OR until result margin < 20%",
                    "Remaining: 3 more runs OR until result margin < 20%", string.Empty }, remaining.Distinct().OrderByDescending(text => text));
                // The count and the stop reason show that the margin event ended the run, not the
                // N Times limit.
                Assert.Equal(3, session.Result(1).TrialSummary.NumTrials);
                Assert.Equal("Stop reason: Event\n\nEvent detected: \"Margin < N\"", RunMgr.I.CompletionStatusMessage);
                window.Close();
            }
        }

        [Fact]
        public void ChangingTheStoreModeWithResultsAsksFirstAndBestKeepsTheBestTrials()
        {
            // NumExtremeTrialsToStore is static, so the value it had before is kept and restored
            // in finally whatever the outcome.
            int storedBefore = ComplianceReporter.NumExtremeTrialsToStore;
            ComplianceReporter.NumExtremeTrialsToStore = 2;
            try
            {
                using (RunSession session = new RunSession())
                using (ZenriVio.TestHarness window = mOpenWindow(session))
                {
                    // One run of test 1 leaves a stored result, and that result is what makes the
                    // store-mode change ask first.
                    session.Run(1, 1);
                    // Answering Cancel must leave the mode at Worst, show Worst in the combo again
                    // and keep the result.
                    using (new ModalDialog(f => ModalDialog.Click(f, "Cancel")))
                    {
                        mChoose(window, "cmbStoreMode", "Best");
                    }
                    Assert.Equal(RunMgr.StoreModeType.Worst, RunMgr.I.StoreMode);
                    Assert.Equal("Worst", mField<ComboBox>(window, "cmbStoreMode").Text);
                    Assert.NotNull(session.Result(1));

                    // Answering OK deletes the results; Texts.Single also checks that exactly one
                    // dialog appeared.
                    using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
                    {
                        mChoose(window, "cmbStoreMode", "Best");
                        Assert.Contains("Existing test results must be deleted", dialogs.Texts.Single());
                    }
                    Assert.Equal(RunMgr.StoreModeType.Best, RunMgr.I.StoreMode);
                    Assert.Null(session.Result(1));
                    // Events that need failures are marked as unavailable with this store mode.
                    Assert.Contains(AteConstants.RUN_UNTIL_UNAVAILABILITY_MARKER + AteConstants.RUN_UNTIL_FAIL,
                        mField<ComboBox>(window, "cmbPrimaryRunEvent").Items.Cast<string>());

                    // Resets the ramp so that four trials again give margins 71, 43, 14 and -14 %;
                    // with Best and two extreme trials kept, the stored trials are numbers 0 and
                    // 1, the two with the highest margins.
                    Evaluator.Instance.SetVar("ramp", 0);
                    session.Run(4, 1);
                    Assert.Equal(new long[] { 0, 1 }, session.Result(1).ReportedTestTrials.mExtremeTrialResults.Select(t => t.TrialNum));
                    window.Close();
                }
            }
            finally
            {
                ComplianceReporter.NumExtremeTrialsToStore = storedBefore;
            }
        }

        [Fact]
        public void TheRunSettingsAreSavedWithTheProjectAndComeBackWhenItIsOpened()
        {
            // The settings are set through the window, saved, reset with New and reopened, and the
            // shown values must be the same as before the save.
            using (RunSession session = new RunSession())
            using (ZenriVio.TestHarness window = mOpenWindow(session))
            {
                mChoose(window, "cmbRunRepetition", AteConstants.RUN_UNTIL_N_TIMES);
                mField<Control>(window, "pnlRepetitionConfig").Controls.OfType<RunEventConfigurationNTimes>().Single().Nud.Value = 4;
                mField<CheckBox>(window, "chkRunEventAction").Checked = true;
                mChoose(window, "cmbRunEventAction", "Pause");
                mChoose(window, "cmbStoreMode", "Last");
                mChoose(window, "cmbPrimaryRunEvent", AteConstants.RUN_UNTIL_MARGIN);
                mField<CheckBox>(window, "chkEmail").Checked = true;
                mField<TextBox>(window, "txtEmailTo").Text = "bench@lab.example";
                mField<TextBox>(window, "txtEmailServer").Text = "mail.lab.example";
                // The eight shown values are taken in the fixed order of mShownSettings, which the
                // expected array below follows.
                string[] saved = mShownSettings(window);

                // Save returns the project path that Open takes later; the run settings are
                // written to run.dat in the project folder.
                string project = session.Projects.Save(session.Root, "Bench");
                Assert.True(File.Exists(Path.Combine(session.Root, "Bench", "run.dat")));
                // New puts the window back to its defaults (Once, no recipient), so the later
                // equality proves the values were read from the file.
                session.Projects.New();
                Assert.Equal("Once", mField<ComboBox>(window, "cmbRunRepetition").Text);
                Assert.Equal(string.Empty, mField<TextBox>(window, "txtEmailTo").Text);

                Assert.Equal(string.Empty, session.Projects.Open(project));
                Assert.Equal(saved, mShownSettings(window));
                Assert.Equal(new[] { "N Times", "True", "Pause", "Margin < N", "Last", "True", "bench@lab.example", "mail.lab.example" }, saved);
                // The key is RUNREP_ plus the repetition name plus _NumRuns, the same form
                // RunSession.Run builds.
                Assert.Equal("4", RunMgr.I.GetConfig("RUNREP_N Times_NumRuns"));
                window.Close();
            }
        }

        [Fact]
        public void AnEmailIsSentAtAPauseAndAtTheEndOfTheRun()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the mail server setting.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            List<string> mails = new List<string>();
            Thread receiver = new Thread(delegate() { mReceiveMail(listener, mails); });
            receiver.IsBackground = true;
            receiver.Start();
            string appName = Settings.GetInstance().LongAppName;
            using (RunSession session = new RunSession())
            {
                // Answering every pause request with Continue = false ends the run at its first
                // pause.
                EventHandler<RunEngine.PauseEventArgs> onPause = (s, e) => e.Continue = false;
                session.Engine.PauseRequested += onPause;
                try
                {
                    Settings.GetInstance().LongAppName = "Bench App";
                    RunMgr.I.ConfigureEmail("bench@lab.example", "scope@lab.example", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
                    RunMgr.I.EmailEnabled = true;
                    RunMgr.I.RunEventActionEnabled = true;
                    RunMgr.I.RunEventAction = RunMgr.RunEventActionType.Pause;
                    // The fourth trial (margin -14 %) fails, so the Fail event pauses the run and
                    // sends the first mail; the handler then stops the run, the second mail
                    // reports its end, and 4 of the 5 trials are stored.
                    session.Run(5, 1);
                    // mails is filled on the receiver thread, so it is read under the same lock.
                    Assert.True(SpinWait.SpinUntil(delegate { lock (mails) { return mails.Count == 2; } }, 10000));

                    Assert.Contains("To: bench@lab.example", mails[0]);
                    Assert.Contains("Application: Bench App\r\n\r\nRun paused.\r\n\r\nEvent detected: \"Fail\"", mails[0]);
                    Assert.Contains("Run ended.\r\n\r\nRun stopped by user.", mails[1]);
                    Assert.Equal(4, session.Result(1).TrialSummary.NumTrials);
                }
                finally
                {
                    // The handler, the application name and the listener are shared beyond this
                    // test, so each is put back even when an assertion fails.
                    session.Engine.PauseRequested -= onPause;
                    Settings.GetInstance().LongAppName = appName;
                    listener.Stop();
                }
            }
        }

        [Fact]
        public void TheRunSettingsAreConfigStringsThatRefuseABadNameOrValue()
        {
            // RunMgr's config strings are used here directly, with no window open.
            using (new RunSession())
            {
                RunMgr run = RunMgr.I;
                run.SetConfig("RUNREP_N Times_NumRuns", "7");
                // Names are matched without regard to case: the lower-case key reads the value set
                // with the upper-case one.
                Assert.Equal("7", run.GetConfig("runrep_n times_numruns"));
                run.SetConfig("RUNREP_N Times_RepetitionPause", "True");
                run.ActivateRunRepetition(AteConstants.RUN_UNTIL_N_TIMES);
                Assert.True(run.PauseOnRepetitionStart);
                run.SetConfig("RUNEVENT_Margin < N_MinPercent", "30");
                Assert.Equal("30", run.GetConfig("RUNEVENT_Margin < N_MinPercent"));
                Assert.Equal(new[] { "Any integer >= 0" }, run.GetConfigOptions("RUNEVENT_Margin < N_MinPercent"));
                // GetConfigInfo lists the variable with the prefix written RunEvent, not RUNEVENT
                // as it was set.
                Assert.Contains(run.GetConfigInfo(), c => c.Variable == "RunEvent_Margin < N_MinPercent");

                // NumRuns 0 is refused with an exception, and the earlier value 7 is kept.
                InvalidConfigActionException error = Assert.Throws<InvalidConfigActionException>(() => run.SetConfig("RUNREP_N Times_NumRuns", "0"));
                Assert.Equal("'0' is not a valid value of 'numruns' for 'N Times'.", error.Message);
                Assert.Equal("7", run.GetConfig("RUNREP_N Times_NumRuns"));
                // A config exists only for a known setting of a known kind: Bogus is no setting of
                // N Times, and N Times is a repetition rather than a run event; an unknown
                // repetition reads as empty and an unknown setting has no options.
                Assert.False(run.ConfigExists("RUNREP_N Times_Bogus"));
                Assert.False(run.ConfigExists("RUNEVENT_N Times_NumRuns"));
                Assert.Equal(string.Empty, run.GetConfig("RUNREP_Sometimes_NumRuns"));
                Assert.Empty(run.GetConfigOptions("RUNREP_N Times_Bogus"));
            }
        }

        // The main window over the session's tests (the tests.xml of its config folder).
        private static ZenriVio.TestHarness mOpenWindow(RunSession session)
        {
            // The window loads tests.xml from the config folder; File.Copy throws if that file
            // already exists, so a session can open the window only once.
            File.Copy(Path.Combine(Settings.GetInstance().ConfigDir, RunSession.TEST_FILE), Path.Combine(Settings.GetInstance().ConfigDir, "tests.xml"));
            ZenriVio.TestHarness window = new ZenriVio.TestHarness();
            window.Show();
            // Lets the window finish its load handling before a test touches its controls.
            Application.DoEvents();
            return window;
        }

        private static T mField<T>(ZenriVio.TestHarness window, string name)
        {
            // A wrong name gives a null FieldInfo and so a NullReferenceException; a wrong type
            // gives an InvalidCastException.
            return (T)typeof(ZenriVio.TestHarness).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        }

        private static void mChoose(ZenriVio.TestHarness window, string comboName, string option)
        {
            ComboBox combo = mField<ComboBox>(window, comboName);
            // IndexOf returns -1 for an option that is not in the list, which clears the selection
            // instead of failing.
            combo.SelectedIndex = combo.Items.IndexOf(option);
            Application.DoEvents();
        }

        private static string[] mShownSettings(ZenriVio.TestHarness window)
        {
            return new[] { mField<ComboBox>(window, "cmbRunRepetition").Text, mField<CheckBox>(window, "chkRunEventAction").Checked.ToString(),
                mField<ComboBox>(window, "cmbRunEventAction").Text, mField<ComboBox>(window, "cmbPrimaryRunEvent").Text,
                mField<ComboBox>(window, "cmbStoreMode").Text, mField<CheckBox>(window, "chkEmail").Checked.ToString(),
                mField<TextBox>(window, "txtEmailTo").Text, mField<TextBox>(window, "txtEmailServer").Text };
        }

        // A plain SMTP receiver: each message's text (headers and body) is added to the list.
        private static void mReceiveMail(TcpListener listener, List<string> mails)
        {
            // Serves one connection at a time; the outer loop ends only when AcceptTcpClient
            // throws after listener.Stop, which is caught below.
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream()))
                    using (StreamWriter writer = new StreamWriter(client.GetStream()))
                    {
                        // SMTP lines end in CRLF, and AutoFlush sends each reply at once because
                        // the client waits for it before sending its next command.
                        writer.NewLine = "\r\n";
                        writer.AutoFlush = true;
                        // The 220 greeting has to come first, before the client sends anything.
                        writer.WriteLine("220 localhost SMTP");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string command = line.ToUpperInvariant();
                            if (command.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go on");
                                string mail = string.Empty;
                                // The message ends at a line holding only a dot; each line is kept
                                // with CRLF so that the texts can be matched with \r\n.
                                while ((line = reader.ReadLine()) != ".")
                                {
                                    mail += line + "\r\n";
                                }
                                lock (mails)
                                {
                                    mails.Add(mail);
                                }
                            }
                            // QUIT gets 221 and closes the connection; every other command, the
                            // end of a DATA message included, gets 250.
                            if (command.StartsWith("QUIT"))
                            {
                                writer.WriteLine("221 bye");
                                break;
                            }
                            writer.WriteLine("250 ok");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }
    }
}
