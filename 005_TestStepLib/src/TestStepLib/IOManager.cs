/*
 * Keeps one open instrument connection per device name, defined in devices.xml and looked up
 * through SiclDevices, behind a single shared instance. The connection cache is filled lazily by
 * the one-name GetConnection; the scope properties and the no-argument overload all route through
 * it with the name "scope". The two-argument overload closes and drops a cached connection,
 * changes the device's address and then reconnects through the same lazy path.
 * ChooseExternalDevice lists VISA instruments in a modal dialog and returns the chosen SICL
 * address.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RalroTra;

namespace TestStepLib
{
    /// <summary>
    /// The program's instrument connections, one per device named in devices.xml.
    /// </summary>
    public class IOManager : IIOManager
    {
        private const string SCOPE_DEVICE_NAME = "scope";
        private static readonly IOManager sInstance = new IOManager();
        /// <summary>
        /// Keyed by device name; an empty or null name is turned into "scope" before any lookup, so
        /// "" and "scope" share one entry.
        /// </summary>
        private readonly Dictionary<string, Sicl> mConnections = new Dictionary<string, Sicl>();

        public static IOManager I
        {
            get { return sInstance; }
        }

        /// <summary>The connection to the oscilloscope.</summary>
        public Sicl Scope
        {
            get { return GetConnection(SCOPE_DEVICE_NAME); }
        }

        public Sicl GetConnection()
        {
            return Scope;
        }

        /// <summary>
        /// The connection to the named device (the scope when no name is given); it is opened on first use.
        /// </summary>
        public Sicl GetConnection(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                deviceName = SCOPE_DEVICE_NAME;
            }
            // The lock keeps two threads from both missing the cache and opening two connections
            // to the same device.
            lock (mConnections)
            {
                Sicl connection;
                if (!mConnections.TryGetValue(deviceName, out connection))
                {
                    SiclDevice device = mGetDevice(deviceName);
                    connection = new Sicl(device);
                    // If Connect throws, the connection is never stored, so the next call for this
                    // device tries again from scratch.
                    connection.Connect();
                    mConnections[deviceName] = connection;
                    if (deviceName == SCOPE_DEVICE_NAME)
                    {
                        // Cleared only when a new scope connection is made, not when a cached one
                        // is returned.
                        Utils.HostHardwareProfile = null;
                    }
                }
                return connection;
            }
        }

        /// <summary>
        /// Connects the named device at a new address; the address is kept for later connections.
        /// </summary>
        public Sicl GetConnection(string deviceName, string address)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                deviceName = SCOPE_DEVICE_NAME;
            }
            lock (mConnections)
            {
                Sicl old;
                // The old connection is closed before the address changes, so the cache never
                // holds a connection to the previous address.
                if (mConnections.TryGetValue(deviceName, out old))
                {
                    old.Close();
                    mConnections.Remove(deviceName);
                }
                mGetDevice(deviceName).FormattedAddress = address;
            }
            // Called after the lock is released; that overload takes the lock again, finds no
            // entry and connects at the new address.
            return GetConnection(deviceName);
        }

        public string GetAddress(string deviceName)
        {
            return mGetDevice(string.IsNullOrEmpty(deviceName) ? SCOPE_DEVICE_NAME : deviceName).FormattedAddress;
        }

        /// <summary>Turns the error checking of an external device's commands on or off.</summary>
        public void EnableExternalDeviceChecking(Sicl device, bool enabled)
        {
            if (enabled)
            {
                // Errors are resumed or suspended on the given connection itself, so only that
                // device is affected.
                device.ResumeErrors();
            }
            else
            {
                device.SuspendErrors();
            }
        }

        /// <summary>
        /// Lets the user choose one of the instruments found through VISA; returns its SICL address,
        /// or null when none is chosen.
        /// </summary>
        public string ChooseExternalDevice()
        {
            List<Visa.ExternalDeviceInfo> devices = Visa.FindConnectedDevices();
            using (Form dialog = new Form())
            {
                ListBox list = new ListBox();
                Button ok = new Button();
                Button cancel = new Button();
                dialog.Text = "Choose Instrument";
                dialog.ClientSize = new Size(500, 240);
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterParent;
                list.SetBounds(10, 10, 480, 180);
                foreach (Visa.ExternalDeviceInfo device in devices)
                {
                    // Items are added in the same order as devices, so a list index is also an
                    // index into devices.
                    list.Items.Add(device.SiclAddress + "    " + device.IDN.Trim());
                }
                if (devices.Count > 0)
                {
                    list.SelectedIndex = 0;
                }
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(330, 200, 75, 28);
                cancel.Text = "Cancel";
                cancel.DialogResult = DialogResult.Cancel;
                cancel.SetBounds(415, 200, 75, 28);
                dialog.Controls.AddRange(new Control[] { list, ok, cancel });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                // Pressing OK on an empty list leaves SelectedIndex at -1, which also returns
                // null.
                if (dialog.ShowDialog() != DialogResult.OK || list.SelectedIndex < 0)
                {
                    return null;
                }
                return devices[list.SelectedIndex].SiclAddress;
            }
        }

        private static SiclDevice mGetDevice(string deviceName)
        {
            SiclDevice device = SiclDevices.GetDevice(deviceName);
            if (device == null)
            {
                // An undefined name throws instead of returning null, so GetConnection and
                // GetAddress fail the same way.
                throw new Sicl.SiclIOException("The device '" + deviceName + "' is not defined in devices.xml");
            }
            return device;
        }
    }
}
