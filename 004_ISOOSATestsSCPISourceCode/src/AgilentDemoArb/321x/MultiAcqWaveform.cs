/*
 * Builds one long waveform from several acquisitions. It cuts each acquisition into pulses at its
 * zero crossings and appends whole pulses of alternating polarity. ProcessAcquisition finds the
 * crossings, groups them into pulses, queues each pulse by polarity, then drains the queues into
 * the result buffer until it holds the required point count. The queues, the next needed polarity
 * and the write index carry over between calls until Reset or the constructor reinitializes them.
 * Queued pulses keep a reference to their source array. The result can also be read from, or
 * written to, files with one value per line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace RalroTra
{
    /// <summary>
    /// Implements the IMultiAcqWaveform interface.
    /// </summary>
    public class MultiAcqWaveform : IMultiAcqWaveform
    {
        #region Constants

        /// <summary>
        /// Fraction of the largest gap between crossings that a gap must exceed to count as a pulse
        /// boundary; for example, a largest gap of 50 gives a threshold of (int)(50 * 0.34) = 17.
        /// </summary>
        private const double N_MAX_PULSE_VARIATION = 0.34;

        #endregion

        #region CsvDataReader Class

        /// <summary>
        /// Reads numeric samples one per line, either a bare number or a comma-separated row whose
        /// second field is the value; leading lines that do not start with a sign, digit or dot are
        /// skipped.
        /// </summary>
        private class CsvDataReader
        {
            private StreamReader mStreamReader;
            private bool mHasCommas;
            private static string[] sFields;
            private bool mEndOfFile = false;
            private bool mFirstTime = true;
            private Queue mFirstLines = new Queue(2);
            private string mNumericTest = "-+0123456789.";

            public CsvDataReader(StreamReader sr)
            {
                mStreamReader = sr;
            }

            /// <summary>
            /// Buffers the first two numeric lines so the first one can decide the line format; if
            /// the stream ends before two are found, it marks end of file and throws.
            /// </summary>
            private void mReadHeader()
            {
                // Read lines until we encounter a valid number;
                string line;
                while (true)
                {
                    line = mStreamReader.ReadLine();
                    if (line == null)
                    {
                        mEndOfFile = true;
                        throw new Exception("No Numeric Data Found");
                    }
                    // Only the first character is tested, so a line like "1e5" qualifies but "
                    // 1.0" with a leading space is skipped as header.
                    if (line != string.Empty && mNumericTest.IndexOf(line.Substring(0, 1)) != -1)
                    {
                        mFirstLines.Enqueue(line);
                        if (mFirstLines.Count == 2)
                            break;
                    }
                }
                string firstLine = (string)mFirstLines.Peek();

                string[] splits = firstLine.Split(',');
                // if there's a comma then there are two data fields.
                mHasCommas = splits.Length > 1;
            }

            /// <summary>
            /// Serves the buffered header lines first, then reads from the stream; returns false at
            /// end of data, and double.Parse throws on a line that is not a number.
            /// </summary>
            private bool mParseNextValue(ref double outVal)
            {
                string line;
                if (mFirstLines.Count > 0)
                {
                    line = (string)mFirstLines.Dequeue();
                }
                else
                {
                    line = mStreamReader.ReadLine();
                    if (line == null)
                        return false;
                }
                if (mHasCommas)
                {
                    sFields = line.Split(',');
                    outVal = double.Parse(sFields[1]);
                }
                else
                {
                    outVal = double.Parse(line);
                }
                return true;
            }

            /// <summary>
            /// The header scan runs lazily on the first call, so the format is known before any
            /// value is parsed.
            /// </summary>
            public bool NextValue(ref double outVal)
            {
                if (mFirstTime)
                {
                    mFirstTime = false;
                    mReadHeader();
                }
                return mParseNextValue(ref outVal);
            }

            public bool EndOfFile { get { return mEndOfFile; } }
        }

        #endregion

        #region Private Enums, Structs

        private enum PulsePolarity
        {
            Unknown,
            Positive,
            Negative
        }

        /// <summary>
        /// Marks one pulse as an inclusive index range into the acquisition array it came from,
        /// plus the polarity judged from its midpoint sample.
        /// </summary>
        private struct Pulse
        {
            private PulsePolarity m_ePolarity;
            private double[] m_Acquisition;
            private int m_nStartingIndex;
            private int m_nEndingIndex;

            public PulsePolarity Polarity
            {
                get { return m_ePolarity; }
            }

            public double[] Acquisition
            {
                get { return m_Acquisition; }
            }

            public int StartingIndex
            {
                get { return m_nStartingIndex; }
            }

            public int EndingIndex
            {
                get { return m_nEndingIndex; }
            }

            internal Pulse(
                PulsePolarity ePolarity,
                double[] acquisition,
                int nStartingIndex,
                int nEndingIndex)
            {
                m_ePolarity = ePolarity;
                m_Acquisition = acquisition;
                m_nStartingIndex = nStartingIndex;
                m_nEndingIndex = nEndingIndex;
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Sized at 1.5 times the required count, so the last appended pulse can run past the
        /// target without overflowing.
        /// </summary>
        private double[] m_ResultWaveform;
        private int m_nNumRequiredPoints;
        /// <summary>
        /// Doubles as the number of valid points in the result and the next write position.
        /// </summary>
        private int m_nCurrentResultIndex;
        private Queue m_PositivePulses = new Queue();
        private Queue m_NegativePulses = new Queue();
        /// <summary>
        /// Unknown until the first pulse is saved; after that it alternates each time a pulse is
        /// copied.
        /// </summary>
        private PulsePolarity m_eNextNeededPolarity;
        /// <summary>
        /// Shortest pulse length copied so far; SavePulse uses it to cap the queues only when it is
        /// above zero.
        /// </summary>
        private int m_nMinPointsUsedPerAcq;

        private double[] m_CurrentAcquisition;
        private int m_nFirstValidIndexCurrentAcq;
        private int m_nLastValidIndexCurrentAcq;
        /// <summary>
        /// Crossing indices found in the current acquisition; LocateZeroCrossings inserts new ones
        /// from position 0 on each call.
        /// </summary>
        private ArrayList m_ZeroCrossingsCurrentAcq = new ArrayList(100);

        #endregion

        public double[] ResultWaveform
        {
            get { return m_ResultWaveform; }
        }

        /// <summary>
        /// The result array can be longer than this value; only the first ActualSize entries were
        /// written by pulses or the file load.
        /// </summary>
        public int ActualSize
        {
            get { return m_nCurrentResultIndex; }
        }

        public MultiAcqWaveform(int nNumRequiredPoints)
        {
            Initialize(nNumRequiredPoints);
        }

        public void Reset(int nNumRequiredPoints)
        {
            Initialize(nNumRequiredPoints);
        }

        /// <summary>
        /// Returns the summed lengths of the pulses appended on this call, which may be zero if the
        /// needed polarity has no queued pulse yet. Pulses queued now can still be used on a later
        /// call.
        /// </summary>
        public int ProcessAcquisition(double[] acquisition, int nFirstValidIndex, int nLastValidIndex)
        {
            m_CurrentAcquisition = acquisition;
            m_nFirstValidIndexCurrentAcq = nFirstValidIndex;
            m_nLastValidIndexCurrentAcq = nLastValidIndex;

            int nLastZeroCrossingIndex = LocateZeroCrossings();

            ExtractPulses(nLastZeroCrossingIndex);

            int nPointsUsed = ProcesSavedPulses();

            return nPointsUsed;
        }

        /// <summary>
        /// Required count 1000 gives a 1500-element buffer; 7 gives (int)10.5 = 10. Clearing the
        /// queues drops pulses from earlier acquisitions.
        /// </summary>
        private void Initialize(int nNumRequiredPoints)
        {
            m_nNumRequiredPoints = nNumRequiredPoints;
            m_ResultWaveform = new double[(int)(1.5 * m_nNumRequiredPoints)];
            m_nCurrentResultIndex = 0;
            m_eNextNeededPolarity = PulsePolarity.Unknown;
            m_nMinPointsUsedPerAcq = 0;
            m_PositivePulses.Clear();
            m_NegativePulses.Clear();
        }

        /// <summary>
        /// Replaces the result with every value in the file and sets both the required and actual
        /// sizes to that count, so the waveform counts as complete.
        /// </summary>
        public void LoadFromCSVFile(string filename, double nominalPeriod)
        {
            using (StreamReader sr = new StreamReader(Utils.GetFile(filename)))
            {
                ArrayList values = new ArrayList();

                CsvDataReader dr = new CsvDataReader(sr);
                double fieldValue = 0;
                while (dr.NextValue(ref fieldValue))
                {
                    values.Add(fieldValue);
                }
                m_ResultWaveform = (double[])values.ToArray(typeof(double));
                m_nCurrentResultIndex = m_nNumRequiredPoints = m_ResultWaveform.Length;
            }
        }

        /// <summary>
        /// Writes the result to the given path and writes, to the same path with a .txt extension,
        /// the difference between each pair of neighbouring points.
        /// </summary>
        public void OutputToCSVFile(string filename, double nominalPeriod)
        {
            string filenameToWrite = string.Empty;
            try
            {
                filenameToWrite = Utils.GetFile(filename);
            }
            catch (Exception) { }

            // If the lookup throws or returns an empty string, the name is used exactly as passed
            // in.
            if (filenameToWrite == string.Empty)
            {
                filenameToWrite = filename;
            }

            // write actual waveform csv file
            int dataPointCount = 0;
            using (StreamWriter csvWriter = new StreamWriter(filenameToWrite))
            {
                // write edge (jitter) csv file
                using (StreamWriter edgeCsvWriter = new StreamWriter(Path.ChangeExtension(filenameToWrite, "txt")))
                {
                    bool hasFirst = true;
                    double previousPointValue = 0.0;
                    foreach (double dataPointValue in m_ResultWaveform)
                    {
                        if (hasFirst)
                        {
                            // don't write the first one, because there is no previous point.
                            hasFirst = false;
                        }
                        else
                        {
                            // this could occur because the waveform can grow during the execution.
                            // see CR200678403 
                            if (dataPointCount >= ActualSize)
                                break;
                            // Each edge value is the previous point minus the current one plus the
                            // nominal period; for example, 1.0 - 1.2 + 0.5 gives 0.3. With
                            // ActualSize 3, three points and two edge values are written before
                            // the loop breaks.
                            double jitterValue = previousPointValue - dataPointValue + nominalPeriod;
                            edgeCsvWriter.WriteLine(jitterValue);
                        }

                        previousPointValue = dataPointValue;
                        csvWriter.WriteLine(dataPointValue);
                        ++dataPointCount;
                    } // end foreach
                } // end using ( StreamWriter edgeCsvWriter = new StreamWriter( Path.ChangeExtension( filename, "txt" ) ) )
            } // end using (StreamWriter csvWriter = new StreamWriter(filename))
        }

        /// <summary>
        /// A crossing index is the first sample that has the new sign, or any sample that is
        /// exactly zero. Returns how many indices were inserted at the front of the list on this
        /// call.
        /// </summary>
        private int LocateZeroCrossings()
        {
            int nNextZeroCrossingIndex = 0;

            // Special case for location 0.
            if (m_CurrentAcquisition[0] == 0)
            {
                // Sample 0 is checked directly, whatever the first valid index is, because the
                // loop below only looks at a sample together with the one before it.
                m_ZeroCrossingsCurrentAcq.Insert(nNextZeroCrossingIndex++, 0);
            }

            for (int i = m_nFirstValidIndexCurrentAcq + 1; i <= m_nLastValidIndexCurrentAcq; ++i)
            {
                if (m_CurrentAcquisition[i] > 0 && m_CurrentAcquisition[i - 1] < 0)
                {
                    m_ZeroCrossingsCurrentAcq.Insert(nNextZeroCrossingIndex++, i);
                }
                else if (m_CurrentAcquisition[i] < 0 && m_CurrentAcquisition[i - 1] > 0)
                {
                    m_ZeroCrossingsCurrentAcq.Insert(nNextZeroCrossingIndex++, i);
                }
                else if (m_CurrentAcquisition[i] == 0)
                {
                    m_ZeroCrossingsCurrentAcq.Insert(nNextZeroCrossingIndex++, i);
                }
            }

            return nNextZeroCrossingIndex;
        }

        /// <summary>
        /// Crossings separated by small gaps belong to one pulse; a gap larger than the sensitivity
        /// ends it. For example, crossings 10, 12, 40, 70 and 72 give gaps 2, 28, 30 and 2, a
        /// maximum of 30 and a sensitivity of 10. That produces pulses 12..39 and 40..71; the
        /// samples before the first big gap are dropped.
        /// </summary>
        private void ExtractPulses(int nLastZeroCrossingIndex)
        {
            ArrayList gapVariations = new ArrayList(m_ZeroCrossingsCurrentAcq.Count - 1);

            int i;

            // find the variation between each zero crossing,
            // while keeping track of the maximum.
            int pos = 0, max = 0;
            int vary = 0;
            // After this loop, pos holds the number of gaps, one fewer than the crossing count.
            for (i = 0; i < nLastZeroCrossingIndex - 1; i++)
            {
                vary = ((int)m_ZeroCrossingsCurrentAcq[i + 1] - (int)m_ZeroCrossingsCurrentAcq[i]);
                gapVariations.Insert(pos++, vary);

                // check to see if the current variation is the new max
                if (vary > max)
                {
                    max = vary;
                }
            }

            // this value is used to determine if we're a new pulse
            int sensitivity = (int)(max * N_MAX_PULSE_VARIATION);

            int start = -1, end = -1;
            bool firstPulse = true;
            for (i = 0; i < nLastZeroCrossingIndex; i++)
            {
                if (firstPulse)
                {
                    // A pulse only opens at a crossing followed by a big gap, so a partial pulse
                    // at the start of the acquisition is skipped.
                    if ((i < pos) && ((int)gapVariations[i] > sensitivity))
                    {
                        start = (int)m_ZeroCrossingsCurrentAcq[i];
                        firstPulse = false;
                    }
                }
                else
                {
                    if (i < pos)
                    {
                        if ((int)gapVariations[i] > sensitivity) // i.e. we are at the next pulse
                        {
                            // The pulse ends one sample before the crossing that opens the next
                            // pulse, so neighbouring pulses never share a sample.
                            end = (int)m_ZeroCrossingsCurrentAcq[i] - 1;
                            ExtractPulse(start, end);

                            start = (int)m_ZeroCrossingsCurrentAcq[i];
                        }
                    }
                    else // i.e. we are at the last zero crossing of the waveform
                    {
                        // The final crossing has no following gap, so it always closes the open
                        // pulse.
                        end = (int)m_ZeroCrossingsCurrentAcq[i] - 1;
                        ExtractPulse(start, end);
                    }
                }
            }
        }

        private void ExtractPulse(int nStartOfPulseIndex, int nEndOfPulseIndex)
        {
            // For start 12 and end 39 the midpoint is 12 + 27 / 2 = 25. The sign of that sample
            // decides the polarity, and a value of exactly zero is classed as negative.
            int nHalfPulseIndex = nStartOfPulseIndex +
                ((nEndOfPulseIndex - nStartOfPulseIndex) / 2);
            double d = m_CurrentAcquisition[nHalfPulseIndex];
            PulsePolarity ePolarity = (d > 0) ? PulsePolarity.Positive : PulsePolarity.Negative;

            SavePulse(new Pulse(ePolarity, m_CurrentAcquisition, nStartOfPulseIndex, nEndOfPulseIndex));
        }

        /// <summary>
        /// The first pulse ever saved fixes which polarity the result starts with. Each queue holds
        /// up to 100 pulses, or a smaller cap once a minimum pulse length is known; pulses beyond
        /// the cap are dropped.
        /// </summary>
        private void SavePulse(Pulse p)
        {
            if (m_eNextNeededPolarity == PulsePolarity.Unknown)
            {
                m_eNextNeededPolarity = p.Polarity;
            }

            // We can be selective about saving pulses we never intend to use.  This allows us to
            // get a rough idea as to which start location we'd prefer.

            int nMaxNumPulsesToSave = 100;
            if (m_nMinPointsUsedPerAcq > 0)
            {
                int nPointsNeeded = m_nNumRequiredPoints - m_nCurrentResultIndex;
                // For example, 1000 required, 400 written and a minimum length of 50 give 600 / 50
                // = 12 possible pulses, so each queue is capped at 6.
                int nPossibleUsablePulses = nPointsNeeded / m_nMinPointsUsedPerAcq;
                nMaxNumPulsesToSave = nPossibleUsablePulses / 2;
            }

            switch (p.Polarity)
            {
                case PulsePolarity.Positive:
                    if (m_PositivePulses.Count < nMaxNumPulsesToSave)
                    {
                        m_PositivePulses.Enqueue(p);
                    }
                    break;

                case PulsePolarity.Negative:
                    if (m_NegativePulses.Count < nMaxNumPulsesToSave)
                    {
                        m_NegativePulses.Enqueue(p);
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes pulses alternately from the two queues, stopping when the result is full or the
        /// queue for the needed polarity is empty; the other queue keeps its pulses for later
        /// calls.
        /// </summary>
        private int ProcesSavedPulses()
        {
            int nNumSavedPulsesUsed = 0;

            bool bContinue = true;
            while (false == IsResultWaveformFinished() && bContinue)
            {
                switch (m_eNextNeededPolarity)
                {
                    case PulsePolarity.Positive:
                        if (m_PositivePulses.Count > 0)
                        {
                            nNumSavedPulsesUsed += ProcessSavedPulse((Pulse)m_PositivePulses.Dequeue());
                        }
                        else
                        {
                            bContinue = false;
                        }
                        break;

                    case PulsePolarity.Negative:
                        if (m_NegativePulses.Count > 0)
                        {
                            nNumSavedPulsesUsed += ProcessSavedPulse((Pulse)m_NegativePulses.Dequeue());
                        }
                        else
                        {
                            bContinue = false;
                        }
                        break;

                    default:
                        bContinue = false;
                        break;
                }
            }

            return nNumSavedPulsesUsed;
        }

        /// <summary>
        /// Copies the pulse until it ends or the buffer is full, then flips the needed polarity.
        /// The return value is the whole pulse length, even if the copy was cut short at the end of
        /// the buffer.
        /// </summary>
        private int ProcessSavedPulse(Pulse p)
        {
            // Save the data to our result waveform

            for (int nIndex = p.StartingIndex;
                nIndex <= p.EndingIndex && m_nCurrentResultIndex < m_ResultWaveform.Length;
                nIndex++)
            {
                m_ResultWaveform[m_nCurrentResultIndex++] = p.Acquisition[nIndex];
            }

            switch (p.Polarity)
            {
                case PulsePolarity.Positive:
                    m_eNextNeededPolarity = PulsePolarity.Negative;
                    break;
                case PulsePolarity.Negative:
                    m_eNextNeededPolarity = PulsePolarity.Positive;
                    break;
            }

            int nPointsUsed = p.EndingIndex - p.StartingIndex + 1;

            if (nPointsUsed < m_nMinPointsUsedPerAcq)
            {
                m_nMinPointsUsedPerAcq = nPointsUsed;
            }

            return nPointsUsed;
        }

        /// <summary>
        /// Full once the write index reaches the required count, although the buffer may hold up to
        /// 1.5 times that many points.
        /// </summary>
        private bool IsResultWaveformFinished()
        {
            return m_nCurrentResultIndex >= m_nNumRequiredPoints;
        }
    }
}
