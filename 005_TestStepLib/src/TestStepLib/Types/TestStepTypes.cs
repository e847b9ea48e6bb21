using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TestStepLib
{
    //MULTI TARGET Test Plan Extensions
    /// <summary>
    /// This enumerator indicates when to measure a compliance test.  Default behavior (PERMUTE_AFTER_RUN_GROUP)
    /// is after every group of tests that use the serialized logical expression is run.  PERMUTE_TEST_THEN_CONTINUE
    /// reconfigures the PCW after every test that uses the serialized logical expression is run.  The latter option
    /// can be used for time-critical tests where the history of compliance strings need to be taken into account.
    /// </summary>
    public enum PermuteType
    {
        PERMUTE_AFTER_RUN_GROUP,
        PERMUTE_TEST_THEN_CONTINUE
    };
}
namespace TestStepLib.RunUntil
{
    /// <summary>
    /// Interface for run event configurations, allowing the configuration to be generic and the IRunEvents 
    /// themselves to determine what Configuration values mean.
    /// 
    /// Initially implemented because the RunOptionsModel registers for the ConfigChanged events, but the RunOptionsModel has no
    /// knowledge of the objects that contain the underlying data that changed.  Each RunEvent varies, so there is no way for the
    /// RunOptionsModel to know about the field names that could have changed or what about the selection made its interesting 
    /// (the wrong combo box value (if so) was being chosen originally, so this new IRunEventParameterModel class has been created.
    /// 
    /// Which model, the WinForms model, the Infiniium model, whatever, differs, and each should show what the configured parameters value(s)
    /// are (i.e. the maximum trials, the maximum confidence, etc.) regardless of the underlying framework; if the Test Plan Manager changed
    /// them they will show up, if the combo box is closed for a test run the value can persist, etc..  As a side note, this idea was 
    /// inspired by the similar implementation IPersistableControl, a decoupling pattern allowing control and model to persist inter-dependency-free.
    /// </summary>
    public interface IRunEventParameterModel
    {
        string GetConfigurationParameter(string name);

        void SetConfigurationParameter(string name, string value);

        List<string> GetConfigurationParameterOptions(string parameterName);
        
        event EventHandler ModelChanged;

        string Name { get; }
    }
}
