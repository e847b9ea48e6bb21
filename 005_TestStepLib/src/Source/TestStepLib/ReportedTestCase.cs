/*
 * Holds the results of one trial of a test. Each ComplianceStep passed to AddItem becomes either a
 * compliance item or a plain item, and the trial records whether any step asked for an image. The
 * Summary properties all read the first compliance item, so they need AddItem to have stored at
 * least one compliance result. Image items are gathered from both lists on every read, and
 * DeleteGeneratedFileReferences blanks their file names. XmlSerializer writes the public fields
 * and read/write properties and leaves out the get-only properties and those marked XmlIgnore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalroTra;
using System.Xml.Serialization;
using TestStepLib.Objects;
using TestStepLib.Steps;

namespace TestStepLib
{
    //Keep this class small.
    //We keep the orphans from growing by keeping a very
    //skinny class.
    public class ReportedTestTrial
    {
        /// <summary>
        /// Set by AddItem when any added step has NeedImage, and never cleared afterwards.
        /// </summary>
        private bool mImageRequested;
        private bool mIsComplete;
        private bool mNonExtremeSummaryPassed;
        /// <summary>
        /// Null until TrialNum is set; the TrialNum getter reports -1 in that case, and
        /// TrialNumOneBased needs a value.
        /// </summary>
        private long? mTrialNum;
        /// <summary>
        /// Receives the items from AddItem whose step is not a compliance result.
        /// </summary>
        public List<ReportedTestTrialItem> ReportedTestTrialItems = new List<ReportedTestTrialItem>();
        public List<ReportedTestTrialComplianceItem> ReportedTestTrialComplianceItems = new List<ReportedTestTrialComplianceItem>();
        /// <summary>
        /// Defaults to true, and like NonExtremeSummaryPassed it is excluded from XML output.
        /// </summary>
        private bool mIsExtremeTrial = true;
        private TrialSummaryTable mUserTable = new TrialSummaryTable();

        //CTOR
        public ReportedTestTrial()
        {
        }

        //OVERRIDE    
        public override string ToString()
        {
            string s = this.TrialName;
            return s;
        }

        // ------ Properties ------ //
        public string TrialName
        {
            get
            {
                // Arithmetic on a null nullable stays null, so an unset trial yields just "Trial
                // ", while mTrialNum 0 gives "Trial 1".
                return "Trial " + (this.mTrialNum + 1);
            }
        }

        internal void AddUserTable(TrialSummaryTable table)
        {
            this.mUserTable = table;
        }

        /// <summary>
        /// Routes the step by IsComplianceResult into one of the two lists and returns the new
        /// item, so the caller gets the same object that is stored.
        /// </summary>
        internal ReportedTestTrialItem AddItem(ComplianceStep cstep)
        {
            ReportedTestTrialItem ri = null;
            if (cstep.IsComplianceResult)
            {
                var rci = new ReportedTestTrialComplianceItem(cstep);
                ri = rci;
                this.ReportedTestTrialComplianceItems.Add(rci);
                // The check runs only after the compliance item is already in the list.
                ComplianceReporter.AssertSingleComplianceItem();
            }
            else
            {
                ri = new ReportedTestTrialItem(cstep);
                ReportedTestTrialItems.Add(ri);
            }
            // Only ever sets the flag; a later step without NeedImage does not clear it.
            if (cstep.NeedImage)
                this.mImageRequested = true;
            return ri;
        }

        /// <summary>
        /// Sets the field directly, so unlike the IsComplete setter it skips the serialization
        /// assertion.
        /// </summary>
        internal void Finish()
        {
            this.mIsComplete = true;
        }

        public long TrialNum
        {
            get
            {
                // -1 marks a trial whose number was never assigned.
                return mTrialNum ?? -1;
            }
            set
            {
                this.mTrialNum = value;
            }
        }

        public long TrialNumOneBased
        {
            get
            {
                // Reads .Value, so an unset number throws InvalidOperationException; trial number
                // 0 gives 1.
                return this.mTrialNum.Value + 1;
            }
        }

        public bool HasImages
        {
            get
            {
                // Builds the full image list on each call just to find whether any item has an
                // image.
                foreach (ReportedTestTrialItem rttpvi in this.ReportedTestTrialImageItems)
                {
                    if (rttpvi.HasImage)
                        return true;
                }
                return false;
            }
        }

        public TrialSummaryTable UserTable
        {
            get { return mUserTable; }
            set { mUserTable = value; }
        }

        //For iteration...
        public IEnumerable<ReportedTestTrialItem> ReportedTestTrialImageItems
        {
            // A new list is built on every read, with plain items first and then compliance items,
            // each kept only when HasImage is true.
            get
            {
                List<ReportedTestTrialItem> imageItems = new List<ReportedTestTrialItem>();

                foreach (ReportedTestTrialItem rttpvi in this.ReportedTestTrialItems)
                {
                    if (rttpvi.HasImage) imageItems.Add(rttpvi);
                }

                foreach (ReportedTestTrialComplianceItem rttpcvi in this.ReportedTestTrialComplianceItems)
                {
                    if (rttpcvi.HasImage) imageItems.Add(rttpcvi);
                }

                return imageItems;
            }
        }

        /// <summary>
        /// Clears ImageFile only on items that currently report an image; the items stay in their
        /// lists and only their file references are removed.
        /// </summary>
        public void DeleteGeneratedFileReferences()
        {
            foreach (ReportedTestTrialItem rttpvi in this.ReportedTestTrialItems)
            {
                if (rttpvi.HasImage) rttpvi.ImageFile = String.Empty;
            }

            foreach (ReportedTestTrialComplianceItem rttpcvi in this.ReportedTestTrialComplianceItems)
            {
                if (rttpcvi.HasImage) rttpcvi.ImageFile = String.Empty;
            }
        }

        public bool IsComplete
        {
            get
            {
                return mIsComplete;
            }
            set
            {
                // The setter makes IsComplete a read/write property that XmlSerializer writes and
                // reads back; Finish sets the field without this assertion.
                Utils.AssertSerializingReport();
                mIsComplete = value;
            }
        }

        /// <summary>
        /// Each Summary property reads element 0 of the compliance list, so an empty list throws
        /// ArgumentOutOfRangeException after the assertion call.
        /// </summary>
        public bool SummaryPassed
        {
            get
            {
                ComplianceReporter.AssertSingleComplianceItem();
                return this.ReportedTestTrialComplianceItems[0].Passed;
            }
        }

        public string SummaryActualDescriptor
        {
            get
            {
                ComplianceReporter.AssertSingleComplianceItem();
                return this.ReportedTestTrialComplianceItems[0].ActualDescriptor;
            }
        }

        public double SummaryDoubleActualValue
        {
            get
            {
                ComplianceReporter.AssertSingleComplianceItem();
                return this.ReportedTestTrialComplianceItems[0].DoubleActualValue;
            }
        }

        /// <summary>
        /// Returns the same ActualValue as SummaryActualValue.
        /// </summary>
        public string SummaryActualText
        {
            get
            {
                ComplianceReporter.AssertSingleComplianceItem();
                return this.ReportedTestTrialComplianceItems[0].ActualValue;
            }
        }

        public bool SummaryIsNumeric
        {
            get
            {
                ComplianceReporter.AssertSingleComplianceItem();
                return this.ReportedTestTrialComplianceItems[0].IsNumeric();
            }
        }

        public double SummaryDoubleMargin
        {
            get
            {
                ComplianceReporter.AssertSingleComplianceItem();
                return this.ReportedTestTrialComplianceItems[0].DoubleMargin;
            }
        }

        public ReportedTestTrialComplianceItem.eMarginStatus SummaryMarginStatus
        {
            get
            {
                ComplianceReporter.AssertSingleComplianceItem();
                return this.ReportedTestTrialComplianceItems[0].MarginStatus;
            }
        }

        public string SummaryActualValue
        {
            get
            {
                ComplianceReporter.AssertSingleComplianceItem();
                return this.ReportedTestTrialComplianceItems[0].ActualValue;
            }
        }

        public string SummaryMarginAsPercentString
        {
            get
            {
                ComplianceReporter.AssertSingleComplianceItem();
                return this.ReportedTestTrialComplianceItems[0].MarginAsPercentString;
            }
        }

        public string SummaryActualValueUnits
        {
            get
            {
                ComplianceReporter.AssertSingleComplianceItem();
                return this.ReportedTestTrialComplianceItems[0].Units;
            }
        }

        public bool ImageRequested
        {
            get { return this.mImageRequested; }
        }

        [XmlIgnore]
        public bool IsExtremeTrial
        {
            get { return this.mIsExtremeTrial; }
            set { this.mIsExtremeTrial = value; }
        }

        [XmlIgnore]
        public bool NonExtremeSummaryPassed
        {
            get { return this.mNonExtremeSummaryPassed; }
            set { this.mNonExtremeSummaryPassed = value; }
        }

        // ------ Methods ------ //
        public int GetItemId(string actualDescriptor)
        {
            // Matches against plain items only, ignoring case; a descriptor that matches nothing
            // also returns 0, the same index as the first item.
            int itemIdx = 0;
            foreach (ReportedTestTrialItem tsitem in this.ReportedTestTrialItems)
            {
                if (tsitem.ActualDescriptor.ToLower() == actualDescriptor.ToLower()) return itemIdx;
                itemIdx++;
            }
            return 0;
        }

        public string GetActualDescriptor(int itemId)
        {
            // The two raw-data IDs are checked before any list index, so they take precedence over
            // a position with the same value.
            if (itemId == CoreResultInfo.RAW_DATA_ACTUAL_VALUE_ITEM_ID)
            {
                return "Actual Value";
            }
            else if (itemId == CoreResultInfo.RAW_DATA_MARGIN_ITEM_ID)
            {
                return "Margin";
            }
            else if (this.ReportedTestTrialItems.Count > itemId)
            {
                return this.ReportedTestTrialItems[itemId].ActualDescriptor;
            }

            return string.Empty;
        }
    }
}
