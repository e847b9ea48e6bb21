/*
 * Keeps one process-wide manager of per-test permutation plans. It builds, removes and looks up
 * plans, and splits them between an available and an unavailable list according to the current set
 * of available test IDs. During a run it steps through the selected settings one permutation at a
 * time. Pass/fail and completion state come from the compliance reporter's stored trials, with
 * child test IDs mapped to parent IDs through a table read from testmap.xml during Initialize.
 * Registered check boxes and buttons mirror the run-enabled flag, and Save/Load round-trip the
 * public state as XML, with Load swapping the singleton for the deserialized copy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.ContextHelp;
using RalroTra;

namespace TestStepLib.TestPlan
{
    /// <summary>
    /// Singleton object to manage the collection of test plans, including UI responses
    /// The entire underlying object is serialized along with the other GUI objects, even though each project has its own instance.
    /// The project persistence engine only serializes public members.
    /// </summary>
    [Serializable]
    public class TestPlanMgr : ITestPlanManager
    {
        // Local parent/child mapping for the custom test which is executing in conjunction with this ITestPlanManager.
        //  If a custom test does not have child tests, return 0 for the test ID for this parent when it is queried.

        private TestMapSet mTestParentChildMapping;

        /// <summary>
        /// File name joined to the project directory by both Save and Load, so the two always use
        /// the same file.
        /// </summary>
        const String STR_PERSISTENCE_FILENAME = "TestPlan.dat";
        static TestPlanMgr mInstance = new TestPlanMgr();

        /// <summary>
        /// Private, so the only instances are the eager static one and the one built by
        /// deserialization in Load.
        /// </summary>
        private TestPlanMgr()
        {
        }

        public static TestPlanMgr I { get { return mInstance; } }

        /// <summary>
        /// Every registered check box and button is kept in step with the run-enabled flag by
        /// mInUiSetTestPlanRunEnabled; Load moves these registrations onto the new singleton.
        /// </summary>
        readonly List<CheckBox> mEnableTestPlanRunCheckBoxes = new List<CheckBox>();
        readonly List<Button> mManageTestPlanButtons = new List<Button>();
        List<TestInfo> mAllTestInfo; //This is filled in only when the protocol gui is initialized.
        /// <summary>
        /// Has no initializer, so AvailableTestIds must be assigned before CreateTestPlan, the
        /// invariant check or the manage dialog call Contains on it.
        /// </summary>
        List<int> mAvailableTestIds;
        bool mCapabilityEnabled;
        ComplianceReporter mComplianceReporter;
        /// <summary>
        /// Counts only permutations for which NextPermutation returned at least one test to run.
        /// </summary>
        int mCurrentPermutationNum;
        /// <summary>
        /// Set only by Initialize, to the value of CapabilityEnabled; the SetUpGui setter ignores
        /// assignments while this is false.
        /// </summary>
        bool mInitialized;
        Form mMainWindow;
        /// <summary>
        /// Terms selected on the setup tab, rebuilt by StartingTrial; NextPermutation iterates over
        /// this container and mIsTermSelectedOnSetUpTab reads it.
        /// </summary>
        readonly PermutationVariableContainer mSelectedTestPlanSettings = new PermutationVariableContainer();
        /// <summary>
        /// Every configured setting term, rebuilt by the SetUpGui setter; it drives MaxPermutations
        /// and the single-selection rules used when no plan run is enabled.
        /// </summary>
        PermutationVariableContainer mAllTestPlanSettings = new PermutationVariableContainer();
        /// <summary>
        /// True from a successful StartingRun until FinishRun; while true the TestPlanRunEnabled
        /// setter refuses changes.
        /// </summary>
        bool mRunning;
        CustomDeviceDescription mSetUpGui; //Not serialized, since it is derived from acquire settings and is therefore serialized in those objects.
        /// <summary>
        /// Each plan belongs to exactly one of these two lists, chosen by whether its test ID is in
        /// AvailableTestIds; mCheckInvariants throws when that rule or the one-plan-per-test rule
        /// is broken.
        /// </summary>
        List<TestPlan> mAvailableTestPlans = new List<TestPlan>();
        List<TestPlan> mUnAvailableTestPlans = new List<TestPlan>();

        public bool SkipCompletedPermutations
        {
            get { return mSkipCompletedPermutations; }
            set
            {
                // Control.Invoke runs the update on the main window's thread and waits, so the
                // value is stored before the setter returns.
                if (mInvokeRequired())
                {
                    mMainWindow.Invoke(new VoidBoolDelegate(mInUiSetSkipCompletedPermutations), value);
                    return;
                }
                // There is no equality check, so SkipCompletedPermutationsChanged is raised on
                // every assignment, even of the same value.
                mInUiSetSkipCompletedPermutations(value);
            }
        }
        bool mSkipCompletedPermutations;

        [XmlIgnore] //Since it is derived from acquire settings and is therefore serialized in those objects.
        public CustomDeviceDescription SetUpGui
        {
            set
            {
                // Before Initialize has run with the capability enabled, the value is not even
                // stored, so the getter keeps returning the previous one.
                if (!mInitialized) return;

                mSetUpGui = value;

                // Cleared and refilled so that settings removed from the setup GUI also disappear
                // here.
                mAllTestPlanSettings.Clear();
                foreach (PermutationTerm term in mSetUpGui.TestPlanSettings)
                {
                    mAllTestPlanSettings.Add(term.Variable, term.Value);
                }

                // The product of value counts across all variables; for example two variables with
                // 3 and 2 values give 6 stored trials.
                ComplianceReporter.MaxTrialsToStoreDetails = MaxPermutations;
            }

            get { return mSetUpGui; }
        }

        public List<int> AvailableTestIds
        {
            get { return mAvailableTestIds; }
            set
            {
                mAvailableTestIds = value;
                // Reassigning the ID list moves plans between the two lists rather than discarding
                // them, so a test that becomes available again gets its old plan back.
                mShuffleAvailableAndHiddenPlans();
            }
        }

        void mShuffleAvailableAndHiddenPlans()
        {
            // Moves are gathered first and applied afterwards because changing a List while
            // enumerating it throws. Example: a plan for test 5 sits in the available list and the
            // new IDs omit 5, so it is collected here and then moved to the unavailable list.
            List<TestPlan> newUnAvailable = new List<TestPlan>();
            List<TestPlan> newAvailable = new List<TestPlan>();
            foreach (TestPlan oldAvailablePlan in mAvailableTestPlans)
            {
                if (!mAvailableTestIds.Contains(oldAvailablePlan.TestInfo.TestId))
                    newUnAvailable.Add(oldAvailablePlan);
            }
            foreach (TestPlan oldUnAvailablePlan in mUnAvailableTestPlans)
            {
                if (mAvailableTestIds.Contains(oldUnAvailablePlan.TestInfo.TestId))
                    newAvailable.Add(oldUnAvailablePlan);
            }
            foreach (TestPlan newUnAvailablePlan in newUnAvailable)
            {
                mAvailableTestPlans.Remove(newUnAvailablePlan);
                mUnAvailableTestPlans.Add(newUnAvailablePlan);
            }
            foreach (TestPlan newAvailablePlan in newAvailable)
            {
                mUnAvailableTestPlans.Remove(newAvailablePlan);
                mAvailableTestPlans.Add(newAvailablePlan);
            }
            // Throws if the move left the lists inconsistent with the new ID set.
            mCheckInvariants();
        }

        [XmlIgnore]
        public Form MainWindow { set { mMainWindow = value; } get { return mMainWindow; } }

        public int NumPermutationsToExecuteThisRun { get { return mNumPermutationsToExecuteThisRun; } }

        [XmlIgnore]
        public int CurrentPermutationNum { get { return mCurrentPermutationNum; } }

        /// <summary>
        /// True from construction until Initialize or the end of Load, and set again while Save
        /// serializes; exposed read-only through Serializing.
        /// </summary>
        private bool mSerializing = true;
        /// <summary>
        /// An instance field written through the public Version property, so it is stored in the
        /// XML and overwritten when Load deserializes.
        /// </summary>
        int PERSISTENCE_FORMAT = 1;
        public bool Serializing { get { return mSerializing; } }

        internal IEnumerable<TestInfo> AvailableTestPlanInfo
        {
            get
            {
                // Builds a new list on each read, from available plans only.
                var fullList = new List<TestInfo>();
                foreach (TestPlan plan in mAvailableTestPlans)
                    fullList.Add(plan.TestInfo);
                return fullList;
            }
        }

        internal PermutationVariableContainer EnabledPermutationVariables
        {
            get
            {
                // Built fresh on each read from the setup GUI's enabled settings, so SetUpGui must
                // have been assigned first.
                var enabledPermutationTerms = new PermutationVariableContainer();
                foreach (PermutationTerm term in mSetUpGui.EnabledTestPlanSettings)
                    enabledPermutationTerms.Add(term.Variable, term.Value);
                return enabledPermutationTerms;
            }
        }

        /// <summary>
        /// Recomputed from mAllTestPlanSettings on every read.
        /// </summary>
        int MaxPermutations { get { return mCalculateMaxPermutations(mAllTestPlanSettings); } }

        public int Version
        {
            get { return PERSISTENCE_FORMAT; }
            set { PERSISTENCE_FORMAT = value; }
        }

        public List<TestPlan> AvailableTestPlans
        {
            // Public get/set let XmlSerializer write and restore the list; assigning a list here
            // skips mCheckInvariants.
            get { return mAvailableTestPlans; }
            set { mAvailableTestPlans = value; }
        }

        public List<TestPlan> UnAvailableTestPlans
        {
            get { return mUnAvailableTestPlans; }
            set { mUnAvailableTestPlans = value; }
        }

        public bool CapabilityEnabled
        {
            get { return mCapabilityEnabled; }
            set
            {
                // Assigning false does nothing, so the flag can only ever go from false to true.
                if (value) mCapabilityEnabled = true; //Once this is set to true, we cannot go back.
            }
        }

        public bool TestPlanRunEnabled
        {
            get { return mTestPlanRunEnabled; }
            set
            {
                if (mRunning) return; //do not allow a user to change the run mode during a run.
                // Skipping equal values avoids re-raising TestPlanRunEnabledChanged and re-setting
                // every check box.
                if (mTestPlanRunEnabled == value) return;
                if (mInvokeRequired())
                {
                    mMainWindow.Invoke(new VoidBoolDelegate(mInUiSetTestPlanRunEnabled), value);
                    return;
                }
                mInUiSetTestPlanRunEnabled(value);
            }
        }
        bool mTestPlanRunEnabled;

        public bool ShowFwManageButton
        {
            get { return mShowFwManageButton; }
            set
            {
                mShowFwManageButton = value;
                // Only controls whose Tag text is "FW" are affected; registration does not apply
                // this flag, only this setter does.
                foreach (Button button in mManageTestPlanButtons)
                {
                    if (button.Tag != null && button.Tag.ToString() == "FW")
                        button.Visible = mShowFwManageButton;
                }
            }
        }
        /// <summary>
        /// The manage button defaults to visible while the FW check box flag below defaults to
        /// hidden.
        /// </summary>
        bool mShowFwManageButton = true;

        public bool ShowFWEnabledCheckbox
        {
            get { return mShowFWEnabledCheckbox; }
            set
            {
                mShowFWEnabledCheckbox = value;
                foreach (System.Windows.Forms.CheckBox checkbox in mEnableTestPlanRunCheckBoxes)
                {
                    if (checkbox.Tag != null && checkbox.Tag.ToString() == "FW")
                        checkbox.Visible = mShowFWEnabledCheckbox;
                }
            }
        }
        bool mShowFWEnabledCheckbox;

        public bool RunComplete { get { return mRunComplete; } }
        /// <summary>
        /// Raised while mInUiSetTestPlanRunEnabled sets Checked in code, so
        /// chkEnableTestPlans_CheckChanged does not toggle the flag a second time.
        /// </summary>
        bool mUpdatingCheckBoxes;
        bool mRunComplete;

        int mNumPermutationsToExecuteThisRun;

        public event EventHandler TestPlanRunEnabledChanged;

        public void RegisterButton(Button button)
        {
            // The button starts enabled only when plan runs are enabled; registering the same
            // button twice attaches the click handler twice.
            button.Text = "Manage Test Plans";
            button.Enabled = TestPlanRunEnabled;
            button.Click += btnManageTestPlans_Click;
            mManageTestPlanButtons.Add(button);
        }

        public void RegisterCheckBox(CheckBox checkBox)
        {
            // Checked is set before the handler is attached, so registering does not toggle the
            // flag.
            checkBox.Text = "Enable TestPlan Run";
            checkBox.Checked = TestPlanRunEnabled;
            checkBox.CheckedChanged += chkEnableTestPlans_CheckChanged;
            // Attaches a remote-help hint describing a boolean "TestPlanSettings" property to the
            // check box.
            var contextHelp = new RemoteHintFactory();
            contextHelp.AddProperty("TestPlanSettings");
            contextHelp.AddValueInfo("boolean");
            ContextHelpMgr.I.SetControlContextHelp(ContextHelpMgr.MAIN_GUI_TYPE_NAME, checkBox, "Enable automatic permutation management.", contextHelp.Make());
            mEnableTestPlanRunCheckBoxes.Add(checkBox);
        }

        public void DisconnectButton(Button button)
        {
            // Detaches the handler but leaves the button in the registered list;
            // ReplacingCustomDeviceDescription is what clears the list.
            button.Click -= btnManageTestPlans_Click;
        }

        public void DisconnectCheckBox(CheckBox checkBox)
        {
            checkBox.CheckedChanged -= chkEnableTestPlans_CheckChanged;
        }

        public PermutationPredicateContainer CreateTestPlan(List<PermutationTerm> requestedSettings, int testId)
        {
            // Any existing plan for this test is removed first, so a test never ends up with two
            // plans; that removal already happened and raised TestPlanChanged if the ID turns out
            // to be unknown below.
            RemoveTestPlan(testId);

            TestInfo testInfo = GetTestInfo(testId);
            // GetTestInfo returns a default-constructed TestInfo for an unknown ID, and a zero ID
            // is treated here as "no such test".
            if (testInfo.TestId == 0)
                throw new SystemException(@"Cannot create test plan for ID " + testId + @". No such test exists.");
            var plan = new TestPlan(testInfo);
            // Build receives a new list holding the requested terms rather than the caller's list
            // object itself.
            PermutationPredicateContainer containsPredicates = plan.Build(new List<PermutationTerm>(requestedSettings));
            // The new plan goes into whichever list matches the test's current availability,
            // keeping the invariant.
            if (mAvailableTestIds.Contains(plan.TestInfo.TestId))
                mAvailableTestPlans.Add(plan);
            else
                mUnAvailableTestPlans.Add(plan);
            mCheckInvariants();

            // Raised only after the invariant check passes, so handlers see consistent lists.
            if (TestPlanChanged != null)
                TestPlanChanged(this, new EventArgs());
            return containsPredicates;
        }

        void mCheckInvariants()
        {
            // Three checks: no available plan for an unavailable ID, no unavailable plan for an
            // available ID, and no ID repeated within or across the lists. Example: two plans for
            // test 7 in the available list fail the second check on the second plan.
            var currentAvailableIds = new Collection<int>();
            var currentUnAvailableIds = new Collection<int>();
            foreach (TestPlan plan in mAvailableTestPlans)
            {
                int id = plan.TestInfo.TestId;
                if (AvailableTestIds.Contains(id) == false)
                    throw new SystemException(@"Internal error: Test " + id +
                                              @"is not currently available but its test plan is.");
                if (currentAvailableIds.Contains(id))
                    throw new SystemException(@"Internal error: Test " + id + @"has multiple test plans.");
                currentAvailableIds.Add(id);
            }
            foreach (TestPlan plan in mUnAvailableTestPlans)
            {
                int id = plan.TestInfo.TestId;
                if (AvailableTestIds.Contains(id))
                    throw new SystemException(@"Internal error: Test " + id +
                                              @"is currently available but its test plan is not.");
                if (currentUnAvailableIds.Contains(id))
                    throw new SystemException(@"Internal error: Test " + id + @"has multiple test plans.");
                currentUnAvailableIds.Add(id);
            }
            foreach (int id in currentAvailableIds)
            {
                if (currentUnAvailableIds.Contains(id))
                    throw new SystemException(@"Test Plan " + id + @"is simultaneously available and unavailable.");
            }
        }

        public ICollection<PermutationTerm> GetTestPlan(int testId)
        {
            // Flattens the plan into one term per variable/value pair; a variable with values A
            // and B yields two terms. mTestPlanExists treats an empty result as no plan.
            var terms = new List<PermutationTerm>();
            TestPlan plan = mGetTestPlan(testId);
            foreach (PermutationVariable variable in plan.SettingsToPermute)
            {
                foreach (PermutationValue value in variable.Values)
                    terms.Add(new PermutationTerm(variable.Name, value.Name));
            }
            return terms;
        }

        public void RemoveTestPlan(int testId)
        {
            // Every plan with this ID is removed from both lists; an unknown ID changes nothing
            // but still raises TestPlanChanged.
            mRemoveTestPlan(mAvailableTestPlans, testId);
            mRemoveTestPlan(mUnAvailableTestPlans, testId);

            mCheckInvariants();

            if (TestPlanChanged != null)
                TestPlanChanged(this, new EventArgs());
        }

        static void mRemoveTestPlan(ICollection<TestPlan> testPlanContainer, int testId)
        {
            // Matches are collected first and removed afterwards, since removing during the
            // foreach would throw.
            var removable = new List<TestPlan>();
            foreach (TestPlan testPlan in testPlanContainer)
            {
                if (testId == testPlan.TestInfo.TestId)
                    removable.Add(testPlan);
            }
            foreach (TestPlan testPlan in removable)
                testPlanContainer.Remove(testPlan);
        }

        public void RemoveAllTestPlans()
        {
            // Clears both lists without raising TestPlanChanged.
            mAvailableTestPlans.Clear();
            mUnAvailableTestPlans.Clear();
        }

        public event EventHandler SkipCompletedPermutationsChanged;
        public event EventHandler TestPlanChanged;

        public void Initialize(List<TestInfo> allTestInfo, ComplianceReporter complianceReporter)
        {
            // Cleared on every call, whether or not the capability is enabled.
            mSerializing = false;
            if (CapabilityEnabled)
            {
                mAllTestInfo = allTestInfo;
                mComplianceReporter = complianceReporter;

                // The parent/child table is read from testmap.xml in the configuration directory
                // only when the capability is enabled; methods that consult the mapping rely on
                // this having happened.
                mTestParentChildMapping = (TestMapSet)RalroTra.Utils.GetObjectFromFile(typeof(TestMapSet), Settings.GetInstance().ConfigDir, "testmap.xml");

                mTestParentChildMapping.Initialize();

            }
            // Calling Initialize before CapabilityEnabled is set leaves the manager uninitialized,
            // and later SetUpGui assignments are then ignored.
            mInitialized = CapabilityEnabled;
        }

        public bool StartingRun(ref string errorMessage, List<int> testsToRun)
        {
            // Setting validation runs first in both modes, and a failure leaves mRunning
            // unchanged.
            bool validSettings = mValidateSettings(ref errorMessage);
            if (!validSettings)
                return false;

            if (TestPlanRunEnabled)
            {
                // Every test in the run needs a plan in the available list; one missing plan fails
                // the whole start with the message below.
                foreach (int testId in testsToRun)
                {
                    bool testPlanFound = false;
                    foreach (TestPlan testPlan in mAvailableTestPlans)
                    {
                        if (testPlan.TestInfo.TestId == testId)
                            testPlanFound = true;
                    }
                    if (!testPlanFound)
                        validSettings = false;
                }
                if (!validSettings)
                {
                    errorMessage =
"One or more required Test Plans are not defined. To resolve this problem:\r\nDefine the missing test plans\r\n-- OR --\r\nUncheck the 'Enable' TestPlan setting on the 'Run Tests' tab";
                    return false;
                }
                // Counting walks the whole permutation sequence, so StartingTrial has to be called
                // again before the real NextPermutation loop.
                mCalcNumPermutationsToExecuteThisRun(testsToRun);
            }
            else
            {
                // For each variable the first value whose config variable reads "1.0" is copied
                // into the variable's own config entry; for example variable X with values a and
                // b, where only b reads "1.0", sets X to b.
                foreach (var variable in mAllTestPlanSettings)
                {
                    foreach (var values in variable.Values)
                    {
                        if (Config.GetInstance().GetVariable(values.Name) == "1.0")
                        {
                            Config.GetInstance().SetVariable(variable.Name, values.Name);
                            break;
                        }
                    }
                }
            }
            // Cleared only on success; the early returns above leave both flags as they were.
            mRunComplete = false;
            mRunning = true;
            return true;
        }

        void mCalcNumPermutationsToExecuteThisRun(List<int> testsToRun)
        {
            // Counts only permutations that would run at least one test, so
            // SkipCompletedPermutations lowers the count when earlier trials already cover some
            // permutations.
            mNumPermutationsToExecuteThisRun = 0;
            StartingTrial();
            List<int> dummy;
            while (NextPermutation(testsToRun, out dummy))
            {
                if (dummy.Count > 0)
                    mNumPermutationsToExecuteThisRun++;
            }
        }

        public void StartingTrial()
        {
            // Rebuilt from the setup GUI's selected settings so each trial starts from the current
            // selection.
            mSelectedTestPlanSettings.Clear();
            foreach (PermutationTerm term in SetUpGui.SelectedTestPlanSettings)
            {
                mSelectedTestPlanSettings.Add(term.Variable, term.Value);
                mCurrentPermutationNum = 0;
            }

            // Lets the container prepare for a fresh pass before NextPermutation is called.
            mSelectedTestPlanSettings.OnStartingTrial();
        }

        public bool NextPermutation(List<int> suggestedTestIdsToRun, out List<int> actualTestIdsToRun)
        {
            actualTestIdsToRun = new List<int>();

            // With plan runs disabled this returns false at once and hands back an empty list,
            // without touching the run-complete flag.
            if (!mTestPlanRunEnabled)
                return false;

            // The return value reports whether another permutation exists, not whether any test
            // will run; true with an empty list means the permutation is skipped for every
            // suggested test.
            bool permutationAvailable = mSelectedTestPlanSettings.NextPermutation();
            if (permutationAvailable)
            {
                foreach (int testId in suggestedTestIdsToRun)
                {
                    // Unknown test IDs get the placeholder plan from mGetTestPlan.
                    if (mGetTestPlan(testId).IsCurrentPermuationValid(
                                mSelectedTestPlanSettings.GetCurrentPermutation()))
                    {
                        if (SkipCompletedPermutations)
                        {
                            // A test is dropped when a stored trial for it already contains the
                            // current permutation.
                            if (false == mHasTestCompletedCurrentPermutation(testId))
                                actualTestIdsToRun.Add(testId);
                        }
                        else
                        {
                            actualTestIdsToRun.Add(testId);
                        }
                    }
                }
            }
            if (actualTestIdsToRun.Count > 0)
                mCurrentPermutationNum++;

            // Marked complete once the container runs out of permutations.
            mRunComplete = !permutationAvailable;
            return permutationAvailable;
        }

        public List<int> SubstitutePermutationChildren(List<int> testIDs)
        {
            var substitutedTestIds = new List<int>();

            foreach (var testID in testIDs)
            {
                try
                {
                    // Each parent ID is swapped for its active child; a child ID of -1 drops the
                    // test. Example: [3, 4] where 4 maps to -1 yields just the child of 3.
                    var childId = mTestParentChildMapping.GetActiveChildId(testID);
                    if (childId != -1)
                        substitutedTestIds.Add(childId);
                }
                catch (ArgumentException)
                {
                    string permutationDescription;
                    if (TestPlanRunEnabled)
                        permutationDescription = mSelectedTestPlanSettings.GetCurrentPermutation().ToString();
                    else
                        permutationDescription = @"(See currently selected settings on the 'Set Up' tab)";

                    // The mapping's ArgumentException is rethrown with the test name and either
                    // the current permutation or a pointer to the setup tab, depending on the run
                    // mode.
                    throw new ArgumentException(@"This permutation is not available for test '" + GetTestInfo(testID).TestName + "':\r\n" + 
                        permutationDescription);
                }
            }

            return substitutedTestIds;
        }

        public void FinishRun()
        {
            // Clears the running flag so the run mode can be changed again, then refreshes
            // completion status for each available plan.
            mRunning = false;
            foreach (TestPlan plan in mAvailableTestPlans)
                mUpdateCompletionStatus(plan.TestInfo.TestId);
        }

        public int GetTestStatImageIndex(int testId)
        {
            // This is effectively GetTestStatImageIndex for a single test.
            if (testId == -1)
                return (int)TestStates.NOT_TESTED;

            var completionStatus = new PermutationCompletionStatus();

            if (TestPlanRunEnabled)
            {
                // In plan mode the status is rebuilt from reported trials before being read, so it
                // reflects the latest results.
                if (!mGetTestPlan(testId).Valid) return (int)TestStates.NOT_TESTED;
                mUpdateCompletionStatus(testId);
                completionStatus = mGetTestPlan(testId).GetCompletionStatus();
            }
            else
            {
                // No test plan run; see if the test has completed w/original permutations.
                try
                {
                    // Outside plan mode the status is judged on the active child, because reports
                    // carry child IDs.
                    testId = mTestParentChildMapping.GetActiveChildId(testId);
                }
                catch (ArgumentException)
                {
                    // A test with no active child for the current settings gets an image from an
                    // empty status.
                    return GetImageIndex(new PermutationCompletionStatus());
                }

                completionStatus.AllPermutationsRan = false;
                foreach (ReportedTest reportedTest in mComplianceReporter.ReportedTestsUnsorted)
                {
                    if (reportedTest.TestDescription.TestID == testId)
                    {
                        completionStatus.AnyPermutationRan = true;
                        // Outside plan mode a single matching report counts as complete; its
                        // stored trials only decide passed versus failed.
                        completionStatus.AllPermutationsRan = true;
                        foreach (ReportedTestTrial trial in
                            reportedTest.ReportedTestTrials.GetStoredTrialResults(MaxPermutations))
                        {
                            if (trial.SummaryPassed)
                                completionStatus.AnyPermutationPassed = true;
                            else
                                completionStatus.AnyPermutationFailed = true;
                        }
                    }
                }
            }
            return GetImageIndex(completionStatus);
        }

        public int GetGroupStateImageIndex(List<int> testIdsInGroup)
        {
            var completionStatus = new PermutationCompletionStatus();
            if (TestPlanRunEnabled)
            {
                // In plan mode a single test in the group without a plan makes the whole group
                // show as not tested.
                if (mAvailableTestPlans == null) return (int)TestStates.NOT_TESTED;
                foreach (var id in testIdsInGroup)
                {
                    if (!mTestPlanExists(id)) return (int)TestStates.NOT_TESTED;
                    mUpdateCompletionStatus(id);
                }
                foreach (TestPlan plan in mAvailableTestPlans)
                {
                    if(testIdsInGroup.Contains(plan.TestInfo.TestId))
                        completionStatus.Append(plan.GetCompletionStatus());
                }
            }
            else // no test plan run
            {
                // Parent IDs from the group that are known test infos; each one is crossed off by
                // its first report.
                var parentIdsToComplete = new List<int>();

                foreach (var testInfo in mAllTestInfo)
                {
                    if (testIdsInGroup.Contains(testInfo.TestId))
                        parentIdsToComplete.Add(testInfo.TestId);
                }
                foreach (var reportedTest in mComplianceReporter.ReportedTestsUnsorted)
                {
                    var parentId = mTestParentChildMapping.GetParentTestId(reportedTest.TestDescription.TestID);
                    if (parentIdsToComplete.Contains(parentId))
                    {
                        // Later reports for a parent already crossed off are ignored, so only the
                        // first report per parent counts toward pass/fail. Example: group [1, 2]
                        // with reports only for children of 1 leaves 2 in the list, so
                        // AllPermutationsRan is false.
                        parentIdsToComplete.Remove(mTestParentChildMapping.GetParentTestId(reportedTest.TestDescription.TestID));
                        completionStatus.AnyPermutationRan = true;
                        if (reportedTest.TrialSummary.Pass)
                            completionStatus.AnyPermutationPassed = true;
                        else
                            completionStatus.AnyPermutationFailed = true;
                    }
                }
                completionStatus.AllPermutationsRan = (parentIdsToComplete.Count == 0);
            }

            return GetImageIndex(completionStatus);
        }

        public string GetCurrentStatus()
        {
            string status = string.Empty;

            // Returns early when nothing is defined, so mAllTestInfo is not read in that case.
            if (mAvailableTestPlans.Count == 0)
            {
                status += "No test plans defined.\r\n";
                return status;
            }
            // Compares counts only, so it reports all plans as defined when there are as many
            // available plans as known tests.
            if (mAvailableTestPlans.Count == mAllTestInfo.Count)
            {
                status += "All test plans defined.\r\n";
            }
            else
            {
                status += "These test plans are defined:\r\n";
                foreach (TestPlan testPlan in mAvailableTestPlans)
                    status += "\t" + testPlan.TestInfo.TestName + "\r\n";
            }

            status += "\r\n";

            var summary = new PermutationVariableContainer();
            // Each plan adds the settings it still needs; an empty container means every
            // permutation of every available plan has run.
            foreach (TestPlan testPlan in mAvailableTestPlans)
                testPlan.GetSettingsRequiredForCompletion(summary);

            if (summary.Count == 0)
            {
                status += "All permutations for all test plans are complete.";
                return status;
            }

            status += "Remaining Permutations Summary (overall)\r\n" + summary + "\r\n";

            {
                // The braces only scope the accumulator strings.
                string perTestSummary = string.Empty;
                foreach (TestPlan testPlan in mAvailableTestPlans)
                    perTestSummary += testPlan.RemainingPermutationsSummary;
                status += "Remaining Permutations Summary (by test)\r\n" + perTestSummary + "\r\n";
            }
            {
                string detailedSummary = string.Empty;
                foreach (TestPlan testPlan in mAvailableTestPlans)
                    detailedSummary += testPlan.RemainingPermutationsDetails;
                status += "Remaining Permutations Details (by test)\r\n" + detailedSummary + "\r\n";
            }

            return status;
        }

        public void Save()
        {
            // Always writes to TestPlan.dat in the current project directory, overwriting any
            // earlier file.
            string path = Path.Combine(Settings.GetInstance().ProjectDir, STR_PERSISTENCE_FILENAME);
            TextWriter textWriter = new StreamWriter(path);
            try
            {
                // XmlSerializer writes only public read/write members, so private fields such as
                // the UI lists and the mapping are not saved.
                var serializer = new XmlSerializer(typeof(TestPlanMgr));
                mSerializing = true;
                serializer.Serialize(textWriter, this);
                mSerializing = false;
            }
            finally
            {
                // The writer is closed even if serialization throws.
                textWriter.Close();
            }
        }

        public void Load()
        {
            string path = Path.Combine(Settings.GetInstance().ProjectDir, STR_PERSISTENCE_FILENAME);
            TextReader reader = null;
            try
            {
                // Flagged as serializing on this instance while the file is read; the finally
                // block clears it.
                mSerializing = true;
                reader = new StreamReader(path);
                var deserializer = new XmlSerializer(typeof(TestPlanMgr));
                var deserializedObject = (TestPlanMgr)deserializer.Deserialize(reader);
                // The new object was created with the flag set to true, so it is cleared here.
                deserializedObject.mSerializing = false;
                // Only available plans get the post-load hook; unavailable ones are restored as
                // deserialized.
                foreach (TestPlan testPlan in deserializedObject.mAvailableTestPlans)
                    testPlan.OnProjectLoaded();

                // Event subscribers move to the new object so they keep receiving notifications
                // after the swap.
                deserializedObject.TestPlanRunEnabledChanged = TestPlanRunEnabledChanged;
                deserializedObject.SkipCompletedPermutationsChanged = SkipCompletedPermutationsChanged;

                // Disconnect the UI from the old singleton object and connect it to the new one.
                foreach (var checkbox in mEnableTestPlanRunCheckBoxes)
                {
                    // The handler is detached from the old object before RegisterCheckBox attaches
                    // the new one's, so each check box toggles only the new singleton.
                    checkbox.CheckedChanged -= chkEnableTestPlans_CheckChanged;
                    deserializedObject.RegisterCheckBox(checkbox);
                }
                foreach (var button in mManageTestPlanButtons)
                {
                    button.Click -= btnManageTestPlans_Click;
                    deserializedObject.RegisterButton(button);
                }

                // State that is not in the XML is carried over from the current instance, so
                // Initialize and SetUpGui do not need to run again.
                deserializedObject.mAllTestInfo = mAllTestInfo;
                deserializedObject.mAllTestPlanSettings = mAllTestPlanSettings;
                deserializedObject.mComplianceReporter = mComplianceReporter;
                deserializedObject.mMainWindow = mMainWindow;
                deserializedObject.mSetUpGui = mSetUpGui;
                deserializedObject.mTestParentChildMapping = mTestParentChildMapping;
                deserializedObject.mCapabilityEnabled = mCapabilityEnabled;
                deserializedObject.mInitialized = mInitialized;

                // Force both UI-linked and serialized variables to match.
                mInUiSetTestPlanRunEnabled(deserializedObject.mTestPlanRunEnabled);
                mInUiSetSkipCompletedPermutations(deserializedObject.mSkipCompletedPermutations);

                // Only reached when every step above succeeded; the caught exceptions below leave
                // the current singleton in place and unchanged.
                mInstance = deserializedObject;
            }
            catch(FileNotFoundException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (NullReferenceException)
            {
            }
            catch (SerializationException)
            {
            }
            finally
            {
                mSerializing = false;
                if (reader != null)
                    reader.Close();
            }
        }

        public void Reset()
        {
            // Goes through the public setters, so during a run the run-enabled flag is left
            // unchanged.
            TestPlanRunEnabled = false;
            SkipCompletedPermutations = false;
            // Clears only available plans, without raising TestPlanChanged.
            mAvailableTestPlans.Clear();
        }

        public void ReplacingCustomDeviceDescription()
        {
            // Detaches and forgets every registered control; new ones must be registered
            // afterwards.
            foreach (CheckBox checkbox in mEnableTestPlanRunCheckBoxes)
                DisconnectCheckBox(checkbox);
            mEnableTestPlanRunCheckBoxes.Clear();
            foreach (Button button in mManageTestPlanButtons)
                DisconnectButton(button);
            mManageTestPlanButtons.Clear();
        }

        /// <summary>
        /// Called by wrapper test to get the parent test ID from the mapping file.
        /// </summary>
        /// <param name="childId">The child ID from the test report.</param>
        /// <returns>The parent test ID or 0 if there is no valid parent test, ie. custom test.</returns>
        public int GetParentIdForChild(int childId)
        {
            // Reads the table loaded in Initialize; per its contract 0 marks a test with no
            // parent.
            return mTestParentChildMapping.GetParentTestId(childId);
        }

        /// <summary>
        /// Called by wrapper test to get a group of child test IDs from the mapping file.
        /// </summary>
        /// <param name="testID">The parent test ID.</param>
        /// <returns>A list of child test IDs.</returns>
        public List<int> GetChildTestIdsForParent(int testID)
        {
            return mTestParentChildMapping.GetChildTestIdsForParent(testID);
        }

        public bool WillChildIdExecuteThisRun(int childId)
        {
            // A child runs only if its parent's plan requires all of the child's terms and each of
            // those terms is among the selected settings loaded by the last StartingTrial.
            List<PermutationTerm> requiredTerms = mTestParentChildMapping.GetRequiredPermutationTermsForChild(childId);

            TestPlan parentPlan = mGetTestPlan(GetParentIdForChild(childId));
            if (!parentPlan.AreAllPermutationTermsRequired(requiredTerms))
                return false;
            foreach (PermutationTerm requiredTerm in requiredTerms)
            {
                if (!mIsTermSelectedOnSetUpTab(requiredTerm)) return false;
            }
            return true;
        }


        //////////////////////  Private methods below  /////////////////////////

        void mInUiSetSkipCompletedPermutations(bool enable)
        {
            // Always stores the value and raises the event, with no check against the previous
            // value.
            mSkipCompletedPermutations = enable;
            if (SkipCompletedPermutationsChanged != null)
                SkipCompletedPermutationsChanged(this, new EventArgs());
        }

        void mInUiSetTestPlanRunEnabled(bool enable)
        {
            mTestPlanRunEnabled = enable;
            // Enabling plan runs marks the run as not complete; disabling marks it complete.
            mRunComplete = !mTestPlanRunEnabled;
            // Setting Checked below fires CheckedChanged; the guard stops that handler from
            // toggling the flag back.
            mUpdatingCheckBoxes = true;
            foreach (CheckBox enabled in mEnableTestPlanRunCheckBoxes)
                enabled.Checked = mTestPlanRunEnabled;
            foreach (Button button in mManageTestPlanButtons)
                button.Enabled = mTestPlanRunEnabled;
            if (TestPlanRunEnabledChanged != null)
                TestPlanRunEnabledChanged(this, new EventArgs());
            // The guard is cleared only after TestPlanRunEnabledChanged handlers have run.
            mUpdatingCheckBoxes = false;
        }

        void chkEnableTestPlans_CheckChanged(object sender, EventArgs e)
        {
            // Toggles instead of reading the sender's state, which relies on the guard to ignore
            // changes made in code.
            if (!mUpdatingCheckBoxes)
                TestPlanRunEnabled = !TestPlanRunEnabled;
        }

        bool mTestPlanExists(int testId)
        {
            // An empty term list, including the placeholder plan's, counts as no plan.
            return (GetTestPlan(testId).Count > 0);
        }

        void mResetTestPlans()
        {
            // Resets each available plan and restores the default text on registered buttons.
            foreach (TestPlan testPlan in mAvailableTestPlans)
                testPlan.Reset();

            foreach (Button button in mManageTestPlanButtons)
                button.Text = @"Manage Test Plans";
        }

        static int mCalculateMaxPermutations(PermutationVariableContainer permutationVariableContainer)
        {
            // An empty container gives 1; variables with 2, 3 and 4 values give 24.
            int maxPermutations = 1;
            foreach (PermutationVariable container in permutationVariableContainer)
                maxPermutations *= container.Values.Count;
            return maxPermutations;
        }

        TestPlan mGetTestPlan(int testId)
        {
            // Both lists are searched and a second match throws. When nothing matches, a plan
            // built on a default TestInfo is returned, so callers never receive null.
            TestPlan testPlan = null;
            foreach (TestPlan available in mAvailableTestPlans)
            {
                if (available.TestInfo.TestId == testId)
                {
                    if (testPlan != null)
                        throw new SystemException(@"Internal Error: More than one test plan found for test " + available.TestInfo.TestId);
                    testPlan = available;
                }
            } 
            foreach (TestPlan unAvailable in mUnAvailableTestPlans)
            {
                if (unAvailable.TestInfo.TestId == testId)
                {
                    if (testPlan != null)
                        throw new SystemException(@"Internal Error: More than one test plan found for test " + unAvailable.TestInfo.TestId);
                    testPlan = unAvailable;
                }
            }

            return testPlan != null ? testPlan : new TestPlan(new TestInfo());
        }

        void btnManageTestPlans_Click(object sender, EventArgs e)
        {
            // The dialog offers only tests whose IDs are currently available, and opens modally
            // with the main window as owner.
            var availableTestInfo = new List<TestInfo>();
            foreach (TestInfo testInfo in mAllTestInfo)
            {
                if (mAvailableTestIds.Contains(testInfo.TestId))
                    availableTestInfo.Add(testInfo);
            }

            var manageTestPlansDlg = new ManageTestPlansDlg(availableTestInfo)
            {
                StartPosition = FormStartPosition.CenterParent
            };
            manageTestPlansDlg.ShowDialog(mMainWindow);
        }

        // Returns true when successful
        bool mValidateSettings(ref string errorMessage)
        {
            // In plan mode every term used by any available plan must be enabled on the setup tab;
            // each missing term is listed once.
            if (mTestPlanRunEnabled)
            {
                var notFoundTestPlanSettings = new List<PermutationTerm>();
                foreach (var availableTestPlan in mAvailableTestPlans)
                {
                    foreach (var permutationVariable in availableTestPlan.SettingsToPermute)
                    {
                        foreach (var value in permutationVariable.Values)
                        {
                            var term = new PermutationTerm(permutationVariable.Name, value.Name);
                            bool exists = false;
                            foreach (var setting in mSetUpGui.EnabledTestPlanSettings)
                            {
                                if (setting.Equals(term))
                                {
                                    exists = true;
                                    break;
                                }
                            }
                            if (!exists)
                            {
                                bool duplicate = false;
                                foreach (PermutationTerm notFound in notFoundTestPlanSettings)
                                {
                                    if (notFound.Equals(term))
                                        duplicate = true;
                                }
                                if (!duplicate)
                                    notFoundTestPlanSettings.Add(term);
                            }
                        }
                    }
                }


                if (notFoundTestPlanSettings.Count > 0)
                {
                    errorMessage = "The following TestPlan Settings are required by one or more existing Test Plans but are disabled on the 'Set Up' tab:\n";
                    foreach (PermutationTerm missingSetting in notFoundTestPlanSettings)
                        errorMessage += @"- " + missingSetting + "\n";
                    return false;
                }
            }
            else // not using test plans
            {
                // Outside plan mode each variable may have at most one value reading "1.0"; none
                // selected still passes.
                foreach (var variable in mAllTestPlanSettings)
                {
                    bool foundOne = false;
                    foreach (var values in variable.Values)
                    {
                        if (Config.GetInstance().GetVariable(values.Name) == "1.0")
                        {
                            if (foundOne)
                            {
                                var format =
"You must select one and only one TestPlan '{0}' setting on the 'Set Up' tab. \n\nTo run with multiple settings simultaneously, perform a TestPlan run (see 'Run Tests' tab)";
                                errorMessage = string.Format(format, variable.Name);
                                return false;
                            }
                            foundOne = true;
                        }
                    }
                }
            }

            return true;
        }

        bool mHasTestCompletedCurrentPermutation(int testId)
        {
            // Each stored trial of a report whose parent matches this test is rebuilt into a
            // permutation from its actual descriptor/value pairs and tested for containing the
            // current one. Example: a trial with A=1 and B=2 contains a current permutation of
            // A=1.
            Permutation currentPermutation = mSelectedTestPlanSettings.GetCurrentPermutation();
            foreach (ReportedTest reportedTest in mComplianceReporter.ReportedTestsUnsorted)
            {
                int parentTestId = mTestParentChildMapping.GetParentTestId(reportedTest.TestDescription.TestID);

                if (parentTestId == testId)
                {

                    foreach (ReportedTestTrial trial in
                        reportedTest.ReportedTestTrials.GetStoredTrialResults(MaxPermutations))
                    {
                        Permutation trialPermutation = new Permutation();
                        foreach (ReportedTestTrialItem item in trial.ReportedTestTrialItems)
                            trialPermutation.Add(new PermutationTerm(item.ActualDescriptor, item.ActualValue));
                        if (trialPermutation.Contains(currentPermutation))
                            return true;
                    }
                }
            }
            return false;
        }

        void mUpdateCompletionStatus(int testId) // if testId is not found, no changes are made.
        {
            // An empty available list makes this a no-op; otherwise the matching plan's status is
            // reset and every stored trial mapped to it is replayed.
            if (mAvailableTestPlans.Count == 0) return;
            foreach (TestPlan plan in mAvailableTestPlans)
            {
                if (plan.TestInfo.TestId == testId)
                    plan.ResetCompletionStatus();
            }

            foreach (ReportedTest reportedTest in mComplianceReporter.ReportedTestsUnsorted)
            {
                foreach (ReportedTestTrial trial in
                    reportedTest.ReportedTestTrials.GetStoredTrialResults(MaxPermutations))
                {
                    // Reports carry child IDs, so each is mapped to its parent before matching.
                    int parentTestId = mTestParentChildMapping.GetParentTestId(reportedTest.TestDescription.TestID);

                    if (parentTestId == testId)
                        mGetTestPlan(parentTestId).UpdateCompletionStatus(trial.SummaryPassed, trial.ReportedTestTrialItems);
                }
            }
        }

        static int GetImageIndex(PermutationCompletionStatus completionStatus)
        {
            // Never ran gives not tested; all ran gives the all-passed, all-failed or mixed-done
            // state; otherwise one of the partial states. Example: some ran, none failed, some
            // passed gives GROUP_SOME_PASSED.
            if (!completionStatus.AnyPermutationRan) return (int)TestStates.NOT_TESTED;
            if (completionStatus.AllPermutationsRan)
            {
                if (completionStatus.AnyPermutationPassed)
                {
                    if (completionStatus.AnyPermutationFailed)
                        return (int)TestStates.GROUP_SOME_PASSED_SOME_FAILED_DONE;
                    return (int)TestStates.GROUP_ALL_PASSED;
                }
                return (int)TestStates.GROUP_ALL_FAILED;
            }
            if (completionStatus.AnyPermutationPassed)
            {
                if (completionStatus.AnyPermutationFailed)
                    return (int)TestStates.GROUP_SOME_PASSED_SOME_FAILED;
                return (int)TestStates.GROUP_SOME_PASSED;
            }
            return (int)TestStates.GROUP_SOME_FAILED;
        }

        TestInfo GetTestInfo(int testId)
        {
            // An unknown ID yields a default-constructed TestInfo, which CreateTestPlan checks for
            // an ID of 0.
            foreach (TestInfo testInfo in mAllTestInfo)
            {
                if (testInfo.TestId == testId)
                    return testInfo;
            }
            return new TestInfo();
        }

        bool mInvokeRequired()
        {
            // With no main window set, the setters run directly on the caller's thread.
            return mMainWindow != null && mMainWindow.InvokeRequired;
        }

        /// <summary>
        /// Delegate types matching the CreateTestPlan and GetTestPlan signatures.
        /// </summary>
        public delegate PermutationPredicateContainer CreateTestPlanDelegate(List<PermutationTerm> l, int i);
        public delegate ICollection<PermutationTerm> GetTestPlanDelegate(int i);

        bool mIsTermSelectedOnSetUpTab(PermutationTerm term)
        {
            // Reads the selection captured by the last StartingTrial, not the setup tab's live
            // state.
            foreach (var selectedSetting in mSelectedTestPlanSettings)
            {
                if (selectedSetting.Name.Equals(term.Variable))
                {
                    foreach (var value in selectedSetting.Values)
                    {
                        if (value.Name.Equals(term.Value)) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Used by the setters to marshal their bool updates through Control.Invoke.
        /// </summary>
        private delegate void VoidBoolDelegate(bool b);

        /// <summary>
        /// Values are cast to int and returned as image indices; members without an explicit value
        /// take the previous value plus one.
        /// </summary>
        private enum TestStates
        {
            NOT_TESTED = 9,
            GROUP_TESTING_UNKNOWN,
            GROUP_ALL_FAILED = 20,
            GROUP_ALL_PASSED,
            GROUP_SOME_FAILED,
            GROUP_SOME_PASSED,
            GROUP_SOME_PASSED_SOME_FAILED = 51,
            GROUP_SOME_PASSED_SOME_FAILED_DONE = 25,
        }

        /// <summary>
        /// For the TestMgr to retrieve the parent/child relation
        /// </summary>
        /// <param name="parentID">The parent of the child relation desired</param>
        /// <returns>The active child ID.</returns>
        public int GetActiveChildIdForParent(int parentID)
        {
            // In plan mode there is no single active child, so -1 is returned; otherwise the
            // mapping decides from the current settings.
            if (TestPlanRunEnabled)
            {
                return -1;
            }
            else
            {
                int childId = mTestParentChildMapping.GetActiveChildId(parentID);
                return childId;
            }
        }
    }
}
