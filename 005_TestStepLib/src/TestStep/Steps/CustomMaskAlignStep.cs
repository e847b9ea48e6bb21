using System;
using System.Xml.Serialization;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Summary description for CustomMaskAlignStep.
    /// </summary>
    public class CustomMaskAlignStep : TestStep
    {
        // this defines the maximum number of times we'll be allowed to re-read a mask segment's
        // count failures count, when trying to hunt out the >0 / 0 transition.
        private const int MAX_LOOP_COUNT=15;

        //~~~ CONFIGURATION VARIABLES ~~~
        public enum AlignRules
        {
            NO_ADJUSTMENTS_ALLOWED=0,
            SLIDE_MASK_ALLOWED,
            STRETCH_MASK_ALLOWED
        }

        public enum Direction
        {
            Down=0,
            Up,
            Unknown
        }

        public enum XNormMethod
        {
            NO_NORMALIZATION=0,
            T_FIRST_EDGE,
            T_MAX,
            T_MIN,
            CUSTOM_VALUE
        }

        public enum YNormMethod
        {
            NO_NORMALIZATION=0,
            VMAX,
            VMIN,
            VTOP,
            VBASE,
            CUSTOM_VALUE
        }

        //~~~ XML SERIALIZABLE DATA MEMBERS ~~~
        public string NumAlignWaveforms;

        //-- Align Rules
        public AlignRules AlignRuleX;
        public AlignRules AlignRuleY;

        //-- Normalization Function Methods
        public YNormMethod NormMethodY1;
        public YNormMethod NormMethodY2;
        public XNormMethod NormMethodX;

        public string CustomValueY1;
        public string CustomValueY2;
        public string CustomValueX1;

        //-- Expert Knobs
        public string ForceScreenXStep;
        public bool FunctionAlign=false;

        //-- Convergence Limits for Post Normalization Alignment Settings
        public string MinY2;
        public string MaxY2;
        public string YStep; // relative to normalized values

        private double mRealMinY2;
        private double mRealMaxY2;
        private double mRealYStep;

        //-- Result Limits for Slide Mask X
        public double MaxXSlideRadius;
        public double XStep;   // size of maximum search-step to initialize X search

        //-- Result Variable
        public string ResultVariable;

        //-- Data channel used for function-based alignment
        public string DataChan = "CHAN1";

        //-- count of failures during last alignment operation (used with result variable)
        private int mTotalFailures=0;

        //~~~ Public Methods ~~~
        public override bool ImplementPerformStep()
        {
            // A null string leaves the previous run's value, or 0.0 on the first run. Bad text
            // throws here, outside the try in Align().
            if (MinY2!=null)
                mRealMinY2 = double.Parse(Eval.SubstituteVars(MinY2));

            if (MaxY2!=null)
                mRealMaxY2 = double.Parse(Eval.SubstituteVars(MaxY2));

            if (YStep!=null)
                mRealYStep = double.Parse(Eval.SubstituteVars(YStep));

            bool rc = Align();

            //-- optionally store failure count in result variable
            if ((ResultVariable!=null)  &&  (ResultVariable!="") )
            {
                string realResultVariable = Eval.SubstituteVars(ResultVariable);
                // For a ResultVariable of "M1", the count is stored as "M1_TotalFailures". The
                // count comes from the last successful Align(); an exception there leaves the
                // earlier value.
                Eval.SetVar(realResultVariable+"_TotalFailures",(double)mTotalFailures);
            }

            return rc;
        }

        //~~~ Mask Alignment Private Members ~~~
        //~~~~~~~~~~~~~~~~

        public int NumFailures(RalroTra.Sicl IO)
        {
            // Regions are addressed from 1. Counts are read as doubles and truncated. Zero regions
            // give zero failures.
            string retStr = IO.Query(":MTES:NREGIONS?");
            int     NumRegions = (int)(double.Parse(retStr));

            int result = 0;
            for (int i=0; i<NumRegions; i++)
            {
                retStr = IO.Query(":MTES:COUNT:FAILURES? REGION" + (i+1));
                int numFails = (int)( double.Parse(retStr) );
                result += numFails;
            }
            return result;
        }

        /// <summary>
        /// Recursive walk toward fewer failures, one step per call, bounded only by min and max. It
        /// returns true at zero failures or when neither side is clearly better. It returns false
        /// on hitting a limit or on a worsening reading. The instrument is not restored to the best
        /// value.
        /// </summary>
        public bool AlignMinSearch(RalroTra.Sicl IO, ref Direction dir, string cmd, int minFail, double val, double max, double min, double step)
        {
            if (minFail == 0)
            {
                return true;
            }

            if (dir == Direction.Unknown)
            {
                IO.Output(cmd + " " + (val-step));
                int     smallerFail = NumFailures(IO);

                IO.Output(cmd + " " + (val+step));
                int     largerFailures = NumFailures(IO);

                // Down is chosen only if the lower probe is under twice the current count and
                // below the upper probe. With minFail 10, a lower probe of 8 and an upper probe of
                // 12 select Down. The recursion then re-reads val-step.
                if (minFail*2>smallerFail && smallerFail<largerFailures)
                {
                    dir=Direction.Down;
                }
                else if (minFail*2>largerFailures && largerFailures<smallerFail)
                {
                    dir=Direction.Up;
                }
                else
                {
                    return true;
                }

                return AlignMinSearch(IO,ref dir,cmd,minFail,val,max,min,step);
            }

            if (dir == Direction.Down)
            {
                double valTest = (val-step);
                if (valTest>max || valTest<min)
                {
                    return false;
                }

                IO.Output(cmd + " " + (val-step));
                int     smallerFail = NumFailures(IO);
                // Going down, a count of up to twice the current minimum still continues, and that
                // count becomes the new minimum.
                if (smallerFail>minFail*2)
                {
                    return false;
                }
                return AlignMinSearch(IO, ref dir,cmd,smallerFail,val-step,max,min,step);
            }

            double valTest2 = (val+step);
            if (valTest2>max || valTest2<min)
            {
                return false;
            }

            IO.Output(cmd + " " + (valTest2));
            int     largerFail = NumFailures(IO);
            // Going up, any increase over the current count stops the walk.
            if (largerFail>minFail)
            {
                return false;
            }

            // If we got here, then we know that our current direction resulted
            // in better pass-fail result, so keep going in the same direction.
            return AlignMinSearch(IO, ref dir, cmd,largerFail,valTest2,max,min,step);
        }

        /// <summary>
        /// Walks in dir while the count stays at zero. It returns at the first failing position or
        /// at a limit, leaving that value on the instrument. Any dir other than Down, including
        /// Unknown, walks up.
        /// </summary>
        public void AlignFailSearch(RalroTra.Sicl IO, ref Direction dir, string cmd, double val, double max, double min, double step)
        {
            if (dir == Direction.Down)
            {
                if (val-step>max || val-step<min)
                {
                    return;
                }

                IO.Output(cmd + " " + (val-step));
                int     smallerFail = NumFailures(IO);
                if (smallerFail>0)
                {
                    return;
                }

                AlignFailSearch(IO,ref dir,cmd,val-step,max,min,step);

                return;
            }

            double valTest = (val+step);
            if ( valTest>max || valTest<min)
            {
                return;
            }

            IO.Output(cmd + " " + (valTest));
            int     largerFail = NumFailures(IO);
            if (largerFail>0)
            {
                return;
            }

            AlignFailSearch(IO,ref dir,cmd,valTest,max,min,step);
        }

        /// <summary>
        /// Centers Y2 between the fail edges found above and below it. It first moves to a passing
        /// position if the current one fails. It returns false if no pass was found or no upper
        /// edge was found; in the latter case the original Y2 is restored.
        /// </summary>
        public bool FindBestY2(RalroTra.Sicl IO)
        {
            bool mRetVal = true;

            const string Y2Slew = ":MTES:SCALE:Y2 ";
            double upperY2 = 0.0;
            double lowerY2 = 0.0;

            int numFails;

            //
            // Query present Y2 values for return and reset after search.
            //

            double presentY2;
            string YSearch = "MTES:SCALE:Y2?";
            presentY2 = double.Parse(IO.Query(YSearch));
            double slewValue;
            Eval.SubstituteVars(DataChan);

            slewValue = presentY2;

            double smallStep = mRealYStep / 2.0;

            //
            // Query current number of failures.
            //
            numFails = NumFailures(IO);

            mRetVal = true;
            smallStep = mRealYStep / 2.0;
            // If the downward edge search finds nothing, lowerY2 keeps this starting value, so the
            // midpoint falls between the original Y2 and upperY2.
            lowerY2 = upperY2 = slewValue;

            if (numFails >  0)
            {
                if ( SearchForPassPosition(
                    IO                          // RalroTra.Sicl IO
                    , Y2Slew  // string SlewCommand
                    , ( mRealMaxY2 - mRealMinY2)/2.0  // double MaxSearchRadius
                    , mRealYStep                // double SearchStep
                    , ref slewValue             // out double SlewValue
                    , MAX_LOOP_COUNT            // int MaxLoopCount
                    ) == false )
                {
                    mRetVal = false;
                    numFails = NumFailures(IO);
                }
                else
                {
                    numFails = 0;
                }
            }

            int minFails = numFails;

            // With MinY2 0.2 and MaxY2 0.6, the coarse step is 0.3. The search limits below extend
            // one full width beyond each end, giving -0.2 to 1.0.
            double searchStepLimit = ((mRealMaxY2 - mRealMinY2)/2.0) * 1.5;

            double SLewMin = mRealMinY2 - (mRealMaxY2 - mRealMinY2);

            double SlewMax = mRealMaxY2 + (mRealMaxY2 - mRealMinY2);

            if (SearchForFailBoundary(
                IO                      // RalroTra.Sicl IO
                , searchStepLimit   // double SearchStepLimit
                , minFails          // int MinFailCount
                , Y2Slew              // string SlewCommand
                , smallStep     // double SmallestSlewStep
                , SLewMin            // double SlewValueLowerLimit  (prev value)
                , SlewMax        // double SlewValueUpperLimit
                , ref slewValue     // out double SlewValue
                , MAX_LOOP_COUNT     // int MaxLoopCount
                ) == true)
            {
                //
                // If SearchForPassPosition didn't find a fixed value to use in the positive
                // slew direction, reset the value back to the presentY2 value and start the search
                // in the negative direction.  Note the sign flip of searchStepLimit.
                //

                upperY2 = slewValue;
                // The downward search starts again from the original Y2, not from the pass
                // position or the upper edge.
                slewValue = presentY2;
                searchStepLimit = -searchStepLimit;

                if (SearchForFailBoundary(
                    IO                      // RalroTra.Sicl IO
                    , searchStepLimit   // double SearchStepLimit
                    , minFails          // int MinFailCount
                    , Y2Slew              // string SlewCommand
                    , smallStep     // double SmallestSlewStep
                    , SLewMin            // double SlewValueLowerLimit  (prev value)
                    , SlewMax        // double SlewValueUpperLimit
                    , ref slewValue     // out double SlewValue
                    , MAX_LOOP_COUNT     // int MaxLoopCount
                    ) == true)
                {
                    lowerY2 = slewValue;
                }

                slewValue = (lowerY2 + upperY2)/2;
                // The midpoint, for example (0.3+0.9)/2 = 0.6, is clamped into MinY2..MaxY2 before
                // it is sent.
                if (slewValue<mRealMinY2)
                    slewValue = mRealMinY2;

                if (slewValue>mRealMaxY2)
                    slewValue = mRealMaxY2;

                IO.Output(Y2Slew + slewValue.ToString());
            }
            else
            {
                IO.Output(Y2Slew + presentY2.ToString());
                mRetVal = false;
            }

            return mRetVal;
        }

        //
        //     Slide mask vertically via Y2 mask control
        //
        public bool SlideMaskY(RalroTra.Sicl IO)
        {
            // turn Y2 Bind on, so that slew Y1 affects other overlapping masks.
            IO.Output("MTES:SCALE:BIND ON");

            // Bind is left on here, so the Y2 search moves overlapping masks together.
            return FindBestY2(IO);
        }

        public bool StretchMaskY(RalroTra.Sicl IO)
        {
            // turn Y2 Bind off, so that slew Y1 affects only the current mask
            IO.Output("MTES:SCALE:BIND OFF");

            // Bind is turned back on only when FindBestY2 returns normally.
            bool mRetVal = FindBestY2(IO);

            // turn Y2 Bind back on, so that Y2 affects other overlapping masks
            IO.Output("MTES:SCALE:BIND ON");

            return mRetVal;
        }

        public bool AlignY(RalroTra.Sicl IO)
        {
            bool retVal = true;
            switch (AlignRuleY)
            {
                // aggregate the result of each vertical alignment routine
                // into a boolean variable, and return it at the end.
                case AlignRules.SLIDE_MASK_ALLOWED:
                    retVal = SlideMaskY(IO);
                    break;
                case AlignRules.STRETCH_MASK_ALLOWED:
                // Any unlisted rule falls through to stretching. NO_ADJUSTMENTS_ALLOWED returns
                // true.
                default:
                    retVal = StretchMaskY(IO);
                    break;
                case AlignRules.NO_ADJUSTMENTS_ALLOWED:
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Probes center+k*step and center-k*step for k = 1, 2, 3... It stops at the first
        /// zero-fail reading, when the loop count or radius runs out, or when the two sides
        /// disagree. In the last case it walks toward the lower side. The best strictly improved
        /// position is tracked in prevSlew2. It stays at the start value if nothing beat the
        /// initial count.
        /// </summary>
        public bool SearchForPassPosition(
              RalroTra.Sicl IO
            , string SlewCommand
            , double MaxSearchRadius
            , double SearchStep
            , ref double SlewValue           // input - initial search center value; output - final found value
            , int MaxLoopCount
            )
        {
            double upperLimit;
            double lowerLimit;
            double searchCenter;
            double stepMultiplier;

            int    numFails;
            int    prevFail;

            int    plusFail;
            int    minusFail;

            int       count = 0;

            //
            // Define limits of search
            //

            upperLimit = SlewValue + MaxSearchRadius;
            lowerLimit = SlewValue - MaxSearchRadius;

            stepMultiplier = 1.0;
            count = 0;

            //
            // Save the queried values.
            //
            numFails = NumFailures(IO);

            prevFail         = numFails;
            searchCenter     = SlewValue;
            double prevSlew2 = SlewValue;
            int prevFail2    = prevFail;


            // A search that walks back and forth between 2 values just
            // falls into a waste of time. Will stop the search of it repeats
            // a configurable number of times.
            minusFail=plusFail=0;
            // The limits are tested against the minus-side value of the previous pass. The loop
            // leaves as soon as plusFail and minusFail differ.
            while (count < MaxLoopCount && SlewValue < upperLimit && SlewValue > lowerLimit && plusFail==minusFail)
            {
                SlewValue = searchCenter + SearchStep*stepMultiplier;

                count++;

                IO.Output(SlewCommand + SlewValue);

                numFails = NumFailures(IO);

                if (numFails == 0)
                {
                    return true;
                }
                else
                {
                    if (numFails<prevFail2)
                    {
                        prevFail2=numFails;
                        prevSlew2=SlewValue;
                    }
                }

                plusFail = numFails;

                SlewValue = searchCenter - SearchStep*stepMultiplier;

                IO.Output(SlewCommand + SlewValue);

                numFails = NumFailures(IO);

                if (numFails == 0)
                {
                    return true;
                }
                else
                {
                    if (numFails<prevFail2)
                    {
                        prevFail2=numFails;
                        prevSlew2=SlewValue;
                    }
                }

                minusFail = numFails;

                stepMultiplier++;
            }

            // Equal counts on both sides give no direction. The best position seen is restored,
            // and the method reports failure.
            if (plusFail==minusFail)
            {
                SlewValue=prevSlew2;
                IO.Output(SlewCommand + SlewValue.ToString());
                numFails = NumFailures(IO);
                return false;  // we didn't find a good answer, so we did not succeed, but we gave it our best shot ...
            }

            count = 0;

            //
            // Always find the last position of a bump to the right.
            // This allows us to account for repeated passing masks.
            //

            if (minusFail<plusFail)
            {
                // The walk below starts from the last minus-side position, not from searchCenter.
                // With plusFail lower, it moves back up through the center.
                SearchStep = -SearchStep;
            }

            // Search other direction to ty and confirm.
            // Critical to have at least 1 more re-read of zero-fails before giving up

            numFails = NumFailures(IO);
            int minVal = 100000;
            // count is reset, but the walk may run past MaxLoopCount while each reading is at most
            // 90% of the previous one. For example, 100 then 90 continues, while 100 then 95 stops
            // once the count is used up. The walk also stops at zero, on any increase, or at the
            // radius. A starting count above 100000 fails the minVal test, so no step is taken.
            while ((count < MaxLoopCount || numFails*1.0f <= 0.90f*minVal) && SlewValue < upperLimit && SlewValue > lowerLimit && numFails!=0 && minVal >= numFails)
            {
                minVal = numFails;
                SlewValue = SlewValue+SearchStep;
                count++;
                IO.Output(SlewCommand + SlewValue);

                numFails = NumFailures(IO);
                if (numFails<prevFail2)
                {
                    prevFail2=numFails;
                    prevSlew2=SlewValue;
                }
            }

            //
            // if we didn't find a path to zero, revert to our best value found.
            //


            if (numFails == 0)
            {
                return true;
            }

            SlewValue = prevSlew2;
            IO.Output(SlewCommand + SlewValue.ToString());
            return false;
        }

        /// <summary>
        /// Bisection search for the edge where failures rise above MinFailCount. It steps by
        /// searchStep, and on an over-threshold reading steps back and halves the step. It returns
        /// true only if such a reading was seen; SlewValue is then the last position at or below
        /// MinFailCount, or the start value if the first step already failed. On false, SlewValue
        /// holds the last stepped value. The instrument is left at the last value sent, which may
        /// be a failing one, so callers send their own final setting.
        /// </summary>
        public bool SearchForFailBoundary(
              RalroTra.Sicl IO
            , double SearchStepLimit
            , int MinFailCount
            , string SlewCommand
            , double SmallestSlewStep
            , double SlewValueLowerLimit
            , double SlewValueUpperLimit
            , ref double SlewValue             // input - initial search center value; output - final found value
            , int MaxLoopCount
            )
        {
            double prevSlewVal = SlewValue;

            double absSlewStep;
            double minStepReverse;
            double searchStep;

            int    numFails;

            bool   transitionFailPassDetected = false;

            bool   retVal = false;

            int    count = 0;

            minStepReverse = SmallestSlewStep * 2.0;  // factor of roughly 2 needed for this to run ok in testing.

            searchStep = SearchStepLimit;

            //
            // Prevent slewing Y2 to 2x its maximum slew range which results in
            // slewing to the end of numeric limits and pushing Y2 scale past its center
            // value which messes up failure calculations for mask alignement
            if(Math.Abs(searchStep) > Math.Abs((SlewValueUpperLimit-SlewValueLowerLimit)/2))
            {
                // The step is capped at half the limit span, keeping its sign. For Y2 with MinY2
                // 0.2 and MaxY2 0.6, the limits are -0.2 and 1.0, so the cap is 0.6 and the 0.3
                // step passes unchanged.
                int sign=(searchStep>0)?1:-1;
                searchStep=sign*((SlewValueUpperLimit-SlewValueLowerLimit)/2);
            }

            absSlewStep = Math.Abs(searchStep);

            // The limits are checked before each step, so the last step can land up to one
            // searchStep beyond them.
            while (count < MaxLoopCount && SlewValue <= SlewValueUpperLimit && SlewValue >= SlewValueLowerLimit && (absSlewStep >= SmallestSlewStep))
            {
                SlewValue = SlewValue + searchStep;
                count++;
                IO.Output(SlewCommand + SlewValue);

                numFails = NumFailures(IO);

                if (numFails > MinFailCount)
                {
                    transitionFailPassDetected = true;

                    SlewValue = SlewValue - searchStep;
                    searchStep = searchStep/2.0;
                    absSlewStep = searchStep;
                    double signedSmallestStep = SmallestSlewStep;
                    if (absSlewStep < 0)
                    {
                        absSlewStep = - absSlewStep;
                        signedSmallestStep = - signedSmallestStep;
                    }

                    // The step is snapped so that the last pass runs at exactly SmallestSlewStep.
                    // Example with smallest 0.01: 0.3, 0.15, 0.075, 0.0375, then 0.01875, which is
                    // below 0.02 and so becomes 0.01. The next failure halves it to 0.005, which
                    // ends the loop.
                    if (absSlewStep < minStepReverse)
                    {
                        if (absSlewStep > SmallestSlewStep)
                        {
                            searchStep = signedSmallestStep;
                        }
                    }
                }
                else
                {
                    prevSlewVal = SlewValue;
                }

                absSlewStep = Math.Abs(searchStep);
            }

            if (transitionFailPassDetected == true)
            {
                SlewValue = prevSlewVal;

                retVal = true;
            }

            return retVal;
        }

        //
        // SlideMaskX
        //
        public bool SlideMaskX(RalroTra.Sicl IO)
        {
            bool mRetVal = true;

            const string X1Slew = ":MTES:SCALE:X1 ";

            double upperX1 = 0.0;
            double lowerX1 = 0.0;

            int numFails;

            //
            // Query present X1 values for return and reset after search.
            // Also query the current:   :TIMEBASE:RANGE and :TIMEBASE:POSITION
            //

            double presentX1;
            string XSearch = "MTES:SCALE:X1?";
            presentX1 = double.Parse(IO.Query(XSearch));
            double slewValue;

            string realDataChan = Eval.SubstituteVars(DataChan);

            double timeScaleRange;
            string TimeScaleRangeSearch =":TIM:RANGE?";

            // The reply is parsed as float, so the range carries only single precision.
            timeScaleRange = float.Parse(IO.Query(TimeScaleRangeSearch));

            if (FunctionAlign)
            {
                // For function-based alignment, the channel's own horizontal range replaces the
                // timebase range.
                TimeScaleRangeSearch = ":"+realDataChan+":HORIZONTAL:RANGE?";
                timeScaleRange = float.Parse(IO.Query(TimeScaleRangeSearch));
            }

            slewValue = presentX1;

            //
            // Find the maximum safe step in X based on screen display limit accuracy.
            // Assume that if we can resolve the X position within 0.5% of screen display
            // width, that we have good enough accuracy to avoid seeing any waveform at
            // all minus fails counts.
            //
            // This minimum X step can be forced to a lower value via the 'force-X-step' variable.
            //

            double smallStep = timeScaleRange/60.0;
            if (ForceScreenXStep != null)
            {
                smallStep = double.Parse(Eval.SubstituteVars(ForceScreenXStep));
            }

            //
            // Query current number of failures.
            //
            // Shift X1 in both +x and -X until failures hit zero.
            // Remember location values of first 0-fail position.
            // Re-position for lowest fail counts during re-reads.
            // If we don't get 0, keep shifting until we exceed
            //    the limits of the X slide radius.
            //

            numFails = NumFailures(IO);

            if (numFails >  0)
            {
                if ( SearchForPassPosition(
                    IO                          // RalroTra.Sicl IO
                    , X1Slew  // string SlewCommand
                    , MaxXSlideRadius           // double MaxSearchRadius
                    , XStep                     // double SearchStep
                    , ref slewValue             // out double SlewValue
                    , MAX_LOOP_COUNT            // int MaxLoopCount
                    ) == false )
                {
                    mRetVal = false;
                    numFails = NumFailures(IO);
                }
                else
                {
                    numFails = 0;
                }
            }

            int minFails = numFails;

            // With a range of 60e-9, the coarse step is 6e-9 and the smallest step is 1e-9
            // (range/60), unless ForceScreenXStep sets it.
            double searchStepLimit = timeScaleRange/10.0;

            // The limits span 2*MaxXSlideRadius, so the step cap in SearchForFailBoundary equals
            // MaxXSlideRadius.
            if (SearchForFailBoundary(
                IO                      // RalroTra.Sicl IO
                , searchStepLimit   // double SearchStepLimit
                , minFails          // int MinFailCount
                , X1Slew              // string SlewCommand
                , smallStep     // double SmallestSlewStep
                , presentX1 - MaxXSlideRadius            // double SlewValueLowerLimit  (prev value)
                , presentX1 + MaxXSlideRadius        // double SlewValueUpperLimit
                , ref slewValue     // out double SlewValue
                , MAX_LOOP_COUNT     // int MaxLoopCount
                ) == true)
            {
                //
                // If SearchForPassPosition didn't find a fixed value to use in the positive
                // slew direction, reset the value back to the presentX1 value and start the search
                // in the negative direction.  Note the sign flip of searchStepLimit.
                //

                upperX1 = slewValue;
                slewValue = presentX1;
                searchStepLimit = -searchStepLimit;

                if (SearchForFailBoundary(
                    IO                      // RalroTra.Sicl IO
                    , searchStepLimit   // double SearchStepLimit
                    , minFails          // int MinFailCount
                    , X1Slew              // string SlewCommand
                    , smallStep     // double SmallestSlewStep
                    , presentX1 - MaxXSlideRadius            // double SlewValueLowerLimit  (prev value)
                    , presentX1 + MaxXSlideRadius        // double SlewValueUpperLimit
                    , ref slewValue     // out double SlewValue
                    , MAX_LOOP_COUNT     // int MaxLoopCount
                    ) == true)
                {
                    lowerX1 = slewValue;
                }

                // Unlike Y2, this midpoint is sent without clamping.
                slewValue = (lowerX1 + upperX1)/2;
                IO.Output(X1Slew + slewValue);
            }
            else
            {

                IO.Output(X1Slew + presentX1);

                mRetVal = false;
            }

            return mRetVal;
        }

        //
        // AlignX
        //
        public bool AlignX(RalroTra.Sicl IO)
        {
            // Only sliding is supported for X. STRETCH and any unlisted value throw, and no
            // adjustment returns true.
            switch (AlignRuleX)
            {
                case AlignRules.NO_ADJUSTMENTS_ALLOWED:

                    break;

                case AlignRules.SLIDE_MASK_ALLOWED:

                    return SlideMaskX(IO);

                case AlignRules.STRETCH_MASK_ALLOWED:

                default: throw new Exception("This Alignment method not yet implemented");
            }
            return true;
        }

        //
        // Normalize the mask to be aligned to some reference value in the display
        //
        public void NormalizeMask(RalroTra.Sicl IO)
        {
            // Read out the current mask X1, Y1, and Y2
            double   X1 = IO.QueryDouble(":MTES:SCALE:X1?");
            double   Y1 = IO.QueryDouble(":MTES:SCALE:Y1?");
            double   Y2 = IO.QueryDouble(":MTES:SCALE:Y2?");

            // Normalize using one of the moving heuristics
            switch (NormMethodX)
            {
                case XNormMethod.NO_NORMALIZATION:

                    break;

                // Only NO_NORMALIZATION and CUSTOM_VALUE are handled. Every other method throws.
                case XNormMethod.CUSTOM_VALUE:
                    {
                        X1 = Eval.StringToDouble(CustomValueX1);
                        IO.Output(":MTES:SCALE:X1 " + X1);
                    }
                    break;
                default:
                    throw new Exception("This normalization method is not implemented\n");
            } // switch

            // The axes are handled in order X1, Y1, Y2. When a later axis throws, the earlier ones
            // have already been written to the instrument.
            switch (NormMethodY1)
            {
                case YNormMethod.NO_NORMALIZATION:

                    break;

                case YNormMethod.CUSTOM_VALUE:
                    {
                        Y1 = Eval.StringToDouble(CustomValueY1);
                        IO.Output(":MTES:SCALE:Y1 " + Y1);
                    }
                    break;
                default:
                    throw new Exception("This normalization method is not implemented\n");
            }

            switch (NormMethodY2)
            {
                case YNormMethod.NO_NORMALIZATION:

                    break;

                case YNormMethod.CUSTOM_VALUE:
                    {
                        Y2 = Eval.StringToDouble(CustomValueY2);
                        IO.Output(":MTES:SCALE:Y2 " + Y2);
                    }
                    break;
                default:
                    throw new Exception("This normalization method is not implemented\n");
            }
        }

        public bool Align(RalroTra.Sicl IO)
        {
            // flag to record success or failure.
            bool          bRetVal = true;
            // The timeout is restored only on a normal return. An exception leaves 180000 or 30000
            // in place.
            long savedTimeout = IO.Timeout;

            IO.CheckOutput(":STOP");
            IO.CheckOutput(":CDIS");
            IO.Output(":MTES:START");
            // dialup clients often have operation complete issues, and will have a
            // very large clearAll latency time. We must recognize this and do things
            // more correctly, to conserve time. In dialup, we don't want to do repeated
            // acquisitions to load up the alignment buffers, because it would take HOURS
            // to do it. Intead, we accumulate when possible.
            //
            IO.CheckOutput(":STOP");
            IO.CheckOutput(":CDIS");

            // figure out how many waveform readouts
            int numWaveforms = 1;
            if (NumAlignWaveforms != null)
                numWaveforms = (int)double.Parse(Eval.SubstituteVars(NumAlignWaveforms));

            FireStatusChanged("Acquiring Mask Data... ","Acquiring Mask Data...",
                mStatusInfo
                );

            //---------------------
            // query for CG mode    
            bool isCgDISP = false;
            string cgMode = IO.Query(":DISP:CGRADE?");

            FireStatusChanged("Acquring Data... ","Acquiring Data...",
                mStatusInfo
                );

            // The display is treated as color grade only when the reply starts with "CG".
            isCgDISP = cgMode.StartsWith("CG");

            // Use the appropriate op-complete-polling circumstances.
            IO.Timeout = 180000;

            if (!isCgDISP)
            {
                // in non-CG mode, we're only allowed <50 accumulates before issuing a :ALL that clears mask data
                int batches = (int)numWaveforms/50;
                // Each batch sends 50 :DIG commands, matching the count in the string below. For
                // example, 125 waveforms give 2 batches and 25 single acquisitions. Zero waveforms
                // skip both loops.
                for (int i=0;i<batches; i++)
                {
                    // Batch progress is i/batches, for example 0.25 at batch 1 of 4.
                    PercentComplete = ((double)i*1.0)/(double)batches;

                    CheckForCancel();

                    // this seemingly "redundant" string of :DIG commands is necessary to allow for
                    // operation-complete controller timeout to work right without time latency
                    // when the user has slow GUI clients, high bandwith network hosting the scope
                    // and so on.
                    IO.Output(":DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;"+
                        ":DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;"+
                        ":DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;:DIG;");
                }

                // Single acquisitions use CheckOutput, so each one is checked before the next,
                // under the shorter timeout.
                int remainder = numWaveforms%50;
                IO.Timeout = 30000;
                for (int i=0;i<remainder;i++)
                {
                    CheckForCancel();

                    // Progress continues from the batched part, for example (0+100)/125 = 0.8.
                    PercentComplete = ((i+batches*50)*1.0)/numWaveforms;
                    IO.CheckOutput(":DIG;");
                }
            }
            else
            {
                // In CG mode every acquisition is sent unchecked, and the *OPC? below waits for
                // all of them.
                IO.Timeout = 30000;
                for(int i=0;i<numWaveforms;i++)
                {
                    CheckForCancel();

                    PercentComplete = (i*1.0)/numWaveforms;  // for some reason, without this cast, result is in integer!
                    IO.Output(":DIG;");
                }
            }

            IO.Query("*OPC?");

            isCgDISP = cgMode.StartsWith("CG");
            FireStatusChanged("Aligning Mask ... ","Aligning Mask...",
                mStatusInfo
                );

            // Read out the current mask translation and scale.  Some configurations should
            // use these to normalize the mask.
            NormalizeMask(IO);

            // Now Align the mask as prescribed by the routine.
            AlignY(IO);

            bool xRc = AlignX(IO);

            // AlignY sits left of &&, so it always runs. Y is fitted once before X moves and again
            // after, and only the second Y result counts.
            bRetVal = AlignY(IO) && xRc;

            IO.Timeout = savedTimeout;
            return bRetVal;

        }

        public bool Align()
        {
            // flag to record success or failure.
            bool          bRetVal = false;

            try
            {
                RalroTra.Sicl IO = IOManager.I.GetConnection();

                FireStatusChanged("Aligning Mask... ","Aligning Mask...",
                    mStatusInfo
                    );

                bool rc = false;

                IO.Connect();

                rc = Align(IO);

                // if something refuses to align that's a failure ...
                if (!rc)
                {
                    bRetVal=false;
                }

                // After alignment, this count is what ImplementPerformStep publishes. Any
                // exception from here up is logged and reported as false.
                mTotalFailures = NumFailures(IO);

                bRetVal=rc;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e,"Error Aligning Mask");
            }
            return (bRetVal);
        }
    }
}
