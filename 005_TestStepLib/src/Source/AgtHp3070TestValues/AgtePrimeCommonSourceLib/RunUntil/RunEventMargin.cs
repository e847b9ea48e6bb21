/*
 * A run-until event that ends a run once the last test's margin, read from the injected provider,
 * drops below the minimum percentage held in MinPercent. It is unavailable in the Best store mode
 * and cannot be combined with run-until-fail or run-until-pass.
 */
using Agilent.Infiniium.AppFW.Basics;
using TestStepLib.Objects;

namespace TestStepLib.RunUntil
{
    public class RunEventMargin : RunEventNud
    {
        private const string PARAMETER_NAME = "MinPercent";
        private const string PARAMETER_LABEL = "Minimum required margin %";
        private const string PARAMETER_DESCRIPTION = "Specify N using the 'Minimum required margin %' control.";

        private readonly ITrialMarginProvider mTrialMarginProvider;

        #region Constructor

        public RunEventMargin(ITrialMarginProvider trialMarginProvider) :
            base(
                AteConstants.RUN_UNTIL_MARGIN,
                PARAMETER_NAME,
                PARAMETER_LABEL,
                PARAMETER_DESCRIPTION
            )
        {
            mTrialMarginProvider = trialMarginProvider;

            
            RunEventAvailabilityStoreMode storeAvailability = new RunEventAvailabilityStoreMode();
            storeAvailability.UnsupportedStoreModes.Add(RunMgr.StoreModeType.Best);
            this.Availability.AddRule(storeAvailability);

            this.MutuallyExclusiveEvents.Add(AteConstants.RUN_UNTIL_FAIL);
            this.MutuallyExclusiveEvents.Add(AteConstants.RUN_UNTIL_PASS);

            Default = 10; // do 10 percent margin by default
        }

        #endregion

        public override bool ConditionMet
        {
            get
            {
                // No margin yet means the condition stays unmet. Example: with the default 10 and
                // a last margin of 7, 7 < 10 ends the run, while a margin of exactly 10 keeps it
                // going.
                int? lastResultMargin = mTrialMarginProvider.LastTestMargin;
                if (lastResultMargin == null)
                    return false;
                return mTrialMarginProvider.LastTestMargin.Value < mGetMarginRequirement();
            }
        }

        protected override string GetDescription()
        {
            return "result margin < " + mGetMarginRequirement() + "%";
        }

        public override string RemainingEffortDescription
        {
            get { return "until " + GetDescription(); }
        }


        // note that this method is named this way to avoid confusion with the
        // GetConfigurationParameter method defined in the base class
        int mGetMarginRequirement()
        {
            // int.Parse throws if the stored parameter is not a whole number.
            return int.Parse(base.GetConfigurationParameter(PARAMETER_NAME));
        }
    }
}
