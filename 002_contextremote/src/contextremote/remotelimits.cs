using System;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Serializable class that represents a set of test limits which can be used
    /// to evaluate test results.
    /// </summary>
    [Serializable]
    public class TestLimits
    {
        private double? mMin = null;
        private double? mMax = null;

        private readonly bool mInclusive;

        private readonly bool mPassFail;

        public TestLimits()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TestLimits(
            bool hasMin,
            double min,
            bool hasMax,
            double max,
            bool inclusive
            )
        {
            if ( hasMin )
            {
                mMin = min;
            }

            if ( hasMax )
            {
                mMax = max;
            }

            this.mInclusive = inclusive;

            this.mPassFail = !hasMin && !hasMax;
        }

        /// <summary>
        /// Returns <b>true</b> if limits are set with Pass/Fail semantics, or <b>false</b> if
        /// limits are set with Inclusive/Exclusive semantics with a minimum and maximum.
        /// </summary>
        public bool PassFail
        {
            get { return mPassFail; }
        }


        public bool HasMin
        {
            get { return mMin != null; }
        }

        /// <summary>
        /// Returns <b>true</b> if the limits include a maximum limit.
        /// </summary>
        public bool HasMax
        {
            get { return mMax != null; }
        }

        /// <summary>
        ///  Returns the minimum limit or valid only if <see cref="HasMin" /> is <b>true</b>.
        /// </summary>
        public double Min
        {
            get { return mMin.Value; }
        }

        /// <summary>
        /// Returns the maximum limit or valid only if <see cref="HasMax" /> is <b>true</b>.
        /// </summary>
        public double Max
        {
            get { return mMax.Value; }
        }

        /// <summary>
        /// Returns <b>true</b> if the limits are inclusive limits or <b>false</b>
        /// if the limits are exclusive.
        /// </summary>
        public bool Inclusive
        {
            get { return mInclusive; }
        }

        /// <summary>
        /// If valid is <b>false</b>, the fields <see cref="PassFail" />, <see cref="Inclusive" />,
        /// <see cref="Max" />, <see cref="Min" />, <see cref="HasMax" />, and <see cref="HasMin" />
        /// are undefined.
        /// </summary>
        public bool Valid
        {
            get { return HasMin || HasMax || PassFail; }
        }

        public override string ToString()
        {
            if ( !Valid )
            {
                return string.Empty;
            }

            string limitSpec = string.Empty;
            if ( HasMin )
            {
                limitSpec += "Min=" + Min;
            }
            if ( HasMax )
            {
                if ( !string.IsNullOrEmpty( limitSpec ) )
                {
                    limitSpec += " ";
                }
                limitSpec += "Max=" + Max;
            }
            if ( !string.IsNullOrEmpty( limitSpec ) )
            {
                limitSpec += " ";
            }

            if ( PassFail )
            {
                limitSpec += "Pass/Fail";
            }
            else
            {
                limitSpec += "Inclusive=" + Inclusive;
            }

            return limitSpec;
        }
    }
}
