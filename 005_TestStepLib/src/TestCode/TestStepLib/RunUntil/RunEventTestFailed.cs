/*
 * Defines the run-until event that stops on a test failure, reading the outcome from an injected
 * last-result provider. It is unavailable in Best store mode and is registered as mutually
 * exclusive with the pass and margin events.
 */
using Agilent.Infiniium.AppFW.Basics;
using TestStepLib.Objects;

namespace TestStepLib.RunUntil
{
  public class RunEventTestFailed : RunEvent
  {
    public RunEventTestFailed (ILastResultProvider lastResultProvider)
      : base(AteConstants.RUN_UNTIL_FAIL)
    {
      mLastResultProvider = lastResultProvider;

      var availStoreMode = new RunEventAvailabilityStoreMode();
      // Deny-list rule: every store mode except Best is allowed.
      availStoreMode.UnsupportedStoreModes.Add(RunMgr.StoreModeType.Best);
      Availability.AddRule(availStoreMode);

      // Setup this as mutually exclusive with RUN_UNTIL_PASS and RUN_UNTIL_MARGIN
      MutuallyExclusiveEvents.Add(AteConstants.RUN_UNTIL_MARGIN);
      MutuallyExclusiveEvents.Add(AteConstants.RUN_UNTIL_PASS);
    }

    public override bool ConditionMet
    {
      get
      {
        // A null outcome counts as not met, so the event fires only on an explicit failure.
        if (mLastResultProvider.LastTestFailed != null)
        {
          return (bool) mLastResultProvider.LastTestFailed;
        }

        return false;
      }
    }

    protected override string GetDescription ()
    {
      return "a failure occurs (including an unselected prerequisite test failure)";
    }

    public override string RemainingEffortDescription
    {
      get
      {
        return "fail";
      }
    }

    private readonly ILastResultProvider mLastResultProvider;
  }
}
