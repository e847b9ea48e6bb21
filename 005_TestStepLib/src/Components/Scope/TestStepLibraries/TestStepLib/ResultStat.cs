using System;
using System.Xml.Serialization;
using RalroTra;

namespace TestStepLib
{
    public class ResultStat
    {
        private const double POS_INF = double.MaxValue;
        private const double NEG_INF = double.MinValue;
        private const string STR_POS_INF = "infinity";
        private const string STR_NEG_INF = "-infinity";

        /// <summary>
        /// Clears all stats that have been previously set
        /// </summary>
        public void ClearStat()
        {
            mCount = 0;
            mSum = mSumSq = 0;
            mMin = POS_INF;
            mMax = NEG_INF;
        }

        /// <summary>
        /// Store the Tag, Name, and Units information for this ResultStat.  Use this
        /// constructor only if the information about units is known when this ResultStat
        /// is created.
        /// </summary>
        /// <param name="tag">
        /// A string that uniquely identifies this ResultStat at the test step level.
        /// </param>
        /// <param name="name">
        /// A descriptive name for this ResultStat.
        /// </param>
        /// <param name="units">
        /// The units for this ResultStat
        /// </param>
        public ResultStat(string tag, string name, string units) : this()
        {
            mTag = tag;
            mName = name;
            mUnits = units;
        }

        /// <summary>
        /// Creates a new ResultStat and calls ClearStat() to set all values to zero
        /// </summary>
        public ResultStat()
        {
            ClearStat();
        }

        /// <summary>
        /// Adds a value to the list of results
        /// </summary>
        /// <param name="Value">The value to add to this ResultStat</param>
        public void AddStat(double Value)
        {
            if (double.IsNaN(Value))
                return;

            mSum += Value;
            mSumSq += (Value * Value);
            mCount++;

            if (Value > mMax)
                mMax = Value;

            if (Value < mMin)
                mMin = Value;
        }

        /// <summary>
        /// Adds a positive infinity to the list of results
        /// </summary>
        public void AddPositiveInfinity()
        {
            mIncludesPositiveInfinity = true;

            mCount++;
            mMax = POS_INF;
            mSum = POS_INF;
            mSumSq = POS_INF;
        } // AddPositiveInfinity()

        /// <summary>
        /// Adds a negative infinity to the list of results
        /// </summary>
        public void AddNegativeInfinity()
        {
            mIncludesNegativeInfinity = true;

            mCount++;
            mMin = NEG_INF;
            mSum = NEG_INF;
            mSumSq = NEG_INF;
        } // AddNegativeInfinity()

        /// <summary>
        /// Returns the short Name of the stat with the units appended.  This is useful
        /// when the stat has been previously set using the SetValue() function.
        /// </summary>
        public string NameWithUnits
        {
            get
            {
                if ( ( Units == null ) || (Units.Equals(string.Empty)) )
                {
                    return Name;
                } // if

                return (string.Format("{0} ({1})", Name, Units));
            } // get
        } // NameWithUnits

        private string mUnits = string.Empty;
        public double Sum { get { return mSum; } } // Sum

        public string Tag
        {
            get { return mTag; }
            set
            {
                Utils.AssertSerializingReport();
                mTag = value;
            }
        }

        public string Name
        {
            get { return mName; }
            set
            {
                Utils.AssertSerializingReport();
                mName = value;
            }
        }

        public string Units
        {
            get { return mUnits; }
            set
            {
                Utils.AssertSerializingReport();
                mUnits = value;
            }
        }

        public void SetUnits( string units )
        {
            mUnits = units;
        }

        public long Count { get { return mCount; } } // Count

        public double Average
        {
            get
            {
                if (mIncludesPositiveInfinity) return (POS_INF);
                if (mIncludesNegativeInfinity) return (NEG_INF);
                return ( mSum / mCount );
            }
        } // Average
        public string AverageFormatted
        {
            get {
                if (mIncludesPositiveInfinity) return (STR_POS_INF);
                if (mIncludesNegativeInfinity) return (STR_NEG_INF);
                return (string.Format("{0}{1}", Utils.FormatString(Average, true), Units)); 
            }
        }
        public double StdDev
        {
            get
            {
                if (mIncludesPositiveInfinity) return (POS_INF);
                if (mIncludesNegativeInfinity) return (NEG_INF);
                return (Math.Sqrt((mCount * mSumSq - Math.Pow(mSum, 2)) / (mCount * ( mCount - 1 ) ) ) );
            }
        } // StdDev
        public string StdDevFormatted
        {
            get
            {
                if (mIncludesPositiveInfinity) return (STR_POS_INF);
                if (mIncludesNegativeInfinity) return (STR_NEG_INF);
                return (string.Format("{0}{1}", Utils.FormatString(StdDev, true), Units));
            }
        } //StdDevFormatted

        public double Range { get { return (mMax - mMin); } } // Range
        public string RangeFormatted
        {
            get
            {
                if (mIncludesPositiveInfinity) return (STR_POS_INF);
                if (mIncludesNegativeInfinity) return (STR_NEG_INF);
                return(string.Format("{0}{1}", Utils.FormatString(Range, true), Units)); 
            }
        }

        public double Max { get { return (mMax); } }
        public string MaxFormatted
        {
            get
            {
                if (mIncludesPositiveInfinity) return (STR_POS_INF);
                return(string.Format("{0}{1}", Utils.FormatString(Max, true), Units));
            }
        }

        public double Min { get { return (mMin); } }
        public string MinFormatted
        {
            get
            {
                if (mIncludesNegativeInfinity) return (STR_NEG_INF);
                return (string.Format("{0}{1}", Utils.FormatString(Min, true), Units));
            }
        }

        public string SumFormatted
        {
            get
            {
                if (mIncludesPositiveInfinity) return (STR_POS_INF);
                if (mIncludesNegativeInfinity) return (STR_NEG_INF);
                return(string.Format("{0}{1}", Utils.FormatString(Sum, true), Units));
            }
        }
        private string mTag;
        private string mName;
        public double mSum, mSumSq, mMin, mMax;
        public long mCount;
        public int OrderNum;  // Added so that we can order the permutation results for a test

        private bool mIncludesPositiveInfinity, mIncludesNegativeInfinity;
    } // ResultStat

} // TestStepLib
