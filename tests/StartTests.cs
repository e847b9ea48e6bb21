/*
 * Smoke tests that start the main window and check its startup behaviour: opening it, reporting an
 * unknown step type in tests.xml, saving a project and then reopening a broken one, and applying
 * config.txt. The window tests set InternalSettingsMgr.I.NoScope and call TestScope.Start before
 * they construct ZenriVio.TestHarness. ModalDialog is created before the window, so any dialog
 * raised while the window is built or used is answered by its callback. The text of each such
 * dialog is recorded in dialogs.Texts, which the tests then assert on.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote.ContextHelp;
using TestStepLib;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOpens()
        {
            // Every test repeats this pair because xUnit sets no order between tests, so no test
            // can rely on another having run first.
            InternalSettingsMgr.I.NoScope = true;
            TestScope.Start();
            using (ZenriVio.TestHarness window = new ZenriVio.TestHarness())
            {
                window.Show();
                // DoEvents processes the messages queued by Show, so the window has finished
                // showing before it is checked.
                Application.DoEvents();
                Assert.True(window.Visible);
                // The harness type's full name must equal the main GUI type name held by
                // ContextHelpMgr, so renaming either one breaks this assert.
                Assert.Equal(ContextHelpMgr.MAIN_GUI_TYPE_NAME, window.GetType().FullName);
                window.Close();
            }
        }

        [Fact]
        public void ATestListWithAnUnknownStepTypeIsReportedAndNoTestsAreListed()
        {
            InternalSettingsMgr.I.NoScope = true;
            TestScope.Start();
            string tests = Path.Combine(Settings.GetInstance().ConfigDir, "tests.xml");
            // The file is written before the window exists because the unknown step type is
            // reported while the harness is being constructed.
            File.WriteAllText(tests, "<TestList xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Tests><Test><Header><ID>1</ID></Header>" +
                "<Steps><Step xsi:type=\"ComputStep\" /></Steps></Test></Tests></TestList>");
            try
            {
                // The OK answer keeps the error box from blocking construction; the window is
                // never shown here.
                using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
                using (ZenriVio.TestHarness window = new ZenriVio.TestHarness())
                {
                    // Exactly one dialog appears, and its text must name both the file and the bad
                    // type.
                    string error = Assert.Single(dialogs.Texts);
                    Assert.Contains(tests, error);
                    Assert.Contains("ComputStep", error);
                    // The window's first TreeView has no nodes, so the broken list yields no tests
                    // at all.
                    Assert.Empty(ModalDialog.AllControls(window).OfType<TreeView>().First().Nodes);
                }
            }
            finally
            {
                // The file is deleted even when an assert fails, so later tests that use ConfigDir
                // do not pick up the broken list.
                File.Delete(tests);
            }
        }

        [Fact]
        public void SaveProjectAsksForANameAndABrokenProjectOpensAsANewOne()
        {
            InternalSettingsMgr.I.NoScope = true;
            TestScope.Start();
            // Save As is given this Bench path and Open the Bench.proj inside it, and settings.dat
            // is later written into the same folder.
            string project = Path.Combine(TestScope.NewFolder(), "Bench");
            using (ModalDialog dialogs = new ModalDialog(f =>
            {
                // Mono's file dialogs: the project's full path in the file name box.
                ComboBox fileName = ModalDialog.AllControls(f).OfType<ComboBox>().FirstOrDefault(c => c.Parent == f && c.DropDownStyle == ComboBoxStyle.DropDown);
                if (fileName != null)
                {
                    fileName.Text = (f.Text == "Save As") ? project : Path.Combine(project, "Bench.proj");
                }
                // Each dialog is closed by the button that matches its title: Save for Save As,
                // Open for Open, and OK for anything else, such as the error box.
                return ModalDialog.Click(f, f.Text == "Save As" ? "Save" : (f.Text == "Open" ? "Open" : "OK"));
            }))
            using (ZenriVio.TestHarness window = new ZenriVio.TestHarness())
            {
                window.Show();
                MenuItem file = window.Menu.MenuItems[0];
                // With no project name yet, saving goes through Save As, and the title then shows
                // the chosen name.
                file.MenuItems.Cast<MenuItem>().Single(m => m.Text == "&Save Project").PerformClick();
                Assert.Equal("Compliance Test Harness - Bench", window.Text);

                string settings = Path.Combine(project, "settings.dat");
                // Overwriting settings.dat makes the project unreadable for the Open that follows.
                File.WriteAllText(settings, "not a project");
                file.MenuItems.Cast<MenuItem>().Single(m => m.Text == "&Open Project...").PerformClick();
                // The last recorded text is the error box shown after the Open dialog, and it
                // carries the full path of Bench.proj.
                Assert.Contains("The project could not be opened:\n" + Path.Combine(project, "Bench.proj"), dialogs.Texts.Last());
                Assert.Equal("Compliance Test Harness", window.Text);
                Assert.Equal(string.Empty, Settings.GetInstance().UserProjectName);
                // The failed open resets the harness to a new, unnamed project and leaves the
                // broken file as it was.
                Assert.Equal("not a project", File.ReadAllText(settings));
                window.Close();
            }
        }

        [Fact]
        public void ConfigTxtIsAppliedAndABadLineIsReported()
        {
            // The fresh folder holds only config.txt, and Program.Start reads it from there.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // The lines cover a comment line, a space separator, a tab with a trailing comment,
            // and a value that is not a boolean.
            File.WriteAllLines(Path.Combine(dir, "config.txt"), new[] {
                "# internal settings",
                "AnalyzeTimeouts true",
                "TraceTestStepFlow\t3   # a trace level",
                "InhibitScreenCapture maybe",
            });
            using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
            {
                // The bad last line raises one dialog, answered OK, and the lines before it stay
                // applied.
                ZenriVio.Program.Start(dir);
                Assert.True(InternalSettingsMgr.I.AnalyzeTimeouts);
                Assert.Equal(3, InternalSettingsMgr.I.TraceTestStepFlow);
                Assert.False(InternalSettingsMgr.I.InhibitScreenCapture);
                // ActiveSettings records each applied setting with its value text, without the
                // trailing comment, and the rejected setting is left out.
                Assert.Contains(InternalSettingsMgr.I.ActiveSettings, p => p.Name == "TraceTestStepFlow" && p.Value == "3");
                Assert.DoesNotContain(InternalSettingsMgr.I.ActiveSettings, p => p.Name == "InhibitScreenCapture");
                string error = Assert.Single(dialogs.Texts);
                // Each recorded text is the caption, then '|', then the message.
                Assert.StartsWith("Error in config.txt|", error);
                Assert.Contains("'maybe' cannot be converted to type 'System.Boolean'", error);
            }
            // InternalSettingsMgr.I is shared by the whole process, so the values this file
            // changed are reset for the tests that follow.
            InternalSettingsMgr.I.ActiveSettings.Clear();
            InternalSettingsMgr.I.AnalyzeTimeouts = false;
            InternalSettingsMgr.I.TraceTestStepFlow = 0;
        }
    }
}
