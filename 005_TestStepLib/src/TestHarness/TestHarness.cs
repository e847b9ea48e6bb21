using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote.ContextHelp;
using RalroTra;
using TestStepLib;

namespace ZenriVio
{
    /// <summary>
    /// The main window of the compliance test program.
    /// </summary>
    public class TestHarness : Form
    {
        private const string DEVICES_FILE = "devices.xml";

        private ToolTip mToolTip;
        private readonly MainMenu mMainMenu = new MainMenu();
        private readonly MenuItem mnuShowToolTips = new MenuItem("Show &Tool Tips");
        private readonly MenuItem mnuShowRemoteHints = new MenuItem("Show &Remote Interface Hints");
        private readonly MenuItem mnuRemoteLanguage = new MenuItem("Remote &Language");
        private readonly MenuItem ctxShowToolTips = new MenuItem("Show &Tool Tips");
        private readonly MenuItem ctxShowRemoteHints = new MenuItem("Show &Remote Interface Hints");
        private readonly WindowFader mFader;
        private readonly ToolBar mToolBar = new ToolBar();
        private readonly ToolBarButton tbRun = new ToolBarButton("Run");
        private readonly ToolBarButton tbStop = new ToolBarButton("Stop");
        private readonly TabControl mTabs = new TabControl();
        private readonly TabPage tabRun = new TabPage("Run Tests");
        private readonly Button btnRun = new Button();
        private readonly StatusBar mStatusBar = new StatusBar();

        public TestHarness()
        {
            Text = Program.APP_NAME;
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

            ctxShowToolTips.Click += new EventHandler(mnuShowToolTips_Click);
            ctxShowRemoteHints.Click += new EventHandler(mnuShowRemoteHints_Click);
            ContextMenu = new ContextMenu(new MenuItem[] { ctxShowToolTips, ctxShowRemoteHints });
            mUpdateViewChecks();
            mFader = new WindowFader(this, ContextMenu);

            mRegisterContextHelp();
        }

        /// <summary>
        /// Once the window shows: reports the active internal settings and connects to the instrument.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            UserMsg.ReportInternalSettings();
            if (!InternalSettingsMgr.I.NoScope)
            {
                new Thread(new ThreadStart(mConnectInstrument)).Start();
            }
        }

        /// <summary>
        /// Connects to the instrument named in devices.xml; an address where nothing answers gives an error message.
        /// </summary>
        private void mConnectInstrument()
        {
            string status;
            try
            {
                SiclDevices.ReadFromFile(DEVICES_FILE);
                status = "Connected to " + IOManager.I.Scope.Query("*IDN?").Trim();
            }
            catch (Exception ex)
            {
                status = "Not connected";
                UserMsg.Tell("Unable to connect to the instrument.\n\n" + ex.Message, "Connection Error", UserMsg.EMsgType.Error);
            }
            mSetStatus(status);
        }

        private void mSetStatus(string status)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(mSetStatus), status);
                return;
            }
            mStatusBar.Text = status;
        }

        private void mBuildMenu()
        {
            MenuItem mnuFile = new MenuItem("&File");
            mnuFile.MenuItems.Add(new MenuItem("E&xit", new EventHandler(mnuExit_Click)));

            MenuItem mnuInstrument = new MenuItem("&Instrument");
            mnuInstrument.MenuItems.Add(new MenuItem("&Connect...", new EventHandler(mnuConnect_Click)));

            MenuItem mnuView = new MenuItem("&View");
            mnuShowToolTips.Click += new EventHandler(mnuShowToolTips_Click);
            mnuShowRemoteHints.Click += new EventHandler(mnuShowRemoteHints_Click);
            foreach (ContextHelpMgr.RemoteLanguage language in Enum.GetValues(typeof(ContextHelpMgr.RemoteLanguage)))
            {
                MenuItem item = new MenuItem(language.ToString(), new EventHandler(mnuRemoteLanguage_Click));
                item.RadioCheck = true;
                item.Checked = (language == ContextHelpMgr.I.ActiveRemoteLanguage);
                mnuRemoteLanguage.MenuItems.Add(item);
            }
            mnuView.MenuItems.AddRange(new MenuItem[] { mnuShowToolTips, mnuShowRemoteHints, mnuRemoteLanguage,
                new MenuItem("-"), new MenuItem("&Message Log", new EventHandler(mnuMessageLog_Click)) });

            mMainMenu.MenuItems.AddRange(new MenuItem[] { mnuFile, mnuInstrument, mnuView });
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

        /// <summary>Connects the scope to one of the instruments found through VISA.</summary>
        private void mnuConnect_Click(object sender, EventArgs e)
        {
            try
            {
                string address = IOManager.I.ChooseExternalDevice();
                if (address != null)
                {
                    mSetStatus("Connected to " + IOManager.I.GetConnection(null, address).Query("*IDN?").Trim());
                }
            }
            catch (Exception ex)
            {
                UserMsg.Tell("Unable to connect to the instrument.\n\n" + ex.Message, "Connection Error", UserMsg.EMsgType.Error);
            }
        }

        private void mnuMessageLog_Click(object sender, EventArgs e)
        {
            UserMsg.ShowLog();
        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void mnuShowToolTips_Click(object sender, EventArgs e)
        {
            ContextHelpMgr.I.ShowToolTips = !ContextHelpMgr.I.ShowToolTips;
            mUpdateViewChecks();
        }

        private void mnuShowRemoteHints_Click(object sender, EventArgs e)
        {
            ContextHelpMgr.I.ShowRemoteInterfaceHints = !ContextHelpMgr.I.ShowRemoteInterfaceHints;
            mUpdateViewChecks();
        }

        private void mUpdateViewChecks()
        {
            mnuShowToolTips.Checked = ctxShowToolTips.Checked = ContextHelpMgr.I.ShowToolTips;
            mnuShowRemoteHints.Checked = ctxShowRemoteHints.Checked = ContextHelpMgr.I.ShowRemoteInterfaceHints;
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
