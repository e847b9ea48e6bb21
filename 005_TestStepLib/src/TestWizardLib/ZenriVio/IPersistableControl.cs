/*
 * Control whose setting persists through a config variable, exposes remote label, hint and
 * choices, validates values, and raises ResetConnection.
 */
using System;


namespace TestStepLib.Objects
{
    public interface IPersistableControl
    {
        string RemoteLabel { get; }
        string RemoteDescription { get; }
        string RemoteHint { get; }

        bool DebugOnly { get;  }
        string ConfigVar { get; }

        void PersistSetting();
        void SyncWithPersistedValue(bool initializing);
        void ClearSetting();

        string[] RemoteChoiceList { get; }
        event EventHandler ResetConnection;

        bool IsValueValid(string value);
    }
}
