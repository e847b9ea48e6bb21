/*
 * Ends the run when TestPlanMgr reports the run complete and reads the permutation counters from
 * TestPlanMgr on every call. It also keeps one true/false configuration parameter,
 * SkipCompletedPermutations, which a reset sets to False.
 */
using System;
using System.Collections.Generic;
using TestStepLib.TestPlan;

namespace TestStepLib.RunUntil
{
    /// <summary>
    /// The repetition "Test Plan": the run goes on until every permutation of the test plans has run.
    /// </summary>
    public class RunEventTestPlan : RunEvent
    {
        public const string RUN_UNTIL_TEST_PLAN = "Test Plan";
        private const string PARAMETER_NAME = "SkipCompletedPermutations";
        private const string PARAMETER_CAPTION = "Skip completed permutations";
        private const string PARAMETER_DESCRIPTION = "When permutation results exist, skip those permutations during the run.";

        public RunEventTestPlan()
            : base(RUN_UNTIL_TEST_PLAN)
        {
            AddConfigurationParameter(PARAMETER_NAME, PARAMETER_CAPTION, PARAMETER_DESCRIPTION);
            ConfigurationControl = new RunEventConfigurationTestPlan(this, PARAMETER_NAME, PARAMETER_CAPTION);
        }

        public override bool ConditionMet
        {
            get { return TestPlanMgr.I.RunComplete; }
        }

        public override bool IsLastTrial
        {
            // Permutation numbers start at 0: with 4 permutations to run, number 3 or any higher
            // number is the last trial.
            get { return TestPlanMgr.I.CurrentPermutationNum >= TestPlanMgr.I.NumPermutationsToExecuteThisRun - 1; }
        }

        protected override string GetDescription()
        {
            return "every permutation of the test plans has run";
        }

        public override string RemainingEffortDescription
        {
            get
            {
                // Clamped at 0 so that a current number past the count never shows a negative. For
                // example, with 4 to run and number 1 current, this reads "3 more permutations";
                // with 1 left, the "s" is dropped.
                int remaining = Math.Max(0, TestPlanMgr.I.NumPermutationsToExecuteThisRun - TestPlanMgr.I.CurrentPermutationNum);
                return remaining + " more permutation" + (remaining == 1 ? string.Empty : "s");
            }
        }

        protected override void Reset()
        {
            // bool.ToString gives "False", which the TryParse check below accepts.
            SetConfigurationParameter(PARAMETER_NAME, false.ToString());
        }

        protected override bool ValidateConfiguration(string parameterName, string parameterValue)
        {
            bool value;
            // Any parameter name is accepted; the value must parse as a bool, in any letter case.
            return bool.TryParse(parameterValue, out value);
        }

        public override List<string> GetConfigurationParameterOptions(string parameterName)
        {
            return new List<string>(new string[] { "True", "False" });
        }
    }
}
