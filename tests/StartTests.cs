using System.IO;
using System.Linq;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote.ContextHelp;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOpens()
        {
            InternalSettingsMgr.I.NoScope = true;
            TestScope.Start();
            using (ZenriVio.TestHarness window = new ZenriVio.TestHarness())
            {
                window.Show();
                Application.DoEvents();
                Assert.True(window.Visible);
                Assert.Equal(ContextHelpMgr.MAIN_GUI_TYPE_NAME, window.GetType().FullName);
                window.Close();
            }
        }

        [Fact]
        public void ConfigTxtIsAppliedAndABadLineIsReported()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, "config.txt"), new[] {
                "# internal settings",
                "AnalyzeTimeouts true",
                "TraceTestStepFlow\t3   # a trace level",
                "InhibitScreenCapture maybe",
            });
            using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
            {
                ZenriVio.Program.Start(dir);
                Assert.True(InternalSettingsMgr.I.AnalyzeTimeouts);
                Assert.Equal(3, InternalSettingsMgr.I.TraceTestStepFlow);
                Assert.False(InternalSettingsMgr.I.InhibitScreenCapture);
                Assert.Contains(InternalSettingsMgr.I.ActiveSettings, p => p.Name == "TraceTestStepFlow" && p.Value == "3");
                Assert.DoesNotContain(InternalSettingsMgr.I.ActiveSettings, p => p.Name == "InhibitScreenCapture");
                string error = Assert.Single(dialogs.Texts);
                Assert.StartsWith("Error in config.txt|", error);
                Assert.Contains("'maybe' cannot be converted to type 'System.Boolean'", error);
            }
            InternalSettingsMgr.I.ActiveSettings.Clear();
            InternalSettingsMgr.I.AnalyzeTimeouts = false;
            InternalSettingsMgr.I.TraceTestStepFlow = 0;
        }
    }
}
