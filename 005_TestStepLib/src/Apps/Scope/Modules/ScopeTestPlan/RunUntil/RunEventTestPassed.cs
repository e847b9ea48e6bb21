/*
 * Implements a run-until condition that is met when the most recent test passed and was known not
 * to be a prerequisite test. It cannot be used with the Worst store mode, and it excludes the
 * margin and fail run-until events.
 */
using Agilent.Infiniium.AppFW.Basics;
using TestStepLib.Objects;

namespace TestStepLib.RunUntil
{
    public class RunEventTestPassed : RunEvent
    {
        private readonly ILastResultProvider mLastResultProvider;

        public RunEventTestPassed(ILastResultProvider lastResultProvider)
            : base(AteConstants.RUN_UNTIL_PASS)
        {
            this.mLastResultProvider = lastResultProvider;
            // Registers an availability rule that rejects the Worst store mode for this event.
            RunEventAvailabilityStoreMode m = new RunEventAvailabilityStoreMode();
            m.UnsupportedStoreModes.Add(RunMgr.StoreModeType.Worst);
            Availability.AddRule(m);
            // Marks these events as mutually exclusive with this one, so they are not meant to be
            // selected together.
            MutuallyExclusiveEvents.Add(AteConstants.RUN_UNTIL_MARGIN);
            MutuallyExclusiveEvents.Add(AteConstants.RUN_UNTIL_FAIL);
        }

        public override bool ConditionMet
        {
            get
            {
                // Any unknown value gives false. Passed=null gives false; Prereq=null gives false;
                // Prereq=true gives false; otherwise the result is the value of LastTestPassed, so
                // passed=true with prereq=false gives true.
                if (mLastResultProvider.LastTestPassed.HasValue)
                {
                    if (mLastResultProvider.LastTestWasPrereq.HasValue)
                    {
                        if (mLastResultProvider.LastTestWasPrereq.Value)
                        {
                            return false;
                        }
                        return (bool)mLastResultProvider.LastTestPassed;
                    }
                    return false;
                }
                return false;
            }
        }

        protected override string GetDescription()
        {
            return "a test passes (not including an unselected prerequisite test passing)";
        }

        public override string RemainingEffortDescription
        {
            get { return "pass"; }
        }
    }
}
