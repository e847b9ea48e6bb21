/*
 * Sends everything written to System.Diagnostics.Trace into a read-only text box that fills the
 * window. The constructor registers a TraceListener that appends to the box and removes it again
 * when the form closes, so trace output stops going to a closed window.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace TestStepLib
{
    /// <summary>
    /// The debug window: shows the program's trace output while debugging is on.
    /// </summary>
    public class DebugOutput : Form
    {
        private readonly TextBox mText = new TextBox();
        private readonly TextBoxListener mListener;

        public DebugOutput()
        {
            Text = "Debug Output";
            ClientSize = new Size(600, 400);
            mText.Multiline = true;
            mText.ReadOnly = true;
            mText.ScrollBars = ScrollBars.Both;
            mText.Dock = DockStyle.Fill;
            Controls.Add(mText);
            mListener = new TextBoxListener(mText);
            System.Diagnostics.Trace.Listeners.Add(mListener);
            FormClosed += delegate { System.Diagnostics.Trace.Listeners.Remove(mListener); };
        }

        private class TextBoxListener : TraceListener
        {
            private readonly TextBox mBox;

            public TextBoxListener(TextBox box)
            {
                mBox = box;
            }

            public override void Write(string message)
            {
                // Trace writes can come from any thread; once the box has a window handle, writes
                // from another thread are queued to the UI thread with BeginInvoke, which does not
                // wait for them.
                if (mBox.IsHandleCreated && mBox.InvokeRequired)
                {
                    mBox.BeginInvoke(new MethodInvoker(delegate { mBox.AppendText(message); }));
                }
                else
                {
                    mBox.AppendText(message);
                }
            }

            public override void WriteLine(string message)
            {
                Write(message + "\r\n");
            }
        }
    }
}
