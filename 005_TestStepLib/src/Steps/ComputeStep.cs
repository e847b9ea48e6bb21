/*
 * Rewrites a compute expression of the form name = expression by repeatedly replacing min, max and
 * margin calls with their computed values, then substitutes variables, evaluates the right side
 * and stores the result under the left-side name. DoMinMax does the rewriting recursively, and
 * DoComputeStep drives it with the step's descriptor text when the step runs.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using RalroTra;

namespace TestStepLib.Steps
{
    public class ComputeStep : TestStep
    {
        #region Properties

        // One argument of a call: its parentheses balance, and it holds commas only inside them.
        private const string ARGUMENT = @"((?:[^(),]|\((?<d>)|\)(?<-d>)|(?(d),|(?!)))*(?(d)(?!)))";

        /// <summary>
        /// Like the max and margin patterns, the greedy leading group backtracks from the end of
        /// the text, so the match picks the rightmost min( whose arguments balance; group 1 is the
        /// text before it, groups 2 and 3 are the arguments and group 4 is everything after the
        /// closing parenthesis.
        /// </summary>
        private static Regex reMin = new Regex(
            @"^(.*)min\(" + ARGUMENT + "," + ARGUMENT + @"\)(.*)$",
            RegexOptions.Compiled);

        private static Regex reMax = new Regex(
            @"^(.*)max\(" + ARGUMENT + "," + ARGUMENT + @"\)(.*)$",
            RegexOptions.Compiled);

        private static Regex reAssignment = new Regex(@"^\s*([0-9A-Za-z_]+)\s*=\s*(.*)$",
            RegexOptions.Compiled);

        /// <summary>
        /// Each pass replaces one call with its numeric result and recurses on the new text until
        /// no pattern matches, and each argument is reduced before it is evaluated. Every min call
        /// is reduced before any max, and max before margin. Example: x = max(1, min(2,3)) becomes
        /// x = max(1, 2) and then x = 2, given the arguments evaluate to those numbers.
        /// </summary>
        public string DoMinMax(string input)
        {
            Match r = reMin.Match(input);

            if (r.Success)
            {
                string res = r.Groups[1].Value +
                    Math.Min(
                    Eval.Evaluate(DoMinMax(r.Groups[2].Value)),
                    Eval.Evaluate(DoMinMax(r.Groups[3].Value))
                    )
                    + r.Groups[4].Value;

                return DoMinMax(res);
            }

            r = reMax.Match(input);

            if (r.Success)
            {
                string res = r.Groups[1].Value +
                    Math.Max(
                    Eval.Evaluate(DoMinMax(r.Groups[2].Value)),
                    Eval.Evaluate(DoMinMax(r.Groups[3].Value))
                    )
                    + r.Groups[4].Value;

                return DoMinMax(res);
            }

            // Unlike the static min and max patterns, this three-argument pattern is built anew on
            // every call that gets this far.
            Regex regMargin = new Regex(
                @"^(.*)margin\(" + ARGUMENT + "," + ARGUMENT + "," + ARGUMENT + @"\)(.*)$",
                RegexOptions.None
                );

            r = regMargin.Match(input);

            if (r.Success)
            {
                string res = r.Groups[1].Value +
                    Eval.Margin(
                    Eval.Evaluate(DoMinMax(r.Groups[2].Value)),
                    Eval.Evaluate(DoMinMax(r.Groups[3].Value)),
                    Eval.Evaluate(DoMinMax(r.Groups[4].Value))
                    )
                    + r.Groups[5].Value;

                return DoMinMax(res);
            }

            return input;

        }

        #endregion

        public ComputeStep()
        {
        }

        public bool DoComputeStep(string Compute)
        {
            bool retVal = false;

            try
            {
                // Functions are reduced before variable substitution, and the name = value split
                // happens only after both. Any exception, including text without that shape, is
                // logged and the step returns false.
                string min = DoMinMax(Compute);
                min = Eval.SubstituteVars(min);
                Match m;

                m = reAssignment.Match(min);
                if (!m.Success)
                    throw new Exception("invalid compute expression\n");

                string NewVar = m.Groups[1].Value;
                string NewVal = m.Groups[2].Value;
                double Result = Eval.Evaluate(NewVal);
                Eval.SetVar(NewVar, Result);
                AppDebug.Trace(
                    "ComputeStep: "
                    + NewVar + "=" + NewVal
                    + "\n   Assigning Result: " + Result
                    );
                retVal = true;
            }
            catch (Exception e)
            {
                AppDebug.DoException(e, "Error (DoScopeQuery) Sending Command to Scope.");
            }

            return retVal;
        }

        public override bool ImplementPerformStep()
        {
            return DoComputeStep(StepDescriptor);
        }

    }
}
