// Stand-in for the module objects of the Agilent Logic Analyzer COM automation library (AgtLA):
// the analyzer's modules, their bus/signal labels and the sample data of each label, all taken from
// what the stand-in Instrument read of its trace file (Trace.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace AgtLA
{
    public interface IModule
    {
        string Name { get; }
        string Model { get; }
        BusSignals BusSignals { get; }
    }

    /// <summary>The analyzer's modules, in the trace file's order.</summary>
    public class Modules : IEnumerable
    {
        private readonly List<Module> mModules = new List<Module>();

        internal Modules(Instrument instrument, IEnumerable<string> names)
        {
            foreach (string name in names)
            {
                mModules.Add(new Module(instrument, name));
            }
        }

        public IEnumerator GetEnumerator()
        {
            return mModules.GetEnumerator();
        }
    }

    /// <summary>A module; what it holds is that of the analyzer's last acquisition.</summary>
    public class Module : IModule
    {
        private readonly Instrument mInstrument;
        private readonly string mName;

        internal Module(Instrument instrument, string name)
        {
            mInstrument = instrument;
            mName = name;
        }

        public string Name
        {
            get { return mName; }
        }

        public string Type
        {
            get { return mInstrument.GetTrace(mName).Type; }
        }

        public string Model
        {
            get { return mInstrument.GetTrace(mName).Model; }
        }

        public BusSignals BusSignals
        {
            get { return new BusSignals(mInstrument.GetTrace(mName)); }
        }
    }

    /// <summary>A module's bus/signal labels, in the trace file's order.</summary>
    public class BusSignals : IEnumerable
    {
        private readonly List<BusSignal> mBusSignals = new List<BusSignal>();

        internal BusSignals(ModuleTrace trace)
        {
            for (int label = 0; label < trace.LabelCount; label++)
            {
                mBusSignals.Add(new BusSignal(trace, label));
            }
        }

        public int Count
        {
            get { return mBusSignals.Count; }
        }

        public BusSignal this[int index]
        {
            get { return mBusSignals[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return mBusSignals.GetEnumerator();
        }
    }

    public class BusSignal
    {
        private readonly ModuleTrace mTrace;
        private readonly int mLabel;

        internal BusSignal(ModuleTrace trace, int label)
        {
            mTrace = trace;
            mLabel = label;
        }

        public string Name
        {
            get { return mTrace.LabelName(mLabel); }
        }

        public int BitSize
        {
            get { return mTrace.LabelBits(mLabel); }
        }

        public object BusSignalData
        {
            get { return new SampleBusSignalData(mTrace, mLabel); }
        }
    }

    /// <summary>A label's samples, addressed by sample number (inclusive ranges).</summary>
    public class SampleBusSignalData
    {
        private readonly ModuleTrace mTrace;
        private readonly int mLabel;

        internal SampleBusSignalData(ModuleTrace trace, int label)
        {
            mTrace = trace;
            mLabel = label;
        }

        public long StartSample
        {
            get { return mTrace.FirstSample; }
        }

        public long EndSample
        {
            get { return mTrace.LastSample; }
        }

        public double StartTime
        {
            get { return mTrace.TimeOf(mTrace.FirstSample); }
        }

        public double EndTime
        {
            get { return mTrace.TimeOf(mTrace.LastSample); }
        }

        /// <summary>How many samples lie from startTime to endTime.</summary>
        public int GetNumSamples(double startTime, double endTime)
        {
            return mTrace.CountSamples(startTime, endTime);
        }

        /// <summary>The label's values from startSample to endSample, as byte[] or uint[].</summary>
        public object GetDataBySample(int startSample, int endSample, AgtDataType dataType, out int actualStart)
        {
            long first;
            int count = mRange(startSample, endSample, out first);
            actualStart = (int)first;
            if (dataType == AgtDataType.Byte)
            {
                byte[] bytes = new byte[count];
                for (int i = 0; i < count; i++)
                {
                    bytes[i] = (byte)mTrace.ValueAt(mLabel, first + i);
                }
                return bytes;
            }
            if (dataType == AgtDataType.UnsignedLong)
            {
                uint[] values = new uint[count];
                for (int i = 0; i < count; i++)
                {
                    values[i] = mTrace.ValueAt(mLabel, first + i);
                }
                return values;
            }
            throw new ArgumentException("Sample data cannot be read as " + dataType + ".");
        }

        /// <summary>The times in seconds of the samples from startSample to endSample, as double[].</summary>
        public object GetTime(int startSample, int endSample, AgtDataType dataType, out int actualStart)
        {
            if (dataType != AgtDataType.TimeDouble)
            {
                throw new ArgumentException("Sample times cannot be read as " + dataType + ".");
            }
            long first;
            int count = mRange(startSample, endSample, out first);
            actualStart = (int)first;
            double[] times = new double[count];
            for (int i = 0; i < count; i++)
            {
                times[i] = mTrace.TimeOf(first + i);
            }
            return times;
        }

        // The part of the range that the trace holds.
        private int mRange(long startSample, long endSample, out long first)
        {
            first = Math.Max(startSample, mTrace.FirstSample);
            long last = Math.Min(endSample, mTrace.LastSample);
            return (int)Math.Max(0, last - first + 1);
        }
    }
}
