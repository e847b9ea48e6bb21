using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable class that represents the result of test execution.
    /// </summary>
    [Serializable]
    public class MeasurementResult
    {
        [Browsable( false )]
        public MeasurementResult()
        {
            mTestId = 0;
            mParameterName = string.Empty;
            mActualValue = 0;
            mMargin = 0;
            mMarginApplicable = false;
            mPassed = false;
            mImageFiles = new ReadOnlyCollection<string>( new List<string>() );
        }

        [Browsable( false )]
        public MeasurementResult(
            int testID,
            string testName,
            string parameterName,
            long trialNum,
            string actualText,
            double actualValue,
            bool isNumeric,
            double margin,
            bool marginApplicable,
            bool passed,
            ReadOnlyCollection<string> imageFiles,
            TestLimits limits
            )
        {
            this.mTestId = testID;
            this.mTestName = testName;

            this.mParameterName = parameterName;
            this.mTrialNum = trialNum;

            this.mActualValue = actualValue;
            this.mActualText = actualText;

            this.mIsNumeric = isNumeric;
            this.mMargin = margin;
            this.mMarginApplicable = marginApplicable;
            this.mPassed = passed;
            this.mImageFiles = imageFiles;

            if ( this.mIsNumeric )
            {
                this.mActualText = this.mActualValue.ToString();
            }
            this.mTestLimits = limits;
        }

        private readonly double mActualValue;
        private readonly string mActualText;
        private readonly bool mIsNumeric;
        private readonly ReadOnlyCollection<string> mImageFiles;
        private readonly double mMargin;
        private readonly bool mMarginApplicable;
        private readonly string mTestName;
        private readonly string mParameterName;
        private readonly bool mPassed;
        private readonly List<ExtraDataPoint> mExtraData = new List<ExtraDataPoint>();
        private readonly int mTestId;
        private readonly long mTrialNum;
        private readonly TestLimits mTestLimits;
        private readonly TableData mTableData = new TableData();

        /// <summary>
        /// Gets the test ID that corresponds to the TestIds that could be
        /// used with IRemoteAte.EnableTest
        /// </summary>
        public int TestId
        {
            get { return mTestId; }
        }

        /// <summary>
        /// Gets the test name.
        /// </summary>
        public string TestName
        {
            get { return mTestName; }
        }

        /// <summary>
        /// Gets the test parameter, or string.Empty if there is no parameter.
        /// </summary>
        public string ParameterName
        {
            get { return mParameterName; }
        }

        /// <summary>
        /// Gets the trial number.
        /// </summary>
        public long TrialNum
        {
            get { return mTrialNum; }
        }

        /// <summary>
        /// Return the actual result value.
        /// </summary>
        public double ActualValue
        {
            get { return mActualValue; }
        }

        /// <summary>
        /// Returns an array of strings with the absolute paths of any images
        /// that may have been captured for this test execution result.
        /// The images are formatted as png files.
        /// </summary>
        public string[] ImageFiles
        {
            get
            {
                string[] images = new string[mImageFiles.Count];
                mImageFiles.CopyTo( images, 0 );
                return images;
            }
        }

        /// <summary>
        /// Returns the margin for numeric results, if margin testing is enabled.  If not defined returns 0.
        /// </summary>
        public double Margin
        {
            get { return mMargin; }
        }
        
        /// <summary>
        /// Returns true if margin was considered in the pass/fail status of this result.
        /// </summary>
        public bool MarginApplicable
        {
            get { return mMarginApplicable; }
        }

        /// <summary>
        /// Return true/false according to the pass/fail status of this result.
        /// </summary>
        public bool Passed
        {
            get { return mPassed; }
        }

        /// <summary>
        /// Returns the Extra Data name/value pairs collected during the test
        /// </summary>
        public ExtraDataPoint[] ExtraData
        {
            get
            {
                var points = new ExtraDataPoint[mExtraData.Count];
                mExtraData.CopyTo( points, 0 );
                return points;
            }
        }

        /// <summary>
        /// Gets the actual result as a string.
        /// </summary>
        public string ActualText
        {
            get { return mActualText; }
        }

        /// <summary>
        /// Gets a value indicating whether the result is a numeric value.
        /// If false, then the result is in the <see cref="ActualText"/> property.
        /// If true, the result value is in the <see cref="ActualValue"/> property.
        /// </summary>
        public bool IsNumeric
        {
            get { return mIsNumeric; }
        }

        /// <summary>
        /// If this result was evaluated for a numeric measurement, this property returns
        /// the limits that were in effect when the result was evaluated to pass/fail.
        /// Limits are set in the GUI via clicking on the <b>Limits ...</b> button in the
        /// setup dialog for a given measurement.
        /// </summary>
        public TestLimits TestLimits
        {
            get { return mTestLimits; }
        }

        /// <summary>
        /// Gets the table data associated with the measurement result.
        /// </summary>
        public TableData TableData
        {
            get { return mTableData; }
        }

        public override string ToString()
        {
            string retStr = "TestID=" + TestId +
                            ", TestName=" + TestName +
                            ",TrialNum=" + mTrialNum +
                            ",Passed=" + Passed +
                            (MarginApplicable ? ",Margin=" + Margin : string.Empty) +
                            ",'" + ParameterName + "'=" + ActualValue;

            if ( mTestLimits != null && mTestLimits.Valid )
            {
                retStr += ",(Limits: " + mTestLimits + ")";
            }

            foreach ( ExtraDataPoint point in ExtraData )
            {
                retStr += ",'" + point.Name + "'=" + point.Value;
            }

            if ( ImageFiles.Length > 0 )
            {
                retStr += ",ImageFiles=";
                foreach ( string imagePath in ImageFiles )
                {
                    retStr += imagePath + " ";
                }
            }

            retStr += mTableData.ToString();
            
            retStr = retStr.TrimEnd( ' ' );
            return retStr;
        }
        
        [Browsable( false )]
        public void AddExtraData( ExtraDataPoint extraDataPoint )
        {
            mExtraData.Add( extraDataPoint );
        }
    }
}
