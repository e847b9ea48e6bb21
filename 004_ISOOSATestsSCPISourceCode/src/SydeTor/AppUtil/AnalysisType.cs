/*
 * Holds shared analysis helpers: an eye-location enum with case-insensitive parsing and display
 * names, SI prefix multipliers, and two read-only result holders for jitter and statistics. Each
 * holder's Valid flag is true only when the full constructor is used; the parameterless
 * constructor yields an all-zero, invalid result. The fields are set only in constructors, so a
 * result never changes after it is created.
 */
using System;
using Sys = System;

namespace RalroTra
{
    public class AnalysisType
    {
        #region Result Class

        /// <summary>
        /// ENUM_SIZE comes after the real locations and equals their count including UNKNOWN (5);
        /// UNKNOWN is the value returned when parsing fails.
        /// </summary>
        public enum EEyeLocation
        {
            UNKNOWN,
            TOP,
            BOTTOM,
            LEFT,
            RIGHT,
            ENUM_SIZE,
        }

        /// <summary>
        /// Names are checked before Enum.Parse, so only exact member names pass (e.g. "left" gives
        /// LEFT). Numeric text such as "2", a null input, or any other string reports an internal
        /// error and returns UNKNOWN instead of throwing. "enum_size" is accepted, because it is a
        /// member name.
        /// </summary>
        public static EEyeLocation ToEEyeLocation(string strEnumValue)
        {
            if (Array.Exists(Sys.Enum.GetNames(typeof(EEyeLocation)), s => string.Equals(s, strEnumValue, StringComparison.OrdinalIgnoreCase)))
            {
                return (EEyeLocation)Sys.Enum.Parse(typeof(EEyeLocation), strEnumValue, true);
            }
            else
            {
                UserMsg.Tell("Unknown EEyeLocation parameter: " + strEnumValue, UserMsg.EMsgType.InternalError);
                return (EEyeLocation.UNKNOWN);
            }
        }
        /// <summary>
        /// UNKNOWN, ENUM_SIZE and any out-of-range value map to an empty string. The four real
        /// locations round-trip through ToEEyeLocation, because parsing ignores case.
        /// </summary>
        public static string ToString(EEyeLocation eEyeLocation)
        {
            switch (eEyeLocation)
            {
                case EEyeLocation.TOP:    
                    return ("Top");
                case EEyeLocation.BOTTOM:
                    return ("Bottom");
                case EEyeLocation.LEFT:   
                    return ("Left");
                case EEyeLocation.RIGHT:  
                    return ("Right");
                default:                  
                    return ("");
            }
        }

        /// <summary>
        /// Multiply a scaled value by one of these to get base units, or divide to get scaled
        /// units; e.g. 2.5e-12 / PICO gives 2.5.
        /// </summary>
        public const double KILO = 1e+3;
        public const double MEGA = 1e+6;
        public const double GIGA = 1e+9;
        public const double TERA = 1e+12;
        public const double PETA = 1e+15;
        public const double EXA = 1e+18;
        public const double ZETTA = 1e+21;
        public const double YOTTA = 1e+24;
        public const double MILI = 1e-3;
        public const double MICRO = 1e-6;
        public const double NANO = 1e-9;
        public const double PICO = 1e-12;
        public const double FEMTO = 1e-15;
        public const double ATTO = 1e-18;
        public const double ZEPTO = 1e-21;
        public const double YOCTO = 1e-24;

        /// <summary>
        /// Temp class to replace GDF implementation
        /// </summary>
        public class JitterResult
        {
            #region Constructors
            /// <summary>
            /// Leaves Valid false and every measure at 0.0, marking a missing jitter result.
            /// </summary>
            public JitterResult()
            {
            }

            /// <summary>
            /// Marks the result valid without checking the values; Transitions is held as a double,
            /// not as a count type.
            /// </summary>
            public JitterResult(double nTJ, double nRJ, double nDJ, double nISI, double nTransitions)
            {
                m_bValid = true;
                m_nTJ = nTJ;
                m_nRJ = nRJ;
                m_nDJ = nDJ;
                m_nISI = nISI;
                m_nTransitions = nTransitions;
            }
            #endregion

            #region Properties
            public bool Valid
            {
                get { return m_bValid; }
            }

            public double TJ
            {
                get { return m_nTJ; }
            }

            public double RJ
            {
                get { return m_nRJ; }
            }

            public double DJ
            {
                get { return m_nDJ; }
            }

            public double ISI
            {
                get { return m_nISI; }
            }

            public double Transitions
            {
                get { return m_nTransitions; }
            }
            #endregion

            #region Private Members
            private bool m_bValid = false;
            private double m_nTJ = 0.0;
            private double m_nRJ = 0.0;
            private double m_nDJ = 0.0;
            private double m_nISI = 0.0;
            private double m_nTransitions = 0.0;
            #endregion
        }

        /// <summary>
        /// Temp class to replace GDF implementation
        /// </summary>
        public class Stats
        {
            #region Constructors
            /// <summary>
            /// Leaves Valid false and every statistic at zero, so callers must check Valid before
            /// trusting Min, Max or Mean.
            /// </summary>
            public Stats()
            {
            }

            /// <summary>
            /// Marks the statistics valid as given, with no check that nMin &lt;= nMean &lt;= nMax
            /// or that nCount is non-negative.
            /// </summary>
            public Stats(double nMin, double nMax, double nMean, double nStd, double nCount)
            {
                m_bValid = true;
                m_nMin = nMin;
                m_nMax = nMax;
                m_nMean = nMean;
                m_nStd = nStd;
                m_nCount = nCount;
            }
            #endregion

            #region Properties
            public bool Valid
            {
                get
                {
                    return m_bValid;
                }
            }

            public double Min
            {
                get
                {
                    return m_nMin;
                }
            }

            public double Max
            {
                get
                {
                    return m_nMax;
                }
            }

            public double Mean
            {
                get
                {
                    return m_nMean;
                }
            }

            public double Std
            {
                get
                {
                    return m_nStd;
                }
            }

            public double Count
            {
                get
                {
                    return m_nCount;
                }
            }
            #endregion

            #region Private Members
            private bool m_bValid = false;
            private double m_nMin = 0.0;
            private double m_nMax = 0.0;
            private double m_nMean = 0.0;
            private double m_nStd = 0.0;
            private double m_nCount = 0;
            #endregion
        }
        #endregion
    }
}
