/*
 * Sends one instrument command a given number of times over the shared connection from IOManager,
 * reporting progress and stopping if the step is cancelled. Both the command text and the count
 * string are resolved through Eval before use, and any exception is logged and turns the result
 * into false.
 */
using System;
using RalroTra;
using Agilent.Infiniium.AppFW.Basics;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for RepeatCommandStep.
	/// </summary>
	public class RepeatCommandStep : TestStep
	{
		public string Command;
		public string RepCount;
		public bool UseErrQuery;
		public long TimeoutMs = -1;

		#region ITestStep Members

		public override bool ImplementPerformStep()
		{
			bool retVal = false;

			int repCount = Eval.StringToInt(RepCount);

			string command = Eval.SubstituteVars(Command);
			AppDebug.Trace("Repeating Command ("+command+") "+repCount+" times");
			Console.WriteLine("Repeating Command ("+command+") "+repCount+" times");

			Sicl sicl = IOManager.I.GetConnection();
			if (this.TimeoutMs != -1)  // if -1 use IOManager default (the timeout set at Connection Launch)
				sicl.Timeout = this.TimeoutMs;

			try
			{
				this.PercentComplete = 0.0;
				// A count of zero or less skips the loop and still returns true; with a count of
				// 4, PercentComplete is set to 0, 0.25, 0.5 and 0.75 before each send.
				for (int i=0; i < repCount;i++)
				{
					this.CheckForCancel();

					this.PercentComplete = i*1.0/repCount;

					// When UseErrQuery is set, CheckOutput is called instead of Output for every
					// repetition.
					if (this.UseErrQuery)
						sicl.CheckOutput(command);
					else
						sicl.Output(command);
				}
				retVal = true;
		
			}
			catch(Exception ex)
			{
				AppDebug.DoException(ex, "Error Repeating Meas Step to Scope.");
			}
			return retVal;
		}
		#endregion
	}
}
