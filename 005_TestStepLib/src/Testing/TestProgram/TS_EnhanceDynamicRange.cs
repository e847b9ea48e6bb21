/*
 * Adjusts an oscilloscope's vertical range and offset so each listed channel's signal fills most
 * of the screen, then stores the resulting scale, offset, maximum and minimum as evaluator
 * variables. ImplementPerformStep expands the variable references in ChanSet and BaseVariables,
 * splits both on commas and runs EnhanceDynamicRange for each channel with the variable name at
 * the same position. EnhanceDynamicRange can force averaging and a custom IO timeout, either
 * autoscales or fits range and offset from measured VMAX and VMIN, reads back the final settings,
 * and then restores the averaging and timeout it changed. The command and query helpers use
 * YRANGE/YOFFSET for waveform sources and RANGE/OFFSET otherwise.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using RalroTra;
using TestStepLib;
using TestStepLib.Objects;

namespace TestStepLib.Steps
{
    public class EnhanceDynamicRangeStep : TestStep
    {
        /// <summary>
        /// Vertical divisions; GetScale divides the full range by this to get a per-division scale.
        /// </summary>
        const int NUM_Y_DIVS = 8;

        //variables for XMLSerializer
        public double ScreenToFullScaleRatio = 0.8;
        /// <summary>
        /// -1 keeps the connection's own timeout; any other value is applied for each channel and
        /// put back at the end of EnhanceDynamicRange.
        /// </summary>
        public long Timeout = -1;
        public bool UseDigitize = true;
        public string ChanSet;
        public string BaseVariables;
        public double FinalOffsetPercentage;
        public bool UseAutoscale;
        public bool ForceFinalScale;
        public bool SplitSignals;

        /// <summary>
        /// Held as text and converted with TranslateParam into the bool and int used at run time; a
        /// count of zero or less turns averaging off.
        /// </summary>
        public string ForceAveraging = "false";
        public string NumAverages = "16";
        private int mNumAverages = 16;
        private bool mUseAveraging;

        public bool FunctionSource;
        public bool WaveformSource;
        
        private string GetOffsetCommand(string sig, double Offset, bool UseDig, bool WaveformSrc)
        {
            string command;
        
            // Waveform sources take YOFFSET and never get a digitize appended; other sources take
            // OFFSET, followed by ";:DIG" when UseDig is set, e.g. ":CHAN1:OFFSET 0.2;:DIG".
            if (WaveformSrc){
                command = ":" + sig + ":YOFFSET " + Offset;
            }
            else {
                command = ":" + sig + ":OFFSET " + Offset;
                if (UseDig){
                    command += ";:DIG";
                }
            }
                                    
            return command;
        }
        
         private string GetRangeCommand(string sig, double Range, bool UseDig, bool WaveformSrc)
        {
            string command;
        
            if (WaveformSrc){
                command = ":" + sig + ":YRANGE " + Range;
            }
            else {
                command = ":" + sig + ":RANGE " + Range;
                if (UseDig){
                    command += ";:DIG";
                }
            }
                                    
            return command;
        }
        
        
        private double GetScale(Sicl IO, String sig, bool WaveformSrc)
        {
            string query;
            if (WaveformSrc)
                query = ":" + sig+ ":YRANGE?" ;
            else
                query = ":" + sig + ":RANGE?";
            // The reported full range divided by NUM_Y_DIVS; a range of 4 gives a scale of 0.5 per
            // division.
            return (double.Parse(IO.Query(query)) / NUM_Y_DIVS);
        }



        private double GetOffset(Sicl IO, string sig, bool WaveformSrc)
        {
            string query;
            if (WaveformSrc)
                query = ":" + sig + ":YOFFSET?";
            else
                query = ":" + sig + ":OFFSET?" ;
            return (double.Parse(IO.Query(query)));
        }



        private void EnhanceDynamicRange(Sicl IO, string sig, string variable, bool UseAutoscale, bool UseDig, bool FunctionSrc, bool WaveformSrc)
        {
            double Max;
            double Min;


            long timeout = IO.Timeout;
            bool oldAveraging = false;
            int oldNumAverages = 0;
            bool bForceAveraging = false;
            TranslateParam(ForceAveraging, ref bForceAveraging);
            //save the current averaging status
            // we'll need to come back and reset it later
            if (bForceAveraging)
            {

                TranslateParam(NumAverages, ref mNumAverages);
                mUseAveraging = mNumAverages > 0;
                // The scope's current averaging state and count are read first so the end of the
                // method can put them back; the count stays 0 when averaging was off.
                oldAveraging = IO.QueryBool(":ACQ:AVER?");
                oldNumAverages = 0;
                if (oldAveraging)
                    oldNumAverages = (int)IO.QueryDouble("ACQ:AVER:COUNT?");
            }

            if (bForceAveraging) {
                //set the averaging to my new average
                if (mUseAveraging != oldAveraging){
                    if (!mUseAveraging)
                        IO.Output(":ACQ:AVER OFF");
                    else
                        IO.Output(":ACQ:AVER ON");

                }
                if (mNumAverages != oldNumAverages){
                    IO.Output(":ACQ:AVER:COUNT " + mNumAverages);

                }

            }

            if (this.Timeout != -1){
                IO.Timeout = this.Timeout;
            }
            string response;
            double Range;
            double Offset;

            // Autoscale lets the instrument set the vertical range and offset, followed by a
            // checked digitize; the measured fit below is then skipped.
            if (UseAutoscale)
            {
                IO.Output(":" + sig + ":DISP ON");

                IO.Output(":AUTOSCALE:VERTICAL " + sig);

                IO.ClearErrorQueue();
                IO.CheckOutput(":DIG");
                
            }
            else
            {
            
            	//Clear the Scope's Error Queue Because a Digitize Timeout
            	//will be a Problem if it is left dirty
            	IO.ClearErrorQueue();
            	
            
                IO.Output(":" + sig + ":DISP ON");
                
                if (UseDig)
                    IO.CheckOutput(":DIG");


                // Vpp is measured after the optional digitize, and it decides whether any fitting
                // is done at all.
                response = IO.Query(":MEAS:VPP? " + sig);

                // if the waveform is constant
                // then the Vpp will be zero
                if (double.Parse(response) != 0)
                {
                    // check to see if the function source
                    // to see if we need to use different commands
                    if (FunctionSrc)
                        // Diff commands for diff function source
                        Range = double.Parse(IO.Query(":" + sig + ":VERTICAL:RANGE?"));
                    else if (WaveformSrc)
                        Range = double.Parse(IO.Query(":" + sig+ ":YRANGE?"));
                    else
                        Range = double.Parse(IO.Query(":" + sig + ":RANGE?"));

                    while (double.Parse(response) > 9.99E+20)
                    {
                        // Each pass doubles the range while keeping the current offset. The range
                        // command is built without a digitize and the offset command carries it,
                        // so the joined command digitizes once, after both settings apply.
                        Range = 2 * Range;
                        Offset = GetOffset(IO, sig, WaveformSrc);

                        string rangecommand = GetRangeCommand(sig, Range, false, WaveformSrc);
                        string offsetcommand = GetOffsetCommand(sig, Offset, UseDig, WaveformSrc);

                        IO.CheckOutput(rangecommand + ";" + offsetcommand);

                        response = IO.Query(":MEAS:VPP? " + sig);
                    }

                    // With Max 1.5 and Min -0.5, the new range is 2 / 0.8 = 2.5 and the offset is
                    // 0.5, which centres the trace and fills 80 percent of the range per
                    // ScreenToFullScaleRatio.
                    Max = double.Parse(IO.Query(":MEAS:VMAX? " + sig));
                    Min = double.Parse(IO.Query(":MEAS:VMIN? " + sig));

                    // if the signal is not a constant then adjust
                    // accordingly
                    if (Max - Min != 0)
                    {
                        //set scale
                        string rangecommand = GetRangeCommand(sig, (Max - Min) / ScreenToFullScaleRatio, false, WaveformSrc);
                        string offsetcommand = GetOffsetCommand(sig, (Max + Min) / 2, false, WaveformSrc);
                        IO.CheckOutput(rangecommand + ";" + offsetcommand);

                        // set range
                    }
                    if (UseDig)
                        IO.CheckOutput(":DIG");

                    // For non-function sources the expand loop and the fit are repeated, and then
                    // the fit runs once more, each time on fresh measurements taken under the
                    // previous settings. Range here starts from the value last queried or doubled,
                    // not from a fitted range.
                    if (!FunctionSrc)
                    {
                        //------>THIS CODE IS TO FIX A PROBLEM WHEN THE BASE OFFSET ISN'T

                        response = IO.Query(":MEAS:VPP? " + sig);

                        while (double.Parse(response) > 9.99E+20)
                        {
                            Range = 2 * Range;
                            Offset = GetOffset(IO, sig, WaveformSrc);

                            string rangecommand = GetRangeCommand(sig, Range, false, WaveformSrc);
                            string offsetcommand = GetOffsetCommand(sig, Offset, UseDig, WaveformSrc);

                            IO.CheckOutput(rangecommand + ";" + offsetcommand);

                            response = IO.Query(":MEAS:VPP? " + sig);

                        }

                        Max = double.Parse(IO.Query(":MEAS:VMAX? " + sig));
                        Min = double.Parse(IO.Query(":MEAS:VMIN? " + sig));

                        // if the signal is not a constant then adjust
                        // accordingly
                        if (Max - Min != 0)
                        {
                            //set scale
                            string rangecommand = GetRangeCommand(sig, (Max - Min) / ScreenToFullScaleRatio, false, WaveformSrc);
                            string offsetcommand = GetOffsetCommand(sig, (Max + Min) / 2, false, WaveformSrc);

                            IO.CheckOutput(rangecommand + ";" + offsetcommand);
                            // set range
                        }
                        if (UseDig)
                            IO.CheckOutput(":DIG");

                        Max = double.Parse(IO.Query(":MEAS:VMAX? " + sig));
                        Min = double.Parse(IO.Query(":MEAS:VMIN? " + sig));

                        // if the signal is not a constant then adjust
                        // accordingly
                        if (Max - Min != 0)
                        {
                            string rangecommand = GetRangeCommand(sig, (Max - Min) / ScreenToFullScaleRatio, false, WaveformSrc);
                            string offsetcommand = GetOffsetCommand(sig, (Max + Min) / 2, false, WaveformSrc);


                            IO.CheckOutput(rangecommand + ";" + offsetcommand);
                            // set range
                        }
                        if (UseDig)
                            IO.CheckOutput(":DIG");
                    }
                }
                //-------------------------------------------------
            }

            // The final readings are taken after every adjustment, so the stored values describe
            // the settings the scope ended with; GetScale and GetOffset use the same source choice
            // as the commands.
            Max = double.Parse(IO.Query(":MEAS:VMAX? " + sig));
            Min = double.Parse(IO.Query(":MEAS:VMIN? " + sig));
            double FinalScale = GetScale(IO, sig, WaveformSrc);
            double FinalOffset = GetOffset(IO, sig, WaveformSrc);


            // Results go to the evaluator under the base name plus a suffix, e.g. base "V1" gives
            // V1_Scale, V1_Offset, V1_Max and V1_Min.
            Eval.SetVar(variable + "_Scale", FinalScale);
            Eval.SetVar(variable + "_Offset", FinalOffset);
            Eval.SetVar(variable + "_Max", Max);
            Eval.SetVar(variable + "_Min", Min);
            
            if (bForceAveraging)
            {
                //set the averaging back to where we found it
                if (mUseAveraging != oldAveraging)
                    IO.Output("ACQ:AVER " + (oldAveraging ? "1" : "0"));

                // The count is restored only when averaging was on before, since oldNumAverages
                // stays 0 otherwise.
                if (oldAveraging && mNumAverages != oldNumAverages)
                    IO.Output(":ACQ:AVER:COUNT " + oldNumAverages);

            }
                



            // The saved timeout is put back only when this step replaced it.
            if (this.Timeout != -1)
                IO.Timeout = timeout;
        }



       

        public override bool ImplementPerformStep()
        {
            //can override ExtendedPerformStep instead
            bool retval = false;

            Sicl IO = IOManager.I.GetConnection();
            try
            {

                // Both lists are expanded and split on commas, and each channel pairs with the
                // variable at the same index. BaseVariables therefore needs at least as many
                // entries as ChanSet, or the indexing throws into the general catch.
                string evalchanset = Eval.SubstituteVars(ChanSet);
                string evalbasevariables = Eval.SubstituteVars(BaseVariables);
                string[] temp1 = evalchanset.Split(',');
                string[] temp2 = evalbasevariables.Split(',');
                FireStatusChanged("Enhancing Dynamic Range...", "Enhancing Dynamic Range...", mStatusInfo);

                for (int i = 0; i < temp1.Length; i++)
                {
                    EnhanceDynamicRange(IO, temp1[i], temp2[i], UseAutoscale, UseDigitize, FunctionSource, WaveformSource);
                }
                // True only when every channel completed; a digitize timeout clears the device and
                // any other exception is reported, and both cases return false.
                retval = true;
            }
            catch (Sicl.DigTimeoutException)
            {
                IO.DeviceClear();

            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error Performing Action on the scope");
            }
            finally
            {
                // The error queue is cleared whether or not a channel failed, so errors from this
                // step are not left for later steps.
                IO.ClearErrorQueue();
            }
            
            return retval;
        }
    }




}
