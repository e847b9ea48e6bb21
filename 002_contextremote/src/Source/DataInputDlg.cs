using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Asks the user to type in a value.
    /// </summary>
    [Browsable(false)]
    public class DataInputDlg : Form
    {
        private readonly Label mInstructions = new Label();
        private readonly TextBox mData = new TextBox();
        private readonly Button mOk = new Button();
        private readonly Button mCancel = new Button();

        public DataInputDlg()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 150);

            mInstructions.Location = new Point(10, 10);
            mInstructions.Size = new Size(380, 60);
            mData.Location = new Point(10, 75);
            mData.Width = 380;
            mOk.Text = "OK";
            mOk.DialogResult = DialogResult.OK;
            mOk.Location = new Point(230, 110);
            mCancel.Text = "Cancel";
            mCancel.DialogResult = DialogResult.Cancel;
            mCancel.Location = new Point(315, 110);
            Controls.AddRange(new Control[] { mInstructions, mData, mOk, mCancel });
            AcceptButton = mOk;
            CancelButton = mCancel;
        }

        /// <summary>Sets the title of the dialog.</summary>
        public string Caption
        {
            set { Text = value; }
        }

        /// <summary>Sets the text that tells the user what to enter.</summary>
        public string Instructions
        {
            set { mInstructions.Text = value; }
        }

        /// <summary>Gets/sets the entered data.</summary>
        public string Data
        {
            get { return mData.Text; }
            set { mData.Text = value; }
        }

        /// <summary>
        /// Closes the dialog as if the user pressed Cancel; may be called from any thread.
        /// </summary>
        public void Cancel()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(Cancel));
                return;
            }
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
