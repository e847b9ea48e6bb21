using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.Advanced;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using RalroTra;
using TestStepLib;
using TestStepLib.Objects;
using TestStepLib.Steps;
using TestPlanMgr = TestStepLib.TestPlan.TestPlanMgr;

namespace ZenriVio
{
    /// <summary>
    /// The program's remote-control interface, published with .NET Remoting at tcp://&lt;host&gt;:9944/ATERM
    /// where RemoteAteUtilities.GetRemoteAte finds it. Each member is carried out by the part of the program
    /// that does the work for the main window: the run engine and RunMgr, the window's test list and project
    /// commands, Config, LimitModel, TestPlanMgr and IOManager. While a client's call runs,
    /// RemoteAppUtils.IsRemote is set, so the user messages that it shows go to the clients that take them
    /// (MessageEvent), or are suppressed with their auto-response; an error reaches the client as a
    /// RemoteException. Calls arrive on remoting threads; what touches the window runs on its thread.
    /// </summary>
    public class RemoteAte : MarshalByRefObject, IRemoteAte, IRemoteApp
    {
        public const int PORT = 9944;
        public const string OBJECT_URI = "ATERM";
        private const string NUM_RUNS_CONFIG = "RunRep_N Times_NumRuns";
        private const string REPETITION_PAUSE_CONFIG = "RunRep_N Times_RepetitionPause";
        private const string LAUNCHED_COMMAND = "Launched";
        private const string RUN_EVENT_CONFIG = "RunEvent";
        private static readonly Version sInterfaceVersion = new Version(1, 60);
        // The values of RunRepetition and the run repetitions of RunMgr that they stand for.
        private static readonly string[] sRepetitions = { "Stop", "Forever", "Repeat" };
        private static readonly string[] sRepetitionNames = { AteConstants.RUN_UNTIL_ONCE, AteConstants.RUN_UNTIL_MANUAL_STOP, AteConstants.RUN_UNTIL_N_TIMES };
        private static readonly string[] sResultColumns = { "TestID", "TestName", "TrialNum", "Result", "Parameter", "ActualValue", "Margin" };

        private readonly TestHarness mWindow;
        private readonly RunEngine mEngine = RunEngine.I;
        private readonly object mRemoteLock = new object();
        private TcpChannel mChannel;
        private int mRemoteCalls;
        private bool mDebugMode;
        private LimitSetInfo mActivatedLimitSet = new LimitSetInfo();

        private RemoteAte(TestHarness window)
        {
            mWindow = window;
            mWindow.TestSelectionChanged += mWindow_TestSelectionChanged;
            mWindow.FormClosed += mWindow_FormClosed;
            mEngine.ResultsChanged += mEngine_ResultsChanged;
            mEngine.RunEnded += mEngine_RunEnded;
        }

        /// <summary>
        /// Publishes the window's remote interface on the port, until the window closes: a TCP channel
        /// whose binary formatter takes the clients' event sinks (TypeFilterLevel.Full), and the object
        /// at OBJECT_URI once the window shows and the application has started.
        /// </summary>
        public static RemoteAte Publish(TestHarness window, int port)
        {
            BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
            formatter.TypeFilterLevel = TypeFilterLevel.Full;
            IDictionary properties = new Hashtable();
            properties["name"] = OBJECT_URI + port;
            properties["port"] = port;
            TcpChannel channel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), formatter);
            ChannelServices.RegisterChannel(channel, false);
            RemoteAte remoteAte = new RemoteAte(window);
            remoteAte.mChannel = channel;
            window.Shown += delegate
            {
                if (window.AppStarted)
                {
                    RemotingServices.Marshal(remoteAte, OBJECT_URI, typeof(IRemoteAte));
                }
            };
            return remoteAte;
        }

        /// <summary>The interface lives as long as the program.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region Application

        public Version RemoteInterfaceVersion
        {
            get { return sInterfaceVersion; }
        }

        public Version ApplicationVersion
        {
            get { return new Version(Config.GetInstance().AppVersion); }
        }

        public string ApplicationName
        {
            get { return Config.GetInstance().LongAppName ?? Program.APP_NAME; }
        }

        public bool DebugMode
        {
            get { return mDebugMode; }
            set
            {
                mOnWindow(delegate
                {
                    mDebugMode = value;
                    foreach (AppEventSink sink in CustomTypes.AppEventSinks ?? new AppEventSink[0])
                    {
                        sink.OnUserDebugModeChanged(value);
                    }
                });
            }
        }

        /// <summary>Answers with a PingEvent to each client that listens.</summary>
        public void Ping()
        {
            mRaise(PingEvent, this, new RemoteAteEventArgs(ApplicationName + " " + ApplicationVersion + " on " + Environment.MachineName));
        }

        public void Hide()
        {
            mOnWindow(mWindow.Hide);
        }

        public void Show()
        {
            mOnWindow(mWindow.Show);
        }

        /// <summary>Closes the program once the call has returned (there is no scope set-up to restore).</summary>
        public void Exit(bool discardUnsavedChangesAndResults, bool restorePreviousScopeSetup)
        {
            mOnWindow(delegate
            {
                mAssertDiscard(discardUnsavedChangesAndResults);
                mWindow.BeginInvoke(new MethodInvoker(mWindow.Close));
            });
        }

        /// <summary>Opens a file of the program's data folder (the unsaved project, its results) or of the current project's folder.</summary>
        public FileStream GetRemoteFile(string remoteFileFullPath)
        {
            return mRemote(delegate
            {
                string fullPath = Path.GetFullPath(remoteFileFullPath);
                Settings settings = Settings.GetInstance();
                if (!mIsInFolder(fullPath, settings.ApplicationDataDir) && !mIsInFolder(fullPath, settings.UserProjectDir))
                {
                    throw new UnauthorizedAccessException("Only the files of the program's data folder and of the project's folder can be fetched: " + remoteFileFullPath);
                }
                return File.OpenRead(fullPath);
            });
        }

        private static bool mIsInFolder(string fullPath, string folder)
        {
            return !string.IsNullOrEmpty(folder) && fullPath.StartsWith(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar,
                Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        #endregion

        #region Tests and options

        public int[] SelectedTests
        {
            get { return mOnWindow(delegate { return mWindow.GetCheckedTestList().ToArray(); }); }
            set
            {
                mOnWindow(delegate { mWindow.CheckTests(value); });
                mRaiseLater(TestListChangedEvent, this, new TestListChangedEventArgs());
            }
        }

        [Obsolete("Now use method GetCurrentOptions(\"TestsInfo\") and cast return objects to type \"TestInfo\".")]
        public TestInfo[] AvailableTests
        {
            get { return (TestInfo[])GetCurrentOptions("TestsInfo"); }
        }

        [Obsolete("Now use method GetAllOptions(\"ConfigsInfo\") and cast return objects to type \"ConfigInfo\".")]
        public ConfigInfo[] ConfigsInfo
        {
            get { return (ConfigInfo[])GetAllOptions("ConfigsInfo"); }
        }

        public int[] GetPrereqIdsForTest(int testId)
        {
            return mRemote(delegate
            {
                Test test = (mEngine.TestList == null) ? null : mEngine.TestList.GetTest(testId);
                if (test == null)
                {
                    throw new ArgumentException("There is no test " + testId + ".");
                }
                return (int[])test.Header.Prereqs.ToArray(typeof(int));
            });
        }

        /// <summary>
        /// The values of an element: "TestsInfo" (the tests), "ConfigsInfo" (the configuration variables),
        /// "StoreMode", "RunRepetition" or "RunEventAction".
        /// </summary>
        public object[] GetAllOptions(string elementName)
        {
            return mOnWindow(delegate { return mOptions(elementName, false); });
        }

        /// <summary>As GetAllOptions; "TestsInfo" gives the tests that can run now.</summary>
        public object[] GetCurrentOptions(string elementName)
        {
            return mOnWindow(delegate { return mOptions(elementName, true); });
        }

        /// <summary>"ConfigValues" and a configuration variable: its ConfigInfo, with the values it takes.</summary>
        public object[] GetAllOptionsForMember(string elementGroupName, string memberName)
        {
            return mOnWindow(delegate
            {
                if (!string.Equals(elementGroupName, "ConfigValues", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Unknown element group '" + elementGroupName + "'.");
                }
                foreach (ConfigInfo info in mConfigsInfo())
                {
                    if (string.Equals(info.Variable, memberName, StringComparison.OrdinalIgnoreCase))
                    {
                        return new ConfigInfo[] { info };
                    }
                }
                if (!RunMgr.I.ConfigExists(memberName))
                {
                    throw new InvalidConfigActionException("Config '" + memberName + "' does not exist.");
                }
                return new ConfigInfo[] { new ConfigInfo("Run Tests", memberName,
                    new ReadOnlyCollection<string>(RunMgr.I.GetConfigOptions(memberName)), memberName, string.Empty, false, true) };
            });
        }

        private object[] mOptions(string elementName, bool current)
        {
            switch (elementName.ToLowerInvariant())
            {
                case "testsinfo":
                    List<TestInfo> tests = new List<TestInfo>();
                    foreach (Test test in (mEngine.TestList == null) ? new Test[0] : mEngine.TestList.Tests)
                    {
                        if (!test.Hidden && (test.Available || !current))
                        {
                            tests.Add(new TestInfo(test.Header.ID, test.Header.Name, test.Header.Description, test.Header.Reference));
                        }
                    }
                    return tests.ToArray();
                case "configsinfo":
                    return mConfigsInfo().ToArray();
                case "storemode":
                    return RunMgr.I.AvailableStoreModes.ToArray();
                case "runrepetition":
                    return sRepetitions;
                case "runeventaction":
                    return RunMgr.I.RunEventActionOptions.ToArray();
                default:
                    throw new ArgumentException("Unknown element '" + elementName + "'.");
            }
        }

        // The run settings' variables and those of the application's userconfig.xml.
        private static List<ConfigInfo> mConfigsInfo()
        {
            List<ConfigInfo> infos = new List<ConfigInfo>(RunMgr.I.GetConfigInfo());
            UserConfigs configs = UserConfigs.GetInstance();
            foreach (OneOfNCombo combo in (configs == null || configs.Configs == null) ? new OneOfNCombo[0] : configs.Configs)
            {
                infos.Add(new ConfigInfo("Set Up", combo.ConfigVar, new ReadOnlyCollection<string>(combo.RemoteChoiceList),
                    combo.RemoteLabel, combo.RemoteDescription, combo.DebugOnly, true));
            }
            return infos;
        }

        #endregion

        #region Run

        public bool Running
        {
            get { return mEngine.IsRunning; }
        }

        /// <summary>
        /// Runs the selected tests as the run settings say and returns when the run has ended; an error that
        /// ended it is thrown. Existing results are cleared first when ExistingResultsAction is Replace.
        /// </summary>
        public void Run()
        {
            mRemote(delegate
            {
                List<int> ids = mOnWindow(delegate { return mWindow.GetCheckedTestList(); });
                if (ids.Count == 0)
                {
                    throw new InvalidOperationException("No tests are selected.");
                }
                if (RemoteTestUtils.ExistingResultsAction == ExistingResultsAction.Replace && mEngine.ResultsExist)
                {
                    mOnWindow(mEngine.ClearResults);
                }
                UserMsg.PreRemoteRun();
                Exception error = null;
                Thread thread = new Thread(delegate()
                {
                    try
                    {
                        mEngine.Run(ids);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                });
                thread.Name = "Remote run";
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
                if (error != null)
                {
                    throw error;
                }
            });
        }

        /// <summary>Runs as Run does; a test that aborts stops the run when the options say so.</summary>
        public void RunCustom(RunOptions options)
        {
            mOnWindow(delegate { RunMgr.I.StopRunOnTestAbort = options.StopRunIfTestAborts; });
            Run();
        }

        /// <summary>Stops the run; false when no run was in progress.</summary>
        public bool Stop()
        {
            if (!mEngine.IsRunning)
            {
                return false;
            }
            mEngine.Stop();
            mRaiseLater(RunStoppingEvent, this, new RemoteAteEventArgs(RunMgr.I.CompletionStatusMessage));
            return true;
        }

        public string StoreMode
        {
            get { return RunMgr.I.StoreMode.ToString(); }
            set
            {
                SelectStoreModeOptions options = new SelectStoreModeOptions();
                options.Name = value;
                SelectStoreModeCustom(options);
            }
        }

        /// <summary>Changes the store mode; existing results are deleted, with the user's consent unless DiscardUnsaved.</summary>
        public void SelectStoreModeCustom(SelectStoreModeOptions selectStoreModeOptions)
        {
            mOnWindow(delegate
            {
                RunMgr.I.SetStoreMode((RunMgr.StoreModeType)Enum.Parse(typeof(RunMgr.StoreModeType), selectStoreModeOptions.Name, true),
                    selectStoreModeOptions.DiscardUnsaved);
            });
        }

        [Obsolete("Now use properties \"RunRepetition\" and \"NumRuns\".")]
        public StopCondition StopMode
        {
            get
            {
                StopCondition condition = new StopCondition();
                string repetition = RunRepetition;
                condition.Event = (repetition == "Forever") ? StopCondition.EventType.RunForever : StopCondition.EventType.RunCount;
                condition.Count = (repetition == "Repeat") ? NumRuns : 1;
                return condition;
            }
            set
            {
                if (value.Event == StopCondition.EventType.RunCount)
                {
                    NumRuns = (int)value.Count;
                }
                RunRepetition = (value.Event == StopCondition.EventType.RunForever) ? "Forever" : (value.Count > 1 ? "Repeat" : "Stop");
            }
        }

        /// <summary>"Stop" (one run), "Forever" (until Stop) or "Repeat" (NumRuns runs).</summary>
        public string RunRepetition
        {
            get
            {
                int index = Array.IndexOf(sRepetitionNames, RunMgr.I.RunEvent.RepetitionDefinition.Name);
                return (index < 0) ? RunMgr.I.RunEvent.RepetitionDefinition.Name : sRepetitions[index];
            }
            set
            {
                int index = Array.FindIndex(sRepetitions, delegate(string name) { return string.Equals(name, value, StringComparison.OrdinalIgnoreCase); });
                if (index < 0)
                {
                    throw new ArgumentException("Run repetition '" + value + "' does not exist; use Stop, Forever or Repeat.");
                }
                mOnWindow(delegate { RunMgr.I.ActivateRunRepetition(sRepetitionNames[index]); });
            }
        }

        public int NumRuns
        {
            get { return int.Parse(GetConfig(NUM_RUNS_CONFIG)); }
            set { SetConfig(NUM_RUNS_CONFIG, value.ToString(CultureInfo.InvariantCulture)); }
        }

        public bool RepetitionPause
        {
            get { return RunMgr.I.RepetitionPause; }
            set
            {
                SetConfig(REPETITION_PAUSE_CONFIG, value.ToString());
                RunMgr.I.RepetitionPause = value;
            }
        }

        /// <summary>What a run event does: "Stop" or "Pause" the run; "None" turns the action off.</summary>
        public string RunEventAction
        {
            get { return RunMgr.I.RunEventActionEnabled ? RunMgr.I.RunEventAction.ToString() : RunMgr.RunEventActionType.None.ToString(); }
            set
            {
                mOnWindow(delegate
                {
                    RunMgr.RunEventActionType action = RunMgr.I.RunEventActionFromString(value);
                    if (action != RunMgr.RunEventActionType.None)
                    {
                        RunMgr.I.RunEventAction = action;
                    }
                    RunMgr.I.RunEventActionEnabled = (action != RunMgr.RunEventActionType.None);
                });
            }
        }

        public ExistingResultsAction ExistingResultsAction
        {
            get { return RemoteTestUtils.ExistingResultsAction; }
            set { RemoteTestUtils.ExistingResultsAction = value; }
        }

        public EmailInfo RunEmail
        {
            get { return RunMgr.I.Email; }
            set { mOnWindow(delegate { RunMgr.I.ConfigureEmail(value.To, value.From, value.Server); }); }
        }

        public bool RunEmailEnabled
        {
            get { return RunMgr.I.EmailEnabled; }
            set { mOnWindow(delegate { RunMgr.I.EmailEnabled = value; }); }
        }

        public TestPlanOptions TestPlanSettings
        {
            get
            {
                TestPlanOptions options = new TestPlanOptions();
                options.TestPlanRunEnabled = TestPlanMgr.I.TestPlanRunEnabled;
                options.SkipCompletedPermutations = TestPlanMgr.I.SkipCompletedPermutations;
                return options;
            }
            set
            {
                mOnWindow(delegate
                {
                    TestPlanMgr.I.TestPlanRunEnabled = value.TestPlanRunEnabled;
                    TestPlanMgr.I.SkipCompletedPermutations = value.SkipCompletedPermutations;
                });
            }
        }

        #endregion

        #region Results

        public ResultContainer GetResults()
        {
            ResultOptions options = new ResultOptions();
            options.IncludeCsvData = true;
            options.IncludeXmlData = true;
            return GetResultsCustom(options);
        }

        /// <summary>
        /// The stored trials of the tests with results (of the options' tests, when it names any), worst
        /// first, with a CSV and an XML table of them when the options ask for them.
        /// </summary>
        public ResultContainer GetResultsCustom(ResultOptions options)
        {
            return mRemote(delegate
            {
                List<int> ids = new List<int>(options.TestIds ?? new int[0]);
                List<MeasurementResult> results = new List<MeasurementResult>();
                StringBuilder csv = new StringBuilder(string.Join(",", sResultColumns) + "\r\n");
                StringWriter xmlText = new StringWriter();
                using (XmlWriter xml = XmlWriter.Create(xmlText))
                {
                    xml.WriteStartElement("Results");
                    foreach (ReportedTest reportedTest in mEngine.Reporter.ReportedTestsSorted)
                    {
                        int id = reportedTest.TestDescription.TestID;
                        if (ids.Count > 0 && !ids.Contains(id))
                        {
                            continue;
                        }
                        TestLimits limits = mLimits((mEngine.TestList == null) ? null : mEngine.TestList.GetTest(id));
                        foreach (ReportedTestTrial trial in reportedTest.ReportedTestTrials.GetExtremeStoredTrialResults(options.MaxTrialsPerTest))
                        {
                            ReportedTestTrialComplianceItem item = trial.ReportedTestTrialComplianceItems[0];
                            List<string> images = new List<string>();
                            foreach (ReportedTestTrialItem imageItem in trial.ReportedTestTrialImageItems)
                            {
                                images.Add(imageItem.ImageFile);
                            }
                            bool hasMargin = !double.IsNaN(item.DoubleMargin) && Math.Abs(item.DoubleMargin) < double.MaxValue;
                            results.Add(new MeasurementResult(id, reportedTest.TestDescription.TestName, item.ActualDescriptor, trial.TrialNumOneBased,
                                item.ActualValue, item.DoubleActualValue, item.IsNumeric(), item.DoubleMargin, hasMargin, item.Passed, images.AsReadOnly(), limits));

                            string[] values = { id.ToString(CultureInfo.InvariantCulture), reportedTest.TestDescription.TestName,
                                trial.TrialNumOneBased.ToString(CultureInfo.InvariantCulture), item.Passed ? "Pass" : "Fail",
                                item.ActualDescriptor, item.ActualValue, item.Margin };
                            csv.Append(string.Join(",", Array.ConvertAll(values, mCsvField)) + "\r\n");
                            xml.WriteStartElement("Result");
                            for (int i = 0; i < values.Length; i++)
                            {
                                xml.WriteAttributeString(sResultColumns[i], values[i] ?? string.Empty);
                            }
                            xml.WriteEndElement();
                        }
                    }
                    xml.WriteEndElement();
                }
                ResultContainer container = new ResultContainer();
                container.mWorstResults = results.ToArray();
                container.mCsvResults = options.IncludeCsvData ? csv.ToString() : string.Empty;
                container.mXmlResults = options.IncludeXmlData ? xmlText.ToString() : string.Empty;
                return container;
            });
        }

        public void ClearAllResults()
        {
            mOnWindow(mEngine.ClearResults);
        }

        // The limits of the test's verdict.
        private static TestLimits mLimits(Test test)
        {
            ComplianceStep step = (test == null) ? null : test.GetLastComplianceStep();
            if (step == null || step.PassLimits == null)
            {
                return new TestLimits();
            }
            ComplianceLimits limits = step.PassLimits;
            return new TestLimits(limits.IsMinType(), limits.DoubleMin, limits.IsMaxType(), limits.DoubleMax, limits.IsInclusive());
        }

        private static string mCsvField(string value)
        {
            value = value ?? string.Empty;
            return (value.IndexOfAny(new char[] { ',', '"', '\n' }) < 0) ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        #endregion

        #region Projects

        /// <summary>The .proj file of the project; empty when it has not been saved.</summary>
        public string ProjectPath
        {
            get { return mOnWindow(delegate { return mWindow.ProjectPathName; }); }
        }

        public void NewProject(bool discardUnsavedSettingsAndResults)
        {
            mOnWindow(delegate
            {
                mAssertDiscard(discardUnsavedSettingsAndResults);
                mWindow.NewProject();
            });
        }

        public void OpenProject(string projectName)
        {
            OpenProjectOptions options = new OpenProjectOptions();
            options.FullPath = projectName;
            OpenProjectCustom(options);
        }

        public void OpenProjectCustom(OpenProjectOptions options)
        {
            mOnWindow(delegate
            {
                mAssertDiscard(options.DiscardUnsaved);
                mWindow.OpenProject(options.FullPath);
            });
        }

        /// <summary>
        /// Saves the project; a path (folder\name.proj) saves it as name in the folder, as Save Project As
        /// does; an empty one saves it again under its name. Returns the .proj file.
        /// </summary>
        public string SaveProject(string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                return mOnWindow(delegate { return mWindow.SaveProject(null, null); });
            }
            SaveProjectOptions options = new SaveProjectOptions();
            options.Name = Path.GetFileNameWithoutExtension(projectName);
            options.BaseDirectory = Path.GetDirectoryName(projectName);
            options.OverwriteExisting = true;
            return SaveProjectCustom(options);
        }

        /// <summary>
        /// Saves the project as BaseDirectory\Name\Name.proj (BaseDirectory: the project's, else the
        /// documents folder); an existing project is replaced only when OverwriteExisting.
        /// </summary>
        public string SaveProjectCustom(SaveProjectOptions saveProjectOptions)
        {
            return mOnWindow(delegate
            {
                Settings settings = Settings.GetInstance();
                string baseDirectory = saveProjectOptions.BaseDirectory;
                if (string.IsNullOrEmpty(baseDirectory))
                {
                    baseDirectory = string.IsNullOrEmpty(settings.UserProjectBaseDir) ? settings.CommonDocumentsDir : settings.UserProjectBaseDir;
                }
                string name = saveProjectOptions.Name;
                string projectFile = Path.Combine(Path.Combine(baseDirectory, name), name + ProjectMgr.PROJECT_FILE_EXTENSION);
                if (!saveProjectOptions.OverwriteExisting && File.Exists(projectFile))
                {
                    throw new InvalidOperationException("The project " + projectFile + " exists already.");
                }
                return mWindow.SaveProject(baseDirectory, name);
            });
        }

        // Unsaved results would be lost: the call goes on only when the client said to discard them.
        private void mAssertDiscard(bool discard)
        {
            if (!discard && mWindow.ResultsUnsaved)
            {
                throw new InvalidOperationException("The project has results that would be discarded; save the project or ask to discard them.");
            }
        }

        #endregion

        #region Limit sets

        /// <summary>The active limit set (its type as it was activated here; Unknown when the application activated it).</summary>
        public LimitSetInfo LimitSet
        {
            get
            {
                LimitSetInfo info = new LimitSetInfo();
                info.Name = Settings.LimitSetName;
                info.Type = (info.Name.Length > 0 && info.Name == mActivatedLimitSet.Name) ? mActivatedLimitSet.Type : LimitSetType.Unknown;
                return info;
            }
            set { ActivateLimitSetCustom(new ActivateLimitSetOptions(value)); }
        }

        /// <summary>
        /// Makes a limit set the active one: an official set by its name, a user-defined one by its path
        /// (LimitModel reads and checks it); the tests that it names are judged by its limits from now on.
        /// </summary>
        public void ActivateLimitSetCustom(ActivateLimitSetOptions options)
        {
            mOnWindow(delegate
            {
                LimitModel.TestInfoProvider = mEngine.TestList;
                string path = (options.Type == LimitSetType.UserDefined) ? options.Path : new LimitModel(null, mWindow).GetOfficialLimitSetFullPath(options.Name);
                TestLimitSet limitSet = LimitModel.GetLimitSet(path);
                if (!limitSet.IsValid)
                {
                    throw new ArgumentException("The limit set " + path + " cannot be activated.");
                }
                LimitModel.ActivateLimitSet(limitSet);
                mActivatedLimitSet = new LimitSetInfo(options);
                mActivatedLimitSet.Name = limitSet.Name;
            });
        }

        #endregion

        #region Configuration

        /// <summary>
        /// A run setting (RunMgr's "RunRep_..."/"RunEvent_..." names, "RunEvent": the primary run event) or a
        /// configuration variable.
        /// </summary>
        public string GetConfig(string configVariable)
        {
            return mOnWindow(delegate
            {
                if (string.Equals(configVariable, RUN_EVENT_CONFIG, StringComparison.OrdinalIgnoreCase))
                {
                    return RunMgr.I.RunEvent.EventDefinitions[0].Name;
                }
                return RunMgr.I.ConfigExists(configVariable) ? RunMgr.I.GetConfig(configVariable) : Config.GetInstance().GetVariable(configVariable);
            });
        }

        /// <summary>
        /// Sets a run setting ("RunEvent" activates the primary run event, as the Run Tests tab does), a
        /// variable of userconfig.xml (its value must be one of its available choices) or another
        /// configuration variable.
        /// </summary>
        public void SetConfig(string configVariable, string configValue)
        {
            mOnWindow(delegate
            {
                UserConfigs configs = UserConfigs.GetInstance();
                OneOfNCombo combo = (configs == null || configs.Configs == null) ? null : configs.GetConfig(configVariable);
                if (string.Equals(configVariable, RUN_EVENT_CONFIG, StringComparison.OrdinalIgnoreCase))
                {
                    RunMgr.I.ActivatePrimaryRunEvent(configValue);
                }
                else if (RunMgr.I.ConfigExists(configVariable))
                {
                    RunMgr.I.SetConfig(configVariable, configValue);
                }
                else if (combo != null)
                {
                    combo.SetValue(configValue);
                }
                else
                {
                    Config.GetInstance().SetVariable(configVariable, configValue);
                }
            });
        }

        #endregion

        #region Instrument

        public void ConnectAppToInstrument(string address)
        {
            ConnectOptions options = new ConnectOptions();
            options.InstrumentAddress = address;
            ConnectAppToInstrumentCustom(options);
        }

        /// <summary>Connects the named instrument (the scope by default) at the address.</summary>
        public void ConnectAppToInstrumentCustom(ConnectOptions options)
        {
            mRemote(delegate { IOManager.I.GetConnection(options.InstrumentName, options.InstrumentAddress); });
        }

        public void SendScpiCommand(string command)
        {
            SendScpiCommandOptions options = new SendScpiCommandOptions();
            options.Command = command;
            SendScpiCommandCustom(options);
        }

        /// <summary>Sends the command to the instrument; an error that the instrument reports for it is thrown.</summary>
        public void SendScpiCommandCustom(SendScpiCommandOptions options)
        {
            mRemote(delegate
            {
                mScpi(options, delegate(Sicl device)
                {
                    device.CheckOutput(options.Command);
                    return null;
                });
            });
        }

        public string SendScpiQuery(string query)
        {
            SendScpiQueryOptions options = new SendScpiQueryOptions();
            options.Query = query;
            return SendScpiQueryCustom(options);
        }

        /// <summary>The instrument's answer to the query, without its line end; an error that the instrument reports for it is thrown.</summary>
        public string SendScpiQueryCustom(SendScpiQueryOptions options)
        {
            return mRemote(delegate
            {
                return mScpi(options, delegate(Sicl device)
                {
                    string answer = device.Query(options.Query).TrimEnd('\r', '\n');
                    device.CheckErrors(options.Query, null);
                    return answer;
                });
            });
        }

        // Talks to the options' instrument with the options' timeout.
        private static string mScpi(SendScpiItemOptions options, Func<Sicl, string> talk)
        {
            Sicl device = IOManager.I.GetConnection(options.Instrument);
            long timeout = device.Timeout;
            device.Timeout = options.Timeout;
            try
            {
                return talk(device);
            }
            finally
            {
                device.Timeout = timeout;
            }
        }

        /// <summary>The InfiniiSim settings of a scope channel (:CHANnel&lt;N&gt;:ISIM).</summary>
        public InfiniiSimOptions GetInfiniiSimSettings(int scopeChannel)
        {
            return mRemote(delegate
            {
                Sicl scope = IOManager.I.Scope;
                string isim = ":CHANnel" + scopeChannel + ":ISIM:";
                InfiniiSimOptions settings = new InfiniiSimOptions();
                string state = scope.Query(isim + "STATe?").Trim().ToUpperInvariant();
                settings.State = (state == "PORT2") ? InfiniiSimOptions.InfiniiSimState.TwoPort :
                    (state == "PORT4") ? InfiniiSimOptions.InfiniiSimState.FourPort : InfiniiSimOptions.InfiniiSimState.Off;
                settings.BandwidthLimitEnabled = scope.QueryBool(isim + "BWLimit?");
                settings.Bandwidth = scope.QueryDouble(isim + "BANDwidth?");
                settings.Span = scope.QueryDouble(isim + "SPAN?");
                settings.TransferFunction = scope.Query(isim + "APPLy?").Trim().Trim('"');
                settings.IncludeDelay = scope.QueryBool(isim + "DELay?");
                settings.ResponseCorrection = (int)scope.QueryDouble(isim + "CORRection?");
                return settings;
            });
        }

        /// <summary>Sends the InfiniiSim settings that are set in the options to a scope channel.</summary>
        public void SetInfiniiSimSettings(int scopeChannel, InfiniiSimOptions settings)
        {
            mRemote(delegate
            {
                Sicl scope = IOManager.I.Scope;
                string isim = ":CHANnel" + scopeChannel + ":ISIM:";
                if (settings.StateValid)
                {
                    scope.CheckOutput(isim + "STATe " + (settings.State == InfiniiSimOptions.InfiniiSimState.TwoPort ? "PORT2" :
                        settings.State == InfiniiSimOptions.InfiniiSimState.FourPort ? "PORT4" : "OFF"));
                }
                if (settings.TransferFunctionValid)
                {
                    scope.CheckOutput(isim + "APPLy \"" + settings.TransferFunction + "\"");
                }
                if (settings.BandwidthLimitEnabledValid)
                {
                    scope.CheckOutput(isim + "BWLimit " + (settings.BandwidthLimitEnabled ? "ON" : "OFF"));
                }
                if (settings.BandwidthValid)
                {
                    scope.CheckOutput(isim + "BANDwidth " + settings.Bandwidth.ToString("R", CultureInfo.InvariantCulture));
                }
                if (settings.SpanValid)
                {
                    scope.CheckOutput(isim + "SPAN " + settings.Span.ToString("R", CultureInfo.InvariantCulture));
                }
                if (settings.IncludeDelayValid)
                {
                    scope.CheckOutput(isim + "DELay " + (settings.IncludeDelay ? "ON" : "OFF"));
                }
                if (settings.ResponseCorrectionValid)
                {
                    scope.CheckOutput(isim + "CORRection " + settings.ResponseCorrection);
                }
            });
        }

        #endregion

        #region Messages

        /// <summary>The user messages of remote calls are not shown (suppressed messages get their auto-response).</summary>
        public bool SuppressMessages
        {
            get { return UserMsg.RemoteSuppressAllMessages; }
            set { UserMsg.RemoteSuppressAllMessages = value; }
        }

        /// <summary>The messages other than requests for data are not shown.</summary>
        public bool SuppressSimpleMessages
        {
            get { return UserMsg.RemoteSuppressSimpleMessages; }
            set { UserMsg.RemoteSuppressSimpleMessages = value; }
        }

        public bool SuppressDataInputMessages
        {
            get { return UserMsg.RemoteSuppressDataInputMessages; }
            set { UserMsg.RemoteSuppressDataInputMessages = value; }
        }

        /// <summary>The latest messages that were suppressed (since the last run), newest first, with their responses.</summary>
        public MessageEventArgs[] SuppressedMessages
        {
            get { return Array.FindAll(UserMsg.SuppressedMessages, delegate(MessageEventArgs message) { return message != null; }); }
        }

        public CustomPromptAction ConnectionPromptAction
        {
            get { return RemoteTestUtils.RemoteUserConnectionPromptAction; }
            set { RemoteTestUtils.RemoteUserConnectionPromptAction = value; }
        }

        public CustomPromptAction SignalCheckFailAction
        {
            get { return RemoteTestUtils.RemoteUserSignalCheckFailAction; }
            set { RemoteTestUtils.RemoteUserSignalCheckFailAction = value; }
        }

        /// <summary>A client's answer to a message that MessageEvent brought it.</summary>
        public void ReceiveRemoteResponse(MessageEventArgs args)
        {
            UserMsg.ReceiveRemoteResponse(args);
        }

        #endregion

        #region ARSL

        /// <summary>
        /// Carries out one ARSL command line (ArslParser) on the members of IRemoteAte: "Name?" reads a
        /// property, "Name 'value'" sets it, "Name 'p1' 'p2'" calls a method (the parameters converted as
        /// RemoteAteUtilities.ConvertParameter does). Returns the value read or returned, as text;
        /// "Launched?" answers whether the main window is up.
        /// </summary>
        public string ExecuteArsl(string commandLine)
        {
            return mRemote(delegate
            {
                ArslParser parser = new ArslParser();
                parser.Parse(commandLine);
                if (parser.Command.Length == 0)
                {
                    return string.Empty;
                }
                if (parser.IsQuery && string.Equals(parser.Command, LAUNCHED_COMMAND, StringComparison.OrdinalIgnoreCase))
                {
                    return mWindow.IsHandleCreated.ToString();
                }
                try
                {
                    PropertyInfo property = typeof(IRemoteAte).GetProperty(parser.Command, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property != null && parser.IsQuery)
                    {
                        return mArslText(property.GetValue(this, null));
                    }
                    if (property != null && property.CanWrite && parser.Parameters.Count == 1)
                    {
                        property.SetValue(this, RemoteAteUtilities.ConvertParameter(parser.Parameters[0], property.PropertyType), null);
                        return string.Empty;
                    }
                    foreach (MethodInfo method in typeof(IRemoteAte).GetMethods())
                    {
                        ParameterInfo[] parameters = method.GetParameters();
                        if (!method.IsSpecialName && parameters.Length == parser.Parameters.Count &&
                            string.Equals(method.Name, parser.Command, StringComparison.OrdinalIgnoreCase))
                        {
                            object[] arguments = new object[parameters.Length];
                            for (int i = 0; i < parameters.Length; i++)
                            {
                                arguments[i] = RemoteAteUtilities.ConvertParameter(parser.Parameters[i], parameters[i].ParameterType);
                            }
                            return mArslText(method.Invoke(this, arguments));
                        }
                    }
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
                throw new ArslCommandException("Unknown command, or wrong number of parameters: " + commandLine);
            });
        }

        // A value as ARSL answers it: an array's numbers or strings separated by commas, its objects by lines.
        private static string mArslText(object value)
        {
            Array array = value as Array;
            if (array == null)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            Type itemType = array.GetType().GetElementType();
            List<string> items = new List<string>();
            foreach (object item in array)
            {
                items.Add(Convert.ToString(item, CultureInfo.InvariantCulture));
            }
            return string.Join((itemType.IsPrimitive || itemType == typeof(string)) ? "," : "\n", items.ToArray());
        }

        #endregion

        #region Events

        // Older clients subscribe to it; the program does not ask its clients to validate themselves.
#pragma warning disable 0067
        public event EventHandler<RemoteAteEventArgs> ValidateClientsEvent;
#pragma warning restore 0067
        public event EventHandler<RemoteAteEventArgs> PingEvent;
        public event EventHandler<TestListChangedEventArgs> TestListChangedEvent;
        public event EventHandler ResultsChangedEvent;
        public event EventHandler<RemoteAteEventArgs> RunStoppingEvent;
        public event EventHandler<RemoteAteEventArgs> ClosingEvent;

        /// <summary>
        /// The clients' handlers of the user messages: UserMsg calls them (RemoteAppUtils.AppMessageEventHandlers)
        /// while a remote call runs, and the clients answer through ReceiveRemoteResponse.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageEvent
        {
            add
            {
                lock (mRemoteLock)
                {
                    RemoteAppUtils.AppMessageEventHandlers += value;
                }
            }
            remove
            {
                lock (mRemoteLock)
                {
                    RemoteAppUtils.AppMessageEventHandlers -= value;
                }
            }
        }

        private void mWindow_TestSelectionChanged(object sender, EventArgs e)
        {
            mRaiseLater(TestListChangedEvent, this, new TestListChangedEventArgs());
        }

        private void mEngine_ResultsChanged(object sender, RunEngine.ResultsChangedEventArgs e)
        {
            mRaiseLater(ResultsChangedEvent, this, EventArgs.Empty);
        }

        private void mEngine_RunEnded(object sender, RunEngine.RunEndedEventArgs e)
        {
            mRaiseLater(RunStoppingEvent, this, new RemoteAteEventArgs(e.CompletionMessage));
        }

        // The program closes: the clients hear of it, and the interface is taken back.
        private void mWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            mRaise(ClosingEvent, this, new RemoteAteEventArgs(ApplicationName + " is closing."));
            RemotingServices.Disconnect(this);
            ChannelServices.UnregisterChannel(mChannel);
            RemoteAppUtils.AppMessageEventHandlers = null;
            mWindow.TestSelectionChanged -= mWindow_TestSelectionChanged;
            mWindow.FormClosed -= mWindow_FormClosed;
            mEngine.ResultsChanged -= mEngine_ResultsChanged;
            mEngine.RunEnded -= mEngine_RunEnded;
        }

        // Calls each client's handler in turn; a client that cannot be reached misses the event.
        private static void mRaise(Delegate handlers, params object[] arguments)
        {
            foreach (Delegate handler in (handlers == null) ? new Delegate[0] : handlers.GetInvocationList())
            {
                try
                {
                    handler.DynamicInvoke(arguments);
                }
                catch (Exception e)
                {
                    UserMsg.WriteToLog("A remote client missed an event: " + e.Message);
                }
            }
        }

        // Raises an event on another thread, so that the caller (the run, the window) does not wait for the clients.
        private static void mRaiseLater(Delegate handlers, params object[] arguments)
        {
            ThreadPool.QueueUserWorkItem(delegate { mRaise(handlers, arguments); });
        }

        #endregion

        #region Carrying out the calls

        // Carries out a client's call: the user messages that it shows go to the clients (RemoteAppUtils.IsRemote)
        // while it runs, and an error reaches the client as a RemoteException.
        private T mRemote<T>(Func<T> call)
        {
            lock (mRemoteLock)
            {
                mRemoteCalls++;
                RemoteAppUtils.IsRemote = true;
            }
            try
            {
                return call();
            }
            catch (Exception e)
            {
                Exception error = (e is TargetInvocationException) ? e.InnerException : e;
                throw RemoteTestUtils.HandleRemoteException(error) ?? error;
            }
            finally
            {
                lock (mRemoteLock)
                {
                    mRemoteCalls--;
                    RemoteAppUtils.IsRemote = (mRemoteCalls > 0);
                }
            }
        }

        private void mRemote(MethodInvoker call)
        {
            mRemote<object>(delegate
            {
                call();
                return null;
            });
        }

        // Carries out a client's call on the window's thread.
        private T mOnWindow<T>(Func<T> call)
        {
            return mRemote(delegate { return mWindow.InvokeRequired ? (T)mWindow.Invoke(call) : call(); });
        }

        private void mOnWindow(MethodInvoker call)
        {
            mRemote(delegate
            {
                if (mWindow.InvokeRequired)
                {
                    mWindow.Invoke(call);
                }
                else
                {
                    call();
                }
            });
        }

        #endregion
    }
}
