namespace TestStepLib.RunUntil
{
    /// <summary>
    /// Run conditions to be used by Microvolt should implement this interface.
    /// Run conditions let the user choose how the test should end. For example,
    /// the user may say "Run until 10000 trials," or "run until we've measured
    /// to 90% of our desired accuracy," or "Run until trial number 12." This 90%
    /// of acceptable accuracy would be a RunEvent that users could select.
    /// </summary>
    public interface IRunEvent
    {
        /// <summary>
        /// Returns description of how-to-use, for inclusion in a tooltip.
        /// For example "Enter the following to end the test
        /// after X milliseconds have elapsed."
        /// 
        /// This method will probably not be presented to users unless
        /// they right-click on a 'help' item.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// This method returns true if the current test, the test we're currently
        /// running, is the last test but only when the test on which this condition
        /// is installed is on its last trial.
        /// Conditions may alter this, or always return false, if they want.
        /// </summary>
        bool IsLastTrial { get; }

        /// <summary>
        /// Returns the name of the property for display in the Properties view.
        /// Microvolt uses this method to display information about the test.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// If the configuration description is of a form that can be used as part of a sentence,
        /// this property should return a string giving the total and remaining effort required until
        /// This test run is completed.
        /// </summary>
        string RemainingEffortDescription { get; }

        /// <summary>
        /// Implements conditions provided by the test modeler when the
        /// condition is incorporated into the test.
        /// 
        /// If this value is true this condition has been met.
        /// </summary>
        bool ConditionMet { get; }

        /// <summary>
        /// Returns a usercontrol responsible for viewing/editing your configuration object,
        /// (if any). Typically a *.CONFIG.cs file.
        /// </summary>
        RunEventConfiguration ConfigurationControl { get; }

        RunConfigParameterOptions[] AvailableConfigurations { get; }

        /// <summary>
        /// Returns the currently configured parameters for this run event
        /// </summary>
        RunConfigParameterSet ConfigurationParameters { get; set; }

        /// <summary>
        /// This property may possibly never be used, but may be useful if the configuration option can be translated
        /// into plain-English, for example.
        /// </summary>
        string ConfigurationDescription { get; }
    }

}
