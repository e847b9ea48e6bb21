using System;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Remote.ContextHelp;

namespace ZenriVio
{
    /// <summary>
    /// The main window of the compliance test program.
    /// </summary>
    public class TestHarness : Form
    {
        private const string APP_TITLE = "Compliance Test Harness";

        private ToolTip mToolTip;
        private readonly MainMenu mMainMenu = new MainMenu();
        private readonly MenuItem mnuShowToolTips = new MenuItem("Show &Tool Tips");
        private readonly MenuItem mnuShowRemoteHints = new MenuItem("Show &Remote Interface Hints");
        private readonly MenuItem mnuRemoteLanguage = new MenuItem("Remote &Language");
        private readonly ToolBar mToolBar = new ToolBar();
        private readonly ToolBarButton tbRun = new ToolBarButton("Run");
        private readonly ToolBarButton tbStop = new ToolBarButton("Stop");
        private readonly TabControl mTabs = new TabControl();
        private readonly TabPage tabRun = new TabPage("Run Tests");
        private readonly Button btnRun = new Button();
        private readonly StatusBar mStatusBar = new StatusBar();

        public TestHarness()
        {
            Text = APP_TITLE;
            ClientSize = new Size(900, 600);
            StartPosition = FormStartPosition.CenterScreen;

            mBuildMenu();

            mToolBar.Appearance = ToolBarAppearance.Flat;
            mToolBar.TextAlign = ToolBarTextAlign.Right;
            mToolBar.Buttons.AddRange(new ToolBarButton[] { tbRun, tbStop });
            mToolBar.ButtonClick += new ToolBarButtonClickEventHandler(mToolBar_ButtonClick);

            btnRun.Text = "Run";
            btnRun.Size = new Size(120, 40);
            btnRun.Location = new Point(20, 20);
            tabRun.Controls.Add(btnRun);
            mTabs.TabPages.Add(tabRun);
            mTabs.Dock = DockStyle.Fill;

            mStatusBar.Text = "Ready";
            Controls.AddRange(new Control[] { mTabs, mToolBar, mStatusBar });

            mRegisterContextHelp();
        }

        private void mBuildMenu()
        {
            MenuItem mnuFile = new MenuItem("&File");
            mnuFile.MenuItems.Add(new MenuItem("E&xit", new EventHandler(mnuExit_Click)));

            MenuItem mnuView = new MenuItem("&View");
            mnuShowToolTips.Checked = ContextHelpMgr.I.ShowToolTips;
            mnuShowToolTips.Click += new EventHandler(mnuShowToolTips_Click);
            mnuShowRemoteHints.Checked = ContextHelpMgr.I.ShowRemoteInterfaceHints;
            mnuShowRemoteHints.Click += new EventHandler(mnuShowRemoteHints_Click);
            foreach (ContextHelpMgr.RemoteLanguage language in Enum.GetValues(typeof(ContextHelpMgr.RemoteLanguage)))
            {
                MenuItem item = new MenuItem(language.ToString(), new EventHandler(mnuRemoteLanguage_Click));
                item.RadioCheck = true;
                item.Checked = (language == ContextHelpMgr.I.ActiveRemoteLanguage);
                mnuRemoteLanguage.MenuItems.Add(item);
            }
            mnuView.MenuItems.AddRange(new MenuItem[] { mnuShowToolTips, mnuShowRemoteHints, mnuRemoteLanguage });

            mMainMenu.MenuItems.AddRange(new MenuItem[] { mnuFile, mnuView });
            Menu = mMainMenu;
        }

        private void mRegisterContextHelp()
        {
            ContextHelpMgr.I.RegisterControlToolTip(this, out mToolTip);
            ContextHelpMgr.I.SetControlContextHelp(this, btnRun, "Run the selected tests.",
                RemoteHintFactory.MakeSimpleSingleMethod("Run"));
            ContextHelpMgr.I.SetToolBarContextHelp(tbRun, "Run the selected tests.",
                RemoteHintFactory.MakeSimpleSingleMethod("Run"));
            ContextHelpMgr.I.SetToolBarContextHelp(tbStop, "Stop the run.",
                RemoteHintFactory.MakeSimpleSingleMethod("Stop"));
        }

        private void mToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            if (ContextHelpMgr.I.HandleToolBarRemoteHint(e.Button))
            {
                return;
            }
        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void mnuShowToolTips_Click(object sender, EventArgs e)
        {
            mnuShowToolTips.Checked = !mnuShowToolTips.Checked;
            ContextHelpMgr.I.ShowToolTips = mnuShowToolTips.Checked;
        }

        private void mnuShowRemoteHints_Click(object sender, EventArgs e)
        {
            mnuShowRemoteHints.Checked = !mnuShowRemoteHints.Checked;
            ContextHelpMgr.I.ShowRemoteInterfaceHints = mnuShowRemoteHints.Checked;
        }

        private void mnuRemoteLanguage_Click(object sender, EventArgs e)
        {
            foreach (MenuItem item in mnuRemoteLanguage.MenuItems)
            {
                item.Checked = (item == sender);
            }
            ContextHelpMgr.I.ActiveRemoteLanguage = (ContextHelpMgr.RemoteLanguage)
                Enum.Parse(typeof(ContextHelpMgr.RemoteLanguage), ((MenuItem)sender).Text);
        }
    }
}
