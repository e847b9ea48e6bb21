/*
 * A run-until event for the none choice: its condition is never met and both of its descriptions
 * are empty strings.
 */
using Agilent.Infiniium.AppFW.Basics;

namespace TestStepLib.RunUntil
{
    public class RunEventNull : RunEvent
    {
        public RunEventNull()
            : base(AteConstants.RUN_UNTIL_NONE)
        {
        }


        public override bool ConditionMet
        {
            get { return false; }
        }


        protected override string GetDescription()
        {
            return string.Empty;
        }

        public override string RemainingEffortDescription
        {
            get { return string.Empty; }
        }



    }
}
