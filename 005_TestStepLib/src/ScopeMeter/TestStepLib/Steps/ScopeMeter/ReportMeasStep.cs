using System;

using RalroTra;


namespace TestStepLib.Steps
{
    ///	<summary>
    ///	all the parameters for the ReportMeasStep class.
    ///	</summary>
	public class ReportMeasStep
		: TestStep
	{
		private string mActualText;

        /// <summary>
        /// Actual Value
        /// </summary>
		public string ActualValue;

        /// <summary>
        /// Actual Text
        /// </summary>
        public string ActualText
        {
            set { mActualText = value; }
            get 
            {
                string result = Evaluator.Instance.SubstituteVars(mActualText);
                if (!String.IsNullOrEmpty(result))
                    // replace line breaks with spaces for readability and so that the summary table (which doesn't show the images)
                    // shows complete info
                    return result.Replace("\r", String.Empty).Replace("\n", " ");
                else
                    return result;
            }
        }

        /// <summary>
        /// Compute summary stats (like mean, max and min)
        /// </summary>
        public bool ComputeSummaryStats
        {
            get { return mComputeSummaryStats; }
            set { mComputeSummaryStats = value; }
        }

        /// <summary>
        /// Actual Descriptor
        /// </summary>
        public string ActualDescriptor = String.Empty;

        /// <summary>
        /// Link Txt
        /// </summary>
        public string LinkText = "";

        /// <summary>
        /// Link File
        /// </summary>
        public string LinkFile = "";

        /// <summary>
        /// Used to figure out if this reportMeas link is being used as a reference
        /// for a test-wide summary table. 
        /// </summary>
        public bool SummaryReference = true;

        /// <summary>
        /// Used to indicate whether or not a summary stat should be computed on this attempt
        /// to report.  This flag only used if SummaryReference is "true".
        /// </summary>
        private bool mComputeSummaryStats = true;

        public bool NeedImage;

        /// <summary>
        /// Units for measurement value.
        /// </summary>
        public string Units;

        /// <summary>
        /// DecimalPoints for measurement value.
        /// </summary>
        public string DecimalPoints;

        /// <summary>
        /// Specifies engineering metric to be used when outputting numeric results
        /// </summary>
        public bool UseEngineering = true;

        /// <summary>
        /// Precision Level
        /// </summary>
        public string PrecisionLevel;

        public ReportMeasStep()
        {
        }

		private int mGetPrecisionDigits()
		{
            int precisionDigits = -3;
            if (PrecisionLevel != null && PrecisionLevel != "")
            {
                double precisionNumber = Double.Parse(PrecisionLevel);
                precisionDigits = (int)Math.Log10(precisionNumber);
            }
            return precisionDigits;
        }

        /// <summary>
        /// Gets actual value as string
        /// </summary>
        /// <returns></returns>
        public string GetActualValue()
        {
            string stringActualValue;


            int numDigits = ComplianceStep.GetPrecisionDigits(this);
            if (ActualText != null && ActualText != "")
            {
                stringActualValue = Eval.SubstituteVars(ActualText);
            }
            else if (ActualValue != null && ActualValue != "")
            {
                double result = mTest.Evaluator.Evaluate(ActualValue);
                string tmpString = Evaluator.FormatSci(result, numDigits);
                stringActualValue = tmpString + GetUnits();
            }
            else
            {
                stringActualValue = "";
            }
            return stringActualValue;
        }

        public string GetUnits()
        {
            if (Units == null)
                return "";
            return Units;
        }

        /// <summary>
        /// This is where all the work is done for the ReportMeasStep.
        /// </summary>
        /// <returns>true if measurement was sucessfully evaluated, 
        /// otherwise false.</returns>
        public override bool ImplementPerformStep()
        {
            bool returnValue = false;

            try
            {
                if (Settings.GetInstance().GetAutoReport())
                {
                    ComplianceStep result = new ComplianceStep();
                    result.ActualDescriptor = Eval.SubstituteVars(ActualDescriptor);
                    result.Units = Units;
                    if (ActualText != null && ActualText != "")
                    {
                        result.ActualText = Eval.SubstituteVars(ActualText);
                        result.ActualValue = result.ActualText;
                        result.SummaryReference = this.SummaryReference;
                        result.AccumulateStatistics = false;
                    }
                    else
                    {
                        try
                        {
                            result.DoubleActualValue = Eval.Evaluate(ActualValue);
                            result.ActualValue = result.DoubleActualValue.ToString();
                            result.PrecisionLevel = PrecisionLevel;
                            result.SummaryReference = SummaryReference;
                            result.AccumulateStatistics = SummaryReference ? ComputeSummaryStats : false;
                        }
                        catch (Exception)
                        {
                            result.DoubleActualValue = double.NaN;
                            result.ActualValue = "";
                            if (NeedImage)
                            {
                                result.ActualText = "";
                                result.SummaryReference = false;
                            }
                            else
                            {
                                result.ActualText = "(no value)";
                            }
                        }
                    }
                    result.LinkText = this.LinkText;
                    result.LinkFile = this.LinkFile;
                    if (NeedImage)
                    {
                        FireNewScopeImage(this, new TestStep.ReportImageArgs(mTest, result, result.GetHashCode(), false));
                    }
                    else
                    {
                        FireNewResult(this, new TestStep.ReportResultArgs(mTest, result, true));
                    }
                }
                returnValue = true;
            }
            catch (RalroTra.Utilities.UserCancelledTestException e)
            {
                throw e;
            }
            // no test failures from this step; just assume that failure to
            // render results are something to ignore
		    catch (Exception e)
		    {
				AppDebug.DoException(e, "Error adding results to report\n");
		    }

            return returnValue;
        }


    }
}
