/*
 * Keeps one whole-number configuration parameter. The constructor registers it with its
 * NumericUpDown control, Reset writes Default back as text, and validation accepts only this
 * parameter's name, matched without regard to case, with a value that parses as an int of zero or
 * more.
 */
using System;
using System.Collections.Generic;

namespace TestStepLib.RunUntil
{
    /// <summary>
    /// A run event with one whole-number parameter, edited with a NumericUpDown.
    /// </summary>
    public abstract class RunEventNud : RunEvent
    {
        private readonly string mParameterName;
        private int mDefault;

        protected RunEventNud(string name, string parameterName, string parameterCaption, string parameterDescription)
            : base(name)
        {
            mParameterName = parameterName;
            ConfigurationControl = new RunEventConfigurationNud(this, parameterName, parameterCaption);
            AddConfigurationParameter(parameterName, parameterCaption, parameterDescription);
        }

        /// <summary>The parameter's value after a reset.</summary>
        protected int Default
        {
            get { return mDefault; }
            set { mDefault = value; }
        }

        protected override void Reset()
        {
            // Default is 0 until a subclass sets it, so a reset writes "0".
            SetConfigurationParameter(mParameterName, mDefault.ToString());
        }

        protected override bool ValidateConfiguration(string parameterName, string parameterValue)
        {
            int value;
            // Example: "5" passes, while "-1", "2.5" or another parameter's name fail.
            return parameterName.ToLower() == mParameterName.ToLower() && int.TryParse(parameterValue, out value) && value >= 0;
        }

        public override List<string> GetConfigurationParameterOptions(string parameterName)
        {
            List<string> options = new List<string>();
            // Any other name gets an empty list.
            if (parameterName.ToLower() == mParameterName.ToLower())
            {
                options.Add("Any integer >= 0");
            }
            return options;
        }
    }
}
