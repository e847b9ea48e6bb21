using System;
using System.ComponentModel;
using System.IO;
using Agilent.Infiniium.AppFW.Remote.Advanced;
using Agilent.Infiniium.AppFW.Remote.ContextHelp;

namespace Agilent.Infiniium.AppFW.Remote
{
    public interface IRemoteAte
    {
        InfiniiSimOptions GetInfiniiSimSettings(int scopeChannel);
        void SetInfiniiSimSettings(int scopeChannel, InfiniiSimOptions settings);

        /// <summary>
        /// The version of the Remote AFW that this instance of AFW-Remote is based on.
        /// </summary>
        Version RemoteInterfaceVersion { get; }

        /// <summary>
        /// The version string of this App.  Suggest using MajorNum.MinorNum.BuildNum.
        /// Recommend tieing to the build version number of the product.
        /// </summary>
        Version ApplicationVersion { get; }

        string ApplicationName { get; }

        /// <summary>
        /// Returns an object reference to the object oriented Note: Obsolete
        /// </summary>
        [Obsolete("Now use method GetCurrentOptions(\"TestsInfo\") and cast return objects to type \"TestInfo\".")]
        TestInfo[] AvailableTests { get; }
        /// <summary>
        /// Returns an object reference to the object
        /// oriented Note: Obsolete
        /// </summary>
        [Obsolete("Now use method GetAllOptions(\"ConfigsInfo\") and cast return objects to type \"ConfigInfo\".")]
        ConfigInfo[] ConfigsInfo { get; }
        bool Running { get; }

        LimitSetInfo LimitSet { get; set; }
        string StoreMode { get; set; }
        [Obsolete("Now use properties \"RunRepetition\" and \"NumRuns\".")]
        StopCondition StopMode { get; set; }

        /// <summary>
        /// Run repetition may be one of the following values (not case-sensitive):
        /// "Stop" - the automation in the client application will not be run repeatedly.
        /// "Forever" - the automation in the client application will be run repeatedly
        /// until the Stop() method is called.
        /// "Repeat" - the automation in the client application will be run repeatedly
        /// until the n-th run is completed, where n is specified by the
        /// n parameter in the Run() method.
        /// </summary>
        string RunRepetition { get; set; }

        /// <summary>
        /// Run event action can be one of the following values (not case-sensitive):
        /// "EachTrial" - the test application will save results after each trial run.
        /// "EndOfRun" - the test application will save results after all trials in a
        /// run are completed.
        /// </summary>
        string RunEventAction { get; set; }

        /// <summary>
        /// Existing results action can be one of the following values:
        /// "Append" - the test application will append new results to any existing results.
        /// "Replace" - the test application will replace current results with new results.
        /// </summary>
        ExistingResultsAction ExistingResultsAction { get; set; }

        bool SuppressMessages { get; set; }
        CustomPromptAction ConnectionPromptAction { get; set; }
        CustomPromptAction SignalCheckFailAction { get; set; }
        bool SuppressSimpleMessages { get; set; }
        bool SuppressDataInputMessages { get; set; }
        MessageEventArgs[] SuppressedMessages { get; }

        /// <summary>Complete path location of project file.</summary>
        string ProjectPath { get; }
        bool DebugMode { get; set; }
        int[] SelectedTests { get; set; }
        int NumRuns { get; set; }
        bool RepetitionPause { get; set; }
        EmailInfo RunEmail { get; set; }
        bool RunEmailEnabled { get; set; }

        TestPlanOptions TestPlanSettings { get; set; }

        void Ping();

        /// <summary>
        /// Causes the client app to connect to the target device at the
        /// specified address. The address may be an IP address or a
        /// hostname.
        /// </summary>
        /// <param name="address">IP address or hostname of target device</param>
        void ConnectAppToInstrument(string address);

        /// <summary>
        /// Customizable version of the the call to connect an IDH app to its target instrument - currently the same as connectAppToInstrument()
        /// </summary>
        /// <param name="options">Required values are <code>Address</code></param>
        void ConnectAppToInstrumentCustom(ConnectOptions options);

        /// <summary>
        /// This method returns XML in string form as defined by the remote-
        /// interface spec for the requested element. Non-conforming strings can be
        /// handled by throwing the remote error code.
        /// This method will generate exceptions based on incorrect specification of
        /// remote command elements defined in the spec.
        /// 
        /// Valid examples are: "ProjectsInfo", "ResultsInfo" or "StatusInfo"
        /// </summary>
        /// <param name="elementName">
        /// The format of this paramater should be the name of the element and then
        /// an element with this name will be returned. Most of these elements also
        /// have children element, which are discussed in the document. eg: Strings:
        /// "ProjectsInfo", "ResultsInfo" or "StatusInfo"
        /// </param>
        /// <returns></returns>
        object[] GetAllOptions(string elementName);

        /// <summary>
        /// This method returns XML in string form as defined by the remote-
        /// interface spec for the requested element. Non-conforming strings can be
        /// handled by throwing the remote error code.
        /// This method will generate exceptions based on incorrect specification of
        /// remote command elements defined in the spec.
        /// 
        /// Valid examples are: "ProjectsInfo", "ResultsInfo" or "StatusInfo"
        /// </summary>
        /// <param name="elementGroupName">
        /// The format of this paramater should be
        /// the name of the element in a recommended format, and then an
        /// element with this name will be returned. Recommended format examples are:
        /// "Project[ProjectName="c:\myProject.proj"]", "[ResultName="c:\myResult.res"]"
        /// or "[Running=false]", "[Tests[NumRefModulationPowerFails=10]]".  Others
        /// allowed, but not guaranteed.
        /// Resulting member objects are specified to appear in a group, so member
        /// name is also required.
        /// </param>
        /// <returns></returns>
        object[] GetAllOptionsForMember(string elementGroupName, string memberName);

        /// <summary>
        /// This method returns XML in string form as defined by the remote-
        /// interface spec for the requested element. Non-conforming strings can be
        /// handled by throwing the remote error code.
        /// This method will generate exceptions based on incorrect specification of
        /// remote command elements defined in the spec.
        /// 
        /// Valid examples are: "ProjectsInfo", "ResultsInfo" or "StatusInfo"
        /// </summary>
        /// <param name="elementName">
        /// The format of this paramater should be the name of the element and then
        /// an element with this name will be returned. Most of these elements also
        /// have children element, which are discussed in the document. eg: Strings:
        /// "ProjectsInfo", "ResultsInfo" or "StatusInfo"
        /// </param>
        /// <returns></returns>
        object[] GetCurrentOptions(string elementName);

        string GetConfig(string configVariable);

        void SetConfig(string configVariable, string configValue);

        /// <summary>
        /// Return a list of test ids that need to be run prior
        /// to a test with id <paramref name="testId"/>.
        /// Useful for understanding how prerequisites among the tests exist
        /// and the remote interface needs to run tests in a specific order.
        /// </summary>
        /// <param name="testId"></param>
        /// <returns></returns>
        int[] GetPrereqIdsForTest(int testId);

        /// <summary>
        /// This method starts a test adverb. It returns under three different
        /// conditions:
        /// 1) If sucessful,
        /// 2) For error conditions where the adverb hasn't started, or
        /// 3) Some error concitions while the adverb is pending
        /// Scopes:   Not allowed in plopped local view
        /// Items:    Requires either active project or active result
        /// Dist App: Not allowed in Workstation Plug-in
        /// </summary>
        void Run();

        /// <summary>
        /// Optionally specifies how many total runs, and whether to pause before each run.
        /// </summary>
        /// <param name="options">Run options</param>
        void RunCustom(RunOptions options);

        /// <summary>
        /// This method stops the currently pending test adverb. If this command
        /// contacts the IDH quickly (within a few seconds) then the remote command
        /// return will return an error message indicating so. If
        /// the remote command returns, and the Run command ended, it will do so
        /// with an error message indicating that the Run command was stopped
        /// sucessfully.
        /// </summary>
        /// <returns></returns>
        bool Stop();
        FileStream GetRemoteFile(string remoteFileFullPath);
        ResultContainer GetResults();

        /// <summary>
        /// Provides a data object for options.
        /// Serialize and save the options for this
        /// data exchange; do not save any other
        /// DataPlus results."
        /// </summary>
        /// <param name="options"></param>
        /// <returns></returns>
        ResultContainer GetResultsCustom(ResultOptions options);

        void ClearAllResults();

        /// <summary>
        /// Saves the current project
        /// </summary>
        /// <param name="projectName">(optional) the path and name of the project file
        /// (i.e. "C:\myProject.proj").  Leaving this blank uses the existing
        /// project name.</param>
        string SaveProject(string projectName);
        string SaveProjectCustom(SaveProjectOptions saveProjectOptions);
        void OpenProject(string projectName);
        void OpenProjectCustom(OpenProjectOptions options);
        void NewProject(bool discardUnsavedSettingsAndResults);

        void ActivateLimitSetCustom(ActivateLimitSetOptions options);
        void SelectStoreModeCustom(SelectStoreModeOptions selectStoreModeOptions);
        void SendScpiCommand(string command);
        void SendScpiCommandCustom(SendScpiCommandOptions options);
        string SendScpiQuery(string query);
        string SendScpiQueryCustom(SendScpiQueryOptions options);

        void Hide();
        void Show();
        void Exit(bool discardUnsavedChangesAndResults, bool restorePreviousScopeSetup);

        string ExecuteArsl(string commandLine);

        #region Events Exposed to Clients

        [Browsable(false)]
        event EventHandler<RemoteAteEventArgs> ValidateClientsEvent;
        [Browsable(false)]
        event EventHandler<RemoteAteEventArgs> PingEvent;
        [Browsable(false)]
        event EventHandler<MessageEventArgs> MessageEvent;
        [Browsable(false)]
        event EventHandler<TestListChangedEventArgs> TestListChangedEvent;
        [Browsable(false)]
        event EventHandler ResultsChangedEvent;
        [Browsable(false)]
        event EventHandler<RemoteAteEventArgs> RunStoppingEvent;
        [Browsable(false)]
        event EventHandler<RemoteAteEventArgs> ClosingEvent;

        [Browsable(false)]
        void ReceiveRemoteResponse(MessageEventArgs args);

        #endregion
    }
}
