/*
 * Queries the instrument a set number of times, scales each reading by a multiplier and stores
 * min, max, mean, count and the last reading as variables named from StatsVar. The count,
 * multiplier and query text are kept as strings and resolved through the evaluator when the step
 * runs.
 */
using System;
using RalroTra;

namespace TestStepLib.Steps
{
    public class RepeatMeasStep : TestStep
    {
        #region Properties
        public string MeasQuery;
        public string RepCount = "100.0";
        public string StatsVar;
        public string Multiplier = "1.0";

        #endregion

        public RepeatMeasStep()
        {
        }

        public override bool ImplementPerformStep()
        {
            return DoRepeatMeasStep(this);
        }

        public bool DoRepeatMeasStep(RepeatMeasStep repeatmeas)
        {
            // Start near the largest double magnitudes so the first reading replaces both.
            double min = 1.79769313486231E+308;
            double max = -1.79769313486231E+308;
            bool retVal = false;

            try
            {
                Sicl sicl = IOManager.I.GetConnection();

                FireStatusChanged("Performing automated step (Sending Data)...", "", mStatusInfo);

                double currVal = 0;
                double accVal = 0;

                string query = Eval.SubstituteVars(repeatmeas.MeasQuery);
                double mult = Eval.StringToDouble(repeatmeas.Multiplier);
                int reqCount = Eval.StringToInt(repeatmeas.RepCount);

                for (int i = 0; i < reqCount; i++)
                {
                    string result = sicl.Query(query);

                    CheckForCancel();

                    // A null or empty reply ends the whole step as failed rather than skipping
                    // that reading.
                    if (result == null || result == "")
                        throw new Exception("timeout issuing query: " + query);

                    currVal = double.Parse(result, System.Globalization.CultureInfo.InvariantCulture) * mult;

                    if (currVal < min)
                        min = currVal;

                    if (currVal > max)
                        max = currVal;

                    System.Console.WriteLine("Measured " + query + " = " + currVal + "\n");

                    accVal += currVal;

                }

                // Example: readings 2 and 4 with multiplier 10 give min 20, max 40, mean 30, count
                // 2, and StatsVar itself set to 40, the last reading. With a count of zero the
                // loop never runs and the mean is 0/0, which is NaN.
                double mean = accVal / reqCount;

                Eval.SetVar(repeatmeas.StatsVar + "_min", min);
                Eval.SetVar(repeatmeas.StatsVar + "_max", max);
                Eval.SetVar(repeatmeas.StatsVar + "_mean", mean);
                Eval.SetVar(repeatmeas.StatsVar + "_count", reqCount);
                Eval.SetVar(repeatmeas.StatsVar, currVal);

                FireStatusChanged("Performing automated step (Done).", "", mStatusInfo);

                retVal = true;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error Repeating Meas Step to Scope.");
            }

            return retVal;
        }

    }
}
