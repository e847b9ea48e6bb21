// Stand-in for the Agilent Logic Analyzer application's COM automation library (AgtLA: the
// Instrument object of the 16900/16800/1680/1690-series application software), as the DDR Post
// Process Compliance Tool (003) uses it.
//
// Setting (environment variable):
//   AGTLA_TRACE_FILE  the trace file (format: Trace.cs) that holds the analyzer's modules, their
//                     bus/signal labels and the samples of the last acquisition. Unset: the analyzer
//                     has no configuration loaded and so no modules.
//
// The trace file is read when the modules are first asked for, again when the setting names another
// file, and at the end of each acquisition (Run, then Stop or, for a single run, a short while).
// Licences: the analyzer grants none; each Extern_App_Cmd licence command is answered "<No/>\r\n".
using System;
using System.Collections.Generic;

namespace AgtLA
{
    public enum AgtDataType
    {
        Byte,
        UnsignedLong,
        TimeDouble
    }

    public interface IInstrument
    {
        string Status { get; }
        Modules Modules { get; }
        object GetModuleByName(string name);
        void QueryCommand(string command, out string reply);
        void Run(bool repetitive);
        void Stop();
    }

    public class Instrument : IInstrument
    {
        private const string TRACE_FILE_VARIABLE = "AGTLA_TRACE_FILE";
        private const string EXTERNAL_APP_COMMAND = "Extern_App_Cmd ";
        private const string NO_LICENSE_REPLY = "<No/>\r\n";
        private static readonly TimeSpan SINGLE_ACQUISITION_TIME = TimeSpan.FromMilliseconds(100);

        private List<ModuleTrace> mTrace;
        private string mTraceFile;
        private bool mRunning;
        private bool mRepetitive;
        private DateTime mRunStart;

        public string Status
        {
            get
            {
                if (mRunning && !mRepetitive && DateTime.Now - mRunStart >= SINGLE_ACQUISITION_TIME)
                {
                    mEndAcquisition();
                }
                return mRunning ? "Running" : "Stopped";
            }
        }

        public Modules Modules
        {
            get { return new Modules(this, mCurrentTrace().ConvertAll(trace => trace.Name)); }
        }

        public object GetModuleByName(string name)
        {
            if (mCurrentTrace().Find(trace => trace.Name == name) == null)
            {
                throw new ArgumentException("The logic analyzer has no module named '" + name + "'.");
            }
            return new Module(this, name);
        }

        public void QueryCommand(string command, out string reply)
        {
            if (!command.StartsWith(EXTERNAL_APP_COMMAND + "CheckoutLicense ") && !command.StartsWith(EXTERNAL_APP_COMMAND + "CheckinLicense "))
            {
                throw new ArgumentException("The logic analyzer does not know the command '" + command + "'.");
            }
            reply = NO_LICENSE_REPLY;
        }

        public void Run(bool repetitive)
        {
            mRunning = true;
            mRepetitive = repetitive;
            mRunStart = DateTime.Now;
        }

        public void Stop()
        {
            if (mRunning)
            {
                mEndAcquisition();
            }
        }

        /// <summary>What the analyzer acquired in a module; throws when the module is gone.</summary>
        internal ModuleTrace GetTrace(string moduleName)
        {
            ModuleTrace trace = mCurrentTrace().Find(module => module.Name == moduleName);
            if (trace == null)
            {
                throw new InvalidOperationException("The logic analyzer no longer has a module named '" + moduleName + "'.");
            }
            return trace;
        }

        private List<ModuleTrace> mCurrentTrace()
        {
            string file = Environment.GetEnvironmentVariable(TRACE_FILE_VARIABLE);
            if (mTrace == null || file != mTraceFile)
            {
                mTrace = string.IsNullOrEmpty(file) ? new List<ModuleTrace>() : ModuleTrace.ReadFile(file);
                mTraceFile = file;
            }
            return mTrace;
        }

        private void mEndAcquisition()
        {
            mRunning = false;
            mTrace = null;
        }
    }
}
