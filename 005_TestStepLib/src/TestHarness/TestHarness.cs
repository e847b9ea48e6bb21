/*
 * Builds and drives the main window. The constructor sets up the tabs, menus and toolbar, then
 * loads the test list from the config folder. After that it sets up the limit sets, the
 * application's optional set-up and configuration tabs, the test plans and the run settings, and
 * starts a new project. Run and stop go through the one RunEngine instance, and every engine
 * handler passes through mInvoke before it touches a control. The checked top-level tree nodes are
 * the shared selection; they are stored as comma-joined IDs in the configuration, and runs,
 * projects and remote calls read and restore that list. The application's event sinks are called
 * through mCallAppEventSinks and only start once the window has shown; a sink that throws at a run
 * or trial stops it. Each project action ends in mAfterProjectChange, which refreshes the title,
 * selection, results, report and test-plan summary.
 */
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
using TestStepLib.TestPlan;

namespace ZenriVio
{
    /// <summary>
    /// The main window of the compliance test program: the application's set-up, the tests to run,
    /// the run, its results and the HTML report.
    /// </summary>
    public class TestHarness : Form, ISelectedTestIdsProvider, TestStepLib.Customizations.IFrameworkExtension
    {
        /// <summary>
        /// Each file name is handed to a library as it stands: devices.xml to
        /// SiclDevices.ReadFromFile, and tests.xml to TestList once mLoadTestList has found it in
        /// the config folder.
        /// </summary>
        private const string DEVICES_FILE = "devices.xml";
        private const string TEST_LIST_FILE = "tests.xml";
        /// <summary>
        /// The Open and Save As project dialogs share this filter, so only .proj files are offered.
        /// </summary>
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
        /// <summary>
        /// The single run engine (RunEngine.I) whose events this window follows. It is set in the
        /// constructor before any subscription, because mSubscribe and the run-settings handlers
        /// dereference it.
        /// </summary>
        private readonly RunEngine mEngine;
        /// <summary>
        /// Created after the engine and the application's tabs. It starts a new project at once,
        /// before the application's sinks subscribe to its events in mApp_Shown.
        /// </summary>
        private readonly ProjectMgr mProjects;
        private WebReport mWebReport;
        /// <summary>
        /// True while the window changes check marks itself. While it is set, the AfterCheck
        /// handlers neither store the selection nor tell remote clients.
        /// </summary>
        private bool mUpdatingTests;

        public TestHarness()
        {
            Text = Program.APP_NAME;
            ClientSize = new Size(900, 600);
            StartPosition = FormStartPosition.CenterScreen;

            // The menu is built first. mBuildLimitSetsMenu wires mnuEditLimitSet here, and later
            // AppCustomizations.Install merges custom menus into mMainMenu through
            // IFrameworkExtension.MainMenu.
            mBuildMenu();

            mToolBar.Appearance = ToolBarAppearance.Flat;
            mToolBar.TextAlign = ToolBarTextAlign.Right;
            mToolBar.Buttons.AddRange(new ToolBarButton[] { tbRun, tbStop });
            mToolBar.ButtonClick += new ToolBarButtonClickEventHandler(mToolBar_ButtonClick);

            mBuildTestsTab();
            // This handler is added after the one from mBuildTestsTab, so remote clients hear of a
            // change only after the selection has been stored in the configuration.
            tvTests.AfterCheck += new TreeViewEventHandler(tvTests_AfterCheckRemote);
            mBuildRunTab();
            mBuildResultsTab();
            mBuildReportTab();
            mTabs.TabPages.AddRange(new TabPage[] { tabTests, tabRun, tabResults, tabReport });
            mTabs.Dock = DockStyle.Fill;

            mStatusBar.Text = "Ready";
            // Docking is laid out from the last control in the collection backwards: the status
            // bar takes the bottom, the toolbar the top, and the tabs fill what remains.
            Controls.AddRange(new Control[] { mTabs, mToolBar, mStatusBar });

            ctxShowToolTips.Click += new EventHandler(mnuShowToolTips_Click);
            ctxShowRemoteHints.Click += new EventHandler(mnuShowRemoteHints_Click);
            ContextMenu = new ContextMenu(new MenuItem[] { ctxShowToolTips, ctxShowRemoteHints });
            mUpdateViewChecks();
            mFader = new WindowFader(this, ContextMenu);

            mRegisterContextHelp();

            // The application's set-up tab decides whether test plans are offered before the run engine is made.
            if (CustomTypes.CustomDeviceDescriptionType != null)
            {
                // Activator needs a public parameterless constructor on the set-up type, and the
                // cast requires the type to derive from CustomDeviceDescription.
                mSetUp = (CustomDeviceDescription)Activator.CreateInstance(CustomTypes.CustomDeviceDescriptionType);
            }
            // Test plans are offered only when a set-up tab exists and lists at least one
            // test-plan setting. The flag is set here because mInitializeTestPlans reads it
            // further down.
            TestPlanMgr.I.CapabilityEnabled = mSetUp != null && new List<PermutationTerm>(mSetUp.TestPlanSettings).Count > 0;
            mEngine = RunEngine.I;
            mSubscribe(true);
            // The following steps depend on this order. The test list must be loaded before the
            // limit sets take it as their test-info provider, before the set-up tab receives it in
            // mBuildApplication, and before the test plans read its tests.
            mLoadTestList();
            mInitLimitSets();
            mBuildApplication();
            mInitializeTestPlans(mSetUp);
            // RunMgr learns where the selected IDs come from and which window shows its dialogs
            // before mBuildRunSettings reads and shows its settings.
            RunMgr.I.SetSelectedTestIdListProvider(this);
            RunMgr.I.ConfigureProviders();
            RunMgr.I.RunDialog = this;
            mBuildRunSettings();
            Settings.GetInstance().TestHarnessLoaded = true;

            mProjects = new ProjectMgr(mEngine);
            mProjects.New();
            // The new project's stored selection is applied to the tree without raising selection
            // events. The results list is then filled from whatever the reporter already holds.
            mRestoreTestSelection();
            mRefreshResults();
        }

        /// <summary>The IDs of the tests that are checked.</summary>
        public List<int> GetCheckedTestList()
        {
            // Only top-level nodes are walked, in tree order, and each node's Tag is the test ID
            // set in mLoadTestList. Nodes removed by the set-up filter are not in the tree, so a
            // filtered-out node is never returned even if it is still checked.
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
            // base.OnShown raises Shown, so mApp_Shown has already run and set mAppStarted before
            // the check below reads it.
            base.OnShown(e);
            UserMsg.ReportInternalSettings();
            if (!InternalSettingsMgr.I.NoScope && mAppStarted)
            {
                // The connection runs on a background thread so the window keeps responding while
                // the instrument answers, and the thread does not keep the process alive once the
                // window closes. It is skipped when the internal settings say there is no scope or
                // when the application's start failed.
                Thread connect = new Thread(new ThreadStart(mConnectInstrument));
                connect.IsBackground = true;
                connect.Start();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Parts from the engine's events so the singleton engine no longer calls into a
                // disposed window.
                mSubscribe(false);
                // Only the window that registered itself in mInitializeTestPlans clears
                // TestPlanMgr's hold on it and unhooks its status handler.
                if (TestPlanMgr.I.MainWindow == this)
                {
                    TestPlanMgr.I.ReplacingCustomDeviceDescription();
                    TestPlanMgr.I.TestPlanChanged -= new EventHandler(mShowTestPlanStatus);
                    TestPlanMgr.I.MainWindow = null;
                }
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
                // Removing a freshly made delegate works because delegates compare equal when
                // their target and method match.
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
            // A run that is still going is told to stop before the close goes ahead.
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
            // Adds one radio item per RemoteLanguage value, with the enum name as its text.
            // mnuRemoteLanguage_Click parses that text back, so the item text must stay the bare
            // name.
            foreach (ContextHelpMgr.RemoteLanguage language in Enum.GetValues(typeof(ContextHelpMgr.RemoteLanguage)))
            {
                MenuItem item = new MenuItem(language.ToString(), new EventHandler(mnuRemoteLanguage_Click));
                item.RadioCheck = true;
                item.Checked = (language == ContextHelpMgr.I.ActiveRemoteLanguage);
                mnuRemoteLanguage.MenuItems.Add(item);
            }
            mnuView.MenuItems.AddRange(new MenuItem[] { mnuShowToolTips, mnuShowRemoteHints, mnuRemoteLanguage,
                new MenuItem("-"), new MenuItem("&Message Log", new EventHandler(mnuMessageLog_Click)) });

            // The Limit Sets menu sits between Instrument and View.
            mMainMenu.MenuItems.AddRange(new MenuItem[] { mnuFile, mnuInstrument, mBuildLimitSetsMenu(), mnuView });
            Menu = mMainMenu;
        }

        private void mBuildTestsTab()
        {
            tvTests.CheckBoxes = true;
            tvTests.Dock = DockStyle.Fill;
            // Added before tvTests_AfterCheckRemote, so this handler runs first on each check
            // change.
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
            // Stop starts disabled on both the button and the toolbar; mSetRunning keeps both
            // pairs in step from here on.
            btnStop.Enabled = tbStop.Enabled = false;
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
                // The Test column is 300 pixels wide and every other column 90.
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
            // Names and handlers are paired by index. Button i sits at x = 4 + 95·i, so the three
            // buttons start at 4, 99 and 194, each 90 wide with 5 pixels between them.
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
            // The browser is added before the button panel, so the panel docks at the top first
            // and the browser fills the rest.
            tabReport.Controls.AddRange(new Control[] { mBrowser, buttons });
            // Made once here; mShowReport and the three report buttons all use this instance.
            mWebReport = new WebReport(mBrowser, Evaluator.Instance);
        }

        private void mRegisterContextHelp()
        {
            // Registers the window with ContextHelpMgr, which hands back the tool tip to keep. The
            // calls below attach help text and remote-method hints to the window's controls and
            // toolbar buttons. Run and Stop get the same text and hint on the button and on the
            // toolbar.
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

        private const string USER_CONFIG_FILE = "userconfig.xml";
        private readonly TabPage tabConfig = new TabPage("Configuration");
        /// <summary>
        /// Made in the constructor when CustomTypes names a set-up type, otherwise null; every
        /// later use checks for null.
        /// </summary>
        private CustomDeviceDescription mSetUp;
        /// <summary>
        /// Stays null unless userconfig.xml exists in the config folder; every use checks for it.
        /// </summary>
        private UserConfigs mUserConfigs;
        /// <summary>
        /// Snapshot of every listed test node, taken at the first filter change, so a later filter
        /// can bring back nodes that an earlier one removed.
        /// </summary>
        private List<TreeNode> mAllTestNodes;
        /// <summary>
        /// True from a successful start in mApp_Shown until FormClosed. It gates the instrument
        /// connection in OnShown and the sinks' OnAppExit on close.
        /// </summary>
        private bool mAppStarted;
        /// <summary>
        /// The trial number for which the sinks last heard OnStartingTrial; it is reset at each run
        /// start.
        /// </summary>
        private int mSinkTrialNum;

        /// <summary>The main menu, into which the custom menus of customMenus.xml are merged.</summary>
        System.Windows.Forms.Menu TestStepLib.Customizations.IFrameworkExtension.MainMenu
        {
            // AppCustomizations.Install merges into this same object, which is also set as the
            // form's Menu.
            get { return mMainMenu; }
        }

        /// <summary>
        /// Joins the application to the window: its name, limit sets and tests are made known; its set-up tab
        /// (the plug-in's CustomDeviceDescription), the configuration tab of userconfig.xml and the custom menus
        /// of customMenus.xml are added. Its event sinks start once the window shows.
        /// </summary>
        private void mBuildApplication()
        {
            Settings settings = Settings.GetInstance();
            Type setUpType = CustomTypes.CustomDeviceDescriptionType;
            // The configuration tab exists only when userconfig.xml is present. Its settings are
            // validated against the shared evaluator before their controls are built.
            if (File.Exists(Path.Combine(settings.ConfigDir, USER_CONFIG_FILE)))
            {
                mUserConfigs = (UserConfigs)Utils.GetObjectFromFile(typeof(UserConfigs), settings.ConfigDir, USER_CONFIG_FILE);
                mUserConfigs.SetEvaluator(Evaluator.Instance);
                mUserConfigs.Validate();
                mBuildConfigTab();
                // Inserted at 0 before the set-up tab, which is then also inserted at 0. With both
                // present the order is set-up, Configuration, Select Tests, Run Tests, Results,
                // HTML Report.
                mTabs.TabPages.Insert(0, tabConfig);
            }
            if (setUpType != null)
            {
                // setUpType is non-null exactly when the constructor made mSetUp. The set-up gets
                // the evaluator, the configuration (null if absent), the test list and the
                // reporter. Only then is its filter event joined and its tab named from the type's
                // ATEApplicationAttribute.
                mSetUp.SetObjects(Evaluator.Instance, mUserConfigs, mEngine.TestList, mEngine.Reporter);
                mSetUp.TestFilterChanged += new CustomDeviceDescription.TestFilterEventHandler(mSetUp_TestFilterChanged);
                TabPage tabSetUp = new TabPage(mApplicationAttribute(setUpType).TabName);
                tabSetUp.AutoScroll = true;
                tabSetUp.Controls.Add(mSetUp);
                mTabs.TabPages.Insert(0, tabSetUp);
            }
            // Shows the first tab, which is the set-up or configuration tab when either exists.
            mTabs.SelectedIndex = 0;

            TestStepLib.Customizations.AppCustomizations.Load();
            // Install receives this window as IFrameworkExtension and merges the loaded custom
            // menus into mMainMenu.
            TestStepLib.Customizations.AppCustomizations.Install(this);

            // The sinks start from Shown, once the set-up tab has been built and the window is on
            // screen.
            Shown += new EventHandler(mApp_Shown);
            FormClosed += new FormClosedEventHandler(mApp_FormClosed);
        }

        private static ATEApplicationAttribute mApplicationAttribute(Type setUpType)
        {
            // Returns null when the type lacks the attribute, and mBuildApplication reads TabName
            // from the result directly, so a set-up type must carry ATEApplicationAttribute.
            return (ATEApplicationAttribute)Attribute.GetCustomAttribute(setUpType, typeof(ATEApplicationAttribute));
        }

        /// <summary>One drop-down list per setting of userconfig.xml, each with its label.</summary>
        private void mBuildConfigTab()
        {
            tabConfig.AutoScroll = true;
            // Each row sits 30 pixels below the last, starting at 12: rows at 12, 42, 72 and so
            // on, with the label at x 12 and the combo at x 270.
            int top = 12;
            foreach (OneOfNCombo combo in mUserConfigs.Configs)
            {
                Label label = new Label();
                label.Text = combo.RemoteLabel;
                label.SetBounds(12, top + 3, 250, 20);
                combo.SetBounds(270, top, 250, 21);
                combo.ValidatingControl += new ValidatingControlEventHandler(mConfig_ValidatingControl);
                combo.ControlChanging += new EventHandler(mConfig_ControlChanging);
                combo.DropDown += new EventHandler(mConfig_DropDown);
                // The combo takes its persisted value only after its three events have been joined
                // to the sinks.
                combo.SyncWithPersistedValue(true);
                tabConfig.Controls.AddRange(new Control[] { label, combo });
                top += 30;
            }
        }

        private void mConfig_ValidatingControl(object sender, ValidatingControlEventArgs e)
        {
            // Each combo event goes to every sink with the combo as its argument. A sink that
            // throws is logged, and the remaining sinks are skipped.
            mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnValidatingControl((OneOfNCombo)sender, e.Info); });
        }

        private void mConfig_ControlChanging(object sender, EventArgs e)
        {
            mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnControlChanging((OneOfNCombo)sender); });
        }

        private void mConfig_DropDown(object sender, EventArgs e)
        {
            mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnControlPoppingUp((OneOfNCombo)sender); });
        }

        /// <summary>The tests that the set-up tab's filter allows are listed, in the order of the test list.</summary>
        private void mSetUp_TestFilterChanged(object sender, CustomDeviceDescription.TestFilterEventArgs e)
        {
            // On the first call only, the tree as loaded becomes the full node list.
            if (mAllTestNodes == null)
            {
                mAllTestNodes = new List<TreeNode>();
                foreach (TreeNode node in tvTests.Nodes)
                {
                    mAllTestNodes.Add(node);
                }
            }
            tvTests.BeginUpdate();
            foreach (TreeNode node in mAllTestNodes)
            {
                // Every node is taken out and only allowed ones are re-added in snapshot order, so
                // the tree keeps the test list's order whatever filter came before.
                node.Remove();
            }
            List<int> ids = new List<int>();
            foreach (TreeNode node in mAllTestNodes)
            {
                Test test = mEngine.TestList.GetTest((int)node.Tag);
                // A test is filtered only when the filter is applied, exists and lacks its ID. For
                // example, AllowedTests {1, 3} with nodes 1, 2 and 3 lists 1 and 3 and marks test
                // 2 Filtered; a later event with ApplyFilter false brings 2 back.
                test.Filtered = e.ApplyFilter && e.Filter != null && Array.IndexOf(e.Filter.AllowedTests, test.Header.ID) < 0;
                if (!test.Filtered)
                {
                    tvTests.Nodes.Add(node);
                    ids.Add(test.Header.ID);
                }
            }
            tvTests.EndUpdate();
            // TestPlanMgr's available IDs follow the filter only after mInitializeTestPlans has
            // set SetUpGui.
            if (TestPlanMgr.I.SetUpGui != null)
            {
                TestPlanMgr.I.AvailableTestIds = ids;
            }
        }

        // The application starts once the window shows (the set-up tab has loaded): its sinks hear
        // OnNeedUserDefinedAppInfo, then OnAppStartup. A sink that throws (having told the user why) ends the
        // start: the sinks hear OnAppExit and the window closes. Otherwise they hear OnAppStarted, and from now
        // on of runs, trials and projects.
        private void mApp_Shown(object sender, EventArgs e)
        {
            // The || short-circuits, so when OnNeedUserDefinedAppInfo fails, OnAppStartup is never
            // called.
            if (mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnNeedUserDefinedAppInfo(); }) != null ||
                mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnAppStartup(); }) != null)
            {
                mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnAppExit(); });
                // Close is posted rather than called, so it runs after this Shown handler returns.
                // mAppStarted stays false, so mApp_FormClosed won't call OnAppExit a second time.
                BeginInvoke(new MethodInvoker(Close));
                return;
            }
            mAppStarted = true;
            // The sinks hear of runs and projects only from here on; the project created in the
            // constructor came before these subscriptions.
            mEngine.RunStarted += new EventHandler(mApp_RunStarted);
            mEngine.TestStarted += new EventHandler<RunEngine.TestEventArgs>(mApp_TestStarted);
            mEngine.RunEnded += new EventHandler<RunEngine.RunEndedEventArgs>(mApp_RunEnded);
            mProjects.NewProjectCreated += new EventHandler(mApp_NewProjectCreated);
            mProjects.ProjectLoaded += new EventHandler(mApp_ProjectLoaded);
            mProjects.SavingProject += new EventHandler(mApp_SavingProject);
            mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnAppStarted(); });
            mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnAppShown(true); });
        }

        private void mApp_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Nothing to undo when the start failed or never happened.
            if (!mAppStarted)
            {
                return;
            }
            mAppStarted = false;
            mEngine.RunStarted -= new EventHandler(mApp_RunStarted);
            mEngine.TestStarted -= new EventHandler<RunEngine.TestEventArgs>(mApp_TestStarted);
            mEngine.RunEnded -= new EventHandler<RunEngine.RunEndedEventArgs>(mApp_RunEnded);
            mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnAppExit(); });
        }

        // On the run thread: the set-up tab's settings join the report header, the sinks hear OnStartingRun.
        private void mApp_RunStarted(object sender, EventArgs e)
        {
            // Reset so that the first test of the run, whose trial number differs from it, starts
            // a trial for the sinks.
            mSinkTrialNum = -1;
            if (mSetUp != null)
            {
                MethodInvoker addHeader = delegate
                {
                    foreach (ReportHeader.ReportHeaderGroup group in mSetUp.GetReportHeaderGroups())
                    {
                        foreach (ReportHeader.ReportHeaderItem item in group.ReportHeaderItems)
                        {
                            // An empty slot in a group adds no header line.
                            if (item != null)
                            {
                                mEngine.Reporter.ReportHeader.AddHeader(group.GroupName, item.Name, item.Value);
                            }
                        }
                    }
                };
                if (InvokeRequired)
                {
                    // Invoke waits: the run thread is held until the groups are added on the
                    // window's thread, so they are in the report header before the sinks hear
                    // OnStartingRun.
                    Invoke(addHeader);
                }
                else
                {
                    addHeader();
                }
            }
            // A sink that throws here cancels the run through mStopRunIfRefused.
            mStopRunIfRefused(mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnStartingRun(); }));
        }

        // The first test of a trial starts the trial (OnStartingTrial), then each test (OnStartingTest).
        private void mApp_TestStarted(object sender, RunEngine.TestEventArgs e)
        {
            Exception refused = null;
            // Example: if the first two tests share a trial number and the third has another, the
            // sinks hear OnStartingTrial before the first and third tests and OnStartingTest
            // before all three.
            if (mEngine.CurrentTrialNum != mSinkTrialNum)
            {
                mSinkTrialNum = mEngine.CurrentTrialNum;
                refused = mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnStartingTrial(); });
            }
            // A refused trial skips OnStartingTest, and either refusal stops the run.
            if (refused == null)
            {
                refused = mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnStartingTest(); });
            }
            mStopRunIfRefused(refused);
        }

        private void mApp_RunEnded(object sender, RunEngine.RunEndedEventArgs e)
        {
            mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnRunEnded(); });
        }

        // A sink that throws at a run or trial cancels the run; its message says why.
        private void mStopRunIfRefused(Exception refused)
        {
            if (refused != null)
            {
                UserMsg.Tell(refused.Message.Trim(), "Run Cancelled", UserMsg.EMsgType.Error);
                mEngine.Stop();
            }
        }

        // The set-up and configuration tabs go back to their defaults.
        private void mApp_NewProjectCreated(object sender, EventArgs e)
        {
            if (mSetUp != null)
            {
                // Values are cleared before the controls reread the settings, so the tab shows its
                // defaults. Each configuration combo is cleared likewise before the sinks hear of
                // the new project.
                mSetUp.ClearAllValues();
                mSetUp.RefreshControlsFromSettings(false);
            }
            if (mUserConfigs != null)
            {
                foreach (OneOfNCombo combo in mUserConfigs.Configs)
                {
                    combo.ClearSetting();
                }
            }
            mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnNewProjectCreated(); });
        }

        // The set-up and configuration tabs show the project's settings.
        private void mApp_ProjectLoaded(object sender, EventArgs e)
        {
            if (mSetUp != null)
            {
                // LoadingProject is true only while the controls are refreshed from the loaded
                // project's settings.
                mSetUp.LoadingProject = true;
                mSetUp.RefreshControlsFromSettings(false);
                mSetUp.LoadingProject = false;
            }
            if (mUserConfigs != null)
            {
                foreach (OneOfNCombo combo in mUserConfigs.Configs)
                {
                    combo.SyncWithPersistedValue(false);
                }
            }
            mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnProjectLoaded(); });
        }

        // A choice not yet committed is committed, and the set-up tab's settings stored, before the project's settings are saved.
        private void mApp_SavingProject(object sender, EventArgs e)
        {
            if (mUserConfigs != null)
            {
                // The same call a toolbar click makes in mToolBar_ButtonClick.
                mUserConfigs.OnToolBarButtonClicked();
            }
            if (mSetUp != null)
            {
                mSetUp.SaveAllSettings();
            }
            mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnSavingProject(); });
        }

        /// <summary>
        /// Calls each of the application's event sinks; returns the exception of a sink that threw (it is logged,
        /// and the sinks after it are not called), or null.
        /// </summary>
        private static Exception mCallAppEventSinks(Action<AppEventSink> call)
        {
            // Read at each call; when it is null, no sink is called and null is returned.
            AppEventSink[] sinks = CustomTypes.AppEventSinks;
            try
            {
                if (sinks != null)
                {
                    foreach (AppEventSink sink in sinks)
                    {
                        call(sink);
                    }
                }
            }
            catch (Exception e)
            {
                AppDebug.LogException(e, "Application event", e.Message);
                return e;
            }
            return null;
        }

        #endregion

        #region Tests

        /// <summary>Loads the application's test list from its config folder and lists its tests.</summary>
        private void mLoadTestList()
        {
            // The file is looked for in the config folder. Without it the engine keeps whatever
            // test list it had, and the tree stays as built.
            string file = Path.Combine(Settings.GetInstance().ConfigDir, TEST_LIST_FILE);
            if (!File.Exists(file))
            {
                return;
            }
            try
            {
                // Only InvalidOperationException is caught; its inner message is added when there
                // is one, and any other exception reaches the constructor.
                mEngine.TestList = new TestList(TEST_LIST_FILE, Evaluator.Instance);
            }
            catch (InvalidOperationException ex)
            {
                UserMsg.Tell("The test list failed to load:\n" + file + "\n\nReason: " + ex.Message +
                             (ex.InnerException == null ? string.Empty : "\n" + ex.InnerException.Message), UserMsg.EMsgType.Error);
                return;
            }
            tvTests.BeginUpdate();
            tvTests.Nodes.Clear();
            foreach (Test test in mEngine.TestList.Tests)
            {
                // Hidden tests get no node, so they can't be checked, filtered in the tree or
                // restored. Unavailable tests are listed in grey with their reason appended, but
                // tvTests_AfterCheck refuses a check on them.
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
            // A check on an unavailable test is undone under mUpdatingTests, so the nested
            // AfterCheck raised by the uncheck stores nothing.
            if (e.Node.Checked && !test.Available)
            {
                mUpdatingTests = true;
                e.Node.Checked = false;
                mUpdatingTests = false;
                return;
            }
            // The selection is stored as comma-joined IDs; for example, checked tests 3 and 7 give
            // "3,7". mRestoreTestSelection reads the same setting back.
            List<string> ids = GetCheckedTestList().ConvertAll<string>(delegate(int id) { return id.ToString(); });
            Config.GetInstance().SetVariable(Settings.SELECTED_TESTS_SETTING, string.Join(",", ids.ToArray()));
            // RunMgr rechecks which run events can be chosen for the new selection.
            RunMgr.I.UpdateRunEventAvailability();
        }

        /// <summary>Checks the tests that the project's configuration names.</summary>
        private void mRestoreTestSelection()
        {
            // Each node is checked exactly when the text of its ID is in the stored list. With
            // "3,7" stored, nodes 3 and 7 are checked and all others unchecked.
            List<string> ids = new List<string>(Config.GetInstance().GetVariable(Settings.SELECTED_TESTS_SETTING).Split(','));
            // mUpdatingTests keeps both AfterCheck handlers quiet, so restoring neither rewrites
            // the setting nor notifies remote clients.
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
            // Pressing Run while a run is going does nothing.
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
            // The IDs go to the engine in tree order; the engine then raises RunStarted and the
            // other events handled below.
            mEngine.StartRun(ids);
        }

        private void mSetRunning(bool running)
        {
            // Run and Stop swap states, and the tree is locked so the selection can't change
            // during a run.
            btnRun.Enabled = tbRun.Enabled = !running;
            btnStop.Enabled = tbStop.Enabled = running;
            tvTests.Enabled = !running;
            mProgress.Value = 0;
        }

        private void mEngine_RunStarted(object sender, EventArgs e)
        {
            // Each engine handler goes through mInvoke, so controls are only touched on the
            // window's thread whichever thread raised the event.
            mInvoke(delegate { mSetRunning(true); mSetStatus("Running..."); });
        }

        private void mEngine_RunEnded(object sender, RunEngine.RunEndedEventArgs e)
        {
            mInvoke(delegate
            {
                mSetRunning(false);
                lblRunStatus.Text = e.CompletionMessage;
                // Line breaks in the completion message become spaces for the one-line status bar;
                // the Run tab keeps the multi-line text.
                mSetStatus("Run ended after " + e.CompletedTrials + " run(s). " + e.CompletionMessage.Replace("\n", " "));
                mRefreshResults();
                mShowReport();
                mShowTestPlanStatus(this, EventArgs.Empty);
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
            // Clamped to 0–100, the progress bar's default range: a value above 100 shows as 100
            // and a negative one as 0.
            mInvoke(delegate { mProgress.Value = (int)Math.Max(0, Math.Min(100, e.PercentComplete)); });
        }

        private void mEngine_ResultsChanged(object sender, RunEngine.ResultsChangedEventArgs e)
        {
            mInvoke(delegate { mRefreshResults(); });
        }

        // Called on the run thread; UserMsg shows the question on the window's thread.
        private void mEngine_PauseRequested(object sender, RunEngine.PauseEventArgs e)
        {
            // Only Yes sets Continue; No ends the run's wait with false.
            e.Continue = UserMsg.Ask(e.Message + "\n\nContinue the run?", "Run Paused",
                MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }

        private void mEngine_UserConfirmationNeeded(object sender, RunEngine.ConfirmationEventArgs e)
        {
            // With AllowNext the choices are OK/Cancel, otherwise Retry/Cancel. Continue is true
            // for OK or Retry and false only for Cancel.
            e.Continue = UserMsg.Ask(e.Status + "\n\n" + e.Instructions, e.Title,
                e.AllowNext ? MessageBoxButtons.OKCancel : MessageBoxButtons.RetryCancel, MessageBoxDefaultButton.Button1) != DialogResult.Cancel;
        }

        #endregion

        #region Run settings

        private readonly Panel pnlRunSettings = new Panel();
        private readonly Label lblRemainingEffort = new Label();
        private readonly TextBox txtRunDescription = new TextBox();
        private readonly ComboBox cmbRunRepetition = new ComboBox();
        private readonly CheckBox chkRunEventAction = new CheckBox();
        private readonly ComboBox cmbRunEventAction = new ComboBox();
        private readonly ComboBox cmbPrimaryRunEvent = new ComboBox();
        private readonly ComboBox cmbSecondaryRunEvent = new ComboBox();
        private readonly ComboBox cmbStoreMode = new ComboBox();
        private readonly CheckBox chkEmail = new CheckBox();
        private readonly TextBox txtEmailTo = new TextBox();
        private readonly TextBox txtEmailFrom = new TextBox();
        private readonly TextBox txtEmailServer = new TextBox();
        private readonly RunConfigurationHost pnlRepetitionConfig = new RunConfigurationHost();
        private readonly RunConfigurationHost pnlPrimaryConfig = new RunConfigurationHost();
        private readonly RunConfigurationHost pnlSecondaryConfig = new RunConfigurationHost();
        /// <summary>
        /// True while mUpdateRunSettings writes the controls, so their change handlers don't send
        /// values back to RunMgr.
        /// </summary>
        private bool mUpdatingRunSettings;

        /// <summary>
        /// Hosts the configuration control of a run event. The control belongs to the event, which outlives
        /// the window: the host lets go of it rather than dispose it.
        /// </summary>
        private class RunConfigurationHost : Panel
        {
            public void ShowConfiguration(TestStepLib.RunUntil.RunEventConfiguration control)
            {
                // When the same control is already shown, nothing changes, so it isn't removed and
                // re-added on every model update.
                if (Controls.Count == 1 && Controls[0] == control)
                {
                    return;
                }
                Controls.Clear();
                // An empty configuration leaves the host blank.
                if (!control.Empty)
                {
                    Controls.Add(control);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Disposing a panel disposes its child controls. Clearing first detaches the
                    // event's control so it survives the window.
                    Controls.Clear();
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Adds RunMgr's run settings to the Run Tests tab (repetition, events and their action, store mode,
        /// e-mail) and the remaining-effort text; they follow RunMgr.ModelChanged.
        /// </summary>
        private void mBuildRunSettings()
        {
            // The remaining-effort text sits to the right of the progress bar, and the settings
            // panel starts at y 145 below both.
            lblRemainingEffort.SetBounds(430, 115, 440, 20);
            pnlRunSettings.SetBounds(0, 145, 880, 340);

            GroupBox grpRunUntil = mAddRunGroup("Run Until", 20, 0, 420, 110);
            mAddRunSetting(grpRunUntil, "Repetition:", cmbRunRepetition, 22);
            pnlRepetitionConfig.SetBounds(10, 50, 400, 55);
            grpRunUntil.Controls.Add(pnlRepetitionConfig);

            GroupBox grpStoreMode = mAddRunGroup("Store Mode", 20, 115, 420, 55);
            mAddRunSetting(grpStoreMode, "Keep details of:", cmbStoreMode, 22);

            GroupBox grpEmail = mAddRunGroup("E-mail", 20, 175, 420, 140);
            chkEmail.Text = "Send an e-mail when the run pauses or ends";
            chkEmail.SetBounds(10, 20, 400, 22);
            grpEmail.Controls.Add(chkEmail);
            mAddRunSetting(grpEmail, "To:", txtEmailTo, 47);
            mAddRunSetting(grpEmail, "From:", txtEmailFrom, 77);
            mAddRunSetting(grpEmail, "SMTP server:", txtEmailServer, 107);

            GroupBox grpRunEvent = mAddRunGroup("Run Event", 450, 0, 420, 200);
            chkRunEventAction.Text = "When an event is detected:";
            chkRunEventAction.SetBounds(10, 20, 190, 22);
            cmbRunEventAction.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbRunEventAction.SetBounds(210, 20, 100, 22);
            grpRunEvent.Controls.AddRange(new Control[] { chkRunEventAction, cmbRunEventAction });
            mAddRunSetting(grpRunEvent, "Event:", cmbPrimaryRunEvent, 50);
            pnlPrimaryConfig.SetBounds(10, 78, 400, 50);
            mAddRunSetting(grpRunEvent, "Or event:", cmbSecondaryRunEvent, 133);
            pnlSecondaryConfig.SetBounds(10, 160, 400, 35);
            grpRunEvent.Controls.AddRange(new Control[] { pnlPrimaryConfig, pnlSecondaryConfig });

            txtRunDescription.Multiline = txtRunDescription.ReadOnly = true;
            txtRunDescription.ScrollBars = ScrollBars.Vertical;
            txtRunDescription.BorderStyle = BorderStyle.None;
            txtRunDescription.BackColor = SystemColors.Control;
            txtRunDescription.SetBounds(450, 205, 420, 130);
            pnlRunSettings.Controls.Add(txtRunDescription);
            tabRun.Controls.AddRange(new Control[] { lblRemainingEffort, pnlRunSettings });

            // Each user change goes through mChangeRunSetting, so it reaches RunMgr only when the
            // window isn't filling the controls itself.
            cmbRunRepetition.SelectedIndexChanged += delegate { mChangeRunSetting(delegate { RunMgr.I.ActivateRunRepetition(cmbRunRepetition.Text); }); };
            chkRunEventAction.CheckedChanged += delegate { mChangeRunSetting(delegate { RunMgr.I.RunEventActionEnabled = chkRunEventAction.Checked; }); };
            cmbRunEventAction.SelectedIndexChanged += delegate { mChangeRunSetting(delegate { RunMgr.I.RunEventAction = RunMgr.I.RunEventActionFromString(cmbRunEventAction.Text); }); };
            // Event names lose the unavailability marker before activation, since
            // mUpdateRunSettings adds it only for display.
            cmbPrimaryRunEvent.SelectedIndexChanged += delegate { mChangeRunSetting(delegate { RunMgr.I.ActivatePrimaryRunEvent(mRunEventName(cmbPrimaryRunEvent.Text)); }); };
            cmbSecondaryRunEvent.SelectedIndexChanged += delegate { mChangeRunSetting(delegate { RunMgr.I.ActivateSecondaryRunEvent(mRunEventName(cmbSecondaryRunEvent.Text)); }); };
            cmbStoreMode.SelectedIndexChanged += delegate
            {
                // The combo's text is parsed back by name into RunMgr.StoreModeType, so each
                // offered store mode must be a name of that enum; Enum.Parse throws otherwise.
                mChangeRunSetting(delegate { RunMgr.I.SetStoreMode((RunMgr.StoreModeType)Enum.Parse(typeof(RunMgr.StoreModeType), cmbStoreMode.Text), false); });
            };
            chkEmail.CheckedChanged += delegate { mChangeRunSetting(delegate { RunMgr.I.EmailEnabled = chkEmail.Checked; }); };
            // One handler serves all three boxes, so a keystroke in any of them sends the current
            // To, From and server together.
            EventHandler emailChanged = delegate { mChangeRunSetting(delegate { RunMgr.I.ConfigureEmail(txtEmailTo.Text, txtEmailFrom.Text, txtEmailServer.Text); }); };
            txtEmailTo.TextChanged += emailChanged;
            txtEmailFrom.TextChanged += emailChanged;
            txtEmailServer.TextChanged += emailChanged;

            // RunMgr model changes and each run start, test start and run end update this panel.
            // All four handlers are removed on Disposed, because RunMgr and the engine outlive the
            // window.
            RunMgr.I.ModelChanged += new EventHandler(RunMgr_ModelChanged);
            mEngine.RunStarted += new EventHandler(mRunSettings_RunChanged);
            mEngine.TestStarted += new EventHandler<RunEngine.TestEventArgs>(mRunSettings_RunChanged);
            mEngine.RunEnded += new EventHandler<RunEngine.RunEndedEventArgs>(mRunSettings_RunChanged);
            Disposed += delegate
            {
                RunMgr.I.ModelChanged -= new EventHandler(RunMgr_ModelChanged);
                mEngine.RunStarted -= new EventHandler(mRunSettings_RunChanged);
                mEngine.TestStarted -= new EventHandler<RunEngine.TestEventArgs>(mRunSettings_RunChanged);
                mEngine.RunEnded -= new EventHandler<RunEngine.RunEndedEventArgs>(mRunSettings_RunChanged);
            };
            // The initial fill runs with mUpdatingRunSettings set, so none of the handlers above
            // fire back.
            mUpdateRunSettings();
        }

        private GroupBox mAddRunGroup(string text, int x, int y, int width, int height)
        {
            GroupBox group = new GroupBox();
            group.Text = text;
            group.SetBounds(x, y, width, height);
            pnlRunSettings.Controls.Add(group);
            return group;
        }

        private static void mAddRunSetting(GroupBox group, string caption, Control control, int y)
        {
            Label label = new Label();
            label.Text = caption;
            // The label sits at x 10 and the control at x 125. A combo becomes a drop-down list
            // 160 wide; any other control is 280 wide.
            label.SetBounds(10, y + 3, 110, 20);
            ComboBox combo = control as ComboBox;
            if (combo != null)
            {
                combo.DropDownStyle = ComboBoxStyle.DropDownList;
            }
            control.SetBounds(125, y, combo != null ? 160 : 280, 22);
            group.Controls.AddRange(new Control[] { label, control });
        }

        // A choice of the user goes to RunMgr; changes that the window makes itself do not.
        private void mChangeRunSetting(MethodInvoker change)
        {
            if (!mUpdatingRunSettings)
            {
                change();
            }
        }

        private void RunMgr_ModelChanged(object sender, EventArgs e)
        {
            // Goes through mInvoke so the refresh runs on the window's thread whichever thread
            // raised ModelChanged.
            mInvoke(delegate { mUpdateRunSettings(); });
        }

        /// <summary>Shows RunMgr's run settings; an event that can't be chosen now carries the unavailability marker.</summary>
        private void mUpdateRunSettings()
        {
            // A refresh posted before the window was disposed can still arrive afterwards, and a
            // disposed window is left alone.
            if (IsDisposed)
            {
                return;
            }
            RunMgr run = RunMgr.I;
            TestStepLib.RunUntil.RunEventSet runEvent = run.RunEvent;
            List<string> available = run.AvailableRunEventOptions;
            Converter<string, string> mark = delegate(string name)
            {
                // Names missing from AvailableRunEventOptions are shown with the marker in front.
                // The stored selection still matches, because mShowRunOptions compares names
                // without the marker.
                return available.Contains(name) ? name : AteConstants.RUN_UNTIL_UNAVAILABILITY_MARKER + name;
            };
            mUpdatingRunSettings = true;
            try
            {
                mShowRunOptions(cmbRunRepetition, run.RunUntilRepetitionOptions, runEvent.RepetitionDefinition.Name);
                pnlRepetitionConfig.ShowConfiguration(runEvent.RepetitionDefinition.ConfigurationControl);
                chkRunEventAction.Checked = run.RunEventActionEnabled;
                mShowRunOptions(cmbRunEventAction, run.RunEventActionOptions, run.RunEventAction.ToString());
                cmbRunEventAction.Enabled = run.RunEventActionEnabled;
                // The run event set is read at indexes 0 and 1, so it must hold at least two event
                // definitions: the primary and the secondary.
                mShowRunOptions(cmbPrimaryRunEvent, run.PrimaryRunEventOptions.ConvertAll(mark), runEvent.EventDefinitions[0].Name);
                mShowRunOptions(cmbSecondaryRunEvent, run.SecondaryRunEventOptions.ConvertAll(mark), runEvent.EventDefinitions[1].Name);
                cmbPrimaryRunEvent.Enabled = cmbSecondaryRunEvent.Enabled = run.RunEventEnabled;
                pnlPrimaryConfig.ShowConfiguration(runEvent.EventDefinitions[0].ConfigurationControl);
                pnlSecondaryConfig.ShowConfiguration(runEvent.EventDefinitions[1].ConfigurationControl);
                mShowRunOptions(cmbStoreMode, run.AvailableStoreModes, run.StoreMode.ToString());
                chkEmail.Checked = run.EmailEnabled;
                Agilent.Infiniium.AppFW.Remote.EmailInfo email = run.Email;
                foreach (KeyValuePair<TextBox, string> box in new Dictionary<TextBox, string> {
                    { txtEmailTo, email.To }, { txtEmailFrom, email.From }, { txtEmailServer, email.Server } })
                {
                    // Only a differing value is written, since setting a TextBox's Text moves its
                    // caret. A box whose text already matches, such as the one being typed in, is
                    // left alone.
                    if (box.Key.Text != box.Value)
                    {
                        box.Key.Text = box.Value;
                    }
                }
                txtRunDescription.Text = run.GetDescription();
            }
            finally
            {
                // The flag is cleared even if reading RunMgr throws, so later user changes still
                // reach RunMgr.
                mUpdatingRunSettings = false;
            }
        }

        private static void mShowRunOptions(ComboBox combo, List<string> options, string selected)
        {
            combo.BeginUpdate();
            combo.Items.Clear();
            combo.Items.AddRange(options.ToArray());
            // FindIndex returns -1 when no option matches, which leaves the combo with no
            // selection.
            combo.SelectedIndex = options.FindIndex(delegate(string option) { return mRunEventName(option) == selected; });
            combo.EndUpdate();
        }

        private static string mRunEventName(string option)
        {
            // The marker followed by a name yields the bare name; a name without the marker is
            // returned unchanged.
            return option.StartsWith(AteConstants.RUN_UNTIL_UNAVAILABILITY_MARKER)
                ? option.Substring(AteConstants.RUN_UNTIL_UNAVAILABILITY_MARKER.Length) : option;
        }

        // The remaining effort during a run; the settings can't change while it runs.
        private void mRunSettings_RunChanged(object sender, EventArgs e)
        {
            // One handler serves three events, and only RunEnded's arguments mark the end.
            bool ended = e is RunEngine.RunEndedEventArgs;
            // The remaining effort is read on the raising thread before marshalling, and it is
            // cleared when the run ends.
            string remaining = ended ? string.Empty : "Remaining: " + RunMgr.I.RemainingEffortDescription;
            mInvoke(delegate
            {
                lblRemainingEffort.Text = remaining;
                // The settings panel is disabled from run start until the run ends.
                pnlRunSettings.Enabled = ended;
            });
        }

        #endregion

        #region Results and report

        private void mRefreshResults()
        {
            // The reporter's list is copied and sorted by ascending test ID, so IDs 12, 3 and 7
            // are listed as 3, 7 and 12.
            List<ReportedTest> tests = new List<ReportedTest>(mEngine.Reporter.ReportedTestsUnsorted);
            tests.Sort(delegate(ReportedTest a, ReportedTest b) { return a.TestDescription.TestID.CompareTo(b.TestDescription.TestID); });
            lvResults.BeginUpdate();
            lvResults.Items.Clear();
            foreach (ReportedTest test in tests)
            {
                CTrialSummary summary = test.TrialSummary;
                // Tests with no trials yet are left out.
                if (summary.NumTrials == 0)
                {
                    continue;
                }
                ListViewItem item = new ListViewItem(new string[] {
                    test.TestDescription.TestName, test.TestDescription.TestID.ToString(), summary.Pass ? "Pass" : "Fail",
                    summary.SummaryActualValue, summary.Margin, summary.NumTrials.ToString(), summary.NumFailedTrials.ToString() });
                // Passing rows show dark green and failing rows red.
                item.ForeColor = summary.Pass ? Color.DarkGreen : Color.Red;
                lvResults.Items.Add(item);
            }
            lvResults.EndUpdate();
        }

        private void mShowReport()
        {
            // Reading Handle forces the tab to create its native window, and CreateControl creates
            // its children's windows. This way the browser exists even when the HTML Report tab
            // has never been shown.
            if (!tabReport.IsHandleCreated)
            {
                tabReport.CreateControl();
                IntPtr handle = tabReport.Handle;
            }
            // The report file is read from the settings at each call, so the current project's
            // report is what is shown.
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
                        // Overwrites any file of the same name.
                        File.Copy(Settings.GetInstance().GetReportFile(), dialog.FileName, true);
                    }
                }
            }
        }

        #endregion

        #region Limit sets

        private readonly MenuItem mnuEditLimitSet = new MenuItem("&Edit User-Defined Limit Set...");

        // The Limit Sets menu: activate an official or a user-defined limit set; edit user-defined ones.
        private MenuItem mBuildLimitSetsMenu()
        {
            MenuItem mnuActivateLimitSet = new MenuItem("&Activate Limit Set...", new EventHandler(mnuActivateLimitSet_Click));
            mnuEditLimitSet.Click += new EventHandler(mnuEditLimitSet_Click);
            MenuItem mnuLimitSets = new MenuItem("&Limit Sets", new MenuItem[] { mnuActivateLimitSet, mnuEditLimitSet });
            // Both items are enabled or disabled each time the menu opens, so limit sets can't be
            // changed during a run.
            mnuLimitSets.Popup += delegate
            {
                mnuActivateLimitSet.Enabled = mnuEditLimitSet.Enabled = !mEngine.IsRunning;
            };
            return mnuLimitSets;
        }

        /// <summary>
        /// Makes the limit sets known to LimitModel: the official ones are the *.lim files of the config folder,
        /// made for the application that the set-up type names (or this program), for the tests of the test list.
        /// They are read and checked here, once (their errors shown now rather than while the menu pops up).
        /// </summary>
        private void mInitLimitSets()
        {
            Settings settings = Settings.GetInstance();
            settings.LimitSetDir = "config";
            // The long application name comes from the set-up type's ATEApplicationAttribute. It
            // falls back to the program name when there is no set-up type or the type lacks the
            // attribute.
            object[] apps = (CustomTypes.CustomDeviceDescriptionType == null) ? new object[0]
                : CustomTypes.CustomDeviceDescriptionType.GetCustomAttributes(typeof(ATEApplicationAttribute), false);
            settings.LongAppName = (apps.Length > 0) ? ((ATEApplicationAttribute)apps[0]).ApplicationName : Program.APP_NAME;
            LimitModel.TestInfoProvider = mEngine.TestList;
            // The edit item shows only when LimitModel allows user-defined limits.
            mnuEditLimitSet.Visible = LimitModel.UserDefinedLimitsEnabled;
        }

        /// <summary>
        /// Activates the limit set of a file. The tests whose existing results were judged by other limits
        /// are named, and the set is activated only once the user agrees to discard their results.
        /// </summary>
        private void mActivateLimitSet(string fullPath)
        {
            TestLimitSet limitSet = LimitModel.GetLimitSet(fullPath);
            // An invalid set is dropped here without a message.
            if (!limitSet.IsValid)
            {
                return;
            }
            // Example: if the results of tests 5 and 9 were judged by other limits, both names are
            // listed and the default button is No. Yes clears just those two tests' results before
            // the set is activated.
            List<int> incompatible = LimitModel.GetTestIdsOfIncompatibleResults(mEngine.GetResultLimits(), limitSet);
            if (incompatible.Count > 0)
            {
                List<string> names = incompatible.ConvertAll<string>(delegate(int id) { return mEngine.TestList.TestIdToName(id); });
                if (UserMsg.Ask("The results of these tests were judged by other limits than those of the limit set '" + limitSet.Name +
                        "':\n\n" + string.Join("\n", names.ToArray()) + "\n\nDiscard their results and activate the limit set?",
                        "Activate Limit Set", MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                {
                    return;
                }
                mEngine.ClearResults(incompatible);
            }
            LimitModel.ActivateLimitSet(limitSet);
            mSetStatus("Limit set '" + limitSet.Name + "' is active.");
        }

        private void mnuActivateLimitSet_Click(object sender, EventArgs e)
        {
            // A null or empty path activates nothing.
            string fullPath = new LimitModel("Activate", this).GetLimitSetFullPathFromUser();
            if (!string.IsNullOrEmpty(fullPath))
            {
                mActivateLimitSet(fullPath);
            }
        }

        private void mnuEditLimitSet_Click(object sender, EventArgs e)
        {
            LimitModel model = new LimitModel("Edit", this);
            using (Forms.LimitsDialog editor = new Forms.LimitsDialog(model))
            {
                // The editor observes the model before the load, so it hears of the loaded set. It
                // opens only when the load succeeds and is disposed either way.
                model.RegisterObserver(editor);
                if (model.LoadLimitSet())
                {
                    editor.ShowDialog(this);
                }
            }
        }

        #endregion

        #region Test plans

        private readonly CheckBox chkTestPlanRun = new CheckBox();
        private readonly Button btnManageTestPlans = new Button();
        private readonly TextBox txtTestPlanStatus = new TextBox();

        /// <summary>
        /// Offers test plans when the application's set-up tab has test-plan settings: the Select Tests tab
        /// gains the check box that enables test-plan runs, the button of the test-plan dialog and the
        /// plans' completion summary.
        /// </summary>
        private void mInitializeTestPlans(CustomDeviceDescription setUp)
        {
            // Nothing is added when there is no set-up tab, the capability is off or no test list
            // is loaded. The tree then has no test-plan panel, and mShowTestPlanStatus does
            // nothing.
            if (setUp == null || !TestPlanMgr.I.CapabilityEnabled || mEngine.TestList == null)
            {
                return;
            }
            List<TestInfo> tests = new List<TestInfo>();
            List<int> ids = new List<int>();
            // Every test becomes a TestInfo, hidden or not, but only tests the set-up filter
            // hasn't marked count as available.
            foreach (Test test in mEngine.TestList.Tests)
            {
                TestInfo info = new TestInfo();
                info.TestId = test.Header.ID;
                info.TestName = test.Header.Name;
                info.TestPlanExclude = test.Header.TestPlanExclude;
                tests.Add(info);
                if (!test.Filtered)
                {
                    ids.Add(test.Header.ID);
                }
            }
            // MainWindow ties TestPlanMgr to this window; Dispose undoes this only while it is
            // still this window.
            TestPlanMgr.I.MainWindow = this;
            TestPlanMgr.I.Initialize(tests, mEngine.Reporter);
            TestPlanMgr.I.AvailableTestIds = ids;
            TestPlanMgr.I.SetUpGui = setUp;

            Panel panel = new Panel();
            panel.Dock = DockStyle.Bottom;
            panel.Height = 90;
            chkTestPlanRun.Tag = btnManageTestPlans.Tag = "FW";
            chkTestPlanRun.SetBounds(6, 6, 180, 24);
            btnManageTestPlans.SetBounds(190, 4, 150, 26);
            // The left padding of 346 keeps the docked status box clear of the check box and
            // button, which end at x 186 and 340.
            panel.Padding = new Padding(346, 4, 4, 4);
            txtTestPlanStatus.Dock = DockStyle.Fill;
            txtTestPlanStatus.Multiline = txtTestPlanStatus.ReadOnly = true;
            txtTestPlanStatus.ScrollBars = ScrollBars.Vertical;
            panel.Controls.AddRange(new Control[] { chkTestPlanRun, btnManageTestPlans, txtTestPlanStatus });
            tabTests.Controls.Add(panel);
            // TestPlanMgr takes over the check box and the button, and its TestPlanChanged event
            // refreshes the summary.
            TestPlanMgr.I.RegisterCheckBox(chkTestPlanRun);
            TestPlanMgr.I.RegisterButton(btnManageTestPlans);
            TestPlanMgr.I.TestPlanChanged += new EventHandler(mShowTestPlanStatus);
            mShowTestPlanStatus(this, EventArgs.Empty);
        }

        // The test plans' completion summary (after a run, when plans or the project change).
        private void mShowTestPlanStatus(object sender, EventArgs e)
        {
            // The status box has a parent only once mInitializeTestPlans has built the panel.
            if (txtTestPlanStatus.Parent != null)
            {
                txtTestPlanStatus.Text = TestPlanMgr.I.GetCurrentStatus();
            }
        }

        #endregion

        #region Projects

        private void mAfterProjectChange(string notes)
        {
            // The title gains the project file's name without its extension, e.g. Run1 for
            // ...\Run1.proj; an unsaved project shows the program name alone.
            Text = Program.APP_NAME + (string.IsNullOrEmpty(mProjects.ProjectPathName) ? string.Empty : " - " + Path.GetFileNameWithoutExtension(mProjects.ProjectPathName));
            mRestoreTestSelection();
            mRefreshResults();
            mShowReport();
            mShowTestPlanStatus(this, EventArgs.Empty);
            // Notes returned by the project manager are shown to the user.
            if (!string.IsNullOrEmpty(notes))
            {
                UserMsg.Tell(notes, "Project", UserMsg.EMsgType.Info);
            }
        }

        private void mnuNewProject_Click(object sender, EventArgs e)
        {
            // Asks only when results exist, with No as the default button.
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
                    try
                    {
                        // Uses the same path as the remote OpenProject, so a failed load is shown
                        // here after the window has been refreshed.
                        OpenProject(dialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        UserMsg.Tell("The project could not be opened:\n" + dialog.FileName + "\n\nReason: " + ex.Message, "Open Project", UserMsg.EMsgType.Error);
                    }
                }
            }
        }

        private void mnuSaveProject_Click(object sender, EventArgs e)
        {
            // A project that has never been saved goes to Save As.
            if (string.IsNullOrEmpty(mProjects.ProjectPathName))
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
                    try
                    {
                        // The chosen file's folder and its name without extension are passed on;
                        // for example, C:\Work\Run1.proj gives C:\Work and Run1.
                        mProjects.Save(Path.GetDirectoryName(dialog.FileName), Path.GetFileNameWithoutExtension(dialog.FileName));
                    }
                    catch (Exception ex)
                    {
                        UserMsg.Tell("The project could not be saved:\n" + dialog.FileName + "\n\nReason: " + ex.Message, "Save Project", UserMsg.EMsgType.Error);
                    }
                    // Runs whether or not the save succeeded, so the window shows whatever project
                    // state the save left.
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

        /// <summary>The application has started: its sinks' OnAppStartup passed.</summary>
        internal bool AppStarted
        {
            get { return mAppStarted; }
        }

        /// <summary>The project has results that it has not saved.</summary>
        internal bool ResultsUnsaved
        {
            get { return mProjects.ResultsUnsaved; }
        }

        /// <summary>
        /// Checks the tests of the IDs and unchecks the others, as a project's selection is restored;
        /// an ID of no listed test that can run is refused.
        /// </summary>
        internal void CheckTests(int[] ids)
        {
            // Every ID is checked before anything changes. One bad ID, such as 99 in {2, 99},
            // throws and leaves the selection as it was.
            foreach (int id in ids)
            {
                Test test = (mEngine.TestList == null) ? null : mEngine.TestList.GetTest(id);
                if (test == null || test.Hidden || !test.Available)
                {
                    throw new ArgumentException("Test " + id + " cannot be selected: " +
                        ((test == null || test.Hidden) ? "there is no such test." : test.Header.DisableReason));
                }
            }
            // The tree is restored from the setting under mUpdatingTests, so the AfterCheck
            // handlers stay quiet. That is why RunMgr is updated here and TestSelectionChanged is
            // not raised.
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

        /// <summary>File, Open Project of the .proj file; a project that fails to load leaves a new project.</summary>
        internal void OpenProject(string projectPathName)
        {
            try
            {
                // Any notes from Open are shown by mAfterProjectChange.
                mAfterProjectChange(mProjects.Open(projectPathName));
            }
            catch
            {
                // On failure the window is refreshed for whatever project state Open left, and
                // then the exception goes on to the caller.
                mAfterProjectChange(null);
                throw;
            }
        }

        /// <summary>File, Save Project As baseDirectory\name\name.proj, or Save Project when name is null; returns the .proj file.</summary>
        internal string SaveProject(string baseDirectory, string name)
        {
            // A null name saves to the current path. Either way the window is refreshed and the
            // .proj path is returned.
            string projectFile = (name == null) ? mProjects.Save() : mProjects.Save(baseDirectory, name);
            mAfterProjectChange(null);
            return projectFile;
        }

        private void tvTests_AfterCheckRemote(object sender, TreeViewEventArgs e)
        {
            // Suppressed while the window sets check marks itself.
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
                // Runs on the background thread started in OnShown; mSetStatus passes the result
                // to the window's thread.
                SiclDevices.ReadFromFile(DEVICES_FILE);
                // *IDN? is the standard SCPI identification query, and its trimmed reply becomes
                // the status text. Any failure while reading the devices or querying leaves the
                // status as "Not connected".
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
                // A null address leaves the connection as it is.
                if (address != null)
                {
                    // The sinks hear of the new address before the connection is queried for its
                    // identity.
                    mCallAppEventSinks(delegate(AppEventSink sink) { sink.OnConnectionChanging(address); });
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
                // BeginInvoke posts the update without waiting, so the calling thread isn't held
                // up by display updates. mApp_RunStarted uses Invoke where the run thread must
                // wait.
                BeginInvoke(update);
            }
            else
            {
                update();
            }
        }

        private void mToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            if (mUserConfigs != null)
            {
                // A pending configuration choice is committed before any toolbar action.
                mUserConfigs.OnToolBarButtonClicked();
            }
            // When the click is handled as a remote-interface hint, the button's own action is
            // skipped.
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
            // The main menu and the context menu share click handlers, so both sets of check marks
            // are set from ContextHelpMgr after each toggle.
            mnuShowToolTips.Checked = ctxShowToolTips.Checked = ContextHelpMgr.I.ShowToolTips;
            mnuShowRemoteHints.Checked = ctxShowRemoteHints.Checked = ContextHelpMgr.I.ShowRemoteInterfaceHints;
        }

        private void mnuRemoteLanguage_Click(object sender, EventArgs e)
        {
            foreach (MenuItem item in mnuRemoteLanguage.MenuItems)
            {
                // Only the clicked item stays checked, and its text, the enum name given in
                // mBuildMenu, is parsed back into the language.
                item.Checked = (item == sender);
            }
            ContextHelpMgr.I.ActiveRemoteLanguage = (ContextHelpMgr.RemoteLanguage)
                Enum.Parse(typeof(ContextHelpMgr.RemoteLanguage), ((MenuItem)sender).Text);
        }
    }
}
