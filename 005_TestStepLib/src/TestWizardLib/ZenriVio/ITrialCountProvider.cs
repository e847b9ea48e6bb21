namespace TestStepLib.Objects
{
    public interface ITrialCountProvider
    {
        /// <summary>
        /// Returns the number of trials that completed.
        /// </summary>
        int CompletedTrials { get; }

        /// <summary>
        /// Returns the number of trials currently underway.
        /// </summary>
        int CurrentTrialNum { get; }
    }
}
