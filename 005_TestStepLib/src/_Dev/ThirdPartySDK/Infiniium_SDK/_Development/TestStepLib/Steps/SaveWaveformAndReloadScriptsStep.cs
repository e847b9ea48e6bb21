/*
 * Saves a scope signal to a waveform file and writes two files that can reload it later: a GPIB
 * command script (.gpb) and a one-line batch file that runs that script through
 * executegpibscript.exe. ImplementPerformStep resolves the string parameters and drives the scope
 * over the connection from IOManager. It then writes the script with threshold and optional marker
 * commands and can add a report link to the batch file. Any exception along the way goes to
 * AppDebug.DoException and makes the step return false.
 */
using System;
using RalroTra;

namespace TestStepLib.Steps
{
    public class SaveWaveformAndReloadScriptsStep : TestStep
    {
        public string WaveformFilename = string.Empty;
        public string Signal = string.Empty;
        public string BatchReloadFilename = string.Empty;
        public string ReloadDestinationWaveform = "WMEM1";
        public string Format = "INTERNAL";
        /// <summary>
        /// MarkWorstCaseCycles and SaveMaxInterpolation must resolve to True or False through
        /// Eval.SubstituteVars or bool.Parse throws; XRange, the marker positions and the
        /// thresholds go through Eval.Evaluate. None of these has a default value here.
        /// </summary>
        public string MarkWorstCaseCycles;
        public string XRange;
        public string MarkerX1Pos;
        public string MarkerX2Pos;
        public string UpperThreshold;
        public string MiddleThreshold;
        public string LowerThreshold;
        public string SaveMaxInterpolation;

        /// <summary>
        /// ReportLink decides whether a link to the batch file is added to the report; the other
        /// three supply its descriptor, text and link label.
        /// </summary>
        public string ReportLink = "true";
        public string ReportDescriptor = "Saved WFM Data";
        public string ReportActualText = "To Reload:";
        public string ReportLinkText = "Click Here";

        public override bool ImplementPerformStep()
        {
            bool success = false;

            string strSignal = string.Empty;
            string strWaveformFilename = string.Empty;
            string strBatchReloadFilename = string.Empty;
            string strFormat = string.Empty;
            string strReloadDestinationWaveform = string.Empty;


            TranslateParam(this.Signal, ref strSignal);
            TranslateParam(this.ReloadDestinationWaveform, ref strReloadDestinationWaveform);
            TranslateParam(this.WaveformFilename, ref strWaveformFilename);
            TranslateParam(this.BatchReloadFilename, ref strBatchReloadFilename);
            TranslateParam(this.Format, ref strFormat);

            try
            {
                Sicl sic = IOManager.I.GetConnection();

                sic.Output(":MEASure:CLEar");
                sic.Output(":MEASure:JITTer:STATistics OFF");
                bool bSaveMaxInterpolation = bool.Parse(Eval.SubstituteVars(SaveMaxInterpolation));

                string prevTimeScale = "";
                // With maximum interpolation the time scale is set to 1 ps before storing, and the
                // previously queried scale is written back afterwards.
                if (bSaveMaxInterpolation)
                {
                    prevTimeScale = sic.Query(":TIM:SCAL?");
                    sic.Output(":TIM:SCAL 1E-12");
                }

                // Interpolation is on only for the duration of the DISK:STORE command and is left
                // off afterwards.
                sic.Output(":ACQuire:INTerpolate ON");
                // Builds a command such as :DISK:STORE CHAN1, "name", INTERNAL from the resolved
                // signal, file name and format.
                sic.Output(":DISK:STORE " + strSignal + ", \"" + strWaveformFilename + "\", " + strFormat);
                sic.Output(":ACQuire:INTerpolate OFF");

                if (bSaveMaxInterpolation)
                {
                    sic.Output(":TIM:SCAL " + prevTimeScale);
                }
                

                sic.Query(":DISK:PWD?");

                //Sleep to make sure that the file is written so we can
                //get the 8.3 name, otherwise it may give us a 'no file found' error
                System.Threading.Thread.Sleep(500); //500ms should be sufficient time to write the file to enable Utils.GetShortPath() function to run
                string loadFilename = Utils.GetShortPath(strWaveformFilename, false);
                string batchReloadFilename = Utils.GetShortPath(strBatchReloadFilename, true);
                string batchExtractFilename = batchReloadFilename;

                int idx = batchReloadFilename.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                if (idx == -1)    // if there is no \ char...
                {
                    batchExtractFilename = batchReloadFilename.Substring(idx + 1);
                }

                int dotIdx = batchExtractFilename.LastIndexOf(".");
                if (idx == -1)
                {
                    batchExtractFilename = batchExtractFilename.Substring(dotIdx + 1);
                }

                batchExtractFilename += ".gpb";

                // The .gpb script replays these commands: hide the four channels, clear
                // measurements, load the saved file into the destination waveform and show a
                // banner naming the test and trial.
                using (System.IO.StreamWriter strWriter = new System.IO.StreamWriter(batchExtractFilename))
                {
                    strWriter.WriteLine("CHAN1:DISPlay OFF");
                    strWriter.WriteLine("CHAN2:DISPlay OFF");
                    strWriter.WriteLine("CHAN3:DISPlay OFF");
                    strWriter.WriteLine("CHAN4:DISPlay OFF");
                    strWriter.WriteLine(":MEASure:CDIS");
                    strWriter.WriteLine(":MEASure:CLEar");
                    strWriter.WriteLine(":MEASure:JITTer:STATistics OFF");
                    strWriter.WriteLine(":DISK:LOAD \"" + loadFilename + "\", " + strReloadDestinationWaveform);
                    // The trial number is shown one-based, so CurrentZeroBasedTrialNum 0 prints
                    // "Trial #1".
                    strWriter.WriteLine(":SYSTEM:DSP \"Loaded Waveform for " + this.mTest.Header.Name + ", Trial #" + (this.mTest.CurrentZeroBasedTrialNum + 1) + "\"");
                    // Each evaluated threshold has E-03 appended, so an evaluated 250 is written
                    // as 250E-03, which is 0.25.
                    strWriter.WriteLine(":MEASure:DEFine THResholds,VOLTage," + Eval.Evaluate(UpperThreshold) + "E-03," + Eval.Evaluate(MiddleThreshold) + "E-03," + Eval.Evaluate(LowerThreshold) + "E-03,WMEM1");

                    // if user clicked "Mark Worst Case Cycles" then mark the cycle
                    bool bMarkWorstCaseCycles = bool.Parse(Eval.SubstituteVars(MarkWorstCaseCycles));
                    if (bMarkWorstCaseCycles)
                    {
                        strWriter.WriteLine(":MARKer:MODE MANual");
                        double dXRange = Eval.Evaluate(XRange);
                        // With MarkerX1Pos 10E-9 and XRange 30E-9 the offset is 10E-9 + 10E-9 =
                        // 20E-9.
                        double dXOffset = Eval.Evaluate(MarkerX1Pos) + dXRange / 3.0; // centers the window
                        strWriter.WriteLine(":WMEM1:XOFFset " + dXOffset.ToString()); // centers the window
                        strWriter.WriteLine(":WMEM1:XRANge " + dXRange.ToString());

                        strWriter.WriteLine(":MARKer:X1P " + Eval.Evaluate(MarkerX1Pos));
                        strWriter.WriteLine(":MARKer:X2P " + Eval.Evaluate(MarkerX2Pos));
                        // The vertical markers are fixed at +100 and -100 whatever the waveform.
                        strWriter.WriteLine(":MARKer:Y1P 100");
                        strWriter.WriteLine(":MARKer:Y2P -100");
                    }
                    else
                    {
                        strWriter.WriteLine(":MARKer:MODE OFF");
                    }
                }

                // The batch file is written at the resolved path, while the report link points at
                // its short path from Utils.GetShortPath.
                using (System.IO.StreamWriter strWriter = new System.IO.StreamWriter(strBatchReloadFilename))
                {
                    // Entire reload string needs to be on one line, so when editing change to call and then put all options there
                    strWriter.WriteLine("c:\\scope\\util\\executegpibscript.exe " + batchExtractFilename);
                }

                bool bReportLink = true;
                TranslateParam(ReportLink, ref bReportLink);
                if (bReportLink == true)
                {
                    string strLinkDesc = string.Empty;
                    string strActualText = string.Empty;
                    string strLinkText = string.Empty;

                    TranslateParam(ReportDescriptor, ref strLinkDesc);
                    TranslateParam(ReportActualText, ref strActualText);
                    TranslateParam(ReportLinkText, ref strLinkText);

                    // Adds a report field whose link target is the batch file's short path.
                    this.ReportFieldValue(strLinkDesc, strActualText, "", false, false, strLinkText, batchReloadFilename, 0);
                }

                success = true;
            }
            catch (Exception e)
            {
                // Logs the exception with a fixed message; success stays false, so the caller sees
                // the step as failed.
                AppDebug.DoException(e, "Error Performing Action on the scope");
            }

            return success;
        }
    }
}
