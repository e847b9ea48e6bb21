/*
 * Lists the given tests and, for the selected one, shows a tree with one node per TestPlan
 * variable and one check box per value, ticked from the test's stored plan. mAskToSaveChanges uses
 * mDirty to offer saving ticks that are not yet stored, and runs before the selection moves and
 * before the dialog closes. mUpdating is raised while code itself changes the selection or the
 * ticks, so that the event handlers ignore those changes. Saving and removing go through
 * TestPlanMgr.I, then the list and the tree are rebuilt from what is stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TestStepLib.TestPlan
{
    /// <summary>
    /// Lets the user make, change and remove the test plan of each test: pick a test, then tick the
    /// values of the TestPlan settings (the TestPlan check boxes enabled on the 'Set Up' tab) that its
    /// plan is to permute.  Plans are stored through TestPlanMgr.I.
    /// </summary>
    public class ManageTestPlansDlg : Form
    {
        /// <summary>
        /// Appended to the text of a stored plan's value whose variable or value is not among the
        /// enabled ones; the node's Tag keeps the bare value name, so finding and saving the value
        /// are not affected.
        /// </summary>
        const string NOT_ENABLED_SUFFIX = " (not enabled on the 'Set Up' tab)";

        readonly ListBox mTests = new ListBox();
        readonly TreeView mSettings = new TreeView();
        readonly Label mTestsLabel = new Label();
        readonly Label mSettingsLabel = new Label();
        readonly Label mPermutationCount = new Label();
        readonly TextBox mPlanInfo = new TextBox();
        readonly Button mSave = new Button();
        readonly Button mRemove = new Button();
        readonly Button mClose = new Button();

        /// <summary>
        /// Never null: a null argument becomes an empty list.
        /// </summary>
        readonly List<TestInfo> mTestInfo;
        // Taken before the dialog shows: Mono disables the owner window, and with it the set-up's check boxes, while it is up.
        readonly PermutationVariableContainer mEnabledVariables;
        /// <summary>
        /// Index in mTests of the test whose plan the tree shows, or -1 for none; it is kept apart
        /// from mTests.SelectedIndex so that a refused change of selection can be put back.
        /// </summary>
        int mSelectedIndex = -1;
        /// <summary>
        /// Set by any tick the user makes, even one that restores the stored state; cleared when
        /// the tree is rebuilt, saved or discarded.
        /// </summary>
        bool mDirty;
        bool mUpdating;

        public ManageTestPlansDlg(List<TestInfo> testInfo)
        {
            mTestInfo = testInfo ?? new List<TestInfo>();
            // Without a set-up window no variables count as enabled, so the tree holds only the
            // values of the stored plan, each marked with NOT_ENABLED_SUFFIX.
            mEnabledVariables = TestPlanMgr.I.SetUpGui != null ? TestPlanMgr.I.EnabledPermutationVariables : new PermutationVariableContainer();

            Text = "Manage Test Plans";
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(660, 460);
            MinimumSize = new Size(520, 360);

            mTestsLabel.Text = "Tests:";
            mTestsLabel.Location = new Point(10, 10);
            mTestsLabel.AutoSize = true;
            mTests.Location = new Point(10, 30);
            mTests.Size = new Size(250, 380);
            mTests.IntegralHeight = false;
            mTests.HorizontalScrollbar = true;
            mTests.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;

            mSettingsLabel.Text = "Settings to permute:";
            mSettingsLabel.Location = new Point(270, 10);
            mSettingsLabel.AutoSize = true;
            mSettings.Location = new Point(270, 30);
            mSettings.Size = new Size(380, 230);
            mSettings.CheckBoxes = true;
            mSettings.HideSelection = false;
            mSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            mPermutationCount.Location = new Point(270, 266);
            mPermutationCount.Size = new Size(380, 20);
            mPermutationCount.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mPlanInfo.Location = new Point(270, 288);
            mPlanInfo.Size = new Size(380, 122);
            mPlanInfo.Multiline = true;
            mPlanInfo.ReadOnly = true;
            mPlanInfo.ScrollBars = ScrollBars.Vertical;
            mPlanInfo.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            mSave.Text = "Save Plan";
            mSave.Size = new Size(90, 25);
            mSave.Location = new Point(370, 422);
            mSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            mRemove.Text = "Remove Plan";
            mRemove.Size = new Size(90, 25);
            mRemove.Location = new Point(465, 422);
            mRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            mClose.Text = "Close";
            mClose.DialogResult = DialogResult.Cancel;
            mClose.Size = new Size(90, 25);
            mClose.Location = new Point(560, 422);
            mClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Controls.AddRange(new Control[] { mTestsLabel, mTests, mSettingsLabel, mSettings, mPermutationCount, mPlanInfo, mSave, mRemove, mClose });
            CancelButton = mClose;

            mTests.SelectedIndexChanged += mTests_SelectedIndexChanged;
            mSettings.AfterCheck += mSettings_AfterCheck;
            mSave.Click += mSave_Click;
            mRemove.Click += mRemove_Click;

            // Selecting the first test raises SelectedIndexChanged, which fills the tree; with no
            // tests the tree is filled directly, with its check boxes disabled.
            mFillTestList();
            if (mTests.Items.Count > 0)
                mTests.SelectedIndex = 0;
            else
                mShowTestPlan();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The base call comes first so that a close another handler has cancelled is not also
            // asked about.
            base.OnFormClosing(e);
            if (!e.Cancel && !mAskToSaveChanges())
                e.Cancel = true;
        }

        void mFillTestList()
        {
            // ListBox.Items.Clear resets the selection, and the restore below raises
            // SelectedIndexChanged; mUpdating keeps both from prompting or rebuilding the tree,
            // and mSelectedIndex is left as it was.
            mUpdating = true;
            int selected = mTests.SelectedIndex;
            mTests.Items.Clear();
            foreach (TestInfo testInfo in mTestInfo)
                mTests.Items.Add(new TestItem(testInfo, TestPlanMgr.I.GetTestPlan(testInfo.TestId).Count > 0));
            if (selected >= 0 && selected < mTests.Items.Count)
                mTests.SelectedIndex = selected;
            mUpdating = false;
        }

        TestInfo mSelectedTest
        {
            // Reads mSelectedIndex, not mTests.SelectedIndex, so while the selection is changing
            // it still names the test whose ticks may need saving.
            get { return mSelectedIndex >= 0 ? ((TestItem)mTests.Items[mSelectedIndex]).Info : null; }
        }

        void mTests_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignores selecting the item that is already shown, which also covers the revert
            // below.
            if (mUpdating || mTests.SelectedIndex == mSelectedIndex)
                return;

            if (!mAskToSaveChanges())
            {
                mUpdating = true;
                // The user cancelled: the previous test is selected again with its unsaved ticks
                // intact.
                mTests.SelectedIndex = mSelectedIndex;
                mUpdating = false;
                return;
            }
            mSelectedIndex = mTests.SelectedIndex;
            mPlanInfo.Text = string.Empty;
            mShowTestPlan();
        }

        // Returns false when the user cancels.
        bool mAskToSaveChanges()
        {
            if (!mDirty || mSelectedTest == null)
                return true;

            DialogResult answer = MessageBox.Show(this,
                "Save the changes to the test plan of '" + mSelectedTest.TestName + "'?",
                Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.Cancel)
                return false;
            // A failed save returns false, so the selection or close is refused and the ticks
            // stay.
            if (answer == DialogResult.Yes)
                return mSaveTestPlan();
            // "No" discards the changes; the caller's rebuild, or the close, drops the ticks.
            mDirty = false;
            return true;
        }

        // Shows the TestPlan settings with the values of the selected test's plan ticked.
        void mShowTestPlan()
        {
            // Enabled values are added unticked, then every term of the stored plan is ticked, and
            // a term not found in the tree is added with the suffix, so no stored value is hidden.
            // For example, with Voltage: Low, High enabled and a stored plan of Voltage=Low and
            // Temp=Hot, Voltage is left unticked with Low ticked, and a new Temp node holds a
            // ticked "Hot (not enabled...)" and is itself ticked. mUpdating keeps AfterCheck from
            // cascading or setting mDirty.
            mUpdating = true;
            mSettings.BeginUpdate();
            mSettings.Nodes.Clear();

            foreach (PermutationVariable variable in mEnabledVariables)
            {
                foreach (PermutationValue value in variable.Values)
                    mAddValueNode(variable.Name, value.Name, false);
            }

            TestInfo test = mSelectedTest;
            if (test != null)
            {
                foreach (PermutationTerm term in TestPlanMgr.I.GetTestPlan(test.TestId))
                {
                    TreeNode valueNode = mFindValueNode(term.Variable, term.Value) ?? mAddValueNode(term.Variable, term.Value, true);
                    valueNode.Checked = true;
                }
            }

            foreach (TreeNode variableNode in mSettings.Nodes)
                variableNode.Checked = mAllChildrenChecked(variableNode);
            mSettings.ExpandAll();
            mSettings.EndUpdate();
            mUpdating = false;

            mSettings.Enabled = test != null;
            mDirty = false;
            mUpdateButtonsAndCount();
            // Shown only when the tree is empty, that is, no enabled variables and no stored
            // values.
            if (mSettings.Nodes.Count == 0)
                mPlanInfo.Text = "No TestPlan settings are enabled on the 'Set Up' tab.";
        }

        TreeNode mAddValueNode(string variableName, string valueName, bool notEnabled)
        {
            // Looks up the variable by its Tag and creates the variable's node at the end of the
            // tree if it is missing; duplicate values are not checked here.
            TreeNode variableNode = null;
            foreach (TreeNode node in mSettings.Nodes)
            {
                if ((string)node.Tag == variableName)
                    variableNode = node;
            }
            if (variableNode == null)
            {
                variableNode = new TreeNode(variableName) { Tag = variableName };
                mSettings.Nodes.Add(variableNode);
            }
            var valueNode = new TreeNode(notEnabled ? valueName + NOT_ENABLED_SUFFIX : valueName) { Tag = valueName };
            variableNode.Nodes.Add(valueNode);
            return valueNode;
        }

        TreeNode mFindValueNode(string variableName, string valueName)
        {
            foreach (TreeNode variableNode in mSettings.Nodes)
            {
                if ((string)variableNode.Tag != variableName)
                    continue;
                foreach (TreeNode valueNode in variableNode.Nodes)
                {
                    if ((string)valueNode.Tag == valueName)
                        return valueNode;
                }
            }
            return null;
        }

        /// <summary>
        /// A variable with no values counts as not ticked.
        /// </summary>
        static bool mAllChildrenChecked(TreeNode node)
        {
            if (node.Nodes.Count == 0)
                return false;
            foreach (TreeNode child in node.Nodes)
            {
                if (!child.Checked)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Ticking a variable sets all its values; ticking a value sets the variable to whether all
        /// its siblings are ticked. The Checked changes made here raise AfterCheck again, and
        /// mUpdating stops that from recursing.
        /// </summary>
        void mSettings_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (mUpdating)
                return;

            mUpdating = true;
            if (e.Node.Parent == null)
            {
                // A variable: tick or clear all its values.
                foreach (TreeNode valueNode in e.Node.Nodes)
                    valueNode.Checked = e.Node.Checked;
            }
            else
            {
                e.Node.Parent.Checked = mAllChildrenChecked(e.Node.Parent);
            }
            mUpdating = false;

            mDirty = true;
            mUpdateButtonsAndCount();
        }

        /// <summary>
        /// Builds the terms from the node Tags, not the display text, in tree order.
        /// </summary>
        List<PermutationTerm> mCheckedTerms()
        {
            var terms = new List<PermutationTerm>();
            foreach (TreeNode variableNode in mSettings.Nodes)
            {
                foreach (TreeNode valueNode in variableNode.Nodes)
                {
                    if (valueNode.Checked)
                        terms.Add(new PermutationTerm((string)variableNode.Tag, (string)valueNode.Tag));
                }
            }
            return terms;
        }

        /// <summary>
        /// Save needs unsaved ticks; Remove follows the stored plan, not the tree.
        /// </summary>
        void mUpdateButtonsAndCount()
        {
            TestInfo test = mSelectedTest;
            mSave.Enabled = test != null && mDirty;
            mRemove.Enabled = test != null && TestPlanMgr.I.GetTestPlan(test.TestId).Count > 0;

            // The count multiplies the number of ticked values over the variables with at least
            // one tick; variables with none are not permuted. For example, 2 ticked values of A, 3
            // of B and none of C give 2 × 3 = 6.
            int permutations = 1;
            int variables = 0;
            foreach (TreeNode variableNode in mSettings.Nodes)
            {
                int values = 0;
                foreach (TreeNode valueNode in variableNode.Nodes)
                {
                    if (valueNode.Checked)
                        values++;
                }
                if (values > 0)
                {
                    permutations *= values;
                    variables++;
                }
            }
            mPermutationCount.Text = variables == 0
                ? "No settings ticked: the test has no test plan."
                : "Permutations: " + permutations + " (before the test's own exclusions)";
        }

        // Returns true when the plan was stored.
        bool mSaveTestPlan()
        {
            TestInfo test = mSelectedTest;
            List<PermutationTerm> terms = mCheckedTerms();
            try
            {
                // With nothing ticked, saving removes the plan.
                if (terms.Count == 0)
                {
                    TestPlanMgr.I.RemoveTestPlan(test.TestId);
                    mPlanInfo.Text = "The test plan of '" + test.TestName + "' was removed.";
                }
                else
                {
                    // CreateTestPlan returns the test's exclusion predicates that removed
                    // permutations; they are listed in mPlanInfo.
                    PermutationPredicateContainer excluded = TestPlanMgr.I.CreateTestPlan(terms, test.TestId);
                    mPlanInfo.Text = "The test plan of '" + test.TestName + "' was saved.";
                    if (excluded.Count > 0)
                    {
                        // A multiline TextBox breaks lines at "\r\n", so every Environment.NewLine
                        // is rewritten to it.
                        mPlanInfo.Text += "\r\n\r\nThe test leaves out the permutations with:\r\n" +
                                          excluded.ToString().Replace(Environment.NewLine, "\r\n");
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure mDirty stays set and the tree keeps the user's ticks.
                MessageBox.Show(this, "The test plan of '" + test.TestName + "' could not be saved:\r\n" + ex.Message,
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            mDirty = false;
            // The refill updates the "[test plan]" marker, and the rebuild shows the plan as
            // stored; mShowTestPlan leaves the message above in place unless the tree is empty.
            mFillTestList();
            mShowTestPlan();
            return true;
        }

        void mSave_Click(object sender, EventArgs e)
        {
            if (mSelectedTest != null)
                mSaveTestPlan();
        }

        void mRemove_Click(object sender, EventArgs e)
        {
            // Removing ignores and discards any unsaved ticks without asking.
            TestInfo test = mSelectedTest;
            if (test == null)
                return;
            try
            {
                TestPlanMgr.I.RemoveTestPlan(test.TestId);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "The test plan of '" + test.TestName + "' could not be removed:\r\n" + ex.Message,
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            mPlanInfo.Text = "The test plan of '" + test.TestName + "' was removed.";
            mDirty = false;
            mFillTestList();
            mShowTestPlan();
        }

        /// <summary>
        /// A test in the list; shows whether it has a plan.
        /// </summary>
        class TestItem
        {
            /// <summary>
            /// Holds one test of the list together with whether it had a plan when the list was
            /// last filled; ToString gives the item's text in the ListBox.
            /// </summary>
            public readonly TestInfo Info;
            readonly bool mHasPlan;

            public TestItem(TestInfo info, bool hasPlan)
            {
                Info = info;
                mHasPlan = hasPlan;
            }

            public override string ToString()
            {
                return Info.TestName + (mHasPlan ? "  [test plan]" : string.Empty);
            }
        }
    }
}
