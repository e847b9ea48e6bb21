/*
 * Keeps test limit sets for a limits dialog and for judging compliance results. Three layers of
 * state are involved. Static state holds the official sets, found by scanning LimitSetDir once for
 * valid .lim files, plus the active set and a cache of each test's own limits. Each instance holds
 * one editable set and tells its registered LimitView about changes through mChanged. GetLimitSet
 * deserializes a file and validates it: app name, leading zeros, ComplianceLimits rules and
 * matching units. On any failure it shows a message and returns a fresh TestLimitSet, so callers
 * check IsValid. ActivateLimitSet and the compatibility checks share the test-list limit cache,
 * which needs TestInfoProvider to be set first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using ZenriVio.Forms;
using Agilent.Infiniium.AppFW.Basics;
using RalroTra;
using TestStepLib;
using TestStepLib.Objects;
using TestStepLib.Steps;

namespace ZenriVio
{
    // The model will hold all test limit sets and expose a singular 'active' limit
    // set for the dialog to operate on.  Any changes to the 'active' limit set will notify
    // the observer (the limits dialog) of changes to model elements so those changes
    // can be shown in the display.  Maybe there are some special dialog-related methods here
    // that should actually be in the dialog class.  As an example, integer-place-holder methods
    // and some other transforms are here but could probably go into the dialog class. 
    public class LimitModel
    {
        public static readonly string ACTIVE_LIMITSET_STANDARD_FILENAME = "compliance.lim";
        private readonly string mAction;
        /// <summary>
        /// Null until OfficialLimitSets is first read. It is then built once and never rebuilt, so
        /// .lim files added to the directory later are not seen by this process.
        /// </summary>
        private static List<OfficialLimitSetInfo> mOfficialLimitSets;
        private readonly IWin32Window mParentForm;
        private static List<String> sDisplayableOfficialLimitSets = new List<string>();
        private static TestList sTestInfoProvider;
        private static TestLimitSet sActiveLimitSet;
        // Each test's limits from the test list (of its last compliance step), kept while limit sets replace them.
        private static readonly Dictionary<ComplianceStep, TestLimit> sTestListLimits = new Dictionary<ComplianceStep, TestLimit>();

        private LimitView mDialog;
        private string mLimitSetFullPath;
        /// <summary>
        /// Replaced as a whole by LoadLimitSet. Edits either replace one element of its TestLimits
        /// array or assign a new array.
        /// </summary>
        private TestLimitSet mLimitSet = new TestLimitSet();
        /// <summary>
        /// Set by UpdateTestLimit, SplitTestLimit and CombineTestLimits. Cleared only when SaveAs
        /// serializes successfully. Read by IsOkToDiscard.
        /// </summary>
        private bool mUnsavedChangesExist;

        /// <summary>
        /// action is passed on as the Action of ChooseLimitSetDialog; parent becomes the owner
        /// window of that dialog and of nothing else here.
        /// </summary>
        public LimitModel(string action, IWin32Window parent)
        {
            mAction = action;
            mParentForm = parent;
        }

        // Flag that the Edit button/menu-item is only visible when there is at least
        // one useful limit set to edit.
        public static bool UserDefinedLimitsEnabled
        {
            // Reading this triggers the one-time directory scan if it has not happened yet.
            get { return OfficialLimitSetNames.Count > 0; }
        }

        public static List<string> OfficialLimitSetNames
        {
            // Builds a new list on each call, in the order Directory.GetFiles returned the files.
            get
            {
                var result = new List<string>();
                foreach(OfficialLimitSetInfo setInfo in OfficialLimitSets)
                {
                    result.Add(setInfo.Name);
                }
                return result;
            }
        }

        public string LimitSetName
        {
            get { return mLimitSet.Name; }
        }

        public TestLimitSet LimitSet
        {
            get { return mLimitSet; }
        }

        public static List<string> DisplayableOfficialLimitSetNames
        {
            get { return sDisplayableOfficialLimitSets; }
            // The setter swaps the shared static list; every caller then reads the same list
            // object.
            set { sDisplayableOfficialLimitSets = value; }
        }

        public string LimitSetFullPath
        {
            get { return mLimitSetFullPath; }
        }

        /// <summary>
        /// Must be set before GetTestNameIdDescr, LoadLimitSet, GetLimitSet and the compatibility
        /// checks, which use it without a null check. Only ActivateLimitSet and mTestListLimit
        /// handle a null value.
        /// </summary>
        public static TestList TestInfoProvider
        {
            get { return sTestInfoProvider; }
            set { sTestInfoProvider = value; }
        }
        
        // Private because private to this instance would not make sense with static property definition.
        // Also, initial name/path assignment (any instance) is just informational.  AND we don't want
        // derived classes overwriting some global that other places are using to refer to default abs-results limits.!
        // 
        // Will check directory for any .lim files v. just returning known names.  This seems better than hard-coded list,
        // but also implies an assumption that the domain is named the same as the limit-set's embedded app/domain name.
        private static List<OfficialLimitSetInfo> OfficialLimitSets
        {
            get
            {
                // The lazy fill happens on first read from any caller, static or instance.
                if (mOfficialLimitSets == null)
                {
                    mPopulateOfficialLimitsList();
                }
                return mOfficialLimitSets;
            }
        }


        /// <summary>
        /// The active limit set, whose limits the compliance steps judge against; null until one is activated.
        /// </summary>
        public static TestLimitSet ActiveLimitSet
        {
            get { return sActiveLimitSet; }
        }

        /// <summary>
        /// Makes a limit set the active one: the tests of the test list that it names are judged by its
        /// limits from now on (they are copied into each test's last compliance step), the others by their
        /// limits from the test list, and Settings.LimitSetName names it.
        /// </summary>
        public static void ActivateLimitSet(TestLimitSet limitSet)
        {
            if (TestInfoProvider != null)
            {
                // This restore pass runs first so that limits written by a previously active set
                // do not linger on tests the new set leaves out. It also ensures mTestListLimit
                // snapshots each step before the next loop overwrites it. Example: set A overwrote
                // test 5; activating set B, which does not name 5, puts test 5's cached test-list
                // limits back.
                foreach (Test test in TestInfoProvider.Tests)
                {
                    TestLimit own = mTestListLimit(test.Header.ID);
                    if (own != null)
                    {
                        test.GetLastComplianceStep().PassLimits = own.PassLimits.CopyFrom();
                        test.GetLastComplianceStep().PrecisionLevel = own.PrecisionLevel;
                    }
                }
                // Only limits with OverwriteLimits are written. Ids that are unknown to the test
                // list, or whose test has no compliance step, are skipped. If an id appears in two
                // limits, the later limit's values remain.
                foreach (TestLimit limit in limitSet.TestLimits)
                {
                    foreach (int testId in limit.TestIDs)
                    {
                        Test test = TestInfoProvider.GetTest(testId);
                        ComplianceStep step = (test == null) ? null : test.GetLastComplianceStep();
                        if (step != null && limit.OverwriteLimits)
                        {
                            step.PassLimits = limit.PassLimits.CopyFrom();
                            step.PrecisionLevel = limit.PrecisionLevel;
                        }
                    }
                }
            }
            // When TestInfoProvider is null, no step is touched and only the active reference and
            // Settings.LimitSetName change.
            sActiveLimitSet = limitSet;
            Settings.LimitSetName = limitSet.Name;
        }

        public void RegisterObserver(LimitView observer)
        {
            mDialog = observer;
        }

        /// <summary>
        /// Returns false if the user cancels (empty path) or if the chosen file yields an invalid
        /// set. Returns true after the dialog has been told to refresh fully, which needs
        /// RegisterObserver to have been called.
        /// </summary>
        public bool LoadLimitSet()
        {
            string fullPath = GetLimitSetFullPathFromUser();
            if (string.IsNullOrEmpty(fullPath))
            {
                return false;
            }
            // mLimitSet is replaced before the validity check, so after a false return the model
            // holds the rejected set.
            mLimitSet = GetLimitSet(fullPath);
            if (!mLimitSet.IsValid)
            {
                return false;
            }
            mUpdateLimitSet(mLimitSet);
            // For a set whose name exactly matches an official one, callers see the marker text
            // "Official" instead of the real file path.
            mLimitSetFullPath = IsOfficial(LimitSetName) ? "Official" : fullPath;

            mChanged(UpdateType.Full);
            return true;
        }

        public string GetOfficialLimitSetFullPath(string name)
        {
            // The name match ignores case, unlike IsOfficial and IsOkayToSave; "ABC" finds an
            // official set named "abc". The first match wins, and no match throws
            // ArgumentException.
            foreach(var pair in OfficialLimitSets)
            {
                if (pair.Name.ToLower() == name.ToLower())
                {
                    return pair.FullPath;
                }
            }

            throw new ArgumentException("The requested official limit set does not exist: '" + name + "'");
        }

        public string GetLimitSetFullPathFromUser()
        {
            var dlg = new ChooseLimitSetDialog(this);
            dlg.Action = mAction;
            dlg.StartPosition = FormStartPosition.CenterParent;

            // The dialog is modal; LoadLimitSet treats a null or empty LimitFileFullPath as a
            // cancel.
            dlg.ShowDialog(mParentForm);
            return dlg.LimitFileFullPath;
        }

        public void UpdateTestLimit(TestLimit modifiedTestLimit)
        {
            // Matches on the ID text and replaces only the first match. If nothing matches, the
            // method returns without notifying the dialog or marking changes.
            for (int limit = 0; limit < mLimitSet.TestLimits.Length; limit++)
            {
                TestLimit source = mLimitSet.TestLimits[limit];
                if (source.ID == modifiedTestLimit.ID)
                {
                    mLimitSet.TestLimits[limit] = modifiedTestLimit;
                    mChanged(UpdateType.SingleLimit);
                    mUnsavedChangesExist = true;
                    return;
                }
            }
        }

        public static List<int> GetTestIdsOfIncompatibleResults(List<TestIdLimitsPair> testIdsAndLimits,TestLimitSet testLimitSet)
        {
            // An empty input gives an empty list. An id is added once for each incompatible pair,
            // so repeated pairs give repeated ids.
            var incompatibleIds = new List<int>();

            if(testIdsAndLimits.Count == 0)
            {
                return incompatibleIds;
            }

            bool areResultsCompatible;
            foreach(TestIdLimitsPair t in testIdsAndLimits)
            {
                areResultsCompatible = mIsResultCompatibleWithLimitSet(t.TestId, t.Limits, testLimitSet);
                if(!areResultsCompatible)
                {
                    incompatibleIds.Add(t.TestId);
                }
            }
            return incompatibleIds;
        }

        public static bool AreResultsCompatibleWithLimitSet(List<TestIdLimitsPair> testIdsAndLimits,TestLimitSet testLimits)
        {
            // An empty input list counts as compatible.
            List<int> returnedIncompatibleTestIDs = GetTestIdsOfIncompatibleResults(testIdsAndLimits, testLimits);
            return returnedIncompatibleTestIDs.Count == 0;
        }

        public void SaveAs(string fullPath)
        {
            // A null or empty path does nothing. When the directory is missing, the user must
            // confirm creating it; Cancel returns without writing anything.
            if (string.IsNullOrEmpty(fullPath))
            {
                return;
            }

            string directory = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(directory))
            {
                DialogResult result = UserMsg.Ask("The requested directory does not exist:\n" + directory +
                                                 "\n\nCreate it?", "Create directory?",
                                                 MessageBoxButtons.OKCancel,
                                                 MessageBoxDefaultButton.Button2);
                if (result == DialogResult.OK)
                {
                    Directory.CreateDirectory(directory);
                }
                else
                {
                    return;
                }
            }

            // StreamWriter replaces an existing file. The writer is closed even if serialization
            // throws; in that case the exception propagates and neither the unsaved flag nor
            // mLimitSetFullPath changes. The name clash check in IsOkayToSave is not run here.
            TextWriter writer = new StreamWriter(fullPath);
            try
            {
                var serializer = new XmlSerializer(typeof(TestLimitSet));
                serializer.Serialize(writer, mLimitSet);
                mUnsavedChangesExist = false;
            }
            finally
            {
                writer.Close();
            }

            mLimitSetFullPath = fullPath;
        }

        public bool IsOkToDiscard()
        {
            // The user is asked only when there are unsaved edits; Cancel (the default button)
            // keeps them.
            if (mUnsavedChangesExist)
            {
                DialogResult result = UserMsg.Ask("Discard unsaved changes?", "Unsaved changes",
                                                 MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button2);
                return (result == DialogResult.OK);
            }

            return true;
        }

        /// <summary>
        /// errorMsg is written only when the method returns false. The name compare is
        /// case-sensitive.
        /// </summary>
        public bool IsOkayToSave(ref string errorMsg)
        {
            foreach (var infoItem in OfficialLimitSets)
            {
                if (infoItem.Name == LimitSet.Name)
                {
                    errorMsg = "An official limit set already has the name '" +
                               LimitSet.Name + "'.\n\nPlease enter a different name and retry 'Save'";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Exact, case-sensitive name match; the first read also triggers the directory scan.
        /// </summary>
        public static bool IsOfficial(string limitSetName)
        {
            foreach (var infoItem in OfficialLimitSets)
            {
                if (infoItem.Name == limitSetName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Any load or validation problem is also shown to the user as a message box by
        /// GetLimitSet.
        /// </summary>
        public static bool ValidateFile(string fullPath)
        {
            TestLimitSet result = GetLimitSet(fullPath);
            return result.IsValid;
        }

        public TestNameIdDescr GetTestNameIdDescr(int testId)
        {
            // A linear scan over the test list. An unknown id gives empty name and description
            // with ID 0.
            foreach (var test in TestInfoProvider.Tests)
            {
                if (test.Header.ID == testId)
                {
                    return new TestNameIdDescr(test.Header.Name, test.Header.ID, test.Header.Description);
                }
            }
            return new TestNameIdDescr(string.Empty, 0, string.Empty);
        }

        private static void mPopulateOfficialLimitsList()
        {
            // The empty list is assigned first, so the OfficialLimitSets read inside the loop
            // returns this list instead of scanning again. A missing directory leaves it empty for
            // the rest of the process. Each invalid file shows its own error message during the
            // scan.
            mOfficialLimitSets = new List<OfficialLimitSetInfo>();
            string limitSetDir = Settings.GetInstance().LimitSetDir;
            if (!Directory.Exists(limitSetDir))
            {
                return;
            }

            string[] fileNames = Directory.GetFiles(limitSetDir, "*.lim");
            foreach (string fullPath in fileNames)
            {
                TestLimitSet limitSet = GetLimitSet(fullPath);
                if (limitSet.IsValid)
                {
                    OfficialLimitSets.Add(new OfficialLimitSetInfo(limitSet.Name, fullPath));
                }
            }
        }

        // The limits of a test from the test list, as a limit of that test; null when it has no judged compliance step.
        private static TestLimit mTestListLimit(int testId)
        {
            Test test = (TestInfoProvider == null) ? null : TestInfoProvider.GetTest(testId);
            ComplianceStep step = (test == null) ? null : test.GetLastComplianceStep();
            if (step == null || step.PassLimits == null)
            {
                return null;
            }
            TestLimit limit;
            // The cache is keyed by the step object. The first call for a step snapshots its
            // current limits, and later calls return that snapshot even after ActivateLimitSet has
            // overwritten the step, which is how the restore pass gets the original limits back.
            if (!sTestListLimits.TryGetValue(step, out limit))
            {
                limit = new TestLimit();
                limit.ID = testId.ToString();
                limit.PassLimits = step.PassLimits.CopyFrom();
                limit.PrecisionLevel = step.PrecisionLevel;
                sTestListLimits[step] = limit;
            }
            return limit;
        }

        private static bool mIsResultCompatibleWithLimitSet(int testId, ComplianceLimits result, TestLimitSet limitSet)
        {
            TestLimit named = limitSet.GetTestLimit(testId);
            // If the set does not cover the test, or covers it without OverwriteLimits, the stored
            // result is compared against the test-list limits instead of the set.
            if (!named.CoversId(testId) || !named.OverwriteLimits)
            {
                // A test that the set does not name is judged by its limits from the test list.
                TestLimit own = mTestListLimit(testId);
                TestLimitSet ownSet = new TestLimitSet();
                // A test with no judged compliance step gives an empty set, so the loop below
                // checks nothing and the result counts as compatible.
                ownSet.TestLimits = (own == null) ? new TestLimit[0] : new[] { own };
                limitSet = ownSet;
            }
            // Every limit naming the id must match; the first mismatch in type or any value
            // returns false.
            foreach (TestLimit testLimit in limitSet.TestLimits)
            {
                if (!testLimit.TestIDs.Contains(testId))
                {
                    continue;
                }
                // The limits type must match exactly before any values are compared; a Min-only
                // result against a range limit is incompatible.
                if (testLimit.PassLimits.Type != result.Type)
                {
                    return false;
                }

                if (result.IsMinType())
                {
                    if (!mValidateBeforeComparing("min", testLimit, testId, result))
                    {
                        return false;
                    }

                    double limitSetMin = double.Parse(testLimit.PassLimits.Min);
                    // Units come from the limit's first test id; mValidateLimitSet rejects limits
                    // whose ids have differing units, so the first id stands for all.
                    string units = sTestInfoProvider.GetUnits(testLimit.TestIDs[0]);
                    // Only the stored result's text goes through Utils.UnformatSci with the units;
                    // the limit set's text is parsed directly with double.Parse. The two numbers
                    // are then compared with Utils.AreEqual, not with ==.
                    string convertedMin = Utils.UnformatSci(result.Min,units);
                    double existingMin = double.Parse(convertedMin);
                    if (!Utils.AreEqual(limitSetMin, existingMin))
                    {
                        return false;
                    }
                }

                if (result.IsMaxType())
                {
                    if (!mValidateBeforeComparing("max", testLimit, testId, result))
                    {
                        return false;
                    }

                    double limitSetMax = double.Parse(testLimit.PassLimits.Max);
                    string units = sTestInfoProvider.GetUnits(testLimit.TestIDs[0]);
                    string convertedMax = Utils.UnformatSci(result.Max,units);
                    double existingMax = double.Parse(convertedMax);
                    if (!Utils.AreEqual(limitSetMax, existingMax))
                    {
                        return false;
                    }
                }

                if(result.NominalValueRequired())
                {
                    if (!mValidateBeforeComparing("nominal", testLimit, testId, result))
                    {
                        return false;
                    }
                    // The nominal value gets no unit conversion on either side before comparing.
                    double limitSetNominal = double.Parse(testLimit.PassLimits.Nominal);
                    double existingNominal = double.Parse(result.Nominal);
                    //The RemoteAppFW may add trailing zero's to double values. We need to strip that off before
                    //    doing a numerical comparison.
                    if (!Utils.AreEqual(limitSetNominal, existingNominal))
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Chooses the field pair by a case-insensitive name. An unknown name returns false without
        /// a message. Both values present returns true. Otherwise a warning lists each missing
        /// side; for example, limit Min "1" with result Min "" reports only the existing result.
        /// </summary>
        private static bool mValidateBeforeComparing(string minOrMax,TestLimit testLimit, int testId, ComplianceLimits result)
        {
            string limitToCompare;
            string testResultToCompare;

            if(minOrMax.ToLower() == "min")
            {
                limitToCompare = testLimit.PassLimits.Min;
                testResultToCompare = result.Min;
            }else if(minOrMax.ToLower() == "max")
            {
                limitToCompare = testLimit.PassLimits.Max;
                testResultToCompare = result.Max;
            }else if(minOrMax.ToLower() == "nominal")
            {
                limitToCompare = testLimit.PassLimits.Nominal;
                testResultToCompare = result.Nominal;
            }
            else
            {
                return false;
            }

            bool invalidLimitToCompare = string.IsNullOrEmpty(limitToCompare);
            bool invalidTestResultToCompare = string.IsNullOrEmpty(testResultToCompare);

            if (!invalidLimitToCompare && !invalidTestResultToCompare)
            {
                return true;
            }
            string failureMsg = string.Empty;
            if (invalidLimitToCompare)
            {
                failureMsg += "The limit set being evaluated has a null " + minOrMax + " value for test ID " +
                              testLimit.TestIDs[0] + "\n";
            }

            if (invalidTestResultToCompare)
            {
                failureMsg += "An existing result has a null " + minOrMax +
                               " value for test ID " + testId;
            }
            UserMsg.Tell("Data comparison error. For limits type '" + result.Type + "', " + minOrMax +
                         " values should be valid.\n\nFound:\n" + failureMsg, UserMsg.EMsgType.Warning);
            return false;
        }

        private void mUpdateLimitSet(TestLimitSet testLimitSet)
        {
            // Refreshes display data from the current test list. Names and descriptions are
            // updated only for single-test limits, units for every limit. Ids not found in the
            // test list are skipped, and a FormatException in one limit skips only the rest of
            // that limit.
            foreach (TestLimit limit in testLimitSet.TestLimits)
            {
                try
                {
                    Test newestTest = TestInfoProvider.GetTest(limit.TestIDs[0]);
                    if (newestTest != null)
                    {

                        // for now, we'll only update testName and Descriptions for single test limits
                        // multi test limits are user defined and don't need updated at this point.
                        if (!limit.IsMultiTestLimit)
                        {
                            limit.SingleTestName = newestTest.Header.Name;
                            limit.SingleTestDescription = newestTest.Header.Description;
                        }
                        limit.Units = newestTest.GetLastComplianceStep().Units;

                        // prettify precision level for earlier revs of limits
                        if (!limit.PrecisionLevel.Contains("E"))
                        {
                            try
                            {
                                var precLevel = Int32.Parse(limit.PrecisionLevel);
                                limit.PrecisionLevel = mConvertNumericPrecisionLevel(precLevel);
                            }
                            catch (FormatException)
                            {
                                // just leave it...don't care
                            }
                        }
                    }
                }
                catch (FormatException )
                {
                    // Do thing...don't care now.
                }
            }
        }

        //    E.g.: 10000 -> 1e+04; Returns the prettified name of a precision 
        private static string mConvertNumericPrecisionLevel(int precisionLevel)
        {
            // The cast truncates the logarithm: 10000 gives 4, 500 gives 2 (log10 is 2.69), 1
            // gives 0.
            int exponent = (int)(Math.Log10(precisionLevel));
            string result = Utils.GetStandardPrecisionText(exponent);
            return result;
        }

        private void mChanged(UpdateType updateType)
        {
            // mDialog is set only by RegisterObserver; calling any editing method before that
            // fails here.
            mDialog.UpdateFromModel(updateType);
        }

        public static TestLimitSet GetLimitSet(string fullPath)
        {
            // Each of the three failures (missing file, deserialization error, validation error)
            // shows its own message and returns a fresh TestLimitSet, which callers test with
            // IsValid.
            if (!File.Exists(fullPath))
            {
                UserMsg.Tell("The file does not exist:\n" + fullPath, UserMsg.EMsgType.Error);
                return new TestLimitSet();
            }

            TestLimitSet testLimitSet = null;
            try
            {
                    testLimitSet = (TestLimitSet) Utils.GetObjectFromFile(typeof (TestLimitSet), fullPath);
            }
            catch (Exception ex)
            {
                UserMsg.Tell("The requested limit set failed to load:\n" + fullPath + "\n\nReason: " + ex.Message,
                             UserMsg.EMsgType.Error);
                return new TestLimitSet();
            }

            try
            {
                string errorMsg = string.Empty;
                // Validation also changes the loaded limits in place, adding leading zeros, so the
                // returned set already holds the normalized text. errorMsg is discarded; the text
                // reaches the user through the exception message.
                mValidateLimitSet(testLimitSet, ref errorMsg);
            }
            catch(Exception ex)
            {
                UserMsg.Tell("The requested limit set is invalid:\n" + fullPath + "\n\nReason: " + ex.Message,
                             UserMsg.EMsgType.Error);
                return new TestLimitSet();
            }

            return testLimitSet;
        }
        
        private static void mValidateLimitSet(TestLimitSet result, ref string errorMsg)
        {
            //  While there are other RunConfig checks this code skips, I think this is the most pertinent
            //  for now.  
            mValidateLimitSetAppName(result.AppName, ref errorMsg);

            List<string> brokenTestLimitsByUnits = new List<string>();
            foreach (TestLimit restoredTestLimit in result.TestLimits)
            {
                try
                {
                    //  NOTE: throws exception if min/max values cannot be properly converted to floating point numbers.
                    restoredTestLimit.PassLimits.Min = mEnsureHasLeadingZero(restoredTestLimit.PassLimits.Min);
                    restoredTestLimit.PassLimits.Max = mEnsureHasLeadingZero(restoredTestLimit.PassLimits.Max);
                    restoredTestLimit.PassLimits.Nominal = mEnsureHasLeadingZero(restoredTestLimit.PassLimits.Nominal);
                    // A FormatException from normalizing or from ValidateTestLimit is thrown again
                    // with the name and id of the first test in the limit, so the message points
                    // to the offending entry.
                    ComplianceLimits.ValidateTestLimit(restoredTestLimit);

                }
                catch (FormatException ex)
                {
                    Test badTest = sTestInfoProvider.GetTest(restoredTestLimit.TestIDs[0]);
                    string testName = (badTest == null) ? string.Empty : badTest.Header.Name;
                    string msg = "The file contains a bad limit for Test:\n\tName: " + testName + "\n\tID: "
                                 + restoredTestLimit.TestIDs[0] + ":\n" + ex.Message;
                    throw new FormatException(msg);
                }

                // Units are gathered from each id known to the test list; unknown ids are skipped.
                // If unitsSet ends up with more than one entry, for example ids 3 and 4 in
                // different units, the limit's ID is recorded.
                var unitsSet = new Set();
                foreach (int id in restoredTestLimit.TestIDs)
                {
                    Test test = sTestInfoProvider.GetTest(id);
                    if (test == null)
                    {
                        continue;
                    }
                    var units = test.GetLastComplianceStep().Units;
                    unitsSet.Add(units);
                }
                if (unitsSet.Count > 1)
                {
                    brokenTestLimitsByUnits.Add(restoredTestLimit.ID);
                }
            }
            // All limits with mixed units are gathered first and reported in one exception, one ID
            // per line.
            if (brokenTestLimitsByUnits.Count > 0)
            {
                errorMsg = "The following TestLimits group testIDs which have different units:\n";
                foreach (string testLimitName in brokenTestLimitsByUnits)
                {
                    errorMsg += testLimitName + "\n";
                }
                throw new FormatException(errorMsg);
            }

        }

        private static void mValidateLimitSetAppName(string limitSetAppName, ref string errorMsg)
        {
            // The limit set's app name must equal the long app name or one of the compatible
            // names, ignoring case; otherwise errorMsg is set and a FormatException is thrown.
            string appName = Settings.GetInstance().LongAppName;
            if (string.Compare(limitSetAppName,appName,true) == 0)
            {
                return;
            }

            string[] compatibleAppNames = new List<string>(Settings.GetInstance().GetCompatibleLongAppNames()).ToArray();
            foreach (string name in compatibleAppNames)
            {
                if (string.Compare(limitSetAppName, name, true) == 0)
                {
                    return;
                }
            }
            errorMsg = "The limit set was created for an incompatible application:\n" + limitSetAppName + "\n\nPlease select another and retry.";
            throw new FormatException(errorMsg);
        }
        
        private static string mEnsureHasLeadingZero(string value)
        {
            // Null or empty text is returned as it is. Examples: ".5" becomes "0.5", "-.5" becomes
            // "-0.5" (the minus sign is dropped and "-0" put in front), and "1.5" is unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            string result = value;
            //get rid of weird place holders for step-min, step-max
            if (result.StartsWith("."))
            {
                result = "0" + value;
            }
            else if (result.StartsWith("-."))
            {
                result = "-0" + value.Substring(1, value.Length - 1);
            }
            return result;
        }

        //    Returns true: if minString and maxString are valid entries. 
        //                  minString and maxString will take up all the allowed characters for a double precision number   
        public bool AreLimitsValid(string minString, string maxString, string nominalString, TestLimit selectedTestLimit,
                                          ref string errorMessage)
        {
            // min and max default to the extremes of double, so a limit type without that side
            // never fails the range checks below. errorMessage is written only when the method
            // returns false.
            double nominal = Double.NaN;            

            double min = Double.MinValue;
            if (selectedTestLimit.PassLimits.IsMinType())
            {
                //Parse values on textbox entry 
                try
                {
                    // Double.Parse follows the current culture, so the accepted decimal separator
                    // depends on the machine's settings.
                    min = Double.Parse(minString);
                }
                catch (FormatException)
                {
                    errorMessage =
                        "Min entry '" + minString + "' is not a valid floating point specification.";
                    return false;
                }
                try
                {
                    if (min < 1e-24)
                    {
                        // The nominal is checked against min only when min is below 1e-24, the
                        // type is not a range, and a nominal was entered. Example: min "-1" with
                        // nominal "-2" fails.
                        if ( ! selectedTestLimit.PassLimits.IsRangeType() && !string.IsNullOrEmpty(nominalString))
                        {
                            nominal = Double.Parse(nominalString);
                            if (nominal < min)
                            {
                                errorMessage =
                                    "Nominal entry '" + nominalString + "' is less than the specified min.";
                                return false;
                            }
                        }
                    }
                }
                catch (FormatException)
                {
                    errorMessage =
                        "Nominal entry '" + nominalString + "' is not a valid floating point specification.";
                    return false;
                }
            }

            double max = Double.MaxValue;
            if (selectedTestLimit.PassLimits.IsMaxType())
            {
                try
                {
                    max = Double.Parse(maxString);
                }
                catch (FormatException)
                {
                    errorMessage =
                        "Max entry '" + maxString + "' is not a valid floating point specification.";
                    return false;
                }
                try
                {
                    if (max < 1e-24)
                    {
                        // Same rule for max: with max below 1e-24 and a nominal entered for a
                        // non-range type, a nominal above max fails.
                        if (!selectedTestLimit.PassLimits.IsRangeType() && !string.IsNullOrEmpty(nominalString))
                        {
                            nominal = Double.Parse(nominalString);
                            if (nominal > max)
                            {
                                errorMessage =
                                    "Nominal entry '" + nominalString + "' is greather than than the specified max.";
                                return false;
                            }
                        }
                    }
                }
                catch (FormatException)
                {
                    errorMessage =
                        "Nominal entry '" + nominalString + "' is not a valid floating point specification.";
                    return false;
                }
            }

            // Non-range types are done once their individual entries have parsed.
            if (!selectedTestLimit.PassLimits.IsRangeType())
            {
                return true;
            }

            //  Check for Range Limits. Assumes that the values are already valid at this point.
            if (min > max)
            {
                errorMessage = "Min is larger than Max.";
                return false;
            }

            // Values closer than 1e-24 count as equal. A range of 2 to 2 is rejected when
            // exclusive and accepted when inclusive.
            if (!selectedTestLimit.PassLimits.IsInclusive() &&
                Math.Abs(max - min) < 1e-24)
            {
                errorMessage = "Values are equal for a non-inclusive range.";
                return false;
            }

            return true;
        }


        //    Splits/Divides the selected test limit into two new test limits, associated with the test ids.
        public void SplitTestLimit(TestLimit selectedTestLimit, string[] testNames,
                                          string[] testDescriptions, string[] splitTestIds)
        {           
            // Needs at least two entries in each array; only index 0 and 1 are used, and each new
            // limit is a copy of the selected one with the new ids, name and description.
            TestLimit firstTestLimit = mCreateTestLimit(selectedTestLimit, splitTestIds[0], testNames[0],
                                                       testDescriptions[0]);
            TestLimit secondTestLimit = mCreateTestLimit(selectedTestLimit, splitTestIds[1], testNames[1],
                                                        testDescriptions[1]);

            var newLimitSetArray = new List<TestLimit>(mLimitSet.TestLimits);
            TestLimit foundLimit = null;

            // The search does not stop at the first match, so if two limits share the name the
            // last one is replaced.
            foreach(TestLimit limit in newLimitSetArray)
            {
                if(limit.Name == selectedTestLimit.Name)
                {
                    foundLimit = limit;
                }
            }
            if(foundLimit == null)
            {
                UserMsg.Tell("Unable to split test limit.",UserMsg.EMsgType.Warning);
                return;
            }

            // The two new limits are appended at the end, so the split pair moves from the
            // original position to the end of the array.
            newLimitSetArray.Remove(foundLimit);
            newLimitSetArray.Add(firstTestLimit);
            newLimitSetArray.Add(secondTestLimit);

            mLimitSet.TestLimits = newLimitSetArray.ToArray();
            mUnsavedChangesExist = true;

            mChanged(LimitModel.UpdateType.Full);
        }

        //    Given a source, copy it with new name and test ids.
        private static TestLimit mCreateTestLimit(TestLimit selectedTestLimit, string testIds, string testName, string testDescription)
        {
            // testIds is one text value; CombineTestLimits passes several ids joined with commas.
            TestLimit newTestLimit = selectedTestLimit.CopyFrom();
            newTestLimit.UpdateInfo(testIds, testName, testDescription);
            return newTestLimit;
        }

        public void CombineTestLimits(List<TestLimit> testLimitsToCombine, TestLimit baseTestLimit,string newTestLimitName,string newTestLimitDescription)
        {
            //Create testLimit with all test ids associated with the selected Test Limits
            string newTestLimitIDs = string.Empty;
            // Joins the ID text of each chosen limit; for example, IDs "3" and "4,5" give "3,4,5".
            foreach (TestLimit limit in testLimitsToCombine)
            {
                newTestLimitIDs += limit.ID + ",";
            }
            //Remove trailing comma
            newTestLimitIDs = newTestLimitIDs.TrimEnd(new[] { ',' });

            TestLimit newTestLimit = mCreateTestLimit(baseTestLimit, newTestLimitIDs, newTestLimitName,
                                                            newTestLimitDescription);

            if (newTestLimit == null)
            {
                UserMsg.Tell("Unable to combine test limit.", UserMsg.EMsgType.Warning);
                return;
            }

            //    Switch out the old selection for the new one
            var combineLimitsList = new List<TestLimit>();
            // Only chosen limits still present in the current set count; with fewer than two
            // found, the set is left unchanged.
            foreach (TestLimit limit in mLimitSet.TestLimits)
            {
                if (testLimitsToCombine.Contains(limit))
                {
                    combineLimitsList.Add(limit);
                }
            }

            if (combineLimitsList.Count < 2)
            {
                UserMsg.Tell("Unable to combine test limit.", UserMsg.EMsgType.Warning);
                return;
            }

            var newLimitSetArray = new List<TestLimit>(mLimitSet.TestLimits);

            foreach (TestLimit limit in combineLimitsList)
            {
                newLimitSetArray.Remove(limit);
            }

            // The combined limit is appended at the end, after the chosen limits are removed.
            newLimitSetArray.Add(newTestLimit);

            mLimitSet.TestLimits = newLimitSetArray.ToArray();
            mUnsavedChangesExist = true;

            mChanged(LimitModel.UpdateType.Full);
        }

        /// <summary>
        /// SingleLimit is sent after one limit is replaced; Full is sent after a load, split or
        /// combine.
        /// </summary>
        public enum UpdateType
        {
            SingleLimit,
            Full
        }
    }   
}
