namespace TestStepLib.Steps
{
    /// <summary>
    /// Defines a step that can generate a report along with performing its actions.
    /// </summary>
    public interface IStepReportable : IStep
    {
        /// <summary>
        /// Generate a report
        /// </summary>
        void Report();
    }
}
