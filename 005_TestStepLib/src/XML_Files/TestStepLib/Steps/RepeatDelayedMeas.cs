using System;
using System.Xml.Serialization;
using RalroTra;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Repeat a measurement, delaying the acquition by a specified amount each time.
	/// Overview:
	/// Perform a Measurement packetvar.
	/// Acquire measurements in the First. Record them.
	/// 
	/// Set next acquisition to happen after a delay,
	/// 
	/// After get, Set current measurement to min and (max)
	/// 
	/// Command to generate instructions 	
	/// 
	/// Parameters for command for MinVarName, MaxVarName
	/// 
	/// Name of 
	/// This command must have two consecutive parameters to receive the name of
	/// result variables, which are tested according to variable name suffixes _max and _min.
	/// Without these, there are too many results to generate for the generic alorithms
	/// to generate results.
	/// </summary>
	public class RepeatDelayedMeas : TestStep
	{
        public  int 	RepCount;
        public  double 	DelayStart;
        public  double 	DelayIncrement;
        public  string  SearchMeasString;
		public string BaseVariable;
        public int StatIndex;
		public string AssignmentString = "current,min,max,mean,std,count";

		public RepeatDelayedMeas()
		{
		}

		public override bool ImplementPerformStep()
		{

			bool success = false;


            double cur;
            double max = double.MinValue;
            double min = double.MaxValue;
            double sum = 0.0;
            int count = 0;



			try
			{
				// Attempt to communicate with instrument.
				Sicl ScopeIO = IOManager.I.GetConnection();
                FireStatusChanged("Performing automated step (Sending Data)...", "", mStatusInfo);
				

                ScopeIO.Output(
                    ":TIMEBASE:WINDOW:DELAY " + DelayStart);
                for (int i = 0; i < RepCount; i++)
                {
                    // Fraction done before pass i. For example, RepCount 4 gives 0, 0.25, 0.5 and
                    // 0.75.
                    double perc = (double)(i * 1.0 / RepCount);
                    PercentComplete = perc;

                    CheckForCancel();

                    ScopeIO.Output(":MEAS:STATISTICS ON");
					string mResults = ScopeIO.Query(":MEAS:Results?");

                    string tmp = Eval.SubstituteVars(SearchMeasString);

                    int index = mResults.IndexOf(tmp);
                    int endIndex = -1;
                    if (index != -1)
                    {
                        // The statistic fields start after the first comma past the name and run
                        // to the end of the line. So "name,a,b,c\n" gives "a,b,c", and StatIndex 1
                        // picks b.
                        endIndex = mResults.IndexOf(",", index);
                    }
                    if (index == -1 || endIndex == -1)
                    {
                        throw new System.Exception("Cannot retrieve measurement statistics for "+tmp);
                    }
                    int lastIndex = mResults.IndexOf("\n", index);
                    string results = "";
                    // If no newline follows the name, results stays empty, parsing fails and the
                    // step returns false.
                    if (lastIndex > endIndex)
                    {
                        results = mResults.Substring(endIndex + 1, lastIndex - endIndex - 1);
                    }

                    string[] res = results.Split(',');
                    cur = double.Parse(res[StatIndex]);

                    if (cur > max)
                    {
                        max = cur;
                    }
                    if (cur < min)
                    {
                        min = cur;
                    }

                    count++;
                    sum += cur;

                    // Sets the delay for the next pass, DelayStart + DelayIncrement*(i+1). *OPC?
                    // waits until the scope has finished. With start 1 and increment 0.5 the
                    // delays run 1, 1.5, 2 and so on.
                    ScopeIO.Query(":TIMEBASE:WINDOW:DELAY " + (DelayStart + (DelayIncrement * (i + 1))) + ";*OPC?");
                }

                Eval.SetVar(BaseVariable + "_max", max);
                Eval.SetVar(BaseVariable + "_min", min);
                Eval.SetVar(BaseVariable + "_count", ((double)count));
                Eval.SetVar(BaseVariable + "_sum", sum);
                // With RepCount 0 the mean is 0/0 = NaN, while max and min keep double.MinValue
                // and double.MaxValue.
                Eval.SetVar(BaseVariable + "_mean", sum / count);

                success = true;



				
			}
			catch (Exception e)
			{				
                // Any failure leaves the result variables unset and returns false.
                AppDebug.DoException(e, "Error (DoScopeQuery) Sending Command to Scope.");				
			}
			return success;							
		}
	}
}
