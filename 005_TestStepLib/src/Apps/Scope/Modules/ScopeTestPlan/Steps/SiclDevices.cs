/*
 * Keeps a process-wide table of SiclDevice objects keyed by DeviceName. Assigning the Devices
 * property fills this table, for example when ReadFromFile deserializes the configuration file
 * through it. The table and the device array are static, so every instance shares them.
 * ReadFromFile replaces the singleton but never clears the table: entries from earlier loads
 * remain unless a new device with the same name overwrites them.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using RalroTra;

namespace TestStepLib
{
    public class SiclDevices
    {
        static Hashtable mDeviceTable = new Hashtable();
        static SiclDevice[] mDevices;
        static SiclDevices sDevices = new SiclDevices();

        [XmlArrayItem("Device")]
        public SiclDevice[] Devices
        {
            get { return mDevices; }
            set
            {
                mDevices = value;
                // A null array throws NullReferenceException here. When names repeat, the later
                // device wins in the table, while mDevices keeps both.
                foreach (SiclDevice dev in value)
                {
                    // Devices with a null name are kept in the array but never enter the table.
                    SetDevice(dev.DeviceName, dev);
                }
            }
        }

        public void WriteExample(string filename)
        {
            // Overwrites the shared device array and registers a default SiclDevice, so calling
            // this also changes what GetDevice returns.
            Devices = new SiclDevice[] { new SiclDevice() };
            TestList.SendObjectToFile(this, typeof(SiclDevices), filename);
        }

        /// <summary>
        /// Returns null for a null name or a name that was never registered, never throwing on a
        /// lookup.
        /// </summary>
        public static SiclDevice GetDevice(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (mDeviceTable.ContainsKey(name))
            {
                return (SiclDevice)mDeviceTable[name];
            }
            return null;
        }

        public static SiclDevice ScopeDevice
        {
            get { return GetDevice("scope"); }
        }

        static void SetDevice(string Name, SiclDevice Device)
        {
            if (Name == null)
            {
                return;
            }
            if (mDeviceTable.ContainsKey(Name))
            {
                mDeviceTable[Name] = Device;
            }
            else
            {
                mDeviceTable.Add(Name, Device);
            }
        }

        public static SiclDevices GetInstance()
        {
            return (sDevices);
        }

        private SiclDevices()
        {
        }

        public static void ReadFromFile(string fileName)
        {
            try
            {
                // The as cast gives null when the file deserializes to some other type, so the
                // singleton can become null.
                sDevices = Utils.GetObjectFromFile(typeof(SiclDevices), Settings.GetInstance().ConfigDir, fileName) as SiclDevices;
            }
            catch (System.IO.FileNotFoundException e)
            {
                // Only a missing file is wrapped; parse errors and other exceptions propagate
                // unchanged.
                throw new Exception("Required file (devices.xml) not present", e);
            }
        }
    }
}
