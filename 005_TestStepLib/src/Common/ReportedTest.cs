/*
 * Holds one test's entry in a serializable report. During a run, AddItem fills the current trial.
 * FinishCurrentTrial completes that trial, hands it to the trial container, notifies the result
 * sink and starts a fresh one, while AbortCurrentTrial just replaces it. The trial summary wraps
 * the same container object and is rebuilt whenever the container is replaced. The linked Test and
 * the current trial are marked NonSerialized and are left out of binary serialization. Several
 * setters call Utils.AssertSerializingReport before assigning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

using RalroTra;

using Agilent.Infiniium.AppFW.Remote;
using TestStepLib.Steps;

using TestStepLib.Objects;

namespace TestStepLib
{
	/// <summary>
	/// This represents a test that has been added to the report
	/// </summary>
	[Serializable]
	public class ReportedTest
	{
        /// <summary>
        /// Set only by CopyTestStaticInfoFrom. The error path of FinishCurrentTrial and DeleteTrial
        /// both dereference it, so it must be set before those run.
        /// </summary>
        [NonSerialized]
        private Test mTest;
        /// <summary>
        /// Set true by AddItem for a compliance-result step whose test is hidden; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool IsHidden;

        CTestSummaryInfo mTestDescription = new CTestSummaryInfo();

        public DateTime TestDate;

        private CTrialSummary mTrialSummary;

        private ReportedTestTrialContainer mReportedTestTrials = new ReportedTestTrialContainer();

        private DateTime mCreationTime;

        [NonSerialized]
        private ReportedTestTrial mCurrentTestTrial = new ReportedTestTrial();

        public CTestSummaryInfo TestDescription
        {
            get { 
                return mTestDescription; 
            }
            set { Utils.AssertSerializingReport();
                mTestDescription = value;
                // Keeps the container's TestID matching the description whenever the description
                // is replaced.
                mReportedTestTrials.TestID = mTestDescription.TestID;
                }
        }

        /// <summary>
        /// Refilled from scratch by UpdateTrialSummaryTables.
        /// </summary>
        public List<TrialSummaryTable> TrialSummaryTables = new List<TrialSummaryTable>(); // cache the summary tables for quick processing

        /// <summary>
        /// Returns the full "name (id)" for the test
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string name = this.TestDescription.TestName + " (" + this.TestDescription.TestID + ")";
            return name;
        }

        /// <summary>
        /// Returns if there are images for this instance
        /// </summary>
        public bool HasImages
        {
            get
            {
                // Decided by the container's extreme stored trial result, not by the current
                // trial.
                return this.ReportedTestTrials.GetExtremeStoredTrialResult().HasImages;
            }
        }

        internal void OnDeserializedMethod(StreamingContext context)
        {
            AppDebug.Trace("test");
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportedTest()
        {
            // The summary must wrap this exact container instance so that it sees the trials
            // accumulated into it.
            mTrialSummary = new CTrialSummary( this.mReportedTestTrials );
        }
        /// <summary>
        /// This is the <b>legacy</b> code to copy information from the <b>Test</b> object into
        /// the CTrialSummary object.
        /// </summary>
        /// <param name="test"></param>
        public void CopyTestStaticInfoFrom(Test test)
        {
            mTestDescription.SetTest( test );
            mTest = test;
            mReportedTestTrials.TestID = mTestDescription.TestID;
        }
        public void CopyTestSummaryInfoFrom( ComplianceStep cstep )
        {
            Evaluator evaluator = Evaluator.Instance;
            // Both descriptors come from the step and are passed through the evaluator's variable
            // substitution before being stored.
            string shortDescriptor = evaluator.SubstituteVars( cstep.GetTestDescriptor( evaluator, cstep ) );
            string fullDescriptor = evaluator.SubstituteVars( cstep.GetShortTestDescriptor( evaluator, cstep ) );
            mTestDescription.SetDescriptors( fullDescriptor, shortDescriptor );
        }

        #region SERIALIZE
        public void PreSerialize()
        {
            this.ReportedTestTrials.PreSerialize();
        }
        public void PostDeserialize()
        {
            this.ReportedTestTrials.PostDeserialize();
        }
        #endregion

        #region TRIALDATA

        public ReportedTestTrialContainer ReportedTestTrials
        {
            get { return mReportedTestTrials; }
            set { Utils.AssertSerializingReport();
                mReportedTestTrials = value;
                // A new summary is built so that it tracks the replacement container rather than
                // the old one.
                mTrialSummary = new CTrialSummary( value );
            }
        }

        internal ReportedTestTrial CurrentTestTrial
        {
            get {
                return mCurrentTestTrial;
                }
            set { Utils.AssertSerializingReport();
                }
        }

        public CTrialSummary TrialSummary
        {
            get { return mTrialSummary; }
            set { Utils.AssertSerializingReport();
                }
        }
        public bool IsBogus
        {
            get
            {
                return mReportedTestTrials.IsBogus;
            }
        }
        public bool HasMultipleTrials
        {
            get
            {
                // True if more than one trial was counted or more than one extreme result is
                // stored.
                return this.TrialSummary.NumTrials > 1 ||
                        this.mReportedTestTrials.mExtremeTrialResults.Count > 1;
            }
        }
        [XmlIgnore]
        public CoreResultsManager CoreResultsManager
        {
            get
            {
                return mReportedTestTrials.CoreResultsManager;
            }
            set
            {
                mReportedTestTrials.CoreResultsManager = value;
            }
        }

        [XmlIgnore]
        public bool HasMultipleTrialsOnly1Extreme
        {
            get
            {
                // For example, NumTrials 5 with NumStoredTrials 1 gives true; a single-trial test
                // gives false.
                bool hasOneExtreme = TrialSummary.NumStoredTrials == 1 && TrialSummary.NumTrials > 1;
                return hasOneExtreme;
            }
        }

        public DateTime CreationTime
        {
            get { return mCreationTime; }
            set { mCreationTime = value; }
        }

        /// <summary>
        /// Add item to the current trial
        /// </summary>
        internal ReportedTestTrialItem AddItem( ComplianceStep cstep, Test test, bool bPassed, bool bAppendTrialResults, IResultNotifySink resultNotifySink )
        {
            ReportedTestTrialItem item = CurrentTestTrial.AddItem( cstep );
            if (test != null)
            {
                // Trial numbers are zero-based and come from the test while the trial is being
                // filled.
                mCurrentTestTrial.TrialNum = test.CurrentZeroBasedTrialNum;
            }
            if (cstep.IsComplianceResult)
            {
                CopyTestSummaryInfoFrom( cstep );
                if (test != null)
                {
                    if (test.Hidden)
                    {
                        IsHidden = true;
                    }
                }
            } 


            return item;
        }

        internal void AbortCurrentTrial( IResultNotifySink resultNotifySink )
        {
            // Discards the collected items; nothing reaches the container and the sink is not
            // notified.
            mCurrentTestTrial = new ReportedTestTrial();
        }

        public void ReportTable(TableData table)
        {
            TrialSummaryTable ts_table = new TrialSummaryTable(table);

            mCurrentTestTrial.UserTable = ts_table;
        }

        internal void FinishCurrentTrial( IResultNotifySink resultNotifySink)
        {
            // Finish runs before accumulation. An ArgumentException from AccumulateTrial is shown
            // to the user, and the trial is then dropped, but the sink is still notified and a new
            // trial starts. Any other exception propagates and leaves the current trial in place.
            CurrentTestTrial.Finish();
            try
            {
                mReportedTestTrials.AccumulateTrial(CurrentTestTrial);
            }
            catch (ArgumentException e)
            {
                string msg = "Invalid trial result produced.\n" +
                    "Test ID: " + mTest.Header.ID + "\n" +
                    "Test Name: " + mTest.Header.Name + "\n\n" +
                    "Reason: " + e.Message;
                UserMsg.Tell(msg, UserMsg.EMsgType.Error);
            }
            resultNotifySink.ResultAdded(this);
            mCurrentTestTrial = new ReportedTestTrial();
        }

        public Test GetTest()
        {
            return mTest;
        }
        #endregion
        internal void UpdateTrialSummaryTables()
        {
            TrialSummaryTables.Clear();
            TrialSummaryTable table = TrialSummaryTable.CreateTrialSummaryTable(this);
            table.Name = "Overall Summary ";
            // For example, with ViewFilterExtremeNTrials 10 and NumTrials 4 the count shown is 4,
            // followed by the lower-cased store-mode name.
            table.Name += string.Format("+ details of {0} " + RunMgr.I.StoreMode.ToString().ToLower() + " trials", 
                Math.Min(TestStepLib.ComplianceReporter.ViewFilterExtremeNTrials, TrialSummary.NumTrials));
            TrialSummaryTables.Add(table);
            {
                // Image summary tables follow the overall table in the list, in the order
                // CreateTrialImageSummaryTables yields them.
                IEnumerable<TrialSummaryTable> imagetables = TrialSummaryTable.CreateTrialImageSummaryTables(this);
                foreach (var imagetable in imagetables)
                {
                    TrialSummaryTables.Add(imagetable);
                }

            }
        }

        public bool WillFilesBeSavedForThisTrial(double margin)
        {
            return mReportedTestTrials.WillFilesBeSavedForThisTrial(margin);
        }

        public int GetItemId(string actualDescriptor)
        {
            // Before any trial has been accumulated, descriptor lookups are answered by the trial
            // still being filled.
            if (mReportedTestTrials.NumTrials == 0)
                return CurrentTestTrial.GetItemId(actualDescriptor);

            return mReportedTestTrials.GetItemId(actualDescriptor);
        }

        public string GetActualDescriptor(int itemId)
        {
            if (mReportedTestTrials.NumTrials == 0)
                return CurrentTestTrial.GetActualDescriptor(itemId);

            return mReportedTestTrials.GetActualDescriptor(itemId);
        }

        public void DeleteTrial(ReportedTestTrial trial)
        {
            mReportedTestTrials.Delete(trial);

            // After removing the trial from the container, the linked Test is told, so mTest must
            // be set.
            mTest.HandleOneTrialDeleted();
        }

        public void RecalcStatsFromRawData()
        {
            mReportedTestTrials.RecalcStatsFromRawData();
        }

        /// <summary>
        /// Gets the ReportedTestTrial for the associated ReportedTest. If it is an extreme, the
        /// returned object will also contain image data (net/init/finish) and possibly large
        /// amounts of overtime trend data.
        /// </summary>
        /// <param name="trialNumZeroBased"></param>
        /// <returns></returns>
        public ReportedTestTrial GetTrial(long trialNumZeroBased)
        {
            // Searches only the stored extreme trials. Any other trial number gets a new
            // placeholder with IsExtremeTrial false and that trial number. The placeholder is
            // never null and is not added to the container.
            foreach (ReportedTestTrial rtt in mReportedTestTrials.mExtremeTrialResults)
            {
                if (rtt.TrialNum == trialNumZeroBased)
                {
                    return rtt;
                }
            }
            ReportedTestTrial nonExtremeTrial = new ReportedTestTrial();
            nonExtremeTrial.IsExtremeTrial = false;
            nonExtremeTrial.TrialNum = trialNumZeroBased;
            return nonExtremeTrial;
        }
    }
}
