/*
 * Runs a mask test on the instrument over a Sicl connection: it optionally aligns the mask, sets
 * the run-until limit, starts the test and polls until it finishes, then reads the failures for
 * each mask region. The counts are stored as evaluator variables, and a failure table and a
 * captioned screen image are published as ComplianceStep results. In ReportOnly mode, setup, start
 * and waiting are skipped, and only the counts already on the instrument are read. The
 * connection's FailOnIclearTimeout flag is switched off for the wait loops and restored
 * afterwards, whatever the outcome.
 */
using System.Xml.Serialization;
using System;
using RalroTra;

namespace TestStepLib.Steps
{
    public class RunMaskTestStep : TestStep
    {

        public delegate void SiclVoidDelegate(Sicl IO);

        /// <summary>
        /// Called once with the connection right after the test is started, before the averaging
        /// sequence and the waiting; when unset, nothing runs there.
        /// </summary>
        private SiclVoidDelegate mPostStartDelegate;

        public void SetPostStartDelegate(SiclVoidDelegate d)
        {
            this.mPostStartDelegate = d;
        }

        #region Properties
        /// <summary>
        /// Run-until limits are kept as text and are substituted and parsed only when the step
        /// runs; only the one matching mRunUntilType is used.
        /// </summary>
        public string NumWaveforms = "1";
        public string NumUIs = "1";
        public string Time = "1.0";
        /// <summary>
        /// Serialized as the RunUntilType XML element; when left unset it is WAVEFORMS, the first
        /// enum value.
        /// </summary>
        [XmlElement("RunUntilType")]
        public MaskRunUntilType mRunUntilType;

        /// <summary>
        /// Base name for the failure variables, e.g. MTest_REG1Failures for each region and
        /// MTestTotalFailures for the sum.
        /// </summary>
        public string MaskFailureVar = "MTest";

        public bool Align = false;

        public bool ReportOnly = false;

        public bool ReportResults = true;
        public bool ReportNumWaveforms = true;
        public bool NeedImage = true;

        public string ReportResultsBaseVar;

        public bool RemoveMarkers = true;

        private string mImageCaption = null;
        /// <summary>
        /// Falls back to the substituted ReportResultsBaseVar when no caption has been set.
        /// </summary>
        public string ImageCaption
        {
            get
            {
                if (mImageCaption != null)
                {
                    return Evaluator.SubstituteVars(mImageCaption);
                }
                return Eval.SubstituteVars(ReportResultsBaseVar);
            }
            set
            {
                mImageCaption = value;
            }
        }
        string mReportImageDescription = null;
        /// <summary>
        /// Falls back to ImageCaption when not set, so by default both follow ReportResultsBaseVar.
        /// </summary>
        public string ReportImageDescription
        {
            get
            {
                if (mReportImageDescription != null)
                {
                    return mReportImageDescription;
                }
                return ImageCaption;
            }
            set
            {
                mReportImageDescription = value;
            }
        }

        /// <summary>
        /// Milliseconds slept between waveform-count polls.
        /// </summary>
        public int WaitForMaskSleep = 500;

        #endregion

        public RunMaskTestStep()
            : base()
        {
        }

        public enum MaskRunUntilType { WAVEFORMS, TIME, UNIT_INTERVALS };

        public override bool ImplementPerformStep()
        {
            return DoMaskTestStep(this);
        }

        /// <summary>
        /// Returns true only when every stage completes; any exception inside the try block is
        /// logged and yields false. The connection is fetched before the try block, so a failure in
        /// fetching it is not caught here.
        /// </summary>
        public bool DoMaskTestStep(RunMaskTestStep maskStep)
        {
            bool retVal = false;
            Sicl sicl = IOManager.I.GetConnection();
            // Saved so the finally block can restore it after the wait loops turn it off.
            bool failOnIcleartimeout = sicl.FailOnIclearTimeout;

            try
            {
                string ImagePrefix = "";
                // ImagePrefix is filled by reference; when it stays empty, no separator is added
                // to the report labels later.
                this.TranslateParam(ReportResultsBaseVar, ref ImagePrefix);

                if (maskStep.Align)
                {
                    FireStatusChanged("Aligning mask.  Please Wait...", "Aligning Mask...", mStatusInfo);
                    // Appending *OPC? makes the query return only after the align has completed.
                    sicl.Query(":MTES:ALIGN;*OPC?");
                }

                if (!ReportOnly)
                {
                    FireStatusChanged("Performing Mask Test.  Please Wait...", "Performing Mask Test...", mStatusInfo);

                    int nWaveforms = 0;
                    int nUI = 0;
                    double nMinutes = 0;

                    switch (this.mRunUntilType)
                    {
                        case MaskRunUntilType.WAVEFORMS:
                            {
                                string sNumWaveforms = Eval.SubstituteVars(maskStep.NumWaveforms);
                                // The text is parsed as a float and truncated, so 2.9 gives 2 and
                                // 0.5 gives 0, which is rejected below.
                                nWaveforms = (int)float.Parse(sNumWaveforms);

                                if (nWaveforms > 0)
                                {
                                    sicl.Output(":MTES:RUMODE WAVEFORMS, " + nWaveforms);
                                }
                                else
                                    throw new Exception("Please specifies > 0 waveforms for the Mask Test Run Until criteria");
                            }
                            break;

                        case MaskRunUntilType.TIME:
                            {
                                string sNumMinutes = Eval.SubstituteVars(maskStep.Time);
                                nMinutes = float.Parse(sNumMinutes);

                                if (nMinutes > 0)
                                {
                                    sicl.Output(":MTES:RUMODE TIME, " + nMinutes);
                                }
                                else
                                    throw new Exception("Please specifies > 0 minute for the Mask Test Run Until criteria");
                            }
                            break;

                        case MaskRunUntilType.UNIT_INTERVALS:
                            {
                                string sNumUI = Eval.SubstituteVars(maskStep.NumUIs);
                                nUI = (int)float.Parse(sNumUI);

                                if (nUI > 0)
                                {
                                    sicl.Output(":MTES:RUMODE UI, " + nUI);

                                    // Any nonzero error code read right after setting UI mode is
                                    // treated as a setup failure.
                                    string sErrors = sicl.Query(":SYST:ERR?");
                                    if (int.Parse(sErrors) != 0)
                                        throw new Exception("Must set the correct condition to use Run Until Unit Interval in mask test.");
                                }
                                else
                                    throw new Exception("Please specifies > 0 Unit Interval for the Mask Test Run Until criteria");
                            }
                            break;
                    }

                    double numAverages = 0;
                    // numAverages stays 0 when averaging is off, which skips the stop, digitize
                    // and persistence sequence after the start.
                    bool averageIsOn = sicl.QueryBool(":ACQ:AVER?");

                    if (averageIsOn)
                    {
                        numAverages = double.Parse(sicl.Query(":ACQ:AVER:COUNT?"));
                    }

                    sicl.Output(":DISP:CGRADE ON");
                    // The persistence setting is read before the start so it can be written back
                    // after the averaging sequence toggles it.
                    string persistence = sicl.Query(":DISP:PERSISTENCE?");

                    sicl.Output(":MTES:START");
                    if (mPostStartDelegate != null)
                    {
                        mPostStartDelegate(sicl);
                    }

                    if (numAverages > 0)
                    {
                        sicl.Output(":STOP;:CDIS;:DIG;");
                        sicl.Output(":DISP:PERSISTENCE MINIMUM");
                        sicl.Output(":DISP:PERSISTENCE INFINITE");
                        sicl.Output(":DISP:PERSISTENCE " + persistence);
                        sicl.Output(":RUN");
                    }

                    // Timeouts during polling are handled inside the wait loops; the saved flag is
                    // put back in finally.
                    sicl.FailOnIclearTimeout = false;
                    switch (mRunUntilType)
                    {
                        case MaskRunUntilType.WAVEFORMS:
                            WaitUntilWaveform(sicl, nWaveforms);
                            break;

                        case MaskRunUntilType.TIME:
                        case MaskRunUntilType.UNIT_INTERVALS:
                            WaitUntilTimeOrUI(sicl);
                            break;
                    }
                }

                sicl.Timeout = 20000;

                // Determine the number of failures so far
                string reg = sicl.Query(":MTES:NREGIONS?");
                // Counts from the instrument are parsed as float and truncated to int.
                int nRegions = (int)float.Parse(reg);
                int totFailures = 0;

                string failQuery;
                string summary;
                // Regions are numbered from 1 on the instrument, hence REGION(i + 1) in the
                // queries and i + 1 in the variable names.
                for (int i = 0; i < nRegions; i++)
                {
                    failQuery = sicl.Query(":MTES:COUNT:FAILURES? REGION" + (i + 1));

                    int nFailures = (int)float.Parse(failQuery);

                    totFailures += nFailures;

                    // Store mask failures.
                    Eval.SetVar(maskStep.MaskFailureVar + "_REG" + (i + 1) + "Failures", nFailures);                    
                }

                // A prefix such as Lane1 becomes Lane1 -- , so the waveform label below reads
                // Lane1 --  #Waveforms Tested.
                if (ImagePrefix != "")
                    ImagePrefix += " -- ";

                if (maskStep.ReportResults && ReportNumWaveforms)
                {
                    // The {0:0} format rounds the waveform count to a whole number for the report.
                    this.ReportFieldValue(ImagePrefix + " #Waveforms Tested", string.Format("{0:0}", double.Parse(sicl.Query(":MTES:COUNT:WAVEFORMS?"))));
                }

                // The failure table is published only when some region failed; with zero failures,
                // only the image caption reports the outcome.
                if (maskStep.ReportResults && totFailures > 0)
                {
                    string Line = "REGION   ";
                    string summaryTable = Line + "#FAILURES" + "\n";

                    // Display the # of failures
                    for (int i = 0; i < nRegions; i++)
                    {
                        string key = maskStep.MaskFailureVar + "_REG" + (i + 1) + "Failures";

                        string a = "" + (i + 1);

                        // Each row is the region number padded to nine characters, the width of
                        // REGION plus three spaces, followed by the count read back from the
                        // variable just stored.
                        summaryTable += a.PadRight(Line.Length) + string.Format("{0:g}\n", Eval.GetVar(key));
                    }

                    // A text-only result: no image, not added to statistics and not a summary
                    // reference.
                    ComplianceStep cs = new ComplianceStep();
                    cs.SetObjRefs(Eval, mTest);
                    cs.NeedImage = false;
                    cs.code = true;
                    cs.ActualDescriptor = ImagePrefix + "Failure Details";
                    cs.ActualText = summaryTable;
                    cs.ImageCaption = ImageCaption;
                    cs.AccumulateStatistics = false;
                    cs.SummaryReference = false;
                    cs.ReportImageDescription = ReportImageDescription;


                    cs.Test = mTest;
                    FireNewResult(cs, new ReportResultArgs(mTest,
                        cs,
                        true
                        ));
                }

                // The caption becomes e.g. Lane1 -- 5 FAILURES or Lane1 -- No Failures, and the
                // same ComplianceStep is sent both as a scope image and as a result.
                if (NeedImage)
                {
                    if (RemoveMarkers)
                        Utils.RemoveMarkers(sicl);

                    summary = ImageCaption;
                    summary = (totFailures > 0) ? summary + " -- " + totFailures + " FAILURES" : summary + " -- No Failures";

                    ComplianceStep img = new ComplianceStep();
                    img.SetObjRefs(Eval, mTest);
                    img.NeedImage = true;
                    img.code = false;
                    img.ActualDescriptor = summary;
                    img.ImageCaption = summary;
                    img.AccumulateStatistics = false;
                    img.SummaryReference = true;
                    img.ReportImageDescription = ReportImageDescription;

                    img.Test = mTest;
                    FireNewScopeImage(this, new ReportImageArgs(
                        mTest,
                        img,
                        mTest.Header.ID,
                        false
                        ));

                    FireNewResult(img, new ReportResultArgs(mTest,
                        img,
                        true
                        ));

                }

                // Stored even when the total is zero and even in ReportOnly mode.
                Eval.SetVar(maskStep.MaskFailureVar + "TotalFailures", totFailures);

                FireStatusChanged("Mask Test Complete.", "Mask Test Complete.", mStatusInfo);

                retVal = true;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error Performing Automated Mask Test.");
            }
            finally
            {
                sicl.FailOnIclearTimeout = failOnIcleartimeout;
            }

            return retVal;
        }

        /// <summary>
        /// Polls the mask-test waveform count until it reaches NumWaveforms, clamping larger
        /// readings to the target so that the loop ends and the status never shows more than the
        /// target. Example: a target of 100 and a reply of 250 give x = 100, and the loop stops.
        /// </summary>
        private void WaitUntilWaveform(Sicl IO, int NumWaveforms)
        {
            // Wait until the mask test waveform # is at least numWaveforms
            int x = 0;
            string query = IO.Query(":MTES:COUNT:WAVEFORMS?");
            // The new timeout applies to the polls in the loop, not to the first query above.
            IO.Timeout = 10000;

            try
            {
                float z = float.Parse(query);
                if (z > NumWaveforms)
                    z = NumWaveforms;

                x = (int)z;
            }
            catch (OverflowException)
            {
                // A reading too large to parse counts as done.
                x = Int32.MaxValue;
            }
            catch (Exception e)
            {
                // Other parse errors are shown and x keeps its value, so the waiting continues.
                AppDebug.ShowException(e, "Error Parsing Num Mask Waveforms",
                    "Error Parsing Num Mask Waveforms");
            }

            int TimeCount = 0;


            while (x < NumWaveforms)
            {
                System.Threading.Thread.Sleep(WaitForMaskSleep);

                CheckForCancel();

                bool isBusy;
                // On an I/O timeout the device is cleared and query keeps the previous reply,
                // which is parsed again below.
                try
                {
                    isBusy = false;
                    query = IO.Query(":MTES:COUNT:WAVEFORMS?");
                    // A successful reply resets the busy counter that drives the dot animation.
                    TimeCount = 0;
                }
                catch (Sicl.SiclIOTimeoutException)
                {
                    isBusy = true;
                    IO.DeviceClear();
                }

                if (query == null)
                    throw new Exception("timeout issuing mask test query");

                try
                {
                    float z = float.Parse(query);
                    if (z > NumWaveforms)
                        z = NumWaveforms;

                    x = (int)z;
                }
                catch (OverflowException)
                {
                    x = Int32.MaxValue;
                }
                catch (Exception e)
                {
                    AppDebug.ShowException(e, "Error Parsing Num Mask Waveforms",
                        "Error Parsing Num Mask Waveforms");
                }

                string s = "";

                if (isBusy)
                {
                    TimeCount++;
                    // The busy indicator shows TimeCount mod 10 dots, cycling from one to nine and
                    // then none; the device is cleared a second time on a busy pass.
                    int num = TimeCount % 10;
                    for (int i = 0; i < num; i++)
                        s += ".";
                    IO.DeviceClear();

                }

                FireStatusChanged(
                    "Waiting for Mask Test... (" + x + " / "
                    + NumWaveforms + ") tested" + s, "Performing Mask Test...",
                    mStatusInfo, x == 0
                    );
            }
        }

        /// <summary>
        /// Polls the running state every 100 ms and returns once the reply parses to zero or less;
        /// r starts at 1 so that at least one poll happens.
        /// </summary>
        private void WaitUntilTimeOrUI(Sicl IO)
        {
            int r = 1;
            char[] anim = new char[] { '-', '/', '|', '\\' };

            int count = 0;

            while (r > 0)
            {
                CheckForCancel();
                System.Threading.Thread.Sleep(100);
                string query = IO.Query(":MTESt:RUNning?");
                r = int.Parse(query);
                // The spinner cycles through four characters, advancing one per poll.
                FireStatusChanged("Waiting for Mask Test...[" + anim[(count++) % anim.Length] + "]", "Performing Mask Test...",
                    mStatusInfo, false);
            }

        }

    }
}
