/*
 * Runs a command file on a named SICL device. The device is looked up by DeviceName when that
 * property is set, or on first run if no device is cached yet. The step descriptor, with variables
 * substituted, is resolved as a path against the application's program-files directory and passed
 * to the connection's RunCmdFile. SICL I/O errors are shown to the user and make the step return
 * false, while an unknown device throws.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;
using RalroTra;
using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote;

namespace TestStepLib.Steps
{
    public class SiclCommandFile : TestStep
    {
        private SiclDevice mDevice = null;
        private string mDeviceName = "scope";
        [XmlAttribute("DeviceName")]
        public string DeviceName
        {
            get { return mDeviceName; }
            // Setting the name immediately repeats the lookup, so the cached device always follows
            // the current name, including when the attribute is set during XML deserialization.
            set { mDeviceName = value; mUpdateDevice(); }
        }
        private void mUpdateDevice()
        {
            mDevice = SiclDevices.GetDevice(DeviceName);
        }
        public override bool ImplementPerformStep()
        {
            if (mDevice == null)
            {
                mUpdateDevice();
            }
            if (mDevice == null)
            {
                throw new Exception("device not found: " + DeviceName);
            }
            bool success = false;
            try
            {
                RalroTra.Sicl sicl = IOManager.I.GetConnection(mDevice.DeviceName);
                string path = Eval.SubstituteVars(StepDescriptor);
                path = RalroTra.Utils.GetFile(Settings.GetInstance().ProgramFilesAppDir, path);
                sicl.RunCmdFile(path, null);
                success = true;
            }
            catch (RalroTra.Sicl.SiclIOException e)
            {
                UserMsg.Tell("Error Sending Commands to Device.\nError: " + e.Message, UserMsg.EMsgType.Error);
            }
            return success;
        }
    }
}
