/*
 * Reads a jitter trend waveform from the scope as 16-bit words and unwraps jumps of more than half
 * a modulo. It runs a first-order recursive filter, y = p1·(x − previous x) + p2·(previous y), and
 * writes the raw and filtered sample streams to two waveform files. It can then load the filtered
 * file back into the scope and set up display and histogram windows. ImplementPerformStep resets
 * the per-run fields, turns trending on, opens both files and calls ReadData. ReadData streams the
 * data block sample by sample; afterwards the headers are written using the point count and the
 * writer's word extremes. mReadWords, IIRFilterWordData and MakeWordDataUnholy instead work on the
 * static Data buffer, which ReadData does not touch.
 */
using System;
using System.IO;
using System.Diagnostics;
using RalroTra;
namespace TestStepLib.Steps
{
    public class CUSTHPFilterJitterWfm : TestStep
    {
        /// <summary>
        /// Only sizes the first Data array; mReadWords replaces Data with whatever array ReadBinary
        /// returns, so this is not a capacity limit.
        /// </summary>
        const int INITIAL_BUF_SIZE = 10000;
        /// <summary>
        /// A raw 16-bit sample equal to this value is skipped by ReadData and MakeWordDataUnholy,
        /// and is not counted as a point.
        /// </summary>
        const int HOLE_VALUE = 31232;

        /// <summary>
        /// Selects the coefficient pair p1, p2 in both ReadData and IIRFilterWordData; any value
        /// outside these two makes either method throw "Filter Undefined".
        /// </summary>
        public enum FilterType
        {
            FILTER_5K_HP = 0,
            FILTER_32K_HP = 1,
        };

        /// <summary>
        /// In ReadData only TIE turns modulo unwrapping off; any other value unwraps.
        /// </summary>
        public enum TrendTypes
        {
            TIE                 = 0,
            SETUP_TIME = 1,
        };

        public string BaseVariable;
        public string ExpectedMeasRate;
        public bool ShowHistogram;
        public string OutputWaveform;
        public string OutputFunction;
        public TrendTypes TrendType;
        /// <summary>
        /// Static, so it is shared by every instance of the step: mReadWords fills it, and
        /// IIRFilterWordData and MakeWordDataUnholy read it and rewrite it in place.
        /// </summary>
        static byte[] Data = new byte[INITIAL_BUF_SIZE];
        /// <summary>
        /// The four scale fields are filled by Utils.GetVoltageConversionFactors inside ReadData;
        /// mYInc and mYOrg later scale the file headers and the display ranges.
        /// </summary>
        private double mXOrg;
        private double mXInc;
        private double mYOrg;
        private double mYInc;
        /// <summary>
        /// These fields carry one sample's state into the next inside ReadData.
        /// ImplementPerformStep resets them before each run, so a second direct call to ReadData
        /// would continue from the previous run's offset and filter state.
        /// </summary>
        private double mPrevJitter;
        private double mCurrentOffsetQ;
        private bool mFirstPoint = true;
        private short mPrevOutputData;
        private short mPrevInputData;
        public bool OutputResults = true;
        /// <summary>
        /// Passed through TranslateParam; the resulting name is both the source ReadData reads and
        /// the function magnified as MTREND.
        /// </summary>
        public string MTrendFunction = "FUNC4";

        public FilterType Filter;

        /// <summary>
        /// Requests the waveform data and reads the block header,
        /// returning the number of data bytes that follow.
        /// </summary>
        /// <param name="IO">The Sicl object containing the current connection.</param>
        private ulong mSetupDataTransfer(Sicl IO)
        {
            // The reply is an IEEE 488.2 definite-length block, '#', one digit n, n digits of byte
            // count, then the data; this method consumes only the header.
            IO.Output(":WAVeform:DATA?");
            byte currentByte;
            // Any bytes before the '#' are discarded.
            do
            {
                currentByte = IO.ReadByte();
            } while (currentByte != (byte)'#');

            byte numberOfX = IO.ReadByte();
            // The digit arrives as ASCII, so '0' is subtracted. For "#41000" this gives 4, the
            // next four characters "1000" are parsed, and 1000 data bytes follow.
            ulong numDataBytes = (ulong)(numberOfX - ((byte)'0'));
            string data = IO.ReadString((int)numDataBytes);
            numDataBytes = UInt64.Parse(data);
            return numDataBytes;
        }

        /// <summary>
        /// Reads WORD data from the scope
        /// </summary>
        /// <param name="IO">Sicl IO object</param>
        /// <param name="NumBytes">Number of bytes to read</param>
        private void mReadWords(Sicl IO, ulong NumBytes)
        {
            // The whole block is read at once, and Data now points to the returned array rather
            // than to the initial 10000-byte buffer.
            int ibytes = (int)NumBytes;
            Data = IO.ReadBinary(ibytes);
            
        }
        /// <summary>
        /// Runs a filter
        /// </summary>
        /// <param name="ActualPoints">Number of points</param>
        /// <param name="OutData"> Output array</param>
        /// <param name="Type">Filter Type</param>
        [CLSCompliant(false)]
        unsafe public void IIRFilterWordData(ulong ActualPoints, byte[] OutData, FilterType Type)
        {
            double p1;
            double p2;

            // Data and OutData are pinned and viewed as shorts, so each must hold at least
            // 2·ActualPoints bytes.
            fixed (byte* pData = Data)
            {
                fixed (byte* plWord = OutData)
                {
                    short* pWord = (short*)pData;
                    short* plWord1 = (short*)plWord;
                    switch (Type)
                    {
                        case FilterType.FILTER_32K_HP:
                            p1 = .99919639840217;
                            p2 = .99839279680435;
                            break;
                        case FilterType.FILTER_5K_HP:
                            p1 = .99987435208258;
                            p2 = .99974870416516;
                            break;
                        default:
                            throw new System.Exception("Filter Undefined");
                    }

                    *(plWord1) = 0;

                    // The first output word is forced to 0 so that x − 1 always has a value; with
                    // ActualPoints of 0 or 1 only that word is written. With the 32K pair, input
                    // 100→110 and previous output 0 give 0.9992·10 ≈ 9.99, which truncates to 9.
                    // An unchanged input then gives 0.9984·9 ≈ 8.98, which truncates to 8.
                    for (ulong x = 1; x < ActualPoints; x++)
                    {
                        short TempWord;
                        TempWord = (short)(p1 * (*(pWord + x) - *(pWord + (x - 1))) + p2 * (*(plWord1 + (x - 1))));
                        *(plWord1 + x) = TempWord;
                    }
                }
            }
        }
        unsafe private void WriteWordData(StreamWriter sw, byte[] data,
            UInt64 NumWords, double yInc, double yOrg, double xOrg)
        {
            // The XInc line is fixed text; the method takes no x increment, and only the xOrg
            // argument varies the x header.
            sw.WriteLine("XInc:               8E-9");
            sw.WriteLine("XOrg: " + Evaluator.FormatSci(xOrg));
            sw.WriteLine("XUnits: second");
            sw.WriteLine("YUnits: second");
            sw.WriteLine("Data:");
            fixed (byte* lpWord = data)
            {
                short* pWord;
                pWord = (short*)lpWord;
                // Each word is scaled as value·yInc + yOrg; for example, word 100 with yInc 1e-12
                // and yOrg 0 prints 1E-10 with "g" formatting.
                for (ulong i = 0; i < NumWords; i++)
                {
                    sw.WriteLine(String.Format("{0:g}", *(pWord + i) * yInc + yOrg));
                }
            }
        }
        unsafe private ulong MakeWordDataUnholy(ulong NumWords, double yInc)
        {
            ulong i = 0;
            ulong j = 0; ;
            // The cast truncates, so yInc 1e-12 gives Modulo 8000 and modDiv2 4000.
            short Modulo = (short)(8e-9 / yInc);
            short modDiv2 = (short)(Modulo / 2);
            double LastAdd = 0;
            
            
            fixed (byte* pData = Data)
            {
                j = 0;
                short* pWord = (short*)pData;
                // This seed is never compared: the j > 0 guard means the first kept word sets
                // LastPoint before any jump test runs.
                double LastPoint = (*pWord);
                // Words are compacted in place, dropping holes. Because j never exceeds i, a write
                // never overwrites a word not yet read.
                for (i = 0; i < NumWords; i++)
                {
                    double CurPoint;
                    if (*(pWord + i) != HOLE_VALUE)
                    {
                        CurPoint = (*(pWord + i));
                        if (j > 0)
                        {
                            // Edge clamping: a jump of more than half the modulo
                            // is treated as a wrap in the opposite direction.
                            if ((CurPoint - LastPoint) > modDiv2)
                            {
                                // With Modulo 8000, a jump from 100 to 7900 (+7800 > 4000) makes
                                // LastAdd −8000, so −100 is stored. LastAdd accumulates across
                                // wraps and shifts every later word.
                                LastAdd -= Modulo;
                            }
                            if ((CurPoint - LastPoint) < -modDiv2)
                            {
                                LastAdd += Modulo;
                            }
                        }
                        *(pWord + j) = (short)(CurPoint + LastAdd);
                        LastPoint = CurPoint;
                        ++j;
                    }
                }
            }
            // Count of kept, non-hole words now packed at the front of Data.
            return j;
        }



        /// <summary>
        /// Reads in the waveform data from the scope and sends it to
        /// a file, converting it to WORD data as it goes, if necessary.
        /// </summary>
        /// <param name="Writer">For output</param>
        /// <param name="IO">SICL IO object</param>
        /// <param name="Source">Waveform name</param>
        /// <returns>Number of points actually written</returns>
        /// 
        [CLSCompliant(false)]
        unsafe public ulong ReadData(WfmFileWriter Writer, WfmFileWriter WriterRaw, Sicl IO, string Source, double MeasRate)
        {
            ulong TotalBytes;

            System.Exception tempException = null;
            SiclReadStream siclStream;
            System.IO.BufferedStream bufferedStream = null;
            ulong ActualPoints = 0;
            try
            {
                {
                    // Set the format to Words

                    IO.Output(":WAVeform:FORMat WORD");
                    // WORD format with LSBFirst makes each 2-byte read below one sample, which the
                    // loop reinterprets through a short pointer.
                    IO.Output(":WAVeform:BYTeorder LSBFirst");


                    // Select the waveform



                    IO.Output(":WAVeform:SOURce " + Source);
                    // The scale factors must be fetched before the block is read, because MODULO
                    // below divides by mYInc.
                    Utils.GetVoltageConversionFactors(Source, IO, ref mYInc, ref mYOrg, ref mXInc, ref mXOrg);

                    //
                    // Setup declarations

                    double p1, p2;

                    // The block header is consumed directly from IO before the buffered stream
                    // wraps it, so the buffered stream starts at the first data byte.
                    TotalBytes = mSetupDataTransfer(IO);

                    // Same coefficient pairs as IIRFilterWordData, applied here one sample at a
                    // time as the data streams in.
                    switch (Filter)
                    {
                        case FilterType.FILTER_32K_HP:
                            p1 = .99919639840217;
                            p2 = .99839279680435;
                            break;
                        case FilterType.FILTER_5K_HP:
                            p1 = .99987435208258;
                            p2 = .99974870416516;
                            break;
                        default:
                            throw new System.Exception("Filter Undefined");
                    }

                    //
                    // Save raw data and filtered data to file
                    {
                        int BUF_SIZE = 100000;

                        // The buffered stream reads ahead up to 100000 bytes while the loop pulls
                        // two bytes per call.
                        siclStream = new SiclReadStream(IO);
                        bufferedStream = new System.IO.BufferedStream(siclStream, BUF_SIZE);

                        UInt64 NumBytes = 2;

                        byte[] siclBuffer = new byte[NumBytes];
                        bool endOfFile = false;
                        Writer.SeekToDataStart();
                        WriterRaw.SeekToDataStart();

                        byte[] loLoByte = new byte[2];
                        byte[] hiRawByte = new byte[2];
                        int pointCount = 0;
                        // Each 2-byte array is pinned and viewed as a short, so a value assigned
                        // through the pointer can be handed to WriteDataWord both as a short and
                        // as its two bytes.
                        fixed (byte* pRawData = hiRawByte)
                        {
                            fixed (byte* ploLo = loLoByte)
                            {
                                fixed (byte* pSiclBuff = siclBuffer)
                                {

                                    double tempValue;
                                    // One measurement period expressed in y steps, truncated to
                                    // short. MeasRate 1e6 and mYInc 1e-10 give 1e-6 / 1e-10 =
                                    // 10000, and modDiv2 is then 5000.
                                    short MODULO = (short)(1 / MeasRate / mYInc);

                                    short modDiv2 = (short)(MODULO / 2);
                                    short rawValue = 0;
                                    short* ploLoval = (short*)pSiclBuff;
                                    short* poutVal = (short*)ploLo;
                                    short* phiRaw = (short*)pRawData;

                                    ulong ctr = 0; // to count from 0 to totalbytes
                                    // Consumes TotalBytes in 2-byte steps; a zero-byte read stops
                                    // early and sets endOfFile so the terminator read is skipped.
                                    while (ctr < TotalBytes)
                                    {
                                        int bytesread = bufferedStream.Read(siclBuffer, 0, (int)NumBytes);

                                        if (bytesread == 0)
                                        {
                                            // EOF
                                            endOfFile = true;
                                            break;
                                        }

                                        // Hole samples are neither counted nor written and leave
                                        // the unwrap and filter state untouched, but ctr still
                                        // advances past them.
                                        if (*ploLoval != HOLE_VALUE)
                                        {
                                            ActualPoints++;
                                            tempValue = *ploLoval;
                                            if (!mFirstPoint)
                                            {
                                                if (TrendType != TrendTypes.TIE)
                                                {
                                                    // With MODULO 10000, going from 100 to 9900 (+9800 >
                                                    // 5000) subtracts 10000 from the offset, so the
                                                    // sample becomes −100. A jump below −5000 adds 10000
                                                    // instead.
                                                    if ((tempValue - mPrevJitter) > modDiv2)
                                                    {
                                                        mCurrentOffsetQ -= MODULO;
                                                    }
                                                    if ((tempValue - mPrevJitter) < -modDiv2)
                                                    {
                                                        mCurrentOffsetQ += MODULO;
                                                    }
                                                }

                                                // The unwrapped value is truncated back to short;
                                                // both the raw file and the filter use this value.
                                                rawValue = (short)(tempValue + mCurrentOffsetQ);

                                                // At the second kept sample the previous input is
                                                // set equal to the current one. The difference term
                                                // is then zero, and the output is p2·0 = 0, since
                                                // the first sample set mPrevOutputData to 0.
                                                if (pointCount == 1)
                                                {
                                                    mPrevInputData = rawValue;
                                                }
                                                *poutVal = (short)(p1 * (rawValue - mPrevInputData) + p2 * mPrevOutputData);
                                                // The filtered word goes to the filtered file; the
                                                // next statement writes the unwrapped word to the
                                                // raw file.
                                                Writer.WriteDataWord(*poutVal, ploLo[0], ploLo[1]);

                                                *phiRaw = rawValue;
                                                WriterRaw.WriteDataWord(*phiRaw, hiRawByte[0], hiRawByte[1]);


                                                mPrevJitter = tempValue;
                                                mPrevInputData = rawValue;
                                                mPrevOutputData = *poutVal;
                                            }
                                            else
                                            {
                                                // The first kept sample only seeds mPrevJitter for
                                                // unwrapping. Both files receive 0 for it, because
                                                // rawValue still holds its initial 0.
                                                mPrevOutputData = 0;
                                                mFirstPoint = false;
                                                mPrevJitter = tempValue;
                                                // First Pt has no fail jitter added...
                                                Writer.WriteDataWord(0, (byte)0, (byte)0);

                                                // First Pt has no fail jitter added...
                                                *phiRaw = rawValue;
                                                WriterRaw.WriteDataWord(*phiRaw, hiRawByte[0], hiRawByte[1]);
                                            }

                                            pointCount++;
                                        }



                                        // Advances by the requested 2 bytes per read, including
                                        // for skipped holes.
                                        ctr += NumBytes;
                                    }


                                }
                            }

                            // When the loop ended on the byte count rather than end of stream, one
                            // more byte, the block terminator, is read so it is not left in the
                            // input.
                            if (!endOfFile)
                            {
                                // Read End of block Delimiter (^/n)
                                bufferedStream.Read(siclBuffer, 0, 1);
                            }


                        }
                    }
                 }
            }
            catch (System.Exception ex)
            {
                // The exception is held so that finally closes the buffered stream first; it is
                // then rethrown, and ActualPoints is returned only when no exception occurred.
                tempException = ex;
            }
            finally
            {
                if (bufferedStream != null)
                    bufferedStream.Close();
            }

            if (tempException != null)
                throw tempException;

            return ActualPoints;
        }



        /// <summary>
        /// Do all the stuff required for the Trend Function, etc...
        /// </summary>
        /// <returns></returns>
        public override bool ImplementPerformStep()
        {
            bool passes = false;
            // Resets all state ReadData carries between samples, so each run starts a fresh unwrap
            // offset and filter history.
            mPrevJitter = 0;
            mCurrentOffsetQ = 0;
            mFirstPoint = true;
            mPrevOutputData = 0;
            mPrevInputData = 0;

            mXOrg = 0;
            mXInc = 0;
            mYOrg = 0;
            mYInc = 0;
            FileStream fsFilter = null;
            FileStream fsRaw = null;
            try
            {
                // Starts at 1e6 before TranslateParam; it sets the file x increment, the x range
                // and, in ReadData, the unwrap modulo.
                double MeasRate = 1000000;

                TranslateParam(ExpectedMeasRate, ref MeasRate);
                string TempOutput = "";

                TranslateParam(OutputFunction, ref TempOutput);

                string TempWfm = "";

                TranslateParam(OutputWaveform, ref TempWfm);

                string FuncTrend = "";
                TranslateParam(MTrendFunction, ref FuncTrend);

                Sicl IO = IOManager.I.GetConnection();
                // make sure trending is ON...
                IO.Output(":MEAS:JITTER:TREND ON");
                // read back to make sure it worked...
                bool isTrendOn = IO.QueryBool(":MEAS:JITTER:TREND?");
                // Retry until trending is turned on
                int ctr = 10;
                // Each pass toggles trending OFF then ON; the tenth pass throws before querying,
                // so there are ten toggles and nine re-queries in all.
                while (!isTrendOn)
                {
                    IO.Output(":MEAS:JITTER:TREND OFF");
                    IO.Output(":MEAS:JITTER:TREND ON");
                    ctr--;
                    if (ctr == 0)
                    {
                        throw new Exception("Unable to turn jitter trend on");
                    }
                    isTrendOn = IO.QueryBool(":MEAS:JITTER:TREND?");
                }
                // An empty translated name skips magnifying, but ReadData is still given that
                // empty name as its source.
                if (FuncTrend != null && FuncTrend != "")
                {
                    IO.Output(":" + FuncTrend + ":MAGNIFY MTREND");
                    IO.Output(":" + FuncTrend + ":DISP ON");
                }
                FireStatusChanged("Analyzing Jitter...", "", mStatusInfo);

                string fname = Path.Combine(Settings.GetInstance().ProjectDir, BaseVariable + "_jitfilt.wfm");

                FileStream fs;
                // Each file is created if missing because FileMode.Truncate below throws on a file
                // that does not exist.
                if (!File.Exists(fname))
                {
                    fs = File.Create(fname, 1);
                    fs.Close();
                }

                string fnameraw = Path.Combine(Settings.GetInstance().ProjectDir, BaseVariable + "_jitraw.wfm");

                FileStream fsRawTemp;
                if (!File.Exists(fnameraw))
                {
                    fsRawTemp = File.Create(fnameraw, 1);
                    fsRawTemp.Close();
                }


                int BUFFER_SIZE = 100000;
                // The filtered and raw files are opened write-only with read sharing, so other
                // readers can open them while this step writes.
                fsFilter = new FileStream(fname,
                    System.IO.FileMode.Truncate, System.IO.FileAccess.Write,
                    System.IO.FileShare.Read, BUFFER_SIZE, false);

                fsRaw = new FileStream(fnameraw,
                    System.IO.FileMode.Truncate, System.IO.FileAccess.Write,
                    System.IO.FileShare.Read, BUFFER_SIZE, false);

                // Data statistics are cleared before ReadData writes any word, so MaxWord and
                // MinWord read later refer to this run's words.
                WfmFileWriter Writer = new WfmFileWriter(fsFilter);
                Writer.ClearDataStats();

                WfmFileWriter WriterRaw = new WfmFileWriter(fsRaw);
                WriterRaw.ClearDataStats();

                // ReadData writes only the data words. The headers are written afterwards, because
                // they need the point count and the word extremes it produces.
                ulong x = ReadData(Writer, WriterRaw, IO, FuncTrend, MeasRate);
                // X is total number of data points read.


                double xOffsetPosition = 0;
                // For example, 1001 points at 1e6 per second span 1000 / 1e6 = 1e-3 s. x is ulong,
                // so x of 0 makes x − 1 wrap, and SetMaxPt below receives −1.
                double xOffsetRange = (x - 1) / MeasRate;
                Writer.SetMaxPt((int)x - 1);
                Writer.SetXInc(1.0 / MeasRate);
                Writer.SetXOrg(0);
                Writer.SetYInc(mYInc);
                Writer.SetYOrg(mYOrg);
                Writer.SetYUnits(WfmFileWriter.eBaseUnits.SECOND);
                Writer.SetXUnits(WfmFileWriter.eBaseUnits.SECOND);
                // The writer's extreme raw words are converted into seconds with the same scale as
                // the samples.
                double maxYValue = Writer.MaxWord * mYInc + mYOrg;
                double minYValue = Writer.MinWord * mYInc + mYOrg;

                WriterRaw.SetMaxPt((int)x - 1);
                WriterRaw.SetXInc(1.0 / MeasRate);
                WriterRaw.SetXOrg(0);
                WriterRaw.SetYInc(mYInc);
                WriterRaw.SetYOrg(mYOrg);
                WriterRaw.SetYUnits(WfmFileWriter.eBaseUnits.SECOND);
                WriterRaw.SetXUnits(WfmFileWriter.eBaseUnits.SECOND);

                // Set Vertical (Y) Ranges 
                // Set Vertical Trend Display Org and Range

                double YDispOrg = (minYValue + maxYValue) / 2;
                // The display is centered between the extremes with 8/6 of their span. Extremes
                // ±3e-9 give origin 0 and range 8e-9, leaving a sixth of the range as margin on
                // each side.
                float YDispRange = (float)(Math.Abs(maxYValue - minYValue) * 8 / 6);

                // xOffsetPosition is 0, so this is half the range; the 1e-3 example gives a center
                // of 5e-4.
                double xOffsetCenter = (xOffsetPosition + xOffsetRange) / 2;

                float  xOffsetRangeF = (float)xOffsetRange;

                // The range is stored after the float conversion so the variable matches the range
                // written into the headers.
                Eval.SetVar(BaseVariable + "_TrendXRange", (double)xOffsetRangeF);
                Eval.SetVar(BaseVariable + "_TrendXPosition", xOffsetCenter);
                Eval.SetVar(BaseVariable + "_NumEdges", (double)x);

                AppDebug.Trace("MaxYValue " + maxYValue);
                AppDebug.Trace("MinYValue " + minYValue);
                AppDebug.Trace("YDispOrg " + YDispOrg);
                AppDebug.Trace("YDispRange " + YDispRange);

                Writer.SetYDispOrg(YDispOrg);
                Writer.SetYDispRange(YDispRange);

                Writer.SetXDispOrg(xOffsetCenter);
                Writer.SetXDispRange(xOffsetRangeF);

                // Written last, after every setter, so the header carries the final point count
                // and ranges.
                Writer.WriteHeader();

                // Closing before :DISK:LOAD lets the scope read a complete file; nulling stops
                // finally from closing it again.
                fsFilter.Close();
                fsFilter = null;

                WriterRaw.SetYDispOrg(YDispOrg);
                WriterRaw.SetYDispRange(YDispRange);

                WriterRaw.SetXDispOrg(xOffsetCenter);
                WriterRaw.SetXDispRange(xOffsetRangeF);

                WriterRaw.WriteHeader();

                fsRaw.Close();
                fsRaw = null;



                // Load Wfm...
                if (TempWfm != "")
                {
                    // Trending is switched off before the filtered file, not the raw one, is
                    // loaded into TempWfm.
                    IO.Output(":MEAS:JITTER:TREND OFF");
                    IO.Output(":DISK:LOAD \"" + fname + "\", " + TempWfm);

                    // With an output function, the loaded waveform is hidden and shown through
                    // that function's magnify display; otherwise only the loaded waveform's own
                    // offsets and ranges are set.
                    if (TempOutput != "")
                    {
                        IO.Output(":" + TempWfm + ":DISP OFF");
                        IO.Output(":" + TempOutput + ":MAGNIFY " + TempWfm);
                        double xOffsetPosition2 = (xOffsetRange + xOffsetPosition) / 2;
                        IO.Output(":" + TempWfm + ":XOFFSET " + Evaluator.FormatSci(xOffsetPosition2));
                        IO.Output(":" + TempWfm + ":XRANGE " + Evaluator.FormatSci((double)xOffsetRangeF));
                        IO.Output(":" + TempWfm + ":YOFFSET " + Evaluator.FormatSci(YDispOrg));
                        IO.Output(":" + TempWfm + ":YRANGE " + Evaluator.FormatSci(YDispRange));

                        IO.Output(":" + TempOutput + ":DISP ON");

                        IO.Output(":" + TempOutput + ":HORIZONTAL:POSITION " + Evaluator.FormatSci(xOffsetPosition2));
                        IO.Output(":" + TempOutput + ":HORIZONTAL:RANGE " + Evaluator.FormatSci((double)xOffsetRangeF));

                        IO.Output(":" + TempOutput + ":VERTICAL:OFFSET " + Evaluator.FormatSci(YDispOrg));
                        IO.Output(":" + TempOutput + ":VERTICAL:RANGE " + Evaluator.FormatSci(YDispRange));
                    }
                    else // No Output Function - Just set Trended Output
                    {
                        double xOffsetPosition2 = (xOffsetRange + xOffsetPosition) / 2;
                        IO.Output(":" + TempWfm + ":XOFFSET " + Evaluator.FormatSci(xOffsetPosition2));
                        IO.Output(":" + TempWfm + ":XRANGE " + Evaluator.FormatSci((double)xOffsetRangeF));
                        IO.Output(":" + TempWfm + ":YOFFSET " + Evaluator.FormatSci(YDispOrg));
                        IO.Output(":" + TempWfm + ":YRANGE " + Evaluator.FormatSci(YDispRange));
                    }


                    // A histogram needs an output function; without one the step throws after the
                    // files are already written, and the catch below makes the step return false.
                    if (ShowHistogram)
                    {
                        if (TempOutput == "")
                        {
                            throw new System.Exception("No Output function specified");
                        }

                        int i;
                        // All four channels are turned off, and the error queue is cleared before
                        // the display commands that follow.
                        for (i = 1; i <= 4; i++)
                        {
                            IO.Output(":CHAN" + i + ":DISP OFF");
                        }
                        IO.ClearErrorQueue();
                        IO.Output(":" + TempWfm + ":DISP OFF");
                        IO.Output(":" + TempOutput + ":MAGNIFY " + TempWfm);
                        double xOffsetPosition2 = (xOffsetRange + xOffsetPosition) / 2;
                        IO.Output(":" + TempOutput + ":DISP ON");

                        IO.Output(":" + TempOutput + ":HORIZONTAL:POSITION " + Evaluator.FormatSci(xOffsetPosition2));
                        IO.Output(":" + TempOutput + ":HORIZONTAL:RANGE " + Evaluator.FormatSci((double)xOffsetRangeF));
                        IO.Output(":" + TempOutput + ":VERTICAL:OFFSET " + Evaluator.FormatSci(YDispOrg));
                        IO.Output(":" + TempOutput + ":VERTICAL:RANGE " + Evaluator.FormatSci(YDispRange));
                        // The histogram window spans the full trend in x, from 0 to xOffsetRange,
                        // and from the smallest to the largest filtered value in y.
                        IO.Output(":HIST:MODE WAV");
                        IO.Output(":HIST:AXIS VERTICAL");
                        IO.Output(":HIST:SCALE:SIZE 2");
                        IO.Output(":HIST:WINDOW:SOURCE " + TempOutput);
                        IO.Output(":HIST:WINDOW:LLIMIT " + Evaluator.FormatSci(xOffsetPosition));
                        IO.Output(":HIST:WINDOW:RLIMIT " + Evaluator.FormatSci(xOffsetRange));
                        IO.Output(":HIST:WINDOW:TLIMIT " + Evaluator.FormatSci(maxYValue));
                        IO.Output(":HIST:WINDOW:BLIMIT " + Evaluator.FormatSci(minYValue));

                    }

                }


                // Reached only when every step above completed; any exception leaves passes false.
                passes = true;
            }
            // non fatal - no test results.
            catch (Exception err)
            {
                // Failures are logged and turned into a false result instead of being rethrown.
                AppDebug.DoException(err, "Error (Filtering Jitter Data).");
            }
            finally
            {
                // Only streams not already closed and nulled above are still non-null here, so
                // each file is closed exactly once.
                if (fsFilter != null)
                    fsFilter.Close();
                if (fsRaw != null)
                    fsRaw.Close();

            }


            return passes;
        }



    }//class
}//namespace
