using System.Xml.Serialization;

namespace TestStepLib.TestPlan
{
    /// <summary>
    /// Identifies the test that a test plan belongs to.  The main window fills in one per test of the
    /// test list for TestPlanMgr.Initialize; the plans keep theirs in TestPlan.dat.
    /// </summary>
    public class TestInfo
    {
        /// <summary>The test's ID (Test.Header.ID); 0 means "no such test".</summary>
        public int TestId;

        /// <summary>The test's name as the user sees it.</summary>
        public string TestName;

        /// <summary>
        /// The test's Test.Header.TestPlanExclude: the permutations a plan for this test must leave out.
        /// Taken from the test definition each time a plan is built, so it is not saved with the plan.
        /// </summary>
        [XmlIgnore]
        public PermutationPredicate[] TestPlanExclude;

        public TestInfo()
        {
        }
    }
}
