namespace TestStepLib.Objects
{
    public interface ITrialMarginProvider
    {
        /// <summary>
        /// Returns the margin from the previous test; may not be filled out
        /// in all tests. If not filled out, it can be null.
        /// </summary>
        int? LastTestMargin { get; }
    }   
}
