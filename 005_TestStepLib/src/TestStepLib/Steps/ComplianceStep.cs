using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using RalroTra;


namespace TestStepLib.Steps
{
    /// <summary>
    /// This class represents a compliance step 
    /// in a test.  It calls the evaluator with
    /// a script and records pass/fail information
    /// and statistics.
    /// </summary>
    public class ComplianceStep : TestStep
    {
        // Remarks:
        // Normal result step has no pass limits and no PassTest, just an ActualValue
        // Compliance step should have PassTest (most common),     or PassLimits,     or TestDescriptor with no ActualText (e.g., pause for user action)
        // AlwaysFailStep has an ActualText, no PassTest, no PassLimits and no ActualValue

        #region Parameters declaration

        /// <summary>
        /// PassTest attribute is a script that returns 1 if
        /// the step passed or 0 if it failed.  For 
        /// internal results tests, this is just script set in 
        /// substeps.  It can be left empty as long as
        /// the PassLimits tag is being used.
        /// </summary>
        public string PassTest = "";

        /// <summary>
        /// TestDescriptor is used to show the thing being
        /// tested in the step title or in a report.
        /// It is also used to filter the report if
        /// only certain descriptors are desired.  Pass
        /// Limits for a good test will contain a test descriptor.
        /// </summary>
        public string TestDescriptor = "";

        public string DescriptorTag;

        /// <summary>
        /// Imagefile is the name of the image file 
        /// for this step.
        /// </summary>
        [XmlIgnore]
        public string Imagefile = "";

        public string ImageCaption
        {
            get
            {
                if (mImageCaption != null)
                    return this.Evaluator.SubstituteVars(mImageCaption);
                return ActualDescriptor;
            }
            set
            {
                mImageCaption = value;
            }
        }

        public bool HasImage
        {
            get { return Imagefile != null && Imagefile != ""; }
        }

        public void SetLimitVariables()
        {
            if (null != PassLimits)
            {
                PassLimits.SetLimitVariables(Eval);
            }
        }


        /// <summary>
        /// The Nominal attribute is used to display the
        /// Expected value and the Margins in the report.
        /// It can also be used to automatically create
        /// the Test Limits.
        /// </summary>
        public double Nominal = Double.NaN;

        /// <summary>
        /// LinkText is text typically used to display
        /// the filename of the screen capture image
        /// file in the report.  If both LinkText and 
        /// LinkFile are filled in, then LinkText will
        /// be visible in the report, but a hyperlink
        /// will be to the LinkFile.
        /// </summary>
        public string LinkText = "";

        /// <summary>
        /// Linkfile is the hyperlink to be activated
        /// for a report.
        /// </summary>
        public string LinkFile = "";


        /// <summary>
        /// If TestDescriptor is empty, this is the string used
        /// in reports as the descriptor.
        /// </summary>
        public string GetTestDescriptor(Evaluator e, ComplianceStep cs)
        {
            if (!string.IsNullOrEmpty(PassTest))
                return "Pass/Fail";

            if (TestDescriptor != null && TestDescriptor != "")
            { 
                return Eval.SubstituteVars(TestDescriptor);
            }
            else if (PassLimits != null)
            {
                PassLimits.UpdateLimits(cs);
                return PassLimits.GetTestDescriptor(e, cs);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// If TestDescriptor is empty, this is the string used
        /// in reports as the descriptor (short form).
        /// </summary>
        public string GetShortTestDescriptor(Evaluator e, ComplianceStep cs)
        {
            if (TestDescriptor != null && TestDescriptor != "")
            {
                return TestDescriptor;
            }
            else if (PassLimits != null)
            {
                PassLimits.UpdateLimits(cs);
                return PassLimits.GetShortTestDescriptor(e, cs);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// This is an add-on that will indicate if there should
        /// be a report entry if it passes.  This defaults to true.
        /// </summary>
        public bool SummaryReference = true;

        /// <summary>
        /// This flag indicates whether the units should
        /// be represented nicely or as raw numbers.
        /// </summary>
        public bool UseEngineering = true;

        /// <summary>
        /// If true, statistcs will be accumulated for this step.
        /// </summary>
        private bool mAccumulateStatistics = true;
        public bool AccumulateStatistics
        {
            get { return mAccumulateStatistics; }
            set { mAccumulateStatistics = value; }
        }


        /// <summary>
        /// Property indicating that history and statistics
        /// may be used -- i.e., the results are numeric.
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                return ((ActualText == null || ActualText == "") &&
                        (ActualValue != null && ActualValue != ""));
            }
        }

        public int TestID
        {
            get
            {
                return this.mTest.Header.ID;
            }
        }

        public string GetUnits()
        {
            if (Units == null)
                return "";
            return Units;
        }
        #endregion //parameters declaration

        #region Internal Members

        /// <summary>
        /// Makes the precision level in compliance steps available in the reporting code. 
        /// </summary>
        public static int GetPrecisionDigits(ComplianceStep cs)
        {
            return Evaluator.GetPrecisionDigits(cs.PrecisionLevel);
        }
        /// <summary>
        /// Makes the precision level in report steps available in the reporting code. 
        /// </summary>
        public static int GetPrecisionDigits(ReportMeasStep rs)
        {
            return Evaluator.GetPrecisionDigits(rs.PrecisionLevel);
        }

        private string GetFormatString()
        {
            string formatString = "#,##0.####";

            if (DecimalPoints != null)
            {
                int decimalPoints = 0;
                TranslateParam(DecimalPoints, ref decimalPoints);

                formatString = "#,##0";

                if (decimalPoints > 0)
                    formatString += ".0";

                for (int i = 1; i < decimalPoints; i++)
                    formatString += "0";
            }
            return formatString;
        }

        private void SaveScopeImage(ComplianceStep cstep, Test test)
        {
            FireNewScopeImage(this, new TestStep.ReportImageArgs(mTest, this, this.GetHashCode(), CircleRedPoints));
        }

        public override void Report()
        {
            // Do Nothing
        }

        public bool Passed
        {
            get
            {
                if (mPassed != null) 
                    return mPassed.Value;

                if (PassTest != null && PassTest != "")
                {
                    try
                    {
                        AccumulateStatistics = false;
                        if (ManualMargin && ManualMarginValue != null)
                        {
                            DoubleMargin = Eval.Evaluate(ManualMarginValue);
                        }
                        else if (Nominal != Double.NaN)
                        {
                            double actualValue = Eval.Evaluate(ActualValue);
                            DoubleMargin = -(Math.Abs(actualValue - Nominal));                   
                        }

                    }
                    catch (Exception)
                    {
                    }
                    mPassed = (( Eval.Evaluate(PassTest) == 1) ? true : false);
                }
                else
                {
                    if (PassLimits == null)
                        throw new Exception("No PassTest and no pass limits for this compliance step!\n");
                    else
                    {
                        // Quick test mode -- test some values!
                        if (AppDebug.QuickTest)
                        {
                            DoubleMargin = 0;
                            Random randomNum = new Random();
                            int numerator = randomNum.Next();
                            int denominator = int.MaxValue;
                            PassLimits.UpdateLimits(this);
                            PassLimits.Evaluate(Eval, DoubleActualValue, ref DoubleMargin);
                            DoubleActualValue = ((numerator / (denominator * 1.0)) * (PassLimits.DoubleMax - PassLimits.DoubleMin) + PassLimits.DoubleMin);
                            mPassed = PassLimits.Evaluate(Eval, DoubleActualValue, ref DoubleMargin);
                        }
                        else
                        {
                            DoubleMargin = 0;
                            PassLimits.UpdateLimits(this);

                            if (IsNAResult)
                            {
                                mActualText = "N/A";
                                this.DoubleActualValue = Double.NaN;
                                this.DoubleMargin = 100.0;
                                mPassed = true;
                            }
                            else
                            {
                                // force us to create a new actual text each time Passed is called
                                mActualText = mUserSpecifiedActualText;
                                DoubleActualValue = Eval.Evaluate(ActualValue);
                                mPassed = PassLimits.Evaluate(Eval, DoubleActualValue, ref DoubleMargin);
                            }
                        }
                    }
                }
                if (Double.IsNaN(DoubleMargin))
                {
                    Margin = null;
                }
                else
                {
                    Margin = DoubleMargin.ToString("##0.0");
                }
                return mPassed.Value;
            }
        }

        /// <summary>
        /// forces PerformStep to create a Result using the string N/A for the Actual value
        /// overrides anything the user put in as ActualText
        /// clears after the PerformStep is finished
        /// </summary>
        public bool IsNAResult
        {
            get
            {
                return mIsNAResult;
            }

            set
            {
                mIsNAResult = value;
            }
        }

        public override bool ImplementPerformStep()
        {
            mPassed = null; // Force recalculation of pass/fail.

            bool result = false;

            bool passed = false;

            try
            {
                if (this.PassLimits != null)
                {
                    this.PassLimits.UpdateLimits(this);
                }


                passed = Passed;

                bool scopeDataTooShort = false;
                if (this.NeedImage && !scopeDataTooShort)
                {
                    this.SaveScopeImage(this, mTest);
                }
                else if (Settings.GetInstance().GetAutoReport())
                {
                    FireNewResult(this, passed);
                }

                result = true; // a successful evaluation
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error in Compliance Step.\nPassTest = " + this.PassTest);
            }
            finally
            {
                mIsNAResult = false;
            }

            return result;
        }

        #region backward compatibility for pre-Compliance Result schemas

        internal bool IsComplianceResult
        {
            get
            {
                string descriptor = this.GetTestDescriptor(this.Evaluator, this);
                return (null != descriptor && string.Empty != descriptor);
            }
        }

        #endregion

        #endregion //Internal Members

        #region Actual Value and Margin

        public int RealDecimalPoints
        {
            get
            {
                int decimalpoints = 0;
                // Since DecimalPoints may have already been translated, this function can't generate any meaningful error messages to indicate that decimal points should be translated in the GUI
                TranslateParam(this.DecimalPoints, ref decimalpoints);
                return decimalpoints;
            }
        }

        private string mActualText;
        public string ActualText
        {
            get
            {
                string text = TestStepLib.Evaluator.Instance.SubstituteVars(mActualText);
                if (!string.IsNullOrEmpty(text) )
                    return text.Replace("\r", string.Empty).Replace("\n", " ");
                else
                    return text;
            }
            set
            {
                mActualText = value;
                mUserSpecifiedActualText = value;
            }
        }

        private System.Nullable<bool> mPassed = null;

        /// <summary>
        /// This is the actual value to plot for statistics 
        /// </summary>
        public string ActualValue;

        private string mActualDescriptor;
        public string ActualDescriptor
        {
            get
            {
                string descriptor = TestStepLib.Evaluator.Instance.SubstituteVars(mActualDescriptor);
                return descriptor;
            }
            set 
            {
                if (string.IsNullOrEmpty(mActualDescriptor)) // preserve the first non-empty value (i.e., null or "" does not override previous entry)
                    mActualDescriptor = value; 
            }
        }

        /// <summary>
        /// Description to display next to actual value
        /// </summary>
        public string Units;

        /// <summary>
        /// Property indicating displayed precision on reports or onscreen
        /// Either an integer that will be used for the decimal points on reports, or a string that evaluates to an integer
        /// </summary>
        public string DecimalPoints;

        /// <summary>
        /// Property indicating displayed margin on reports or onscreen
        /// Either an integer that will be used for the decimal points on reports, or a string that evaluates to an integer
        /// </summary>
        public string PrecisionLevel;

        public ComplianceLimits PassLimits;

        /// <summary>
        /// This is the delta (pass) show on the screen
        /// </summary>
        public string Margin;

        public bool NeedImage;
        public bool CircleRedPoints;
        public bool code;
        public bool InsertAtFront;

        /// <summary>
        /// If true, ManualMarginValue will be parsed and evaluatad
        /// </summary>
        public bool ManualMargin;

        /// <summary>
        /// String that might be a number or a script string returning a number
        /// </summary>
        public string ManualMarginValue;


        private string mImageCaption;

        private string mReportImageDescription;

        public string ReportImageDescription
        {
            get
            {
                if (mReportImageDescription != null)
                    return this.Evaluator.SubstituteVars(mReportImageDescription);
                return this.ImageCaption;
            }
            set
            {
                mReportImageDescription = value;
            }
        }

        public double DoubleActualValue;
        public double DoubleMargin;
        private bool mIsNAResult;

        #endregion

        #region Backup the user-typed actual text values

        private string mUserSpecifiedActualText;

        #endregion

    }
}
