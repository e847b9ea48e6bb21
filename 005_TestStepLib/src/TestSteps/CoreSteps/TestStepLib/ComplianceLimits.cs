/*
 * Holds a test's pass/fail limits as text (Max, Min, Nominal) with a limit type, turns them into
 * numbers through an Evaluator and judges a measured value against them, giving a pass flag and a
 * percent margin. Evaluate and both descriptor methods first call mComputeRealValues, which calls
 * UpdateRealValues to parse the strings into the mReal fields and mHas flags, then may round them
 * by mPrecisionLevel. UpdateLimits copies the precision from a ComplianceStep and should run
 * before Evaluate; otherwise mPrecisionLevel stays 0 and, with RoundBeforeTest on, limits and
 * value are rounded to whole numbers. Static helpers map types to and from symbolic text and check
 * that a TestLimit's precision does not swamp a nonzero limit.
 */
using RalroTra;
using System;
using System.Xml.Serialization;
using Agilent.Infiniium.AppFW.Remote;
using TestStepLib.Objects;

namespace TestStepLib.Steps
{
    public class ComplianceLimits
    {
        /// <summary>
        /// Inclusive types compare with &lt;= or &gt;= and exclusive types compare strictly;
        /// SINGLE_VALUE tests against Max only, never Min.
        /// </summary>
        public enum LimitsType
        {
            MAX_INCLUSIVE,
            RANGE_INCLUSIVE,
            MIN_INCLUSIVE,
            MAX_EXCLUSIVE,
            RANGE_EXCLUSIVE,
            MIN_EXCLUSIVE,
            SINGLE_VALUE,
        };
        public LimitsType Type;
        /// <summary>
        /// When set, Evaluate compares the magnitude of the rounded result, so -7.4 is judged as
        /// 7.4.
        /// </summary>
        public bool UseAbsoluteValue;
        /// <summary>
        /// Max and Min are expression text parsed by Evaluator.StringToDouble; null or empty means
        /// the bound is absent and its numeric value becomes 0.
        /// </summary>
        public string Max;
        public string Min;
        private string mNominal;
        /// <summary>
        /// Numeric forms of Max, Min and Nominal; they are overwritten on every UpdateRealValues,
        /// and after Evaluate or a descriptor call they may hold rounded values.
        /// </summary>
        private double mRealMax;
        private double mRealMin;
        private double mRealNominal;
        private int mPrecisionLevel;
        /// <summary>
        /// Record whether each string was non-empty; only mHasNominal changes behaviour, choosing
        /// the nominal-based margin when a single-sided bound is 0.
        /// </summary>
        private bool mHasMax;
        private bool mHasMin;
        private bool mHasNominal;

        public bool RoundBeforeTest = true;

        /// <summary>
        /// Returns a new instance with all fields of this one copied, including the cached parse
        /// results and precision settings, so the copy can be evaluated without a fresh
        /// UpdateLimits.
        /// </summary>
        public ComplianceLimits CopyFrom()
        {
            ComplianceLimits cl = new ComplianceLimits();
            cl.Max = Max;
            cl.mDecimalPts = mDecimalPts;
            cl.mHasMax = mHasMax;
            cl.mHasMin = mHasMin;
            cl.mHasNominal = mHasNominal;
            cl.Min = Min;
            cl.mPrecisionLevel = mPrecisionLevel;
            cl.mRealMax = mRealMax;
            cl.mRealMin = mRealMin;
            cl.mRealNominal = mRealNominal;
            cl.Nominal = Nominal;
            cl.RoundBeforeTest = RoundBeforeTest;
            cl.Type = Type;
            cl.UseAbsoluteValue = UseAbsoluteValue;
            return cl;
        }

        public static string LimitsTypeToString(LimitsType limitsType)
        {
            // Maps each type to its symbolic constant; a value outside the seven defined members
            // throws.
            switch (limitsType)
            {
                case LimitsType.MAX_INCLUSIVE: return MAX_INCLUSIVE_SYMBOLIC;
                case LimitsType.RANGE_INCLUSIVE: return RANGE_INCLUSIVE_SYMBOLIC;
                case LimitsType.MIN_INCLUSIVE: return MIN_INCLUSIVE_SYMBOLIC;
                case LimitsType.MAX_EXCLUSIVE: return MAX_EXCLUSIVE_SYMBOLIC;
                case LimitsType.RANGE_EXCLUSIVE: return RANGE_EXCLUSIVE_SYMBOLIC;
                case LimitsType.MIN_EXCLUSIVE: return MIN_EXCLUSIVE_SYMBOLIC;
                case LimitsType.SINGLE_VALUE: return SINGLE_VALUE_SYMBOLIC;
                default:
                    throw new ArgumentOutOfRangeException("limitsType");
            }
        }

        public static LimitsType LimitsTypeFromString(string name)
        {
            // Needs an exact match with one of the symbolic constants; null or any other text
            // falls through to MAX_INCLUSIVE, so the result alone cannot tell an unknown name from
            // a real MAX_INCLUSIVE.
            if (name == MAX_INCLUSIVE_SYMBOLIC)
            {
                return LimitsType.MAX_INCLUSIVE;
            }
            if (name == RANGE_INCLUSIVE_SYMBOLIC)
            {
                return LimitsType.RANGE_INCLUSIVE;
            }
            if (name == MIN_INCLUSIVE_SYMBOLIC)
            {
                return LimitsType.MIN_INCLUSIVE;
            }
            if (name == MAX_EXCLUSIVE_SYMBOLIC)
            {
                return LimitsType.MAX_EXCLUSIVE;
            }
            if (name == RANGE_EXCLUSIVE_SYMBOLIC)
            {
                return LimitsType.RANGE_EXCLUSIVE;
            }
            if (name == MIN_EXCLUSIVE_SYMBOLIC)
            {
                return LimitsType.MIN_EXCLUSIVE;
            }
            if (name == SINGLE_VALUE_SYMBOLIC)
            {
                return LimitsType.SINGLE_VALUE;
            }
            return LimitsType.MAX_INCLUSIVE; // Default showing an error.
        }
        public static string MakeLimitSummary(LimitsType type, string min, string max)
        {
            // Builds display text from the raw strings, unparsed; for example RANGE_INCLUSIVE with
            // "1" and "5" gives "1 <= Value <= 5", and SINGLE_VALUE uses max only.
            switch (type)
            {
                case LimitsType.MAX_INCLUSIVE: return "Value <= " + max;
                case LimitsType.RANGE_INCLUSIVE: return min + " <= Value <= " + max;
                case LimitsType.MIN_INCLUSIVE: return min + " <= Value";
                case LimitsType.MAX_EXCLUSIVE: return "Value < " + max;
                case LimitsType.RANGE_EXCLUSIVE: return min + " < Value < " + max;
                case LimitsType.MIN_EXCLUSIVE: return min + " < Value";
                case LimitsType.SINGLE_VALUE: return "Value =  " + max;
                default: throw new ArgumentOutOfRangeException("type");
            }
        }

        public double DoubleMax
        {
            get
            {
                // Returns the last parsed value, which stays at its previous value until an
                // Evaluator call refreshes it.
                return this.mRealMax;
            }
        }
        public double DoubleMin
        {
            get
            {
                return this.mRealMin;
            }
        }
        public string Nominal
        {
            get
            {
                return this.mNominal;
            }
            set
            {
                this.mNominal = value;
            }
        }

        public void UpdateLimits(ComplianceStep cs)
        {
            // Only copies settings from the step; no limit strings are parsed here.
            int decimalPts = cs.RealDecimalPoints;
            mPrecisionLevel = ComplianceStep.GetPrecisionDigits(cs);
            mDecimalPts = decimalPts;
        }

        public void SetLimitVariables(Evaluator eval)
        {
            // Parses without rounding and publishes the bounds as LimitMax and LimitMin; an absent
            // bound is published as 0.
            UpdateRealValues(eval);
            eval.SetVar("LimitMax", mRealMax);
            eval.SetVar("LimitMin", mRealMin);
        }
        /// <summary>
        /// Stays 3 until UpdateLimits or the DecimalPts setter changes it.
        /// </summary>
        private int mDecimalPts = 3;

        /// <summary>
        /// Neither precision property is serialized, so a deserialized instance keeps the defaults
        /// until UpdateLimits runs.
        /// </summary>
        [XmlIgnore]
        public int DecimalPts
        {
            get { return mDecimalPts; }
            set { mDecimalPts = value; }
        }

        [XmlIgnore]
        public int PrecisionLevel
        {
            get { return mPrecisionLevel; }
            set { mPrecisionLevel = value; }
        }

        public void UpdateRealValues(Evaluator e)
        {
            mHasMax = Max != null && Max != "";
            mHasMin = Min != null && Min != "";
            mHasNominal = Nominal != null && Nominal != "";
            // Zeroing first means a bound cleared to an empty string reads as 0 instead of keeping
            // its old value.
            mRealMax = mRealMin = mRealNominal = 0;

            if (mHasMax)
            {
                mRealMax = e.StringToDouble(Max);
            }
            if (mHasMin)
            {
                mRealMin = e.StringToDouble(Min);
            }
            if (mHasNominal)
            {
                mRealNominal = e.StringToDouble(Nominal);
            }
        }

        private void mComputeRealValues(Evaluator e)
        {
            UpdateRealValues(e);

            // Limits are rounded only for levels from -15 to 0, using the magnitude as the number
            // of decimals; Math.Round accepts 0 to 15 decimals, hence the bound. For example level
            // -2 turns Max "1.23456" into 1.23, while a positive level leaves the limits
            // unrounded.
            if (RoundBeforeTest && this.mPrecisionLevel <= 0 && Math.Abs((double)this.mPrecisionLevel) <= 15.0)
            {
                mRealMax = Math.Round(mRealMax, Math.Abs(this.mPrecisionLevel));
                mRealMin = Math.Round(mRealMin, Math.Abs(this.mPrecisionLevel));
                mRealNominal = Math.Round(mRealNominal, Math.Abs(this.mPrecisionLevel));
            }
        }
        /// <summary>
        /// Returns pass or fail and writes Margin as a percent, positive inside a single-sided
        /// limit and negative outside. For example MAX_INCLUSIVE with Max 10 gives pass and 20 for
        /// a value of 8, and fail and -20 for 12.
        /// </summary>
        public bool Evaluate(Evaluator e, double Value, ref double Margin)
        {
            mComputeRealValues(e);

            bool pass;
            double signedDelta;
            double AdjustedResult = Value;
            if(RoundBeforeTest)
            {   //Limits the precision to 15, which is all we're offering to begin with.
                // The measured value is rounded whenever the level's magnitude is at most 15,
                // whatever its sign, so a level of 3 rounds the value to 3 decimals while the
                // limits, rounded only for levels of 0 or below, are left as parsed.
                if ((Math.Abs(this.mPrecisionLevel) <= 15))
                    AdjustedResult = Math.Round(Value, Math.Abs(this.mPrecisionLevel));
                else
                    AdjustedResult = Value;
            }

            // Applied after rounding and before any comparison, so every limit type sees the
            // magnitude.
            if (UseAbsoluteValue)
            {
                AdjustedResult = Math.Abs(AdjustedResult);
            }
            switch (Type)
            {
                case LimitsType.MAX_INCLUSIVE:
                    pass = AdjustedResult <= mRealMax;
                    // Use Nominal Value if Max = 0
                    if (mRealMax == 0 && mHasNominal)
                    {
                        Margin = (AdjustedResult / mRealNominal) * 100.0;
                    }
                    else
                    {
                        Margin = (mRealMax - AdjustedResult) / Math.Abs(mRealMax) * 100.0;
                    }
                    break;
                case LimitsType.MIN_INCLUSIVE:
                    pass = AdjustedResult >= mRealMin;
                    //   Use Nominal Value if Min = 0
                    if (mRealMin == 0 && mHasNominal)
                    {
                        Margin = (AdjustedResult / mRealNominal) * 100.0;
                    }
                    else
                    {
                        // Margin is the distance above Min relative to its magnitude; Min 4 and a
                        // value of 5 give 25.
                        Margin = (AdjustedResult - mRealMin) / Math.Abs(mRealMin) * 100.0;
                    }
                    break;                        
                case LimitsType.RANGE_INCLUSIVE:
                    pass = (AdjustedResult >= mRealMin) && (AdjustedResult <= mRealMax);
                    // The signed distance from Evaluator.DeltaMargin is scaled to a percent of the
                    // span; with Min 1 and Max 5 a delta of 1 gives 25.
                    signedDelta = e.DeltaMargin(AdjustedResult, mRealMin, mRealMax);
                    Margin = signedDelta / (mRealMax - mRealMin) * 100.0;
                    break;                        
                case LimitsType.MAX_EXCLUSIVE:
                    // The same margin formulas as MAX_INCLUSIVE; only the comparison is strict, so
                    // a value equal to Max fails but still has a margin of 0.
                    pass = AdjustedResult < mRealMax; 
                    // Use Nominal Value if Max = 0
                    if (mRealMax == 0 && mHasNominal)
                    {
                        Margin = (AdjustedResult / mRealNominal) * 100.0;
                    }
                    else
                    {
                        Margin = (mRealMax - AdjustedResult) / Math.Abs(mRealMax) * 100.0;
                    }
                    break;
                case LimitsType.MIN_EXCLUSIVE:
                    // The same margin formulas as MIN_INCLUSIVE, with a strict comparison.
                    pass = AdjustedResult > mRealMin; 
                    // Use Nominal Value if Min = 0
                    if (mRealMin == 0 && mHasNominal)
                    {
                        Margin = (AdjustedResult / mRealNominal) * 100.0;
                    }
                    else
                    {
                        Margin = (AdjustedResult - mRealMin) / Math.Abs(mRealMin) * 100.0;
                    }
                    break;
                case LimitsType.RANGE_EXCLUSIVE:
                    pass = (AdjustedResult > mRealMin) && (AdjustedResult < mRealMax);
                    signedDelta = e.DeltaMargin(AdjustedResult, mRealMin, mRealMax);
                    Margin = signedDelta / (mRealMax - mRealMin) * 100.0;
                    break;
                case LimitsType.SINGLE_VALUE:
                    // Equality is decided by Utils.AreEqual rather than ==; a match always reports
                    // a margin of 100.
                    pass = Utils.AreEqual(AdjustedResult, mRealMax);
                    if (pass)
                    {
                        Margin = 100;
                    }
                    else
                    {
                        double denominator = mRealMax;
                        // A target of 0 uses 1 as divisor, so the miss is reported as an absolute
                        // difference times 100; a value of 0.3 gives -30, while a target of 2 and
                        // a value of 2.5 give -25.
                        if (denominator == 0.0)
                        {
                            denominator = 1.0;
                        }
                        Margin = 0 - Math.Abs((((AdjustedResult - mRealMax) / (denominator)) * 100));
                    }
                    break;
                default:
                    throw new Exception("This type of Limits not supported: " + Type);
            }
            return pass;            
        }
        
        /// <summary>
        /// The symbolic strings back LimitsTypeToString and LimitsTypeFromString; VALUE is the
        /// placeholder name in the descriptors.
        /// </summary>
        const string VALUE = "VALUE";
        const string MAX_INCLUSIVE_SYMBOLIC = "Value <=";
        const string RANGE_INCLUSIVE_SYMBOLIC = "<= Value <=";
        const string MIN_INCLUSIVE_SYMBOLIC = "<= Value";
        const string MAX_EXCLUSIVE_SYMBOLIC = "Value <";
        const string RANGE_EXCLUSIVE_SYMBOLIC = "< Value <";
        const string MIN_EXCLUSIVE_SYMBOLIC = "< Value";
        const string SINGLE_VALUE_SYMBOLIC = "Value = ";
        
        /// <summary>
        /// Builds the long form from the rounded limits, for example "|VALUE| &lt;= " followed by
        /// the formatted Max and the step's units when UseAbsoluteValue is set; the min types are
        /// written with &gt; or &gt;= after the name.
        /// </summary>
        public string GetTestDescriptor(Evaluator e, ComplianceStep cs)
        {
            mComputeRealValues(e);

            string rc;
            string name = VALUE;
            if (UseAbsoluteValue)
            {
                name = "|" + VALUE + "|";
            }
            int digits = ComplianceStep.GetPrecisionDigits(cs);
            switch (Type)
            {
                case LimitsType.MAX_INCLUSIVE:
                    rc = name + " <= " + Evaluator.FormatSci(cs.UseEngineering, mRealMax, digits) + cs.GetUnits();
                    break;
                case LimitsType.MIN_INCLUSIVE:                    
                    rc = name + " >= " + Evaluator.FormatSci(cs.UseEngineering, mRealMin, digits) + cs.GetUnits();
                    break;
                case LimitsType.RANGE_INCLUSIVE:
                    rc = Evaluator.FormatSci(cs.UseEngineering, mRealMin, digits) + cs.GetUnits() + " <= " + name + " <= " + Evaluator.FormatSci(cs.UseEngineering, mRealMax, digits) + cs.GetUnits();
                    break; 
                case LimitsType.MAX_EXCLUSIVE:
                    rc = name + " < " + Evaluator.FormatSci(cs.UseEngineering, mRealMax, digits) + cs.GetUnits();
                    break;
                case LimitsType.MIN_EXCLUSIVE:
                    rc = name + " > " + Evaluator.FormatSci(cs.UseEngineering, mRealMin, digits) + cs.GetUnits();
                    break;
                case LimitsType.RANGE_EXCLUSIVE:
                    rc = Evaluator.FormatSci(cs.UseEngineering, mRealMin, digits) + cs.GetUnits() + " < " + name + " < " + Evaluator.FormatSci(cs.UseEngineering, mRealMax, digits) + cs.GetUnits();
                    break;
                case LimitsType.SINGLE_VALUE:
                    rc = name + " = " + Evaluator.FormatSci(cs.UseEngineering, mRealMax, digits) + cs.GetUnits();
                    break;
                default:
                    throw new Exception("This type of Limits not supported: " + Type);
            }
            return rc;
        }

        /// <summary>
        /// Short form without a name: "[min to max]" for an inclusive range and "(min to max)" for
        /// an exclusive one, each bound followed by its units.
        /// </summary>
        public string GetShortTestDescriptor(Evaluator e, ComplianceStep cs)
        {
            mComputeRealValues(e);

            string rc;
            int digits = ComplianceStep.GetPrecisionDigits(cs);
            switch (Type)
            {
                case LimitsType.MAX_INCLUSIVE:
                    rc = "<= " + Evaluator.FormatSci(cs.UseEngineering, mRealMax, digits) + cs.GetUnits();
                    break;
                case LimitsType.MIN_INCLUSIVE:
                    rc = ">= " + Evaluator.FormatSci(cs.UseEngineering, mRealMin, digits) + cs.GetUnits();
                    break;
                case LimitsType.RANGE_INCLUSIVE:
                    rc = "[" + Evaluator.FormatSci(cs.UseEngineering, mRealMin, digits) + cs.GetUnits() + " to " + Evaluator.FormatSci(cs.UseEngineering, mRealMax, digits) + cs.GetUnits() + "]";
                    break;
                case LimitsType.MAX_EXCLUSIVE:
                    rc = "< " + Evaluator.FormatSci(cs.UseEngineering, mRealMax, digits) + cs.GetUnits();
                    break;
                case LimitsType.MIN_EXCLUSIVE:
                    rc = "> " + Evaluator.FormatSci(cs.UseEngineering, mRealMin, digits) + cs.GetUnits();
                    break;
                case LimitsType.RANGE_EXCLUSIVE:
                    rc = "(" + Evaluator.FormatSci(cs.UseEngineering, mRealMin, digits) + cs.GetUnits() + " to " + Evaluator.FormatSci(cs.UseEngineering, mRealMax, digits) + cs.GetUnits() + ")";
                    break;
                case LimitsType.SINGLE_VALUE:
                    rc = "= " + Evaluator.FormatSci(cs.UseEngineering, mRealMax, digits) + cs.GetUnits();
                    break;
                default:
                    throw new Exception("This type of Limits not supported: " + Type);
            }
            return rc;
        }

        private static ComplianceLimits.LimitsType mMakeLimitsType(string testDescriptor)
        {
            ComplianceLimits.LimitsType limitsType;

            //Have to search for more complex limit types before single value type.
            //The reason for this is when doing a Contains search for "=", single values
            // are more returned.
            if (testDescriptor.Contains(" = "))
            {
                limitsType = ComplianceLimits.LimitsType.SINGLE_VALUE;
                return limitsType;
            }

            // A range needs NumInstances to report exactly two "<"; any "=" makes the type
            // inclusive. For example "1 <= VALUE <= 5" gives RANGE_INCLUSIVE, and "VALUE >= 2"
            // contains no " = " and no "<", so it gives MIN_INCLUSIVE.
            bool isRange = StringUtils.NumInstances(testDescriptor, "<") == 2;
            bool isInclusive = testDescriptor.Contains("=");
            if (isRange)
            {
                if (isInclusive)
                {
                    limitsType = ComplianceLimits.LimitsType.RANGE_INCLUSIVE;
                }
                else
                {
                    limitsType = ComplianceLimits.LimitsType.RANGE_EXCLUSIVE;
                }
            }
            else
            {
                if (testDescriptor.Contains("<"))
                {
                    if (isInclusive)
                    {
                        limitsType = ComplianceLimits.LimitsType.MAX_INCLUSIVE;
                    }
                    else  //More likely to occur in a test
                    {
                        limitsType = ComplianceLimits.LimitsType.MAX_EXCLUSIVE;
                    }
                }
                else
                {
                    if (isInclusive)
                    {
                        limitsType = ComplianceLimits.LimitsType.MIN_INCLUSIVE;
                    }
                    else
                    {
                        limitsType = ComplianceLimits.LimitsType.MIN_EXCLUSIVE;
                    }
                }
            }
            return limitsType;
        }
        /// <summary>
        /// Checks wheter a testlimit's type is a min type type
        /// </summary>
        /// <returns></returns>
        public bool IsMinType()
        {

            // True for the MIN and RANGE types and for any value outside the three listed here.
            if (Type == LimitsType.MAX_EXCLUSIVE)
                return false;
            else if (Type == LimitsType.MAX_INCLUSIVE)
                return false;
            else if (Type == LimitsType.SINGLE_VALUE)
                return false;
            else
                return true;

        }
        /// <summary>
        /// Checks wheter a testlimit's type is a max type
        /// </summary>
        /// <returns></returns>
        public bool IsMaxType()
        {

            // True for the MAX and RANGE types and SINGLE_VALUE, so only the RANGE types are both
            // min and max.
            if (Type == LimitsType.MIN_EXCLUSIVE)
                return false;
            else if (Type == LimitsType.MIN_INCLUSIVE)
                return false;
            else
                return true;

        }
        /// <summary>
        /// Checks wheter a testlimit is a dual type
        /// </summary>
        /// <returns></returns>
        public bool IsRangeType()
        {
            return (this.IsMinType() && this.IsMaxType());
        }
        /// <summary>
        /// Checks wheter a testlimit's type is an inclusive type
        /// </summary>
        /// <returns></returns>
        public bool IsInclusive()
        {
            // SINGLE_VALUE counts as inclusive along with the three _INCLUSIVE types.
            if (Type == LimitsType.MAX_EXCLUSIVE)
                return false;
            else if (Type == LimitsType.MIN_EXCLUSIVE)
                return false;
            else if (Type == LimitsType.RANGE_EXCLUSIVE)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Make sure PrecisionLevel makes sense for a given TestLimit
        /// </summary>
        /// <param name="testLimit">TestLimit to check</param>
        /// <exception cref="FormatException"></exception>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static void ValidateTestLimit(TestLimit testLimit)
        {        

            // Checks each bound that Evaluate divides by for the type; SINGLE_VALUE checks Max
            // because that is its target.
            switch(testLimit.PassLimits.Type)
            {
                case LimitsType.MIN_INCLUSIVE:
                case LimitsType.MIN_EXCLUSIVE:
                    ComplianceLimits.mValidateTestLimit(testLimit, "Min");                    
                    break;
                case LimitsType.MAX_INCLUSIVE:
                case LimitsType.MAX_EXCLUSIVE:
                case LimitsType.SINGLE_VALUE:
                    ComplianceLimits.mValidateTestLimit(testLimit, "Max");
                    break;
                case LimitsType.RANGE_INCLUSIVE:
                case LimitsType.RANGE_EXCLUSIVE:
                    ComplianceLimits.mValidateTestLimit(testLimit, "Min");
                    ComplianceLimits.mValidateTestLimit(testLimit, "Max");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();

            }
            
        }

        private static void mValidateTestLimit(TestLimit testLimit, string nameOfValueBeingChecked)
        {
            double limitValue;
            try
            {
                // double.Parse uses the current culture, and a null string raises
                // ArgumentNullException, which the catch below does not handle.
                if (nameOfValueBeingChecked.ToLower() == "min")
                    limitValue = Math.Abs(double.Parse(testLimit.PassLimits.Min));
                else
                    limitValue = Math.Abs(double.Parse(testLimit.PassLimits.Max));

                //if limit value is 0, then precisionLevel only has to be 15 or less (see ComplianceLimits.Evaluate() ), 
                //        because a nonzero nominal value must exist and takes the 
                //        place of the limit value to comparison.
                if (limitValue == 0)
                {
                    // The name is switched so that a later error message points at Nominal, which
                    // is what Evaluate divides by when the bound is 0.
                    nameOfValueBeingChecked = "Nominal";
                    if (String.IsNullOrEmpty(testLimit.PassLimits.Nominal))
                        return; //ok, limit value and nominal are both 0, okay during math, no precisionLevel checks needed.
                    limitValue = Math.Abs(double.Parse(testLimit.PassLimits.Nominal));
                    if (limitValue == 0)
                        return; //ok, limit value and nominal are both 0, okay during math, no precisionLevel checks needed.
                }

            }
            catch (FormatException)
            {
                // Rethrown with the name of the value that failed so the message identifies it.
                throw new FormatException(nameOfValueBeingChecked + " is not a valid double.");
            }

            //Now, if we haven't returned, we know the limit or nominal value is nonzero.
            //  If the precision level rounds the limit or nominal value to 0 there will be trouble.
            
            try { double.Parse(testLimit.PrecisionLevel); }
            catch (FormatException) { throw new FormatException("PrecisionLevel is not a valid double."); }

            // The check compares the parsed PrecisionLevel with the magnitude being checked; a
            // limit of 0.005 with PrecisionLevel "0.01" throws, while Min "0", Nominal "2" and
            // PrecisionLevel "0.5" pass.
            double precisionValue = double.Parse(testLimit.PrecisionLevel);
            
            if (precisionValue > limitValue)
            {
                throw new FormatException("PrecisionLevel " + testLimit.PrecisionLevel + " rounds " + nameOfValueBeingChecked + " to 0. Choose a smaller precision level.");
            }

        }

        /// <summary>
        /// Checks to see if the test limit params will cause a double divide by 0.
        /// This check is best done after the precision level has been set.
        /// This check is best done only before running a test, not during set up of the test plan.
        /// </summary>        
        public bool NominalValueRequired()
        {
            // Returns true when a single-sided min or max bound, SINGLE_VALUE included, parses to
            // a magnitude below 1e-24; for example MIN_INCLUSIVE with Min "0". Range types always
            // return false.
            const double Tolerance = 1e-24;
            try
            {
                if (this.IsMinType() && !this.IsRangeType()) //If doing a min check
                {
                    double min = double.Parse(this.Min); //and the min is 0...
                    if (Math.Abs(min) < Tolerance)
                    {
                        return true;
                    }
                }

                if (this.IsMaxType() && !this.IsRangeType()) //if doing a max check
                {
                    double max = double.Parse(this.Max); //and the max is 0...
                    if (Math.Abs(max) < Tolerance)
                    {
                        return true;
                    }
                }
            }

            catch (System.ArgumentNullException) { } //Nothing wrong here
            catch (System.FormatException) { } //nor is there anything wrong here.
            // Reached as well when a bound is null or cannot be parsed, since both exceptions are
            // swallowed.
            return false; //if nominal is not required.
        }

    }    // end of class.
}    // end of namespace.
