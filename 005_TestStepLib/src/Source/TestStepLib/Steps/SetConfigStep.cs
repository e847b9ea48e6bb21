/*
 * Test step that parses its descriptor as "name = value" and stores the value in the global
 * configuration; an expression that does not match throws, and any failure is logged and returns
 * false.
 */
using System;
using RalroTra;
using System.Text.RegularExpressions;
using Agilent.Infiniium.AppFW.Basics;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for SetConfigStep.
	/// </summary>
	public class SetConfigStep : TestStep
	{
        /// <summary>
        /// The name must be letters, digits or underscores; everything after the equals sign,
        /// including trailing spaces, becomes the value.
        /// </summary>
        Regex reAssignment = new Regex(@"^\s*([0-9A-Za-z_]+)\s*=\s*(.*)$",RegexOptions.Compiled);
		public SetConfigStep()
		{
		}

        public override bool ImplementPerformStep()
        {
            bool retVal = false;

            try
            {
                string expr     = Eval.SubstituteVars(this.StepDescriptor);
                Match  matchAsn = reAssignment.Match(expr);

                if (!matchAsn.Success)
                    throw new System.Exception("invalid SetVariable expression\n");

                string varName = matchAsn.Groups[1].Value;
                // The whole expression was already substituted, so substitution is applied twice
                // to the value part.
                string varVal  = Eval.SubstituteVars(matchAsn.Groups[2].Value);

                Config.GetInstance().SetVariable(varName,varVal);
                retVal = true;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e,"Error Setting Configuration");
            }

            return retVal;
        }
	}
}
