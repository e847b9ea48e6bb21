using System;
using TestStepLib.Objects;

namespace Agilent.Logic.Apps.DDR
{
    /// <summary>
    /// Implement global events here, found in "Program>Tell me more>On-Nn Functions"
    /// </summary>
    public class AppEvents : AppEventSink
    {
        /// <summary>Fires early, starts state = eLoaded.  Invoked asynchronously, starting state undefined.</summary>
        public override void OnAppStartup()
        {
            MainModel.I.OnAppStartup();
        }

        /// <summary>Fires, state = eStarted, after OnAppStartup, OnLoadProject, and OnProjectLoaded.  Invoked asynchronously, starting state undefined.</summary>
        public override void OnAppStarted()
        {
            MainModel.I.OnAppStarted();
        }


        public override ProjectAccess OnLoadProject(Version versionOfProjectBeingLoaded)
        {
            bool cantAccessProject = true;
            if (versionOfProjectBeingLoaded.Major < 1)
            {
                cantAccessProject = false;
            }
            return cantAccessProject ? ProjectAccess.ReadOnly : ProjectAccess.Full;
        }

        /// <summary>Fires, state=eProjectLoaded, after app loads a project file.  Invoked asynchronously, starting state=eStarted.</summary>
        public override void OnProjectLoaded()
        {
            MainModel.I.OnProjectLoaded();
        }
        /// <summary>Fires when app creates new project.  change to AppState.eProjectLoaded.  Invoked asynchronously, starting state undefined.</summary>
        public override void OnNewProjectCreated()
        {
            MainModel.I.OnNewProjectCreated();
        }

        /// <summary>Fires just before a test run, change to AppState.eRunning.  Invoked asynchronously, starting state=eProjectLoaded.</summary>
        public override void OnStartingRun()
        {
            MainModel.I.OnStartingRun();
        }

        /// <summary>Fires before each number of iterations execution.  Invoked synchronously, starting state=eRunning.</summary>
        public override void OnStartingTrial()
        {
            MainModel.I.OnStartingTrial();
        }

        /// <summary>Fires before test execution.  Invoked synchronously, starting state=eRunning.</summary>
        public override void OnStartingTest()
        {
        }
        /// <summary>Fires after test execution.  change to AppState.eProjectLoaded.  Invoked synchronously, starting state=eRunning.</summary>
        public override void OnRunEnded()
        {
        }

        /// <summary>Fires when the app is exiting.  change to AppState.eTerminating.  Invoked synchronously, starting state undefined.</summary>
        public override void OnAppExit()
        {
            MainModel.I.OnAppExit();
        }

        /// <summary>Fires if AppInfo.AppVersion not defined, before OnAppStartup.</summary>
        public override void OnNeedUserDefinedAppInfo()
        {
            ZenriVio.Framework.FW.AppInfo.ForceReleaseVersion = true;
        }
    }
}
