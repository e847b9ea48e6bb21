/*
 * Pairs a test ID with a named external device, a DoCheck flag and a Sicl field that starts as
 * null.
 */
using RalroTra;

namespace TestStepLib
{
    public class ExternalDeviceTestPair
    {
        public readonly int TestID;
        public readonly string DeviceName = string.Empty;
        public bool DoCheck;
        public Sicl Device = null;

        public ExternalDeviceTestPair( int testId, string deviceName )
        {
            TestID = testId;
            DeviceName = deviceName;
        }
     }
}
