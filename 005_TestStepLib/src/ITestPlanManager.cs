using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TestStepLib.TestPlan;

public interface ITestPlanManager
{
    /// <summary>
    /// True if the test plan capability is enabled. If false, test plan engine only runs selected tests.
    /// </summary>
    bool CapabilityEnabled { get; set; }

    /// <summary>
    /// True if it is time to use the test plan to select tests to run.
    /// </summary>
    bool TestPlanRunEnabled { get; set; }

    /// <summary>
    /// Show the "Manage" button in the test plan quick configuration tool panel.
    /// Determines if the Test Plan configuration dialog button is visible on the Run Tests
    /// tool panel.
    /// </summary>
    bool ShowFwManageButton { get; set; }
    
	/// <summary>
    /// Determines if the framework should render the GUI element checkbox that globally enabled or disables TestPlanRunning.
    /// </summary>
    bool ShowFWEnabledCheckbox { get; set; }

    /// <summary>
    /// Fires when the checkbox value is changed
    /// </summary>
    event EventHandler TestPlanRunEnabledChanged;

    /// <summary>
    /// Registers the checkbox to be used in the test plan quick configuration tool panel.
    /// </summary>
    /// <param name="checkBox">The checkbox to display</param>
    void RegisterCheckBox(CheckBox checkBox);
    
    /// <summary>
    /// Registers the button to configure the test plan
    /// </summary>
    /// <param name="button">The button to display</param>
    void RegisterButton(Button button);
    
    /// <summary>
    /// Set the tests defined test plan and return permutation predicates in the order of precedence
    /// </summary>
    /// <param name="requestedSettings"></param>
    /// <param name="testId"></param>
    PermutationPredicateContainer CreateTestPlan(
        List<PermutationTerm> requestedSettings, 
        int testId);

    /// <summary>
    /// Fullfill a settings request
    /// </summary>
    /// <param name="testId">Uniquely describes the concept of a test.</param>
    ICollection<PermutationTerm> GetTestPlan(
        int testId);
        
    /// <summary>
    /// Remove Test plan for the passed in test ID.
    /// NOTE: Test plans are attached to individual tests. This information MUST
    /// be available (via TestID) if you wish to remove the test plan.
    /// </summary>
    /// <param name="testId"></param>
    void RemoveTestPlan( 
        int testId);

    /// <summary>
    /// Remove all Test Plans!
    /// </summary>
    void RemoveAllTestPlans();
}
