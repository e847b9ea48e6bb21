using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using RalroTra;
using RalroTra.Utilities;
using TestStepLib.RunUntil;
using TestStepLib.Steps;
using TestStepLib.TestPlan;

namespace TestStepLib.Objects
{
    /// <summary>
    /// Runs the selected tests trial after trial until RunMgr says stop, and keeps their results:
    /// the ComplianceReporter (report.dat, the HTML report), the raw results log (RawResults.txt)
    /// and the generated files (AteFileManager). It is the trial count, last result, margin and
    /// results provider of RunMgr. A run is started on a worker thread; every event is raised on
    /// that thread, so a window handles it through Invoke or BeginInvoke.
    /// </summary>
    public class RunEngine : ITrialCountProvider, ILastResultProvider, ITrialMarginProvider, IResultsManager, IResultNotifySink
    {
        #region Event arguments

        /// <summary>The end of a run.</summary>
        public class RunEndedEventArgs : EventArgs
        {
            public readonly string CompletionMessage;
            public readonly bool UserStopped;
            public readonly bool AbortedByTest;
            public readonly int CompletedTrials;
            public readonly bool FinishInvisibly;

            public RunEndedEventArgs(string completionMessage, bool userStopped, bool abortedByTest, int completedTrials, bool finishInvisibly)
            {
                CompletionMessage = completionMessage;
                UserStopped = userStopped;
                AbortedByTest = abortedByTest;
                CompletedTrials = completedTrials;
                FinishInvisibly = finishInvisibly;
            }
        }

        /// <summary>The start or end of a test's trial.</summary>
        public class TestEventArgs : EventArgs
        {
            public readonly Test Test;
            public readonly int TestId;
            public readonly string TestName;
            public readonly long TrialNumOneBased;
            public readonly Test.TestState State;
            /// <summary>Why the test ended without a result; null when it has one (or is starting).</summary>
            public readonly string AbortMessage;

            public TestEventArgs(Test test, Test.TestState state, string abortMessage)
            {
                Test = test;
                TestId = test.Header.ID;
                TestName = test.Header.Name;
                TrialNumOneBased = test.CurrentZeroBasedTrialNum + 1;
                State = state;
                AbortMessage = abortMessage;
            }
        }

        /// <summary>How far the running step has come.</summary>
        public class ProgressEventArgs : EventArgs
        {
            public readonly double PercentComplete;
            public readonly string TestName;

            public ProgressEventArgs(double percentComplete, string testName)
            {
                PercentComplete = percentComplete;
                TestName = testName;
            }
        }

        /// <summary>A test's results changed; ReportedTest is null when all results changed.</summary>
        public class ResultsChangedEventArgs : EventArgs
        {
            public readonly ReportedTest ReportedTest;

            public ResultsChangedEventArgs(ReportedTest reportedTest)
            {
                ReportedTest = reportedTest;
            }
        }

        /// <summary>The run pauses: the handler asks the user and sets Continue (false stops the run).</summary>
        public class PauseEventArgs : EventArgs
        {
            public readonly string Message;
            public bool Continue = true;

            public PauseEventArgs(string message)
            {
                Message = message;
            }
        }

        /// <summary>
        /// A step needs the user to confirm (the last status tells what to do): the handler sets
        /// Continue; false cancels the test. AllowNext false means that only cancelling is offered.
        /// </summary>
        public class ConfirmationEventArgs : EventArgs
        {
            public readonly string Title;
            public readonly string Status;
            public readonly string Instructions;
            public readonly bool AllowNext;
            public bool Continue = true;

            public ConfirmationEventArgs(string title, string status, string instructions, bool allowNext)
            {
                Title = title;
                Status = status;
                Instructions = instructions;
                AllowNext = allowNext;
                Continue = allowNext;
            }
        }

        #endregion

        #region Members

        private const int PROGRESS_POLL_MS = 250;
        private static readonly object sCreateLock = new object();
        private static RunEngine sInstance;

        private readonly object mRunLock = new object();
        private readonly ComplianceReporter mReporter = new ComplianceReporter();
        private readonly CoreResultsManager mRawResults = new CoreResultsManager();
        private TestList mTestList;
        private volatile bool mRunning;
        private bool mStopRun;
        private bool mAbortedByTest;
        private string mAbortRunMessage;
        private int mCompletedTrials;
        private int mCurrentTrialNum;
        private bool? mLastTestPassed;
        private bool? mLastTestFailed;
        private bool? mLastTestWasPrereq;
        private int? mLastTestMargin;
        private string mLastTitle = string.Empty;
        private string mLastStatus = string.Empty;
        private string mLastInstructions = string.Empty;
        private double mLastProgress = -1;
        private System.Threading.Timer mProgressTimer;

        #endregion

        #region Events

        public event EventHandler RunStarted;
        public event EventHandler<RunEndedEventArgs> RunEnded;
        public event EventHandler<TestEventArgs> TestStarted;
        public event EventHandler<TestEventArgs> TestEnded;
        /// <summary>A step's title, status and instructions (sender is the step, or the engine).</summary>
        public event TestStep.StatusHandler StatusChanged;
        public event EventHandler<ProgressEventArgs> ProgressChanged;
        public event EventHandler<ResultsChangedEventArgs> ResultsChanged;
        /// <summary>Without a handler the engine asks through UserMsg.</summary>
        public event EventHandler<PauseEventArgs> PauseRequested;
        /// <summary>Without a handler the engine asks through UserMsg.</summary>
        public event EventHandler<ConfirmationEventArgs> UserConfirmationNeeded;

        #endregion

        private RunEngine()
        {
            mReporter.CoreResultsManager = mRawResults;
            mRawResults.PersistenceDirectory = Settings.GetInstance().ProjectDir;

            RunMgr.I.Initialize(this);
            RunMgr.I.SetResultStatusProvider(this);
            RunMgr.I.RegisterRunEvent(new RunEventTestFailed(this));
            RunMgr.I.RegisterRunEvent(new RunEventTestPassed(this));
            RunMgr.I.RegisterRunEvent(new RunEventMargin(this));
            RunMgr.I.Reset();
        }

        /// <summary>
        /// The run engine of the program; made on first use, which joins it to RunMgr.I (create it
        /// on the main window's thread: the run-until rules own configuration controls).
        /// </summary>
        public static RunEngine I
        {
            get
            {
                lock (sCreateLock)
                {
                    if (sInstance == null)
                    {
                        sInstance = new RunEngine();
                    }
                    return sInstance;
                }
            }
        }

        #region Properties

        /// <summary>The results of the session.</summary>
        public ComplianceReporter Reporter
        {
            get { return mReporter; }
        }

        /// <summary>The raw results log of the session (RawResults.txt in the project folder).</summary>
        public CoreResultsManager RawResults
        {
            get { return mRawResults; }
        }

        /// <summary>
        /// The tests that runs take their tests from. Setting it joins its tests' events to the
        /// engine and names the tests for RunMgr.
        /// </summary>
        public TestList TestList
        {
            get { return mTestList; }
            set
            {
                if (mRunning)
                {
                    throw new InvalidOperationException("The tests cannot change during a run.");
                }
                if (mTestList != null)
                {
                    mTestList.NewResult -= mOnNewResult;
                    foreach (Test test in mTestList.Tests)
                    {
                        test.ReportNewImage -= mOnReportNewImage;
                        test.StatusChanged -= mOnStatusChanged;
                        test.NeedUserConfirmation -= mOnNeedUserConfirmation;
                        test.NeedVerifyConnection -= mOnNeedVerifyConnection;
                    }
                }
                mTestList = value;
                mReporter.TestList = value;
                if (value != null)
                {
                    value.NewResult += mOnNewResult;
                    foreach (Test test in value.Tests)
                    {
                        test.ReportNewImage += mOnReportNewImage;
                        test.StatusChanged += mOnStatusChanged;
                        test.NeedUserConfirmation += mOnNeedUserConfirmation;
                        test.NeedVerifyConnection += mOnNeedVerifyConnection;
                    }
                    value.SetComplianceReport(mReporter);
                    RunMgr.I.SetTestNameProvider(value);
                }
            }
        }

        /// <summary>True while a run is in progress.</summary>
        public bool IsRunning
        {
            get { return mRunning; }
        }

        /// <summary>The test being run (RunMgr.I.CurrentTest).</summary>
        public Test CurrentTest
        {
            get { return RunMgr.I.CurrentTest; }
        }

        #endregion

        #region Run and stop

        /// <summary>
        /// Starts a run of the tests on a new background thread and returns the thread.
        /// An error of the engine itself is shown through UserMsg and ends the run.
        /// </summary>
        public Thread StartRun(List<int> testIds)
        {
            List<int> ids = new List<int>(testIds);
            Thread thread = new Thread(delegate()
            {
                try
                {
                    Run(ids);
                }
                catch (Exception e)
                {
                    AppDebug.ShowException(e, "Run engine error", Test.AbortTestException.RunExecutionErrorMessage);
                }
            });
            thread.Name = "Test run";
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Runs the tests on this thread, trial after trial, until RunMgr.I.Stop or the user stops.
        /// </summary>
        public void Run(List<int> testIds)
        {
            lock (mRunLock)
            {
                if (mRunning)
                {
                    throw new InvalidOperationException("A run is already in progress.");
                }
                if (mTestList == null)
                {
                    throw new InvalidOperationException("No tests are loaded.");
                }
                mRunning = true;
            }
            try
            {
                mRun(new List<int>(testIds));
            }
            finally
            {
                mRunning = false;
            }
        }

        /// <summary>Stops the run: the running step is cancelled at its next check, the run ends.</summary>
        public void Stop()
        {
            RunMgr.I.SetUserStoppedFlag();
        }

        private void mRun(List<int> testIds)
        {
            mCompletedTrials = 0;
            mCurrentTrialNum = 0;
            mLastTestPassed = mLastTestFailed = mLastTestWasPrereq = null;
            mLastTestMargin = null;
            mStopRun = false;
            mAbortedByTest = false;
            mAbortRunMessage = null;
            RunMgr.I.UserStopped = false;
            mRawResults.PersistenceDirectory = Settings.GetInstance().ProjectDir;

            bool testPlanRun = TestPlanMgr.I.TestPlanRunEnabled;
            // The set-up tab's test-plan settings are checked, and set in Config for a normal run.
            bool testPlans = TestPlanMgr.I.CapabilityEnabled;
            if (testPlans)
            {
                string error = string.Empty;
                if (!TestPlanMgr.I.StartingRun(ref error, testIds))
                {
                    UserMsg.Tell(error, UserMsg.EMsgType.Error);
                    mRaise(RunEnded, new RunEndedEventArgs(error, false, true, 0, false));
                    return;
                }
            }

            mAddRunHeader();
            mRaise(RunStarted, EventArgs.Empty);
            mProgressTimer = new System.Threading.Timer(mPollProgress, null, PROGRESS_POLL_MS, PROGRESS_POLL_MS);
            try
            {
                do
                {
                    if (mCompletedTrials > 0 && RunMgr.I.PauseOnRepetitionStart &&
                        !mRequestPause("Run " + (mCompletedTrials + 1) + " is about to start."))
                    {
                        break;
                    }
                    mCurrentTrialNum = mCompletedTrials;
                    mFireStatus("Run " + (mCompletedTrials + 1), "Running the selected tests",
                                "Remaining: " + RunMgr.I.RemainingEffortDescription);
                    bool trialComplete = mRunTrial(testIds, testPlanRun);
                    if (trialComplete)
                    {
                        mCompletedTrials++;
                    }
                    mSaveResults();
                }
                while (!mStopRun && !RunMgr.I.UserStopped && !RunMgr.I.Stop);
            }
            finally
            {
                mProgressTimer.Dispose();
                mProgressTimer = null;
                mRawResults.OnRunEnded();
                mRawResults.PersistToFile();
                AteFileManager.Instance.OnRunEnded();
                if (testPlans)
                {
                    TestPlanMgr.I.FinishRun();
                }
                bool userStopped = RunMgr.I.UserStopped;
                bool finishInvisibly = RunMgr.I.FinishRunInvisibly;
                string message = mAbortedByTest ? mAbortRunMessage : RunMgr.I.CompletionStatusMessage;
                mSaveResults();
                RunMgr.I.CurrentTest = null;
                RunMgr.I.OnRunEnded();
                mRaise(RunEnded, new RunEndedEventArgs(message, userStopped, mAbortedByTest, mCompletedTrials, finishInvisibly));
            }
        }

        // Runs one trial of the tests; true when every test ran (the run was not stopped within it).
        private bool mRunTrial(List<int> testIds, bool testPlanRun)
        {
            mRawResults.OnTrialStarted();
            bool complete = true;
            if (testPlanRun)
            {
                TestPlanMgr.I.StartingTrial();
                List<int> permutationIds;
                while (complete && TestPlanMgr.I.NextPermutation(testIds, out permutationIds))
                {
                    complete = mRunTests(TestPlanMgr.I.SubstitutePermutationChildren(permutationIds));
                }
            }
            else
            {
                // A parent test of testmap.xml runs as its child that the configuration chooses.
                complete = mRunTests(TestPlanMgr.I.CapabilityEnabled ? TestPlanMgr.I.SubstitutePermutationChildren(testIds) : testIds);
            }
            mRawResults.OnTrialEnded();
            mRawResults.PersistToFile();
            return complete;
        }

        // Runs each test once; false when the run is to stop.
        private bool mRunTests(List<int> testIds)
        {
            foreach (int id in testIds)
            {
                Test test = mTestList.GetTest(id);
                if (test == null)
                {
                    continue;
                }
                mRunTest(test);
                if (mStopRun || RunMgr.I.UserStopped)
                {
                    return false;
                }
                if (RunMgr.I.Pause)
                {
                    RunMgr.I.OnRunPaused();
                    if (!mRequestPause(RunMgr.I.RunEvent.MakeEventsDetectedMessage()))
                    {
                        return false;
                    }
                }
                if (RunMgr.I.Stop)
                {
                    mStopRun = true;
                    return false;
                }
            }
            return true;
        }

        // Runs one trial of a test: its steps, then its results recorded (or discarded when it was ended).
        private void mRunTest(Test test)
        {
            RunMgr.I.CurrentTest = test;
            test.Reset();
            bool newTrialNum = test.InMultiTrial && test.HasResult;
            if (!test.InMultiTrial)
            {
                test.StartMultiTrial();
            }
            else
            {
                test.ContinueMultiTrial();
            }
            mReporter.AbortTrial(test, this);
            mRawResults.OnTestStarted();
            mLastProgress = -1;
            mRaise(TestStarted, new TestEventArgs(test, Test.TestState.TESTING, null));

            string abortMessage = null;
            test.StartTest();
            try
            {
                bool lastStep = false;
                TestStep step;
                while ((step = test.NextStep(ref lastStep)) != null)
                {
                    if (!step.PerformStep())
                    {
                        throw new Test.AbortTestException("The step '" + step.GetInfo().StepTitle + "' did not complete.");
                    }
                }
                if (test.IsCancelled())
                {
                    throw new TestCancelledException();
                }
                abortMessage = mFinishTest(test);
            }
            catch (Exception e)
            {
                abortMessage = mHandleTestException(test, e);
            }

            if (abortMessage != null)
            {
                mReporter.AbortTrial(test, this);
                if (test.State == Test.TestState.TESTING)
                {
                    test.CancelTest(true);
                }
                if (newTrialNum)
                {
                    test.DecrementTrialNum();
                }
            }
            test.EndTest();
            mRaise(TestEnded, new TestEventArgs(test, test.State, abortMessage));
        }

        // Records the trial of a test that ran all its steps; returns why it has no result, or null.
        private string mFinishTest(Test test)
        {
            ReportedTestTrial trial = mReporter.GetCurrentTrial(test);
            if (trial == null || trial.ReportedTestTrialComplianceItems.Count == 0)
            {
                return "The test reported no compliance result.";
            }
            ReportedTestTrialComplianceItem result = trial.ReportedTestTrialComplianceItems[0];
            mLastTestPassed = result.Passed;
            mLastTestFailed = !result.Passed;
            mLastTestWasPrereq = false;
            mLastTestMargin = (double.IsNaN(result.DoubleMargin) || Math.Abs(result.DoubleMargin) >= int.MaxValue)
                ? (int?)null : (int)Math.Floor(result.DoubleMargin);
            test.State = result.Passed ? Test.TestState.PASS : Test.TestState.FAIL;

            int id = test.Header.ID;
            long trialNum = test.CurrentZeroBasedTrialNum;
            for (int itemId = 0; itemId < trial.ReportedTestTrialItems.Count; itemId++)
            {
                mRawResults.AddRawEntry(id, trialNum, itemId, mRawValue(trial.ReportedTestTrialItems[itemId].DoubleActualValue));
            }
            mRawResults.AddRawEntry(id, trialNum, CoreResultInfo.RAW_DATA_ACTUAL_VALUE_ITEM_ID, mRawValue(result.DoubleActualValue));
            mRawResults.AddRawEntry(id, trialNum, CoreResultInfo.RAW_DATA_MARGIN_ITEM_ID, mRawValue(result.DoubleMargin));
            mRawResults.OnTestEnded();

            mReporter.FinishTrial(test, this);
            return null;
        }

        // Decides what an exception out of a test means: the test ends, and the run stops when the user
        // stopped it, the exception asks for it or RunMgr says so. Returns the test's abort message.
        private string mHandleTestException(Test test, Exception e)
        {
            if (RunMgr.I.UserStopped)
            {
                mStopRun = true;
                return Test.AbortTestException.RunStoppedByUserMessage;
            }
            bool cancelled = false;
            bool abortRun = false;
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                if (inner is TestCancelledException || inner is UserCancelledTestException)
                {
                    cancelled = true;
                }
                Test.AbortTestException abortTest = inner as Test.AbortTestException;
                if (inner is Test.AbortRunException || (abortTest != null && abortTest.AbortRun))
                {
                    abortRun = true;
                }
            }

            if (cancelled && !abortRun)
            {
                return "The test was cancelled.";
            }

            bool stopRun = abortRun || RunMgr.I.StopRunOnTestAbort;
            Test.AbortTestException abort = e as Test.AbortTestException ?? new Test.AbortTestException(e);
            abort.TestName = test.Header.Name;
            abort.FailedInsideTestStep = true;
            string message = stopRun
                ? abort.FormattedMessage
                : "The test '" + test.Header.Name + "' was ended; the run goes on.\n\n" + abort.Message;
            if (stopRun)
            {
                mStopRun = true;
                mAbortedByTest = true;
                mAbortRunMessage = "Run stopped: the test '" + test.Header.Name + "' was aborted.\n\n" + abort.Message;
            }
            if (RemoteAppUtils.IsRemote && !(e.GetBaseException() is RemoteException))
            {
                // AppDebug would end the client's run with the exception; the client hears of it as the window does
                // (an error of the remote interface itself, such as a suppressed question, still ends the client's call).
                UserMsg.Tell("Exception: " + Test.AbortTestException.TestExecutionErrorMessage + "\r\n" + message, UserMsg.EMsgType.Error);
            }
            else
            {
                AppDebug.ShowException(e, Test.AbortTestException.TestExecutionErrorMessage, message);
            }
            return abort.Message;
        }

        private static string mRawValue(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private void mAddRunHeader()
        {
            ReportHeader header = mReporter.ReportHeader;
            Config config = Config.GetInstance();
            header.AddHeader("Application", config.LongAppName ?? string.Empty);
            header.AddHeader("Application Version", config.AppVersion);
            if (!string.IsNullOrEmpty(Settings.LimitSetName))
            {
                header.AddHeader("Limit Set", Settings.LimitSetName);
            }
            header.AddHeader("Last Test Date", DateTime.Now.ToString(CultureInfo.CurrentCulture));
            if (!string.IsNullOrEmpty(Settings.GetInstance().UserProjectName))
            {
                header.AddHeader("Project", Settings.GetInstance().UserProjectName);
            }
            string idn = config.IdnString;
            if (!string.IsNullOrEmpty(idn))
            {
                header.AddHeader("Instrument", idn);
            }
        }

        // Writes report.dat and the HTML report into the project folder.
        private void mSaveResults()
        {
            mReporter.Save(Settings.GetInstance().ProjectDir);
            mReporter.WriteHtmlReport();
        }

        #endregion

        #region Events of the tests

        private void mOnNewResult(object sender, TestStep.ReportResultArgs e)
        {
            Test test = e.test ?? RunMgr.I.CurrentTest;
            if (test == null || e.compliancestep == null)
            {
                return;
            }
            mReporter.AddResult(test, e.compliancestep, e.result, this);
            string image = e.compliancestep.Imagefile;
            if (!string.IsNullOrEmpty(image) && File.Exists(image) &&
                Path.GetFullPath(image).StartsWith(Path.GetFullPath(Settings.GetInstance().ReportFilesDir), StringComparison.Ordinal))
            {
                AteFileManager.Instance.RegisterFileForDeletion(test, image);
            }
        }

        // A step asks for a screenshot of the scope to go with its result: it is taken into the
        // report files, attached to the result, and the result is reported.
        private void mOnReportNewImage(object sender, TestStep.ReportImageArgs e)
        {
            Test test = e.test ?? RunMgr.I.CurrentTest;
            ComplianceStep result = e.compliancestep;
            if (test == null || result == null)
            {
                return;
            }
            string imageName = AteFileManager.Instance.MakeDecoratedFileName(test, "screen_" + Math.Abs(e.imageId));
            string image = ComplianceReporter.GenerateScreenShot(imageName);
            result.Imagefile = image;
            bool passed = (result.PassLimits != null || !string.IsNullOrEmpty(result.PassTest)) ? result.Passed : true;
            test.New_Result(sender, new TestStep.ReportResultArgs(test, result, passed));
        }

        private void mOnStatusChanged(object sender, TestStep.StatusEventArgs e)
        {
            mLastTitle = e.title ?? string.Empty;
            mLastStatus = e.status ?? string.Empty;
            mLastInstructions = e.instructions ?? string.Empty;
            TestStep.StatusHandler handler = StatusChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void mOnNeedUserConfirmation(object sender, Test.UserConfirmationEventArgs e)
        {
            ConfirmationEventArgs args = new ConfirmationEventArgs(mLastTitle, mLastStatus, mLastInstructions, e.AllowNext);
            EventHandler<ConfirmationEventArgs> handler = UserConfirmationNeeded;
            if (handler != null)
            {
                handler(this, args);
            }
            else
            {
                string text = mLastStatus + "\n\n" + mLastInstructions + "\n\nClick OK when done, or Cancel to cancel the test.";
                args.Continue = UserMsg.Ask(text.Trim(), mLastTitle, MessageBoxButtons.OKCancel,
                                            MessageBoxDefaultButton.Button1) == DialogResult.OK;
            }
            if (!args.Continue)
            {
                Test test = (sender as Test) ?? RunMgr.I.CurrentTest;
                if (test != null)
                {
                    test.CancelTest(true);
                }
            }
        }

        // A step asks the user to verify the connection; Cancel ends the test.
        private void mOnNeedVerifyConnection(object sender, TestStep.VerifyConnectionEventArgs e)
        {
            if (UserMsg.Ask(e.Message, "Verify Connection", MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button1) != DialogResult.OK &&
                RunMgr.I.CurrentTest != null)
            {
                RunMgr.I.CurrentTest.CancelTest(true);
            }
        }

        #endregion

        #region Raising events

        // Asks whether the run goes on; false stops it.
        private bool mRequestPause(string message)
        {
            PauseEventArgs args = new PauseEventArgs(message);
            EventHandler<PauseEventArgs> handler = PauseRequested;
            if (handler != null)
            {
                handler(this, args);
            }
            else
            {
                args.Continue = UserMsg.Ask(message + "\n\nClick OK to continue the run, or Cancel to stop it.", "Run Paused",
                                            MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button1) == DialogResult.OK;
            }
            if (!args.Continue)
            {
                RunMgr.I.SetUserStoppedFlag();
            }
            return args.Continue;
        }

        private void mFireStatus(string title, string status, string instructions)
        {
            TestStep.StatusHandler handler = StatusChanged;
            if (handler != null)
            {
                handler(this, new TestStep.StatusEventArgs(null, title, status, instructions, false));
            }
        }

        private void mPollProgress(object state)
        {
            TestStep step = TestStep.CurrentStep;
            Test test = RunMgr.I.CurrentTest;
            if (step == null || test == null || !mRunning)
            {
                return;
            }
            double percent = step.PercentComplete;
            if (percent != mLastProgress)
            {
                mLastProgress = percent;
                mRaise(ProgressChanged, new ProgressEventArgs(percent, test.Header.Name));
            }
        }

        private void mRaise(EventHandler handler, EventArgs args)
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void mRaise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion

        #region ITrialCountProvider, ILastResultProvider, ITrialMarginProvider

        /// <summary>The trials of the run that ran every test.</summary>
        public int CompletedTrials
        {
            get { return mCompletedTrials; }
        }

        /// <summary>The zero-based number of the run's trial underway.</summary>
        public int CurrentTrialNum
        {
            get { return mCurrentTrialNum; }
        }

        public bool? LastTestPassed
        {
            get { return mLastTestPassed; }
        }

        public bool? LastTestFailed
        {
            get { return mLastTestFailed; }
        }

        public bool? LastTestWasPrereq
        {
            get { return mLastTestWasPrereq; }
        }

        /// <summary>The margin of the last test in whole percent (rounded down); null when it has none.</summary>
        public int? LastTestMargin
        {
            get { return mLastTestMargin; }
        }

        #endregion

        #region IResultsManager, IResultNotifySink

        public bool ResultsExist
        {
            get { return mReporter.ResultsExist || mRawResults.HaveResults; }
        }

        /// <summary>Deletes all results: the report, the raw results and the generated files.</summary>
        public void ClearResults()
        {
            if (mRunning)
            {
                throw new InvalidOperationException("Results cannot be cleared during a run.");
            }
            foreach (ReportedTest reportedTest in mReporter.ReportedTestsUnsorted)
            {
                AteFileManager.Instance.DeleteFilesForTestID(reportedTest.TestDescription.TestID);
            }
            mReporter.Clear();
            mRawResults.PersistenceDirectory = Settings.GetInstance().ProjectDir;
            mRawResults.RemoveAllResults();
            if (mTestList != null)
            {
                foreach (Test test in mTestList.Tests)
                {
                    test.ResetMultiTrial();
                    test.Reset(true);
                }
            }
            mSaveResults();
            mRaise(ResultsChanged, new ResultsChangedEventArgs(null));
        }

        /// <summary>Deletes the results of some tests: their report entries, raw results and generated files.</summary>
        public void ClearResults(List<int> testIds)
        {
            if (mRunning)
            {
                throw new InvalidOperationException("Results cannot be cleared during a run.");
            }
            foreach (int testId in testIds)
            {
                AteFileManager.Instance.DeleteFilesForTestID(testId);
                mReporter.Remove(testId);
                Test test = (mTestList == null) ? null : mTestList.GetTest(testId);
                if (test != null)
                {
                    test.ResetMultiTrial();
                    test.Reset(true);
                }
            }
            mRawResults.RemoveAllResultsForTestIds(testIds);
            mSaveResults();
            mRaise(ResultsChanged, new ResultsChangedEventArgs(null));
        }

        /// <summary>
        /// The limits that the tests' existing results were judged by: those of each test's last compliance
        /// step, which only the activation of a limit set changes.
        /// </summary>
        public List<TestIdLimitsPair> GetResultLimits()
        {
            List<TestIdLimitsPair> pairs = new List<TestIdLimitsPair>();
            foreach (ReportedTest reportedTest in mReporter.ReportedTestsUnsorted)
            {
                Test test = (mTestList == null) ? null : mTestList.GetTest(reportedTest.TestDescription.TestID);
                ComplianceStep step = (test == null) ? null : test.GetLastComplianceStep();
                if (step != null && step.PassLimits != null)
                {
                    pairs.Add(new TestIdLimitsPair(test.Header.ID, step.PassLimits));
                }
            }
            return pairs;
        }

        public void AddUserTable(Test test, TableData table)
        {
            mReporter.AddUserTable(test, table);
        }

        void IResultNotifySink.ResultAdded(ReportedTest t)
        {
            mRaise(ResultsChanged, new ResultsChangedEventArgs(t));
        }

        /// <summary>Tells the windows that all results changed (after a project was opened or made new).</summary>
        internal void OnAllResultsChanged()
        {
            mRaise(ResultsChanged, new ResultsChangedEventArgs(null));
        }

        #endregion
    }
}
