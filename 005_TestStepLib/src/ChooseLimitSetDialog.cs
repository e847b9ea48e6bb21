/*
 * Builds a modal chooser in code: the constructor lays out the two choices, wires their handlers,
 * fills the official list from LimitModel's static name lists and preselects the model's current
 * limit set. Setting Action afterwards renames the form and the OK button through mShowAction. The
 * OK handler checks the checked choice, resolves it to a full path through the model or the file
 * system, and only then stores the path and ends with DialogResult.OK; a warning leaves the dialog
 * open. OnClosed clears the path on any other result, so callers read LimitFileFullPath after
 * ShowDialog returns.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RalroTra;

namespace ZenriVio.Forms
{
    /// <summary>
    /// Asks the user for a limit set: one of the official sets (the *.lim files of
    /// Settings.LimitSetDir that LimitModel lists) or a user-defined limit set file.
    /// LimitFileFullPath holds the chosen file, or is empty when the user cancelled.
    /// </summary>
    public class ChooseLimitSetDialog : Form
    {
        /// <summary>
        /// Two filter entries; *.lim comes first, so it is the one selected when the Browse dialog
        /// opens, and All files is the fallback.
        /// </summary>
        private const string LIMIT_FILE_FILTER = "Limit set files (*.lim)|*.lim|All files (*.*)|*.*";

        /// <summary>
        /// Read for the current limit set to preselect, and asked for the full path of a chosen
        /// official name.
        /// </summary>
        private readonly LimitModel mModel;
        private readonly Label mInstructions = new Label();
        private readonly RadioButton mOfficial = new RadioButton();
        private readonly ComboBox mOfficialNames = new ComboBox();
        private readonly RadioButton mUserDefined = new RadioButton();
        private readonly TextBox mUserPath = new TextBox();
        private readonly Button mBrowse = new Button();
        private readonly Button mOk = new Button();
        private readonly Button mCancel = new Button();
        /// <summary>
        /// Never null, because the Action setter maps null to empty.
        /// </summary>
        private string mAction = string.Empty;
        /// <summary>
        /// Written only by mOk_Click after the choice passed its checks; OnClosed resets it when
        /// the dialog is not accepted.
        /// </summary>
        private string mLimitFileFullPath = string.Empty;

        public ChooseLimitSetDialog(LimitModel model)
        {
            mModel = model;

            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 215);

            mInstructions.Location = new Point(10, 10);
            mInstructions.Size = new Size(440, 20);
            mOfficial.Text = "&Official limit set:";
            mOfficial.Location = new Point(10, 38);
            mOfficial.Size = new Size(300, 22);
            mOfficialNames.DropDownStyle = ComboBoxStyle.DropDownList;
            mOfficialNames.Location = new Point(30, 63);
            mOfficialNames.Width = 420;
            mUserDefined.Text = "&User-defined limit set file:";
            mUserDefined.Location = new Point(10, 98);
            mUserDefined.Size = new Size(300, 22);
            mUserPath.Location = new Point(30, 124);
            mUserPath.Width = 330;
            mBrowse.Text = "&Browse...";
            mBrowse.Location = new Point(370, 122);
            mBrowse.Width = 80;
            mOk.Location = new Point(290, 175);
            mCancel.Text = "Cancel";
            // Cancel ends the modal dialog by its DialogResult alone; OK has no DialogResult
            // because mOk_Click must check the choice before it may close.
            mCancel.DialogResult = DialogResult.Cancel;
            mCancel.Location = new Point(375, 175);
            Controls.AddRange(new Control[] { mInstructions, mOfficial, mOfficialNames, mUserDefined, mUserPath, mBrowse, mOk, mCancel });
            // Enter runs mOk_Click, so it passes the same checks as a click; Escape acts as
            // Cancel.
            AcceptButton = mOk;
            CancelButton = mCancel;

            // Both radio buttons share one handler: a change to either one only needs the enabled
            // states refreshed. Sharing a parent, the two are exclusive, so checking one unchecks
            // the other.
            mOfficial.CheckedChanged += new EventHandler(mChoice_CheckedChanged);
            mUserDefined.CheckedChanged += new EventHandler(mChoice_CheckedChanged);
            mBrowse.Click += new EventHandler(mBrowse_Click);
            mOk.Click += new EventHandler(mOk_Click);

            // The list must be filled before anything is preselected; mShowAction then sets the
            // title and OK text even if Action is never assigned.
            mFillChoices();
            mShowAction();
        }

        /// <summary>
        /// What the chosen limit set is for, as a verb such as "Edit" or "Open": it names the
        /// dialog and its OK button. Empty for a plain choice.
        /// </summary>
        public string Action
        {
            get { return mAction; }
            set
            {
                // Null becomes empty so that mShowAction can trim it without a check.
                mAction = value ?? string.Empty;
                mShowAction();
            }
        }

        /// <summary>The full path of the chosen limit set file; empty when the user cancelled.</summary>
        public string LimitFileFullPath
        {
            get { return mLimitFileFullPath; }
        }

        private void mShowAction()
        {
            // A whitespace-only action counts as none. Example: Action "Edit" gives the title
            // "Choose Limit Set to Edit", the text "Choose the limit set to edit:" and an OK
            // button reading "Edit".
            string action = mAction.Trim();
            if (action.Length == 0)
            {
                Text = "Choose Limit Set";
                mInstructions.Text = "Choose a limit set:";
                mOk.Text = "OK";
            }
            else
            {
                Text = "Choose Limit Set to " + action;
                mInstructions.Text = "Choose the limit set to " + action.ToLower() + ":";
                mOk.Text = action;
            }
        }

        // Lists the official sets (only the displayable ones when the application names them)
        // and preselects the model's current limit set.
        private void mFillChoices()
        {
            foreach (string name in LimitModel.OfficialLimitSetNames)
            {
                // Example: official names {A, B, C} with displayable names {B} list only B; with
                // no displayable names all three are listed.
                if (LimitModel.DisplayableOfficialLimitSetNames.Count == 0 ||
                    LimitModel.DisplayableOfficialLimitSetNames.Contains(name))
                {
                    mOfficialNames.Items.Add(name);
                }
            }

            // With no official names listed, the Official choice is disabled and one of the
            // branches below checks the user-defined choice.
            bool officialAvailable = mOfficialNames.Items.Count > 0;
            mOfficial.Enabled = officialAvailable;

            string currentName = mModel.LimitSetName;
            string currentPath = mModel.LimitSetFullPath;
            // Order of preference: the current set by its official name if it is listed, then the
            // current file if it still exists, then the first official name, then the user-defined
            // choice with an empty path.
            if (officialAvailable && !string.IsNullOrEmpty(currentName) && mOfficialNames.Items.Contains(currentName))
            {
                mOfficialNames.SelectedItem = currentName;
                mOfficial.Checked = true;
            }
            else if (!string.IsNullOrEmpty(currentPath) && File.Exists(currentPath))
            {
                mUserPath.Text = currentPath;
                mUserDefined.Checked = true;
            }
            else if (officialAvailable)
            {
                mOfficialNames.SelectedIndex = 0;
                mOfficial.Checked = true;
            }
            else
            {
                mUserDefined.Checked = true;
            }
            mEnableControls();
        }

        /// <summary>
        /// Only the controls of the checked choice take input; the other choice keeps its value,
        /// but mOk_Click ignores it.
        /// </summary>
        private void mEnableControls()
        {
            mOfficialNames.Enabled = mOfficial.Checked;
            mUserPath.Enabled = mUserDefined.Checked;
            mBrowse.Enabled = mUserDefined.Checked;
        }

        private void mChoice_CheckedChanged(object sender, EventArgs e)
        {
            mEnableControls();
        }

        private void mBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = Text;
                dlg.Filter = LIMIT_FILE_FILTER;
                // The browser itself refuses names of files that do not exist.
                dlg.CheckFileExists = true;
                string current = mUserPath.Text.Trim();
                // Opens the browser in the folder of the typed path, with its file name filled in,
                // only when that folder exists; a relative path is resolved against the current
                // directory. Otherwise the browser picks its own starting folder.
                if (current.Length > 0 && Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(current))))
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(Path.GetFullPath(current));
                    dlg.FileName = Path.GetFileName(current);
                }
                // Cancelling the browser leaves the typed path as it was.
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    mUserPath.Text = dlg.FileName;
                }
            }
        }

        // Accepts the choice only when it names a limit set that can be loaded.
        private void mOk_Click(object sender, EventArgs e)
        {
            string fullPath;
            if (mOfficial.Checked)
            {
                if (mOfficialNames.SelectedItem == null)
                {
                    UserMsg.Tell("Please choose an official limit set.", Text, UserMsg.EMsgType.Warning);
                    return;
                }
                // The model turns the official name into the file's full path; no existence check
                // is made on it here.
                fullPath = mModel.GetOfficialLimitSetFullPath((string)mOfficialNames.SelectedItem);
            }
            else
            {
                string path = mUserPath.Text.Trim();
                if (path.Length == 0)
                {
                    UserMsg.Tell("Please enter the path of a limit set file.", Text, UserMsg.EMsgType.Warning);
                    return;
                }
                // A directory or an unreadable path also fails File.Exists and gets this same
                // warning.
                if (!File.Exists(path))
                {
                    UserMsg.Tell("The file does not exist:\n" + path, Text, UserMsg.EMsgType.Warning);
                    return;
                }
                // The stored path is always absolute; a relative entry such as limits\a.lim is
                // resolved against the current directory.
                fullPath = Path.GetFullPath(path);
                // ValidateFile tells the user why a file cannot be used.
                if (!LimitModel.ValidateFile(fullPath))
                {
                    return;
                }
            }

            // Stored before DialogResult is set to OK, so OnClosed keeps it.
            mLimitFileFullPath = fullPath;
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Every ending other than OK (Cancel, Escape or the window's close button) clears the
            // path, so a path chosen in an earlier showing of the same form does not survive a
            // later cancel.
            if (DialogResult != DialogResult.OK)
            {
                mLimitFileFullPath = string.Empty;
            }
            base.OnClosed(e);
        }
    }
}
