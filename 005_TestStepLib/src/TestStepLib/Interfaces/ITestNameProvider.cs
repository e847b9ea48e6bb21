/*
 * Turns an integer test ID into a display name for that test.
 */
namespace TestStepLib.Objects
{
    public interface ITestNameProvider
    {
        string TestIdToName(int testtId);
    }
}
