/*
 * Base for run events configured by a single boolean parameter. The constructor registers that
 * parameter and a check-box control for it. Reset writes the default back as text, and validation
 * and the option list accept only true/false values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TestStepLib.RunUntil
{
	public abstract class RunEventCheckBox : RunEvent
	{
		protected RunEventCheckBox(string name, string parameterName, string parameterCaption,
			string parameterDescription) : base(name)
		{
			mParameterName = parameterName;
			ConfigurationControl
				= new RunEventConfigurationCheckBox(this, parameterName, parameterCaption);
			AddConfigurationParameter(parameterName, parameterCaption, parameterDescription);
		}

		//  PROPERTIES
		///////////////////////////////////////////////////////////////////////////////////////////////
		protected bool Default
		{
			get { return mDefault; }
			set { mDefault = value; }
		}

		//  METHODS
		///////////////////////////////////////////////////////////////////////////////////////////////
		protected override void Reset()
		{
			SetConfigurationParameter(mParameterName, mDefault.ToString());
		}

		/// <summary>
		/// Accepts exactly what bool.Parse accepts, which ignores case and surrounding whitespace,
		/// so " TRUE " passes and "yes" is rejected.
		/// </summary>
		protected sealed override bool ValidateConfiguration(string name, string value)
		{
			try
			{
				bool.Parse(value);
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		public sealed override List<string> GetConfigurationParameterOptions(
			string parameterName)
		{
			List<string> list = new List<string>();
			// Parameter names match regardless of case; any other name gets an empty option list.
			if (parameterName.ToLower() == mParameterName.ToLower())
			{
				list.Add("true");
				list.Add("false");
			}
			return list;
		}

	    // FIELDS
		private readonly string mParameterName;
		private bool mDefault;
	}
}
