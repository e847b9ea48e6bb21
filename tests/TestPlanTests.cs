/*
 * Drives TestPlanMgr through the application window and checks its state through the singletons
 * TestPlanMgr.I and RunEngine.I. The first test makes plans in the Manage Test Plans dialog with
 * mMakePlans. It then runs only the permutations the set-up tab's boxes allow, and saves and
 * reopens the project before running the rest. The other tests map parent test 5 to children 51
 * and 52 and check which child a run uses. These singletons and the Lane config variable outlive
 * each App, so each test ends by calling Projects.New, clearing Lane, or both.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TestStepLib;
using TestStepLib.Objects;
using TestStepLib.TestPlan;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Test plans in the main window of the tests' application (AppSetUpTests.App): its set-up tab has the
    /// test-plan settings Lane (LaneA, LaneB) and Rate (Slow, Fast); test 3 leaves out LaneB at Fast.
    /// </summary>
    public class TestPlanTests
    {
        // TestPlanMgr's tree images of a test: some permutations passed, all passed.
        private const int GROUP_SOME_PASSED = 23;
        private const int GROUP_ALL_PASSED = 21;

        [Fact]
        public void APlanMadeInTheDialogRunsEachPermutationWithItsValuesAndKeepsItsCompletionInTheProject()
        {
            using (AppSetUpTests.App app = new AppSetUpTests.App())
            {
                // Filled by mMakePlans through ref with the info text shown after each saved plan,
                // appended in turn.
                string planInfo = null;
                CheckBox enable = ModalDialog.AllControls(app.Window).OfType<CheckBox>().Single(c => c.Text == "Enable TestPlan Run");
                // While this is open, each modal form shown is handed to mMakePlans; the button
                // click below opens the plans dialog.
                using (ModalDialog dialogs = new ModalDialog(f => mMakePlans(f, ref planInfo)))
                {
                    // Two parents up from the checkbox is the tab page holding it, selected before
                    // the checkbox and button are used.
                    app.Control<TabControl>().SelectedTab = (TabPage)enable.Parent.Parent;
                    enable.Checked = true;
                    ModalDialog.AllControls(app.Window).OfType<Button>().Single(b => b.Text == "Manage Test Plans").PerformClick();
                }
                Assert.Contains("Lane=LaneB AND Rate=Fast", planInfo);
                // Test 2 takes every value: 2 lanes times 2 rates gives 4 permutations.
                Assert.Equal(4, TestPlanMgr.I.GetTestPlan(2).Count);

                foreach (PersistentCheckBox box in app.SetUp.Plan)
                {
                    // Checks LaneA, LaneB and Slow but not Fast, so only the two Slow permutations
                    // may run.
                    box.Checked = box.Name != "Fast";
                }
                app.Run(1, 2, 3);
                Assert.Equal(new[] { "LaneA Slow", "LaneB Slow" }, mRanPermutations(2));
                Assert.Equal(GROUP_SOME_PASSED, TestPlanMgr.I.GetTestStatImageIndex(2));
                // The status box sits beside the enable checkbox and must list only the Fast
                // permutations still to run.
                string status = enable.Parent.Controls.OfType<TextBox>().Single().Text;
                Assert.Contains("Remaining Permutations Summary", status);
                Assert.Contains("Fast", status);
                Assert.DoesNotContain("Slow", status);

                string project = app.Projects.Save(app.Root, "plans");
                // New must clear test 2's plan and the enable box, so the reopen below shows both
                // come back from the saved project.
                app.Projects.New();
                Assert.Empty(TestPlanMgr.I.GetTestPlan(2));
                Assert.False(enable.Checked);
                app.Projects.Open(project);
                Assert.True(enable.Checked);
                Assert.Equal(4, TestPlanMgr.I.GetTestPlan(2).Count);

                // Plan[3] is the Fast box, as the next assertions bear out; with it every value is
                // allowed.
                app.SetUp.Plan[3].Checked = true;
                TestPlanMgr.I.SkipCompletedPermutations = true;
                app.Run(1, 2, 3);
                // With skipping on, test 2 runs only its Fast permutations; Skip(2) passes over
                // the two Slow trials of the earlier run.
                Assert.Equal(new[] { "LaneA Fast", "LaneB Fast" }, mRanPermutations(2).Skip(2));
                // Test 3 leaves out LaneB at Fast, so it has three trials in all.
                Assert.Equal(new[] { "LaneA Slow", "LaneB Slow", "LaneA Fast" }, mRanPermutations(3));
                Assert.Equal(GROUP_ALL_PASSED, TestPlanMgr.I.GetTestStatImageIndex(2));
                Assert.Contains("All permutations for all test plans are complete.", TestPlanMgr.I.GetCurrentStatus());
                app.Projects.New();
            }
        }

        [Fact]
        public void TheActiveChildOfAParentTestFollowsTheSetUpTab()
        {
            using (AppSetUpTests.App app = new AppSetUpTests.App())
            {
                Assert.Equal(new List<int> { 51, 52 }, TestPlanMgr.I.GetChildTestIdsForParent(5));
                Assert.Equal(5, TestPlanMgr.I.GetParentIdForChild(52));
                Assert.Equal(2, TestPlanMgr.I.GetParentIdForChild(2));

                app.SetUp.Plan[1].Checked = true;
                Config.GetInstance().SetVariable("Lane", "LaneB");
                Assert.Equal(52, TestPlanMgr.I.GetActiveChildIdForParent(5));
                // Config still holds LaneB here, yet the result follows the set-up box, LaneA
                // giving child 51.
                app.SetUp.Plan[1].Checked = false;
                app.SetUp.Plan[0].Checked = true;
                Assert.Equal(51, TestPlanMgr.I.GetActiveChildIdForParent(5));
                Config.GetInstance().SetVariable("Lane", string.Empty);
            }
        }

        [Fact]
        public void ANormalRunTakesTheSetUpTabsChoiceAndRunsTheChildOfAParent()
        {
            using (AppSetUpTests.App app = new AppSetUpTests.App())
            using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
            {
                app.SetUp.Plan[1].Checked = true;
                app.Run(1, 2, 5);
                // With the plan run off, a normal run takes LaneB from the only checked Lane box
                // and runs test 2 once; asking for test 5 runs its child 52 and reports nothing
                // under 5.
                Assert.StartsWith("LaneB ", Assert.Single(mRanPermutations(2)));
                Assert.NotNull(RunEngine.I.Reporter.GetReportedTest(52, false));
                Assert.Null(RunEngine.I.Reporter.GetReportedTest(5, false));

                app.SetUp.Plan[0].Checked = true;
                app.Run(1, 2);
                // Plan[1] is still checked, so two Lane boxes are on: the run is refused with this
                // message and test 2 gets no new trial.
                Assert.Contains("You must select one and only one TestPlan 'Lane' setting", dialogs.Texts.Last());
                Assert.Single(mRanPermutations(2));
                app.SetUp.Plan[0].Checked = app.SetUp.Plan[1].Checked = false;
                app.Projects.New();
                Config.GetInstance().SetVariable("Lane", string.Empty);
            }
        }

        // Makes the plans of 'Even lanes' (every value) and 'Odd lanes' (every value but its exclusion) as the user does.
        private static bool mMakePlans(Form form, ref string planInfo)
        {
            ListBox tests = ModalDialog.AllControls(form).OfType<ListBox>().Single();
            TreeView settings = ModalDialog.AllControls(form).OfType<TreeView>().Single();
            // Every test in the list but 'Data rate' gets a plan with all its top-level settings
            // checked.
            for (int i = 0; i < tests.Items.Count; i++)
            {
                if (tests.Items[i].ToString() == "Data rate")
                {
                    continue;
                }
                tests.SelectedIndex = i;
                foreach (TreeNode variable in settings.Nodes)
                {
                    variable.Checked = true;
                }
                ModalDialog.Click(form, "Save Plan");
                planInfo += ModalDialog.AllControls(form).OfType<TextBox>().Single().Text;
            }
            return ModalDialog.Click(form, "Close");
        }

        // The Lane and Rate that each stored trial of the test reported, in the order they ran.
        private static IEnumerable<string> mRanPermutations(int testId)
        {
            // int.MaxValue asks for every stored trial; each trial's item values are joined with
            // spaces, e.g. 'LaneA Slow'.
            return RunEngine.I.Reporter.GetReportedTest(testId, false).ReportedTestTrials.GetStoredTrialResults(int.MaxValue)
                .Select(t => string.Join(" ", t.ReportedTestTrialItems.Cast<ReportedTestTrialItem>().Select(item => item.ActualValue)));
        }
    }
}
