/*
 * Model of a test run that GUIs can drive: current connection and preset options, registration and
 * visibility of run events, report output such as screenshots, text items and tables, a step
 * progress indicator, user-stop handling, N/A results, sleeping, and a limit on trials per run.
 * PresetCompleted is raised around the scope preset requested through DoScopePreset.
 */
using System;

namespace TestStepLib.Objects
{
    /// <summary>
    /// A model interface with no View interface, allowing
    /// a number of GUIs to be developed rapidly against it.
    /// </summary>
    public interface IRun
    {
        string CurrentConnection { get; set; }
        bool ScopeDefaultIncludesPreset { get; set; }
        void ShowRunDialog(bool show);
        /// <summary>
        /// RegisterRunEvent adds a definition, while HideRunEvent and ShowRunEvent refer to run
        /// events by name.
        /// </summary>
        void RegisterRunEvent(RunUntil.RunEvent definition);
        void UpdateRunEventAvailability();
        void HideRunEvent(string name);
        void ShowRunEvent(string name);
        string GenerateScreenShot(string imageName);
        void ReportTextItem(string caption, string value);
        void ReportTextItem(ReportTextItemOptions options);
        void ReportTable(Agilent.Infiniium.AppFW.Remote.TableData table);
        void ConfigureTestStepProgressIndicator(double granularity, double frequency);
        double TestStepProgress { get; set; }
        void AbortRunIfUserStopped();
        bool UserStopped { get; }
        bool FinishRunInvisibly { get; set; }
        void MakeNAResult();
        void Sleep(int milliseconds);
        void SetUserStoppedFlag();
        void DoScopePreset();

        event EventHandler PresetCompleted;
        int MaxTrialsPerRun { get; set; }
    }
}
