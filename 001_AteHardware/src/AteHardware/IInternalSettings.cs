namespace Agilent.Infiniium.AppFW.Basics {
    public interface IInternalSettings {

        bool ForceReleaseLookAndFeel { get; }
        bool GenerateRemoteInfoDocs { get; }
        bool PrintAllConfigInfo { get; }
        bool InhibitScreenCapture { get; }
        bool AnalyzeTimeouts { get; }
        int TraceTestStepFlow { get; }
        bool NoScope { get; }
        bool ExposeInternalVariables { get; }
        bool DisableUserDefinedLimits { get; }

        // Lets applets register properties that can be set from the config file.
        void AddProperty(string publishedName, object owner, string actualName);
    }
}
