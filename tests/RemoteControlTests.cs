/*
 * Runs the program's remote interface against a client, with the program's main window on the test
 * thread and the client's steps on a thread of their own. RemoteProgram.Run copies the remote test
 * list into the config folder, publishes the window, starts the client thread only once the window
 * is shown, and after the window closes resets the static settings that tests change and rethrows
 * any client failure. Each test gets Ate already connected. Event handlers run on other threads,
 * so they record what they hear through Heard's lock, and the test polls with WaitFor until the
 * expected entries appear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.Advanced;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using RalroTra;
using TestStepLib;
using Xunit;

namespace Tests
{
    /// <summary>The jobs of the remote interface, through a client connected as RemoteAteUtilities connects.</summary>
    public class RemoteControlTests
    {
        [Fact]
        public void ClientConnectsPingsAndReadsTheVersion()
        {
            RemoteProgram.Run(program =>
            {
                AteEventSink sink = RemoteAteUtilities.CreateAteEventSink(program.Ate, null, "localhost");
                Assert.True(sink.PingServer(false));
                Assert.Equal(new Version(1, 60), program.Ate.RemoteInterfaceVersion);
                sink.Dispose();
            });
        }

        [Fact]
        public void ConnectingWhenNoProgramRunsFailsAfterTheTimeout()
        {
            GetRemoteAteOptions options = new GetRemoteAteOptions();
            options.IpAddress = "localhost";
            options.TimeoutInSeconds = 1;
            // A client channel is registered here because no RemoteProgram runs in this test; the
            // finally block unregisters it so that later registrations of a channel with the same
            // default name do not fail.
            TcpClientChannel channel = new TcpClientChannel();
            ChannelServices.RegisterChannel(channel, false);
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                RemoteException error = Assert.Throws<RemoteException>(() => RemoteAteUtilities.GetRemoteAteCustom(options));
                Assert.StartsWith("The target application did not respond", error.Message);
                // The one-second timeout is the lower bound of the range; ten seconds leaves room
                // for a slow failed connection attempt.
                Assert.InRange(watch.Elapsed.TotalSeconds, 1, 10);
            }
            finally
            {
                ChannelServices.UnregisterChannel(channel);
            }
        }

        [Fact]
        public void SelectedTestsRunStopAndGiveTheirResults()
        {
            RemoteProgram.Run(program =>
            {
                IRemoteAte ate = program.Ate;
                // Selecting id 99 throws, while id 1 is accepted and read back unchanged.
                Assert.Throws<RemoteException>(() => ate.SelectedTests = new[] { 99 });
                ate.SelectedTests = new[] { 1 };
                Assert.Equal(new[] { 1 }, ate.SelectedTests);
                ate.Run();
                ResultContainer results = ate.GetResults();
                MeasurementResult result = Assert.Single(results.ExtremeResults);
                Assert.True(result.Passed);
                Assert.Equal(0.35, result.TestLimits.Max, 6);
                Assert.Contains("\r\n1,Level,1,Pass,Level,200mV,", results.CsvResults);
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(results.XmlResults);
                Assert.Equal("Level", xml.SelectSingleNode("/Results/Result[@TestID='1']/@Parameter").Value);
                Assert.Throws<RemoteException>(() => ate.NewProject(false));
                // With Replace the second run's result replaces the first instead of being
                // appended, so the only result is still trial 1; Run resets this setting to Append
                // afterwards.
                ate.ExistingResultsAction = ExistingResultsAction.Replace;
                ate.Run();
                Assert.Equal(1, Assert.Single(ate.GetResults().ExtremeResults).TrialNum);

                ate.SelectedTests = new[] { 4 };
                // With the Forever repetition Run does not return until the run is stopped, so it
                // runs on its own thread. The test waits until test 4 has at least one result,
                // then stops it.
                ate.RunRepetition = "Forever";
                Thread run = new Thread(ate.Run);
                run.Start();
                ResultOptions slow = new ResultOptions();
                slow.TestIds = new[] { 4 };
                WaitFor(() => ate.GetResultsCustom(slow).ExtremeResults.Length > 0);
                Assert.True(ate.Stop());
                Assert.True(run.Join(10000));
                // Once the run has ended and its thread has joined, a second Stop returns false.
                Assert.False(ate.Stop());
            });
        }

        [Fact]
        public void ProjectsKeepTheConfigurationThatTheClientSets()
        {
            RemoteProgram.Run(program =>
            {
                IRemoteAte ate = program.Ate;
                ate.SelectedTests = new[] { 1 };
                ate.Run();
                ate.SetConfig("Lane", "2");
                ate.NumRuns = 3;
                // NumRuns is backed by the config value named here, so setting 3 through the
                // property reads back as the string "3".
                Assert.Equal("3", ate.GetConfig("RunRep_N Times_NumRuns"));
                ConfigInfo numRuns = (ConfigInfo)Assert.Single(ate.GetAllOptionsForMember("ConfigValues", "RunRep_N Times_NumRuns"));
                Assert.Equal(new[] { "Any integer > 0" }, numRuns.Values);
                // The option accepts only integers above zero, so 0 is refused.
                Assert.Throws<InvalidConfigActionException>(() => ate.NumRuns = 0);

                SaveProjectOptions save = new SaveProjectOptions();
                save.Name = "Lane2";
                save.BaseDirectory = TestScope.NewFolder();
                string project = ate.SaveProjectCustom(save);
                Assert.Equal(Path.Combine(save.BaseDirectory, "Lane2", "Lane2.proj"), project);
                // A second save with the same name and base folder is refused.
                Assert.Throws<RemoteException>(() => ate.SaveProjectCustom(save));
                // NewProject clears Lane and sets NumRuns to 2. Opening the saved project then
                // brings back Lane 2, three runs and the project's path.
                ate.NewProject(false);
                Assert.Equal(string.Empty, ate.GetConfig("Lane"));
                Assert.Equal(2, ate.NumRuns);
                ate.OpenProject(project);
                Assert.Equal("2", ate.GetConfig("Lane"));
                Assert.Equal(3, ate.NumRuns);
                Assert.Equal(project, ate.ProjectPath);

                // The project's files can be fetched, no file outside the program's folders.
                using (FileStream file = ate.GetRemoteFile(project))
                {
                    Assert.True(file.Length > 0);
                }
                // A file written to a fresh folder lies outside the program's data folder, so
                // fetching it is refused.
                string outside = Path.Combine(TestScope.NewFolder(), "other.txt");
                File.WriteAllText(outside, "other");
                Assert.Contains("Only the files of the program's data folder", Assert.Throws<RemoteException>(() => ate.GetRemoteFile(outside)).Message);
            });
        }

        [Fact]
        public void TheRunEventThatTheClientSetsStopsARepeatedRun()
        {
            RemoteProgram.Run(program =>
            {
                IRemoteAte ate = program.Ate;
                ate.SelectedTests = new[] { 1 };
                // Three repeats with the Stop action on the Pass event: test 1 passes on its first
                // trial, the run stops there, and only one CSV row for test 1 remains.
                ate.RunRepetition = "Repeat";
                ate.NumRuns = 3;
                ate.RunEventAction = "Stop";
                ate.StoreMode = "Last";
                ate.SetConfig("RunEvent", "Pass");
                Assert.Equal("Pass", ate.GetConfig("RunEvent"));
                ate.Run();
                Assert.Equal(1, ate.GetResults().CsvResults.Split('\n').Count(line => line.StartsWith("1,Level,")));
                Assert.Contains("Run event 'Sometimes' does not exist", Assert.Throws<RemoteException>(() => ate.SetConfig("RunEvent", "Sometimes")).Message);
                ate.RunEventAction = "None";
            });
        }

        [Fact]
        public void AnActivatedLimitSetJudgesTheTests()
        {
            RemoteProgram.Run(program =>
            {
                ActivateLimitSetOptions options = new ActivateLimitSetOptions();
                options.Type = LimitSetType.UserDefined;
                options.Path = Path.Combine(TestScope.NewFolder(), "Tight.lim");
                // Test 1 measures 200 mV and passes against its default maximum of 0.35. This set
                // caps it at 0.1, so the same run fails. AppName matches the program's long
                // application name.
                File.WriteAllText(options.Path, "<TestLimitSet><TestLimits><TestLimit><ID>1</ID><PassLimits><Type>MAX_INCLUSIVE</Type>" +
                    "<Max>0.1</Max></PassLimits><PrecisionLevel>1E-3</PrecisionLevel></TestLimit></TestLimits><Name>Tight</Name><AppName>" + Settings.GetInstance().LongAppName +
                    "</AppName></TestLimitSet>");
                program.Ate.ActivateLimitSetCustom(options);
                Assert.Equal("Tight", program.Ate.LimitSet.Name);
                Assert.Equal(LimitSetType.UserDefined, program.Ate.LimitSet.Type);
                program.Ate.SelectedTests = new[] { 1 };
                program.Ate.Run();
                Assert.False(Assert.Single(program.Ate.GetResults().ExtremeResults).Passed);
            });
        }

        [Fact]
        public void ScpiCommandsAndQueriesGoThroughTheProgram()
        {
            RemoteProgram.Run(program =>
            {
                program.Ate.SendScpiCommand(":TIMebase:SCALe 2E-6");
                // The reply is parsed with the invariant culture so that the decimal separator
                // does not depend on the machine's culture.
                Assert.Equal(2e-6, double.Parse(program.Ate.SendScpiQuery(":TIMebase:SCALe?"), CultureInfo.InvariantCulture));
                SendScpiQueryOptions query = new SendScpiQueryOptions();
                query.Instrument = "dut";
                query.Query = "*IDN?";
                Assert.StartsWith("KEYSIGHT", program.Ate.SendScpiQueryCustom(query));
                // An invalid value makes the command throw, and the message quotes the command
                // that failed.
                RemoteException error = Assert.Throws<RemoteException>(() => program.Ate.SendScpiCommand(":TIMebase:SCALe fast"));
                Assert.Contains(":TIMebase:SCALe fast", error.Message);
                Assert.Contains("error(s) from scope after ':NOSUCH?': -113", Assert.Throws<RemoteException>(() => program.Ate.SendScpiQuery(":NOSUCH?")).Message);
                program.Ate.SendScpiCommand(":TIMebase:SCALe 1E-6");
            });
        }

        [Fact]
        public void MessagesOfARunReachTheClientAndItsAnswerGoesBack()
        {
            RemoteProgram.Run(program =>
            {
                IRemoteAte ate = program.Ate;
                AteEventSink sink = RemoteAteUtilities.CreateAteEventSink(ate, null, "localhost");
                List<string> heard = new List<string>();
                sink.SimpleMessageEvent += (sender, e) =>
                {
                    heard.Add(e.Message);
                    // Yes/No questions are answered No and everything else OK. Test 2 asks one
                    // question, and the No it receives is stored in the MessageBoxStepResult
                    // config value.
                    e.Response = (e.Buttons == MessageBoxButtons.YesNo) ? DialogResult.No : DialogResult.OK;
                };
                ate.SelectedTests = new[] { 2 };
                ate.Run();
                Assert.Equal("Is the probe on channel 1?", Assert.Single(heard));
                Assert.Equal("No", ate.GetConfig("MessageBoxStepResult"));

                // With simple messages suppressed, test 3's message does not reach the sink; it is
                // kept in SuppressedMessages with an OK response. Test 2 then fails because its
                // question needs an answer.
                ate.SuppressSimpleMessages = true;
                ate.SelectedTests = new[] { 3 };
                ate.Run();
                Assert.Single(heard);
                MessageEventArgs suppressed = Assert.Single(ate.SuppressedMessages);
                Assert.Equal("The signal is simulated.", suppressed.Message);
                Assert.Equal(DialogResult.OK, suppressed.Response);
                ate.SelectedTests = new[] { 2 };
                Assert.Contains("message requiring user input was suppressed", Assert.ThrowsAny<RemoteException>(() => ate.Run()).Message);
                sink.Dispose();
            });
        }

        [Fact]
        public void ATestThatFailsInARemoteRunIsReportedAsAMessageAndTheRunGoesOn()
        {
            RemoteProgram.Run(program =>
            {
                AteEventSink sink = RemoteAteUtilities.CreateAteEventSink(program.Ate, null, "localhost");
                List<string> heard = new List<string>();
                sink.SimpleMessageEvent += (sender, e) =>
                {
                    heard.Add(e.Message);
                    e.Response = DialogResult.OK;
                };
                // Test 5 runs first and fails on its compute expression. The failure reaches the
                // client as one message, and the run continues to test 1, whose result is the only
                // one.
                program.Ate.SelectedTests = new[] { 5, 1 };
                program.Ate.Run();
                Assert.Contains("invalid compute expression", Assert.Single(heard));
                Assert.Equal(1, Assert.Single(program.Ate.GetResults().ExtremeResults).TestId);
                sink.Dispose();
            });
        }

        [Fact]
        public void ArslCommandLinesRunOnTheSameMembers()
        {
            RemoteProgram.Run(program =>
            {
                IRemoteAte ate = program.Ate;
                // Queries end with '?', arguments are quoted with single or double quotes, and
                // option strings are Name=Value pairs separated by ';'. These reach the same
                // members that the typed calls use.
                Assert.Equal("True", ate.ExecuteArsl("Launched?"));
                ate.ExecuteArsl("SelectedTests '4'");
                Assert.Equal("4", ate.ExecuteArsl("SelectedTests?"));
                ate.ExecuteArsl("SetConfig Mode \"Fast\"");
                Assert.Equal("Fast", ate.ExecuteArsl("GetConfig 'Mode'"));
                ate.ExecuteArsl("RunCustom 'StopRunIfTestAborts = False'");
                Assert.Contains("\r\n4,Slow,1,Pass,", ate.ExecuteArsl("GetResultsCustom 'TestIds=4;IncludeCsvData=True'"));
                // A command name that does not exist throws ArslCommandException rather than
                // RemoteException.
                Assert.Throws<ArslCommandException>(() => ate.ExecuteArsl("Frobnicate 1"));
            });
        }

        [Fact]
        public void EventsReachTheClientsSink()
        {
            RemoteProgram.Run(program =>
            {
                AteEventSink sink = RemoteAteUtilities.CreateAteEventSink(program.Ate, null, "localhost");
                List<string> heard = new List<string>();
                // Sink events arrive on remoting threads, so each handler adds to the shared list
                // through Heard's lock.
                sink.TestListChangedEvent += (sender, e) => Heard(heard, "tests");
                sink.ResultsChangedEvent += (sender, e) => Heard(heard, "results");
                sink.AppClosingEvent += (sender, e) => Heard(heard, "closing");
                // The handler is attached directly on the remote Ate; its target is a
                // MarshalByRefObject, so the program calls back into the client's object by
                // reference.
                program.Ate.RunStoppingEvent += new Listener(heard).OnRunStopping;

                TreeView tests = ModalDialog.AllControls(program.Window).OfType<TreeView>().First();
                // Tree nodes must be changed on the window's thread, hence Invoke. Each node's Tag
                // holds a test id, and checking test 1 changes the list, which raises
                // TestListChanged.
                program.Window.Invoke((MethodInvoker)delegate { tests.Nodes.Cast<TreeNode>().First(n => (int)n.Tag == 1).Checked = true; });
                WaitFor(() => heard.Contains("tests"));
                program.Ate.Run();
                WaitFor(() => heard.Contains("results") && heard.Contains("stopping"));
                // Closing the window here raises AppClosing. The Dispose in Run's finally block
                // then finds the window already disposed and does nothing.
                program.Dispose();
                WaitFor(() => heard.Contains("closing"));
            });
        }

        /// <summary>
        /// Adds under a lock on the list, because handlers on several threads add to the same list.
        /// </summary>
        private static void Heard(List<string> heard, string what)
        {
            lock (heard)
            {
                heard.Add(what);
            }
        }

        /// <summary>
        /// Polls every 20 ms and fails the test once ten seconds have passed without the condition
        /// becoming true.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "Timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>A client's own handler of an event of the program.</summary>
        private sealed class Listener : MarshalByRefObject
        {
            /// <summary>
            /// The test's list, which this listener shares with the sink's handlers.
            /// </summary>
            private readonly List<string> mHeard;

            public Listener(List<string> heard)
            {
                mHeard = heard;
            }

            public void OnRunStopping(object sender, RemoteAteEventArgs e)
            {
                Heard(mHeard, "stopping");
            }
        }
    }

    /// <summary>
    /// The program: the main window on the test's thread, as the other tests have it, with the tests of
    /// Data/Remote.xml and the stand-in scope, and its remote interface published as Program.Main publishes
    /// it; the client's part runs on a thread of its own with Ate, a connection made as a client makes it.
    /// A dialog that the program shows itself is answered with its first button.
    /// </summary>
    internal sealed class RemoteProgram : IDisposable
    {
        /// <summary>
        /// Set on the client thread just before the client's steps run.
        /// </summary>
        public IRemoteAte Ate;
        /// <summary>
        /// Created on the test thread before the client thread starts, so the client can Invoke on
        /// it.
        /// </summary>
        public ZenriVio.TestHarness Window;
        private readonly string mTestList;

        /// <summary>
        /// Overwrites any earlier copy of tests.xml with Data/Remote.xml next to the test assembly,
        /// and empties the selected-tests setting so each program starts with no selection.
        /// </summary>
        private RemoteProgram()
        {
            InternalSettingsMgr.I.NoScope = true;
            TestScope.Start();
            CustomTypes.LoadSatelliteAssemblies(null);
            mTestList = Path.Combine(Settings.GetInstance().ConfigDir, "tests.xml");
            File.Copy(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data", "Remote.xml"), mTestList, true);
            Config.GetInstance().SetVariable(Settings.SELECTED_TESTS_SETTING, string.Empty);
        }

        /// <summary>Runs the program until the client's part has ended; a failure of the client's part is thrown here.</summary>
        public static void Run(Action<RemoteProgram> client)
        {
            RemoteProgram program = new RemoteProgram();
            Exception failure = null;
            // Any exception from connecting or from the client's steps is caught and kept. The
            // finally block closes the window so that Application.Run returns even after a
            // failure.
            Thread clientThread = new Thread(delegate()
            {
                try
                {
                    program.Ate = RemoteAteUtilities.GetRemoteAte("localhost");
                    client(program);
                }
                catch (Exception e)
                {
                    failure = e;
                }
                finally
                {
                    program.Dispose();
                }
            });
            program.Window = new ZenriVio.TestHarness();
            // The remote interface is published before the message loop starts, so it is ready
            // when the client connects.
            ZenriVio.RemoteAte.Publish(program.Window, ZenriVio.RemoteAte.PORT);
            ModalDialog dialogs = null;
            program.Window.Shown += delegate
            {
                // Dialogs the program shows are answered with their first button's text, with the
                // '&' mnemonic markers removed so that the text matches what ModalDialog.Click
                // looks for.
                dialogs = new ModalDialog(f => ModalDialog.Click(f, ModalDialog.AllControls(f).OfType<Button>().Select(b => b.Text.Replace("&", "")).FirstOrDefault()));
                // The client starts only after the window is shown, so the window has a handle for
                // Invoke and a running message loop.
                clientThread.Start();
            };
            // Blocks the test thread until the window closes, which happens when the client
            // thread's Dispose runs.
            Application.Run(program.Window);
            dialogs.Dispose();
            clientThread.Join();
            File.Delete(program.mTestList);
            // Tests change these static settings through the client: SuppressSimpleMessages and
            // ExistingResultsAction. They are set back so later programs start from the same
            // state.
            UserMsg.RemoteSuppressAllMessages = UserMsg.RemoteSuppressSimpleMessages = UserMsg.RemoteSuppressDataInputMessages = false;
            RemoteTestUtils.ExistingResultsAction = ExistingResultsAction.Append;
            if (failure != null)
            {
                // Rethrows the client thread's exception on the test thread and keeps its original
                // stack trace.
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        /// <summary>Closes the program's window.</summary>
        public void Dispose()
        {
            // The lock and the IsDisposed check stop a second Dispose from calling Invoke on a
            // window that is already closed, since Invoke on a disposed control throws.
            lock (this)
            {
                if (!Window.IsDisposed)
                {
                    // Close is marshalled to the window's thread, because Dispose is called from
                    // the client thread.
                    Window.Invoke(new MethodInvoker(Window.Close));
                }
            }
        }
    }
}
