/*
 * Plays a beep whose frequency and duration come from variable-substituted text; when user-prompt
 * beeps are off, the step still succeeds without beeping.
 */
using System;
using RalroTra;

namespace TestStepLib.Steps
{
	public class BeepStep : TestStep
	{
		public string Frequency = "500";
		public string DurationMS = "500";

		public BeepStep()
		{
		}

		public override bool ImplementPerformStep()
		{
			bool status = new bool();
			status = false;

			try
			{
				if (!UserMsg.I.BeepOnUserPrompt)
					return true;

				// The cast truncates fractions, so "500.9" gives 500.
				int freq = (int)double.Parse(Eval.SubstituteVars(Frequency));
				int duration = (int)double.Parse(Eval.SubstituteVars(DurationMS));

				Utils.Beep(freq, duration);

				status = true;
			}
			catch(Exception e)
			{
				AppDebug.DoException(e, "Error Beeping.");
			}
		
			return status;
		}
	}
}
