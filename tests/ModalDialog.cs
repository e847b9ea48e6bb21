using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Answers the modal dialogs that the code under test opens on this thread:
    /// a timer finds each new form, records its text and lets the test close it.
    /// </summary>
    public sealed class ModalDialog : IDisposable
    {
        /// <summary>
        /// A Windows Forms timer ticks on the thread that creates it, and only while that thread
        /// pumps messages. A modal dialog's own loop pumps them, so ticks go on while ShowDialog
        /// blocks.
        /// </summary>
        private readonly Timer mTimer = new Timer();
        private readonly Func<Form, bool> mAnswer;
        private readonly HashSet<Form> mKnown = new HashSet<Form>();
        public readonly List<string> Texts = new List<string>();

        /// <param name="answer">Acts on a dialog; returns true once it has closed it.</param>
        public ModalDialog(Func<Form, bool> answer)
        {
            mAnswer = answer;
            // Forms already open now, such as the main window, are never answered.
            foreach (Form form in Application.OpenForms)
            {
                mKnown.Add(form);
            }
            mTimer.Interval = 50;
            mTimer.Tick += delegate
            {
                // The open forms are copied first, because closing one in the answer changes
                // Application.OpenForms while it is enumerated.
                foreach (Form form in new List<Form>(mOpenForms()))
                {
                    // A form that the answer did not close stays unknown, so it is recorded and
                    // answered again on each tick.
                    if (mKnown.Contains(form) || !form.Visible)
                    {
                        continue;
                    }
                    // The text is read before the answer, which may close the form.
                    Texts.Add(form.Text + "|" + AllText(form));
                    if (mAnswer(form))
                    {
                        mKnown.Add(form);
                    }
                }
            };
            mTimer.Start();
        }

        /// <summary>Clicks the button of the given text on a dialog.</summary>
        public static bool Click(Form form, string buttonText)
        {
            foreach (Control control in AllControls(form))
            {
                Button button = control as Button;
                // "&" is dropped so that "&Yes" matches "Yes".
                if (button != null && button.Text.Replace("&", "") == buttonText)
                {
                    button.PerformClick();
                    return true;
                }
            }
            return false;
        }

        public static string AllText(Control parent)
        {
            // Mono's MessageBox draws its text itself and keeps it in a private field.
            FieldInfo field = parent.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            string text = (field == null) ? string.Empty : field.GetValue(parent) + "\n";
            foreach (Control control in AllControls(parent))
            {
                text += control.Text + "\n";
            }
            return text;
        }

        public static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                yield return control;
                foreach (Control child in AllControls(control))
                {
                    yield return child;
                }
            }
        }

        private static IEnumerable<Form> mOpenForms()
        {
            foreach (Form form in Application.OpenForms)
            {
                yield return form;
            }
        }

        public void Dispose()
        {
            mTimer.Stop();
            mTimer.Dispose();
        }
    }
}
