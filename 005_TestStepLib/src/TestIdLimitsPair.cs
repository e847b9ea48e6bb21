using TestStepLib.Steps;

namespace TestStepLib.Objects
{
    /// <summary>
    /// A test ID and the pass limits that its existing results were judged against;
    /// LimitModel checks such pairs against a limit set before the set is made active.
    /// </summary>
    public class TestIdLimitsPair
    {
        private readonly int mTestId;
        private readonly ComplianceLimits mLimits;

        public TestIdLimitsPair(int testId, ComplianceLimits limits)
        {
            mTestId = testId;
            mLimits = limits;
        }

        public int TestId
        {
            get { return mTestId; }
        }

        public ComplianceLimits Limits
        {
            get { return mLimits; }
        }
    }
}
