namespace TestStepLib.Objects
{
    /// <summary>
    /// Provides information on the last test that ran, keeping a pass/fail, whether it
    /// was a prereq, and other information.
    /// </summary>
    public interface ILastResultProvider
    {
        /// <summary>
        /// True if the test passed; null if the test did not run.
        /// </summary>
        bool? LastTestPassed { get; }

        /// <summary>
        /// True if the test failed; null if the test did not run.
        /// </summary>
        bool? LastTestFailed { get; }

        /// <summary>
        /// True if the last test was the prerequisite test; null if no
        /// test has ran.
        /// </summary>
        bool? LastTestWasPrereq { get; }    
    }
}
