using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote;
using TestStepLib.Objects;

namespace TestStepLib.RunUntil
{
	/// <summary>
	/// Run until a certain number of times.
	/// </summary>
	public class RunEventNTimes : RunEvent
	{
		// parameter names and fields
		readonly ITrialCountProvider mTrialCountProvider;
		const string PARAMETER_NAME_NUM_RUNS = "NumRuns";
		const string PARAMETER_NAME_PAUSE = "RepetitionPause";

		const string PARAMETER_CAPTION_NUM_RUNS = "Number of runs";
		const string PARAMETER_CAPTION_PAUSE = "Pause";

		const string PARAMETER_DESCRIPTION_NUM_RUNS = "Specify N using the 'Number of runs' control. ";
		const string PARAMETER_DESCRIPTION_PAUSE = "Pause in between runs using the 'Pause' control.";

		const int SmallestMaxAllowed = 2;

		#region public RunEventNTimes() - constructor 
		/// <summary>
		/// Initialize a new instance of the <see cref="RunEventNTimes"/> class.
		/// </summary>
		public RunEventNTimes(ITrialCountProvider trialCountProvider)
			: base(AteConstants.RUN_UNTIL_N_TIMES)
		{
			ConfigurationControl = new RunEventConfigurationNTimes(this, PARAMETER_NAME_NUM_RUNS, PARAMETER_NAME_PAUSE);


			// add parameter descriptions that users will see if they hover over an option
			AddConfigurationParameter(PARAMETER_NAME_NUM_RUNS, PARAMETER_CAPTION_NUM_RUNS, PARAMETER_DESCRIPTION_NUM_RUNS);
			AddConfigurationParameter(PARAMETER_NAME_PAUSE, PARAMETER_CAPTION_PAUSE, PARAMETER_DESCRIPTION_PAUSE);

			mTrialCountProvider = trialCountProvider;

			RunEventConfigurationNTimes nTimesUserControl = (RunEventConfigurationNTimes)ConfigurationControl;
			nTimesUserControl.Nud.Minimum = 1;
			nTimesUserControl.Nud.Maximum = Int32.MaxValue;	
		}
		#endregion

		public override bool ConditionMet
		{
			get
			{
				return mTrialCountProvider.CompletedTrials >= Int32.Parse(GetConfigurationParameter(PARAMETER_NAME_NUM_RUNS));
			}
		}

		public override string RemainingEffortDescription
		{
			get
			{
				int remainingTrials = Int32.Parse(GetConfigurationParameter(PARAMETER_NAME_NUM_RUNS)) - mTrialCountProvider.CompletedTrials;
				bool useS = (remainingTrials != 1);
				return remainingTrials + " more run" + (useS ? "s" : String.Empty);
			}
		}

		public override bool IsLastTrial
		{
			get
			{
				return (mTrialCountProvider.CurrentTrialNum == Int32.Parse(GetConfigurationParameter(PARAMETER_NAME_NUM_RUNS)) - 1);
			}
		}

		public void SetMax(int value)
		{
			// set the max
			// DON'T LEAVE MAX VALUE AS 0 or 1 because NumericUpDown computes average as (max+min)/2 and
			// ignores the 'Increment' specified in the designer.
			// Don't allow user to set max value to 0 or 1.
			if (value < SmallestMaxAllowed)
			{
				value = SmallestMaxAllowed;
			}
			RunEventConfigurationNTimes nTimesUserControl = (RunEventConfigurationNTimes)ConfigurationControl;
			nTimesUserControl.Nud.Maximum = value;
		}

		// implementer must override this to construct a description based on the current
		// parameters
		protected override string GetDescription()
		{
			string description = "up to " +
					Int32.Parse(GetConfigurationParameter(PARAMETER_NAME_NUM_RUNS)) +
					" times";

			if (Boolean.Parse(GetConfigurationParameter(PARAMETER_NAME_PAUSE)))
			{
				description += " (pause at start of each run)";
			}

			return description;
		}

		// What are the parameter options for the specified parameter
		public override List<string> GetConfigurationParameterOptions(string parameterName)
		{
			List<string> options = new List<string>();

			if (parameterName.ToLower() == PARAMETER_NAME_NUM_RUNS.ToLower())
			{
				options.Add("Any integer > 0");
			}
			else if (parameterName.ToLower() == PARAMETER_NAME_PAUSE.ToLower())
			{
				options.Add("True");
				options.Add("False");
			}

			return options;
		}

		// Reset the run event's configuration parameters
		protected override void Reset()
		{
			SetConfigurationParameter(PARAMETER_NAME_NUM_RUNS, "2");
			SetConfigurationParameter(PARAMETER_NAME_PAUSE, "false");
		}
		
		// LIMIT PARAMETER CHANGES (OPTIONAL)
		// override ValidateConfiguration to limit a parameter to a valid subset
		/// <summary>
		/// Validate a parameter's value.
		/// </summary>
		/// <param name="parameterName">The configuration parameter.</param>
		/// <param name="parameterValue">The value of the parameter.</param>
		/// <returns><c>true</c> if the parameter's value is valid, <c>false</c> otherwise.</returns>
		protected override bool ValidateConfiguration(string parameterName, string parameterValue)
		{
			// test to see if the value supplies is valid
			try
			{
				if (parameterName.ToLower() == PARAMETER_NAME_NUM_RUNS.ToLower())
				{
					int parsedValue = Int32.Parse(parameterValue);
					 return parsedValue > 0;									
				}
				else if (parameterName.ToLower() == PARAMETER_NAME_PAUSE.ToLower())
				{
					Boolean.Parse(parameterValue);
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	[Serializable]
	public class RunConfigParameterOptions
	{
		string mName;
		public string Name
		{
			get
			{
				return mName;
			}
			set
			{
				mName = value;
			}
		}

		string[] mOptions = new string[]{ String.Empty };
		public string[] Options
		{
			get
			{
				return mOptions;
			}
			set
			{
				mOptions = value;
			}
		}

		public override string ToString()
		{
			string temp = Name + "={";
            foreach (string t in mOptions)
				temp = temp + t + " | ";
			temp = StringUtils.TrimEnd(temp, " | ");
			temp += "}";
			return temp;
		}
	}
}
