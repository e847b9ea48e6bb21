/*
 * Checks UserMsg's dialogs, message log, timeout analysis and remote auto-responses, answering
 * each modal form through ModalDialog handlers. mNewLog initializes UserMsg on a fresh temporary
 * folder, so each test reads its own message_1.log and other files there. UserMsg,
 * RemoteAppUtils.IsRemote and PATH are shared process state, so the tests that change them restore
 * them in finally blocks.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using RalroTra;
using RalroTra.Utilities;
using Xunit;

namespace Tests
{
    public class UserMsgTests
    {
        private static string mNewLog()
        {
            string dir = TestScope.NewFolder();
            // Both folder arguments get the same new folder, where the test later looks for its
            // log files.
            UserMsg.Initialize("Tests", dir, dir, null);
            return dir;
        }

        [Fact]
        public void TellAskAndAskForDataShowTheirDialogsAndHandBackTheAnswer()
        {
            string dir = mNewLog();
            using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
            {
                UserMsg.Tell("Probe channel 1", "Set Up", UserMsg.EMsgType.Info);
                // The recorded text starts with the name given to Initialize, the Info type's word
                // and the caption.
                Assert.StartsWith("Tests Information: Set Up|", dialogs.Texts.Single());
            }
            using (new ModalDialog(f => ModalDialog.Click(f, "No")))
            {
                // No is pressed although Button1 is the default, and No is what comes back.
                Assert.Equal(DialogResult.No, UserMsg.Ask("Continue?", "Run", MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1));
            }
            using (new ModalDialog(f => mAnswer(f, "2.5e-3")))
            {
                Assert.Equal(2.5e-3, UserMsg.AskForDouble("Rise time?", "Data"));
            }
            string[] answers = { "ten", "10" };
            int asked = 0;
            // asked++ / 2 gives answer index 0 to the first two forms and 1 after: the data dialog
            // gets 'ten', the integer-error box has no text box and is just OK'd, then the third
            // form gets '10'.
            using (ModalDialog dialogs = new ModalDialog(f => mAnswer(f, answers[System.Math.Min(asked++ / 2, 1)])))
            {
                Assert.Equal(10L, UserMsg.AskForLong("How many?", "Data"));
                Assert.Contains(dialogs.Texts, t => t.Contains("Please enter an integer."));
            }
            using (new ModalDialog(f => ModalDialog.Click(f, "Cancel")))
            {
                // Cancel in a data dialog throws instead of returning a value.
                Assert.Throws<UserCancelledTestException>(() => UserMsg.AskForString("Name?", "Data"));
            }
            string log = File.ReadAllText(Path.Combine(dir, "message_1.log"));
            Assert.Contains("Probe channel 1", log);
            Assert.Contains("Continue?", log);
        }

        // Types the text into a data dialog and presses OK.
        private static bool mAnswer(Form form, string text)
        {
            // SingleOrDefault lets message boxes with no text box through with OK alone.
            TextBox box = ModalDialog.AllControls(form).OfType<TextBox>().SingleOrDefault();
            if (box != null)
            {
                box.Text = text;
            }
            return ModalDialog.Click(form, "OK");
        }

        [Fact]
        public void TheLogRotatesAndTimeoutsAreAnalyzed()
        {
            string dir = mNewLog();
            // Two reports of 0.5 and 1.5 give count 2 and mean 1 in the stats file.
            UserMsg.WriteToLog("TimeoutReport label='DIG' 1|0.5|10|Success'");
            UserMsg.WriteToLog("TimeoutReport label='DIG' 2|1.5|10|Success'");
            UserMsg.AnalyzeTimeouts();
            Assert.Equal(2, File.ReadAllLines(Path.Combine(dir, "timeouts.txt")).Length);
            string stats = File.ReadAllText(Path.Combine(dir, "timeoutstats.txt"));
            Assert.Contains("Count=2", stats);
            Assert.Contains("Mean=1", stats);

            // After NewLog the earlier lines are found in message_2.log and no longer in
            // message_1.log.
            UserMsg.NewLog(dir);
            Assert.Contains("label='DIG'", File.ReadAllText(Path.Combine(dir, "message_2.log")));
            Assert.DoesNotContain("label='DIG'", File.ReadAllText(Path.Combine(dir, "message_1.log")));
        }

        [Fact]
        public void AMessageLogThatNoProgramCanOpenIsNamedToTheUser()
        {
            string dir = mNewLog();
            string path = System.Environment.GetEnvironmentVariable("PATH");
            // With PATH set to the empty folder the log can't be opened; the old value is put back
            // in finally whatever happens.
            System.Environment.SetEnvironmentVariable("PATH", dir);
            try
            {
                using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
                {
                    UserMsg.ShowLog();
                    Assert.Contains("The message log " + Path.Combine(dir, "message_1.log") + " could not be opened", dialogs.Texts.Single());
                }
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void SuppressedRemoteMessagesGetTheirAutoResponse()
        {
            mNewLog();
            RemoteAppUtils.IsRemote = true;
            UserMsg.RemoteSuppressSimpleMessages = true;
            try
            {
                UserMsg.RegisterAutoResponse("^Replace the existing", DialogResult.Yes);
                // A message matching the registered pattern is answered Yes with no dialog; one
                // with no registered response throws.
                Assert.Equal(DialogResult.Yes, UserMsg.Ask("Replace the existing results?", "Run", MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2));
                Assert.Throws<UserMessageResponseErrorException>(
                    () => UserMsg.Ask("Delete everything?", "Run", MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2));
                // Answered messages are still recorded in SuppressedMessages; null entries are
                // skipped.
                Assert.Contains(UserMsg.SuppressedMessages, m => m != null && m.Message == "Replace the existing results?");
            }
            finally
            {
                UserMsg.UnregisterRemoteAutoResponse("^Replace the existing");
                UserMsg.RemoteSuppressSimpleMessages = false;
                RemoteAppUtils.IsRemote = false;
            }
        }
    }
}
