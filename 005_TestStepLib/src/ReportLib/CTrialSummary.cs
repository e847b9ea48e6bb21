/*
 * Exposes a summary of a ReportedTestTrialContainer. Each getter forwards to the container or to
 * its extreme stored trial, and each setter ignores the value and only calls
 * RalroTra.Utils.AssertSerializingReport. The only state is the container reference.
 */
using System;

namespace TestStepLib
{
    public class CTrialSummary
    {
        /// <summary>
        /// Marked NonSerialized, so it is left out of field-based serialization; the property
        /// values a serializer reads are computed from it at read time.
        /// </summary>
        [NonSerialized]
        private ReportedTestTrialContainer mReportedTestTrials;

        public bool Pass
        {
            get { return mReportedTestTrials.WorstTrialPassed; }
            // Every setter in this class discards the assigned value and only calls
            // AssertSerializingReport, so an assignment never changes what the getter returns.
            set { RalroTra.Utils.AssertSerializingReport(); }
        }
        public long NumFailedTrials
        {
            get { return mReportedTestTrials.NumFailedTrials; }
            set { RalroTra.Utils.AssertSerializingReport(); }
        }
        public long NumTrials
        {
            get { return mReportedTestTrials.NumTrials; }
            set { RalroTra.Utils.AssertSerializingReport(); }
        }
        public long WorstTrialNumOneBased
        {
            // Asks the container for the extreme stored trial on every read, as DoubleMargin also
            // does.
            get { return mReportedTestTrials.GetExtremeStoredTrialResult().TrialNumOneBased; }
            set { RalroTra.Utils.AssertSerializingReport(); }
        }

        public long NumStoredTrials
        {
            get { return mReportedTestTrials.NumStoredTrials; }
            set { RalroTra.Utils.AssertSerializingReport(); }
        }
        public bool SummaryPassed
        {
            get { return mReportedTestTrials.SummaryPassed; }
            set { RalroTra.Utils.AssertSerializingReport(); }
        }

        public CTrialSummary(ReportedTestTrialContainer reportedTestTrials)
        {
            mReportedTestTrials = reportedTestTrials;
        }

        /// <summary>
        /// Private, so outside code must use the public constructor, which supplies the container
        /// that every getter reads.
        /// </summary>
        private CTrialSummary()
        {
        }

        public ReportedTestTrial GetExtremeTrialResult()
        {
            return mReportedTestTrials.GetExtremeStoredTrialResult();
        }

        public string SummaryActualDescriptor
        {
            get { return mReportedTestTrials.SummaryActualDescriptor; }
            set { RalroTra.Utils.AssertSerializingReport(); }      
        }
        public string Margin
        {
            get { return RalroTra.Utils.FormatMargin(DoubleMargin); }
            set { RalroTra.Utils.AssertSerializingReport(); }
        }
        public string SummaryActualValue
        {
            get { return mReportedTestTrials.SummaryActualValue; }
            set { RalroTra.Utils.AssertSerializingReport(); }
        }
        public double DoubleMargin
        {
            get { return mReportedTestTrials.GetExtremeStoredTrialResult().SummaryDoubleMargin; }
            set { RalroTra.Utils.AssertSerializingReport(); }
        }
        public long NumPassedTrials
        {
            // Derived, not stored: with 10 trials and 3 failed, this returns 7.
            get { return NumTrials - NumFailedTrials; }
            set { RalroTra.Utils.AssertSerializingReport(); }
        }
    }
}
