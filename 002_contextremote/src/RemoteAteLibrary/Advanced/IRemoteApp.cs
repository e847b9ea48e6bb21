/*
 * Declares the remote interface version and a Ping call that a remote application exposes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Agilent.Infiniium.AppFW.Remote.Advanced
{
    [Browsable(false)]
    public interface IRemoteApp
    {
        Version RemoteInterfaceVersion { get; }

        [Browsable(false)]
        void Ping();
    }
}
