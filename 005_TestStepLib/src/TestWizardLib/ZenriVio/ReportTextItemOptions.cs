using System;

namespace TestStepLib.Objects
{
    /// <summary>
    /// A text item that a plug-in reports for the running test (IRun.ReportTextItem):
    /// a caption and its value, shown with the test's results.
    /// </summary>
    [Serializable]
    public class ReportTextItemOptions
    {
        private string mCaption = string.Empty;
        private string mValue = string.Empty;
        private bool mSummaryReference = true;

        /// <summary>The caption of the item (its actual descriptor).</summary>
        public string Caption
        {
            get { return mCaption; }
            set { mCaption = value; }
        }

        /// <summary>The text reported.</summary>
        public string Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        /// <summary>Whether the item is also shown in the test's summary table.</summary>
        public bool SummaryReference
        {
            get { return mSummaryReference; }
            set { mSummaryReference = value; }
        }
    }
}
