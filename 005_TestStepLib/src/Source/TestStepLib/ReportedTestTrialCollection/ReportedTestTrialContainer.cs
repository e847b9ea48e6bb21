using RalroTra;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using TestStepLib.Objects;

namespace TestStepLib
{
    public class ReportedTestTrialContainer
    {
        #region Nested Types

        /// <summary>
        /// A value indicating what details about a trial are retained after
        /// the margins and actual values have been accumulated. All info
        /// about the trial is discarded immediately if that condition it not
        /// met.
        /// </summary>
        public enum ResultSortingScheme
        {
            /// <summary>
            /// Retains the exended info for the first (n) trials.
            /// </summary>
            Chronological,

            /// <summary>
            /// Retains the extrmemly extreme value and the (n) most extreme values,
            /// up to a limit.
            /// </summary>
            WorstFirst
        }

        public class SummaryInfo
        {
            public bool Passed;
            public double Margin;
        }

        public class RefStatComparer : IComparer<ResultStat>
        {
            #region IComparer<ResultStat> Members

            public int Compare(ResultStat rs1, ResultStat rs2)
            {
                if (rs1 == null || rs2 == null)
                    throw new Exception("Invalid comparision for ResultStat");
                if (rs1.OrderNum > rs2.OrderNum) return 1;
                else if (rs1.OrderNum < rs2.OrderNum) return -1;
                else return 0;
            }

            #endregion IComparer<ResultStat> Members
        }

        /// <summary>
        /// Used to sort worst margin first, most uninteresting last
        /// (assuming a minimized margin is the standard, can be
        /// turned around for maximized margins).
        /// </summary>
        private class ReportedTestTrialWorstMarginComparer : IComparer<ReportedTestTrial>
        {
            #region IComparer<ReportedTestTrial> Members

            /// <summary>
            /// Sorts by ascending margin, so index 0 holds the smallest margin. Equal margins fall
            /// back to TrialNum so the order is repeatable. Reference equality returns 0 because a
            /// sort may compare an item with itself.
            /// </summary>
            public int Compare(ReportedTestTrial reportedTestTrial1, ReportedTestTrial reportedTestTrial2)
            {
                if (reportedTestTrial1 == null || reportedTestTrial2 == null)
                    throw new Exception("Invalid comparision for ReportedTestTrial");
                if (object.ReferenceEquals(reportedTestTrial1, reportedTestTrial2))
                    return 0;

                if (reportedTestTrial1.SummaryDoubleMargin > reportedTestTrial2.SummaryDoubleMargin)
                    return 1;
                else if (reportedTestTrial1.SummaryDoubleMargin < reportedTestTrial2.SummaryDoubleMargin)
                    return -1;
                else if (reportedTestTrial1.TrialNum > reportedTestTrial2.TrialNum)
                    return 1;
                else
                    return -1;
            }

            #endregion IComparer<ReportedTestTrial> Members
        }

        /// <summary>
        /// Used to sort best margin first, most uninteresting last
        /// (assuming a minimized margin is the standard, can be
        /// turned around for maximized margins).
        /// </summary>
        private class ReportedTestTrialBestMarginComparer : IComparer<ReportedTestTrial>
        {
            #region IComparer<ReportedTestTrial> Members

            /// <summary>
            /// Sorts by descending margin, so index 0 holds the largest margin. Ties are ordered by
            /// TrialNum as in the worst-margin comparer.
            /// </summary>
            public int Compare(ReportedTestTrial reportedTestTrial1, ReportedTestTrial reportedTestTrial2)
            {
                if (reportedTestTrial1 == null || reportedTestTrial2 == null)
                    throw new Exception("Invalid comparision for ReportedTestTrial");
                if (object.ReferenceEquals(reportedTestTrial1, reportedTestTrial2))
                    return 0;

                if (reportedTestTrial1.SummaryDoubleMargin < reportedTestTrial2.SummaryDoubleMargin)
                    return 1;
                else if (reportedTestTrial1.SummaryDoubleMargin > reportedTestTrial2.SummaryDoubleMargin)
                    return -1;
                else if (reportedTestTrial1.TrialNum > reportedTestTrial2.TrialNum)
                    return 1;
                else
                    return -1;
            }

            #endregion IComparer<ReportedTestTrial> Members
        }

        /// <summary>
        /// This is mostly useful for the event-based collection of results.
        /// The first results are the few leading up to the event. The
        /// rest of the Report, which a user may choose to view, mostly
        /// is post-mortem data. We don't want the full story of that
        /// because while it may be interesting, it fills up the memory
        /// a lot faster...
        /// </summary>
        private class ReportedTestTrialChronologicalComparer : IComparer<ReportedTestTrial>
        {
            #region IComparer<ReportedTestTrial> Members

            public int Compare(ReportedTestTrial reportedTestTrial1, ReportedTestTrial reportedTestTrial2)
            {
                if (reportedTestTrial1 == null || reportedTestTrial2 == null)
                    throw new Exception("Invalid comparision for ReportedTestTrial");
                // Ascending TrialNum, oldest first.
                if (reportedTestTrial1.TrialNum > reportedTestTrial2.TrialNum)
                    return 1;
                else if (reportedTestTrial1.TrialNum < reportedTestTrial2.TrialNum)
                    return -1;
                else return 0;
            }

            #endregion
        }

        /// <summary>
        /// This is mostly useful for the Last collection of results.
        /// The first ones in the list are the last ones we encounter.
        /// </summary>
        private class ReportedTestTrialReverseChronologicalComparer : IComparer<ReportedTestTrial>
        {
            #region IComparer<ReportedTestTrial> Members

            public int Compare(ReportedTestTrial reportedTestTrial1, ReportedTestTrial reportedTestTrial2)
            {
                if (reportedTestTrial1 == null || reportedTestTrial2 == null)
                    throw new Exception("Invalid comparision for ReportedTestTrial");
                // Descending TrialNum, newest first at index 0.
                if (reportedTestTrial1.TrialNum < reportedTestTrial2.TrialNum)
                    return 1;
                else if (reportedTestTrial1.TrialNum > reportedTestTrial2.TrialNum)
                    return -1;
                else return 0;
            }

            #endregion
        }
        #endregion Nested Types

        #region Private Constants

        // This is just a symbolic index that represents the margin or actual
        // value index of the best/worst trial stored in mExtremeTrialResults
        private const int EXTREME_TRIAL_INDEX = 0;

        #endregion Private Constants

        #region Member Variables

        /// <summary>
        /// This really should match the step ID, since the container is used
        /// to summarize all of the trials of a family of like steps.
        /// </summary>
        private int mTestID;

        /// <summary>
        /// Public so XmlSerializer writes it. It is kept sorted by the current store mode's
        /// comparer, with index 0 the most extreme trial and the last index the first to be
        /// trimmed.
        /// </summary>
        [XmlArray("TrialResults")]
        [XmlArrayItem("Reference", typeof(ReportedTestTrial))]
        public List<ReportedTestTrial> mExtremeTrialResults = new List<ReportedTestTrial>();

        /// <summary>
        /// Summary info for an aggregate of the specified trials.
        /// </summary>
        private SummaryInfo mOverallTrialSummaryInfo = new SummaryInfo();

        /// <summary>
        /// Generally, a user is more interested in the margins and actual values than
        /// anything else. Actual value units are saved with the actual value results;
        /// this ResultStat should not clear the units every time they're re-accumulated.
        /// </summary>
        public ResultStat mActualValueStats = new ResultStat();

        public ResultStat mMarginStats = new ResultStat("Margin", "Margin", "%");

        private Hashtable mReferenceStats = new Hashtable();

        /// <summary>
        /// Because we don't store any numbers in the trial container, this is the
        /// only way to count the number of failed trials. It's apparently useful
        /// to the mission team.
        /// </summary>
        private long mFailedTrialCount = 0L;

        [XmlArray("ReferenceStats")]
        [XmlArrayItem("ReferenceStat", typeof(ResultStat))]
        public List<ResultStat> XmlResultStats;

        #endregion Member Variables

        #region Constructors

        public ReportedTestTrialContainer()
        {
            mClearStats();
        }

        #endregion Constructors

        #region Properties

        public int TestID
        {
            get { return mTestID; }
            set { mTestID = value; }
        }

        public SummaryInfo OverallTrialSummaryInfo
        {
            get { return mOverallTrialSummaryInfo; }
        }

        /// <summary>
        /// Returns -1 when no trial has been accumulated. It checks the stat count, not the stored
        /// list.
        /// </summary>
        public long WorstTrialNum {
            get {
                if (mActualValueStats.Count > 0)
                    return GetExtremeStoredTrialResult().TrialNum;
                else
                    return -1;
            }
        }

        public String SummaryActualDescriptor {
            get {
                // If we are collecting more than one trial, we need to label the number of trials accumulated thus far.
                string numTrialsString = string.Empty;
                // A single trial gets no suffix. With 5 trials the text reads
                // "(<StoreModeAccumulationString> of 5 Trials)".
                if (NumTrials > 1) {
                    numTrialsString = string.Format(" (" + RunMgr.I.StoreModeAccumulationString + " of {0} Trials)", NumTrials);
                }

                // Like the other summary getters, this throws if no trial is stored, because it
                // reads index 0.
                return GetExtremeStoredTrialResult().SummaryActualDescriptor + numTrialsString;
            }
        }

        public ResultStat MarginStats {
            get { return mMarginStats; }
        }

        public ResultStat ActualValueStats
        {
            get { return mActualValueStats; }
        }

        public long NumTrials {
            get { return mActualValueStats.Count; }
        }

        public bool WorstTrialPassed {
            // Pass or fail covers every accumulated trial, not only the stored ones.
            get { return NumFailedTrials == 0L; }
        }

        public String SummaryActualValue {
            get { return GetExtremeStoredTrialResult().SummaryActualValue; }
        }

        public bool SummaryPassed {
            get {
                return NumFailedTrials == 0;
            }
        }

        public long NumFailedTrials
        {
            get { return mFailedTrialCount; }
            set
            {
                Utils.AssertSerializingReport();
                mFailedTrialCount = value;
            }
        }

        private void mClearStats() {
            mReferenceStats.Clear();
            mActualValueStats.ClearStat();
            mMarginStats.ClearStat();
            mFailedTrialCount = 0;
        }

        /// <summary>
        /// Hey, how about a conversion from chaotic object to a list? There,
        /// that's easier to deal with.
        /// </summary>
        public List<ResultStat> ResultsStatList {
            get {
                List<ResultStat> ret = new List<ResultStat>();
                foreach (ResultStat rs in mReferenceStats.Values)
                    ret.Add(rs);

                ret.Sort(mRefStatComparer);

                return ret;
            }
        }

        public long NumStoredTrials {
            get { return mExtremeTrialResults.Count; }
        }

        private bool mContainsOneBogusTrial;

        public bool IsBogus {
            get { return mContainsOneBogusTrial; }
        }

        [XmlIgnore]
        public CoreResultsManager CoreResultsManager
        {
            get { return mCoreResultsManager; }
            set { mCoreResultsManager = value; }
        }

        static RefStatComparer mRefStatComparer = new RefStatComparer();

        #endregion Properties

        #region Methods

        #region Serializing

        public void PreSerialize() {
            // XmlSerializer cannot write a Hashtable, so the stats are copied into an ordered list
            // for saving.
            XmlResultStats = ResultsStatList;
        }

        public void PostDeserialize() {
            List<ResultStat> statList = XmlResultStats;

            if (statList != null) {
                foreach (ResultStat e in statList) {
                    // Hashtable.Add throws on a duplicate key, so two saved stats with the same
                    // Tag make loading fail.
                    mReferenceStats.Add(e.Tag, e);
                }
            }

            // They are implicitly complete, if they're being loaded
            // from a stored file, since the store only writes completed
            // results.
            foreach (ReportedTestTrial rtt in mExtremeTrialResults) {
                rtt.IsComplete = true;
            }

            // The sort must come before the deletion loop, so that indices at or above
            // MaxTrialsToStoreFiles are the least extreme trials under the current store mode.
            mExtremeTrialResults.Sort(mGetCurrentComparer());


            // When we load an old report up, we delete the extra files that are kept
            // for trials in memory only. This will cause the test plan generator and the
            // argument parsing to fail when they find references to files that don't exist
            // Return, because there is no need to do the rest of the function.
            if (Settings.GetInstance().ReadOnly)
                return;

            // Delete files from old reports that are extraneous.
            for (int i = 0; i < mExtremeTrialResults.Count; i++) {
                if (i >= ComplianceReporter.MaxTrialsToStoreFiles) {
                    ReportedTestTrial aReportedTestTrial = mExtremeTrialResults[i];
                    DeleteGeneratedFiles(aReportedTestTrial);
                }
            }

            TrimTestTrialList(ref mExtremeTrialResults, ComplianceReporter.NumExtremeTrialsToStore);
        }

        #endregion Serializing

        /// <summary>
        /// Event and Last share newest-first order. An unknown store mode throws.
        /// </summary>
        private static IComparer<ReportedTestTrial> mGetCurrentComparer() {
            switch (RunMgr.I.StoreMode) {
                case RunMgr.StoreModeType.Best:

                    return new ReportedTestTrialBestMarginComparer();
                case RunMgr.StoreModeType.Event:
                case RunMgr.StoreModeType.Last:

                    return new ReportedTestTrialReverseChronologicalComparer();
                case RunMgr.StoreModeType.Worst:

                    return new ReportedTestTrialWorstMarginComparer();
                default:

                    throw new ArgumentOutOfRangeException();
            }
        }

        private void mAccumulateResultStat(ReportedTestTrialItem r) {
            if (!mDoesItemNeedStats(r))
                return;

            String tag = mMakeResultStatTag(r);
            ResultStat rs = mReferenceStats[tag] as ResultStat;
            if (rs == null) {
                rs = new ResultStat(tag, r.ActualDescriptor, r.Units);
                rs.ClearStat();
                // OrderNum is the count at insertion, so ResultsStatList returns stats in
                // first-seen order: 0, 1, 2 and so on.
                rs.OrderNum = mReferenceStats.Count;
                mReferenceStats.Add(tag, rs);
            }
            rs.AddStat(r.DoubleActualValue);
        }

        // This is used as the main tag for accumulating stats. It's just a descriptor for now.
        private String mMakeResultStatTag(ReportedTestTrialItem r) {
            // A non-empty DescriptorTag overrides ActualDescriptor. Items that share a tag feed
            // one ResultStat.
            String tag = r.ActualDescriptor;
            if (r.DescriptorTag != null && r.DescriptorTag != "")
                tag = r.DescriptorTag;
            return tag;
        }

        private bool mDoesItemNeedStats(ReportedTestTrialItem r) {
            return r.IsSummaryReference && r.AccumulateStatistics;
        }

        public void AccumulateTrial(ReportedTestTrial testTrial) {

            #region Validate New Test Trial
            // Every new trial must report the same summary-reference items, in the same order, as
            // the trial at index 0. The first trial has nothing to check against.
            if (mExtremeTrialResults.Count > 0)
                mValidateTestTrial(testTrial);

            #endregion Validate New Test Trial

            #region Accumulate Actual Value Stats
            // Stats, pass counts and item stats are gathered for every trial, before the store
            // mode decides whether its details are kept.
            mActualValueStats.SetUnits(testTrial.SummaryActualValueUnits);
            mActualValueStats.AddStat(testTrial.SummaryDoubleActualValue);
            #endregion Accumulate Actual Value Stats

            #region Accumulate Margin Stats
            mMarginStats.AddStat(testTrial.SummaryDoubleMargin);
            #endregion Accumulate Margin Stats

            #region Accumulate Algorithm Stats

            foreach (ReportedTestTrialItem r in testTrial.ReportedTestTrialItems)
                mAccumulateResultStat(r);

            #endregion Accumulate Algorithm Stats

            #region Accumulate Pass Count
            if (!testTrial.SummaryPassed)
                mFailedTrialCount++;

            #endregion Accumulate Pass Count

            #region Accumulate Trial Details
            bool storeReportedTestTrial;
            switch (RunMgr.I.StoreMode) {
                case RunMgr.StoreModeType.Best:
                    storeReportedTestTrial = mAccumulateBestTrialDetails(testTrial);
                    break;
                case RunMgr.StoreModeType.Event:
                    storeReportedTestTrial = mAccumulateEventTrialDetails(testTrial);
                    break;
                case RunMgr.StoreModeType.Last:
                    storeReportedTestTrial = mAccumulateLastTrialDetails(testTrial);
                    break;
                case RunMgr.StoreModeType.Worst:
                    storeReportedTestTrial = mAccumulateWorstTrialDetails(testTrial);
                    break;
                default:

                    throw new ArgumentOutOfRangeException();
            }

            #region Delete Extraneous Trial Data
            // A trial that is not kept still has its stats counted, but its generated files are
            // removed at once.
            if (!storeReportedTestTrial) {
                DeleteGeneratedFiles(testTrial);
            }

            #endregion Delete Extraneous Trial Data

            #endregion Accumulate Trial Details
        }

        private void mValidateTestTrial(ReportedTestTrial newTestTrial) {
            // Only summary-reference items are compared, by count and then by ActualDescriptor
            // position. A mismatch throws ArgumentException.
            List<ReportedTestTrialItem> knownReferenceItems = mGetSummaryReferenceItems(mExtremeTrialResults[0].ReportedTestTrialItems);
            List<ReportedTestTrialItem> actualReferenceItems = mGetSummaryReferenceItems(newTestTrial.ReportedTestTrialItems);

            if (knownReferenceItems.Count != actualReferenceItems.Count) {
                string message = "The test produced a trial with a different number of reported items.\n\n" + mMakeTrialComparisonMessage(actualReferenceItems);
                throw new ArgumentException(message);
            }

            // Accumulation should only happen on compliance tests. These tests shouldn't be vector, so we only need a descriptor.
            int itemId = 0;
            foreach (ReportedTestTrialItem knownItem in knownReferenceItems) {
                ReportedTestTrialItem actualItem = actualReferenceItems[itemId];
                if (knownItem.ActualDescriptor != actualItem.ActualDescriptor) {
                    string message = "The test produced a trial with a different sequence of reported items.\n\n" + mMakeTrialComparisonMessage(actualReferenceItems);
                    throw new ArgumentException(message);
                }
                itemId++;
            }
        }

        private static List<ReportedTestTrialItem> mGetSummaryReferenceItems(IEnumerable<ReportedTestTrialItem> reportedTestTrialItems) {
            List<ReportedTestTrialItem> summaryReferenceItems = new List<ReportedTestTrialItem>();
            foreach (ReportedTestTrialItem item in reportedTestTrialItems) {
                if (item.IsSummaryReference) {
                    summaryReferenceItems.Add(item);
                }
            }
            return summaryReferenceItems;
        }

        private string mMakeTrialComparisonMessage(List<ReportedTestTrialItem> testTrialItems) {
            // The expected list shows every item of the trial at index 0, not only its summary
            // references.
            string message = "Expected trial items:\n" + mMakeTrialItemMessage(GetExtremeStoredTrialResult().ReportedTestTrialItems) + "\n\n"
                           + "Reported trial items:\n" + mMakeTrialItemMessage(testTrialItems);
            return message;
        }

        private static string mMakeTrialItemMessage (IEnumerable<ReportedTestTrialItem> testTrialItems) {
            string message = string.Empty;
            foreach (ReportedTestTrialItem item in testTrialItems)
                message += item.ActualDescriptor + "\n";
            message = message.TrimEnd(new[] { '\n' });
            return message;
        }

        private bool mAccumulateBestTrialDetails(ReportedTestTrial testTrial) {

            #region Determine if trial is sufficiently "best"

            bool trialIsBestForStoring;
            if (mExtremeTrialResults.Count < ComplianceReporter.NumExtremeTrialsToStore) {
                // If there aren't any results yet, then it should
                // be stored since first is best.
                trialIsBestForStoring = true;
            }
            else {
                // The trial is only stored if it's margin is better than all of the other
                // trials.
                trialIsBestForStoring = testTrial.SummaryDoubleMargin >
                                        GetBestStoredTrialResult().
                                            SummaryDoubleMargin;
            }

            #endregion Determine if trial is sufficiently "best"

            if (!trialIsBestForStoring)
                return false;

            #region Add Result

            mExtremeTrialResults.Add(testTrial);

            #endregion Add Result

            #region Delete Any Extra Test Trial File References

            // Runs before the sort, while the new trial is still appended at the end and index
            // MaxTrialsToStoreFiles - 1 holds the least-good trial that still has files. Only the
            // better of those two keeps its files. Sorting first would shift that index.
            if (mExtremeTrialResults.Count > ComplianceReporter.MaxTrialsToStoreFiles) {
                ReportedTestTrial rtt = mExtremeTrialResults[ComplianceReporter.MaxTrialsToStoreFiles - 1];
                if (testTrial.SummaryDoubleMargin > rtt.SummaryDoubleMargin)
                    DeleteGeneratedFiles(rtt);
                else
                    DeleteGeneratedFiles(testTrial);
            }
            #endregion Delete Any Extra Test Trial File References

            #region Sort Results in Our Preferred Order

            // Make sure we're sorted.
            mExtremeTrialResults.Sort(new ReportedTestTrialBestMarginComparer());

            #endregion Sort Results in Our Preferred Order

            #region Remove Least Extreme Item

            // After the sort the least extreme trial is last, so removing the final entry keeps
            // the best NumExtremeTrialsToStore trials.
            if (mExtremeTrialResults.Count > ComplianceReporter.NumExtremeTrialsToStore) {
                mRemoveLeastExtremeStoredTrial();
            }

            #endregion Remove Least Extreme Item

            return true;
        }

        private bool mAccumulateWorstTrialDetails(ReportedTestTrial testTrial) {

            #region Determine if trial is sufficiently "worst"

            bool trialIsWorstForStoring;
            if (mExtremeTrialResults.Count < ComplianceReporter.NumExtremeTrialsToStore) {
                // If there aren't any results yet, then it should
                // be stored since first is worst, so far...
                trialIsWorstForStoring = true;
            }
            else {
                // The trial is only stored if it's margin is worse than all of the other
                // trials.
                trialIsWorstForStoring = testTrial.SummaryDoubleMargin <
                                         GetBestStoredTrialResult().
                                             SummaryDoubleMargin;
            }

            #endregion Determine if trial is sufficiently "worst"

            if (!trialIsWorstForStoring)
                return false;

            #region Add Result

            mExtremeTrialResults.Add(testTrial);

            #endregion Add Result

            #region Delete Any Extra Test Trial File References

            if (mExtremeTrialResults.Count > ComplianceReporter.MaxTrialsToStoreFiles) {
                ReportedTestTrial rtt = mExtremeTrialResults[ComplianceReporter.MaxTrialsToStoreFiles - 1];
                if (testTrial.SummaryDoubleMargin < rtt.SummaryDoubleMargin)
                    DeleteGeneratedFiles(rtt);
                else
                    DeleteGeneratedFiles(testTrial);
            }
            #endregion Delete Any Extra Test Trial File References

            #region Sort Results in Our Preferred Order

            // Make sure we're sorted.
            mExtremeTrialResults.Sort(new ReportedTestTrialWorstMarginComparer());

            #endregion Sort Results in Our Preferred Order

            #region Remove Least Extreme Item

            if (mExtremeTrialResults.Count > ComplianceReporter.NumExtremeTrialsToStore) {
                mRemoveLeastExtremeStoredTrial();
            }

            #endregion Remove Least Extreme Item

            return true;
        }

        private bool mAccumulateLastTrialDetails(ReportedTestTrial testTrial) {
            #region Add Result
            mExtremeTrialResults.Add(testTrial);

            #endregion Add Result
            #region Delete Any Extra Test Trial File References

            // The list is newest-first, so before the sort index MaxTrialsToStoreFiles - 1 is the
            // oldest trial still holding files. For example, with a limit of 3, [5,4,3] plus 6
            // strips trial 3's files and then sorts to [6,5,4,3].
            if (mExtremeTrialResults.Count > ComplianceReporter.MaxTrialsToStoreFiles) {
                ReportedTestTrial rtt = mExtremeTrialResults[ComplianceReporter.MaxTrialsToStoreFiles - 1];
                DeleteGeneratedFiles(rtt);
            }
            #endregion Delete Any Extra Test Trial File References

            #region Sort Results in Our Preferred Order

            // We want to put these things in reverse chronological order, so that the
            // last trials get shown first mostly.
            mExtremeTrialResults.Sort(new ReportedTestTrialReverseChronologicalComparer());

            #endregion Sort Results in Our Preferred Order

            #region Remove Least Extreme Item

            if (mExtremeTrialResults.Count > ComplianceReporter.NumExtremeTrialsToStore) {
                mRemoveLeastExtremeStoredTrial();
            }

            #endregion Remove Least Extreme Item

            return true;
        }

        /// <summary>
        /// Event mode stores the very first trial even when the event condition is not met, so
        /// index 0 always has a trial for the summary getters. That trial is flagged bogus. Later
        /// trials that arrive without the condition are dropped, which keeps the bogus trial as the
        /// only entry. The first trial that meets the condition removes it from index 0 and takes
        /// its place.
        /// </summary>
        private bool mAccumulateEventTrialDetails(ReportedTestTrial testTrial) {
            if (mExtremeTrialResults.Count == 0) {
                if (!RunMgr.I.RunEvent.EventConditionMet) {
                    mContainsOneBogusTrial = true;
                }
            }
            else {
                if (!RunMgr.I.RunEvent.EventConditionMet) {
                    return false;
                }
                if (mContainsOneBogusTrial) {
                    mRemoveMostInterestingStoredTrial();
                    mContainsOneBogusTrial = false;
                }
            }

            return mAccumulateLastTrialDetails(testTrial);
        }

        /// <summary>
        /// Files are looked up by TestID and TrialNum, so TestID must be set before trials are
        /// accumulated or deleted.
        /// </summary>
        private void DeleteGeneratedFiles(ReportedTestTrial reportedTestTrial) {
            // Clear references to the generated files
            reportedTestTrial.DeleteGeneratedFileReferences();
            // Delete the files from FS.
            AteFileManager.Instance.DeleteFilesForTestIDTrial(TestID, reportedTestTrial.TrialNum);
        }


        private void mRemoveLeastExtremeStoredTrial() {
            mRemoveStoredTrial(mExtremeTrialResults.Count - 1);
        }

        private void mRemoveMostInterestingStoredTrial() {
            mRemoveStoredTrial(0);
        }

        /// <summary>
        /// Files are deleted through the trial before it leaves the list.
        /// </summary>
        private void mRemoveStoredTrial(int indexToRemove) {
            var removedTrial = mExtremeTrialResults[indexToRemove];
            DeleteGeneratedFiles(removedTrial);

            mExtremeTrialResults.RemoveAt(indexToRemove);
        }

        /// <summary>
        /// The last entry is the least extreme trial kept under the current sort, not the trial
        /// with the highest margin.
        /// </summary>
        public ReportedTestTrial GetBestStoredTrialResult() {
            return mExtremeTrialResults[mExtremeTrialResults.Count - 1];
        }

        public ReportedTestTrial GetExtremeStoredTrialResult() {
            return mExtremeTrialResults[0];
        }

        public List<ReportedTestTrial> GetExtremeStoredTrialResults(int numTrials) {
            List<ReportedTestTrial> l = new List<ReportedTestTrial>();

            // Stops at whichever is smaller, numTrials or the stored count.
            for (int i = 0; i < numTrials && i < mExtremeTrialResults.Count; i++) {
                l.Add(mExtremeTrialResults[i]);
            }

            return l;
        }

        public IEnumerable<ReportedTestTrial> GetStoredTrialResults(int maxTrials) {
            IComparer<ReportedTestTrial> reportedTestTrialComparer;
            switch (ComplianceReporter.TrialOrderingScheme) {
                case ResultSortingScheme.Chronological:
                    reportedTestTrialComparer = new ReportedTestTrialChronologicalComparer();
                    break;
                case ResultSortingScheme.WorstFirst:
                    reportedTestTrialComparer = mGetCurrentComparer();
                    break;
                default:
                    // An unrecognised scheme yields an empty result instead of throwing.
                    return new List<ReportedTestTrial>();
            }

            // The list is copied so this sort never reorders the stored list that the accumulate
            // methods rely on.
            List<ReportedTestTrial> l = new List<ReportedTestTrial>(mExtremeTrialResults);
            l.Sort(reportedTestTrialComparer);

            TrimTestTrialList(ref l, maxTrials);

            return l;
        }

        private void TrimTestTrialList(ref List<ReportedTestTrial> list, int maxTrials) {
            // A negative maxTrials means no limit. For example, 10 entries with max 4 remove 6
            // entries starting at index 4. When max is at or above the count, nothing is removed.
            if (maxTrials > -1) {
                int numRemoved = list.Count - maxTrials;
                int firstRemoved = list.Count - numRemoved;
                if (numRemoved > 0)
                    list.RemoveRange(firstRemoved, numRemoved);
            }
        }

        /// <summary>
        /// This mirrors the file-keeping rules of the accumulate methods for a trial not yet added.
        /// It is always true while fewer than MaxTrialsToStoreFiles trials are stored.
        /// </summary>
        public bool WillFilesBeSavedForThisTrial(double margin) {
            if (mExtremeTrialResults.Count < ComplianceReporter.MaxTrialsToStoreFiles)
                return true;

            ReportedTestTrial rtt = mExtremeTrialResults[ComplianceReporter.MaxTrialsToStoreFiles - 1];

            switch (RunMgr.I.StoreMode) {
                case RunMgr.StoreModeType.Best:
                    return margin > rtt.SummaryDoubleMargin;
                case RunMgr.StoreModeType.Event:
                    return RunMgr.I.RunEvent.EventConditionMet;
                case RunMgr.StoreModeType.Last:
                    return true;
                case RunMgr.StoreModeType.Worst:
                    return margin < rtt.SummaryDoubleMargin;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #region Remove Trial

        /// <summary>
        /// Item ids and descriptors come from the trial at index 0. This throws when the list is
        /// empty.
        /// </summary>
        public int GetItemId(string actualDescriptor) {
            return mExtremeTrialResults[0].GetItemId(actualDescriptor);
        }

        public string GetActualDescriptor(int itemId) {
            return mExtremeTrialResults[0].GetActualDescriptor(itemId);
        }

        /// <summary>
        /// This method deletes the specified trial.
        /// </summary>
        /// <param name="trialToDelete">The trial to delete.</param>
        public void Delete(ReportedTestTrial trialToDelete) {
            // A stored trial is judged by SummaryPassed. Any other trial is counted as failed only
            // when it is not the extreme trial and NonExtremeSummaryPassed is false.
            if (mExtremeTrialResults.Contains(trialToDelete)) {
                mExtremeTrialResults.Remove(trialToDelete);
                // Decrement the failed trial count if the extreme trial failed.
                if (!trialToDelete.SummaryPassed) {
                    mFailedTrialCount--;
                }
            } else {
                // Decrement the faile trial count if this trial was not the extreme trial and it failed.
                if (!trialToDelete.IsExtremeTrial && !trialToDelete.NonExtremeSummaryPassed) {
                    mFailedTrialCount--;
                }
            }
            // Decrement the trial number of the trials greater than the deleted trial.
            foreach (ReportedTestTrial testTrial in mExtremeTrialResults) {
                if (testTrial.TrialNum > trialToDelete.TrialNum) {
                    testTrial.TrialNum--;
                }
            }
        }

        #endregion
        #region Recalc Trial

        /// <summary>
        /// This method recalculates the actual value and margin and reference 
        /// stats from the extreme trial's raw data find in the result database.
        /// </summary>
        public void RecalcStatsFromRawData() {
            // Re calculate the stats from the raw data.
            mRecalcActualValueStatsFromRawData(mExtremeTrialResults[EXTREME_TRIAL_INDEX]);
            mRecalcReferenceStatsFromRawData(mExtremeTrialResults[EXTREME_TRIAL_INDEX]);
        }

        /// <summary>
        /// All ATE compliance tests report one Actual Value Item and Margin Item per trial.
        /// The item id of the Actual Value item is RAW_DATA_ACTUAL_VALUE_ITEM_ID.
        /// The item id of the Margin item is RAW_DATA_MARGIN_ITEM_ID.
        /// </summary>
        /// <param name="extremeTrialResult">The basis for our recalculation.</param>
        private void mRecalcActualValueStatsFromRawData(ReportedTestTrial extremeTrialResult) {
            // We get the ReportedTestTrialComplianceItem because it has the actual descriptor member
            // that identifies the description of the actual value item.
            ReportedTestTrialComplianceItem complianceResult = extremeTrialResult.ReportedTestTrialComplianceItems[0];

            bool needsStats = mDoesItemNeedStats(complianceResult);
            // New ResultStat objects replace the old ones. Anyone holding the previous MarginStats
            // or ActualValueStats instance keeps the old values.
            mActualValueStats = CoreResultsManager.CalculateStatsForItemId(TestID, CoreResultInfo.RAW_DATA_ACTUAL_VALUE_ITEM_ID, String.Empty, String.Empty, complianceResult.Units, needsStats);
            mMarginStats = CoreResultsManager.CalculateStatsForItemId(TestID, CoreResultInfo.RAW_DATA_MARGIN_ITEM_ID, "Margin", "Margin", "%");
        }

        private void mRecalcReferenceStatsFromRawData(ReportedTestTrial extremeTrialResult) {
            mReferenceStats.Clear();
            int itemNumber = 0;
            // itemNumber advances for skipped items too, so it is the item's position in the trial
            // and serves as the item id for the result lookup.
            foreach (ReportedTestTrialItem rtti in extremeTrialResult.ReportedTestTrialItems) {
                if (!mDoesItemNeedStats(rtti)) {
                    itemNumber++;
                    continue;
                }

                String tag = mMakeResultStatTag(rtti);
                ResultStat rs = CoreResultsManager.CalculateStatsForItemId(TestID, itemNumber, tag, rtti.ActualDescriptor, rtti.Units);
                rs.OrderNum = mReferenceStats.Count;
                mReferenceStats.Add(tag, rs);
                itemNumber++;
            }
        }

        #endregion

#endregion Methods

        private CoreResultsManager mCoreResultsManager;
    }
}
