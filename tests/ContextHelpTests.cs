/*
 * Tests for the remote-interface help and two dialogs. RemoteHintFactory builds hints holding arsl
 * command lines, C# calls and values, and rejects a method name it does not know. The main window
 * gives its Run button a tool tip and, only while ShowRemoteInterfaceHints is on, a context menu
 * item that shows the hint in a dialog. UserMsgDlg hands back the button pressed and DataInputDlg
 * the text entered. ModalDialog answers each dialog and keeps its text. ShowRemoteInterfaceHints
 * lives on a shared instance, so the test restores it in a finally block.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.ContextHelp;
using Xunit;

namespace Tests
{
    public class ContextHelpTests
    {
        [Fact]
        public void HintFactoryMakesArslAndCSharpHints()
        {
            RemoteHint property = RemoteHintFactory.MakeSimpleSingleProperty("RunEmailEnabled", "enabled", new System.Collections.Generic.List<string>());
            Assert.Contains("arsl -a <ip address of scope> -c", property.ArslCommands);
            Assert.Contains("RunEmailEnabled", property.ArslCommands);
            Assert.Contains("RunEmailEnabled", property.CSharpCommands);
            Assert.Contains("True", property.Values);

            RemoteHint method = RemoteHintFactory.MakeSimpleSingleMethod("Stop");
            Assert.Contains("Stop", method.ArslCommands);
            Assert.Contains("Stop()", method.CSharpCommands);

            // An unknown method name throws ArgumentException instead of giving an empty hint.
            Assert.Throws<System.ArgumentException>(() => RemoteHintFactory.MakeSimpleSingleMethod("NoSuchMethod"));
        }

        [Fact]
        public void MainWindowShowsToolTipAndRemoteHintMenuItem()
        {
            // Both calls come before the window is created, so it starts without an instrument.
            Agilent.Infiniium.AppFW.Basics.InternalSettingsMgr.I.NoScope = true;
            TestScope.Start();
            using (ZenriVio.TestHarness window = new ZenriVio.TestHarness())
            {
                window.Show();
                Button run = ModalDialog.AllControls(window).OfType<Button>().First(b => b.Text == "Run");
                // The tool tip component is the window's private field mToolTip, read by
                // reflection.
                ToolTip tip = (ToolTip)typeof(ZenriVio.TestHarness)
                    .GetField("mToolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
                Assert.Equal("Run the selected tests.", tip.GetToolTip(run));
                // With hints off, the button has no context menu or an empty one.
                Assert.True(run.ContextMenu == null || run.ContextMenu.MenuItems.Count == 0);

                // Switching hints on adds exactly one item to the existing button's menu, with no
                // new window needed.
                ContextHelpMgr.I.ShowRemoteInterfaceHints = true;
                try
                {
                    MenuItem hint = run.ContextMenu.MenuItems.Cast<MenuItem>().Single();
                    Assert.Equal("Remote Interface Hint...", hint.Text);
                    using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
                    {
                        hint.PerformClick();
                        Assert.Contains("Run", dialogs.Texts.Single());
                        Assert.Contains("arsl -a", dialogs.Texts.Single());
                    }
                }
                finally
                {
                    ContextHelpMgr.I.ShowRemoteInterfaceHints = false;
                }
                // Switching hints off empties the menu again, but the menu itself stays.
                Assert.Empty(run.ContextMenu.MenuItems);
                window.Close();
            }
        }

        [Fact]
        public void UserMsgDlgHandsBackTheButtonPressed()
        {
            using (UserMsgDlg dlg = new UserMsgDlg())
            {
                dlg.Args.Caption = "Question";
                dlg.Args.Message = "Connect the probe to channel 1.";
                dlg.Args.Buttons = MessageBoxButtons.YesNoCancel;
                using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "No")))
                {
                    Assert.Equal(DialogResult.No, dlg.ShowDialog());
                    Assert.Contains("Connect the probe to channel 1.", dialogs.Texts.Single());
                    // The kept text starts with the caption and a "|", followed by the message.
                    Assert.StartsWith("Question|", dialogs.Texts.Single());
                }
                // Closing through a button leaves the dialog's status at Active.
                Assert.Equal(UserMsgDlg.EDlgStatus.Active, dlg.DlgStatus);
            }
            // Escape answers a question only where it has a Cancel button: on Yes/No it is no Yes.
            using (UserMsgDlg dlg = new UserMsgDlg())
            {
                dlg.Args.Buttons = MessageBoxButtons.YesNo;
                using (new ModalDialog(f =>
                {
                    // ProcessDialogKey is protected, so Escape is sent by reflection. If Escape
                    // set no result, the handler clicks No instead.
                    typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { Keys.Escape });
                    return f.DialogResult != DialogResult.None || ModalDialog.Click(f, "No");
                }))
                {
                    Assert.Equal(DialogResult.No, dlg.ShowDialog());
                }
            }
        }

        [Fact]
        public void DataInputDlgHandsBackTheData()
        {
            using (DataInputDlg dlg = new DataInputDlg())
            {
                dlg.Caption = "Probe";
                dlg.Instructions = "Enter the probe attenuation";
                using (new ModalDialog(f =>
                {
                    // The dialog has exactly one text box. Single would throw otherwise.
                    ModalDialog.AllControls(f).OfType<TextBox>().Single().Text = "10";
                    return ModalDialog.Click(f, "OK");
                }))
                {
                    // No owner window is passed.
                    Assert.Equal(DialogResult.OK, dlg.ShowDialog(null));
                }
                Assert.Equal("10", dlg.Data);
            }
            using (DataInputDlg dlg = new DataInputDlg())
            {
                // Cancel is called on the dialog itself. Returning true reports the dialog as
                // answered.
                using (new ModalDialog(f => { ((DataInputDlg)f).Cancel(); return true; }))
                {
                    Assert.Equal(DialogResult.Cancel, dlg.ShowDialog(null));
                }
            }
        }
    }
}
