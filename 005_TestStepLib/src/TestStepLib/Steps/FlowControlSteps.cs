namespace TestStepLib.Steps
{
    /// <summary>
    /// Leaves the innermost loop: when StepList hands the step out it raises the evaluator's
    /// Reserved_BreakStepFlag, each container up to the loop ends, and a WhileStep clears the flag.
    /// </summary>
    public class BreakStep : TestStep
    {
        public override bool ImplementPerformStep()
        {
            return true;
        }
    }

    /// <summary>
    /// Goes on with the next pass of the innermost loop: StepList raises Reserved_ContinueStepFlag,
    /// each container up to the loop ends, and a WhileStep starts its next pass and clears the flag.
    /// </summary>
    public class ContinueStep : TestStep
    {
        public override bool ImplementPerformStep()
        {
            return true;
        }
    }

    /// <summary>
    /// Ends the included test (XmlTestStep) that holds it: StepList raises Reserved_ReturnStepFlag, every
    /// container up to the test's own step list ends, and that list clears the flag and goes on.
    /// </summary>
    public class ReturnStep : TestStep
    {
        public override bool ImplementPerformStep()
        {
            return true;
        }
    }
}
