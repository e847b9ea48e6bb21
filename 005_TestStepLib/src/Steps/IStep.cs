namespace TestStepLib.Steps
{
    /// <summary>
    /// Defines a step that can perform an action based on the step's inputs.
    /// </summary>
    public interface IStep
    {
        /// <summary>
        /// Gets the information about the step
        /// </summary>
        /// <returns>StepInfo object containing the details about the step</returns>
        StepInfo GetInfo();

        /// <summary>
        /// Performs the core functionality of the step
        /// </summary>
        /// <returns>true if the step executed without errors, false otherwise</returns>
        bool PerformStep();
    }
}
