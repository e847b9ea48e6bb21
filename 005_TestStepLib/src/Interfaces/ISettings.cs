/*
 * Maps a configuration variable name to the name of its chosen setting.
 */
namespace TestStepLib
{
    public interface ISettings
    {
        string GetConfigChoiceName(string configVariableName);
    }
}
