/*
 * Hands out Sicl connections: a Scope connection, or one chosen by device name, optionally with an
 * explicit address, plus address lookup and external-device selection.
 */
using RalroTra;


namespace TestStepLib
{
    public interface IIOManager
    {
        RalroTra.Sicl Scope { get; }

        RalroTra.Sicl GetConnection(string deviceName);
        RalroTra.Sicl GetConnection(string deviceName, string address );
        string GetAddress(string deviceName);
        void EnableExternalDeviceChecking(Sicl device, bool enabled);
        string ChooseExternalDevice();
    }
}
