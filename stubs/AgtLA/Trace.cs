// The trace file of the stand-in Agilent Logic Analyzer (AgtLA): what each module of the analyzer
// acquired. The file is text; a '#' at the start of a line or after a space starts a comment; blank
// lines are skipped.
//
//   module: <name>, <type>, <model>          starts a module, e.g. "module: DDR3, Analyzer, U4154A"
//   labels: <label>:<bits>, ...              its bus/signal labels, e.g. "labels: Sample Number:32, CS#:2, COMMAND:3"
//   <sample>, <time>, <value>, ...           then its samples: the sample number, the time in seconds
//                                            and one value per label in the labels' order, but none
//                                            for "Sample Number" (its values are the sample numbers)
//
// Values are decimal, or hexadecimal with 0x, and fit the label's bits. Sample numbers rise from row
// to row and times do not fall. The last row is the last sample. A row's values hold for the samples
// up to the next row, whose times are spaced evenly between the two rows' times; so a row per change
// describes a long trace.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace AgtLA
{
    internal class ModuleTrace
    {
        private const string SAMPLE_NUMBER_LABEL = "Sample Number";

        public readonly string Name;
        public readonly string Type;
        public readonly string Model;
        private readonly List<string> mLabelNames = new List<string>();
        private readonly List<int> mLabelBits = new List<int>();
        private readonly List<int> mColumns = new List<int>();      // a label's value column, -1 for Sample Number
        private readonly List<long> mSamples = new List<long>();
        private readonly List<double> mTimes = new List<double>();
        private readonly List<uint[]> mValues = new List<uint[]>();
        private int mColumnCount;
        private int mRow;                                           // the row of the last sample looked up

        private ModuleTrace(string name, string type, string model)
        {
            Name = name;
            Type = type;
            Model = model;
        }

        public int LabelCount
        {
            get { return mLabelNames.Count; }
        }

        public long FirstSample
        {
            get { return mSamples[0]; }
        }

        public long LastSample
        {
            get { return mSamples[mSamples.Count - 1]; }
        }

        public string LabelName(int label)
        {
            return mLabelNames[label];
        }

        public int LabelBits(int label)
        {
            return mLabelBits[label];
        }

        public uint ValueAt(int label, long sample)
        {
            int column = mColumns[label];
            return (column < 0) ? (uint)sample : mValues[mRowOf(sample)][column];
        }

        public double TimeOf(long sample)
        {
            int row = mRowOf(sample);
            if (row == mSamples.Count - 1)
            {
                return mTimes[row];
            }
            return mTimes[row] + (sample - mSamples[row]) * (mTimes[row + 1] - mTimes[row]) / (mSamples[row + 1] - mSamples[row]);
        }

        /// <summary>How many samples have times from startTime to endTime.</summary>
        public int CountSamples(double startTime, double endTime)
        {
            long first = mFirstSampleWhere(startTime, false);
            long last = mFirstSampleWhere(endTime, true) - 1;
            return (int)Math.Max(0, last - first + 1);
        }

        // The first sample whose time is at or after (or, with after, after) the time; one past the last if none.
        private long mFirstSampleWhere(double time, bool after)
        {
            long low = FirstSample;
            long high = LastSample + 1;
            while (low < high)
            {
                long middle = low + (high - low) / 2;
                double t = TimeOf(middle);
                if (after ? t > time : t >= time)
                {
                    high = middle;
                }
                else
                {
                    low = middle + 1;
                }
            }
            return low;
        }

        private int mRowOf(long sample)
        {
            if (sample < FirstSample || sample > LastSample)
            {
                throw new ArgumentOutOfRangeException("sample", "Sample " + sample + " is not in the trace of module '" + Name + "'.");
            }
            // Samples are mostly read in order: try the row of the last look-up and the next one first.
            if (mSamples[mRow] <= sample && (mRow == mSamples.Count - 1 || sample < mSamples[mRow + 1]))
            {
                return mRow;
            }
            if (mRow + 1 < mSamples.Count && mSamples[mRow + 1] <= sample && (mRow + 1 == mSamples.Count - 1 || sample < mSamples[mRow + 2]))
            {
                return ++mRow;
            }
            int index = mSamples.BinarySearch(sample);
            mRow = (index >= 0) ? index : ~index - 1;
            return mRow;
        }

        /// <summary>Reads a trace file: its modules in the file's order.</summary>
        public static List<ModuleTrace> ReadFile(string file)
        {
            List<ModuleTrace> modules = new List<ModuleTrace>();
            ModuleTrace module = null;
            string[] lines = File.ReadAllLines(file);
            for (int number = 1; number <= lines.Length; number++)
            {
                string line = mWithoutComment(lines[number - 1]).Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                try
                {
                    if (line.StartsWith("module:"))
                    {
                        string[] fields = mFields(line.Substring("module:".Length), 3);
                        if (modules.Exists(other => other.Name == fields[0]))
                        {
                            throw new FormatException("a second module named '" + fields[0] + "'");
                        }
                        module = new ModuleTrace(fields[0], fields[1], fields[2]);
                        modules.Add(module);
                    }
                    else if (module == null)
                    {
                        throw new FormatException("a module line must come first");
                    }
                    else if (line.StartsWith("labels:"))
                    {
                        module.mAddLabels(line.Substring("labels:".Length));
                    }
                    else
                    {
                        module.mAddRow(line);
                    }
                }
                catch (Exception ex)
                {
                    throw new FormatException(file + ", line " + number + ": " + ex.Message, ex);
                }
            }
            foreach (ModuleTrace trace in modules)
            {
                if (trace.mSamples.Count == 0)
                {
                    throw new FormatException(file + ": module '" + trace.Name + "' has no samples.");
                }
            }
            return modules;
        }

        private void mAddLabels(string text)
        {
            foreach (string field in mFields(text, -1))
            {
                int colon = field.LastIndexOf(':');
                if (colon < 0)
                {
                    throw new FormatException("the label '" + field + "' has no ':bits'");
                }
                string name = field.Substring(0, colon).Trim();
                mLabelNames.Add(name);
                mLabelBits.Add(int.Parse(field.Substring(colon + 1), CultureInfo.InvariantCulture));
                mColumns.Add((name == SAMPLE_NUMBER_LABEL) ? -1 : mColumnCount++);
            }
        }

        private void mAddRow(string text)
        {
            string[] fields = mFields(text, 2 + mColumnCount);
            long sample = long.Parse(fields[0], CultureInfo.InvariantCulture);
            double time = double.Parse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture);
            if (mSamples.Count > 0 && (sample <= LastSample || time < mTimes[mTimes.Count - 1]))
            {
                throw new FormatException("sample numbers must rise and times must not fall");
            }
            uint[] values = new uint[mColumnCount];
            for (int label = 0; label < mLabelNames.Count; label++)
            {
                int column = mColumns[label];
                if (column < 0)
                {
                    continue;
                }
                string value = fields[2 + column];
                ulong number = value.StartsWith("0x") ? ulong.Parse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                    : ulong.Parse(value, CultureInfo.InvariantCulture);
                if (mLabelBits[label] < 64 && number >> mLabelBits[label] != 0)
                {
                    throw new FormatException("the value " + value + " does not fit the " + mLabelBits[label] + " bits of " + mLabelNames[label]);
                }
                values[column] = (uint)number;
            }
            mSamples.Add(sample);
            mTimes.Add(time);
            mValues.Add(values);
        }

        // A comment starts with a '#' that begins the line or follows a space, so labels such as CS# keep theirs.
        private static string mWithoutComment(string line)
        {
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '#' && (i == 0 || char.IsWhiteSpace(line[i - 1])))
                {
                    return line.Substring(0, i);
                }
            }
            return line;
        }

        // The comma-separated fields of a line; count is how many there must be, -1 for any number.
        private static string[] mFields(string text, int count)
        {
            string[] fields = text.Split(',');
            if (count >= 0 && fields.Length != count)
            {
                throw new FormatException(count + " fields expected, " + fields.Length + " found");
            }
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = fields[i].Trim();
            }
            return fields;
        }
    }
}
