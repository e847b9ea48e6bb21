/*
 * A run-until event whose condition is never met, so the run goes on until the user presses Stop,
 * and its descriptions say exactly that.
 */
using Agilent.Infiniium.AppFW.Basics;

namespace TestStepLib.RunUntil
{
    public class RunEventManualStop : RunEvent
    {
        public RunEventManualStop()
            : base(AteConstants.RUN_UNTIL_MANUAL_STOP)
        {
        }

        public override bool ConditionMet
        {
            get { return false; }
        }


        protected override string GetDescription()
        {
            return "forever until you press 'Stop'";
        }

        public override string RemainingEffortDescription
        {
            get { return "you press 'Stop'"; }
        }
    }
}
