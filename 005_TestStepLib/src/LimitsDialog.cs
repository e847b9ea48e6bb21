/*
 * Edits the model's limit set through a list view and three value boxes, with each change carried
 * out by a LimitModel call. The constructor leaves the list empty; UpdateFromModel, the LimitView
 * method, rebuilds it from mModel.LimitSet, and the button handlers never refresh the list
 * themselves. Each row keeps its TestLimit in Tag, and mSelectedLimits reads the selection back
 * through it. The name box writes into the model's limit set on every change, and closing is
 * allowed only when the model agrees that unsaved changes may be discarded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RalroTra;
using RalroTra.Utilities;
using TestStepLib.Objects;
using TestStepLib.Steps;

namespace ZenriVio.Forms
{
    /// <summary>
    /// The editor of user-defined limit sets, the view of a LimitModel: the limit set that the model
    /// loaded is shown; its test limits are changed, split or combined, and it is saved as a *.lim
    /// file under a name of its own. The model does the work and tells the view what changed.
    /// </summary>
    public class LimitsDialog : Form, LimitView
    {
        private const string LIMIT_FILE_FILTER = "Limit set files (*.lim)|*.lim";

        private readonly LimitModel mModel;
        private readonly TextBox txtName = new TextBox();
        private readonly Label lblPath = new Label();
        private readonly ListView lvLimits = new ListView();
        private readonly TextBox txtMin = new TextBox();
        private readonly TextBox txtMax = new TextBox();
        private readonly TextBox txtNominal = new TextBox();
        private readonly Button btnApply = new Button();

        public LimitsDialog(LimitModel model)
        {
            mModel = model;

            Text = "Edit User-Defined Limit Set";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(700, 420);

            Label lblName = new Label();
            lblName.Text = "Limit set &name:";
            lblName.SetBounds(10, 13, 100, 20);
            txtName.SetBounds(115, 10, 300, 20);
            lblPath.SetBounds(10, 38, 580, 20);
            lvLimits.View = View.Details;
            lvLimits.FullRowSelect = true;
            lvLimits.HideSelection = false;
            lvLimits.SetBounds(10, 60, 580, 300);
            // Column widths: Test 220, Limits 200, Test IDs and Units 70 each.
            foreach (string column in new string[] { "Test", "Test IDs", "Limits", "Units" })
            {
                lvLimits.Columns.Add(column, column == "Test" ? 220 : (column == "Limits" ? 200 : 70));
            }
            lvLimits.SelectedIndexChanged += new EventHandler(lvLimits_SelectedIndexChanged);

            string[] names = { "Mi&n:", "Ma&x:", "N&ominal:" };
            TextBox[] boxes = { txtMin, txtMax, txtNominal };
            // Three label and box pairs 160 pixels apart: the Min box at x 65, Max at 225 and
            // Nominal at 385.
            for (int i = 0; i < names.Length; i++)
            {
                Label label = new Label();
                label.Text = names[i];
                label.SetBounds(10 + 160 * i, 373, 55, 20);
                boxes[i].SetBounds(65 + 160 * i, 370, 95, 20);
                Controls.AddRange(new Control[] { label, boxes[i] });
            }
            btnApply.Text = "&Apply";
            btnApply.SetBounds(500, 368, 90, 25);
            btnApply.Click += new EventHandler(btnApply_Click);

            string[] buttons = { "&Open...", "&Split", "&Combine...", "Save &As...", "Close" };
            // Parallel to the captions above: button i gets handler i and sits 35 pixels below the
            // one before, from y 60, so the two arrays must be changed together.
            EventHandler[] handlers = { btnOpen_Click, btnSplit_Click, btnCombine_Click, btnSaveAs_Click, btnClose_Click };
            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = new Button();
                button.Text = buttons[i];
                button.SetBounds(600, 60 + 35 * i, 90, 25);
                button.Click += handlers[i];
                Controls.Add(button);
            }
            Controls.AddRange(new Control[] { lblName, txtName, lblPath, lvLimits, btnApply });
            txtName.TextChanged += new EventHandler(txtName_TextChanged);
            // With nothing listed yet, this empties and disables the value boxes and Apply.
            mShowSelectedLimit();
        }

        /// <summary>Shows the model's limit set again: all of it, or after one of its limits changed.</summary>
        public void UpdateFromModel(LimitModel.UpdateType updateType)
        {
            // The selection is read before the list is cleared, because clearing drops it; it is
            // restored only for a single-limit update, and only when one row was selected, by
            // reselecting the same row index.
            int selected = (lvLimits.SelectedIndices.Count == 1) ? lvLimits.SelectedIndices[0] : -1;
            txtName.Text = mModel.LimitSetName;
            lblPath.Text = "From: " + mModel.LimitSetFullPath;
            // Redrawing is suspended while every row is rebuilt.
            lvLimits.BeginUpdate();
            lvLimits.Items.Clear();
            foreach (TestLimit limit in mModel.LimitSet.TestLimits)
            {
                ListViewItem item = new ListViewItem(new string[] { limit.Name, limit.ID,
                    ComplianceLimits.MakeLimitSummary(limit.PassLimits.Type, limit.PassLimits.Min, limit.PassLimits.Max), limit.Units });
                // The row keeps its TestLimit, which mSelectedLimits casts back when reading the
                // selection.
                item.Tag = limit;
                lvLimits.Items.Add(item);
            }
            lvLimits.EndUpdate();
            if (updateType == LimitModel.UpdateType.SingleLimit && selected >= 0)
            {
                lvLimits.Items[selected].Selected = true;
            }
            // Refills the value boxes for the restored selection, or empties them when none was
            // restored.
            mShowSelectedLimit();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A false answer from the model cancels the close, whether it came from the Close
            // button, the title bar or the keyboard.
            if (!mModel.IsOkToDiscard())
            {
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        private List<TestLimit> mSelectedLimits()
        {
            List<TestLimit> limits = new List<TestLimit>();
            foreach (ListViewItem item in lvLimits.SelectedItems)
            {
                limits.Add((TestLimit)item.Tag);
            }
            return limits;
        }

        // The values of the one selected limit can be edited.
        private void mShowSelectedLimit()
        {
            List<TestLimit> selected = mSelectedLimits();
            // Values are shown only when exactly one limit is selected; none or several leave the
            // boxes empty and disabled.
            ComplianceLimits limits = (selected.Count == 1) ? selected[0].PassLimits : null;
            txtMin.Text = (limits == null) ? string.Empty : limits.Min;
            txtMax.Text = (limits == null) ? string.Empty : limits.Max;
            txtNominal.Text = (limits == null) ? string.Empty : limits.Nominal;
            // Min and Max follow the limit's type, so for a max-only limit Min stays disabled and
            // btnApply_Click leaves its stored Min alone.
            txtMin.Enabled = limits != null && limits.IsMinType();
            txtMax.Enabled = limits != null && limits.IsMaxType();
            txtNominal.Enabled = btnApply.Enabled = limits != null;
        }

        private void lvLimits_SelectedIndexChanged(object sender, EventArgs e)
        {
            mShowSelectedLimit();
        }

        private void txtName_TextChanged(object sender, EventArgs e)
        {
            // Each change renames the model's limit set, trimmed; setting txtName in
            // UpdateFromModel fires this too, writing the model's own name back.
            mModel.LimitSet.Name = txtName.Text.Trim();
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // Apply is enabled only when exactly one limit is selected, so element 0 is that
            // limit.
            TestLimit selected = mSelectedLimits()[0];
            string errorMessage = string.Empty;
            // The entries are checked before anything is written, so a rejected entry changes
            // nothing; the model fills errorMessage for the warning.
            if (!mModel.AreLimitsValid(txtMin.Text.Trim(), txtMax.Text.Trim(), txtNominal.Text.Trim(), selected, ref errorMessage))
            {
                UserMsg.Tell(errorMessage, Text, UserMsg.EMsgType.Warning);
                return;
            }
            TestLimit changed = selected.CopyFrom();
            // Boxes disabled by the limit's type are skipped, so that bound keeps its stored text.
            if (txtMin.Enabled)
            {
                changed.PassLimits.Min = txtMin.Text.Trim();
            }
            if (txtMax.Enabled)
            {
                changed.PassLimits.Max = txtMax.Text.Trim();
            }
            // An empty Nominal is stored as null, not as an empty string.
            changed.PassLimits.Nominal = (txtNominal.Text.Trim().Length == 0) ? null : txtNominal.Text.Trim();
            mModel.UpdateTestLimit(changed);
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            // Nothing is loaded when the model does not agree to discard the current changes.
            if (mModel.IsOkToDiscard())
            {
                mModel.LoadLimitSet();
            }
        }

        // Splits a limit of several tests into a limit of its first test and a limit of the others.
        private void btnSplit_Click(object sender, EventArgs e)
        {
            List<TestLimit> selected = mSelectedLimits();
            if (selected.Count != 1 || !selected[0].IsMultiTestLimit)
            {
                UserMsg.Tell("Select one limit of several tests to split.", Text, UserMsg.EMsgType.Warning);
                return;
            }
            TestLimit limit = selected[0];
            // Example: test IDs [3, 7, 9] give a limit of test 3 and a limit of "7,9"; with [3, 7]
            // the second limit takes test 7's name and description, while with three or more IDs
            // it keeps the original limit's name and description.
            List<string> otherIds = limit.TestIDs.GetRange(1, limit.TestIDs.Count - 1).ConvertAll<string>(delegate(int id) { return id.ToString(); });
            TestNameIdDescr first = mModel.GetTestNameIdDescr(limit.TestIDs[0]);
            TestNameIdDescr other = (otherIds.Count == 1) ? mModel.GetTestNameIdDescr(limit.TestIDs[1]) : null;
            mModel.SplitTestLimit(limit,
                new string[] { first.Name, (other == null) ? limit.Name : other.Name },
                new string[] { first.Description, (other == null) ? limit.Description : other.Description },
                new string[] { first.ID.ToString(), string.Join(",", otherIds.ToArray()) });
        }

        // Combines the selected limits into one limit of all their tests, with the limits of the first.
        private void btnCombine_Click(object sender, EventArgs e)
        {
            List<TestLimit> selected = mSelectedLimits();
            if (selected.Count < 2)
            {
                UserMsg.Tell("Select two or more limits to combine.", Text, UserMsg.EMsgType.Warning);
                return;
            }
            string name;
            try
            {
                // A cancelled prompt throws UserCancelledTestException, which ends the combine
                // with nothing changed.
                name = UserMsg.AskForString("Name of the combined limit:", "Combine Limits");
            }
            catch (UserCancelledTestException)
            {
                return;
            }
            List<string> names = selected.ConvertAll<string>(delegate(TestLimit limit) { return limit.Name; });
            // The description lists the names in selection order, e.g. "The limits of A, B".
            mModel.CombineTestLimits(selected, selected[0], name, "The limits of " + string.Join(", ", names.ToArray()));
        }

        private void btnSaveAs_Click(object sender, EventArgs e)
        {
            string errorMessage = string.Empty;
            // The model's check comes before the file dialog, so a set that cannot be saved never
            // prompts for a file name.
            if (!mModel.IsOkayToSave(ref errorMessage))
            {
                UserMsg.Tell(errorMessage, Text, UserMsg.EMsgType.Warning);
                return;
            }
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = LIMIT_FILE_FILTER;
                // The suggested file name is the set's name plus .lim, e.g. "MySet.lim".
                dialog.FileName = mModel.LimitSetName + ".lim";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    mModel.SaveAs(dialog.FileName);
                    // Shows LimitSetFullPath as the model reports it after SaveAs.
                    lblPath.Text = "Saved as: " + mModel.LimitSetFullPath;
                }
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
