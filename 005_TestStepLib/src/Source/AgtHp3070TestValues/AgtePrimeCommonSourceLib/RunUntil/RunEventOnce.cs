/*
 * Ends the run once the trial count provider reports at least one completed trial, so the run
 * holds a single trial.
 */
using Agilent.Infiniium.AppFW.Basics;
using TestStepLib.Objects;

namespace TestStepLib.RunUntil
{
    /// <summary>
    /// The repetition "Once": the run ends after its first trial.
    /// </summary>
    public class RunEventOnce : RunEvent
    {
        private readonly ITrialCountProvider mTrialCountProvider;

        public RunEventOnce(ITrialCountProvider trialCountProvider)
            : base(AteConstants.RUN_UNTIL_ONCE)
        {
            mTrialCountProvider = trialCountProvider;
        }

        public override bool ConditionMet
        {
            get { return mTrialCountProvider.CompletedTrials >= 1; }
        }

        public override bool IsLastTrial
        {
            // Only trial number 0 counts as the last; any later number gives false.
            get { return mTrialCountProvider.CurrentTrialNum == 0; }
        }

        protected override string GetDescription()
        {
            return "once";
        }

        public override string RemainingEffortDescription
        {
            // Before a trial completes this reads "1 more run", and after that "no more runs".
            get { return mTrialCountProvider.CompletedTrials >= 1 ? "no more runs" : "1 more run"; }
        }
    }
}
