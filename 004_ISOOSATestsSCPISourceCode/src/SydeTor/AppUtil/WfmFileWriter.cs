using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RalroTra
{
    /// <summary>
    /// This class is used to write the .wfm file format required to support the GenericSerial
    /// Device. The GenericSerial device required a .wfm file header to determine the device
    /// capabilities but didn't seem to actually perform a .wfm type check on the main data
    /// portion of the file after it finished parsing the header. This class generates a header
    /// similar to that which Infiniium software uses in .wfm files.
    /// </summary>
    public class WfmFileWriter
    {
        private FileStream mFileStream;
        private BinaryWriter mBinaryWriter;
        private byte mDataCheckSum;
        private short mMaxWord = short.MinValue + 1;
        private short mMinWord = short.MaxValue;

        private const byte MESA_MAGIC_COOKIE = 0x2B;

        /** The Number of bytes in a .wfm header */
        public const int NUM_WFM_HEADER_BYTES = 240;

        /** Byte offset where waveform data begins in a .wfm format file */
        public const int DATA_START_BYTE = 296;

        /** Magic constants matching implementations in OpenLib/core/constants.h */
        private const uint BIT0 = 0x00000001;
        private const uint BIT1 = 0x00000002;
        private const uint BIT2 = 0x00000004;
        private const uint BIT3 = 0x00000008;
        private const uint BIT4 = 0x00000010;
        private const uint BIT5 = 0x00000020;
        private const uint BIT6 = 0x00000040;
        private const uint BIT7 = 0x00000080;
        private const uint BIT8 = 0x00000100;
        private const uint BIT9 = 0x00000200;
        private const uint BIT10 = 0x00000400;
        private const uint BIT11 = 0x00000800;
        private const uint BIT12 = 0x00001000;
        private const uint BIT13 = 0x00002000;
        private const uint BIT14 = 0x00004000;
        private const uint BIT15 = 0x00008000;
        private const uint BIT16 = 0x00010000;
        private const uint BIT17 = 0x00020000;
        private const uint BIT18 = 0x00040000;
        private const uint BIT19 = 0x00080000;
        private const uint BIT20 = 0x00100000;
        private const uint BIT21 = 0x00200000;
        private const uint BIT22 = 0x00400000;
        private const uint BIT23 = 0x00800000;
        private const uint BIT24 = 0x01000000;
        private const uint BIT25 = 0x02000000;
        private const uint BIT26 = 0x04000000;
        private const uint BIT27 = 0x08000000;
        private const uint BIT28 = 0x10000000;
        private const uint BIT29 = 0x20000000;
        private const uint BIT30 = 0x40000000;
        private const uint BIT31 = 0x80000000;

        /* OpenLib.eWavType */
        private enum eWavType
        {
            ANALOG_IMPLX_WAV,
            ANALOG_EXPLX_WAV,
            DIGITAL_IMPLX_WAV,
            DIGITAL_EXPLX_WAV,
            VERSUS_WAV,
            VERT_HIST_WAV,
            HORZ_HIST_WAV,
            DATABASE_WAV,
            SAMPLED_WAV,

            N_WAV_TYPES
        };

        /* OpenLib.eSigWindow */
        private enum eSigWindow
        {

            CURRENT = -1,
            MAIN = 0,
            DLYD = 1,
            BOTH_WINDOWS = 2,  // used for calling functions which operate on both b coeff and p coeff
            N_WINDOWS = 2,
            RAW = 2,
            FILT = 3,
            RECON = 4,
            AUX = 5,        // was SCOPEIMAGE, use to store things like scope image data
            N_WFMS = 6,
            DISP = 7,
            MAIN_TMPLT = 8,
            DLYD_TMPLT = 9,
            TMPLT = 10,
            DFLT = 11,
            N_SIG_DATA_TYPES = 12,
            N_SIG_DATA_ENUMS = 13,
            TEMP_1 = 14,
            TEMP_2 = 15

        };

        /* OpenLib.eSigData */
        private enum eSigData
        {
            CURRENT = -1,
            MAIN = 0,
            DLYD = 1,
            BOTH_WINDOWS = 2,
            N_WINDOWS = 2,
            RAW = 2,
            FILT = 3,
            RECON = 4,
            AUX = 5,
            N_WFMS = 6,
            DISP = 7,
            MAIN_TMPLT = 8,
            DLYD_TMPLT = 9,
            TMPLT = 10,
            DFLT = 11,
            N_SIG_DATA_TYPES = 12,
            N_SIG_DATA_ENUMS = 13,
            TEMP_1 = 14,
            TEMP_2 = 15
        };

        /* OpenLib.eSigRev */
        private enum eSigRev
        {
            SIG_REV_UNKNOWN,
            SIG_REV_A,     // 9/30/96 version which gets used as the .9chn file header
            SIG_REV_B,     // 12/?/96 version which gets used as .wdf files
            SIG_REV_C,     // <date> first intergration of mesa/LRE into otherwise everywhere else compatible
            SIG_REV_D,     // 5/1/97 changed internal filter from freq based to 4 spec eFilterAttr based
            SIG_REV_E,     // 6/16/97 Time to spline up Org for storage, it has not effected BW yet
            SIG_REV_F,     // 9/21/97 added attrs to maintain filtered versus Y processing order
            SIG_REV_G,     // 4/2/01 added attrs for realtime waveforms

            // 3/17/06 new file format, with CEI extensions
            SIG_REV_H,     // added shift for XOrg which all math functions need to be aware of in 
            // order to calculate correct XOrg for resultant waveforms

        };

        /* OpenLib.eEncodeID */
        private enum eEncodeID
        {
            INT8_ENCODE,
            INT16_ENCODE,
            UINT16_ENCODE,
            INT32_ENCODE,
            UINT32_ENCODE,
            DATABASE_ENCODE
        };

        /* OpenLib.eUnitBase */
        public enum eBaseUnits
        {
            UNKNOWN_UNIT,
            VOLT,
            WATT,
            AMP,
            OHM,
            REFLECT_C,
            GAIN,
            DECIBEL,
            DEGREE,
            CONSTANT,
            N_CHAN_UNITS = 10,

            /* all remaining units are displayed via clone functions */
            LOGIC = N_CHAN_UNITS, // this allows BaseUnit = 1, UnitExp = 1 to = LOGIC
            SECOND,
            METER,
            INCH,
            HERTZ,
            PERCENT,
            RATIO,
            SAMPLE,
            WPOINT,
            DIVISION,
            DECIBELM,
            HOUR,
            HOUR2,
            WAVEFORM,
            HITS,
            BIT,
            FEET,
            INDUCTANCE,
            CAPACITANCE,
            MINUTE,
            TEMPERATURE,
            UNIT_INTERVAL,
            PER_DIVISION,
            DECIBELJ,

            N_SYSTEM_UNITS = 34,

            USER_0_UNIT = N_SYSTEM_UNITS,
            USER_1_UNIT,
            USER_2_UNIT,
            USER_3_UNIT,
            USER_4_UNIT,
            USER_5_UNIT,
            USER_6_UNIT,
            USER_7_UNIT,
            USER_8_UNIT,
            USER_9_UNIT,
            USER_10_UNIT,

            /* if more units are added, increment USER_10_UNIT by number of additions, */
            /* and change N_UNITS to that number */

            N_UNITS = 45

        };

        /* OpenLib.eAcqSamplingMode */
        private enum eAcqSamplingMode
        {
            ACQ_REALTIME_NORMAL,
            ACQ_REALTIME_PEAK,
            ACQ_REALTIME_HI_RES,
            ACQ_EQUIVALENT_TIME,
            N_ACQ_SAMPLING_MODES
        }

        /* OpenLib.eFileType */
        private enum eFileType
        {
            FILE_UNKNOWN_TYPE,

            FILE_WFORM_INTERNAL,  // mesa style waveforms
            FILE_WFORM_YVALUES,   // just y values
            FILE_WFORM_CSV,       // comma separated y and x values
            FILE_WFORM_TSV,       // tab separated y and x values

            FILE_DATABASE,
            FILE_SETUP,
            FILE_MASK,

            FILE_TIF,
            FILE_PCX,
            FILE_PCL,
            FILE_GIF,
            FILE_EPS,

            N_DOS_FILE_TYPES
        };

        /* OpenLib.eFn_Op */
        private enum eFnOp
        {
            FN_ACQ_AVERAGE,  // should be the only op in the function structure
            FN_PEAK_DETECT,
            FN_DIGITAL,
            FN_BUS,
            FN_DATABASE,
            FN_VERT_HISTOGRAM,
            FN_HORZ_HISTOGRAM,
            FN_MEAS_HISTOGRAM,
            FN_NORMAL,
            FN_INVERT,
            FN_ADD,
            FN_SUBTRACT,
            FN_MULTIPLY,
            FN_DIVIDE,
            FN_VERSUS,
            FN_INTEGRATE,
            FN_DIFFER,
            FN_MIN,
            FN_MAX,
            FN_FFT_MAGNITUDE,
            FN_AVERAGE,
            FN_FFT_PHASE,
            FN_MEASUREMENT,
            FN_SMOOTH,
            FN_DIGITAL_MARKERS,
            FN_COMMON_MODE,
            FN_CLOCK_RECOVERY,
            FN_LOW_PASS_FILTER,
            FN_HIGH_PASS_FILTER,
            FN_ABSOLUTE_VALUE,
            FN_PATHA,
            FN_PATHB,
            FN_SLICE,

            N_FN_OPS
        };

        /* OpenLib.eFrameModelId */
        /* this is a marker which distinguishes one model of scope from another */
        /* it was generated from a spreadsheet which contains a table of specifications */
        /* of important differences between models */
        /* the spreadsheet is only accessible from the OpenLib show to technical committee */
        /* as of 8/11/06, this list contains instruments which have either already been */
        /* released, or are sufficiently far along in development that their product */
        /* number and name have been defined.  the comments attached to each enum value */
        /* can be used to track the development cycle for that value.  if an enum value */
        /* remains UNKNOWN, then it has dependent code which redirects it to one of the known */
        /* frame model ids based on some heuristic which all FrameModelIds in that dependency */
        /* path share in common. */
        private enum eFrameModelId
        {
            UNKNOWN_FRAME,
            UNKNOWN_FRAME_2,
            UNKNOWN_FRAME_3,
            UNKNOWN_FRAME_4,
            UNKNOWN_FRAME_5,

            MESA_DSO_2CH_600MHZ_DEEP_FRAME,
            MESA_DSO_2CH_600MHZ_2GS_FRAME,
            MESA_DSO_2CH_1GHZ_DEEP_FRAME,
            MESA_DSO_2CH_1GHZ_2GS_FRAME,

            MESA_DSO_4CH_600MHZ_DEEP_FRAME,
            MESA_DSO_4CH_600MHZ_2GS_FRAME,
            MESA_DSO_4CH_1GHZ_DEEP_FRAME,
            MESA_DSO_4CH_1GHZ_2GS_FRAME,

            MESA_MSO_2CH_600MHZ_DEEP_FRAME,
            MESA_MSO_2CH_600MHZ_2GS_FRAME,
            MESA_MSO_2CH_1GHZ_DEEP_FRAME,
            MESA_MSO_2CH_1GHZ_2GS_FRAME,

            MESA_MSO_4CH_600MHZ_DEEP_FRAME,
            MESA_MSO_4CH_600MHZ_2GS_FRAME,
            MESA_MSO_4CH_1GHZ_DEEP_FRAME,
            MESA_MSO_4CH_1GHZ_2GS_FRAME,

            PHRAMUS_FRAME,
            PHRAMUS_JR_FRAME,
            PHRAMUS_BABY_FRAME,

            PHRAMUS_SQUIRT_FRAME,

            FARO_10GHZ_FRAME,

            N_FRAME_MODEL_IDS,

        };

        /* OpenLib.eWavAttr */
        /*  these attrs can also be put in access multiple trigger data records so
         *  ensure that they re declared here in a way that any of them could be OR'd
         *  into the same mask value without ambiguity.  this means they should all
         *  be BIT0 -> BIT31, in increasing order, with no collisions.
         */
        private enum eWavAttr
        {
            NO_ATTR_SET                     = 0,       /* No WAV_ATTR bits are set */

            CLIP_ATTR                       = 1,       /* this signal is clipped somewhere */
            CLIP_HIGH_ATTR                  = 2,       /* this signal is clipped on the high side */
            CLIP_LOW_ATTR                   = 4,       /* this signal is clipped on the low side */
            HAS_HOLES_ATTR                  = 8,       /* this signal has holes in it, so it cannot be proccessed normally */
            HOLE_DATA_SET                   = 16,      /* this signal has holes in it, but they have been filled */
            COMPLETE_ATTR                   = 32,      /* this signal was acquired in its entirety */
            XINC_UNKNOWN                    = 64,
            XORG_UNKNOWN                    = 128,

            FILTERED                        = 256,     /* this signal has been filtered with an intentional filter */
            RECONSTRUCT                     = 512,     /* this signal needs a reconstruction filter */

            /* this signal was acquired into memory by the acqsys, which means that
             * there is a 1:1 correspondance between the points in memory and the
             * points in X.Y where X = Org + I(Inc), Y = data[I]
             */
            REALTIME                        = 1024,

            /* this signal can still be filtered because it has not been digitized */
            /* plot routines should check this bit before automatically filtering a */
            /* waveform prepared for display with more points then is on screen */
            FILTERABLE                      = 2048,

            /* this bit should point cause all data points to have lines drawn from the */
            /* centers of each data point when plotted.  this will cause big sticks in plot*/
            /*  above LL_RL */
            CONNECT_ALWAYS                  = 4096,
            ENSEMBLE_COMPLETE_ATTR          = 8192,
            SEQUENTIAL                      = 16384,
            CONNECT_FLAT                    = 32768,
            USE_DATA_REDUCTION              = 65536,
            DISPLAY_CLOCK                   = 131072,
            ALL_WAV_ATTRS                   = 524287
        };

        /* OpenLib.eFilterAttr */
        private enum eFilterAttr
        {
            NO_FILTER_ATTR = 0,

            FILTER_1PT = 1, // filter implies data has been filtered or is sparse data
            FILTER_2PT = 2, // this is a hack to prevent hardware filtering from
            FILTER_4PT = 4, // each acquisition and offloading redundant data
            FILTER_8PT = 8,
            FILTER_16PT = 16,

            FILTER_RECON = 31, // a reconstruction filter of any type
            FILTER_HIGHBW = 32, // high bandwidth filter
            FILTER_LOWBW = 64, // low bandwidth filter
            FILTER_ALL = 128, // all pass filter

            FILTER_AVG = 256, // averaged sample restrictions, this
                              //  must be an exclusive OR of the above
                              //  filter values.
            N_FILTER_ATTRS = 10, // this MUST be the last filter attr constant
            ALL_FILTER_ATTRS = 511,
            ANY_FILTER_ATTRS = 511
        };

        /* OpenLib.eWaveformOutType */
        private enum WaveformOutType
        {
            WFORM_OUT_INTERNAL,  // mesa style waveforms
            WFORM_OUT_YVALUES,   // just y values
            WFORM_OUT_CSV,       // comma separated y and x values
            WFORM_OUT_TSV,       // tab separated y and x values
            N_WFORM_OUT_TYPES
        };
 
        /* structs for writing the wfm header that matches what the device was expecting */
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private class tDiskSignal
        {
            public tDiskSigHdr SigHdr;
            public tDiskXYHdr YHdr;
            public tDiskXYHdr XHdrMain;
            public tDiskXYHdr XHdrDelayed;

            public tDiskSignal()
            {
                SigHdr = new tDiskSigHdr();
                YHdr = new tDiskXYHdr();
                XHdrMain = new tDiskXYHdr();
                XHdrDelayed = new tDiskXYHdr();
                mDefaultInfo();
            }

            private void mDefaultInfo()
            {
                SigHdr.Window = eSigWindow.MAIN;
                YHdr.Encode = eEncodeID.INT16_ENCODE;
                XHdrMain.Encode = eEncodeID.INT16_ENCODE;
                XHdrDelayed.Encode = eEncodeID.INT16_ENCODE;
            }

            public void Write(BinaryWriter BW)
            {
                SigHdr.Write(BW);
                YHdr.Write(BW);
                XHdrMain.Write(BW);
                XHdrDelayed.Write(BW);
            }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private class tDiskSigHdr
        {
            public eFrameModelId FrameNum = eFrameModelId.PHRAMUS_FRAME; // formerly CONFIG

            public eSigRev SigRev = eSigRev.SIG_REV_H;
            public eWavType WavType;
            public int Valid = 1;  // BOOLEAN32
            public float Impedance = 50;
            public int NReqd;
            public uint NTrigs = 1;
            public uint NAcqs = 1;
            public eSigWindow Window;
            public int NumWindows = 2;
            public tCutoff Bandwidth = new tCutoff();
            public tDateTime DateTime = new tDateTime();
            public eAcqSamplingMode LastAcqSamplingMode;
            public eWavAttr WavAttr = eWavAttr.COMPLETE_ATTR | eWavAttr.HOLE_DATA_SET;
            public eFnOp FnID = eFnOp.FN_NORMAL;
            public int LastConnectFlatPt;
            public eFilterAttr FilterAttr;

            public void Write(BinaryWriter BW)
            {
                BW.Write((int)FrameNum);
                BW.Write((int)SigRev);
                BW.Write((int)WavType);
                BW.Write(Valid);
                BW.Write(Impedance);
                BW.Write(NReqd);
                BW.Write(NTrigs);
                BW.Write(NAcqs);
                BW.Write((int)Window);
                BW.Write(NumWindows);
                Bandwidth.Write(BW);
                DateTime.Write(BW);
                BW.Write((int)LastAcqSamplingMode);
                BW.Write((int)WavAttr);
                BW.Write((int)FnID);
                BW.Write(LastConnectFlatPt);
                BW.Write((int)FilterAttr);
            }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]

        private class tCutoff
        {
            public float High = 1.9E+9f;  // value improves alignment of timebase markers
            public float Low = 0;

            public void Write(BinaryWriter BW)
            {
                BW.Write(High);
                BW.Write(Low);
            }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private class tDateTime
        {
            public byte TenMilli;
            public byte Sec;
            public byte Min;
            public byte Hour;
            public byte DayOfMo = 1;
            public byte Mo = 1;
            public byte YearsSince60 = 39;  // 39 = 1999
            public byte DayOfWk = 5;        // 5 = Friday

            public void Write(BinaryWriter BW)
            {
                BW.Write(TenMilli);
                BW.Write(Sec);
                BW.Write(Min);
                BW.Write(Hour);
                BW.Write(DayOfMo);
                BW.Write(Mo);
                BW.Write(YearsSince60);
                BW.Write(DayOfWk);
            }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]

        private class tDiskXYHdr
        {
            public int MaxPt;
            public float DispRange;
            public double DispOrg; // formerly CenterVolt
            public double Inc;
            public double Org;
            public eEncodeID Encode = eEncodeID.INT16_ENCODE;
            public tUnits Units = new tUnits();

            public tDiskXYHdr()
            {
                Units.BaseUnits1 = eBaseUnits.VOLT;
                Units.BaseUnits2 = eBaseUnits.CONSTANT;
                Units.UnitsExp1 = 1;
                Units.UnitsExp2 = 0;
            }

            public void Write(BinaryWriter BW)
            {
                BW.Write(MaxPt);
                BW.Write(DispRange);
                BW.Write(DispOrg);
                BW.Write(Inc);
                BW.Write(Org);
                BW.Write((int)Encode);
                Units.Write(BW);
            }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private class tUnits
        {
            public eBaseUnits BaseUnits1;
            public eBaseUnits BaseUnits2;
            public int UnitsExp1;
            public int UnitsExp2;

            public void Write(BinaryWriter BW)
            {
                BW.Write((int)BaseUnits1);
                BW.Write((int)BaseUnits2);
                BW.Write(UnitsExp1);
                BW.Write(UnitsExp2);
            }
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private class tReducerSyncInfo
        {
            public uint RefStartAddr = 0xcdcdcdcd;
            public uint RefLFDSeed = 0xcdcdcdcd;
            public uint AcqPktStartIndex = 0xcdcdcdcd;
            public uint DataType = 0xcdcdcdcd;
            public uint DecMode = 0xcdcdcdcd;
            public uint PktSize = 0xcdcdcdcd;
            public uint RawNumPts = 0xcdcdcdcd;
            public uint Filtered = 0xcdcdcdcd;
            public uint HalfChannel = 0xcdcdcdcd;
            public uint InterleaveData = 0xcdcdcdcd;
            public uint TwoChan = 0xcdcdcdcd;
            public uint InfoValid;
            public uint ReductionFactor = 0xcdcdcdcd;

            public void Write(BinaryWriter BW)
            {
                BW.Write(RefStartAddr);
                BW.Write(RefLFDSeed);
                BW.Write(AcqPktStartIndex);
                BW.Write(DataType);
                BW.Write(DecMode);
                BW.Write(PktSize);
                BW.Write(RawNumPts);
                BW.Write(Filtered);
                BW.Write(HalfChannel);
                BW.Write(InterleaveData);
                BW.Write(TwoChan);
                BW.Write(InfoValid);
                BW.Write(ReductionFactor);
            }
        };
        private tDiskSignal mDiskSig;

        public WfmFileWriter(FileStream fs)
        {
            mFileStream = fs;
            mBinaryWriter = new BinaryWriter(fs);
            if (mDiskSig == null)
            {
                mDiskSig = new tDiskSignal();   // seeds tDiskSignal with some default values
                SetDflts4AsciiAnalog(ref mDiskSig);
            }
        }

        private void mWriteMagicCookie()
        {
            mBinaryWriter.Write(MESA_MAGIC_COOKIE);
        }

        private void mWriteFileType()
        {
            // write the traditional WDF wfm file tag
            mBinaryWriter.Write((byte)eFileType.FILE_WFORM_INTERNAL);
        }

        public void SetDataCheckSum(byte CheckSum)
        {
            mDataCheckSum = CheckSum;
        }

        private void mWriteChecksum()
        {
            if (mDiskSig == null)
            {  // if we are asked to write an unrecognized file, then just write zeroes
                mBinaryWriter.Write((UInt16)0);
                return;
            }

            UInt16 LeaderSum = 1;
            LeaderSum = (UInt16)(0x100 - mDataCheckSum);
            LeaderSum = (UInt16)((LeaderSum << 8) | 0x01);

            // sum the bytes in the structures
            byte Sum = 0;
            int Size = Marshal.SizeOf(mDiskSig);
            byte[] bytes = new byte[Size];

            IntPtr StructPtr = Marshal.AllocHGlobal(Size);
            Marshal.StructureToPtr(mDiskSig, StructPtr, true);
            Marshal.Copy(StructPtr, bytes, 0, Size);

            foreach (byte Val in bytes)
            {
                Sum += Val;
            }

            Marshal.FreeHGlobal(StructPtr);

            /* this is not really the right place for this logic, but lets not track 
             * down every place that uses the first two bytes of the fixed portion
             * of the header as the file type and version id either */
            UInt16 LeaderSum2 = 1;
            LeaderSum2 = (UInt16)(0x100 - Sum);
            LeaderSum2 = (UInt16)((LeaderSum2 << 8) | 0x01);
            {
                byte[] LowBytes = BitConverter.GetBytes(LeaderSum);
                Sum = (byte)(LowBytes[0] + LowBytes[1]);
                LowBytes = BitConverter.GetBytes(LeaderSum2);
                Sum += (byte)(LowBytes[0] + LowBytes[1]);

                LeaderSum2 = 1;
                LeaderSum2 = (UInt16)(0x100 - Sum);
                LeaderSum2 = (UInt16)((LeaderSum2 << 8) | 0x01);
                mBinaryWriter.Write(LeaderSum2);  // checksum = -(sum without ChkSum)
            }
        }

        private void mWriteSignalRev()
        {
            mBinaryWriter.Write((int)eSigRev.SIG_REV_H);
        }

        private void mWriteReducerSyncInfo()
        {
            tReducerSyncInfo Reducer = new tReducerSyncInfo();
            Reducer.Write(mBinaryWriter);
        }

        private void mWriteSignalInfo()
        {
            if (mDiskSig == null)
            {  // if there isn't already a header saved, then make one
                mDiskSig = new tDiskSignal();  // seeds tDiskSignal with some default values
                SetDflts4AsciiAnalog(ref mDiskSig);
            }

            mWriteDiskSig(mDiskSig);
        }

        private void mWriteDiskSig(tDiskSignal DiskSig)
        {
            DiskSig.Write(mBinaryWriter);
        }

        private void mWritePacketSize()
        {
            mBinaryWriter.Write(2);
        }

        public void WriteHeader()
        {
            mFileStream.Seek(0, SeekOrigin.Begin);
            mWriteMagicCookie();        // ByteOffset 0
            mWriteFileType();           // ByteOffset 1
            mWriteChecksum();           // ByteOffsets 2, 3
            mWriteSignalRev();          // ByteOffsets 4-7         sizeof(int) == 4
            mWriteSignalInfo();         // ByteOffsets 8-239       SigDataHdr
            mWriteReducerSyncInfo();    // ByteOffsets 240-291     sizeof( tReducerSyncInfo ) == 52
            mWritePacketSize();         // ByteOffsets 292-295
            // for analog chans, this needs to be written with a values >= 2

            mFileStream.Flush();
        }

        private bool SetDflts4AsciiAnalog(ref tDiskSignal SigDataHdr)
        {

            return true;
        }

        public void SetYDispOrg(double DispOrg)
        {
            mDiskSig.YHdr.DispOrg = DispOrg;
        }

        public void SetYDispRange(float DispRange)
        {
            mDiskSig.YHdr.DispRange = DispRange;
        }

        public void SetYInc(double YInc)
        {
            mDiskSig.YHdr.Inc = YInc;
        }

        public void SetYOrg(double YOrg)
        {
            mDiskSig.YHdr.Org = YOrg;
        }

        public void SetYUnits(eBaseUnits Units)
        {
            mDiskSig.YHdr.Units.BaseUnits1 = Units;
        }

        public void SetXUnits(eBaseUnits Units)
        {
            mDiskSig.XHdrMain.Units.BaseUnits1 = mDiskSig.XHdrDelayed.Units.BaseUnits1 = Units;
        }

        public void SetXDispOrg(double DispOrg)
        {
            mDiskSig.XHdrMain.DispOrg = mDiskSig.XHdrDelayed.DispOrg = DispOrg;
        }

        public void SetXDispRange(float DispRange)
        {
            mDiskSig.XHdrMain.DispRange = mDiskSig.XHdrDelayed.DispRange = DispRange;
        }

        public void SetXInc(double XInc)
        {
            mDiskSig.XHdrMain.Inc = mDiskSig.XHdrDelayed.Inc = XInc;
        }

        public void SetXOrg(double XOrg)
        {
            mDiskSig.XHdrMain.Org = XOrg = mDiskSig.XHdrDelayed.Org = XOrg;
        }

        public void SetMaxPt(int MaxPt)
        {
            mDiskSig.YHdr.MaxPt = mDiskSig.XHdrMain.MaxPt = mDiskSig.XHdrDelayed.MaxPt = MaxPt;
        }

        public void SeekToDataStart()
        {
            mFileStream.Seek(DATA_START_BYTE, SeekOrigin.Begin);
        }

        public void ClearDataStats()
        {
            mDataCheckSum = 0;
            mMaxWord = short.MinValue + 1;
            mMinWord = short.MaxValue;
        }

        public void WriteDataWord(short Word, byte Byte1, byte Byte2)
        {
            if (Word > mMaxWord)
            {
                mMaxWord = Word;
            }
            if (Word < mMinWord)
            {
                mMinWord = Word;
            }

            mBinaryWriter.Write(Word);
            mDataCheckSum += Byte1;
            mDataCheckSum += Byte2;
        }

        public short MaxWord
        {
            get
            {
                return mMaxWord;
            }
        }

        public short MinWord
        {
            get
            {
                return mMinWord;
            }
        }
    }
}
