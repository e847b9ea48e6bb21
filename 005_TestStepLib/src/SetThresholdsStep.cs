/*
 * Turns a level and a hysteresis into upper, middle and lower voltage thresholds and sends them to
 * the scope as one :MEAS:DEF THR command for the given signal. Expressions are evaluated, and the
 * signal name has its variables substituted, before the command is built. Any exception is logged
 * through AppDebug and makes the step return false.
 */
using RalroTra;
using System;
using System.Xml.Serialization;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Defines the measurement thresholds
    /// from a level and a hysteresis
    /// </summary>
    public class SetThresholdsStep : TestStep
    {
        #region Thresh Method enum
        /// <summary> Threshold Method </summary>
        public enum ThreshMethod
        {
            /// <summary>
            /// level/hysterisis
            /// </summary>
            LEVEL_HYSTERESIS
        };
        #endregion Thresh Method enum

        public string Level = null;
        public string Hysteresis = null;
        public string Signal = null;

        public ThreshMethod Method;

        public override bool ImplementPerformStep()
        {
            bool retVal = false;
            try
            {
                #region calculate thresholds
                double upper = 0, mid = 0, lower = 0;
                double level = 0;
                double hyst = 0;

                // A missing Level or Hysteresis counts as 0, so with neither set all three
                // thresholds are 0.
                if (this.Level != null)
                {
                    level = this.Evaluator.Evaluate(this.Level);
                }

                if (this.Hysteresis != null)
                {
                    hyst = this.Evaluator.Evaluate(this.Hysteresis);
                }

                string sigString = null;
                if (this.Signal != null)
                {
                    sigString = this.Evaluator.SubstituteVars(this.Signal);
                }

                // For level 2 and hysteresis 0.5, the thresholds are 2.5, 2 and 1.5.
                upper = level + hyst;
                mid = level;
                lower = level - hyst;
                #endregion calculate thresholds
                // If the connection is not a Sicl, the as cast gives null and the call below
                // throws into the catch.
                Sicl scopeSicl = IOManager.I.GetConnection() as Sicl;

                if (Method == ThreshMethod.LEVEL_HYSTERESIS)
                {
                    // Define the three thresholds
                    string cmd = ":MEAS:DEF THR, VOLT, " + upper.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + mid.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + lower.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + sigString;
                    // Numbers are formatted with the invariant culture, so the decimal separator
                    // is a point whatever the machine's locale. A null signal concatenates as
                    // nothing, leaving the command ending in a comma and space.
                    scopeSicl.CheckOutput(cmd);
                }
                else
                {
                    throw new Exception("Threshold method not supported: " + Method);
                }

                retVal = true;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error Windowing Data");
            }
            return retVal;
        }
    }
}
