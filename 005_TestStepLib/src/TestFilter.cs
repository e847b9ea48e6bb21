namespace TestStepLib
{
    /// <summary>
    /// Filter for steps to only run specific ones.
    /// </summary>
    public class TestFilter
    {
        /// <summary>Tests that are allowed to run</summary>
        public int[] AllowedTests;
        /// <summary>Status string</summary>
        public string FilterStatusString;

        /// <summary>Create a filter to only allow certain tests to run</summary>
        /// <param name="tests">The tests to allow to run</param>
        /// <param name="filterStatusString">A string indicating the status to set the tests to</param>
        public TestFilter(int[] tests, string filterStatusString)
        {
            AllowedTests = tests;
            FilterStatusString = filterStatusString;
        }
    }
}
