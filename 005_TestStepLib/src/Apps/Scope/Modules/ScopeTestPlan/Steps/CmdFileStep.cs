/*
 * Implements a test step that sends a command file to an instrument connection. The connection is
 * chosen by Device, with a timeout and a target device optionally read from XML attributes.
 * ImplementPerformStep resolves the file under the configuration directory and rejects a missing
 * file. RunScopeCmdFile then gets the connection from IOManager. SendCommandsInFile applies the
 * timeout, optionally suspends errors, and runs the file with Eval variable substitution.
 * Instrument errors are routed to SetLastSiclErr, which records the error code in an Eval
 * variable.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using RalroTra;
using Agilent.Infiniium.AppFW.Basics;
using TestStepLib.Objects;
using Sicl = RalroTra.Sicl;
using Utils = RalroTra.Utils;

namespace TestStepLib.Steps
{
    ///<summary>
    /// Summary description for CmdFileStep. Sending a command file
    /// to the scope as per EE product spec.
    /// Inherits from abstract class TestStep.
    /// Overrides implementation in base. Specific to this step implementation type.
    ///</summary>
    public class CmdFileStep : TestStep
    {
        #region Fields

        /// <summary>
        /// The value is copied straight into the connection's Timeout when the file is sent.
        /// </summary>
        public const long DefaultTimeout = 20000;
        long mTimeout = DefaultTimeout;
        /// <summary>
        /// These are the XML attribute names read by the constructor and declared on the serialized
        /// properties.
        /// </summary>
        const string timeoutAttribute = "timeout";
        const string device = "device";
        string mDevice;
        bool mDisableErrors;
        Sicl.ErrorCallback mErrorCallback;

        #endregion

        #region Properties

        [XmlAttribute(timeoutAttribute)]
        protected long Timeout
        {
            get { return mTimeout; }
            set { mTimeout = value; }
        }

        [XmlAttribute(device)]
        public string Device
        {
            get { return mDevice; }
            set { mDevice = value; }
        }

        public bool DisableErrors
        {
            get { return (mDisableErrors); }
            set { mDisableErrors = value; }
        }

        #endregion

        #region Methods

        public CmdFileStep()
            : this(null)
        {
        }

        public CmdFileStep(XmlElement xmlImplementation)
            : base(xmlImplementation)
        {
            // The delegate is created once here and reused for every run of this step.
            mErrorCallback = SetLastSiclErr;
            if (xmlImplementation != null)
            {
                // GetAttribute returns an empty string for an absent attribute, so the default
                // timeout stays. A non-numeric value makes long.Parse throw FormatException.
                string timeoutString = xmlImplementation.GetAttribute(CmdFileStep.timeoutAttribute);
                if (!string.IsNullOrEmpty(timeoutString))
                {
                    Timeout = long.Parse(timeoutString);
                }
                string DeviceString = xmlImplementation.GetAttribute(CmdFileStep.device);
                if (!string.IsNullOrEmpty(DeviceString))
                {
                    Device = DeviceString;
                }
            }
        }

        /// <summary>
        /// Accepts only messages that start with at least one digit. For example, "42 bad header"
        /// matches, but "Error 42" throws. Only err, not the parsed digits, is stored in the
        /// LastSiclErr variable.
        /// </summary>
        void SetLastSiclErr(int err, string msg)
        {
            Regex parser = new Regex(@"^([0-9]+).*$", RegexOptions.None);
            Match match = parser.Match(msg);
            if (!match.Success)
            {
                throw new Exception("Cannot Parse Sicl error string: (" + msg + ")");
            }
            Eval.SetVar("LastSiclErr", err);
        }

        public override bool ImplementPerformStep()
        {
            // The file is resolved and checked here, but the unresolved StepDescriptor is passed
            // on and resolved again inside SendCommandsInFile.
            string file = Utils.GetFile(Settings.GetInstance().ConfigDir, StepDescriptor);
            if ((file == null) || (file == "") || (!File.Exists(file)))
            {
                throw new Exception("Command File does not exist: " + StepDescriptor);
            }
            return (RunScopeCmdFile(StepDescriptor));
        }

        public bool RunScopeCmdFile(string CmdFile)
        {
            // Device is null when no device attribute was given; IOManager decides which
            // connection that yields.
            Sicl IO = IOManager.I.GetConnection(Device);
            bool success = SendCommandsInFile(IO, CmdFile);
            return (success);
        }

        protected bool SendCommandsInFile(Sicl IO, string CmdFile)
        {
            // Stays false if any exception other than a digitizer timeout reaches the general
            // handler, unless AppDebug.DoException itself throws.
            bool success = false;
            try
            {
                IO.Timeout = Timeout;
                // SuspendErrors is paired with ResumeErrors in the finally block, so errors are
                // resumed even when the command file throws.
                if (DisableErrors)
                {
                    IO.SuspendErrors();
                }
                IO.RunCmdFile(Utils.GetFile(Settings.GetInstance().ConfigDir, CmdFile), Eval.SubstituteVars, mErrorCallback);
                success = true;
            }
            catch (Sicl.DigTimeoutException)
            {
                // A digitizer timeout is reported to the user as an acquisition problem, and
                // confirmation is requested instead of rethrowing.
                FireStatusChanged("Acquisition Timed Out", "Error Acquiring Waveform.", "Error Acquring Scope Data.  Please check the input signal.  Cancel the test and try again");
                FireNeedUserConfirmation();
                success = false;
            }
            catch (Exception exc)
            {
                AppDebug.DoException(exc, "Error Sending Command File to Scope.");
            }
            finally
            {
                // The null check guards the case where GetConnection returned no connection, so
                // IO.Timeout failed before SuspendErrors ran.
                if (DisableErrors && (IO != null))
                {
                    IO.ResumeErrors();
                }
            }
            return (success);
        }

        #endregion
    }
}
