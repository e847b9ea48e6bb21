/*
 * Models one runnable test: an XML-serialized header of metadata, an ordered list of steps, a
 * pass/fail state and a zero-based trial counter. The Evaluator setter pushes the header namespace
 * and evaluator into every step, and Reset wraps the steps in a StepList that CurrentStep,
 * NextStep and CanRetryCurrentStep then walk. StartTest saves the prior state, switches to TESTING
 * and snapshots the values of the DependsOn variables, so NeedsRetest can later report whether any
 * of them moved. New_Result turns step results into PASS or FAIL, CancelTest restores the saved
 * state, and EndTest drops a still-TESTING state back to UNTESTED. The many events relay step
 * requests and results to whoever subscribes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;
using TestStepLib.Steps;
using TestStepLib.Objects;

namespace TestStepLib
{

    public class Test
    {
        /// <summary>
        /// Carries the test and app event names plus whether the whole run should stop, so that
        /// wrapping one of these in another keeps that context intact.
        /// </summary>
        public class AbortTestException : System.Exception
        {
            private bool mFailedInsideTestStep;
            private string mAppEventName;
            private string mTestName;
            private bool mAbortRun;
            public const string RunStoppedByUserMessage = "Run stopped by user.";
            public const string RunExecutionErrorMessage = "A run engine error occurred.";
            public const string TestExecutionErrorMessage = "A test execution error occurred.";

            /// <summary>
            /// The message is also written to the console, and AbortRun stays false for this
            /// constructor.
            /// </summary>
            public AbortTestException(string message)
                : base(message)
            {
                Console.WriteLine(message);
            }

            /// <summary>
            /// The message is taken from the inner exception. An inner AbortRunException sets
            /// AbortRun, and an inner AbortTestException has all four fields copied across, so
            /// nested wraps keep the run-stop flag and the names.
            /// </summary>
            public AbortTestException(System.Exception innerException)
                : base(innerException.Message, innerException)
            {
                if (innerException is AbortRunException)
                    mAbortRun = true;
                if (innerException is AbortTestException)
                {
                    AbortTestException ate = innerException as AbortTestException;
                    mAbortRun = ate.AbortRun;
                    mFailedInsideTestStep = ate.FailedInsideTestStep;
                    mTestName = ate.mTestName;
                    mAppEventName = ate.mAppEventName;
                }

            }
            public string AppEventName { get { return mAppEventName; } set { mAppEventName = value; } }
            public string TestName { get { return mTestName; } set { mTestName = value; } }

            public bool FailedInsideTestStep
            {
                get { return mFailedInsideTestStep; }
                set { mFailedInsideTestStep = value; }
            }

            /// <summary>
            /// When RunMgr.I.UserStopped is set, only the fixed stopped-by-user text is returned
            /// and Message is ignored. Otherwise, for TestName "T1" and no AppEventName, the result
            /// is " The run has been stopped.\n\nTest Name: T1\n" followed by Message, including
            /// the leading space.
            /// </summary>
            public string FormattedMessage
            {
                get
                {
                    string message;

                    if (RunMgr.I.UserStopped)
                        message = RunStoppedByUserMessage;
                    else
                    {
                        message = " The run has been stopped.\n\n";
                        if (!string.IsNullOrEmpty(TestName))
                            message += "Test Name: " + TestName + "\n";
                        if (!string.IsNullOrEmpty(AppEventName))
                            message += "AppEvent Name: " + AppEventName + "\n";

                        message += Message;
                    }

                    return message;
                }
            }

            /// <summary>
            /// Read-only; it can only become true through the wrapping constructor.
            /// </summary>
            public bool AbortRun
            {
                get { return mAbortRun; }
            }
        }

        /// <summary>
        /// Marks a failure that should end the whole run; wrapping it in AbortTestException sets
        /// that exception's AbortRun.
        /// </summary>
        public class AbortRunException : System.Exception
        {
            public AbortRunException(string message)
                : base(message)
            {
            }

            public AbortRunException(string message, System.Exception innerException)
                : base(message, innerException)
            {
            }
        }

        /// <summary>
        /// The base message gets the inner type name as a prefix, but Message and ToString are both
        /// overridden to return the inner exception's text, so callers see the inner exception's
        /// own output.
        /// </summary>
        public class WrapperException : System.Exception
        {
            public WrapperException(System.Exception innerException)
                : base(innerException.GetType().ToString() + ": " + innerException.Message, innerException)
            {
            }

            private WrapperException(string str) { }
            private WrapperException() { }

            public override string ToString()
            {
                return this.InnerException.ToString();
            }

            public override string Message
            {
                get
                {
                    return this.InnerException.Message;
                }
            }
        }

        /// <summary>
        /// Test metadata read from and written to XML, with members marked XmlIgnore kept only in
        /// memory.
        /// </summary>
        public class TestHeader
        {
            public enum TrialHistType { NONE, HIST_ACTUAL_VALUE };

            /// <summary>
            /// Defaults ask for an actual-value histogram with an image in the report, a time axis
            /// in seconds and a hits axis.
            /// </summary>
            public class TrialHistSettings
            {
                public TrialHistType HistType = TrialHistType.HIST_ACTUAL_VALUE;
                public string HistTitle;
                public bool ReportImage = true;
                public string XAxisTitle = "time (s)";
                public string YAxisTitle = "hits";
            }

            private string mNamespace;
            [DefaultValue("")]
            public string DependsOn;
            [DefaultValue(false)]
            public bool DisableStartupConfigPrompt;
            [XmlIgnore]
            public TestOrderSuggestionGroup PermuteGroup;
            /// <summary>
            /// Each entry is stored as a PermuteOneOfN string element.
            /// </summary>
            [XmlArray("CompliancePermutations"), XmlArrayItem("PermuteOneOfN", typeof(string))]
            public ArrayList CompliancePermutations;
            public string DeveloperComments;
            [XmlArray("ExtraData"), XmlArrayItem("ExtraDataItem", typeof(ExtraTestDataItem))]
            public System.Collections.Generic.List<ExtraTestDataItem> ExtraData;
            public string Namespace
            {
                get { return mNamespace; }
                set { mNamespace = value; }
            }

            public enum DevelStatus
            {
                DEVELOPMENT_ONLY, NOT_IMPLEMENTED, EXPERIMENTAL, PRE_ALPHA, ALPHA, BETA, RELEASED
            };
            /// <summary>
            /// A header that does not state a status counts as BETA, so Experimental is false for
            /// it.
            /// </summary>
            public DevelStatus DevelopmentStatus = DevelStatus.BETA;
            [XmlIgnore]
            public bool Experimental
            {
                get
                {
                    bool retval;
                    switch (this.DevelopmentStatus)
                    {
                        case DevelStatus.EXPERIMENTAL:
                        case DevelStatus.PRE_ALPHA:
                        case DevelStatus.ALPHA:
                            retval = true;
                            break;
                        case DevelStatus.DEVELOPMENT_ONLY:
                        case DevelStatus.NOT_IMPLEMENTED:
                        case DevelStatus.BETA:
                        case DevelStatus.RELEASED:
                            retval = false;
                            break;
                        default:
                            throw new Exception("Development Status not handled here");
                    }
                    return retval;
                }
            }
            public TestAvailability Availability;
            public int ID;
            public bool Hidden;
            public string Tag;
            public bool AllowRetry;
            public string StartingConfigTag;
            /// <summary>
            /// NOT_IMPLEMENTED takes precedence over any Availability reason, and the generic text
            /// is used when no reason is set.
            /// </summary>
            public string DisableReason
            {
                get
                {
                    if (this.DevelopmentStatus == DevelStatus.NOT_IMPLEMENTED)
                        return "Not Implemented";
                    else if (Availability != null && Availability.DisableReason != null)
                        return Availability.DisableReason;
                    else
                        return "This test is currently not available";
                }
            }
            /// <summary>
            /// These strings start empty rather than null, so TreeName and ToString get a usable
            /// value before XML fills them in.
            /// </summary>
            public string Name = String.Empty;
            public string ShortName = String.Empty;
            public string Description = String.Empty;
            public string Comment = String.Empty;
            public string Reference = String.Empty;
            public string Devices = string.Empty;
            /// <summary>
            /// Integer test IDs that are kept out of XML directly and saved through the TestPrereqs
            /// string property instead.
            /// </summary>
            [XmlIgnore]
            public ArrayList Prereqs = new ArrayList();
            [XmlIgnore]
            public ArrayList GroupPrereqs = new ArrayList();

            /// <summary>
            /// Copies every listed field. ExtraData items are copied one by one, while
            /// Availability, CompliancePermutations and TestPlanExclude are reference assignments
            /// shared with the original, and PermuteGroup is not copied.
            /// </summary>
            public TestHeader Clone()
            {
                TestHeader retval = new TestHeader();

                retval.AllowRetry = this.AllowRetry;
                retval.Availability = this.Availability;
                retval.Comment = this.Comment;
                retval.Description = this.Description;
                retval.DeveloperComments = this.DeveloperComments;
                retval.DevelopmentStatus = this.DevelopmentStatus;
                retval.DisableStartupConfigPrompt = this.DisableStartupConfigPrompt;
                // A fresh list is made even when the source has none, so AddExtraData on the clone
                // always has a list to work with.
                retval.ExtraData = new System.Collections.Generic.List<ExtraTestDataItem>();
                if (this.ExtraData != null)
                    foreach (ExtraTestDataItem testdata in this.ExtraData)
                        retval.ExtraData.Add(new ExtraTestDataItem(testdata.Name, testdata.Value));
                retval.Hidden = this.Hidden;
                retval.ShortName = this.ShortName;
                retval.DependsOn = this.DependsOn;
                retval.Devices = this.Devices;
                retval.CompliancePermutations = this.CompliancePermutations;
                retval.TestPlanExclude = this.TestPlanExclude;
                retval.ID = this.ID;
                retval.Namespace = this.Namespace;
                retval.Name = this.Name;
                retval.Prereqs = new ArrayList(this.Prereqs);
                retval.Reference = this.Reference;
                retval.StartingConfigTag = this.StartingConfigTag;
                retval.Tag = this.Tag;
                // The setter clears Prereqs and parses the comma string again, so the copy made on
                // the Prereqs line is rebuilt with the same values. GroupPrereqs is only filled
                // through the GroupTestPrereqs setter on the next line.
                retval.TestPrereqs = this.TestPrereqs;
                retval.GroupTestPrereqs = this.GroupTestPrereqs;

                return retval;
            }

            /// <summary>
            /// Overwrites the Value of every item whose Name matches exactly (case-sensitive), and
            /// appends a new item only when none matched. ExtraData must be non-null, because
            /// enumerating a null list throws.
            /// </summary>
            public void AddExtraData(string name, string value)
            {
                bool found = false;
                foreach (ExtraTestDataItem testdata in this.ExtraData)
                {
                    if (testdata.Name.Equals(name))
                    {
                        found = true;
                        testdata.Value = value;
                    }
                }
                if (!found)
                    this.ExtraData.Add(new ExtraTestDataItem(name, value));
            }
            [XmlIgnore]
            public string TreeName
            {
                get
                {
                    if (this.ShortName != null && this.ShortName != string.Empty)
                        return this.ShortName;
                    else
                        return this.Name;
                }
            }
            /// <summary>
            /// The XML form of Prereqs: the getter joins [3,5] into "3,5" and the setter parses
            /// "3,5" back into [3,5].
            /// </summary>
            public string TestPrereqs
            {
                get { return mGetPrereqString(); }
                set { this.UpdatePrereqs(value); }
            }

            /// <summary>
            /// Adds a comma after every item except the last, so [3,5,7] gives "3,5,7" and an empty
            /// list gives "".
            /// </summary>
            private string mGetPrereqString()
			{
				string result = "";
				for (int i = 0; i < this.Prereqs.Count; i++)
				{
					result += this.Prereqs[i];
					if (i < this.Prereqs.Count - 1)
						result += ",";
				}
				return result;
			}

			private string mGetGroupPrereqString()
			{
				string result = "";
				for (int i = 0; i < this.GroupPrereqs.Count; i++)
				{
					result += this.GroupPrereqs[i];
					if (i < this.GroupPrereqs.Count - 1)
						result += ",";
				}
				return result;
			}

            /// <summary>
            /// Clears the list first, so the string replaces rather than adds to it. Empty segments
            /// are skipped, so "3,,5," gives [3,5]. A non-numeric segment makes Int32.Parse throw,
            /// leaving only the numbers parsed before it.
            /// </summary>
            public void UpdatePrereqs(string prereqstr)
            {
                this.Prereqs.Clear();
                string[] strs = prereqstr.Split(',');
                foreach (string prereqstr1 in strs)
                {
                    if (prereqstr1 != "")
                    {
                        int prereqnum = Int32.Parse(prereqstr1);
                        this.Prereqs.Add(prereqnum);
                    }
                }
            }

            /// <summary>
            /// Same parsing rules as UpdatePrereqs, applied to GroupPrereqs.
            /// </summary>
            public void UpdateGroupPrereqs(string prereqstr)
            {
                this.GroupPrereqs.Clear();
                string[] strs = prereqstr.Split(',');
                foreach (string prereqstr1 in strs)
                {
                    if (prereqstr1 != "")
                    {
                        int prereqnum = Int32.Parse(prereqstr1);
                        this.GroupPrereqs.Add(prereqnum);
                    }
                }
            }
            /// <summary>
            /// The XML form of GroupPrereqs, joined and parsed the same way as TestPrereqs.
            /// </summary>
            public string GroupTestPrereqs
            {
                get { return mGetGroupPrereqString(); }
                set { this.UpdateGroupPrereqs(value); }
            }
            [XmlArray("TestPlanExclude"), XmlArrayItem("PermutationPredicate")]
            public TestStepLib.TestPlan.PermutationPredicate[] TestPlanExclude;
        }

        /// <summary>
        /// A name/value pair stored as XML attributes, which AddExtraData matches by Name.
        /// </summary>
        public class ExtraTestDataItem
        {
            [XmlAttribute("Name")]
            public string Name;
            [XmlAttribute("Value")]
            public string Value;

            public ExtraTestDataItem(string name, string val)
            {
                this.Name = name;
                this.Value = val;
            }

            /// <summary>
            /// XmlSerializer needs a public parameterless constructor to create items while
            /// reading.
            /// </summary>
            public ExtraTestDataItem()
            {
            }
        }

        /// <summary>
        /// Available evaluates EnableCondition, and TestHeader.DisableReason reports this
        /// DisableReason when it is non-null.
        /// </summary>
        public class TestAvailability
        {
            public string EnableCondition;
            public string DisableReason = "This Test currently not available";
        }

        public enum TestState { FAIL, PASS, UNTESTED, TESTING };
        /// <summary>
        /// Holds the state from before StartTest so that CancelTest can put it back.
        /// </summary>
        private TestState mOldState = TestState.UNTESTED;
        private TestState mState = TestState.UNTESTED;
        /// <summary>
        /// Cleared by mResetTrialResults when it is non-null.
        /// </summary>
        private Histogram mTrialHistogram = null;
        public bool Filtered
        {
            get { return this.mFiltered; }
            set { this.mFiltered = value; }
        }
        private bool mFiltered;

        private ReportedTest mGetReportedTest()
        {
            return null;
        }
        private StepList mStepList;
        /// <summary>
        /// Does nothing when no compliance step is found; note that the search may reset steps it
        /// passes over.
        /// </summary>
        public void SetLimitVariables()
        {
            ComplianceStep cs = this.GetLastComplianceStep();
            if (cs != null)
                cs.SetLimitVariables();
        }
        [XmlIgnore]
        public bool Hidden
        {
            get { return (this.Header != null && this.Header.Hidden); }
        }

        /// <summary>
        /// Restores state from a stored result: PASS or FAIL follows the summary, multi-trial mode
        /// is switched on, and the counter jumps to the highest trial number recorded for this
        /// header ID. Header must be set.
        /// </summary>
        public void SyncToResult(ReportedTest reportedTest, CoreResultsManager coreResultsManager)
        {
            State = reportedTest.TrialSummary.Pass ? TestState.PASS : TestState.FAIL;

            mInMultiTrial = true;
            mCurrentZeroBasedTrialNum = coreResultsManager.HighestZeroBasedTrialNumForTestID(Header.ID);
        }
        /// <summary>
        /// Set by CancelTest and cleared by StartTest, Reset and ResetCancelled.
        /// </summary>
        private bool mCancelling;

        public bool IsCancelled()
        {
            return this.mCancelling;
        }
        public TestHeader Header;
        private DateTime mStartTime;
        private TimeSpan mTestTime;
        private Evaluator mEvaluator;
        [XmlIgnore]
        public string[] DependentVariables
        {
            get
            {
                string[] dvs = null;
                if (this.Header != null && this.Header.DependsOn != null)
                {
                    string dependson = mEvaluator.SubstituteVars(this.Header.DependsOn);
                    dvs = dependson.Split(',');
                }
                return dvs;
            }
        }
        /// <summary>
        /// Maps each dependent variable name to its Config value as captured at the last StartTest.
        /// </summary>
        private Hashtable mLastDependsOn;
        public void ResetCancelled()
        {
            this.mCancelling = false;
        }
        /// <summary>
        /// The state is saved before switching to TESTING so CancelTest can restore it, and the
        /// snapshot is taken at start so NeedsRetest compares against the values this run used.
        /// </summary>
        public void StartTest()
        {
            this.mStartTime = DateTime.Now;
            this.mCancelling = false;
            mOldState = this.State;
            this.State = TestState.TESTING;
            this.mSnapshotDependsOn();
        }
        /// <summary>
        /// Creates the table on first use and then overwrites existing keys, so names dropped from
        /// DependsOn keep their old entries.
        /// </summary>
        private void mSnapshotDependsOn()
        {
            if (this.DependentVariables == null)
                return;

            if (this.mLastDependsOn == null)
                this.mLastDependsOn = new Hashtable();
            foreach (string varname in this.DependentVariables)
            {
                if (this.mLastDependsOn.Contains(varname))
                    this.mLastDependsOn[varname] = Config.GetInstance().GetVariable(varname);
                else
                    this.mLastDependsOn.Add(varname, Config.GetInstance().GetVariable(varname));
            }
        }
        /// <summary>
        /// Reports false when there are no dependents, and true when there are dependents but no
        /// snapshot exists yet. Otherwise each current Config value is compared with its snapshot
        /// using Equals, stopping at the first difference.
        /// </summary>
        private bool mAnyDependentsChanged()
        {
            bool changed = false;
            if (this.DependentVariables != null)
            {
                if (this.mLastDependsOn == null)
                    changed = true;
                else
                {
                    foreach (string varname in this.DependentVariables)
                    {
                        if (!Config.GetInstance().GetVariable(varname).Equals(this.mLastDependsOn[varname]))
                        {
                            changed = true;
                            break;
                        }
                    }
                }
            }
            return changed;
        }

        public bool NeedsRetest { get { return this.mAnyDependentsChanged(); } }

        [XmlIgnore]
        public string LongTestDescriptor
        {
            get
            {
                string longtestdesc = null;
                try
                {
                    TestStep lastTS = this.GetLastComplianceStep();
                    if (lastTS != null && typeof(ComplianceStep).IsInstanceOfType(lastTS))
                    {
                        ComplianceStep lastCS = (ComplianceStep)lastTS;
                        longtestdesc = lastCS.GetTestDescriptor(this.Evaluator, lastCS);
                    }
                }
                catch (Exception e)
                {
                    AppDebug.Trace(e.Message);
                }

                return longtestdesc;
            }
        }
        /// <summary>
        /// Requires a compliance step to exist, because the result of the search is used without a
        /// null check.
        /// </summary>
        public void ConfigureForNAResult()
        {
            this.GetLastComplianceStep().IsNAResult = true;
        }
        /// <summary>
        /// Walks Steps from the end and asks each TestStep for its last substep, stopping at the
        /// first one that is a ComplianceStep. Each step that yields none gets ResetStep as it is
        /// passed. With [A, B], B is checked and reset if it yields nothing, and then A is checked.
        /// Entries that are not TestSteps are skipped.
        /// </summary>
        public ComplianceStep GetLastComplianceStep()
        {
            int i = (this.Steps.Count - 1);
            ComplianceStep lastCompStep = null;
            while (lastCompStep == null && i >= 0)
            {
                TestStep ts = this.Steps[i] as TestStep;
                if (ts != null)
                {
                    // If this step has substeps, check their last steps...
                    lastCompStep = ts.GetLastSubstep() as ComplianceStep;
                    if (lastCompStep == null)
                        ts.ResetStep();
                }
                i--;
            }
            return lastCompStep;
        }

        /// <summary>
        /// Looks only at the final entry of Steps, and returns null when Steps is empty.
        /// </summary>
        public TestStep GetLastSubstep()
        {
            if (this.Steps.Count <= 0)
                return null;
            else
                // If this step has substeps, check their last steps...
                return ((TestStep)this.Steps[this.Steps.Count - 1]).GetLastSubstep();
        }
        /// <summary>
        /// Each step is written as a Step element, typed as TestStep.
        /// </summary>
        [XmlArray("Steps"), XmlArrayItem("Step", typeof(TestStep))]
        public ArrayList Steps;

        /// <summary>
        /// False for NOT_IMPLEMENTED, and for DEVELOPMENT_ONLY when the release status is not
        /// DEVELOPMENT and debug is off. Otherwise an EnableCondition must evaluate exactly to 1.0.
        /// Any exception is traced and the test is treated as available.
        /// </summary>
        public bool Available
        {
            get
            {
                try
                {
                    if (this.Header != null &&
                    (this.Header.DevelopmentStatus == TestHeader.DevelStatus.NOT_IMPLEMENTED ||
                     (AppDebug.ReleaseStatus != AppDebug.ProductReleaseStatus.DEVELOPMENT &&
                      this.Header.DevelopmentStatus == TestHeader.DevelStatus.DEVELOPMENT_ONLY &&
                      AppDebug.GetDebug() == false)))
                        return false;
                    // Now do this test's Enable condition and possibly not execute this test.
                    if (this.Header.Availability != null && this.Header.Availability.EnableCondition != null)
                        return (1.0 == this.mEvaluator.Evaluate(this.Header.Availability.EnableCondition));
                    else
                        return true;
                }
                catch (Exception e)
                {
                    AppDebug.Trace("Caught exception while determining test availability:\n" + e.Message);
                    return true;
                }
            }
        }

        public delegate void StateHandler(object sender, TestStateEventArgs e);
        public delegate void TestEventHandler(object sender, TestEventArgs e);
        public delegate void UserConfirmationEventHandler(object sender, UserConfirmationEventArgs e);

        /// <summary>
        /// Handlers can overwrite AllowNext, and the raiser reads it back after the event returns.
        /// </summary>
        public class UserConfirmationEventArgs : EventArgs
        {
            private bool mAllowNext;
            public UserConfirmationEventArgs(bool allowNext)
                : base()
            {
                mAllowNext = allowNext;
            }

            public bool AllowNext
            {
                set { this.mAllowNext = value; }
                get { return this.mAllowNext; }
            }
        }

        public class TestEventArgs : EventArgs
        {
            public Test test;
            public TestEventArgs(Test t) : base() { this.test = t; }
        }
        public class TestStateEventArgs : EventArgs
        {
            public Test test;
            public TestState state;
            public TestStateEventArgs(Test t, TestState s) : base() { this.test = t; this.state = s; }
        }
        /// <summary>
        /// Raised only through FireRunTest.
        /// </summary>
        public event TestEventHandler OnRunTest;
        public void CancelTest() { this.CancelTest(false); }
        /// <summary>
        /// Records elapsed time, sets the cancel flag, restores the state saved by StartTest
        /// (raising StateChanged only if it differs), and then tells Cancelled subscribers whether
        /// the run should continue with the next test.
        /// </summary>
        public void CancelTest(bool ContinueNextTest)
        {
            this.mTestTime = System.DateTime.Now.Subtract(this.mStartTime);
            this.mCancelling = true;
            this.State = this.mOldState;
            this.OnCancelTest(ContinueNextTest);
        }
        protected void OnCancelTest(bool ContinueNextTest)
        {
            if (this.Cancelled != null)
                this.Cancelled(this, new TestStep.CancelTestEventArgs(ContinueNextTest));
        }
        /// <summary>
        /// A test still in TESTING received no result, so it drops to UNTESTED, while PASS and FAIL
        /// are kept.
        /// </summary>
        public void EndTest()
        {
            this.mTestTime = System.DateTime.Now.Subtract(this.mStartTime);
            if (this.State == TestState.TESTING)
                this.State = TestState.UNTESTED;
        }
        public System.TimeSpan GetTestTime() { return this.mTestTime; }
        public void FireRunTest()
        {
            if (OnRunTest != null)
                OnRunTest(this, new TestEventArgs(this));
        }
        /// <summary>
        /// State only changes when NewResult has subscribers. Results count only from steps with a
        /// non-empty TestDescriptor or with PassLimits. FAIL is sticky: results true, false, true
        /// give PASS, FAIL, FAIL.
        /// </summary>
        public void New_Result(object sender, TestStep.ReportResultArgs e)
        {
            if (NewResult != null)
            {
                if ((e.compliancestep.TestDescriptor != null && e.compliancestep.TestDescriptor != "") || e.compliancestep.PassLimits != null)
                {
                    if (e.result && this.State != TestState.FAIL)
                        this.State = TestState.PASS;
                    else if (!e.result)
                        this.State = TestState.FAIL;
                }
                NewResult(sender, e);
            }
        }
        [XmlIgnore]
        public Evaluator Evaluator
        {
            get { return this.mEvaluator; }
            set
            {
                this.mEvaluator = value;
                foreach (TestStep ts in this.Steps)
                {
                    ts.Namespace = this.Header.Namespace;
                    ts.SetObjRefs(this.mEvaluator, this);
                }
            }
        }
        /// <summary>
        /// Clears the cancel flag and rewinds the steps without touching State.
        /// </summary>
        public void Reset()
        {
            this.mCancelling = false;
            this.Reset(false);
        }

        // Properties +++
        public bool InMultiTrial { get { return mInMultiTrial; } }
        public long CurrentZeroBasedTrialNum { get { return mCurrentZeroBasedTrialNum; } }
        /// <summary>
        /// Lowers the counter but never below zero, in the same way as DecrementTrialNum.
        /// </summary>
        public void HandleOneTrialDeleted()
        {
            if (mCurrentZeroBasedTrialNum > 0)
                mCurrentZeroBasedTrialNum--;
        }
        /// <summary>
        /// Zeroes the counter and clears the histogram, then leaves multi-trial mode.
        /// </summary>
        public void ResetMultiTrial()
        {
            mResetTrialResults();
            mInMultiTrial = false;
        }
        /// <summary>
        /// Repeated calls while already in multi-trial mode keep the current trial number.
        /// </summary>
        public void StartMultiTrial()
        {
            if (!this.InMultiTrial)
            {
                this.mResetTrialResults();
                mInMultiTrial = true;
            }
        }

        /// <summary>
        /// TESTING counts as having a result, so ContinueMultiTrial moves on even from a trial that
        /// is still running.
        /// </summary>
        public bool HasResult
        {
            get
            {
                return State == TestState.PASS || State == TestState.FAIL || State == TestState.TESTING;
            }
        }

        /// <summary>
        /// Moves to the next trial only when the current one has a result: trial 2 with PASS
        /// becomes 3, while trial 2 with UNTESTED stays at 2.
        /// </summary>
        public void ContinueMultiTrial()
        {
            mInMultiTrial = true;
            if (HasResult)
                this.mIncrementTrialNum();
        }


        // Internals +++
        private bool mInMultiTrial = false;
        /// <summary>
        /// Zero-based, so the first trial is number 0.
        /// </summary>
        private long mCurrentZeroBasedTrialNum = 0;

        private void mIncrementTrialNum()
        {
            ++mCurrentZeroBasedTrialNum;
        }

        public void DecrementTrialNum()
        {
            if (mCurrentZeroBasedTrialNum > 0)
                --mCurrentZeroBasedTrialNum;
        }

        /// <summary>
        /// Shared by ResetMultiTrial and StartMultiTrial.
        /// </summary>
        private void mResetTrialResults()
        {
            mCurrentZeroBasedTrialNum = 0;

            if (null != mTrialHistogram)
                mTrialHistogram.Clear();
        }


        /// <summary>
        /// The StepList is created once. Later calls point it at the current Steps in case the list
        /// was replaced, and then rewind it. Exceptions are shown to the user rather than thrown.
        /// </summary>
        public void Reset(bool ChangeTestState)
        {
            try
            {
                if (ChangeTestState)
                    this.State = TestState.UNTESTED;

                if (this.mStepList == null)
                    this.mStepList = new StepList(this.Steps, true);
                else
                    this.mStepList.Steps = this.Steps;
                this.mStepList.Reset();
            }
            catch (Exception e)
            {
                AppDebug.ShowException(e, "Error", string.Empty);
            }
        }
        /// <summary>
        /// Reset must have run first, because mStepList is only created there.
        /// </summary>
        public TestStep CanRetryCurrentStep()
        {
            return this.mStepList.CanRetryCurrentStep();
        }
        public TestStep CurrentStep()
        {
            TestStep ts = this.mStepList.GetCurrentSubstep();
            return ts;
        }
        /// <summary>
        /// LastStep is cleared before the call, so it ends up true only if the StepList sets it.
        /// </summary>
        public TestStep NextStep(ref bool LastStep)
        {
            LastStep = false;
            TestStep ts = this.mStepList.GetNextSubstep(ref LastStep);
            return ts;
        }
        [XmlIgnore]
        public TestState State
        {
            get { return this.mState; }
            set
            {
                if (value != this.mState)
                {
                    this.mState = value;
                    if (this.StateChanged != null)
                        this.StateChanged(this, new TestStateEventArgs(this, value));
                }
            }
        }
        public event StateHandler StateChanged;
        /// <summary>
        /// Requires Header to be set.
        /// </summary>
        public override string ToString()
        {
            return this.Header.Name;
        }
        /// <summary>
        /// The event is raised with this test as sender rather than the incoming sender, and the
        /// caller reads AllowNext from e afterwards.
        /// </summary>
        public void FireNeedUserConfirmation(object sender, UserConfirmationEventArgs e)
        {
            if (NeedUserConfirmation != null)
                NeedUserConfirmation(this, e);
        }
        /// <summary>
        /// Builds the event arguments from the parts given and raises them with the step as sender.
        /// </summary>
        public void FireStatusChanged(TestStep s, string title, string status, string instructions, bool Crunching)
        {
            if (StatusChanged != null)
                StatusChanged(s, new TestStep.StatusEventArgs(s, title, status, instructions, Crunching));
        }
        public void ForwardStatusChange(object sender, TestStep.StatusEventArgs e)
        {
            if (StatusChanged != null)
                StatusChanged(sender, e);
        }
        public event TestStep.StatusHandler StatusChanged;
        public event UserConfirmationEventHandler NeedUserConfirmation;
        /// <summary>
        /// Unlike New_Result, neither overload changes State.
        /// </summary>
        public void FireNewResult(Test t, ComplianceStep cs, bool Result) { if (NewResult != null) NewResult(t, new TestStep.ReportResultArgs(t, cs, Result)); }
        public void FireNewResult(object sender, TestStep.ReportResultArgs e) { if (NewResult != null) NewResult(sender, e); }
        public void ForwardReportNewImage(object sender, TestStep.ReportImageArgs e) { if (ReportNewImage != null) { ReportNewImage(sender, e); } }
        public void ForwardVerifyConnection(object sender, TestStep.VerifyConnectionEventArgs e) { if (NeedVerifyConnection != null) { NeedVerifyConnection(sender, e); } }
        /// <summary>
        /// Returns whatever a NeedExistingResult handler stored in the arguments, and returns the
        /// arguments' initial Result when there is no handler.
        /// </summary>
        public ReportedTest GetExistingResult()
        {
            ReportedTest result;
            TestStep.GetExistingResultEventArgs args = new TestStep.GetExistingResultEventArgs();
            this.ForwardGetExistingResult(this, args);
            result = args.Result;
            return result;
        }

        public void ForwardGetExistingResult(object sender, TestStep.GetExistingResultEventArgs e)
        {
            if (NeedExistingResult != null)
                NeedExistingResult(sender, e);
        }

        /// <summary>
        /// Returns the form a NeedWizardForm handler put into the arguments.
        /// </summary>
        public System.Windows.Forms.Form GetWizardForm()
        {
            TestStep.GetWizardFormArgs e = new TestStep.GetWizardFormArgs();
            if (NeedWizardForm != null)
            {
                NeedWizardForm(this, e);
            }
            return e.WizardForm;
        }
        /// <summary>
        /// These events are raised by the Fire and Forward methods above, each only when it has
        /// subscribers.
        /// </summary>
        public event TestStep.CancelTestHandler Cancelled;
        public event TestStep.ReportImageHandler ReportNewImage;
        public event TestStep.ReportResultHandler NewResult;
        public event TestStep.VerifyConnectionHandler NeedVerifyConnection;
        public event TestStep.GetWizardFormHandler NeedWizardForm;
        public event TestStep.GetExistingResultHandler NeedExistingResult;
    }
}
