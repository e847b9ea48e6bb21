using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote.ContextHelp;
using RalroTra;
using TestStepLib;
using TestStepLib.Objects;
using TestStepLib.Steps;

namespace ZenriVio
{
    /// <summary>
    /// The main window of the compliance test program: the application's set-up, the tests to run,
    /// the run, its results and the HTML report.
    /// </summary>
    public class TestHarness : Form, ISelectedTestIdsProvider
    {
        private const string DEVICES_FILE = "devices.xml";
        private const string TEST_LIST_FILE = "tests.xml";
        private const string PROJECT_FILTER = "Projects (*.proj)|*.proj";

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
        private readonly TabPage tabTests = new TabPage("Select Tests");
        private readonly TabPage tabRun = new TabPage("Run Tests");
        private readonly TabPage tabResults = new TabPage("Results");
        private readonly TabPage tabReport = new TabPage("HTML Report");
        private readonly TreeView tvTests = new TreeView();
        private readonly Button btnRun = new Button();
        private readonly Button btnStop = new Button();
        private readonly Label lblRunStatus = new Label();
        private readonly ProgressBar mProgress = new ProgressBar();
        private readonly ListView lvResults = new ListView();
        private readonly WebBrowser mBrowser = new WebBrowser();
        private readonly StatusBar mStatusBar = new StatusBar();
        private readonly RunEngine mEngine;
        private readonly ProjectMgr mProjects;
        private WebReport mWebReport;
        private bool mUpdatingTests;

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

            mBuildTestsTab();
            tvTests.AfterCheck += new TreeViewEventHandler(tvTests_AfterCheckRemote);
            mBuildRunTab();
            mBuildResultsTab();
            mBuildReportTab();
            mTabs.TabPages.AddRange(new TabPage[] { tabTests, tabRun, tabResults, tabReport });
            mTabs.Dock = DockStyle.Fill;

            mStatusBar.Text = "Ready";
            Controls.AddRange(new Control[] { mTabs, mToolBar, mStatusBar });

            ctxShowToolTips.Click += new EventHandler(mnuShowToolTips_Click);
            ctxShowRemoteHints.Click += new EventHandler(mnuShowRemoteHints_Click);
            ContextMenu = new ContextMenu(new MenuItem[] { ctxShowToolTips, ctxShowRemoteHints });
            mUpdateViewChecks();
            mFader = new WindowFader(this, ContextMenu);

            mRegisterContextHelp();

            mEngine = RunEngine.I;
            mSubscribe(true);
            mLoadTestList();
            RunMgr.I.SetSelectedTestIdListProvider(this);
            RunMgr.I.ConfigureProviders();
            RunMgr.I.RunDialog = this;
            Settings.GetInstance().TestHarnessLoaded = true;

            mProjects = new ProjectMgr(mEngine);
            mProjects.New();
            mRestoreTestSelection();
            mRefreshResults();
        }

        /// <summary>The IDs of the tests that are checked.</summary>
        public List<int> GetCheckedTestList()
        {
            List<int> ids = new List<int>();
            foreach (TreeNode node in tvTests.Nodes)
            {
                if (node.Checked)
                {
                    ids.Add((int)node.Tag);
                }
            }
            return ids;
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

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mSubscribe(false);
            }
            base.Dispose(disposing);
        }

        // Joins the window to the run engine's events, or parts it from them.
        private void mSubscribe(bool subscribe)
        {
            if (subscribe)
            {
                mEngine.RunStarted += new EventHandler(mEngine_RunStarted);
                mEngine.RunEnded += new EventHandler<RunEngine.RunEndedEventArgs>(mEngine_RunEnded);
                mEngine.TestStarted += new EventHandler<RunEngine.TestEventArgs>(mEngine_TestStarted);
                mEngine.StatusChanged += new TestStep.StatusHandler(mEngine_StatusChanged);
                mEngine.ProgressChanged += new EventHandler<RunEngine.ProgressEventArgs>(mEngine_ProgressChanged);
                mEngine.ResultsChanged += new EventHandler<RunEngine.ResultsChangedEventArgs>(mEngine_ResultsChanged);
                mEngine.PauseRequested += new EventHandler<RunEngine.PauseEventArgs>(mEngine_PauseRequested);
                mEngine.UserConfirmationNeeded += new EventHandler<RunEngine.ConfirmationEventArgs>(mEngine_UserConfirmationNeeded);
            }
            else
            {
                mEngine.RunStarted -= new EventHandler(mEngine_RunStarted);
                mEngine.RunEnded -= new EventHandler<RunEngine.RunEndedEventArgs>(mEngine_RunEnded);
                mEngine.TestStarted -= new EventHandler<RunEngine.TestEventArgs>(mEngine_TestStarted);
                mEngine.StatusChanged -= new TestStep.StatusHandler(mEngine_StatusChanged);
                mEngine.ProgressChanged -= new EventHandler<RunEngine.ProgressEventArgs>(mEngine_ProgressChanged);
                mEngine.ResultsChanged -= new EventHandler<RunEngine.ResultsChangedEventArgs>(mEngine_ResultsChanged);
                mEngine.PauseRequested -= new EventHandler<RunEngine.PauseEventArgs>(mEngine_PauseRequested);
                mEngine.UserConfirmationNeeded -= new EventHandler<RunEngine.ConfirmationEventArgs>(mEngine_UserConfirmationNeeded);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (mEngine.IsRunning)
            {
                mEngine.Stop();
            }
            base.OnFormClosing(e);
        }

        #region Building the window

        private void mBuildMenu()
        {
            MenuItem mnuFile = new MenuItem("&File");
            mnuFile.MenuItems.AddRange(new MenuItem[] {
                new MenuItem("&New Project", new EventHandler(mnuNewProject_Click)),
                new MenuItem("&Open Project...", new EventHandler(mnuOpenProject_Click)),
                new MenuItem("&Save Project", new EventHandler(mnuSaveProject_Click)),
                new MenuItem("Save Project &As...", new EventHandler(mnuSaveProjectAs_Click)),
                new MenuItem("-"),
                new MenuItem("E&xit", new EventHandler(mnuExit_Click)) });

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

        private void mBuildTestsTab()
        {
            tvTests.CheckBoxes = true;
            tvTests.Dock = DockStyle.Fill;
            tvTests.AfterCheck += new TreeViewEventHandler(tvTests_AfterCheck);
            tabTests.Controls.Add(tvTests);
        }

        private void mBuildRunTab()
        {
            btnRun.Text = "Run";
            btnRun.SetBounds(20, 20, 120, 40);
            btnRun.Click += new EventHandler(btnRun_Click);
            btnStop.Text = "Stop";
            btnStop.SetBounds(150, 20, 120, 40);
            btnStop.Enabled = false;
            btnStop.Click += new EventHandler(btnStop_Click);
            lblRunStatus.SetBounds(20, 70, 800, 40);
            mProgress.SetBounds(20, 115, 400, 20);
            tabRun.Controls.AddRange(new Control[] { btnRun, btnStop, lblRunStatus, mProgress });
        }

        private void mBuildResultsTab()
        {
            lvResults.View = View.Details;
            lvResults.FullRowSelect = true;
            lvResults.Dock = DockStyle.Fill;
            foreach (string column in new string[] { "Test", "ID", "Result", "Actual Value", "Margin", "Trials", "Failed Trials" })
            {
                lvResults.Columns.Add(column, column == "Test" ? 300 : 90);
            }
            tabResults.Controls.Add(lvResults);
        }

        private void mBuildReportTab()
        {
            Panel buttons = new Panel();
            buttons.Dock = DockStyle.Top;
            buttons.Height = 34;
            string[] names = { "Back", "Forward", "Save As..." };
            EventHandler[] handlers = { btnReportBack_Click, btnReportForward_Click, btnReportSaveAs_Click };
            for (int i = 0; i < names.Length; i++)
            {
                Button button = new Button();
                button.Text = names[i];
                button.SetBounds(4 + 95 * i, 4, 90, 26);
                button.Click += handlers[i];
                buttons.Controls.Add(button);
            }
            mBrowser.Dock = DockStyle.Fill;
            tabReport.Controls.AddRange(new Control[] { mBrowser, buttons });
            mWebReport = new WebReport(mBrowser, Evaluator.Instance);
        }

        private void mRegisterContextHelp()
        {
            ContextHelpMgr.I.RegisterControlToolTip(this, out mToolTip);
            ContextHelpMgr.I.SetControlContextHelp(this, btnRun, "Run the selected tests.",
                RemoteHintFactory.MakeSimpleSingleMethod("Run"));
            ContextHelpMgr.I.SetControlContextHelp(this, btnStop, "Stop the run.",
                RemoteHintFactory.MakeSimpleSingleMethod("Stop"));
            ContextHelpMgr.I.SetControlToolTipText(this, tvTests, "Check the tests to run.");
            ContextHelpMgr.I.SetToolBarContextHelp(tbRun, "Run the selected tests.",
                RemoteHintFactory.MakeSimpleSingleMethod("Run"));
            ContextHelpMgr.I.SetToolBarContextHelp(tbStop, "Stop the run.",
                RemoteHintFactory.MakeSimpleSingleMethod("Stop"));
        }

        #endregion

        #region Set-up, configuration, custom menus and the application's event sinks

        #endregion

        #region Tests

        /// <summary>Loads the application's test list from its config folder and lists its tests.</summary>
        private void mLoadTestList()
        {
            if (!File.Exists(Path.Combine(Settings.GetInstance().ConfigDir, TEST_LIST_FILE)))
            {
                return;
            }
            mEngine.TestList = new TestList(TEST_LIST_FILE, Evaluator.Instance);
            tvTests.BeginUpdate();
            tvTests.Nodes.Clear();
            foreach (Test test in mEngine.TestList.Tests)
            {
                if (test.Hidden)
                {
                    continue;
                }
                TreeNode node = new TreeNode(test.Header.TreeName);
                node.Tag = test.Header.ID;
                node.ToolTipText = test.Header.Description;
                if (!test.Available)
                {
                    node.ForeColor = SystemColors.GrayText;
                    node.Text += " (" + test.Header.DisableReason + ")";
                }
                tvTests.Nodes.Add(node);
            }
            tvTests.EndUpdate();
        }

        private void tvTests_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (mUpdatingTests)
            {
                return;
            }
            Test test = mEngine.TestList.GetTest((int)e.Node.Tag);
            if (e.Node.Checked && !test.Available)
            {
                mUpdatingTests = true;
                e.Node.Checked = false;
                mUpdatingTests = false;
                return;
            }
            List<string> ids = GetCheckedTestList().ConvertAll<string>(delegate(int id) { return id.ToString(); });
            Config.GetInstance().SetVariable(Settings.SELECTED_TESTS_SETTING, string.Join(",", ids.ToArray()));
            RunMgr.I.UpdateRunEventAvailability();
        }

        /// <summary>Checks the tests that the project's configuration names.</summary>
        private void mRestoreTestSelection()
        {
            List<string> ids = new List<string>(Config.GetInstance().GetVariable(Settings.SELECTED_TESTS_SETTING).Split(','));
            mUpdatingTests = true;
            foreach (TreeNode node in tvTests.Nodes)
            {
                node.Checked = ids.Contains(node.Tag.ToString());
            }
            mUpdatingTests = false;
        }

        #endregion

        #region Run

        private void mRun()
        {
            if (mEngine.IsRunning)
            {
                return;
            }
            List<int> ids = GetCheckedTestList();
            if (ids.Count == 0)
            {
                UserMsg.Tell("Select at least one test on the 'Select Tests' tab.", "Run", UserMsg.EMsgType.Warning);
                return;
            }
            mEngine.StartRun(ids);
        }

        private void mSetRunning(bool running)
        {
            btnRun.Enabled = tbRun.Enabled = !running;
            btnStop.Enabled = tbStop.Enabled = running;
            tvTests.Enabled = !running;
            mProgress.Value = 0;
        }

        private void mEngine_RunStarted(object sender, EventArgs e)
        {
            mInvoke(delegate { mSetRunning(true); mSetStatus("Running..."); });
        }

        private void mEngine_RunEnded(object sender, RunEngine.RunEndedEventArgs e)
        {
            mInvoke(delegate
            {
                mSetRunning(false);
                lblRunStatus.Text = e.CompletionMessage;
                mSetStatus("Run ended after " + e.CompletedTrials + " run(s). " + e.CompletionMessage.Replace("\n", " "));
                mRefreshResults();
                mShowReport();
            });
        }

        private void mEngine_TestStarted(object sender, RunEngine.TestEventArgs e)
        {
            mInvoke(delegate { mSetStatus("Running " + e.TestName + " (run " + e.TrialNumOneBased + ")"); });
        }

        private void mEngine_StatusChanged(object sender, TestStep.StatusEventArgs e)
        {
            mInvoke(delegate { lblRunStatus.Text = e.title + "\n" + e.status; });
        }

        private void mEngine_ProgressChanged(object sender, RunEngine.ProgressEventArgs e)
        {
            mInvoke(delegate { mProgress.Value = (int)Math.Max(0, Math.Min(100, e.PercentComplete)); });
        }

        private void mEngine_ResultsChanged(object sender, RunEngine.ResultsChangedEventArgs e)
        {
            mInvoke(delegate { mRefreshResults(); });
        }

        // Called on the run thread; UserMsg shows the question on the window's thread.
        private void mEngine_PauseRequested(object sender, RunEngine.PauseEventArgs e)
        {
            e.Continue = UserMsg.Ask(e.Message + "\n\nContinue the run?", "Run Paused",
                MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }

        private void mEngine_UserConfirmationNeeded(object sender, RunEngine.ConfirmationEventArgs e)
        {
            e.Continue = UserMsg.Ask(e.Status + "\n\n" + e.Instructions, e.Title,
                e.AllowNext ? MessageBoxButtons.OKCancel : MessageBoxButtons.RetryCancel, MessageBoxDefaultButton.Button1) != DialogResult.Cancel;
        }

        #endregion

        #region Run settings

        #endregion

        #region Results and report

        private void mRefreshResults()
        {
            List<ReportedTest> tests = new List<ReportedTest>(mEngine.Reporter.ReportedTestsUnsorted);
            tests.Sort(delegate(ReportedTest a, ReportedTest b) { return a.TestDescription.TestID.CompareTo(b.TestDescription.TestID); });
            lvResults.BeginUpdate();
            lvResults.Items.Clear();
            foreach (ReportedTest test in tests)
            {
                CTrialSummary summary = test.TrialSummary;
                if (summary.NumTrials == 0)
                {
                    continue;
                }
                ListViewItem item = new ListViewItem(new string[] {
                    test.TestDescription.TestName, test.TestDescription.TestID.ToString(), summary.Pass ? "Pass" : "Fail",
                    summary.SummaryActualValue, summary.Margin, summary.NumTrials.ToString(), summary.NumFailedTrials.ToString() });
                item.ForeColor = summary.Pass ? Color.DarkGreen : Color.Red;
                lvResults.Items.Add(item);
            }
            lvResults.EndUpdate();
        }

        private void mShowReport()
        {
            if (!tabReport.IsHandleCreated)
            {
                tabReport.CreateControl();
                IntPtr handle = tabReport.Handle;
            }
            mWebReport.SetReport(Settings.GetInstance().GetReportFile());
            mWebReport.View();
        }

        private void btnReportBack_Click(object sender, EventArgs e)
        {
            mWebReport.NavigateBack();
        }

        private void btnReportForward_Click(object sender, EventArgs e)
        {
            mWebReport.NavigateForward();
        }

        // The browser saves the page it shows; where it has no rendering engine (Mono), the report file is copied.
        private void btnReportSaveAs_Click(object sender, EventArgs e)
        {
            try
            {
                mWebReport.SaveAs();
            }
            catch (NotImplementedException)
            {
                using (SaveFileDialog dialog = new SaveFileDialog())
                {
                    dialog.Filter = "HTML (*.html)|*.html";
                    dialog.FileName = Path.GetFileName(Settings.GetInstance().GetReportFile());
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        File.Copy(Settings.GetInstance().GetReportFile(), dialog.FileName, true);
                    }
                }
            }
        }

        #endregion

        #region Limit sets

        #endregion

        #region Test plans

        #endregion

        #region Projects

        private void mAfterProjectChange(string notes)
        {
            Text = Program.APP_NAME + (mProjects.ProjectPathName == null ? string.Empty : " - " + Path.GetFileNameWithoutExtension(mProjects.ProjectPathName));
            mRestoreTestSelection();
            mRefreshResults();
            mShowReport();
            if (!string.IsNullOrEmpty(notes))
            {
                UserMsg.Tell(notes, "Project", UserMsg.EMsgType.Info);
            }
        }

        private void mnuNewProject_Click(object sender, EventArgs e)
        {
            if (mEngine.ResultsExist && UserMsg.Ask("Discard the results of this project?", "New Project",
                    MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }
            mProjects.New();
            mAfterProjectChange(null);
        }

        private void mnuOpenProject_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = PROJECT_FILTER;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    mAfterProjectChange(mProjects.Open(dialog.FileName));
                }
            }
        }

        private void mnuSaveProject_Click(object sender, EventArgs e)
        {
            if (mProjects.ProjectPathName == null)
            {
                mnuSaveProjectAs_Click(sender, e);
                return;
            }
            mProjects.Save();
        }

        private void mnuSaveProjectAs_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = PROJECT_FILTER;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    mProjects.Save(Path.GetDirectoryName(dialog.FileName), Path.GetFileNameWithoutExtension(dialog.FileName));
                    mAfterProjectChange(null);
                }
            }
        }

        #endregion

        #region Remote control

        /// <summary>The user checked or unchecked a test (the remote clients hear of it).</summary>
        internal event EventHandler TestSelectionChanged;

        /// <summary>The .proj file of the project, or an empty string when it has not been saved.</summary>
        internal string ProjectPathName
        {
            get { return mProjects.ProjectPathName; }
        }

        /// <summary>
        /// Checks the tests of the IDs and unchecks the others, as a project's selection is restored;
        /// an ID of no listed test that can run is refused.
        /// </summary>
        internal void CheckTests(int[] ids)
        {
            foreach (int id in ids)
            {
                Test test = (mEngine.TestList == null) ? null : mEngine.TestList.GetTest(id);
                if (test == null || test.Hidden || !test.Available)
                {
                    throw new ArgumentException("Test " + id + " cannot be selected: " +
                        ((test == null || test.Hidden) ? "there is no such test." : test.Header.DisableReason));
                }
            }
            Config.GetInstance().SetVariable(Settings.SELECTED_TESTS_SETTING, string.Join(",", Array.ConvertAll(ids, delegate(int id) { return id.ToString(); })));
            mRestoreTestSelection();
            RunMgr.I.UpdateRunEventAvailability();
        }

        /// <summary>File, New Project, without asking.</summary>
        internal void NewProject()
        {
            mProjects.New();
            mAfterProjectChange(null);
        }

        /// <summary>File, Open Project of the .proj file.</summary>
        internal void OpenProject(string projectPathName)
        {
            mAfterProjectChange(mProjects.Open(projectPathName));
        }

        /// <summary>File, Save Project As baseDirectory\name\name.proj, or Save Project when name is null; returns the .proj file.</summary>
        internal string SaveProject(string baseDirectory, string name)
        {
            string projectFile = (name == null) ? mProjects.Save() : mProjects.Save(baseDirectory, name);
            mAfterProjectChange(null);
            return projectFile;
        }

        private void tvTests_AfterCheckRemote(object sender, TreeViewEventArgs e)
        {
            if (!mUpdatingTests && TestSelectionChanged != null)
            {
                TestSelectionChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Instrument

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

        #endregion

        private void mSetStatus(string status)
        {
            mInvoke(delegate { mStatusBar.Text = status; });
        }

        // Runs an update on the window's thread.
        private void mInvoke(MethodInvoker update)
        {
            if (InvokeRequired)
            {
                BeginInvoke(update);
            }
            else
            {
                update();
            }
        }

        private void mToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            if (ContextHelpMgr.I.HandleToolBarRemoteHint(e.Button))
            {
                return;
            }
            if (e.Button == tbRun)
            {
                mRun();
            }
            else if (e.Button == tbStop)
            {
                mEngine.Stop();
            }
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            mRun();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            mEngine.Stop();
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
