/*
 * Adds an image file to the test report, using the filename and caption after variable
 * substitution. A missing file is skipped and still counts as success. Otherwise the file is
 * reported, optionally deleted, and marked by the summary-reference flag.
 */
using RalroTra;
using System;
using System.IO;
using System.Xml.Serialization;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Saves an image
    /// </summary>
    public class ReportImageStep : TestStep
    {
        public bool DeleteOriginal = true;

        public string Filename = "";
        public string Caption = "";

        /// <summary>
        /// Kept as a string so it can hold a variable reference; it is translated to a bool before
        /// use.
        /// </summary>
        [XmlAttribute("SummaryReference")]
        public string mSummaryRef = "false";

        /// <summary>Create the ReportImageStep</summary>
        public ReportImageStep() : base() { }

        /// <summary> Adds an image file to the report </summary>
        public override bool ImplementPerformStep()
        {
            string filename = Eval.SubstituteVars(Filename);

            //only save if the file exists
            if (!File.Exists(filename))
            {
                // A missing image is not treated as a failure.
                return true;
            }

            bool retVal = false;

            bool param = false;
            this.TranslateParam(this.mSummaryRef, ref param);

            try
            {
                this.ReportImageFile(Eval.SubstituteVars(this.Filename), Eval.SubstituteVars(this.Caption), true, this.DeleteOriginal, param);
                retVal = true;
            }
            catch (RalroTra.Utilities.UserCancelledTestException e)
            {
                // User cancellation is passed up so it can stop the run. Other errors are only
                // logged and make the step return false.
                throw e;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error adding image file to report\n" + this.Filename);
            }
            return retVal;
        }
    }
}
