/*
 * Runs one text command against an instrument connection as a test step, and is configured from
 * XML attributes that are read in the constructor and written back through the XmlAttribute
 * properties. ImplementPerformStep passes the step descriptor text to DoScopeCmd. DoScopeCmd looks
 * up the connection for Device, and SendCommand sends the text over it. SendCommand substitutes
 * evaluator variables into the command, then either queries or writes depending on whether the
 * text contains '?'. Instrument errors on checked writes go through SetLastSiclErr into the
 * LastSiclErr variable. Timeouts can be turned into success and recorded in the
 * CommandStepTimedOut variable.
 */
using System;
using RalroTra;
using System.Windows.Forms;

using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Xml;

namespace TestStepLib.Steps
{
    public class CommandStep : TestStep
    {
        /// <summary>
        /// Copied into the connection's Timeout before every send, so each step uses its own value.
        /// </summary>
        private long mTimeout = DefaultTimeout;
        public const long DefaultTimeout = 20000;
        /// <summary>
        /// These attribute names are shared by the XmlAttribute properties and the constructor's
        /// GetAttribute calls, so renaming one changes both how a step is read and how it is
        /// written.
        /// </summary>
        private const string timeoutAttribute = "timeout";
        private const string ignoreError = "ignoreerror";
        private const string device = "device";
        private const string traceLabel = "tracelabel";
        private const string catchTimeout = "catchtimeout";
        private bool mIgnoreError;
        private string mDevice = null;
        private string mTraceLabel = null;
        private bool mCatchTimeout = false;

        [XmlAttribute(timeoutAttribute)]
        public long Timeout
        {
            get { return mTimeout; }
            set { mTimeout = value; }
        }

        [XmlAttribute(ignoreError)]
        public bool IgnoreError
        {
            get { return mIgnoreError; }
            set { mIgnoreError = value; }
        }

        [XmlAttribute(device)]
        public string Device
        {
            get { return mDevice; }
            set { mDevice = value; }
        }

        [XmlAttribute(traceLabel)]
        public string TraceLabel
        {
            get { return mTraceLabel; }
            set { mTraceLabel = value; }
        }

        [XmlAttribute(catchTimeout)]
        public bool CatchTimeout
        {
            get { return mCatchTimeout; }
            set { mCatchTimeout = value; }
        }

        /// <summary>
        /// Built once in the constructor and handed to CheckOutput on each checked write.
        /// </summary>
        private Sicl.ErrorCallback mErrorCallback;

        /// <summary>
        /// Passing null skips all attribute parsing, so every property keeps its field default;
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public CommandStep() : this(null)
        {
        }

        public CommandStep(XmlElement xmlImplementation)
            : base(xmlImplementation)
        {
            mErrorCallback = new Sicl.ErrorCallback(SetLastSiclErr);

            if (xmlImplementation != null)
            {
                string s;

                s = xmlImplementation.GetAttribute(timeoutAttribute);
                // A missing or empty attribute keeps the default of 20000; a non-numeric value
                // such as "20s" makes long.Parse throw out of the constructor.
                if (!string.IsNullOrEmpty(s))
                {
                    mTimeout = long.Parse(s);
                }

                s = xmlImplementation.GetAttribute(ignoreError);
                if (!string.IsNullOrEmpty(s))
                {
                    // bool.Parse accepts only "true" or "false" in any letter case, so "1" or
                    // "yes" throws.
                    IgnoreError = bool.Parse(s);
                }

                s = xmlImplementation.GetAttribute(device);

                if (!string.IsNullOrEmpty(s))
                {
                    Device = s;
                }

                s = xmlImplementation.GetAttribute(traceLabel);

                if (!string.IsNullOrEmpty(s))
                {
                    TraceLabel = s;
                }

                s = xmlImplementation.GetAttribute(catchTimeout);
                if (!string.IsNullOrEmpty(s))
                {
                    CatchTimeout = bool.Parse(s);
                }
            }

        }

        /// <summary>
        /// The message must start with digits and contain a newline, since '.' does not cross line
        /// ends without Singleline: "42 text\n" passes, while "42 text" or "-42 text\n" throws. The
        /// value stored is err, not the digits matched in the text.
        /// </summary>
        private void SetLastSiclErr(int err, string msg)
        {
            Regex re = new Regex(@"^([0-9]+).*\n",
                RegexOptions.None);
            Match m = re.Match(msg);
            if (!m.Success)
            {
                throw new Exception("Cannot Parse Sicl error string: (" + msg + ")");
            }

            Eval.SetVar("LastSiclErr", err);
        }

        public override bool ImplementPerformStep()
        {
            // The step descriptor text itself is the command that is sent.
            return DoScopeCmd(StepDescriptor);
        }

        public bool DoScopeCmd(string Cmd)
        {
            Sicl IO = IOManager.I.GetConnection(Device);

            bool result = SendCommand(IO, Cmd);
            return result;
        }

        protected bool SendCommand(Sicl IO, string Cmd)
        {
            bool retVal = false;
            string cmdString = string.Empty;

            try
            {
                IO.Timeout = Timeout;

                // These case-insensitive checks only choose a status message and never change what
                // is sent; they test the raw text, before variable substitution.
                if (Cmd.ToUpper().IndexOf(":DIG") != -1)
                {
                    FireStatusChanged(
                        "Attempting Scope Acquisition.  Please Wait...",
                        "Acquiring Data...", mStatusInfo);
                }
                else
                    if (Cmd.ToUpper().IndexOf(":MTES:ALIGN") != -1)
                    {
                        FireStatusChanged(
                            "Attempting Mask Align.  Please Wait...",
                            "Aligning Mask...", mStatusInfo);
                    }


                cmdString = Eval.SubstituteVars(Cmd);

                // A '?' anywhere in the substituted text, including one that came from a
                // variable's value, makes this a query. The answer is only traced and is not
                // returned or stored.
                if (cmdString.IndexOf("?") != -1)
                {
                    string answer = IO.Query(cmdString, TraceLabel);
                    AppDebug.Trace("Query Returned: " + answer, false);
                }
                else
                {
                    // The flag is reset to 0 only on the write path, so a query that does not time
                    // out leaves the previous value in place.
                    this.Evaluator.SetVar("CommandStepTimedOut", 0);

                    if (this.IgnoreError)
                    {
                        IO.Output(cmdString + "\n", TraceLabel);
                    }
                    else
                    {
                        // Errors reported by CheckOutput reach SetLastSiclErr through the stored
                        // callback.
                        IO.CheckOutput(cmdString + "\n", mErrorCallback, TraceLabel);
                    }
                }

                if (this.IgnoreError)
                {
                    // After an unchecked send, the instrument's error queue is emptied, so errors
                    // left by this command are not seen by later checked commands.
                    IO.ClearErrorQueue();
                }

                AppDebug.Trace("Sent Command: " + cmdString);

                retVal = true;
            }
            catch (Sicl.SiclIOTimeoutException e)
            {
                // With CatchTimeout, a timeout counts as success and sets the flag to 1; without
                // it, the timeout is reported and the step returns false.
                if (CatchTimeout)
                {
                    this.Evaluator.SetVar("CommandStepTimedOut", 1);
                    retVal = true;
                }
                else
                {
                    AppDebug.DoException(e,
                        "Error Sending Command to Scope (Cmd=" + cmdString + ")");
                }
            }
            catch (Exception e)
            {
                // Any other failure, including a parse exception from variable substitution, is
                // reported and the step returns false.
                AppDebug.DoException(e,
                    "Error Performing Action on the scope");
            }

            return retVal;
        }
    }
}
