/*
 * Keeps a log of raw result lines, grouped into trials that each open with a separator line, and
 * mirrors it to a text file in PersistenceDirectory. During a run, callers go OnTrialStarted, then
 * for each test OnTestStarted, AddRawEntry and OnTestEnded, then OnTrialEnded or OnRunEnded. Lines
 * wait in the test and trial buffers and reach the main list only when a trial ends and its parsed
 * results pass the validity check. Queries and removals rebuild per-trial lists of CoreResultInfo
 * from the raw lines on every call, and removals write the rebuilt lines back through the
 * RawEntries setter, which rewrites the file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Forms;
using RalroTra.Utilities;
using RalroTra;

namespace TestStepLib.Objects
{
    public class CoreResultsManager
    {
        private string mPersistenceDirectory;

        public string PersistenceDirectory
        {
            set { mPersistenceDirectory = value; }
            get { return mPersistenceDirectory; }
        }
        
        /// <summary>
        /// Lines for the test in progress; OnTestEnded moves them into the trial buffer below.
        /// </summary>
        protected readonly List<string> mNewTestRawEntries = new List<string>();
        /// <summary>
        /// Lines for the trial in progress, separator first; OnTrialEnded moves them into
        /// RawEntries.
        /// </summary>
        protected readonly List<string> mNewTrialRawEntries = new List<string>();
        

        /// <summary>
        /// Any line starting with this text counts as a trial separator, so a result line beginning
        /// with it would be taken as one.
        /// </summary>
        private const string NEW_TRIAL_LINE_PREFIX = "===== Trial Started";
        private const string RAW_RESULTS_FILE_NAME = "RawResults.txt";

        #region Public Properties

        public ReadOnlyCollection<string> RawResults { get { return RawEntries.AsReadOnly(); } }

        public bool HaveResults { get { return RawEntries.Count > 0; } }

        /// <summary>
        /// PersistenceDirectory must be set before any load, persist or sync check, because
        /// Path.Combine throws ArgumentNullException on a null directory.
        /// </summary>
        private string PersistenceFullPath
        {
            get { return Path.Combine(PersistenceDirectory, RAW_RESULTS_FILE_NAME); }
        }

        #endregion

        #region Copies

        /// <summary>
        /// Splits RawEntries into one list of parsed results per trial, using separator lines as
        /// boundaries. The first line is dropped unchecked, since the log is taken to open with a
        /// separator. Example: [Sep1, a, b, Sep2, c] gives two lists, parsed from [a, b] and [c].
        /// An empty log gives one empty list, not zero.
        /// </summary>
        public List<List<CoreResultInfo>> AllCoreResultsCopy
        {
            get
            {
                List<List<CoreResultInfo>> allInfo = new List<List<CoreResultInfo>>();

                List<string> tmpRawEntries = new List<string>();
                bool skipFirstLineOfFile = true;
                foreach (string sLine in RawEntries)
                {
                    if (skipFirstLineOfFile == true)
                    {
                        skipFirstLineOfFile = false;
                    }
                    else if (IsTrialSeparatorLine(sLine) == true)
                    {
                        List<CoreResultInfo> oneTrialsInfo = GenerateCoreTrialInfoFromRawEntries(tmpRawEntries);
                        allInfo.Add(oneTrialsInfo);

                        tmpRawEntries.Clear();
                    }
                    else
                    {
                        tmpRawEntries.Add(sLine);
                    }
                }

                // The lines after the last separator form the final trial, so this runs even when
                // no separator follows them.
                List<CoreResultInfo> lastInfo = GenerateCoreTrialInfoFromRawEntries(tmpRawEntries);
                allInfo.Add(lastInfo);

                return allInfo;
            }
        }

        /// <summary>
        /// Separators in file order; the i-th one heads the i-th list of AllCoreResultsCopy.
        /// </summary>
        private List<string> AllTrialSeparatorsCopy
        {
            get
            {
                List<string> copy = new List<string>();
                foreach (string entry in RawEntries)
                {
                    if (IsTrialSeparatorLine(entry) == true)
                    {
                        copy.Add(entry);
                    }
                }
                return copy;
            }
        }

        #endregion

        #region Read/Write Raw Entries to/from File

        private List<string> mRawEntries = new List<string>();

        /// <summary>
        /// The getter hands out the live list, so AddRange through it changes the log without
        /// touching the file; only assigning a new list calls PersistToFile.
        /// </summary>
        private List<string> RawEntries
        {
            get 
            {
                return mRawEntries;
            }
            set
            {
                mRawEntries = value;
                PersistToFile();
            }
        }

        #endregion

        /// <summary>
        /// Checks the log in three passes: each non-separator line must pass ValidateRawEntry, the
        /// lines must parse into trials, and the trials must match the separators one to one, none
        /// of them empty. Failures surface as SystemException with the cause attached.
        /// </summary>
        public void Validate()
        {
            try
            {
                foreach (string entry in RawEntries)
                {
                    if (IsTrialSeparatorLine(entry) == false)
                    {
                        CoreResultRawEntry.ValidateRawEntry(entry);
                    }
                }
            }
            catch(Exception oInt)
            {
                throw new SystemException("Invalid raw result entry found.", oInt);
            }

            List<List<CoreResultInfo>> coreResults;
            try
            {
                coreResults = AllCoreResultsCopy;
            }
            catch(Exception oInt)
            {
                throw new SystemException("Unable to translate raw entries into core results.", oInt);
            }

            // A log that does not open with a separator gets its first line consumed anyway, which
            // can leave the group count different from the separator count.
            if (AllTrialSeparatorsCopy.Count != coreResults.Count)
            {
                throw new SystemException("Different number of trial separators and core results.");
            }
            foreach (string sep in AllTrialSeparatorsCopy)
            {
                if (string.IsNullOrEmpty(sep))
                {
                    throw new SystemException("An empty trial separator exists.");
                }
            }
            // Catches a separator with no results after it.
            foreach (List<CoreResultInfo> results in coreResults)
            {
                if (results.Count <= 0)
                {
                    throw new SystemException("An empty trial exists.");
                }
            }
        }

        #region Public Methods for Modifying Info

        /// <summary>
        /// Starts a fresh trial buffer, dropping lines from any trial that was never ended, and
        /// puts the separator first so OnTrialEnded can skip it by position.
        /// </summary>
        public void OnTrialStarted()
        {
            mNewTrialRawEntries.Clear();

            // DateTime.Now is formatted with the current culture; IsTrialSeparatorLine only looks
            // at the prefix.
            string trialSeparatorLine = NEW_TRIAL_LINE_PREFIX + " " + DateTime.Now;
            mNewTrialRawEntries.Add(trialSeparatorLine);
        }

        public void OnTestStarted()
        {
            mNewTestRawEntries.Clear();
        }

        /// <summary>
        /// Builds one raw line for the test in progress; it is kept only if OnTestEnded and then
        /// OnTrialEnded follow.
        /// </summary>
        public void AddRawEntry(int testID, long trialNum, int itemId, string value)
        {
            CoreResultRawEntry rawEntry = new CoreResultRawEntry(testID, trialNum, itemId, value);
            mNewTestRawEntries.Add(rawEntry.ToString());
        }

        public void OnTestEnded()
        {
            // move test results into the run so that the run will be
            // the atomic element added to the log.  This is important
            // to keep children tests intact with their parents
            mNewTrialRawEntries.AddRange(mNewTestRawEntries);
            mNewTestRawEntries.Clear();
        }

        public void OnTrialEnded()
        {
            // A trial holding only its separator still passes here, and that lone separator is
            // appended.
            if (mNewTrialRawEntries.Count > 0)
            {
                // only process the trial if there's something in it
                // skip the separator line
                List<string> oneTrialsWorthOfRawResults = mNewTrialRawEntries.GetRange(1, mNewTrialRawEntries.Count - 1);
                // Parsing and validation run before anything is appended, so a malformed or
                // invalid trial throws, leaves RawEntries unchanged and stays buffered.
                List<CoreResultInfo> newTrialCoreResults = GenerateCoreTrialInfoFromRawEntries(oneTrialsWorthOfRawResults);
                mValidateCoreInfo(newTrialCoreResults);

                // This appends through the getter, so the file is not rewritten here; the disk
                // copy catches up on PersistToFile or the next assignment to RawEntries.
                RawEntries.AddRange(mNewTrialRawEntries);
                mNewTrialRawEntries.Clear();
            }
        }

        /// <summary>
        /// Lets the end of the run close a trial whose OnTrialEnded never came, as long as it still
        /// has buffered lines.
        /// </summary>
        public void OnRunEnded()
        {
            if (mNewTrialRawEntries.Count > 0)
            {
                // trial wasn't properly ended, but should end it if we have useful data in it
                OnTrialEnded();
            }
        }

        private static void mValidateCoreInfo(IEnumerable<CoreResultInfo> newTrialCoreResults)
        {
            foreach (CoreResultInfo info in newTrialCoreResults)
            {
                if (info.IsValid == false)
                {
                    throw new SystemException("Core result logging failed for: " + info);
                }
            }
        }

        #endregion


        #region Replace Raw Info

        /// <summary>
        /// Rebuilds the raw log from edited trial lists by pairing the i-th separator with
        /// newCoreResults[i], so newCoreResults needs at least as many lists as there are
        /// separators. A trial left empty is dropped together with its separator. The assignment at
        /// the end persists the result.
        /// </summary>
        private void mReplaceRawEntries(IList<List<CoreResultInfo>> newCoreResults)
        {
            List<string> result = new List<string>();
            for (int i = 0; i < AllTrialSeparatorsCopy.Count; i++)
            {
                String sep = AllTrialSeparatorsCopy[i];
                List<CoreResultInfo> coreInfo = newCoreResults[i];
                if (coreInfo.Count > 0)
                {
                    result.Add(sep);
                    foreach (CoreResultInfo info in coreInfo)
                    {
                        List<string> rawInfo = info.ToRawEntries();
                        foreach (string entry in rawInfo)
                        {
                            result.Add(entry);
                        }
                    }
                }
            }
            RawEntries = result;
        }

        public void RemoveAllResultsForTestID(int testIdToRemove)
        {
            List<int> idsToRemove = new List<int>(new int[] { testIdToRemove });
            RemoveAllResultsForTestIds(idsToRemove);
        }

        /// <summary>
        /// Keeps every result whose TestId is not listed, with trial numbers unchanged; a trial
        /// that loses all its results disappears along with its separator. An empty log is left as
        /// it is.
        /// </summary>
        public void RemoveAllResultsForTestIds(List<int> testIdsToRemove)
        {
            if (HaveResults == false)
            {
                return;
            }

            List<List<CoreResultInfo>> newResults = new List<List<CoreResultInfo>>();
            foreach (List<CoreResultInfo> oneTrialsInfo in AllCoreResultsCopy)
            {
                List<CoreResultInfo> oneTrialResultSegment = new List<CoreResultInfo>();
                foreach (CoreResultInfo info in oneTrialsInfo)
                {
                    if (!testIdsToRemove.Contains(info.TestId))
                    {
                        oneTrialResultSegment.Add(info);
                    }
                }
                newResults.Add(oneTrialResultSegment);
            }

            mReplaceRawEntries(newResults);
        }

        public void RemoveTrialForTestID(int testIDToModify, long zeroBasedTrialNumToDelete)
        {
            List<TestIdTrialNumPair> toRemove = new List<TestIdTrialNumPair>();
            toRemove.Add(new TestIdTrialNumPair(testIDToModify, zeroBasedTrialNumToDelete));

            RemoveTestIdTrials(toRemove);
        }

        /// <summary>
        /// Applies the pairs one at a time to the output of the previous removal, so each later
        /// pair sees renumbered trials. Example: removing trial 1 and then trial 2 of test 5 from
        /// trials 0 to 3 deletes the original 1, renumbers 2 and 3 to 1 and 2, then deletes the
        /// original 3.
        /// </summary>
        public void RemoveTestIdTrials(List<TestIdTrialNumPair> testTrialsToRemove)
        {
            if (HaveResults == false)
            {
                return;
            }

            List<List<CoreResultInfo>> newResults = AllCoreResultsCopy;
            foreach (TestIdTrialNumPair pair in testTrialsToRemove)
            {
                // remove an entire test/trial out of a new modified list of core results
                newResults = mRemoveTestTrialFromRawEntries(newResults, pair.TestId, pair.TrialNumZeroBased);
            }

            mReplaceRawEntries(newResults);
        }

        /// <summary>
        /// Drops the given test's results that carry the given trial number and shifts that test's
        /// later results down by one; other tests keep their numbers. The shift goes by position.
        /// Example: test 5 with trials 0, 1 and 2, deleting 1, leaves 0 and 1 (formerly 2). The
        /// CoreResultInfo objects from the input are changed in place.
        /// </summary>
        private static List<List<CoreResultInfo>> mRemoveTestTrialFromRawEntries(IEnumerable<List<CoreResultInfo>> allCoreResults, int testIDToFind, long zeroBasedTrialNumToDelete)
        {
            List<List<CoreResultInfo>> finalResults = new List<List<CoreResultInfo>>();
            // Set at the first match and never reset, so later results of this test are renumbered
            // even when they sit in later trial lists.
            bool removeTrialInfo = false;
            foreach (List<CoreResultInfo> list in allCoreResults)
            {
                List<CoreResultInfo> trialResults = new List<CoreResultInfo>();
                foreach (CoreResultInfo info in list)
                {
                    if (info.TestId == testIDToFind)
                    {
                        if (info.TrialNumZeroBased == zeroBasedTrialNumToDelete)
                        {
                            // delete this item
                            removeTrialInfo = true;
                        }
                        else
                        {
                            if (removeTrialInfo)
                            {
                                // remove this test's trial number, all subsequent
                                // trial numbers must be modified (even though others
                                // are kept with their trial numbers completely intact)
                                info.TrialNumZeroBased -= 1;
                            }
                            trialResults.Add(info);
                        }
                    }
                    else
                    {
                        trialResults.Add(info);
                    }
                }
                finalResults.Add(trialResults);
            }
            return finalResults;
        }

        #endregion

        #region Query Raw Info

        /// <summary>
        /// Gathers the test's results across all trials in log order; the list is empty for an
        /// empty log or an unknown ID.
        /// </summary>
        public List<CoreResultInfo> GetResultsForTestIdCopy(int testIDToFind)
        {
            List<CoreResultInfo> copy = new List<CoreResultInfo>();

            if (HaveResults == false)
                return copy;

            foreach (List<CoreResultInfo> oneTrialsInfo in AllCoreResultsCopy)
            {
                foreach (CoreResultInfo info in oneTrialsInfo)
                {
                    if (info.TestId == testIDToFind)
                        copy.Add(info);
                }
            }

            return copy;
        }

        public bool IsTrialSeparatorLine(string line)
        {
            return line.StartsWith(NEW_TRIAL_LINE_PREFIX);
        }

        /// <summary>
        /// Returns the whole trial list, including every test's results, for the first trial that
        /// holds the given test and trial number, or an empty list if none does.
        /// </summary>
        public List<CoreResultInfo> GetCoincidentRawTrialInfo(int testIdToMatch, long trialNumToMatch)
        {
            List<CoreResultInfo> value = new List<CoreResultInfo>();

            if (HaveResults == false)
                return value;

            foreach (List<CoreResultInfo> oneTrialsInfo in AllCoreResultsCopy)
            {
                if (mDoesCoreResultExistInTrial(oneTrialsInfo, testIdToMatch, trialNumToMatch))
                    return oneTrialsInfo;
            }

            return value;
        }

        public ResultStat CalculateStatsForItemId(int testIdToAccumulate, int itemIdToAccumulate, string tag, string description, string units)
        {
            return CalculateStatsForItemId(testIdToAccumulate, itemIdToAccumulate, tag, description, units, true);
        }

        public ResultStat CalculateStatsForItemId(int testIdToAccumulate, int itemIdToAccumulate, string tag, string description, string units, bool accumulateStatistics)
        {
            ResultStat stat = new ResultStat();

            if (!HaveResults)
            {
                return stat;
            }

            // A non-empty tag builds a labelled stat; otherwise the default stat gets only the
            // units, and description goes unused.
            if (!string.IsNullOrEmpty(tag))
            {
                stat = new ResultStat(tag, description, units);
            }
            else
            {
                stat.SetUnits(units);
            }

            foreach(List<CoreResultInfo> oneTrialsInfo in AllCoreResultsCopy)
            {
                foreach (CoreResultInfo info in oneTrialsInfo)
                {
                    if (info.TestId == testIdToAccumulate)
                    {
                        string val = info.GetItem(itemIdToAccumulate);

                        try
                        {
                            // if accumulateStatistics is false, pretend the values are 0, but keep
                            // everything else normal
                            double stp = accumulateStatistics ? Double.Parse(val) : 0;

                            stat.AddStat(stp);
                        }
                        catch(FormatException fe)
                        {
                            // A value that fails Double.Parse is reported to the user as a warning
                            // and left out, and the loop moves on to the next result.
                            string message = "Cannot calculate stats for test ID=" 
                                + info.TestId + " 0-based trial num=" 
                                + info.TrialNumZeroBased + "\n\nReason: " + fe.Message;
                            UserMsg.Tell(message, UserMsg.EMsgType.Warning);
                        }
                    }
                }
            }

            return stat;
        }

        /// <summary>
        /// There is no empty-log guard here; an empty log parses to one empty trial and gives
        /// false.
        /// </summary>
        public bool DoesResultExist(int testIdToFind, long zeroBasedTrialNumToFind)
        {
            foreach (List<CoreResultInfo> oneTrialsInfo in AllCoreResultsCopy)
            {
                if (mDoesCoreResultExistInTrial(oneTrialsInfo, testIdToFind, zeroBasedTrialNumToFind))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
        #region Legacy support methods

        /// <summary>
        /// Converts the legacy file on disk: lines get per-test trial numbers, the whole file
        /// becomes one trial under a legacy separator, and the log is rewritten from the parsed
        /// results. The RawEntries assignment persists the transformed lines, and
        /// mReplaceRawEntries then rebuilds and persists them again, pairing the single separator
        /// with the single list.
        /// </summary>
        public void TransformRawDataToDeletableTrialsFormat()
        {
            List<string> existingRaw = FileUtils.ReadFileIntoList(PersistenceFullPath);
            List<string> transformed = TransformRawDataToDeletableTrialsFormat(existingRaw);
            List<CoreResultInfo> cri = GenerateCoreTrialInfoFromRawEntries(transformed);
            List<List<CoreResultInfo>> cris = new List<List<CoreResultInfo>>();
            cris.Add(cri);
            transformed.Insert(0, NEW_TRIAL_LINE_PREFIX + " (Legacy Data Format)");

            RawEntries = transformed;
            mReplaceRawEntries(cris);
        }

        /// <summary>
        /// Numbers each test's results from zero and bumps that test's counter after each line that
        /// LegacyCoreResultRawEntryIsClosure reports as closing it. Example: lines a, b (closing)
        /// and c for test 3 give a and b trial 0 and c trial 1. Separators pass through unchanged.
        /// </summary>
        public List<string> TransformRawDataToDeletableTrialsFormat(List<string> entries)
        {
            List<string> transformedRawEntries = new List<string>();
            Dictionary<int, int> testTrialNums = new Dictionary<int, int>();

            try
            {
                foreach (string rawEntry in entries)
                {
                    if (IsTrialSeparatorLine(rawEntry) == true)
                    {
                        transformedRawEntries.Add(rawEntry);
                    }
                    else
                    {
                        // Parsing with -1 only serves to read the test ID before the trial number
                        // is known.
                        CoreResultRawEntry tmp = CoreResultRawEntry.CreateFromLegacy(rawEntry, -1);
                        int testId = tmp.TestId;
                        if (!testTrialNums.ContainsKey(testId))
                        {
                            testTrialNums[testId] = 0;
                        }
                        long trialNum = testTrialNums[testId];

                        string transformedLine = CoreResultRawEntry.CreateFromLegacy(rawEntry, trialNum).ToString();
                        transformedRawEntries.Add(transformedLine);

                        if (CoreResultInfo.LegacyCoreResultRawEntryIsClosure(rawEntry) == true)
                        {
                            // this test is finished outputing its results, incriment
                            // the 0 based test number for this test id
                            testTrialNums[testId]++;
                        }
                    }
                }
            }
            catch (Exception oExc)
            {
                throw new Exception("Unable to transform legacy data file. Reason: Unexpected data format", oExc);
            }

            return transformedRawEntries;
        }

        #endregion

        #region File Serialization

        public void PersistToFile()
        {
            FileUtils.OverwriteFileWithEnumerable(PersistenceFullPath, RawEntries.AsReadOnly());
        }

        /// <summary>
        /// The setter writes the list it was just given straight back to the same file.
        /// </summary>
        public void LoadFromFile()
        {
            RawEntries = FileUtils.ReadFileIntoList(PersistenceFullPath);
        }

        #endregion

        #region Static Helpers

        /// <summary>
        /// Groups runs of consecutive lines sharing a test ID and trial number into one
        /// CoreResultInfo each, in order. Example: lines keyed (5,0), (5,0), (7,0), (5,1) give
        /// three results built from two, one and one lines; a key that comes back after a different
        /// one starts a new result. Empty input gives an empty list.
        /// </summary>
        public static List<CoreResultInfo> GenerateCoreTrialInfoFromRawEntries(ICollection<string> rawEntries)
        {
            List<CoreResultInfo> resultInfo = new List<CoreResultInfo>();

            if (rawEntries.Count <= 0)
            {
                return resultInfo;
            }

            List<string> tempTrial = new List<string>();
            int? trialTestId = null;
            long? trialTrialNum = null;
            foreach (string rawEntry in rawEntries)
            {
                CoreResultRawEntry parsedRaw = new CoreResultRawEntry(rawEntry);
                
                if(parsedRaw.Valid == false)
                {
                    throw new ArgumentException("Invalid raw entry: "+rawEntry);
                }

                int currentTestId = parsedRaw.TestId;
                long currentTrialNum = parsedRaw.TrialNum;

                // theoretically, these would have been set outside the loop if there are any 
                // entries.
                trialTrialNum = trialTrialNum ?? currentTrialNum;
                trialTestId = trialTestId ?? currentTestId;

                if (trialTrialNum == currentTrialNum && trialTestId == currentTestId)
                {
                    // most common case - starting or continued parsing for this trial/test id

                    tempTrial.Add(rawEntry);
                }
                else
                {
                    // clean up from last one
                    CoreResultInfo info = CoreResultInfo.FromRawEntries(tempTrial);
                    resultInfo.Add(info);

                    trialTrialNum = currentTrialNum;
                    trialTestId = currentTestId;

                    // clear the trial as all lines must be for the same test/trial
                    // all prior lines are part of a single test
                    tempTrial.Clear();
                    tempTrial.Add(rawEntry);
                }
            }

            // clean up
            CoreResultInfo lastInfo = CoreResultInfo.FromRawEntries(tempTrial);
            resultInfo.Add(lastInfo);

            return resultInfo;
        }

        /// <summary>
        /// Goes through the setter, so the file is overwritten as empty too.
        /// </summary>
        public void RemoveAllResults()
        {
            RawEntries = new List<string>();
        }

        #endregion

        #region Private Static Methods

        private static bool mDoesCoreResultExistInTrial(IEnumerable<CoreResultInfo> oneTrialsWorthOfInfo, int testIdToFind, long zeroBasedTrialNumToFind)
        {
            foreach (CoreResultInfo info in oneTrialsWorthOfInfo)
            {
                if (info.TestId == testIdToFind && info.TrialNumZeroBased == zeroBasedTrialNumToFind)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion


        /// <summary>
        /// Returns -1 when the test has no results.
        /// </summary>
        public long HighestZeroBasedTrialNumForTestID(int testId)
        {
            long highestTrialNum = -1;
            foreach (List<CoreResultInfo> info in AllCoreResultsCopy)
            {
                foreach (CoreResultInfo result in info)
                {
                    if (result.TestId == testId && result.TrialNumZeroBased > highestTrialNum)
                    {
                        highestTrialNum = result.TrialNumZeroBased;
                    }
                }
            }

            return highestTrialNum;
        }

        /// <summary>
        /// Compares the in-memory log with the file line by line; any difference throws
        /// SystemException, so a normal return is always true.
        /// </summary>
        public bool VerifyRawResultsAreInSync()
        {
            List<string> fromDisk = FileUtils.ReadFileIntoList(PersistenceFullPath);
            if (fromDisk.Count != RawEntries.Count)
            {
                throw new SystemException("Raw Entries not in sync: different count");
            }

            for (int i = 0; i < RawEntries.Count; i++)
            {
                if (RawEntries[i] != fromDisk[i])
                {
                    throw new SystemException("Raw Entries not in sync: different content");
                }
            }
            return true;
        }
    }
}
