/*
 * Drives the main window's Limit Sets menu through the nested Window helper. The helper copies the
 * test list and official set into the config folder, clears LimitModel's static cache and the
 * active set name, and shows the window; Dispose clears them again. Each test installs a
 * ModalDialog callback that plays the user in whichever modal form appears, choosing a file or
 * clicking a button. The callback returns false when the form is not finished with yet. The tests
 * then check the active set name, the results of RunSession runs, dialog texts and the written
 * report.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TestStepLib;
using TestStepLib.Objects;
using Xunit;
using ZenriVio;
using ZenriVio.Forms;

namespace Tests
{
    /// <summary>
    /// Limit sets from the main window's Limit Sets menu, on the tests of Data/Limits.xml (the window's test
    /// list) with the official set Data/Strict.lim in the config folder.
    /// </summary>
    public class LimitSetTests
    {
        [Fact]
        public void AnOfficialSetIsActivatedAndJudgesTheRunAndTheReportNamesIt()
        {
            using (Window window = new Window())
            {
                object[] listed = null;
                // The callback records the chooser's single combo's items and then clicks
                // Activate; the assignment yields a non-null array, so the && always reaches the
                // click.
                using (new ModalDialog(f => (listed = Window.Controls<ComboBox>(f).Single().Items.Cast<object>().ToArray()) != null
                    && ModalDialog.Click(f, "Activate")))
                {
                    window.Menu("Activate Limit Set...");
                }
                // Strict is the only set the chooser lists.
                Assert.Equal(new object[] { "Strict" }, listed);
                window.Session.Run(1, 1, 2);
                // Under Strict, test 1 fails and test 2 passes.
                Assert.False(window.Session.Result(1).TrialSummary.Pass);
                Assert.True(window.Session.Result(2).TrialSummary.Pass);
                // The HTML report names the active set.
                Assert.Contains("<tr><th>Limit Set</th><td>Strict</td></tr>", File.ReadAllText(Settings.GetInstance().GetReportFile()));
            }
        }

        [Fact]
        public void ABadLimitSetFileIsRefusedWithTheReason()
        {
            using (Window window = new Window())
            {
                string bad = Path.Combine(window.Session.Root, "bad.lim");
                // bad.lim is Strict.lim with one Max turned into "abc".
                File.WriteAllText(bad, File.ReadAllText(Window.Data("Strict.lim")).Replace("<Max>0.25</Max>", "<Max>abc</Max>"));
                bool told = false;
                bool chosen = false;
                // Any form other than the chooser is the error message: it is noted and answered
                // OK. At the first chooser, the file is chosen and the Activate click is posted
                // with BeginInvoke so it runs after the callback returns; false leaves the chooser
                // open. The chooser is cancelled only after the error was shown.
                using (ModalDialog dialogs = new ModalDialog(f =>
                {
                    if (!(f is ChooseLimitSetDialog))
                    {
                        told = true;
                        return ModalDialog.Click(f, "OK");
                    }
                    if (!chosen)
                    {
                        chosen = true;
                        Window.ChooseFile(f, bad);
                        f.BeginInvoke(new MethodInvoker(delegate { ModalDialog.Click(f, "Activate"); }));
                        return false;
                    }
                    return told && ModalDialog.Click(f, "Cancel");
                }))
                {
                    window.Menu("Activate Limit Set...");
                    Assert.Contains(dialogs.Texts, t => t.Contains("The requested limit set is invalid:\n" + bad +
                        "\n\nReason: The file contains a bad limit for Test:\n\tName: Swing\n\tID: 1:\nMax is not a valid double."));
                }
                // After the refusal and Cancel, no set is active.
                Assert.Equal(string.Empty, Settings.LimitSetName);
            }
        }

        [Fact]
        public void ATestThatTheActiveSetDoesNotNameIsJudgedByItsOwnLimits()
        {
            using (Window window = new Window())
            {
                string loose = Path.Combine(window.Session.Root, "Loose.lim");
                // Loose raises the first Max from 0.25 to 0.5 and lowers the other from 0.35 to
                // 0.05.
                File.WriteAllText(loose, File.ReadAllText(Window.Data("Strict.lim")).Replace("<Max>0.25</Max>", "<Max>0.5</Max>")
                    .Replace("<Max>0.35</Max>", "<Max>0.05</Max>").Replace("<Name>Strict</Name>", "<Name>Loose</Name>"));
                string swingOnly = Path.Combine(window.Session.Root, "SwingOnly.lim");
                // SwingOnly drops every line naming ID 2, so it sets limits for test 1 only.
                File.WriteAllText(swingOnly, string.Join("\n", File.ReadAllLines(Window.Data("Strict.lim")).Where(l => !l.Contains("<ID>2</ID>")))
                    .Replace("<Name>Strict</Name>", "<Name>Swing only</Name>"));
                // The callback reads next each time the chooser appears, so switching it changes
                // which file the next activation picks; every other dialog is answered Yes.
                string next = loose;
                using (ModalDialog dialogs = new ModalDialog(f =>
                {
                    if (f is ChooseLimitSetDialog)
                    {
                        Window.ChooseFile(f, next);
                        return ModalDialog.Click(f, "Activate");
                    }
                    return ModalDialog.Click(f, "Yes");
                }))
                {
                    window.Menu("Activate Limit Set...");
                    window.Session.Run(1, 2);
                    // Loose's 0.05 Max makes test 2 fail.
                    Assert.False(window.Session.Result(2).TrialSummary.Pass);
                    next = swingOnly;
                    window.Menu("Activate Limit Set...");
                    // Switching to SwingOnly asks once about results judged by other limits, and
                    // Offset is among them.
                    Assert.Contains("Offset", dialogs.Texts.Single(t => t.Contains("judged by other limits")));
                }
                Assert.Equal("Swing only", Settings.LimitSetName);
                window.Session.Run(1, 2);
                // With SwingOnly active, test 2 is judged by its own limits from the test list and
                // passes.
                Assert.True(window.Session.Result(2).TrialSummary.Pass);
            }
        }

        [Fact]
        public void ABadOfficialSetIsReportedOnceAndTheMenuActivatesAGoodOne()
        {
            // The callback answers OK where it can and otherwise clicks Activate.
            using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK") || ModalDialog.Click(f, "Activate")))
            using (Window window = new Window(File.ReadAllText(Window.Data("Strict.lim")).Replace("<Max>0.25</Max>", "<Max>abc</Max>")))
            {
                // The broken official set is reported when the window starts.
                Assert.Single(dialogs.Texts, t => t.Contains("Broken.lim"));
                window.Menu("Activate Limit Set...");
                Assert.Equal("Strict", Settings.LimitSetName);
                // Still a single report, so opening the chooser did not report it again.
                Assert.Single(dialogs.Texts, t => t.Contains("Broken.lim"));
            }
        }

        [Fact]
        public void ALimitSetOfAnotherApplicationIsRefusedUnlessItsNameIsCompatible()
        {
            using (Window window = new Window())
            using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
            {
                string other = Path.Combine(window.Session.Root, "other.lim");
                // The file differs from Strict.lim only in the application name it was made for.
                File.WriteAllText(other, File.ReadAllText(Window.Data("Strict.lim")).Replace("Compliance Test Harness", "Old Harness Application"));
                Assert.False(LimitModel.ValidateFile(other));
                // ValidateFile shows the reason in a dialog and returns false.
                Assert.Contains("The limit set was created for an incompatible application:\nOld Harness Application", dialogs.Texts.Single());
                // Registering the old name as compatible makes the same file valid.
                Settings.GetInstance().AddCompatibleLongAppName("Old Harness Application");
                Assert.True(LimitModel.ValidateFile(other));
            }
        }

        [Fact]
        public void AUserDefinedSetOfCombinedLimitsIsSavedAndActivated()
        {
            using (Window window = new Window())
            {
                string mine = Path.Combine(window.Session.Root, "Mine.lim");
                bool edited = false;
                // The limits editor's first appearance posts mEdit with BeginInvoke and leaves the
                // editor open. At the chooser, Edit is clicked when Click reports it did so;
                // otherwise Mine.lim is chosen and activated. The save dialog is found by type
                // name. The name prompt gets "Both levels" before OK, and every other form is
                // answered OK.
                using (new ModalDialog(f =>
                {
                    LimitsDialog editor = f as LimitsDialog;
                    if (editor != null)
                    {
                        if (!edited)
                        {
                            edited = true;
                            editor.BeginInvoke(new MethodInvoker(delegate { mEdit(editor); }));
                        }
                        return false;
                    }
                    if (f is ChooseLimitSetDialog)
                    {
                        if (ModalDialog.Click(f, "Edit"))
                        {
                            return true;
                        }
                        Window.ChooseFile(f, mine);
                        return ModalDialog.Click(f, "Activate");
                    }
                    if (f.GetType().FullName.Contains("CommonDialog"))
                    {
                        // Mono's save dialog: wait until it shows the proposed name, then save under the full path.
                        ComboBox fileName = Window.Controls<ComboBox>(f).FirstOrDefault(c => c.Text == "Mine.lim");
                        if (fileName == null)
                        {
                            return false;
                        }
                        fileName.Text = mine;
                        return ModalDialog.Click(f, "Save");
                    }
                    if (f is Agilent.Infiniium.AppFW.Remote.DataInputDlg)
                    {
                        Window.Controls<TextBox>(f).Single().Text = "Both levels";
                    }
                    return ModalDialog.Click(f, "OK");
                }))
                {
                    window.Menu("Edit User-Defined Limit Set...");
                    // The saved set holds a single limit for the combined IDs "1,2", under the
                    // name typed at the prompt.
                    TestLimit saved = LimitModel.GetLimitSet(mine).TestLimits.Single();
                    Assert.Equal("1,2", saved.ID);
                    Assert.Equal("Both levels", saved.SummaryName);
                    window.Menu("Activate Limit Set...");
                }
                Assert.Equal("Mine", Settings.LimitSetName);
                foreach (int id in new[] { 1, 2 })
                {
                    // Both tests are now judged by the combined Max of 0.32.
                    Assert.Equal("0.32", window.Session.Engine.TestList.GetTest(id).GetLastComplianceStep().PassLimits.Max);
                }
            }
        }

        // In the editor: combines both limits, sets the combined Max, saves the set as Mine, splits the
        // limit again (the split is not saved) and closes the editor.
        private static void mEdit(LimitsDialog editor)
        {
            // Both rows are combined, then the combined row gets Max 0.32 and the name Mine before
            // Save As. The later split leaves two rows that each keep the 0.32 limit, checked as
            // "ID|name|limit" sorted text, and Close discards it unsaved. The editor's text boxes
            // are private fields reached by reflection.
            ListView limits = Window.Controls<ListView>(editor).Single();
            limits.Items[0].Selected = limits.Items[1].Selected = true;
            ModalDialog.Click(editor, "Combine...");
            limits.Items[0].Selected = true;
            Window.Field<TextBox>(editor, "txtMax").Text = "0.32";
            ModalDialog.Click(editor, "Apply");
            Window.Field<TextBox>(editor, "txtName").Text = "Mine";
            ModalDialog.Click(editor, "Save As...");
            limits.Items[0].Selected = true;
            ModalDialog.Click(editor, "Split");
            Assert.Equal(new[] { "1|Swing|Value <= 0.32", "2|Offset|Value <= 0.32" },
                limits.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + "|" + i.Text + "|" + i.SubItems[2].Text).OrderBy(s => s));
            ModalDialog.Click(editor, "Close");
        }

        [Fact]
        public void SwitchingSetsAsksBeforeDiscardingTheResultsJudgedByOtherLimits()
        {
            using (Window window = new Window())
            {
                // Results for tests 1 and 2 exist before switching.
                window.Session.Run(1, 1, 2);
                string answer = "No";
                // The chooser is always activated; any other dialog gets the current answer.
                using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, (f is ChooseLimitSetDialog) ? "Activate" : answer)))
                {
                    window.Menu("Activate Limit Set...");
                    // Swing is listed as judged by other limits than Strict's.
                    Assert.Contains("were judged by other limits than those of the limit set 'Strict':\n\nSwing\n\nDiscard", dialogs.Texts.Last());
                    // Answering No keeps test 1's result and activates no set.
                    Assert.NotNull(window.Session.Result(1));
                    Assert.Equal(string.Empty, Settings.LimitSetName);
                    answer = "Yes";
                    window.Menu("Activate Limit Set...");
                }
                // Answering Yes discards only test 1's result, removes its raw result lines, and
                // activates Strict.
                Assert.Null(window.Session.Result(1));
                Assert.NotNull(window.Session.Result(2));
                Assert.DoesNotContain(window.Session.Engine.RawResults.RawResults, line => line.StartsWith("1,"));
                Assert.Equal("Strict", Settings.LimitSetName);
            }
        }

        /// <summary>
        /// The main window on the tests of Data/Limits.xml, with Data/Strict.lim the official limit set; the
        /// limit sets that LimitModel keeps are forgotten before and after.
        /// </summary>
        private sealed class Window : IDisposable
        {
            /// <summary>
            /// Run session over Limits.xml, disposed last.
            /// </summary>
            public readonly RunSession Session = new RunSession("Limits.xml");
            private readonly ZenriVio.TestHarness mWindow;

            /// <param name="brokenLimitSet">The text of an official Broken.lim beside Strict.lim, if any.</param>
            public Window(string brokenLimitSet = null)
            {
                string config = Settings.GetInstance().ConfigDir;
                // File.Copy without overwrite throws if the target exists, so the config folder
                // must not already hold these files.
                File.Copy(Data("Limits.xml"), Path.Combine(config, "tests.xml"));
                File.Copy(Data("Strict.lim"), Path.Combine(config, "Strict.lim"));
                if (brokenLimitSet != null)
                {
                    File.WriteAllText(Path.Combine(config, "Broken.lim"), brokenLimitSet);
                }
                // The cache and active name are cleared before the window reads them.
                mForget();
                mWindow = new ZenriVio.TestHarness();
                mWindow.Show();
            }

            public static string Data(string file)
            {
                // Data files are looked up beside the test assembly.
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data", file);
            }

            public static T[] Controls<T>(Control parent)
            {
                // All descendants of parent of type T.
                return ModalDialog.AllControls(parent).OfType<T>().ToArray();
            }

            public static T Field<T>(object owner, string name)
            {
                // Reads a private instance field by reflection; an unknown name makes GetField
                // return null and GetValue throw.
                return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
            }

            /// <summary>Chooses a user-defined limit set file in the limit-set chooser.</summary>
            public static void ChooseFile(Form chooser, string path)
            {
                // The chooser's last radio button is set, then its single text box takes the path.
                Controls<RadioButton>(chooser).Last().Checked = true;
                Controls<TextBox>(chooser).Single().Text = path;
            }

            /// <summary>Opens the Limit Sets menu and clicks an item.</summary>
            public void Menu(string item)
            {
                // The menu is found by its text with the mnemonic ampersand.
                MenuItem menu = mWindow.Menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == "&Limit Sets");
                // Popup is raised by reflection, as opening the menu would, so its handlers run
                // before an item is clicked.
                typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { EventArgs.Empty });
                // Ampersands are stripped so items can be named as shown.
                menu.MenuItems.Cast<MenuItem>().Single(m => m.Text.Replace("&", "") == item).PerformClick();
            }

            private static void mForget()
            {
                typeof(LimitModel).GetField("mOfficialLimitSets", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                // The active set name is reset as well as the cache.
                Settings.LimitSetName = string.Empty;
            }

            public void Dispose()
            {
                // The window is closed and disposed before the cache is cleared and the session
                // disposed.
                mWindow.Close();
                mWindow.Dispose();
                mForget();
                Session.Dispose();
            }
        }
    }
}
