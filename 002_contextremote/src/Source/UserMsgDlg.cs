/*
 * Shows a custom message box built from a MessageEventArgs. The caller sets Args and then shows
 * the form. OnLoad builds everything from Args at that moment, so changes to Args after loading
 * are not applied. OnLoad picks a system icon, can wrap the text to 600 pixels, and creates one
 * button per name parsed from Args.Buttons, plus a Help button when a URL is given. It then
 * chooses the accept and cancel buttons and places the button row under the text. DlgStatus is
 * only stored here, for other code to read and write.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// The message box that shows a user message described by MessageEventArgs.
    /// </summary>
    [Browsable(false)]
    public class UserMsgDlg : Form
    {
        /// <summary>
        /// Widest a wrapped line may be, in pixels, measured with the label's font.
        /// </summary>
        private const int MAX_TEXT_WIDTH = 600;
        /// <summary>
        /// Starts as an empty MessageEventArgs, so OnLoad has an object to read even if Args is
        /// never set.
        /// </summary>
        private MessageEventArgs mArgs = new MessageEventArgs();
        private EDlgStatus mDlgStatus = EDlgStatus.Active;
        private readonly PictureBox mIcon = new PictureBox();
        private readonly Label mMessage = new Label();
        private readonly FlowLayoutPanel mButtons = new FlowLayoutPanel();

        /// <summary>
        /// Whether the dialog is still shown to the user or was closed by a remote request.
        /// </summary>
        public enum EDlgStatus
        {
            Active,
            CloseRequestAccepted
        }

        public UserMsgDlg()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // With GrowAndShrink, the form resizes itself around the icon, the auto-sized label
            // and the button row that OnLoad fills in.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            StartPosition = FormStartPosition.CenterParent;
            Padding = new Padding(10);

            mIcon.SizeMode = PictureBoxSizeMode.AutoSize;
            mIcon.Location = new Point(10, 10);
            mMessage.AutoSize = true;
            mMessage.Location = new Point(60, 10);
            mButtons.AutoSize = true;
            mButtons.FlowDirection = FlowDirection.LeftToRight;
            Controls.AddRange(new Control[] { mIcon, mMessage, mButtons });
        }

        /// <summary>
        /// Gets/sets the message, caption, buttons and icon to show.
        /// </summary>
        public MessageEventArgs Args
        {
            get { return mArgs; }
            set { mArgs = value; }
        }

        /// <summary>
        /// Gets/sets the status of the dialog.
        /// </summary>
        public EDlgStatus DlgStatus
        {
            get { return mDlgStatus; }
            set { mDlgStatus = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            Text = Args.Caption;
            mIcon.Image = mGetIcon(Args.Icon);
            // A null image (see mGetIcon) hides the icon, and the text moves left to take its
            // place.
            mIcon.Visible = (mIcon.Image != null);
            if (!mIcon.Visible)
            {
                mMessage.Left = 10;
            }

            // A null message is treated as empty text, so the Replace and Split calls below always
            // have a string to work on.
            string message = Args.Message ?? string.Empty;
            if (Args.Wrap)
            {
                using (Graphics graphics = CreateGraphics())
                {
                    // CR LF pairs become single LF before splitting, so each source line is
                    // wrapped on its own and then rejoined with the platform newline.
                    List<string> lines = StringUtils.WrapLongLines(
                        new List<string>(message.Replace("\r\n", "\n").Split('\n')), MAX_TEXT_WIDTH, graphics, mMessage.Font);
                    message = string.Join(Environment.NewLine, lines.ToArray());
                }
            }
            mMessage.Text = message;

            List<Button> buttons = new List<Button>();
            foreach (string name in StringUtils.ParseMessageBoxButtonNames(Args.Buttons.ToString()))
            {
                Button button = new Button();
                button.Text = name;
                // Each parsed name must be a DialogResult member name, such as "Yes", or
                // Enum.Parse throws; the button then closes the form with that result.
                button.DialogResult = (DialogResult)Enum.Parse(typeof(DialogResult), name);
                buttons.Add(button);
                if (button.DialogResult == DialogResult.Cancel)
                {
                    CancelButton = button;
                }
            }
            if (!string.IsNullOrEmpty(Args.Url))
            {
                Button help = new Button();
                help.Text = "Help";
                // The Help button has no DialogResult, so clicking it runs mHelp_Click and leaves
                // the dialog open.
                help.Click += new EventHandler(mHelp_Click);
                buttons.Add(help);
            }
            mButtons.Controls.AddRange(buttons.ToArray());

            // Maps Button2 to index 1 and Button3 to index 2; Button1 and any other value map to
            // 0.
            int defaultIndex = (Args.DefaultButton == MessageBoxDefaultButton.Button3) ? 2 :
                               (Args.DefaultButton == MessageBoxDefaultButton.Button2) ? 1 : 0;
            // If the default index is past the last button, for example Button3 with a lone OK
            // button, no accept button is set.
            if (defaultIndex < buttons.Count)
            {
                AcceptButton = buttons[defaultIndex];
                ActiveControl = buttons[defaultIndex];
            }
            // Without a Cancel button, a leading OK button also answers Escape, so a lone OK box
            // closes with OK on Escape.
            if (CancelButton == null && buttons[0].DialogResult == DialogResult.OK)
            {
                CancelButton = buttons[0];
            }

            // Placed 15 pixels below whichever is lower, the text or the icon, once both have
            // their content.
            mButtons.Location = new Point(10, Math.Max(mMessage.Bottom, mIcon.Bottom) + 15);
            base.OnLoad(e);
        }

        private void mHelp_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start(Args.Url);
            }
            catch (Exception ex)
            {
                // A failure to open the URL is shown to the user rather than thrown, and the
                // dialog stays open.
                MessageBox.Show(this, "Could not open " + Args.Url + ":\n" + ex.Message, Text);
            }
        }

        /// <summary>
        /// Aliases that share a value, such as Hand for Error or Exclamation for Warning, hit the
        /// same cases; None and any other value give null.
        /// </summary>
        private static Image mGetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    return SystemIcons.Error.ToBitmap();
                case MessageBoxIcon.Warning:
                    return SystemIcons.Warning.ToBitmap();
                case MessageBoxIcon.Question:
                    return SystemIcons.Question.ToBitmap();
                case MessageBoxIcon.Information:
                    return SystemIcons.Information.ToBitmap();
                default:
                    return null;
            }
        }
    }
}
