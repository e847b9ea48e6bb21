namespace TestStepLib.Steps
{
    /// <summary>
    /// Leaves the innermost loop (Repeat or While): StepList raises the evaluator's Reserved_BreakStepFlag.
    /// </summary>
    public class BreakStep : TestStep
    {
        public override bool ImplementPerformStep()
        {
            return true;
        }
    }

    /// <summary>
    /// Goes on with the next pass of the innermost loop: StepList raises Reserved_ContinueStepFlag.
    /// </summary>
    public class ContinueStep : TestStep
    {
        public override bool ImplementPerformStep()
        {
            return true;
        }
    }

    /// <summary>
    /// Ends the test (or the included test): StepList raises Reserved_ReturnStepFlag.
    /// </summary>
    public class ReturnStep : TestStep
    {
        public override bool ImplementPerformStep()
        {
            return true;
        }
    }
}
