/*
 * Holds the run configuration that a test harness uses to decide when a run of test trials stops
 * or pauses, and saves it as XML in the project directory. Named RunEvent definitions sit in four
 * lists: visible and hidden repetitions, and visible and hidden events. Callers activate one
 * repetition plus a primary and secondary event, and queries such as Stop, Pause and
 * CompletionStatusMessage combine their conditions. Every change goes through mChanged, which
 * saves the file and raises ModelChanged. Initialize must run once after construction, and the
 * Set*Provider methods must run before ConfigureProviders so each definition gets the providers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote;
using TestStepLib.RunUntil;

using TestStepLib.Steps;
using TestStepLib.TestPlan;
using TableData=Agilent.Infiniium.AppFW.Remote.TableData;

namespace TestStepLib.Objects
{
  public class RunMgr : IRun
  {
    #region Constants
    /// <summary>
    /// Written as the FileVersion attribute of the root element. Load parses it as an integer, so a
    /// non-numeric value makes the load fail.
    /// </summary>
    private const int FILE_VERSION = 1;
    private const string PERSISTENCE_FILENAME = "run.dat";
    private const string XML_ATTRIBUTE_FILE_VERSION = "FileVersion";
    private const string XML_ATTRIBUTE_NAME = "name";
    private const string XML_ELEMENT_RUN_MODEL = "RunModel";
    private const string XML_ELEMENT_RUN_UNTIL = "RunUntil";
    private const string XML_ELEMENT_RUN_UNTIL_REP = "Repetition";
    private const string XML_ELEMENT_RUN_UNTIL_EVENT_ACTION = "RunUntilEventAction";
    private const string XML_ATTRIBUTE_RUN_UNTIL_EVENT_ACTION_ENABLED = "enabled";
    private const string XML_ELEMENT_RUN_UNTIL_EVENT_EMAIL = "RunUntilEventEmail";
    private const string XML_ATTRIBUTE_RUN_UNTIL_EVENT_EMAIL_ENABLED = "enabled";
    private const string XML_ELEMENT_RUN_UNTIL_EVENT_EMAIL_TO = "EmailTo";
    private const string XML_ELEMENT_RUN_UNTIL_EVENT_EMAIL_FROM = "EmailFrom";
    private const string XML_ELEMENT_RUN_UNTIL_EVENT_EMAIL_SERVER = "EmailServer";
    private const string XML_ELEMENT_EVENT = "Event";
    private const string XML_ELEMENT_PRIMARY_EVENT = "Primary";
    private const string XML_ELEMENT_SECONDARY_EVENT = "Secondary";
    private const string XML_ELEMENT_STORE_MODE = "StoreMode";
    /// <summary>
    /// ConfigExists compares these prefixes in lower case against the first underscore-separated
    /// token of a config name.
    /// </summary>
    private const string CONFIG_PREFIX_RUNEVENT = "RUNEVENT";
    private const string CONFIG_PREFIX_RUNREP = "RUNREP";
    #endregion

    #region Singleton
    /// <summary>
    /// Created when the type is initialized, so the constructor runs before Initialize can register
    /// any repetitions.
    /// </summary>
    private static readonly RunMgr sObj = new RunMgr();
    #endregion
    #region Enums
    public enum RunEventActionType
    {
      None,
      Pause,
      Stop
    }

    /// <summary>
    /// Event is accumulated like Last (see StoreModeAccumulationString), and choosing Event also
    /// switches the event definitions on (see RunEventEnabled).
    /// </summary>
    public enum StoreModeType{
      Best,
      Event,
      Last,
      Worst
    }
    #endregion

    /// <summary>
    /// When true, a met event condition stops or pauses the run, depending on
    /// mActiveRunEventAction. Its setter rechecks availability of the active events.
    /// </summary>
    private bool mRunEventActionEnabled;
    private Form mRunDialog;
    /// <summary>
    /// Hidden events are left out of the UI option lists but are still saved, reset and reachable
    /// through the config-name API.
    /// </summary>
    private readonly List<RunEvent> mHiddenRunEvents = new List<RunEvent>();
    private readonly List<string> mRunEventActionOptions = new List<string>();
    /// <summary>
    /// Only visible repetitions can be activated, whether through ActivateRunRepetition or Load.
    /// </summary>
    private readonly List<RunEvent> mVisibleRunRepetitions = new List<RunEvent>();
    private readonly List<RunEvent> mHiddenRunRepetitions = new List<RunEvent>();
    private readonly List<RunEvent> mVisibleRunEvents = new List<RunEvent>();

    /// <summary>
    /// A RunEventNull acts as the "nothing selected" value, so the active fields are never null.
    /// </summary>
    private RunEvent mActivePrimaryRunEvent = new RunEventNull();
    private RunEventActionType mActiveRunEventAction = RunEventActionType.Stop;
    private RunEvent mActiveRunRepetition = new RunEventNull();
    private RunEvent mActiveSecondaryRunEvent = new RunEventNull();
    private StoreModeType mStoreMode = StoreModeType.Worst;
    private EmailInfo mEmail = new EmailInfo();
    private ISelectedTestIdsProvider mSelectedTestIdsProvider;
    private ITestNameProvider mTestNameProvider;
    private bool mEmailEnabled;
    private RunEventOnce mRunEventOnce;
    private RunEventTestPlan mRunEventTestPlan;

    private RunMgr()
    {
      // The null event is listed first among visible events so that "none" can be chosen as a
      // secondary event. PrimaryRunEventOptions removes it again.
      mVisibleRunEvents.Add(new RunEventNull());

      // Options are offered in the order Stop, then Pause. None is never offered, because turning
      // the action off is done with RunEventActionEnabled instead.
      mRunEventActionOptions.Add(RunEventActionType.Stop.ToString());
      mRunEventActionOptions.Add(RunEventActionType.Pause.ToString());
    }

    #region "Event setup methods"
    /// <summary>
    /// Registration order sets the order of RunUntilRepetitionOptions: N Times, Manual Stop, Once,
    /// then Test Plan when test plans are enabled. If a trial limit was set before this call,
    /// Manual Stop is hidden and the limit is pushed into N Times.
    /// </summary>
    public void Initialize(ITrialCountProvider tcp)
    {
      mRegisterRunRepetition(new RunEventNTimes(tcp));
      mRegisterRunRepetition(new RunEventManualStop());

      mRunEventOnce = new RunEventOnce(tcp);
      mRegisterRunRepetition(mRunEventOnce);

      // The Test Plan repetition only exists when the capability is on. Otherwise
      // mRunEventTestPlan stays null and the handler is never attached.
      if (TestPlanMgr.I.CapabilityEnabled)
      {
        mRunEventTestPlan = new RunEventTestPlan();
        mRegisterRunRepetition(mRunEventTestPlan);
        TestPlanMgr.I.TestPlanRunEnabledChanged += TestPlanMgr_TestPlanRunEnableChanged;
        // Called directly once so that the visible and hidden lists and the active repetition
        // match the current test-plan state before any change event fires.
        TestPlanMgr_TestPlanRunEnableChanged(null, null);
      }

      // int.MaxValue means "no trial limit", so there is nothing to hide or cap.
      if (mMaxTrialsPerRun == int.MaxValue)
      {
        return;
      }
      // A throwaway instance supplies the name only. HideRunRepetition also moves the active
      // repetition to Once if Manual Stop was active.
      HideRunRepetition(new RunEventManualStop().Name);
      mUpdateRunRepNTimesMax(mMaxTrialsPerRun);
    }

    private void mUpdateRunRepNTimesMax(int value)
    {
      // Looked up by exact name in both visible and hidden repetitions. A miss returns
      // RunEventNull, so the type test yields null and the cap is skipped.
      var runUntilDefinition = mGetRunRepetitionByName(AteConstants.RUN_UNTIL_N_TIMES) as RunEventNTimes;
      
      if (runUntilDefinition != null) 
      { 
        runUntilDefinition.SetMax(value); 
      }
    }

    /// <summary>
    /// Once and Test Plan are mutually exclusive. Removing both from both lists before re-adding
    /// keeps each in exactly one list, whichever state the handler ran in before. The shown
    /// repetition is then made active, which also saves.
    /// </summary>
    private void TestPlanMgr_TestPlanRunEnableChanged(object sender, EventArgs e)
    {
      mVisibleRunRepetitions.Remove(mRunEventOnce);
      mVisibleRunRepetitions.Remove(mRunEventTestPlan);
      mHiddenRunRepetitions.Remove(mRunEventOnce);
      mHiddenRunRepetitions.Remove(mRunEventTestPlan);
      if (TestPlanMgr.I.TestPlanRunEnabled)
      {
        mVisibleRunRepetitions.Add(mRunEventTestPlan);
        mHiddenRunRepetitions.Add(mRunEventOnce);
        ActivateRunRepetition(mRunEventTestPlan.Name);
      }
      else
      {
        mVisibleRunRepetitions.Add(mRunEventOnce);
        mHiddenRunRepetitions.Add(mRunEventTestPlan);
        ActivateRunRepetition(mRunEventOnce.Name);
      }
    }

    public Form RunDialog
    {
      set { mRunDialog = value; }
    }
    #endregion
    #region Properties

    /// <summary>
    /// Gives every caller the one shared instance, so all state in this class is process-wide.
    /// </summary>
    public static RunMgr I
    {
      get { return sObj; }
    }

    private ZenriVio.Framework.IConnection mConnectionMgr;

    public ZenriVio.Framework.IConnection ConnectionMgr
    {
      get { return mConnectionMgr; }
      set { mConnectionMgr = value; }
    }

    /// <summary>
    /// Setting this rechecks whether the active events are still available, then saves and
    /// notifies.
    /// </summary>
    public bool RunEventActionEnabled
    {
      get { return mRunEventActionEnabled; }
      set
      {
        mRunEventActionEnabled = value;
        UpdateRunEventAvailability();
        mChanged();
      }
    }

    public RunEventActionType RunEventAction
    {
      get { return mActiveRunEventAction; }
      set
      {
        mActiveRunEventAction = value;
        mChanged();
      }
    }

    /// <summary>
    /// Matching ignores case. Null or empty maps to None, and any other unknown text throws
    /// ArgumentException. For example, "PAUSE" returns Pause and "halt" throws.
    /// </summary>
    public RunEventActionType RunEventActionFromString(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        return RunEventActionType.None;
      }
      if (value.ToLower() == RunEventActionType.None.ToString().ToLower())
      {
        return RunEventActionType.None;
      }
      if (value.ToLower() == RunEventActionType.Pause.ToString().ToLower())
      {
        return RunEventActionType.Pause;
      }
      if (value.ToLower() == RunEventActionType.Stop.ToString().ToLower())
      {
        return RunEventActionType.Stop;
      }

      throw new ArgumentException("Run event action '" + value + "' does not exist");
    }

    public StoreModeType StoreMode
    {
      get { return mStoreMode; }
    }

    /// <summary>
    /// Event mode is reported as Last because event trials are accumulated by recency. For example,
    /// StoreMode Event gives "Last", while Best gives "Best".
    /// </summary>
    public string StoreModeAccumulationString
    {
      get
      {
        string accumulationString = StoreMode.ToString();
        if (accumulationString == StoreModeType.Event.ToString())
        {
          accumulationString = StoreModeType.Last.ToString();
        }
        return accumulationString;
      }
    }

    /// <summary>
    /// Builds a new RunEventSet on every read, so Stop, Pause and the message properties each get a
    /// fresh snapshot. When events are disabled, both slots hold RunEventNull, so their conditions
    /// cannot contribute.
    /// </summary>
    public RunEventSet RunEvent
    {
      get
      {
        var runEventSet = new RunEventSet();

        runEventSet.RepetitionDefinition = mActiveRunRepetition;
        if (RunEventEnabled)
        {
          runEventSet.EventDefinitions[0] = mActivePrimaryRunEvent;
          runEventSet.EventDefinitions[1] = mActiveSecondaryRunEvent;
        }
        else
        {
          runEventSet.EventDefinitions[0] = runEventSet.EventDefinitions[1] = new RunEventNull();
        }

        return runEventSet;
      }
    }

    public List<string> RunEventActionOptions
    {
      get
      {
        // Returns a copy, so callers cannot change the internal option list.
        var list = new List<string>(mRunEventActionOptions);
        return list;
      }
    }

    public List<string> RunUntilRepetitionOptions
    {
      get
      {
        var runEventConditionOptionsList = new List<string>();

        foreach (RunEvent run in mVisibleRunRepetitions)
        {
          runEventConditionOptionsList.Add(run.Name);
        }

        return runEventConditionOptionsList;
      }
    }

    public List<string> PrimaryRunEventOptions
    {
      get
      {
        // "None" is removed because a primary event must name a real condition.
        List<string> primaryRunEventOptions = mCopyVisibleRunEventOptions();
        primaryRunEventOptions.Remove(AteConstants.RUN_UNTIL_NONE);  // First we need a primary run event

        return primaryRunEventOptions;
      }
    }

    public List<string> SecondaryRunEventOptions
    {
      get
      {
        // Once and Manual Stop leave no room for a second condition, so no secondary choices are
        // offered.
        if (mActivePrimaryRunEvent.Name == AteConstants.RUN_UNTIL_ONCE ||
            mActivePrimaryRunEvent.Name == AteConstants.RUN_UNTIL_MANUAL_STOP)
        {
          return new List<string>();
        }

        // Removes the active primary itself, Once, Manual Stop, and every visible event whose
        // CheckForMutualCompatibility with the primary returns false. Removal happens in a second
        // loop so allOptions is not changed while it is enumerated.
        List<string> allOptions = mCopyVisibleRunEventOptions();
        List<string> removaleOptions = new List<string>();
        removaleOptions.Add(mActivePrimaryRunEvent.Name);

        removaleOptions.Add(AteConstants.RUN_UNTIL_MANUAL_STOP);
        removaleOptions.Add(AteConstants.RUN_UNTIL_ONCE);

        bool compatible;
        foreach (string option in allOptions)
        {
          compatible = mGetVisibleRunEventDefinition(option).CheckForMutualCompatibility(mActivePrimaryRunEvent);
          if (!compatible)
          {
            removaleOptions.Add(option);
          }
        }

        foreach (string option in removaleOptions)
        {
          allOptions.Remove(option);
        }

        return allOptions;
      }
    }

    public List<string> AvailableStoreModes
    {
      get
      {
        var storeModes = new List<string>();
        foreach (StoreModeType runEventOptionsStoreMode in Enum.GetValues(typeof(StoreModeType)))
        {
          storeModes.Add(runEventOptionsStoreMode.ToString());
        }

        return storeModes;
      }
    }

    /// <summary>
    /// Unlike mCopyVisibleRunEventOptions, this filters visible events by IsAvailable(), so it
    /// reflects the current store mode and other conditions.
    /// </summary>
    public List<string> AvailableRunEventOptions
    {
      get
      {
        var conditionOptions = new List<string>();

        foreach (RunEvent run in mVisibleRunEvents)
        {
          if (run.IsAvailable())
          {
            conditionOptions.Add(run.Name);
          }
        }

        return conditionOptions;
      }
    }

    /// <summary>
    /// Names of visible repetitions followed by all events, visible and hidden. Hidden repetitions
    /// are not included, so Save, Reset, ConfigureProviders and the config-name methods that loop
    /// over this list do not reach them.
    /// </summary>
    private List<string> AllRunUntilDefinitions
    {
      get
      {
        var allDefinitions = new List<string>();

        foreach (RunEvent run in mVisibleRunRepetitions)
        {
          if (!allDefinitions.Contains(run.Name))
          {
            allDefinitions.Add(run.Name);
          }
        }

        allDefinitions.AddRange(AllRunEventDefinitions);

        return allDefinitions;
      }
    }

    private List<string> AllRunEventDefinitions
    {
      get
      {
        var allDefinitions = new List<string>();

        foreach (RunEvent run in mVisibleRunEvents)
        {
          if (!allDefinitions.Contains(run.Name))
          {
            allDefinitions.Add(run.Name);
          }
        }

        foreach (RunEvent run in mHiddenRunEvents)
        {
          if (!allDefinitions.Contains(run.Name))
          {
            allDefinitions.Add(run.Name);
          }
        }

        return allDefinitions;
      }
    }

    #region "Scope setup properties (all temporarily here until new sections become available)"
    /// <summary>
    /// Reads the connection from Settings, but writing goes through ConnectionMgr, which must be
    /// assigned first.
    /// </summary>
    public string CurrentConnection
    {
      get { return Settings.GetInstance().CurrentConnnection; }
      set { ConnectionMgr.ChangeConnection(value); }
    }

    public bool ScopeDefaultIncludesPreset
    {
      get
      {
        return RalroTra.Utils.ScopeDefaultIncludesPreset;
      }
      set
      {
        RalroTra.Utils.ScopeDefaultIncludesPreset = value;
      }
    }

    /// <summary>
    /// Event definitions count when the Event store mode needs them for accumulation, or when an
    /// event is allowed to stop or pause the run.
    /// </summary>
    public bool RunEventEnabled
    {
      get { return StoreMode == StoreModeType.Event || RunEventActionEnabled; }
    }

    /// <summary>
    /// The active repetition's condition always counts. A met event condition adds to it only when
    /// the action is enabled and set to Stop. Pause is handled separately by the Pause property.
    /// </summary>
    public bool Stop
    {
      get
      {
        bool stop = RunEvent.RepetitionDefinition.ConditionMet;

        if (RunEventActionEnabled && mActiveRunEventAction == RunEventActionType.Stop)
        {
          stop |= RunEvent.EventConditionMet;
        }

        return stop;
      }
    }

    public bool Continue
    {
      get { return !Stop; }
    }

    public bool Pause
    {
      get { return RunEventActionEnabled && mActiveRunEventAction == RunEventActionType.Pause && RunEvent.EventConditionMet; }
    }

    /// <summary>
    /// Only the N Times repetition honors a pause at the start of each repetition.
    /// </summary>
    public bool PauseOnRepetitionStart
    {
      get { return RunEvent.RepetitionDefinition.Name == AteConstants.RUN_UNTIL_N_TIMES && RepetitionPause; }
    }

    private bool mTestPause;

    public bool PauseOnTestStart
    {
      get { return mTestPause; }
      set { mTestPause = value; }
    }
    #endregion
    /// <summary>
    /// Returns a new EmailInfo built from mEmail, so edits to the result do not reach the stored
    /// settings. Use ConfigureEmail to change them.
    /// </summary>
    public EmailInfo Email
    {
      get
      {
        var data = new EmailInfo(mEmail);
        return data;
      }
    }

    public bool EmailEnabled
    {
      get { return mEmailEnabled; }
      set
      {
        mEmailEnabled = value;
        mChanged();
      }
    }
    #endregion
    #region Methods
    /// <summary>
    /// The three fields are set together before one save, so the file never holds a half-updated
    /// address set.
    /// </summary>
    public void ConfigureEmail(string to, string from, string server)
    {
      mEmail.To = to;
      mEmail.From = from;
      mEmail.Server = server;

      mChanged();
    }

    /// <summary>
    /// The dialog may be touched from a worker thread during a run, so the call is marshalled to
    /// the dialog's UI thread when needed. Without an assigned dialog, nothing happens.
    /// </summary>
    public void ShowRunDialog(bool show)
    {
      if (mRunDialog == null)
      {
        return;
      }

      if (mRunDialog.InvokeRequired)
      {
        mRunDialog.Invoke(new AteDelegate.VoidBool(RalroTra.Utils.ShowParentDialog), new object[] {show});
      }
      else
      {
        RalroTra.Utils.ShowParentDialog(show);
      }
    }

    /// <summary>
    /// Names must be unique across visible repetitions and all events. The check is case-sensitive,
    /// while the lookups ignore case. Subscribing to ModelChanged makes every later parameter
    /// change in the definition save and notify through this class.
    /// </summary>
    public void RegisterRunEvent(RunEvent definition)
    {
      if (AllRunUntilDefinitions.Contains(definition.Name))
      {
        throw new ArgumentException("A RunUntilDefinition named '" + definition.Name + "' already exists.");
      }

      definition.ModelChanged += RunUntilDefinition_Changed;
      definition.ResetBase();
      mVisibleRunEvents.Add(definition);
    }

    public void ShowRunRepetition(string name)
    {
      mMoveRunEventBetweenLists(name, mHiddenRunRepetitions, mVisibleRunRepetitions);
    }

    public void ShowRunEvent(string name)
    {
      mMoveRunEventBetweenLists(name, mHiddenRunEvents, mVisibleRunEvents);
    }
    #endregion

    #region "Methods for exposure to DLLs"
    #region ComplianceReporter
    public string GenerateScreenShot(string imageName)
    {
      string reportImagePath = ComplianceReporter.GenerateScreenShot(imageName);
      return reportImagePath;
    }

    public void ReportTextItem(string caption, string value)
    {
      var textItemOptions = new ReportTextItemOptions();
      textItemOptions.Caption = caption;
      textItemOptions.Value = value;
      ReportTextItem(textItemOptions);
    }

    /// <summary>
    /// Records the text as a reporting step against the test held in CurrentTest, so CurrentTest
    /// must be set first.
    /// </summary>
    public void ReportTextItem(ReportTextItemOptions options)
    {
      var reportingItem = new MyRMS(mCurrentTest);
      reportingItem.ActualDescriptor = options.Caption;
      reportingItem.ActualText = options.Value;
      reportingItem.SummaryReference = options.SummaryReference;
      reportingItem.ImplementPerformStep();
    }

    /// <summary>
    /// Records a placeholder step that points readers to the HTML report, then attaches the table
    /// to the test of the currently executing step through the results manager.
    /// </summary>
    public void ReportTable(TableData table)
    {
      var reportingItem = new MyRMS(mCurrentTest);
      reportingItem.ActualDescriptor = "Table data";
      reportingItem.ActualText = "(See HTML Report)";
      reportingItem.SummaryReference = false;
      reportingItem.ImplementPerformStep();

      mResultManager.AddUserTable(TestStep.CurrentStep.Test, table);
    }

    /// <summary>
    /// Needs a current step. Unlike TestStepProgress, this does not check for null.
    /// </summary>
    public void ConfigureTestStepProgressIndicator(double granularity, double frequency)
    {
      (TestStep.CurrentStep).ConfigureTestStepProgressIndicator(granularity, frequency);
    }

    /// <summary>
    /// With no current step, reads return 0.0 and writes are ignored.
    /// </summary>
    public double TestStepProgress
    {
      get
      {
        if (TestStep.CurrentStep == null)
        {
          return 0.0;
        }

        return TestStep.CurrentStep.PercentComplete;
      }
      set
      {
        if (TestStep.CurrentStep == null)
        {
          return;
        }

        TestStep.CurrentStep.PercentComplete = value;
      }
    }
    #endregion
    #region RalroTra
    public void AbortRunIfUserStopped()
    {
      TestStep.CurrentStep.CheckForCancel();
    }

    private bool mUserStopped;
    /// <summary>
    /// The setter keeps the field and RalroTra.Sicl.UserStopped in step, so both see the same stop
    /// request.
    /// </summary>
    public bool UserStopped
    {
      get { return mUserStopped; }
      set { RalroTra.Sicl.UserStopped = mUserStopped = value; }
    }
    #endregion
    #endregion
    #region "Single-purpose public methods"

    /// <summary>
    /// If the hidden repetition was active, Once becomes active instead. The field is assigned
    /// directly, so nothing is saved or notified here beyond what the list move already did.
    /// </summary>
    public void HideRunRepetition(string name)
    {
      mMoveRunEventBetweenLists(name, mVisibleRunRepetitions, mHiddenRunRepetitions);

      if (mActiveRunRepetition.Name == name)
      {
        mActiveRunRepetition = mGetRunRepetitionByName(AteConstants.RUN_UNTIL_ONCE);
      }
    }

    public void HideRunEvent(string name)
    {
      mMoveRunEventBetweenLists(name, mVisibleRunEvents, mHiddenRunEvents);
    }

    /// <summary>
    /// Skipped while the harness is not loaded or a project is loading, the same guard Save uses.
    /// Only one active event is replaced per call. Activating a new primary already clears the
    /// secondary, so the secondary check runs only when the primary was fine. Otherwise this always
    /// ends with a save and notification.
    /// </summary>
    public void UpdateRunEventAvailability()
    {
      if (!Settings.GetInstance().TestHarnessLoaded || RalroTra.Utils.LoadingProject)
      {
        return;
      }

      if (mRunEventActionEnabled)
      {
        if (mActiveEventBecameUnavailable(mActivePrimaryRunEvent))
        {
          string deactivateCaption = mActivePrimaryRunEvent.Name;
          // The default depends on the store mode: Pass for Best, Fail for every other mode.
          ActivatePrimaryRunEvent(mMakeDefaultPrimaryEventName());
          string msg =
            "The Run Event '" + deactivateCaption + "' is no longer available. A default event has been activated." +
            "\n\nSee the 'Run Tests' tab to change this setting.";
          RalroTra.UserMsg.Tell(msg, RalroTra.UserMsg.EMsgType.Info);
        }
        else if (mActiveEventBecameUnavailable(mActiveSecondaryRunEvent))
        {
          string deactivateCaption = mActiveSecondaryRunEvent.Name;
          ActivateSecondaryRunEvent(AteConstants.RUN_UNTIL_NONE);
          string msg =
            "The Run Event '" + deactivateCaption + "' is no longer available. The secondary event has been deactivated." +
            "\n\nSee the 'Run Tests' tab to change this setting.";
          RalroTra.UserMsg.Tell(msg, RalroTra.UserMsg.EMsgType.Info);
        }
      }

      mChanged();
    }
    #endregion
    #region "Events"

    /// <summary>
    /// Raised after every saved change, including a cancelled store-mode change, so listeners can
    /// re-read the whole model.
    /// </summary>
    public event EventHandler ModelChanged;
    #endregion

    #region "Accumulator configuration methods"
    /// <summary>
    /// Changing modes requires clearing existing results. With discardUnsaved set, they are cleared
    /// without asking. Otherwise the user is asked, and Cancel is the default button.
    /// </summary>
    public void SetStoreMode(StoreModeType mode, bool discardUnsaved)
    {
      if (mStoreMode == mode)
      {
        return;
      }

      if (mResultManager.ResultsExist)
      {
        DialogResult result = discardUnsaved ? DialogResult.OK : RalroTra.UserMsg.Ask("Existing test results must be deleted to allow a Store Mode change." +
                          "\n\nClick 'OK' to delete ALL test results now" + "\nClick 'Cancel' to abort this change.",
                          "Delete Existing Test Results?",
                          MessageBoxButtons.OKCancel,
                          MessageBoxDefaultButton.Button2);

        if (result == DialogResult.OK)
        {
          mResultManager.ClearResults();
        }
        else
        {
          // The mode is left unchanged, but listeners are still notified so they show the old mode
          // again.
          mChanged();
          return;
        }
      }

      mStoreMode = mode;
      // The default primary event and event availability depend on the store mode, so they are
      // rechecked after it changes.
      UpdateRunEventAvailability();
      mChanged();
    }
    #endregion
    #region "Run event configuration methods"

    #region "Private: register run events"

    /// <summary>
    /// Unlike RegisterRunEvent, there is no duplicate-name check, and the change is saved at once.
    /// </summary>
    private void mRegisterRunRepetition( RunEvent definition)
    {
      definition.ModelChanged += RunUntilDefinition_Changed;
      definition.ResetBase();
      mVisibleRunRepetitions.Add(definition);
      mChanged();
    }
    #endregion

    #region "Public: activate run events"

    /// <summary>
    /// Only visible repetitions can be activated, matched by trimmed, case-insensitive name. Hidden
    /// or unknown names throw. For example, activating Once while Test Plan mode has hidden it
    /// throws.
    /// </summary>
    public void ActivateRunRepetition(string name)
    {
      RunEvent definition = mGetVisibleRunRepetitionDefinition(name);

      if (definition.Name == AteConstants.RUN_UNTIL_NONE)
      {
        throw new ArgumentException("Run repetition " + name + " does not exist.");
      }
      else
      {
        mActiveRunRepetition = definition;

        mChanged();
      }
    }

    /// <summary>
    /// Searches hidden and visible repetitions first, then hidden and visible events. An unknown
    /// name throws instead of returning an empty array.
    /// </summary>
    public RunConfigParameter[] GetConfigurationParameters(string name)
    {
      RunEvent definition = mGetRunUntilDefinition(name);

      if (definition.Name == AteConstants.RUN_UNTIL_NONE)
      {
        throw new ArgumentException("Run config " + name + " does not exist.");
      }
      else
      {
        return definition.ConfigurationParameters.Parameters;
      }
    }

    /// <summary>
    /// "None" is ignored here, in any case, so the current primary is kept, because a primary event
    /// is required.
    /// </summary>
    public void ActivatePrimaryRunEvent(string name)
    {
      if (name.ToLower() == AteConstants.RUN_UNTIL_NONE.ToLower())
      {
        return;
      }
      mActivateRunEvent("primary", name);
    }

    /// <summary>
    /// Null or empty clears the secondary event by activating the "None" entry.
    /// </summary>
    public void ActivateSecondaryRunEvent(string name)
    {
      if (string.IsNullOrEmpty(name))
      {
        name = AteConstants.RUN_UNTIL_NONE;
      }
      mActivateRunEvent("secondary", name);
    }
    #endregion
    #endregion

    #region "Persistence methods"
    /// <summary>
    /// Overwrites run.dat in UTF-16 with the store mode, the RunUntil block (repetition, action
    /// with its enabled flag, e-mail settings), the active event names, and then one element per
    /// definition written by its own ToXml. Any write error propagates to the caller, and the
    /// finally block still closes the file.
    /// </summary>
    public void Save()
    {
      if (!Settings.GetInstance().TestHarnessLoaded || RalroTra.Utils.LoadingProject)
      {
        return;
      }

      string runPersistenceFile = Path.Combine(Settings.GetInstance().ProjectDir, PERSISTENCE_FILENAME);

      XmlTextWriter writer = null;
      try
      {
        // Creating the writer truncates any existing file, so a failure part way through leaves an
        // incomplete file behind.
        writer = new XmlTextWriter(runPersistenceFile, System.Text.Encoding.Unicode);
        writer.Formatting = Formatting.Indented;

        // Use automatic indentation for readability.
        writer.WriteStartDocument();
        writer.WriteStartElement(XML_ELEMENT_RUN_MODEL);

        writer.WriteStartAttribute("", XML_ATTRIBUTE_FILE_VERSION, "");
        writer.WriteString(FILE_VERSION.ToString());
        writer.WriteEndAttribute();

        writer.WriteStartElement(XML_ELEMENT_STORE_MODE);
        writer.WriteString(StoreMode.ToString());
        writer.WriteEndElement();

        writer.WriteStartElement(XML_ELEMENT_RUN_UNTIL);

        writer.WriteStartElement(XML_ELEMENT_RUN_UNTIL_REP);
        // Only the name is stored. Load resolves it again among visible repetitions.
        writer.WriteString(RunEvent.RepetitionDefinition.Name);
        writer.WriteEndElement();

        writer.WriteStartElement(XML_ELEMENT_RUN_UNTIL_EVENT_ACTION);
        writer.WriteStartAttribute("", XML_ATTRIBUTE_RUN_UNTIL_EVENT_ACTION_ENABLED, "");
        writer.WriteString(RunEventActionEnabled.ToString());
        writer.WriteEndAttribute();
        writer.WriteString(RunEventAction.ToString());
        writer.WriteEndElement();

        writer.WriteStartElement(XML_ELEMENT_RUN_UNTIL_EVENT_EMAIL);
        writer.WriteStartAttribute("", XML_ATTRIBUTE_RUN_UNTIL_EVENT_EMAIL_ENABLED, "");
        writer.WriteString(EmailEnabled.ToString());
        writer.WriteEndAttribute();

        writer.WriteStartElement(XML_ELEMENT_RUN_UNTIL_EVENT_EMAIL_TO);
        writer.WriteString(Email.To);
        writer.WriteEndElement();

        writer.WriteStartElement(XML_ELEMENT_RUN_UNTIL_EVENT_EMAIL_FROM);
        writer.WriteString(Email.From);
        writer.WriteEndElement();

        writer.WriteStartElement(XML_ELEMENT_RUN_UNTIL_EVENT_EMAIL_SERVER);
        writer.WriteString(Email.Server);
        writer.WriteEndElement();

        writer.WriteEndElement();

        writer.WriteEndElement();

        writer.WriteStartElement(XML_ELEMENT_EVENT);

        writer.WriteStartElement(XML_ELEMENT_PRIMARY_EVENT);
        writer.WriteStartAttribute("", XML_ATTRIBUTE_NAME, "");
        writer.WriteString(mActivePrimaryRunEvent.Name);
        writer.WriteEndAttribute();
        writer.WriteEndElement();

        writer.WriteStartElement(XML_ELEMENT_SECONDARY_EVENT);
        writer.WriteStartAttribute("", XML_ATTRIBUTE_NAME, "");
        writer.WriteString(mActiveSecondaryRunEvent.Name);
        writer.WriteEndAttribute();
        writer.WriteEndElement();

        writer.WriteEndElement();

        RunEvent run;
        // Each definition writes its own parameter element. Load finds these elements by
        // RunEvent.XML_ELEMENT_PARAMETER_DEF and gives each one back to the definition with the
        // same name.
        foreach (string key in AllRunUntilDefinitions)
        {
          run = mGetRunUntilDefinition(key);
          run.ToXml(writer);
        }

        writer.WriteEndElement();
        writer.WriteEndDocument();
      }
      finally
      {
        if (writer != null)
        {
          writer.Close();
        }
      }
    }

    /// <summary>
    /// Always resets to defaults first. Returns true when the file is missing or loads fully. On
    /// any failure, it appends a message to errorMessage without replacing earlier text, resets
    /// again, and returns false.
    /// </summary>
    public bool Load(ref string errorMessage)
    {
      Reset();
      string runPersistenceFile = Path.Combine(Settings.GetInstance().ProjectDir, PERSISTENCE_FILENAME);

      if (!File.Exists(runPersistenceFile))
      {
        try
        {
          // Without a saved file, a numeric "RepetitiveRunCount" above 1 selects N Times with that
          // count. For example, "5" gives N Times with NumRuns 5, while "1" keeps Once.
          // Non-numeric text is ignored.
          int trialRepetitionCount = int.Parse(Config.GetInstance().GetVariable("RepetitiveRunCount"));
          if (trialRepetitionCount > 1)
          {
            ActivateRunRepetition(AteConstants.RUN_UNTIL_N_TIMES);
            mActiveRunRepetition.SetConfigurationParameter("NumRuns", trialRepetitionCount.ToString());
          }
        }
        catch (FormatException)
        {
        }
        //not an error because new runs shouldn't have a file
        return true;
      }

      var xmlDoc = new XmlDocument();
      // With no resolver, the document load does not fetch external DTDs or entities.
      xmlDoc.XmlResolver = null;
      xmlDoc.PreserveWhitespace = true;
      XmlAttributeCollection docAttributes;
      string fileVersion;
      int trialFileVersion;
      XmlNodeList configParams;
      string configName;
      RunEvent conditionConfig;

      try
      {
        xmlDoc.Load(runPersistenceFile);

        // Each Item(0) lookup returns null when the element is missing, and the resulting
        // exception sends control to the catch block that resets defaults.
        docAttributes = xmlDoc.GetElementsByTagName(XML_ELEMENT_RUN_MODEL).Item(0).Attributes;
        fileVersion = docAttributes.GetNamedItem(XML_ATTRIBUTE_FILE_VERSION).Value;
        trialFileVersion = int.Parse(fileVersion);

        configParams = xmlDoc.GetElementsByTagName(TestStepLib.RunUntil.RunEvent.XML_ELEMENT_PARAMETER_DEF);

        // Definition parameters are restored before the active selections, so availability checks
        // triggered below see the loaded parameters.
        foreach (XmlElement element in configParams)
        {
          configName = TestStepLib.RunUntil.RunEvent.NameFromXml(element);
          conditionConfig = mGetRunUntilDefinition(configName);
          conditionConfig.FromXml(element);
        }

        string storeModeString = xmlDoc.GetElementsByTagName(XML_ELEMENT_STORE_MODE).Item(0).InnerText;
        mStoreMode = (StoreModeType)Enum.Parse(typeof(StoreModeType), storeModeString, true);

        string runRepetition = xmlDoc.GetElementsByTagName(XML_ELEMENT_RUN_UNTIL_REP).Item(0).InnerText;
        // An unknown or hidden name yields RunEventNull here rather than throwing, so the active
        // repetition can end up as the null event.
        mActiveRunRepetition = mGetVisibleRunRepetitionDefinition(runRepetition);

        string runEventActionEnabled =
          xmlDoc.GetElementsByTagName(XML_ELEMENT_RUN_UNTIL_EVENT_ACTION).Item(0).Attributes.GetNamedItem(
            XML_ATTRIBUTE_RUN_UNTIL_EVENT_ACTION_ENABLED).InnerText;
        // Assigned through the property, so availability is rechecked and the model is saved and
        // notified at this point, before the remaining settings are read.
        RunEventActionEnabled = bool.Parse(runEventActionEnabled);

        string runEventAction = xmlDoc.GetElementsByTagName(XML_ELEMENT_RUN_UNTIL_EVENT_ACTION).Item(0).InnerText;
        RunEventAction = (RunEventActionType)Enum.Parse(typeof (RunEventActionType), runEventAction, true);

        string emailEnabled =
          xmlDoc.GetElementsByTagName(XML_ELEMENT_RUN_UNTIL_EVENT_EMAIL).Item(0).Attributes.GetNamedItem(
            XML_ATTRIBUTE_RUN_UNTIL_EVENT_EMAIL_ENABLED).InnerText;
        EmailEnabled = bool.Parse(emailEnabled);

        mEmail.To = xmlDoc.GetElementsByTagName(XML_ELEMENT_RUN_UNTIL_EVENT_EMAIL_TO).Item(0).InnerText;
        mEmail.From = xmlDoc.GetElementsByTagName(XML_ELEMENT_RUN_UNTIL_EVENT_EMAIL_FROM).Item(0).InnerText;
        mEmail.Server = xmlDoc.GetElementsByTagName(XML_ELEMENT_RUN_UNTIL_EVENT_EMAIL_SERVER).Item(0).InnerText;

        docAttributes = xmlDoc.GetElementsByTagName(XML_ELEMENT_PRIMARY_EVENT).Item(0).Attributes;
        string primaryRunEvent = docAttributes.GetNamedItem(XML_ATTRIBUTE_NAME).Value;
        // Assigned directly, so the availability check and secondary reset that
        // ActivatePrimaryRunEvent performs are skipped.
        mActivePrimaryRunEvent = mGetVisibleRunEventDefinition(primaryRunEvent);

        docAttributes = xmlDoc.GetElementsByTagName(XML_ELEMENT_SECONDARY_EVENT).Item(0).Attributes;
        string secondaryRunEvent = docAttributes.GetNamedItem(XML_ATTRIBUTE_NAME).Value;
        mActiveSecondaryRunEvent = mGetVisibleRunEventDefinition(secondaryRunEvent);
      }
      catch (Exception ex)
      {
        errorMessage += "The Run configuration could not be restored and has been reset to defaults.\n" +
                        "Details:\n" + ex.Message;

        Reset();
        return false;
      }

      mChanged();
      return true;
    }
    #endregion
    #region "Methods for TestSteps"
    /// <summary>
    /// A user stop, or a run ending with neither condition met, is reported as a user stop.
    /// Otherwise the reasons are listed: "Stop reason: Repetitions completed AND event" when both
    /// apply, or "Stop reason: Event" when only the stopping event fired, followed by the
    /// detected-events text.
    /// </summary>
    public string CompletionStatusMessage
    {
      get
      {
        bool manualStop = UserStopped || (!RunEvent.RepetitionDefinition.ConditionMet && !RunEvent.EventConditionMet);
        if (manualStop)
        {
          return "Run stopped by user.";
        }

        string maybeMessage = "Stop reason: ";

        if (RunEvent.RepetitionDefinition.ConditionMet)
        {
          maybeMessage += "Repetitions completed";
        }

        if (RunEventActionEnabled && RunEventAction == RunEventActionType.Stop && RunEvent.EventConditionMet)
        {
          maybeMessage += RunEvent.RepetitionDefinition.ConditionMet ? " AND event" : XML_ELEMENT_EVENT;
          maybeMessage += "\n\n" + RunEvent.MakeEventsDetectedMessage();
        }

        return maybeMessage;
      }
    }

    private bool mRepetitionPause;
    public bool RepetitionPause
    {
      get { return mRepetitionPause; }
      set { mRepetitionPause = value; }
    }

    public string RemainingEffortDescription
    {
      get { return RunEvent.GetRemainingEffortDescription(RunEventActionEnabled); }
    }

    private Test mCurrentTest;

    public Test CurrentTest
    {
      get { return mCurrentTest; }
      set { mCurrentTest = value; }
    }

    private bool mFinishRunInvisibly;
    public bool FinishRunInvisibly
    {
      get { return mFinishRunInvisibly; }
      set { mFinishRunInvisibly = value; }
    }

    private bool mStopRunOnTestAbort;
    public bool StopRunOnTestAbort
    {
      get { return mStopRunOnTestAbort; }
      set { mStopRunOnTestAbort = value; }
    }

    /// <summary>
    /// int.MaxValue means unlimited. Any smaller value caps N Times and hides Manual Stop (see
    /// mSetMaxTrialsPerRunInUi).
    /// </summary>
    private int mMaxTrialsPerRun = int.MaxValue;
    public int MaxTrialsPerRun
    {
      get { return mMaxTrialsPerRun; }
      // The visible and hidden lists feed the run dialog, so changes are marshalled to the
      // dialog's thread when called from elsewhere.
      set
      {
        if (mRunDialog != null && mRunDialog.InvokeRequired)
        {
          mRunDialog.Invoke(new AteDelegate.VoidInt(mSetMaxTrialsPerRunInUi), new object[] { value });
          return;
        }

        mSetMaxTrialsPerRunInUi(value);
      }
    }

    /// <summary>
    /// Only a change across the unlimited boundary toggles Manual Stop. For example, going from
    /// int.MaxValue to 100 hides it, 100 to 50 only lowers the cap, and 50 back to int.MaxValue
    /// shows it again.
    /// </summary>
    private void mSetMaxTrialsPerRunInUi(int value)
    {
      if (mMaxTrialsPerRun == value)
      {
        return;
      }

      if (mMaxTrialsPerRun == int.MaxValue && value < int.MaxValue)
      {
        HideRunRepetition(new RunEventManualStop().Name);
      }

      if (mMaxTrialsPerRun < int.MaxValue && value == int.MaxValue)
      {
        ShowRunRepetition(new RunEventManualStop().Name);
      }

      mUpdateRunRepNTimesMax(value);
      mMaxTrialsPerRun = value;
    }

    public void MakeNAResult()
    {
      mCurrentTest.ConfigureForNAResult();
    }

    /// <summary>
    /// Sleeps in chunks of at most one second so that a user stop ends the wait within about a
    /// second. For example, 2500 ms sleeps 1000, then 1000, then the remaining 500. A request of
    /// 1000 ms or less is one sleep and is not interrupted.
    /// </summary>
    public void Sleep(int remainingDurationInMiliseconds)
    {
      if (remainingDurationInMiliseconds <= 1000)
      {
        System.Threading.Thread.Sleep(remainingDurationInMiliseconds);
        return;
      }

      const int sleepMilisec = 1000;
      var currentMsSleepStep = sleepMilisec;

      while (remainingDurationInMiliseconds > 0)
      {
        System.Threading.Thread.Sleep(currentMsSleepStep);
        if (UserStopped)
        {
          return;
        }

        remainingDurationInMiliseconds -= currentMsSleepStep;
        if (remainingDurationInMiliseconds < sleepMilisec)
        {
          currentMsSleepStep = remainingDurationInMiliseconds;
        }
      }
    }

    public void SetUserStoppedFlag()
    {
      UserStopped = true;
    }

    public void UdaDebugRunEnded()
    {
      if (RalroTra.Utils.UserDefinedApp)
      {
        UserStopped = false;
      }
    }

    public void DoScopePreset()
    {
      RalroTra.Utils.DoScopeLightweightDefault(IOManager.I.Scope);
    }

    /// <summary>
    /// Subscriptions are passed straight through to RalroTra.Utils.PresetCompleted, so this class
    /// holds no handler list of its own.
    /// </summary>
    public event EventHandler PresetCompleted
    {
      add { RalroTra.Utils.PresetCompleted += value; }
      remove { RalroTra.Utils.PresetCompleted -= value; }
    }
    #endregion

    #region Methods for dependency injection
    /// <summary>
    /// Pushes the two stored providers into every definition reached through
    /// AllRunUntilDefinitions. Definitions registered after this call do not get them unless it
    /// runs again.
    /// </summary>
    public void ConfigureProviders()
    {

      foreach (string key in AllRunUntilDefinitions)
      {
        RunEvent run = mGetRunUntilDefinition(key);
        run.SetTestNameProvider(mTestNameProvider);
        run.SetSelectedTestIdListProvider(mSelectedTestIdsProvider);
      }
    }
    #endregion

    #region "Methods for System Configuration"

    /// <summary>
    /// Restores defaults: store mode Worst, every listed definition reset, Once active, action Stop
    /// but disabled, e-mail off and cleared, and the store-mode default primary event. Each
    /// property set here saves and notifies on its own.
    /// </summary>
    public void Reset()
    {
      mStoreMode = StoreModeType.Worst;
      foreach (string key in AllRunUntilDefinitions)
      {
        RunEvent run = mGetRunUntilDefinition(key);
        run.ResetBase();
      }

      UpdateRunEventAvailability();
      // Assumes Once is visible. ActivateRunRepetition throws for a hidden name.
      ActivateRunRepetition(AteConstants.RUN_UNTIL_ONCE);
      RunEventAction = RunEventActionType.Stop;
      RunEventActionEnabled = false;
      EmailEnabled = false;
      mEmail = new EmailInfo();

      ActivatePrimaryRunEvent(mMakeDefaultPrimaryEventName());
    }

    public void SetSelectedTestIdListProvider(ISelectedTestIdsProvider provider)
    {
      mSelectedTestIdsProvider = provider;
    }

    public void SetTestNameProvider(ITestNameProvider provider)
    {
      mTestNameProvider = provider;
    }

    private IResultsManager mResultManager;
    public void SetResultStatusProvider(IResultsManager provider)
    {
      mResultManager = provider;
    }
    #endregion

    #region "Private helpers and accessors"

    /// <summary>
    /// Unlike AvailableRunEventOptions, this does not filter by availability, so it includes the
    /// "None" entry and unavailable events.
    /// </summary>
    private List<string> mCopyVisibleRunEventOptions()
    {
      var conditionOptionsList = new List<string>();
      foreach (RunEvent run in mVisibleRunEvents)
      {
        conditionOptionsList.Add(run.Name);
      }

      return conditionOptionsList;
    }

    /// <summary>
    /// Names are resolved across all four lists. An unknown name resolves to RunEventNull and is
    /// ignored, and Remove does nothing if the event is not in fromList.
    /// </summary>
    private void mMoveRunEventBetweenLists(string name, ICollection<RunEvent> fromList, ICollection<RunEvent> toList)
    {
      RunEvent runEvent = mGetRunUntilDefinition(name);
      if (runEvent.Name == AteConstants.RUN_UNTIL_NONE)
      {
        return;
      }
      fromList.Remove(runEvent);
      toList.Add(runEvent);
      UpdateRunEventAvailability();
    }

    /// <summary>
    /// Unlike mGetRunRepetitionDefinition, this matches the exact name, with no trimming or case
    /// folding, and checks visible repetitions before hidden ones.
    /// </summary>
    private RunEvent mGetRunRepetitionByName(string name)
    {
      foreach (RunEvent run in mVisibleRunRepetitions)
      {
        if (run.Name == name)
        {
          return run;
        }
      }

      foreach (RunEvent run in mHiddenRunRepetitions)
      {
        if (run.Name == name)
        {
          return run;
        }
      }

      return new RunEventNull();
    }

    private string mMakeDefaultPrimaryEventName()
    {
      if(StoreMode == StoreModeType.Best)
      {
        return AteConstants.RUN_UNTIL_PASS;
      }
      return AteConstants.RUN_UNTIL_FAIL;
    }

    /// <summary>
    /// An unavailable event is not activated. The user sees a warning, and listeners are still
    /// notified so a selector can revert. A new primary clears the secondary, since secondary
    /// choices depend on primary compatibility.
    /// </summary>
    private void mActivateRunEvent(string primarySecondary, string name)
    {
      RunEvent runEvent = mGetVisibleRunEventDefinition(name);

      if (!runEvent.IsAvailable())
      {
        string notAvailMsg = mMakeRunConditionUnavailabilityMessage(name);
        RalroTra.UserMsg.Tell(notAvailMsg, RalroTra.UserMsg.EMsgType.Warning);
        mChanged();
        return;
      }

      if (primarySecondary == "primary")
      {
        if (runEvent.Name == AteConstants.RUN_UNTIL_NONE)
        {
          throw new ArgumentException("Run event '" + name + "' does not exist");
        }
        else
        {
          mActivePrimaryRunEvent = runEvent;
          mActiveSecondaryRunEvent = new RunEventNull();
        }
      }
      else
      {
        mActiveSecondaryRunEvent = runEvent;
      }

      mChanged();
    }

    private void RunUntilDefinition_Changed(object sender, EventArgs e)
    {
      mChanged();
    }

    /// <summary>
    /// The "None" selection never counts as unavailable, so a cleared secondary never triggers a
    /// replacement.
    /// </summary>
    private static bool mActiveEventBecameUnavailable(RunEvent definition)
    {
      if (definition.Name.ToLower() == AteConstants.RUN_UNTIL_NONE.ToLower())
      {
        return false;
      }

      return !(definition.IsAvailable());
    }

    /// <summary>
    /// Every model change persists at once (subject to Save's guard) before listeners are notified,
    /// so a handler reading the file sees the new state.
    /// </summary>
    private void mChanged()
    {
      Save();

      if (ModelChanged != null)
      {
        ModelChanged(this, new EventArgs());
      }
    }


    private RunEvent mGetVisibleRunUntilDefinition(string name)
    {
      RunEvent runEvent = mGetVisibleRunRepetitionDefinition(name);

      if (runEvent.Name == AteConstants.RUN_UNTIL_NONE)
      {
        runEvent = mGetVisibleRunEventDefinition(name);
      }
      return runEvent;
    }

    /// <summary>
    /// Searches hidden then visible repetitions, then hidden then visible events. The first match
    /// by trimmed, case-insensitive name wins, and a total miss returns RunEventNull.
    /// </summary>
    private RunEvent mGetRunUntilDefinition(string name)
    {
      RunEvent runEvent = mGetRunRepetitionDefinition(name);

      if (runEvent.Name == AteConstants.RUN_UNTIL_NONE)
      {
        runEvent = mGetRunEventDefinition(name);
      }
      return runEvent;
    }

    private RunEvent mGetVisibleRunRepetitionDefinition(string name)
    {
      name = name.Trim();
      foreach (RunEvent run in mVisibleRunRepetitions)
      {
        if (run.Name.ToLower() == name.ToLower())
        {
          return run;
        }
      }

      return new RunEventNull();
    }

    private RunEvent mGetRunRepetitionDefinition(string name)
    {
      name = name.Trim();
      foreach (RunEvent run in mHiddenRunRepetitions)
      {
        if (run.Name.ToLower() == name.ToLower())
        {
          return run;
        }
      }

      return mGetVisibleRunRepetitionDefinition(name);
    }

    private RunEvent mGetVisibleRunEventDefinition(string name)
    {
      name = name.Trim();
      foreach (RunEvent run in mVisibleRunEvents)
      {
        if (run.Name.ToLower() == name.ToLower())
        {
          return run;
        }
      }

      return new RunEventNull();
    }

    private RunEvent mGetRunEventDefinition(string name)
    {
      name = name.Trim();
      foreach (RunEvent run in mHiddenRunEvents)
      {
        if (run.Name.ToLower() == name.ToLower())
        {
          return run;
        }
      }

      return mGetVisibleRunEventDefinition(name);
    }

    /// <summary>
    /// Returns empty when the name is currently available. Otherwise it returns the matching
    /// visible event's requirement message, or a "does not exist" text when no visible event has
    /// that name.
    /// </summary>
    private string mMakeRunConditionUnavailabilityMessage(string name)
    {
      foreach (string option in AvailableRunEventOptions)
      {
        if (option.ToLower() == name.ToLower())
        {
          return string.Empty;
        }
      }

      string msg = string.Empty;
      foreach (RunEvent run in mVisibleRunEvents)
      {
        if (run.Name.ToLower() == name.ToLower())
        {
          msg = run.MakeAvailabilityRequirementsMessage();
        }
      }

      if (string.IsNullOrEmpty(msg))
      {
        msg = "Run event '" + name + "' does not exist.";
      }

      return msg;
    }

    /// <summary>
    /// Does nothing unless e-mail is enabled. "RunEnded" sends the completion summary, and any
    /// other action text is reported as a pause. Subject and body are set on mEmail before Email
    /// builds the copy that is sent. Send failures are written to the console and not rethrown.
    /// </summary>
    public void CheckDoEmail(string action)
    {
      if (!EmailEnabled)
      {
        return;
      }

      try
      {
        mEmail.Subject = "Email from Infiniium";
        string message;
        message = "Osilloscope: " + Environment.MachineName + "\n\nApplication: " +
                    Config.GetInstance().LongAppName + "\n\n";
      

        if (action == "RunEnded")
        {
          message += "Run ended.\n\n" + CompletionStatusMessage;
        }
        else
        {
          message += "Run paused.\n\n" + RunEvent.MakeEventsDetectedMessage();
        }
        mEmail.Body = message;
      
        RalroTra.Utils.SendEmail(Email);
      }
      catch(Exception e)
      {
        Console.WriteLine(e);
      }
    }
    #endregion

    #region "Ugly ATE-support stuff that we'd rather not support, but must to get around legacy issues"

    /// <summary>
    /// Builds the multi-line run summary. For example, Worst gives "- Store: details for up to N
    /// worst trials (margin)", and Event gives "... last event trials (recent)", where N is
    /// ComplianceReporter.NUM_EXTREME_TRIALS_TO_STORE. The repetition and event descriptions then
    /// follow.
    /// </summary>
    public string GetDescription()
    {
      string description = "- Store: details for up to " + ComplianceReporter.NUM_EXTREME_TRIALS_TO_STORE + " " + StoreModeAccumulationString.ToLower() +
                           " ";

      if (mStoreMode == StoreModeType.Event)
      {
        description += "event ";
      }
      description += "trials";

      switch (mStoreMode)
      {
        case StoreModeType.Best:
        case StoreModeType.Worst:
          description += " (margin)";
          break;
        case StoreModeType.Event:
        case StoreModeType.Last:
          description += " (recent)";
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      description += "\r\n- Run test" + (TestPlanMgr.I.TestPlanRunEnabled ? " plan" : string.Empty) + "s:";

      // With the Stop action, the repetition and the event are alternatives, so each goes on its
      // own line joined by "OR".
      if (RunEventActionEnabled && RunEventAction == RunEventActionType.Stop)
      {
        description += "\r\n  " + RunEvent.RepetitionDefinition.Description;
        description += "\r\n  OR";
        description += "\r\n  until event detected";
      }
      else
      {
        description += " " + RunEvent.RepetitionDefinition.Description;
      }

      if (RunEventActionEnabled && RunEventAction == RunEventActionType.Pause)
      {
        description += "\r\n  Pause if event detected";
      }

      description += RunEvent.GetRepetitionConfigurationDescription();

      if (RunEventEnabled)
      {
        description += RunEvent.GetEventDescription();
      }

      description += RunEvent.GetEventConfigurationDescription();

      return description;
    }

    /// <summary>
    /// Expects "prefix_definition_parameter", trimmed and matched without regard to case, such as
    /// "RunRep_X_Y" giving tokens "runrep", "x" and "y". Anything that does not split into exactly
    /// three tokens is rejected, so a definition or parameter name containing an underscore cannot
    /// be addressed this way.
    /// </summary>
    public bool ConfigExists(string name)
    {
      string[] tokens = mParseConfigName(name);

      if (tokens.Length != 3)
      {
        return false;
      }

      RunEvent definition;

      if (tokens[0] == CONFIG_PREFIX_RUNREP.ToLower())
      {
        definition = mGetRunRepetitionDefinition(tokens[1]);
      }
      else if (tokens[0] == CONFIG_PREFIX_RUNEVENT.ToLower())
      {
        definition = mGetRunEventDefinition(tokens[1]);
      }
      else
      {
        return false;
      }

      foreach (RunConfigParameter parameter in definition.ConfigurationParameters.Parameters)
      {
        if (parameter.Name.ToLower() == tokens[2])
        {
          return true;
        }
      }

      return false;
    }

    private static string[] mParseConfigName(string name)
    {
      name = name.Trim().ToLower();
      return name.Split(new char[] {'_'});
    }

    public string GetConfig(string name)
    {
      if (!ConfigExists(name))
      {
        return string.Empty;
      }

      string[] tokens = mParseConfigName(name);
      string result = mGetConfig(tokens);
      return result;
    }

    /// <summary>
    /// Scans every listed definition. If more than one name matched, the last match's value would
    /// win, and an unmatched name gives an empty string.
    /// </summary>
    private string mGetConfig(string[] tokens)
    {
      string value = string.Empty;

      foreach (string key in AllRunUntilDefinitions)
      {
        RunEvent run = mGetRunUntilDefinition(key);
        if (run.Name.ToLower() == tokens[1])
        {
          value = run.GetConfigurationParameter(tokens[2]);
        }
      }

      return value;
    }

    public void SetConfig(string name, string value)
    {
      if (!ConfigExists(name))
      {
        return;
      }

      string[] tokens = mParseConfigName(name);

      mSetConfig(tokens, value);
    }

    /// <summary>
    /// The prefix token is not checked here. Every listed definition whose name matches the second
    /// token receives the value.
    /// </summary>
    private void mSetConfig(string[] tokens, string value)
    {
      foreach (string key in AllRunUntilDefinitions)
      {
        RunEvent run = mGetRunUntilDefinition(key);

        if (run.Name.ToLower() == tokens[1])
        {
          run.SetConfigurationParameter(tokens[2], value);
        }
      }
    }



    public IEnumerable<ConfigInfo> GetConfigInfo()
    {
      var configInfos = new List<ConfigInfo>();
      var runEventNames = new List<string>();

      RunEvent run;
      foreach (string key in AllRunEventDefinitions)
      {
        run = mGetRunUntilDefinition(key);

        runEventNames.Add(run.Name);

        foreach (RunConfigParameter param in run.ConfigurationParameters.Parameters)
        {
          ConfigInfo configInfo = new ConfigInfo("Run Tests",
                                                 "RunEvent_" + key + "_" + param.Name,
                                                 run.GetConfigurationParameterOptions(param.Name).AsReadOnly(),
                                                 "RunEvent=" + run.Name + ": " + param.Caption,
                                                 param.Description,
                                                 false, true);
          configInfos.Add(configInfo);
        }
      }


      {
        ConfigInfo configInfo = new ConfigInfo("Run Tests",
                                               "RunEvent",
                                               runEventNames.AsReadOnly(),
                                               XML_ELEMENT_EVENT,
                                               "Names of events that can be used with the StoreMode=Event or RunUntil RunEventAction options",
                                               false, true);
        configInfos.Add(configInfo);


        return configInfos;
      }
    }

    /// <summary>
    /// Returns the options of the first matching definition, or an empty array when the config name
    /// is not recognized.
    /// </summary>
    public string[] GetConfigOptions(string name)
    {
      var options = new string[0];

      if (!ConfigExists(name))
      {
        return options;
      }

      string[] tokens = mParseConfigName(name);

      foreach (string key in AllRunUntilDefinitions)
      {
        RunEvent run = mGetRunUntilDefinition(key);
        if (run.Name.ToLower() == tokens[1])
        {
          options = run.GetConfigurationParameterOptions(tokens[2]).ToArray();
          return options;
        }
      }

      return options;
    }

    public void OnRunPaused()
    {
      CheckDoEmail("RunPaused");
    }

    /// <summary>
    /// Clears the per-run flags after the e-mail, so the next run starts without a pending user
    /// stop and is not hidden.
    /// </summary>
    public void OnRunEnded()
    {
      CheckDoEmail("RunEnded");
      UserStopped = false;
      FinishRunInvisibly = false;
    }
    #endregion
  }
}
