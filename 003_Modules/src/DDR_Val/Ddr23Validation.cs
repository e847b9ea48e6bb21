/*
 * Checks a captured memory-bus trace, sample by sample, against command-order and timing limits
 * and tallies the outcome per test. Callers load the signal arrays through the properties, set the
 * spec fields, call InitCompliance and LateInitCompliance, then pass each chunk to RunCompliance
 * with its starting sample index. RunCompliance follows RESET and CKE on every sample, keeps the
 * clock edges to decode, finds rank and bank, and sends each command code to a Test* handler
 * chosen by the DDR type. Handlers run the *_test checks against per-rank and per-bank history,
 * then update it; checks report through PushComplianceMessage and AccumulateSummaryData.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using TestStepLib;
using Agilent.Logic.Apps.DDR;

namespace DDR_Val
{
    /// <summary>
    /// Holds the whole analysis state for one trace: the sampled signals, spec limits in public
    /// fields, per-rank and per-bank history, and the summary and message tables that callers read
    /// after RunCompliance. History persists across RunCompliance calls until InitCompliance runs
    /// again, so one instance follows one trace from its first chunk to its last.
    /// </summary>
    public class Ddr23Validation
    {


        // define command

        public enum Command
        {
            /// <summary>
            /// The DDR&lt;5 decode path (other than DDR 3) compares COMMAND codes with these values
            /// directly. The DDR&gt;=5 path reuses MODESET, REFRESH, PRECHARGE and ACTIVATE as
            /// plain numbers 0 to 3 with different handlers, and the DDR 3 path uses its own
            /// numbers 0 to 14. NOP and UNKNOWN have no case, so in the DDR&lt;5 path those samples
            /// trigger no test.
            /// </summary>
            MODESET = 0,
            REFRESH = 1,
            PRECHARGE = 2,
            ACTIVATE = 3,
            WRITE = 4,
            READ = 5,
            ZQCALIBRATE = 6,
            NOP = 7,
            UNKNOWN = 8
        }

        // maximum number of tests to be done
        public const int NUMBEROFTESTS = 47;

        /// <summary>
        /// Caps the messages kept per test: PushComplianceMessage stores one only while that test's
        /// failure count plus one is below this value, and failures past the cap are still counted
        /// in the summary. m_MyComplianceMessage is sized NUMBEROFTESTS times this value, 11750
        /// slots.
        /// </summary>
        public const int MAX_FAILURES_PER_TEST = 250;

        // a structure for bank state
        public struct strucBankState
        {
            /// <summary>
            /// Bank state code: 8 after InitCompliance, 3 after an activate, read or write, 2 after
            /// a precharge or an access with auto-precharge. Power-down classification and the
            /// inactive-row, open-bank and active-to-active checks read it.
            /// </summary>
            public byte nBankState;
            /// <summary>
            /// The nLast* fields hold sample numbers as chunk index plus m_nSampleOffset, so deltas
            /// stay correct across RunCompliance calls; the matching b*Valid flag must be true
            /// before a check reads them.
            /// </summary>
            public uint nLastActive;
            public uint nLastRefresh;
            public uint nLastPrecharge;

            public uint nLastRead;
            public uint nLastWrite;
            public uint nReadTenure;
            public uint nWriteTenure;

            /// <summary>
            /// The dLast* fields hold the TIME value of the same sample as the matching nLast*
            /// field; time-limit checks subtract them from the current sample's time.
            /// </summary>
            public double dLastActive;
            public double dLastRefresh;
            public double dLastPrecharge;
            public double dLastRead;
            public double dLastWrite;
            public double dReadTenure;
            public double dWriteTenure;
            /// <summary>
            /// bActiveValid is cleared by every precharge of the bank, so tRAS, tRCD, tRRD and tFAW
            /// only see activates that are still open; bActiveInTrace is cleared only by
            /// InitCompliance, so tRCmin can measure activate to activate across a precharge.
            /// </summary>
            public Boolean bActiveValid;
            public bool bActiveInTrace;
            public Boolean bRefreshValid;
            public Boolean bPrechargeValid;
            public Boolean bReadValid;
            public Boolean bWriteValid;
        }

        // a structure for compliance messages
        public struct ComplianceMessage
        {
            /// <summary>
            /// Filled by PushComplianceMessage: nTestNumber is the summary row (the test constant
            /// divided by 100), nStateNumber the absolute sample where the check ran, nStateCount
            /// and dTime the measured gap in samples and time.
            /// </summary>
            public uint nTestNumber;
            public uint nStateNumber;
            public uint nStateCount;
            public double dTime;
            public int nDeltaCount;
        };

        // a structure for error summary
        public struct ErrorSummary
        {
            /// <summary>
            /// One row per test index in m_MyTestSummary: nOccurrences counts every evaluation,
            /// nFailures and the Sum* fields only failed ones, and the min/max fields cover all
            /// evaluations. InitCompliance seeds the state-count and time minimums with large
            /// values so the first evaluation replaces them.
            /// </summary>
            public uint nOccurrences;
            public uint nFailures;
            public uint nMaxStateCount;
            public uint nMinStateCount;
            public uint nSumFailureStateCount;
            public double dMaxTime;
            public double dMinTime;
            public double dSumFailureTime;
            public int nMinEventCount;
            public int nSumFailureEventCount;
        }

        
        /// <summary>
        /// Trace index of the chunk's first sample, set from startIndex on every RunCompliance
        /// call; adding it to a chunk index gives the trace-wide sample number stored in the
        /// history and event records.
        /// </summary>
        private uint m_nSampleOffset = 0;
        /// <summary>
        /// Added to reported sample numbers on top of m_nSampleOffset; this class never assigns it,
        /// so it stays 0 and reported numbers equal the trace-wide sample number.
        /// </summary>
        private uint m_nFirstState = 0;
        /// <summary>
        /// Next free slot in m_MyComplianceMessage, shared by all tests, so it also gives the
        /// number of stored messages; InitCompliance resets it to 0.
        /// </summary>
        public uint m_nComplianceIndex = 0;

        // private member attribute
        private Signal signal = new Signal();
        /// <summary>
        /// Set to true by every property setter, by the DDR setter for accepted values and by
        /// ClearAnalyzedData.
        /// </summary>
        private bool flagNeedRemake = true;
        /// <summary>
        /// Selects the decode path: 3 decodes bank groups with codes 0 to 14; 0, 1, 2 and 4 use the
        /// Command enum; all values below 5 also track RESET and use the DDR3 CKE handler; 5 and 6
        /// use the CAR/CAF path with the per-bank refresh-window check. The DDR setter accepts only
        /// 0 to 6.
        /// </summary>
        private int ddr = 2; // 0=DDR, 1=DDR2, 2=DDR3
        private ModeRegister MR = new ModeRegister();

        /// <summary>
        /// CS# lines are active low; Check_Chip_Select inverts CSn7_0 and ANDs it with this mask,
        /// so a cleared bit here hides that rank from decoding.
        /// </summary>
        private byte mCSnMask = 0xff; // 8 ranks
        /// <summary>
        /// ANDed with CKE before change detection in RunCompliance, in the CKE event handlers and
        /// in GetStateSampleInterval; the raw-CKE gate before decoding and Check_Chip_Select read
        /// CKE without it.
        /// </summary>
        public byte mCKEMask = 0xff;
        /// <summary>
        /// Maps a rank index to the CKE bit that must be high for Check_Chip_Select to accept that
        /// rank; entries start at 0, so until set every rank is gated on CKE bit 0.
        /// </summary>
        public int[] n_CKE_Selected = new int[8];

        // declare and initialize compliance SPECS
        public strucBankState[,] m_sHistory = new strucBankState[16, 16];
        /// <summary>
        /// Created per rank by LateInitCompliance with the ZQ and MRW/MRR limits current at that
        /// moment; mode-register commands are recorded here and LPDDR2ModeRegTests checks later
        /// commands against them.
        /// </summary>
        public LPDDR2ModeRegisterInfo[] m_lpddr2ModeRegisterInfo;
        public RefreshAllBankInfo[] m_refreshAllBankInfo;
        /// <summary>
        /// Last all-bank precharge per rank, written only by TestPrecharge's all-bank branch and
        /// read by tRPab_test.
        /// </summary>
        public EventInfo[] m_lpddr2PrechargeAllBanks = new EventInfo[16];
        public SelfRefreshIntervalInfo[] m_selfRefreshInfo;
        public RefreshPerBankInfo m_refreshPerBankInfo;
        /// <summary>
        /// Last ZQ calibration per rank, split by A10 in TestZQCal: long calibrations feed
        /// tZQoperDDR3_test and short ones tZQCSDDR3_test.
        /// </summary>
        public EventInfo[] m_normalOpLongCalDDR3 = new EventInfo[16];
        public EventInfo[] m_normalOpShortCalDDR3 = new EventInfo[16];

        /// <summary>
        /// Last mode-register set per rank, written by TestModeSet after tMRD_test and tMOD_test
        /// have compared against the previous one.
        /// </summary>
        public EventInfo[] m_mrsDDR3 = new EventInfo[16];
        /// <summary>
        /// Latest CKE entry or exit per rank, written by HandleDDR3CKEEvent, which loops over ranks
        /// 0 to 7 only; tXSDLL_test and tXPDLL_test measure from it.
        /// </summary>
        public CKETransitionEventDDR3[] m_ckeTransitionEventDDR3 = new CKETransitionEventDDR3[16];
        /// <summary>
        /// Counterpart written by HandleLPDDRCKEEvent and read by the tCKE, tCKESR, tDPD, tXSR and
        /// tXP checks.
        /// </summary>
        public CKETransitionEventLPDDR[] m_ckeTransitionEventLPDDR = new CKETransitionEventLPDDR[16];

        /// <summary>
        /// Rebuilt by InitCompliance with m_dtXPR, so that limit must be set first; RESET edges are
        /// broadcast to all 16 entries, CKE rising edges go to one rank, and tXPR_test asks the
        /// rank's entry for a result.
        /// </summary>
        public DDR3ResetInfo[] m_ddr3ResetInfo = new DDR3ResetInfo[16];

        /// <summary>
        /// Spec limits: m_dt* fields are compared with TIME differences, m_nt* fields with sample
        /// counts (halved on dual-edge captures). m_dtXPR is copied in InitCompliance and the
        /// refresh, ZQ and MRW/MRR values in LateInitCompliance, so those must be set before the
        /// matching call; the rest are read at check time.
        /// </summary>
        public double m_dtRASmin;
        public double m_dtRASmax;
        public double m_dtRCD;
        public double m_dtRP;
        public uint m_ntRTP;
        public uint m_ntDRW;
        public uint m_ntDWP;
        public uint m_ntDWR;
        public uint m_ntCCD;
        public double m_dtRFC;
        public double m_dtRRD;
        public double m_dtFAW;
        public double m_dtRC;
        public double m_dtREFBW;
        public double m_dtZQCL;
        public double m_dtZQCSlpddr2;
        public double m_dtZQINIT;
        public double m_dtZQRESET;
        public int m_nMRW;
        public int m_nMRR;
        public double m_dtREFW;
        public double m_dtRFCab;
        public double m_dtRFCpb;
        /// <summary>
        /// Upper limit for the gap between refreshes in tREFI_DDR3_test; with m_dtRASmax it is one
        /// of the two limits here that fails when exceeded rather than when undershot.
        /// </summary>
        public double m_dtREFITimesNine;
        public double m_dtZQoper;
        public double m_dtZQCSddr3;
        public int m_ntMRD;
        public double m_dtMOD;
        public int m_ntREFPDEN;
        public int m_ntRDPDEN;
        public int m_ntWRPDEN;
        public double m_dtRPab;
        public double m_dtRPpb;
        public double m_dtXPR;
        public int m_ntXSDLL;
        public double m_dtXPDLL;
        public int m_ntCKE;
        public double m_dtCKESR;
        public double m_dtDPD;
        public double m_dtXSR;
        public double m_dtXP;
        /// <summary>
        /// m_ntCCD_L and m_dtRRD_L replace m_ntCCD and m_dtRRD when DDR equals 3, and their results
        /// go to the n_Test45 and n_Test46 rows.
        /// </summary>
        public uint m_ntCCD_L;
        public double m_dtRRD_L;

        
        //M_summary data
        public ErrorSummary[] m_MyTestSummary = new ErrorSummary[NUMBEROFTESTS];
        // message for compliance failure
        public ComplianceMessage[] m_MyComplianceMessage = new ComplianceMessage[NUMBEROFTESTS * MAX_FAILURES_PER_TEST]; // max total failures

        // structure for previous active structure    
        public struct strucPreviousActivate
        {
            public uint nBankGroup;
            public uint nBank;
            public uint nStateNumber;   //time point
            public double dTime;	// time value
        };

        /// <summary>
        /// Scratch array reused by every tFAW_test call: filled with the rank's still-open
        /// activates and sorted newest first, so its contents only mean something during that call.
        /// </summary>
        public strucPreviousActivate[] m_sPreviousActivate = new strucPreviousActivate[16]; // 16 ranks max, 16 bank max

        protected List<History> PrechargeHistory = new List<History>();
        protected List<AccessHistory> WriteHistory = new List<AccessHistory>();
        protected List<AccessHistory> ReadHistory = new List<AccessHistory>();

        /// <summary>
        /// Last tRFC_test result that passed its guard; a later call at the same absolute sample
        /// with the same sample and time deltas is dropped. Starting at -1 keeps the first real
        /// result from matching.
        /// </summary>
        private double test1000nDeltaSaved = -1;
        private double test1000dDeltaSaved = -1;
        private uint test1000nStateSaved = 0;
        /// <summary>
        /// Last sample interval found by GetStateSampleInterval, returned when the backward search
        /// finds no usable clock edge; InitCompliance resets it to 0.0.
        /// </summary>
        private double m_dtStateSampleInterval = 0.0;
        private long mCommandCount = 0;

        protected long ModeRegSetCount = 0, RefreshCount = 0, BankCount = 0, CalibrationCount = 0, NopCount = 0, SelfRefreshCount = 0, DeselectCount = 0, ExitCount = 0, PowerDownCount = 0, ClockCount = 0;

        /// <summary>
        /// Clock level of the previous sample, used to keep only low-to-high edges on dual-edge
        /// captures; it survives between RunCompliance calls so an edge spanning a chunk boundary
        /// is still seen, and InitCompliance resets it to 0.
        /// </summary>
        private byte mLastCK = 0x00;

        /// <summary>
        /// Set by LateInitCompliance and cleared by the next RunCompliance, which then seeds
        /// _previousCKE, _ddr3PreviousRESET and _singleEdgeCapture from that chunk.
        /// </summary>
        private bool _runComplianceFirstTimeThrough = false;
        /// <summary>
        /// Masked CKE of the previous sample; the CKE handlers compare each rank bit with it, so it
        /// must be overwritten only after they run.
        /// </summary>
        private byte _previousCKE = 0;
        private byte _ddr3PreviousRESET = 0;
        /// <summary>
        /// True when the first samples showed no low clock level; then every sample is decoded and
        /// sample counts are compared unhalved, otherwise only rising edges are decoded and counts
        /// are halved.
        /// </summary>
        private bool _singleEdgeCapture = false;

        /// <summary>
        /// Values 0 to 6 replace the type and set flagNeedRemake; any other value is ignored and
        /// leaves both unchanged.
        /// </summary>
        public int DDR
        {
            get { return ddr; }
            set
            {
                switch (value)
                {
                    case 0: ddr = 0; flagNeedRemake = true; break;
                    case 1: ddr = 1; flagNeedRemake = true; break;
                    case 2: ddr = 2; flagNeedRemake = true; break;
                    case 3: ddr = 3; flagNeedRemake = true; break;
                    case 4: ddr = 4; flagNeedRemake = true; break;
                    case 5: ddr = 5; flagNeedRemake = true; break;
                    case 6: ddr = 6; flagNeedRemake = true; break;

                }
            }
        }

        public int BL
        {
            get { return this.MR.BL; }
            set { flagNeedRemake = true; this.MR.BL = value; }
        }

        /// <summary>
        /// Stored in the ModeRegister object MR; it sets how many banks the per-bank loops cover
        /// and must not exceed 16, the size of the history and activate arrays.
        /// </summary>
        public int NumberOfBanks
        {
            get { return this.MR.BANKS; }
            set { flagNeedRemake = true; this.MR.BANKS = value; }
        }

        /// <summary>
        /// The signal arrays share one chunk-local sample index; RunCompliance loops over CK's
        /// length, so every other array it reads must be at least that long.
        /// </summary>
        public Byte[] CK
        {
            get { return this.signal.CK; }
            set { flagNeedRemake = true; this.signal.CK = value; }
        }

        public Byte[] CKE
        {
            get { return this.signal.CKE; }
            set { flagNeedRemake = true; this.signal.CKE = value; }
        }

        public byte CKEMask
        {
            get { return this.mCKEMask; }
            set { flagNeedRemake = true; this.mCKEMask = value; }
        }

        /// <summary>
        /// Active-low chip selects, one bit per rank; Check_Chip_Select and the CKE handlers read
        /// bit n for rank n.
        /// </summary>
        public Byte[] CSn7_0
        {
            get { return this.signal.CSn7_0; }
            set { flagNeedRemake = true; this.signal.CSn7_0 = value; }
        }

        /// <summary>
        /// Sample timestamps; every time limit is checked against differences of these values, and
        /// the first entry of the first chunk marks the trace start for the per-bank refresh
        /// helper.
        /// </summary>
        public double[] TIME
        {
            get { return this.signal.TIME; }
            set { flagNeedRemake = true; this.signal.TIME = value; }
        }

        public byte CSnMask
        {
            get { return this.mCSnMask; }
            set { flagNeedRemake = true; this.mCSnMask = value; }
        }

        /// <summary>
        /// Address bus; bit 0x0400 (A10) marks all-bank precharge and auto-precharge when DDR is
        /// below 5, and long versus short ZQ calibration.
        /// </summary>
        public uint[] A15_0
        {
            get { return this.signal.A15_0; }
            set { flagNeedRemake = true; this.signal.A15_0 = value; }
        }

        /// <summary>
        /// AP and AB take the place of A10 when DDR is 5 or more: AP marks auto-precharge on reads
        /// and writes, AB an all-bank precharge.
        /// </summary>
        public Byte[] AP
        {
            get { return this.signal.AP; }
            set { flagNeedRemake = true; this.signal.AP = value; }
        }

        public Byte[] AB
        {
            get { return this.signal.AB; }
            set { flagNeedRemake = true; this.signal.AB = value; }
        }

        /// <summary>
        /// CAR and CAF are passed to TestModeSetWriteLPDDR2 and classify LPDDR CKE-low events: CAR
        /// is used when CK is 1 at the event sample, CAF otherwise.
        /// </summary>
        public uint[] CAR
        {
            get { return this.signal.CAR; }
            set { flagNeedRemake = true; this.signal.CAR = value; }
        }

        public uint[] CAF
        {
            get { return this.signal.CAF; }
            set { flagNeedRemake = true; this.signal.CAF = value; }
        }

        /// <summary>
        /// Read only when DDR is below 5 and MainModel reports a reset signal; its edges go to
        /// every rank's DDR3ResetInfo.
        /// </summary>
        public Byte[] RESETn
        {
            get { return this.signal.RESETn; }
            set { flagNeedRemake = true; this.signal.RESETn = value; }
        }

        public Byte[] BA
        {
            get { return this.signal.BA; }
            set { flagNeedRemake = true; this.signal.BA = value; }
        }

        public Byte[] BG
        {
            get { return this.signal.BG; }
            set { flagNeedRemake = true; this.signal.BG = value; }
        }

        /// <summary>
        /// Decoded command code per sample; its meaning depends on DDR, as laid out by the three
        /// switches in RunCompliance.
        /// </summary>
        public Byte[] COMMAND
        {
            get { return this.signal.COMMAND; }
            set { flagNeedRemake = true; this.signal.COMMAND = value; }
        }


        /// <summary>
        /// Disposes the current Signal, replaces it with an empty one and forces a collection of
        /// each GC generation; any exception is shown in a message box rather than thrown. History,
        /// events and summaries are left as they are.
        /// </summary>
        public void ClearAnalyzedData()
        {
            try
            {
                this.signal.Dispose();
                this.signal = new Signal();

                flagNeedRemake = true;

                // collect all generations of memory
                for (int i = 0; i <= GC.MaxGeneration; i++)
                {
                    GC.Collect(i, GCCollectionMode.Forced);
                }
            }
            catch (Exception a)
            {
                MessageBox.Show(a.Message + "\n" + a.StackTrace);
            }
        }

        /// <summary>
        /// Only the exact strings "2048" and "4096" are recognised; any other string, or null,
        /// gives 8192.
        /// </summary>
        private int GetNumRefreshCommandsForLPDDR2()
        {
            string numRefreshStr = Config.GetInstance().GetVariable("NumberRefreshCommandsLPDDR2");
            if (numRefreshStr == "2048")
            {
                return 2048;
            }
            else if (numRefreshStr == "4096")
            {
                return 4096;
            }
            else
            {
                return 8192;
            }
        }

        /// <summary>
        /// Resets history, event records and summary tables for a new trace; it does not create the
        /// refresh and mode-register helpers, which LateInitCompliance builds. m_dtXPR is read
        /// here, so that spec field must be set first.
        /// </summary>
        public void InitCompliance()
        {
            // clear m_state History
            mLastCK = 0x00;
            for (int i = 0; i <= 15; i++)
            {
                for (int j = 0; j <= 15; j++)
                {
                    this.m_sHistory[i, j].nBankState = 8;              // 8 NONE
                    this.m_sHistory[i, j].bActiveValid = false;
                    this.m_sHistory[i, j].bActiveInTrace = false;
                    this.m_sHistory[i, j].bRefreshValid = false;
                    this.m_sHistory[i, j].bPrechargeValid = false;
                    this.m_sHistory[i, j].bReadValid = false;
                    this.m_sHistory[i, j].bWriteValid = false;
                }
                m_normalOpLongCalDDR3[i].bIsValid = false;
                m_normalOpShortCalDDR3[i].bIsValid = false;
                m_mrsDDR3[i].bIsValid = false;
                m_ckeTransitionEventDDR3[i].eventInfo.bIsValid = false;
                m_ckeTransitionEventLPDDR[i].eventInfo.bIsValid = false;
                m_lpddr2PrechargeAllBanks[i].bIsValid = false;

                // A fresh object per rank rather than a flag reset, so all earlier RESET and CKE
                // history is dropped.
                m_ddr3ResetInfo[i] = new DDR3ResetInfo(m_dtXPR);
            }

            for (int i = 0; i < NUMBEROFTESTS; i++)
            {
                m_MyTestSummary[i].nOccurrences = 0;
                m_MyTestSummary[i].nFailures = 0;
                // 65535 is the state-count seed, above any expected first value so the first
                // evaluation replaces it; the maximums start at 0 for the same reason.
                m_MyTestSummary[i].nMinStateCount = 65535;
                m_MyTestSummary[i].nMaxStateCount = 0;
                m_MyTestSummary[i].nSumFailureStateCount = 0;
                m_MyTestSummary[i].dMinTime = 100;// arbitrary large 100 seconds
                m_MyTestSummary[i].dMaxTime = 0;
                m_MyTestSummary[i].dSumFailureTime = 0;
                m_MyTestSummary[i].nMinEventCount = 0;
                m_MyTestSummary[i].nSumFailureEventCount = 0;
            }
            // Empties the message list; old entries stay in the array but lie past the index.
            m_nComplianceIndex = 0;

            m_dtStateSampleInterval = 0.0;
        }

        /// <summary>
        /// Builds the per-rank self-refresh, all-bank refresh and mode-register helpers and the
        /// shared per-bank refresh helper from the current spec fields, replacing earlier ones, and
        /// arms the first-call setup in RunCompliance. It must run before the first RunCompliance,
        /// whose first-call block uses m_refreshPerBankInfo.
        /// </summary>
        public void LateInitCompliance()
        {
            this.m_selfRefreshInfo = new SelfRefreshIntervalInfo[16];
            this.m_refreshAllBankInfo = new RefreshAllBankInfo[16];
            this.m_lpddr2ModeRegisterInfo = new LPDDR2ModeRegisterInfo[16];

            for (int rank = 0; rank < 16; rank++)
            {
                this.m_selfRefreshInfo[rank] = new SelfRefreshIntervalInfo();
                this.m_refreshAllBankInfo[rank] = new RefreshAllBankInfo(this.m_dtREFBW, this.m_dtRFCab);
                this.m_lpddr2ModeRegisterInfo[rank] = new LPDDR2ModeRegisterInfo(this.m_dtZQCL, this.m_dtZQCSlpddr2, this.m_dtZQINIT, this.m_dtZQRESET, this.m_nMRW, this.m_nMRR);
            }

            // One object for all 16 ranks and 16 banks, sized with the refresh count from
            // configuration.
            this.m_refreshPerBankInfo = new RefreshPerBankInfo(16, 16, GetNumRefreshCommandsForLPDDR2(), this.m_dtREFW, this.m_dtRFCpb);

            _runComplianceFirstTimeThrough = true;
        }

        /// <summary>
        /// Decides the capture mode from the first 1000 samples, or all of them if fewer: any CK
        /// value of 0 means both clock levels were sampled. With an empty CK array the loop does
        /// not run and the result is true.
        /// </summary>
        private bool IsSingleEdgeCapture()
        {
            int bigEnoughValue = 1000;
            if (bigEnoughValue > this.signal.CK.Length)
            {
                bigEnoughValue = this.signal.CK.Length;
            }

            for (long nState = 0; nState < bigEnoughValue; nState++)
            {
                if (this.signal.CK[nState] == 0)
                {
                    // found a low signal, so not single edge capture
                    return false;
                }
            }

            // all highs, so single edge capture
            return true;
        }

        /// <summary>
        /// Processes one chunk whose first sample has trace index startIndex, updating all history
        /// and tables; returns 1 when no clock data is loaded and 0 otherwise. An exception during
        /// the sample loop is shown in a message box and ends processing of the rest of the chunk,
        /// but 0 is still returned.
        /// </summary>
        public int RunCompliance(int startIndex)
        {
            this.m_nSampleOffset = (uint)startIndex;
            
            if (_runComplianceFirstTimeThrough)
            {
                // Runs on the first call after LateInitCompliance: records the trace start time
                // and seeds the previous CKE and RESET values from sample 0, so that sample never
                // counts as a transition.
                this.m_refreshPerBankInfo.StoreStartTimeOfTrace(this.signal.TIME[0]);
                _previousCKE = (byte)(this.signal.CKE[0] & this.mCKEMask);
                if (MainModel.I.GetHasResetSignal())
                {
                    _ddr3PreviousRESET = this.signal.RESETn[0];
                }

                // The capture mode is fixed from the first chunk and kept for later chunks.
                _singleEdgeCapture = IsSingleEdgeCapture();

                _runComplianceFirstTimeThrough = false;
            }

            int nRankSelected;
            try
            {
                // no data available for testing
                if (this.signal == null || this.signal.CK == null)
                {
                    // No clock data, so nothing to test.
                    return 1;
                }
            }
            catch (Exception a)
            {
                MessageBox.Show("makeCommandHistory" + a.Message + "\n" + a.StackTrace);
            }

            try
            {
                for (long nState = 0; nState < this.signal.CK.Length; nState++)
                {
                    // RESET is tracked on every sample before the clock-edge filter, so its edges
                    // are timed at the sample where they appear.
                    if (DDR < 5 && MainModel.I.GetHasResetSignal())
                    {
                        // check RESET# signal
                        if (this.signal.RESETn[nState] != _ddr3PreviousRESET)
                        {
                            uint nStateNum = (uint)(nState + this.m_nSampleOffset);
                            double timeStamp = this.signal.TIME[nState];

                            if (this.signal.RESETn[nState] == 0)
                            {
                                for (int nRank = 0; nRank < 16; nRank++)
                                {
                                    this.m_ddr3ResetInfo[nRank].RegisterResetGoingLow(nStateNum, timeStamp);
                                }
                            }
                            else
                            {
                                for (int nRank = 0; nRank < 16; nRank++)
                                {
                                    this.m_ddr3ResetInfo[nRank].RegisterResetGoingHigh(nStateNum, timeStamp);
                                }
                            }
                        }
                        _ddr3PreviousRESET = this.signal.RESETn[nState];
                    }

                    // CKE is also tracked before the edge filter; the handler runs before
                    // _previousCKE is overwritten because it compares rank bits with the old
                    // value.
                    byte ckeMaskedState = (byte)(this.signal.CKE[nState] & this.mCKEMask);
                    if (ckeMaskedState != _previousCKE)
                    {
                        if (DDR < 5)
                        {
                            HandleDDR3CKEEvent(nState);
                        }
                        else
                        {
                            HandleLPDDRCKEEvent(nState);
                        }
                    }
                    _previousCKE = ckeMaskedState;

                    if (!_singleEdgeCapture)
                    {
                        // On dual-edge captures only samples where CK is nonzero and the previous
                        // sample was 0 go on; e.g. CK 0,1,1,0,1 decodes samples 1 and 4. mLastCK
                        // is updated on both paths so the next sample compares against this one.
                        if ((this.signal.CK[nState] == 0) || (mLastCK != 0)) { mLastCK = this.signal.CK[nState]; continue; }
                        else { mLastCK = this.signal.CK[nState]; }
                    }

                    // check CKE operations
                    if (this.signal.CKE[nState] != 0)
                    {
                        // check CS rank select
                        nRankSelected = Check_Chip_Select(nState);
                        // Decoding already required some raw CKE bit to be high; -1 here means no
                        // enabled rank had both CS# low and its mapped CKE bit high, and the
                        // sample is skipped.
                        if (nRankSelected != -1)
                        {
                            int nBankSelected = this.signal.BA[nState];
                            if (DDR == 3)
                            {
                                int bankGroupSelected = this.signal.BG[nState];
                                // Bank index is bank group times 4 plus the low two bank-address
                                // bits, masked to 0..15; e.g. BG 2 and BA 1 give 8 | 1 = 9, which
                                // indexes the 16 banks of m_sHistory.
                                nBankSelected = ((bankGroupSelected << 2) | (nBankSelected & 0x03)) & 0x0f;  // 4 bank groups max * 4 banks each = 16 banks
                                // Codes 0 to 7 are all activates, 8 mode set, 9 refresh, 10
                                // precharge, 12 write, 13 read, 14 ZQ calibration; 11 and codes
                                // above 14 trigger no test. tCCD_test and HandleDDR3CKEEvent use
                                // the same numbers when DDR is 3.
                                switch (this.signal.COMMAND[nState])
                                {
                                    case 0:
                                    case 1:
                                    case 2:
                                    case 3:
                                    case 4:
                                    case 5:
                                    case 6:
                                    case 7:
                                        TestActivate(nRankSelected, nBankSelected, nState);
                                        break;

                                    case 8:
                                        TestModeSet(nRankSelected, nBankSelected, nState);
                                        break;

                                    case 9:
                                        TestRefresh(nRankSelected, nState);
                                        break;

                                    case 10:
                                        TestPrecharge(nRankSelected, nBankSelected, nState);
                                        break;

                                    case 12:
                                        TestWrite(nRankSelected, nBankSelected, nState);
                                        break;

                                    case 13:
                                        TestRead(nRankSelected, nBankSelected, nState);
                                        break;

                                    case 14:
                                        TestZQCal(nRankSelected, nState);
                                        break;

                                }
                            }
                            else 
                            {
                                if (DDR < 5) 
                                {
                                    // Codes match the Command enum values; NOP, UNKNOWN and any
                                    // other value trigger no test.
                                    switch (this.signal.COMMAND[nState])
                                    {
                                        case (int)Command.MODESET:
                                            TestModeSet(nRankSelected, nBankSelected, nState);
                                            break;

                                        case (int)Command.REFRESH:
                                            TestRefresh(nRankSelected, nState);
                                            break;

                                        case (int)Command.PRECHARGE:
                                            TestPrecharge(nRankSelected, nBankSelected, nState);
                                            break;

                                        case (int)Command.ACTIVATE:
                                            TestActivate(nRankSelected, nBankSelected, nState);
                                            break;

                                        case (int)Command.WRITE:
                                            TestWrite(nRankSelected, nBankSelected, nState);
                                            break;

                                        case (int)Command.READ:
                                            TestRead(nRankSelected, nBankSelected, nState);
                                            break;

                                        case (int)Command.ZQCALIBRATE:
                                            TestZQCal(nRankSelected, nState);
                                            break;
                                    }
                                }
                                else
                                {
                                    // LPDDR2
                                    switch (this.signal.COMMAND[nState])
                                    {
                                        case (int)Command.MODESET:
                                            // this could be Mode Register Write, but if not, it is the generic Mode Set
                                            // command
                                            TestModeSetWriteLPDDR2(nRankSelected, this.signal.CAR[nState], this.signal.CAF[nState], nState);
                                            break;

                                        case (int)Command.REFRESH:
                                            // this could be Mode Register Read, but if not, it is the generic
                                            // Refresh command
                                            TestModeSetReadLPDDR2(nRankSelected, nState);
                                            break;

                                        case (int)Command.PRECHARGE:
                                            // this could be refresh per bank, but if not it is the generic
                                            // precharge command
                                            TestRefreshPerBankLPDDR2(nRankSelected, nBankSelected, nState);
                                            break;

                                        // In this path code 3 runs the general refresh handler,
                                        // and the pairs 8/9 and 10/11 both mean write and read,
                                        // matching the 0x0e masks that tCCD_test applies when DDR
                                        // is 5 or more.
                                        case (int)Command.ACTIVATE:
                                            TestRefresh(nRankSelected, nState);
                                            break;

                                        case 4:
                                        case 5:
                                        case 6:
                                        case 7:
                                            TestActivate(nRankSelected, nBankSelected, nState);
                                            break;

                                        case 8:
                                        case 9:
                                            TestWrite(nRankSelected, nBankSelected, nState);
                                            break;

                                        case 10:
                                        case 11:
                                            TestRead(nRankSelected, nBankSelected, nState);
                                            break;

                                        case 12:
                                            TestBST(nRankSelected, nState);
                                            break;

                                        case 13:
                                            TestPrecharge(nRankSelected, nBankSelected, nState);
                                            break;
                                    }
                                    // Runs after every decoded sample of a selected rank, whatever
                                    // its code, so the per-bank refresh-count window is checked
                                    // continuously rather than only on refresh commands.
                                    DoTREFITest(nRankSelected, nState);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception a)
            {
                // Catches errors from any handler, including out-of-range indexes when an input
                // array is shorter than CK.
                MessageBox.Show("Processing data failure" + a.Message);
            }

            return 0;
        }

        /// <summary>
        /// Checks each of ranks 0 to 7 for a change in its masked CKE bit against _previousCKE. A
        /// falling bit records an entry, classifies it as self refresh or precharge/active power
        /// down and, for power down, checks the entry delays; a rising bit records an exit and
        /// passes it to the rank's reset tracker.
        /// </summary>
        private void HandleDDR3CKEEvent(long nState)
        {
            byte maskedCKEState = (byte)(this.signal.CKE[nState] & this.mCKEMask);

            for (int rank = 0; rank < 8; rank++)
            {
                int rankBit = (1 << rank);
                int maskedCKEStateBit = maskedCKEState & rankBit;
                int previousCKEStateBit = this._previousCKE & rankBit;
                if (maskedCKEStateBit != previousCKEStateBit)
                {
                    if (maskedCKEStateBit == 0)
                    {
                        // entering power down mode
                        this.m_ckeTransitionEventDDR3[rank].transitionType = CKETransitionType.ENTRY;
                        this.m_ckeTransitionEventDDR3[rank].eventInfo.bIsValid = true;
                        this.m_ckeTransitionEventDDR3[rank].eventInfo.nState = (uint)nState + this.m_nSampleOffset;
                        this.m_ckeTransitionEventDDR3[rank].eventInfo.dTime = this.signal.TIME[nState];

                        byte csMaskedState = (byte)(this.signal.CSn7_0[nState] & rankBit);
                        long currentCommand = this.signal.COMMAND[nState];
                        // Self refresh needs this rank's CS# bit low and the refresh code of the
                        // current type (9 when DDR is 3, else REFRESH); CS# bit index equals the
                        // rank index here, with no n_CKE_Selected mapping.
                        if (csMaskedState == 0 && currentCommand == (DDR == 3 ? 9 : (int)Command.REFRESH))
                        {
                            this.m_ckeTransitionEventDDR3[rank].eventType = CKELowEventTypeDDR3.SELF_REFRESH;
                        }
                        else
                        {
                            // determine if entering precharge or active power down mode
                            bool allBanksPrecharged = true;
                            // Any bank of the rank in state 3 makes it active power down; banks
                            // all in state 2 or 8 give precharge power down. The loop covers all
                            // 16 banks regardless of NumberOfBanks.
                            for (int bank = 0; bank < 16; bank++)
                            {
                                if (this.m_sHistory[rank, bank].nBankState == 3)
                                {
                                    allBanksPrecharged = false;
                                    break;
                                }
                            }

                            if (allBanksPrecharged)
                            {
                                this.m_ckeTransitionEventDDR3[rank].eventType = CKELowEventTypeDDR3.PRECHARGE_POWER_DOWN;
                            }
                            else
                            {
                                this.m_ckeTransitionEventDDR3[rank].eventType = CKELowEventTypeDDR3.ACTIVE_POWER_DOWN;
                            }

                            // Only power-down entries are checked against the last refresh, read
                            // and write; self-refresh entries skip these.
                            tREFPDEN_test(rank, nState);
                            tRDPDEN_test(rank, nState);
                            tWRPDEN_test(rank, nState);
                        }
                    }
                    else
                    {
                        // exited power down behavior
                        this.m_ckeTransitionEventDDR3[rank].transitionType = CKETransitionType.EXIT;
                        // bIsValid and eventType are kept from the entry, so the record now holds
                        // the exit's sample and time together with the entry's type.
                        this.m_ckeTransitionEventDDR3[rank].eventInfo.nState = (uint)nState + this.m_nSampleOffset;
                        this.m_ckeTransitionEventDDR3[rank].eventInfo.dTime = this.signal.TIME[nState];

                        // Same per-rank reset object that tXPR_test later queries.
                        this.m_ddr3ResetInfo[rank].RegisterCKEGoingHigh((uint)nState + this.m_nSampleOffset, this.signal.TIME[nState]);
                    }
                }
            }
        }

        /// <summary>
        /// Every change of a rank's masked CKE bit first checks tCKE against the rank's previous
        /// event (skipped while none is recorded); then a falling bit records and classifies an
        /// entry, and a rising bit closes self refresh or deep power down before recording the
        /// exit.
        /// </summary>
        private void HandleLPDDRCKEEvent(long nState)
        {
            byte maskedCKEState = (byte)(this.signal.CKE[nState] & this.mCKEMask);
            
            for (int rank = 0; rank < 8; rank++)
            {
                int rankBit = (1 << rank);
                int maskedCKEStateBit = maskedCKEState & rankBit;
                int previousCKEStateBit = this._previousCKE & rankBit;
                if (maskedCKEStateBit != previousCKEStateBit)
                {
                    this.tCKE_test(rank, nState);

                    if (maskedCKEStateBit == 0)
                    {
                        // entering power down mode
                        this.m_ckeTransitionEventLPDDR[rank].transitionType = CKETransitionType.ENTRY;
                        this.m_ckeTransitionEventLPDDR[rank].eventInfo.bIsValid = true;
                        this.m_ckeTransitionEventLPDDR[rank].eventInfo.nState = (uint)nState + this.m_nSampleOffset;
                        this.m_ckeTransitionEventLPDDR[rank].eventInfo.dTime = this.signal.TIME[nState];

                        // determine the specific type of CKE event
                        byte csMaskedState = (byte)(this.signal.CSn7_0[nState] & rankBit);
                        uint currentCommand;
                        // With CK at 1 the command comes from CAR; otherwise it comes from CAF and
                        // the event time is pushed one sample interval later.
                        if (this.signal.CK[nState] == 1)
                        {
                            currentCommand = this.signal.CAR[nState];
                        }
                        else
                        {
                            currentCommand = this.signal.CAF[nState];

                            // falling edge command, offset the event time by one sample interval
                            this.m_ckeTransitionEventLPDDR[rank].eventInfo.dTime += this.GetStateSampleInterval(nState);
                        }

                        // Bit 0x04 is tested first, so 0x05 or 0x07 give self refresh; only values
                        // with bit 2 clear and bits 0 and 1 both set, such as 0x03, give deep
                        // power down. Anything else, or CS# high, is plain power down.
                        if (csMaskedState == 0 && (currentCommand & 0x04) != 0)
                        {
                            // CKE is low, CS# low, specific command bit, self-refresh
                            this.m_ckeTransitionEventLPDDR[rank].eventType = CKELowEventTypeLPDDR.SELF_REFRESH;
                            // Self-refresh starts also go to m_selfRefreshInfo, which DoTREFITest
                            // passes to the per-bank refresh-count check.
                            this.m_selfRefreshInfo[rank].AddSelfRefreshStart(nState, this.signal.TIME[nState]);
                        }
                        else if (csMaskedState == 0 && (currentCommand & 0x03) == 0x03)
                        {
                            // CKE is low, CS# low, specific command bits, deep power
                            // down
                            this.m_ckeTransitionEventLPDDR[rank].eventType = CKELowEventTypeLPDDR.DEEP_POWER_DOWN;
                        }
                        else
                        {
                            // CKE is low but the specific behavior cannot be determined, treat as power down
                            this.m_ckeTransitionEventLPDDR[rank].eventType = CKELowEventTypeLPDDR.POWER_DOWN;
                        }
                    }
                    else
                    {
                        // These checks run before the exit overwrites the entry's time and state,
                        // because tCKESR and tDPD measure from the entry.
                        if (this.m_ckeTransitionEventLPDDR[rank].EventIsValidSelfRefreshEntry())
                        {
                            tCKESR_test(rank, nState);
                            this.m_selfRefreshInfo[rank].NoteSelfRefreshEnd(nState, this.signal.TIME[nState]);
                        }
                        if (this.m_ckeTransitionEventLPDDR[rank].EventIsValidDeepPowerDownEntry())
                        {
                            tDPD_test(rank, nState);
                        }

                        // exited power down behavior
                        this.m_ckeTransitionEventLPDDR[rank].transitionType = CKETransitionType.EXIT;
                        this.m_ckeTransitionEventLPDDR[rank].eventInfo.nState = (uint)nState + this.m_nSampleOffset;
                        this.m_ckeTransitionEventLPDDR[rank].eventInfo.dTime = this.signal.TIME[nState];
                    }
                }
            }
        }

        /// <summary>
        /// Walks back from nState to the nearest clock change where some masked CKE bit is high on
        /// both samples, and returns and caches the time between those two samples. E.g. CK 0,0,1,1
        /// at times 0,1,2,3 with CKE high and nState 3: samples 3 and 2 match, 2 and 1 differ,
        /// giving 2 − 1 = 1. With no such edge back to sample 0 it returns the cached value, 0.0
        /// after InitCompliance.
        /// </summary>
        private double GetStateSampleInterval(long nState)
        {
            long nPrevState = nState;

            while (nPrevState >= 1)
            {
                if (this.signal.CK[nPrevState] == this.signal.CK[nPrevState - 1])
                {
                    nPrevState--;
                }
                else
                {
                    byte thisMaskedCKE = (byte)(this.signal.CKE[nPrevState] & this.mCKEMask);
                    byte prevMaskedCKE = (byte)(this.signal.CKE[nPrevState - 1] & this.mCKEMask);

                    // Skips edges where no masked rank has CKE high on both samples.
                    if ((thisMaskedCKE & prevMaskedCKE) == 0)
                    {
                        nPrevState--;
                    }
                    else
                    {
                        this.m_dtStateSampleInterval = this.signal.TIME[nPrevState] - this.signal.TIME[nPrevState - 1];
                        return this.m_dtStateSampleInterval;
                    }
                }
            }

            // never found a valid delta time, return current value
            return this.m_dtStateSampleInterval;
        }

        /// <summary>
        /// Returns the lowest rank index whose CS# is low, that is enabled in mCSnMask and whose
        /// mapped CKE bit (n_CKE_Selected) is high, or -1. E.g. CSn7_0 0xF9 selects ranks 1 and 2;
        /// if rank 1 maps to a low CKE bit and rank 2 to a high one, 2 is returned.
        /// </summary>
        private int Check_Chip_Select(long i)
        {
            int chipFound = -1;
            byte selectedRanks = (byte)(~this.signal.CSn7_0[i] & mCSnMask);

            if (selectedRanks != 0)           //if any rank is select
            {
                byte ckeState = this.signal.CKE[i];
                int Rankindex = 0;
                while (selectedRanks != 0)
                {
                    if ((selectedRanks & 0x01) != 0)     //if the rank is selected
                    {
                        // A selected rank whose CKE is low is passed over rather than ending the
                        // search.
                        if ((ckeState & (1 << n_CKE_Selected[Rankindex])) != 0) { chipFound = Rankindex; break; }
                    }
                    selectedRanks = (byte)(selectedRanks >> 1);
                    Rankindex++;
                }
            }

            return chipFound;
        }

        /// <summary>
        /// Checks the mode set against this bank's last refresh, the last ZQ calibrations and the
        /// previous mode set, then records it as the rank's new mode-set reference; the tests must
        /// run first or they would measure a zero gap.
        /// </summary>
        private void TestModeSet(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            this.tRFC_test(nRank_p, nBank_p, nCurrentStateNumber_p);

            this.tZQoperDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tZQCSDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tMRD_test(nRank_p, nCurrentStateNumber_p);
            this.tMOD_test(nRank_p, nCurrentStateNumber_p);

            this.m_mrsDDR3[nRank_p].bIsValid = true;
            this.m_mrsDDR3[nRank_p].nState = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
            this.m_mrsDDR3[nRank_p].dTime = this.signal.TIME[nCurrentStateNumber_p];
        }

        /// <summary>
        /// Handles code 0 on the DDR&gt;=5 path: refresh recovery for every bank, the mode-register
        /// and exit checks, then records the command in the rank's mode-register helper. With CAR
        /// 0xa0, the CAF value picks one of the four calibration kinds named below.
        /// </summary>
        private void TestModeSetWriteLPDDR2(int nRank_p, uint nCAR, uint nCAF, long nCurrentStateNumber_p)
        {
            for (int bank = 0; bank < this.NumberOfBanks; bank++)
            {
                this.tRFC_test(nRank_p, bank, nCurrentStateNumber_p);
            }

            this.LPDDR2ModeRegTests(nRank_p, (uint)nCurrentStateNumber_p);

            this.tXSR_test(nRank_p, nCurrentStateNumber_p);
            this.tXP_test(nRank_p, nCurrentStateNumber_p);

            uint stateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
            double timeValue = this.signal.TIME[nCurrentStateNumber_p];

            bool foundMatchingModeRegWrite = false;
            if (nCAR == 0xa0)
            {
                if (nCAF == 0x2ac)
                {
                    // tZQInit, not applicable for DDR3
                    foundMatchingModeRegWrite = true;
                    this.m_lpddr2ModeRegisterInfo[nRank_p].AddModeRegisterCommand(ModeRegWriteType.ZQINIT, timeValue, stateNumber);
                }

                if (nCAF == 0x158)
                {
                    // tZQReset, not applicable for DDR3
                    foundMatchingModeRegWrite = true;
                    this.m_lpddr2ModeRegisterInfo[nRank_p].AddModeRegisterCommand(ModeRegWriteType.ZQRESET, timeValue, stateNumber);
                }

                if (nCAF == 0x3fc)
                {
                    // tZQCL, not applicable for DDR3
                    foundMatchingModeRegWrite = true;
                    this.m_lpddr2ModeRegisterInfo[nRank_p].AddModeRegisterCommand(ModeRegWriteType.ZQCL, timeValue, stateNumber);
                }

                if (nCAF == 0x30c)
                {
                    // tZQCS, not applicable for DDR3
                    foundMatchingModeRegWrite = true;
                    this.m_lpddr2ModeRegisterInfo[nRank_p].AddModeRegisterCommand(ModeRegWriteType.ZQCS, timeValue, stateNumber);
                }
            }

            // Reached when CAR is not 0xa0 or CAF matches none of the four values; the command is
            // stored as OTHER.
            if (!foundMatchingModeRegWrite)
            {
                this.m_lpddr2ModeRegisterInfo[nRank_p].AddModeRegisterCommand(ModeRegWriteType.OTHER, timeValue, stateNumber);
            }
        }

        /// <summary>
        /// Code 1 on the DDR&gt;=5 path: the same checks as a mode-register write, then the command
        /// is recorded as TMRR.
        /// </summary>
        private void TestModeSetReadLPDDR2(int nRank_p, long nCurrentStateNumber_p)
        {
            for (int bank = 0; bank < this.NumberOfBanks; bank++)
            {
                this.tRFC_test(nRank_p, bank, nCurrentStateNumber_p);
            }

            this.LPDDR2ModeRegTests(nRank_p, (uint)nCurrentStateNumber_p);

            this.tXSR_test(nRank_p, nCurrentStateNumber_p);
            this.tXP_test(nRank_p, nCurrentStateNumber_p);
            
            uint stateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
            double timeValue = this.signal.TIME[nCurrentStateNumber_p];
            this.m_lpddr2ModeRegisterInfo[nRank_p].AddModeRegisterCommand(ModeRegWriteType.TMRR, timeValue, stateNumber);
        }

        /// <summary>
        /// Refresh to all banks of a rank: checks the refresh interval on bank 0 before any bank
        /// history changes, then per bank checks for an open bank and refresh recovery against the
        /// previous refresh before overwriting it, and stores the refresh for the per-bank helper.
        /// It then runs the rank-wide refresh, mode-register, exit, ZQ, mode-set and reset checks.
        /// </summary>
        private void TestRefresh(int nRank_p, long nCurrentStateNumber_p)
        {
            this.tREFI_DDR3_test(nRank_p, nCurrentStateNumber_p);

            for (int i = 0; i < this.NumberOfBanks; i++)
            {
                this.RefreshActiveBank_test(nRank_p, i, nCurrentStateNumber_p);
                this.tRFC_test(nRank_p, i, nCurrentStateNumber_p);

                m_sHistory[nRank_p, i].bRefreshValid = true;
                m_sHistory[nRank_p, i].nLastRefresh = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
                m_sHistory[nRank_p, i].dLastRefresh = this.signal.TIME[nCurrentStateNumber_p];

                // used for refresh per bank tests
                this.tREFCpbTest(nRank_p, i, nCurrentStateNumber_p);
                // tREFCpbTest runs before this refresh is stored, so it sees the previous refresh
                // rather than this one.
                this.m_refreshPerBankInfo.StoreRefreshCommand(nRank_p, i, this.signal.TIME[nCurrentStateNumber_p], (uint)nCurrentStateNumber_p + this.m_nSampleOffset);
            }
            
            this.tREFCabTest(nRank_p, nCurrentStateNumber_p);

            #region DDR3 Tests

            this.tREFBWTest(nRank_p, nCurrentStateNumber_p);
            this.LPDDR2ModeRegTests(nRank_p, (uint)nCurrentStateNumber_p);
            this.tXSR_test(nRank_p, nCurrentStateNumber_p);
            this.tXP_test(nRank_p, nCurrentStateNumber_p);

            this.tZQoperDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tZQCSDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tMOD_test(nRank_p, nCurrentStateNumber_p);
            this.tXPR_test(nRank_p, nCurrentStateNumber_p);

            #endregion
        }

        /// <summary>
        /// Code 2 on the DDR&gt;=5 path: the all-bank and every-bank refresh recovery checks run
        /// first, then only the addressed bank's refresh is stored. It does not update m_sHistory,
        /// so tRFC_test is unaffected.
        /// </summary>
        private void TestRefreshPerBankLPDDR2(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            this.tREFCabTest(nRank_p, nCurrentStateNumber_p);
            for (int bank = 0; bank < this.NumberOfBanks; bank++)
            {
                this.tREFCpbTest(nRank_p, bank, nCurrentStateNumber_p);
            }

            this.tXSR_test(nRank_p, nCurrentStateNumber_p);
            this.tXP_test(nRank_p, nCurrentStateNumber_p);
            this.m_refreshPerBankInfo.StoreRefreshCommand(nRank_p, nBank_p, this.signal.TIME[nCurrentStateNumber_p], (uint)nCurrentStateNumber_p + this.m_nSampleOffset);

            this.LPDDR2ModeRegTests(nRank_p, (uint)nCurrentStateNumber_p);
        }

        /// <summary>
        /// An all-bank precharge applies the precharge checks and bank-state update to every bank
        /// and records the rank-wide precharge for tRPab_test; otherwise only the addressed bank is
        /// handled. Checks run before the update so tRAS, tRTP and tDWP still measure from the open
        /// bank's activate, read and write.
        /// </summary>
        private void TestPrecharge(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            // All-bank means A10 (0x0400) set when DDR is below 5 and AB nonzero otherwise; e.g.
            // address 0x0410 with DDR 2 is an all-bank precharge.
            if ((DDR < 5 && (this.signal.A15_0[nCurrentStateNumber_p] & 0x0400) != 0) || (DDR >= 5 && this.signal.AB[nCurrentStateNumber_p] != 0))
            {
                for (int bank = 0; bank < this.NumberOfBanks; bank++)
                {
                    this.tRASmax_test(nRank_p, bank, nCurrentStateNumber_p);

                    this.tRASmin_test(nRank_p, bank, nCurrentStateNumber_p);
                    this.tRTP_test(nRank_p, bank, nCurrentStateNumber_p);
                    this.tDWP_test(nRank_p, bank, nCurrentStateNumber_p);
                    this.tRFC_test(nRank_p, bank, nCurrentStateNumber_p);

                    this.m_sHistory[nRank_p, bank].bPrechargeValid = true;
                    this.m_sHistory[nRank_p, bank].bActiveValid = false;       // reset for new read/write comparison
                    this.m_sHistory[nRank_p, bank].nBankState = 2;                // 2 PRECHARGING
                    this.m_sHistory[nRank_p, bank].nLastPrecharge = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
                    this.m_sHistory[nRank_p, bank].dLastPrecharge = this.signal.TIME[nCurrentStateNumber_p];
                }

                this.m_lpddr2PrechargeAllBanks[nRank_p].bIsValid = true;
                this.m_lpddr2PrechargeAllBanks[nRank_p].nState = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
                this.m_lpddr2PrechargeAllBanks[nRank_p].dTime = this.signal.TIME[nCurrentStateNumber_p];
            }
            else
            {
                this.tRASmax_test(nRank_p, nBank_p, nCurrentStateNumber_p);

                this.tRASmin_test(nRank_p, nBank_p, nCurrentStateNumber_p);
                this.tRTP_test(nRank_p, nBank_p, nCurrentStateNumber_p);
                this.tDWP_test(nRank_p, nBank_p, nCurrentStateNumber_p);
                this.tRFC_test(nRank_p, nBank_p, nCurrentStateNumber_p);

                this.m_sHistory[nRank_p, nBank_p].bPrechargeValid = true;
                this.m_sHistory[nRank_p, nBank_p].bActiveValid = false;
                this.m_sHistory[nRank_p, nBank_p].nBankState = 2;
                this.m_sHistory[nRank_p, nBank_p].nLastPrecharge = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
                this.m_sHistory[nRank_p, nBank_p].dLastPrecharge = this.signal.TIME[nCurrentStateNumber_p];
            }

            #region DDR3 Tests

            this.LPDDR2ModeRegTests(nRank_p, (uint)nCurrentStateNumber_p);
            this.tXSR_test(nRank_p, nCurrentStateNumber_p);
            this.tXP_test(nRank_p, nCurrentStateNumber_p);

            this.tZQoperDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tZQCSDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tMOD_test(nRank_p, nCurrentStateNumber_p);
            this.tXPR_test(nRank_p, nCurrentStateNumber_p);

            #endregion

        }

        /// <summary>
        /// Runs the activate checks against the bank's and rank's previous state, including the
        /// open-bank and four-activate window checks, then marks the bank open with this sample as
        /// its activate. Recording comes last because tRRD and tFAW would otherwise find this
        /// activate as the most recent one.
        /// </summary>
        private void TestActivate(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            this.tRP_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.tRFC_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.tRRD_test(nRank_p, nCurrentStateNumber_p);
            this.tFAW_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.ActiveToActive_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.tRCmin_test(nRank_p, nBank_p, nCurrentStateNumber_p);

            this.LPDDR2ModeRegTests(nRank_p, (uint)nCurrentStateNumber_p);
            this.tREFCabTest(nRank_p, nCurrentStateNumber_p);
            this.tREFCpbTest(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.tRPab_test(nRank_p, nCurrentStateNumber_p);
            this.tRPpb_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.tXSR_test(nRank_p, nCurrentStateNumber_p);
            this.tXP_test(nRank_p, nCurrentStateNumber_p);

            #region DDR3 Tests

            this.tZQoperDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tZQCSDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tMOD_test(nRank_p, nCurrentStateNumber_p);
            this.tXPR_test(nRank_p, nCurrentStateNumber_p);

            #endregion

            this.m_sHistory[nRank_p, nBank_p].bActiveValid = true;
            this.m_sHistory[nRank_p, nBank_p].bActiveInTrace = true;
            this.m_sHistory[nRank_p, nBank_p].nBankState = 3;              // 3 ACTIVATED
            this.m_sHistory[nRank_p, nBank_p].nLastActive = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
            this.m_sHistory[nRank_p, nBank_p].dLastActive = this.signal.TIME[nCurrentStateNumber_p];

        }


        /// <summary>
        /// Checks the write against the bank's activate, last read and last write and against
        /// open-row state, then marks the bank open with this write; with auto-precharge it also
        /// checks tRAS max and records a precharge at the same sample, leaving the bank in state 2.
        /// </summary>
        private void TestWrite(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            this.tRCD_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.tDRW_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.tCCD_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.RWtoInactiveRow_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.tRFC_test(nRank_p, nBank_p, nCurrentStateNumber_p);

            this.LPDDR2ModeRegTests(nRank_p, (uint)nCurrentStateNumber_p);
            this.tXSR_test(nRank_p, nCurrentStateNumber_p);
            this.tXP_test(nRank_p, nCurrentStateNumber_p);

            #region DDR3 Tests

            this.tZQoperDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tZQCSDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tMOD_test(nRank_p, nCurrentStateNumber_p);
            this.tXPR_test(nRank_p, nCurrentStateNumber_p);
            this.tXSDLL_test(nRank_p, nCurrentStateNumber_p);
            this.tXPDLL_test(nRank_p, nCurrentStateNumber_p);

            #endregion

            // Auto-precharge flag: A10 when DDR is below 5, AP otherwise; it is tested once before
            // and once after the history update.
            if ((DDR < 5 && (this.signal.A15_0[nCurrentStateNumber_p] & 0x0400) != 0) || (DDR >= 5 && this.signal.AP[nCurrentStateNumber_p] != 0))
            {
                this.tRASmax_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            }

            // bank state machine
            m_sHistory[nRank_p, nBank_p].bWriteValid = true;
            m_sHistory[nRank_p, nBank_p].nBankState = 3;
            m_sHistory[nRank_p, nBank_p].nLastWrite = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
            m_sHistory[nRank_p, nBank_p].dLastWrite = this.signal.TIME[nCurrentStateNumber_p];
            if ((DDR < 5 && (this.signal.A15_0[nCurrentStateNumber_p] & 0x0400) != 0) || (DDR >= 5 && this.signal.AP[nCurrentStateNumber_p] != 0))
            {
                // auto precharge
                m_sHistory[nRank_p, nBank_p].bPrechargeValid = true;
                m_sHistory[nRank_p, nBank_p].nBankState = 2;
                m_sHistory[nRank_p, nBank_p].nLastPrecharge = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
                m_sHistory[nRank_p, nBank_p].dLastPrecharge = this.signal.TIME[nCurrentStateNumber_p];
            }
        }


        /// <summary>
        /// Same sequence as TestWrite, except tDWR_test replaces tDRW_test and the read fields of
        /// the history are updated.
        /// </summary>
        private void TestRead(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            this.tRCD_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.tDWR_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.tCCD_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.RWtoInactiveRow_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            this.tRFC_test(nRank_p, nBank_p, nCurrentStateNumber_p);

            #region DDR3 Tests

            this.LPDDR2ModeRegTests(nRank_p, (uint)nCurrentStateNumber_p);
            this.tXSR_test(nRank_p, nCurrentStateNumber_p);
            this.tXP_test(nRank_p, nCurrentStateNumber_p);

            this.tZQoperDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tZQCSDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tMOD_test(nRank_p, nCurrentStateNumber_p);
            this.tXPR_test(nRank_p, nCurrentStateNumber_p);
            this.tXSDLL_test(nRank_p, nCurrentStateNumber_p);
            this.tXPDLL_test(nRank_p, nCurrentStateNumber_p);

#endregion

            if ((DDR < 5 && (this.signal.A15_0[nCurrentStateNumber_p] & 0x0400) != 0) || (DDR >= 5 && this.signal.AP[nCurrentStateNumber_p] != 0))
            {
                this.tRASmax_test(nRank_p, nBank_p, nCurrentStateNumber_p);
            }

            this.m_sHistory[nRank_p, nBank_p].bReadValid = true;
            this.m_sHistory[nRank_p, nBank_p].nBankState = 3;
            this.m_sHistory[nRank_p, nBank_p].nLastRead = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
            this.m_sHistory[nRank_p, nBank_p].dLastRead = this.signal.TIME[nCurrentStateNumber_p];
            if ((DDR < 5 && (this.signal.A15_0[nCurrentStateNumber_p] & 0x0400) != 0) || (DDR >= 5 && this.signal.AP[nCurrentStateNumber_p] != 0))
            {
                this.m_sHistory[nRank_p, nBank_p].bPrechargeValid = true;
                this.m_sHistory[nRank_p, nBank_p].nBankState = 2;
                this.m_sHistory[nRank_p, nBank_p].nLastPrecharge = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
                this.m_sHistory[nRank_p, nBank_p].dLastPrecharge = this.signal.TIME[nCurrentStateNumber_p];
            }
        }

        /// <summary>
        /// Checks refresh recovery on every bank and the gaps since the last calibrations, mode set
        /// and reset, then records this calibration as long or short by A10 so the next commands
        /// are measured from it.
        /// </summary>
        private void TestZQCal(int nRank_p, long nCurrentStateNumber_p)
        {
            for (int i = 0; i < this.NumberOfBanks; i++)
            {
                this.tRFC_test(nRank_p, i, nCurrentStateNumber_p);
            }

            this.tZQoperDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tZQCSDDR3_test(nRank_p, nCurrentStateNumber_p);
            this.tMOD_test(nRank_p, nCurrentStateNumber_p);
            this.tXPR_test(nRank_p, nCurrentStateNumber_p);

            // Only the low 16 address bits are kept; A10 is among them.
            ushort A15_0 = (ushort)this.signal.A15_0[nCurrentStateNumber_p];
            int a10Masked = A15_0 & 0x0400;
            if (a10Masked != 0)
            {
                this.m_normalOpLongCalDDR3[nRank_p].bIsValid = true;
                this.m_normalOpLongCalDDR3[nRank_p].nState = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
                this.m_normalOpLongCalDDR3[nRank_p].dTime = this.signal.TIME[nCurrentStateNumber_p];
            }
            else
            {
                this.m_normalOpShortCalDDR3[nRank_p].bIsValid = true;
                this.m_normalOpShortCalDDR3[nRank_p].nState = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
                this.m_normalOpShortCalDDR3[nRank_p].dTime = this.signal.TIME[nCurrentStateNumber_p];
            }
        }

        /// <summary>
        /// Code 12 on the DDR&gt;=5 path: refresh recovery for every bank and the mode-register and
        /// exit checks; it changes no bank state.
        /// </summary>
        private void TestBST(int nRank_p, long nCurrentStateNumber_p)
        {
            for (int i = 0; i < this.NumberOfBanks; i++)
            {
                this.tRFC_test(nRank_p, i, nCurrentStateNumber_p);
            }

            this.LPDDR2ModeRegTests(nRank_p, (uint)nCurrentStateNumber_p);
            this.tXSR_test(nRank_p, nCurrentStateNumber_p);
            this.tXP_test(nRank_p, nCurrentStateNumber_p);
        }

        /// <summary>
        /// For every bank of the rank, asks the per-bank refresh helper to test the number of
        /// refresh commands in the refresh window up to now, passing the rank's self-refresh
        /// record. A FAILED result is reported as test 24, and NO_TEST_PERFORMED leaves the summary
        /// untouched.
        /// </summary>
        private void DoTREFITest(int nRank_p, long nCurrentStateNumber_p)
        {
            bool statusOK = true;

            uint stateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset;
            double nowTime = this.signal.TIME[nCurrentStateNumber_p];
            for (int bank = 0; bank < this.NumberOfBanks; bank++)
            {
                statusOK = true;
                uint failStateDelta;
                double failTimeDelta;
                ETestResult testResult = this.m_refreshPerBankInfo.TestNumRefreshCommandsInTREFW(nRank_p, bank, stateNumber, nowTime, this.m_selfRefreshInfo[nRank_p], out failStateDelta, out failTimeDelta);

                if (testResult == ETestResult.FAILED)
                {
                    uint absoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
                    this.PushComplianceMessage(CommandImpl.n_Test24, absoluteStateNumber, failStateDelta, failTimeDelta);
                    statusOK = false;
                }

                if (testResult != ETestResult.NO_TEST_PERFORMED)
                {
                    this.AccumulateSummaryData(CommandImpl.n_Test24, statusOK, failStateDelta, failTimeDelta);
                }
            }
        }

        /// <summary>
        /// Fails an open bank held longer than m_dtRASmax, measured from its last activate while
        /// bActiveValid is set; called from precharges and from reads or writes with
        /// auto-precharge. E.g. activate at 10, precharge at 80, limit 70: a gap of 70 is not above
        /// 70, so it passes.
        /// </summary>
        private void tRASmax_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_sHistory[nRank_p, nBank_p].bActiveValid) return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - m_sHistory[nRank_p, nBank_p].dLastActive;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, nBank_p].nLastActive;

            if (timeDelta > this.m_dtRASmax)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test1, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test1, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Same measurement as tRASmax_test but fails when the gap is below m_dtRASmin; e.g.
        /// activate at 10 and precharge at 40 with a limit of 35 fails with a gap of 30.
        /// </summary>
        private void tRASmin_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_sHistory[nRank_p, nBank_p].bActiveValid) return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - m_sHistory[nRank_p, nBank_p].dLastActive;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, nBank_p].nLastActive;

            if (timeDelta < this.m_dtRASmin)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test2, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test2, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Fails a read or write whose time since the bank's open activate is below m_dtRCD; with
        /// no open activate there is no evaluation.
        /// </summary>
        private void tRCD_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_sHistory[nRank_p, nBank_p].bActiveValid) return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_sHistory[nRank_p, nBank_p].dLastActive;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, nBank_p].nLastActive;


            if (timeDelta < this.m_dtRCD)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test3, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            
            this.AccumulateSummaryData(CommandImpl.n_Test3, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Fails an activate too soon after this bank's last precharge, including auto-precharge
        /// and all-bank records; bPrechargeValid stays set until InitCompliance, so the latest
        /// precharge is the reference.
        /// </summary>
        private void tRP_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_sHistory[nRank_p, nBank_p].bPrechargeValid) return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_sHistory[nRank_p, nBank_p].dLastPrecharge;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_sHistory[nRank_p, nBank_p].nLastPrecharge;

            if (timeDelta < this.m_dtRP)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test4, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test4, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Read-to-precharge gap in samples only, so timeDelta stays 0; on dual-edge captures the
        /// gap is halved before comparison.
        /// </summary>
        private void tRTP_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0;     // testing state count only
            Boolean statusOK = true;

            if (!this.m_sHistory[nRank_p, nBank_p].bReadValid) return;

            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, nBank_p].nLastRead;

            if (this._singleEdgeCapture)
            {
                if (stateCountDelta < this.m_ntRTP)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test5, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test5, statusOK, stateCountDelta, timeDelta);
            }
            else
            {
                // E.g. last read at trace sample 100 and precharge at 109: the gap 9 halves to 4
                // by integer division, which fails an m_ntRTP of 5. The message keeps the raw 9
                // while the summary receives 4.
                if (stateCountDelta/2 < this.m_ntRTP)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test5, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test5, statusOK, stateCountDelta/2, timeDelta);
            }
        }

        /// <summary>
        /// Read-to-write gap on this bank in samples, compared with m_ntDRW under the same halving
        /// rule.
        /// </summary>
        private void tDRW_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0;     // testing state count only
            Boolean statusOK = true;

            if (!this.m_sHistory[nRank_p, nBank_p].bReadValid) return;

            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, nBank_p].nLastRead;
            if (this._singleEdgeCapture)
            {
                if (stateCountDelta < this.m_ntDRW)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test6, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test6, statusOK, stateCountDelta, timeDelta);
            }
            else
            {
                if (stateCountDelta/2 < this.m_ntDRW)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test6, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test6, statusOK, stateCountDelta/2, timeDelta);
            }
        }

        /// <summary>
        /// Write-to-precharge gap on this bank, measured from the last write, including one that
        /// carried auto-precharge.
        /// </summary>
        private void tDWP_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0;     // testing state count only
            Boolean statusOK = true;

            if (!this.m_sHistory[nRank_p, nBank_p].bWriteValid) return;

            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, nBank_p].nLastWrite;
            if (this._singleEdgeCapture)
            {
                if (stateCountDelta < this.m_ntDWP)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test7, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test7, statusOK, stateCountDelta, timeDelta);
            }
            else
            {
                if (stateCountDelta/2 < this.m_ntDWP)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test7, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test7, statusOK, stateCountDelta/2, timeDelta);
            }
        }

        /// <summary>
        /// Write-to-read gap on this bank in samples, against m_ntDWR.
        /// </summary>
        private void tDWR_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0;     // testing state count only
            Boolean statusOK = true;

            if (!this.m_sHistory[nRank_p, nBank_p].bWriteValid) return;

            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, nBank_p].nLastWrite;
            if (this._singleEdgeCapture)
            {
                if (stateCountDelta < this.m_ntDWR)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test8, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test8, statusOK, stateCountDelta, timeDelta);
            }
            else
            {
                if ((stateCountDelta/2) < this.m_ntDWR)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test8, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test8, statusOK, stateCountDelta/2, timeDelta);
            }
        }

        /// <summary>
        /// Spacing between same-type accesses on this bank: the current code decides whether the
        /// last write or the last read is the reference. DDR 3 uses m_ntCCD_L and test 45, other
        /// types m_ntCCD and test 9; counts are halved on dual-edge captures.
        /// </summary>
        private void tCCD_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0;     // testing state count only
            Boolean statusOK = true;

            // Write code is 12 when DDR is 3, WRITE below 5, and 8 or 9 (mask 0x0e) from 5 up; a
            // write with no earlier write returns before the read branch, which cannot match a
            // write code anyway.
            if ((DDR < 5 && this.signal.COMMAND[nCurrentStateNumber_p] == (DDR == 3 ? 12 : (int)Command.WRITE)) || (DDR >= 5 && ((this.signal.COMMAND[nCurrentStateNumber_p] & 0x0e) == 0x08)))
            {
                if (!this.m_sHistory[nRank_p, nBank_p].bWriteValid) return;

                stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, nBank_p].nLastWrite;

                if (DDR == 3)
                {
                    if (this._singleEdgeCapture)
                    {
                        if (stateCountDelta < this.m_ntCCD_L)
                        {
                            statusOK = false;
                            this.PushComplianceMessage(CommandImpl.n_Test45, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                        }
                        this.AccumulateSummaryData(CommandImpl.n_Test45, statusOK, stateCountDelta, timeDelta);
                    }
                    else
                    {
                        if ((stateCountDelta/2) < this.m_ntCCD_L)
                        {
                            statusOK = false;
                            this.PushComplianceMessage(CommandImpl.n_Test45, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                        }
                        this.AccumulateSummaryData(CommandImpl.n_Test45, statusOK, stateCountDelta/2, timeDelta);
                    }
                }
                else
                {
                    if (this._singleEdgeCapture)
                    {
                        if (stateCountDelta < this.m_ntCCD)
                        {
                            statusOK = false;
                            this.PushComplianceMessage(CommandImpl.n_Test9, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                        }
                        this.AccumulateSummaryData(CommandImpl.n_Test9, statusOK, stateCountDelta, timeDelta);
                    }
                    else
                    {
                        if ((stateCountDelta/2) < this.m_ntCCD)
                        {
                            statusOK = false;
                            this.PushComplianceMessage(CommandImpl.n_Test9, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                        }
                        this.AccumulateSummaryData(CommandImpl.n_Test9, statusOK, stateCountDelta/2, timeDelta);
                    }
                }
            }

            // Read code is 13, READ, or 10/11 by the same scheme.
            if ((DDR < 5 && this.signal.COMMAND[nCurrentStateNumber_p] == (DDR == 3 ? 13 : (int)Command.READ)) || (DDR >= 5 && ((this.signal.COMMAND[nCurrentStateNumber_p] & 0x0e) == 0x0a)))
            {
                if (!this.m_sHistory[nRank_p, nBank_p].bReadValid) return;

                stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, nBank_p].nLastRead;

                if (DDR == 3)
                {
                    if (this._singleEdgeCapture)
                    {
                        if (stateCountDelta < this.m_ntCCD_L)
                        {
                            statusOK = false;
                            this.PushComplianceMessage(CommandImpl.n_Test45, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                        }
                        this.AccumulateSummaryData(CommandImpl.n_Test45, statusOK, stateCountDelta, timeDelta);
                    }
                    else
                    {
                        if ((stateCountDelta/2) < this.m_ntCCD_L)
                        {
                            statusOK = false;
                            this.PushComplianceMessage(CommandImpl.n_Test45, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                        }
                        this.AccumulateSummaryData(CommandImpl.n_Test45, statusOK, stateCountDelta/2, timeDelta);
                    }
                }
                else
                {
                    if (this._singleEdgeCapture)
                    {
                        if (stateCountDelta < this.m_ntCCD)
                        {
                            statusOK = false;
                            this.PushComplianceMessage(CommandImpl.n_Test9, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                        }
                        this.AccumulateSummaryData(CommandImpl.n_Test9, statusOK, stateCountDelta, timeDelta);
                    }
                    else
                    {
                        if ((stateCountDelta/2) < this.m_ntCCD)
                        {
                            statusOK = false;
                            this.PushComplianceMessage(CommandImpl.n_Test9, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                        }
                        this.AccumulateSummaryData(CommandImpl.n_Test9, statusOK, stateCountDelta/2, timeDelta);
                    }
                }
            }
        }

        /// <summary>
        /// Fails a command that comes less than m_dtRFC after the bank's last refresh. Several
        /// handlers call it once per bank at the same sample, and banks refreshed together give
        /// identical deltas, so a result equal to the previous one in sample and both deltas is
        /// skipped.
        /// </summary>
        private void tRFC_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_sHistory[nRank_p, nBank_p].bRefreshValid) return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_sHistory[nRank_p, nBank_p].dLastRefresh;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, nBank_p].nLastRefresh;

            // remove duplicates
            if ((stateCountDelta == test1000nDeltaSaved) && (thisAbsoluteStateNumber == test1000nStateSaved) && (timeDelta == test1000dDeltaSaved)) { return; }

            // Saved whether the result passes or fails, so only the first of a run of identical
            // calls is counted.
            test1000nDeltaSaved = stateCountDelta;
            test1000dDeltaSaved = timeDelta;
            test1000nStateSaved = thisAbsoluteStateNumber;

            if (timeDelta < this.m_dtRFC)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test10, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test10, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Among this rank's banks with an open activate, finds the most recent activate (smallest
        /// time gap) and fails if that gap is below m_dtRRD, or m_dtRRD_L when DDR is 3. It runs
        /// before TestActivate records the new activate, so the gap is to the previous one; e.g.
        /// open activates 30 and 12 time units ago give 12.
        /// </summary>
        private void tRRD_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint lastActiveStateNumber = 0xffff;
            double lastActiveTime = 100000.0;      //large time value
            Boolean statusOK = true;
            uint nValidActiveBanks = 0;

            //find minimum time after last active
            for (int nBank = 0; nBank < NumberOfBanks; nBank++)
            {
                if (this.m_sHistory[nRank_p, nBank].bActiveValid)
                {
                    nValidActiveBanks++;
                    double timeDeltatmp = this.signal.TIME[nCurrentStateNumber_p] - this.m_sHistory[nRank_p, nBank].dLastActive;
                    uint stateCountDeltatmp = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, nBank].nLastActive;
                    if (timeDeltatmp < lastActiveTime)
                    {
                        lastActiveTime = timeDeltatmp;
                        lastActiveStateNumber = stateCountDeltatmp;
                    }
                }
            }

            // With no open activate the sentinels 0xffff and 100000.0 were never replaced, so no
            // result is recorded.
            if (nValidActiveBanks == 0) return;

            if (DDR == 3)
            {
                if (lastActiveTime < this.m_dtRRD_L)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test46, thisAbsoluteStateNumber, lastActiveStateNumber, lastActiveTime);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test46, statusOK, lastActiveStateNumber, lastActiveTime);
            }
            else
            {
                if (lastActiveTime < this.m_dtRRD)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test11, thisAbsoluteStateNumber, lastActiveStateNumber, lastActiveTime);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test11, statusOK, lastActiveStateNumber, lastActiveTime);
            }
        }

        /// <summary>
        /// Copies the rank's open activates into m_sPreviousActivate, sorts them newest first and
        /// measures from the fourth entry to now; fewer than four means no evaluation. E.g.
        /// activates at 10, 20, 30, 40, 50 and now 60: sorted 50, 40, 30, 20, 10, the fourth is 20,
        /// and the gap 40 fails a limit of 45.
        /// </summary>
        private void tFAW_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint tFAWm_stateNumber = 0xffff;
            double tFAWm_Time = 100000.0;      //large time value
            Boolean statusOK = true;
            uint nValidActiveBanks = 0;
            for (int nBank = 0; nBank < NumberOfBanks; nBank++)
            {
                if (this.m_sHistory[nRank_p, nBank].bActiveValid)
                {
                    m_sPreviousActivate[nValidActiveBanks].nBank = (uint)nBank;
                    m_sPreviousActivate[nValidActiveBanks].nStateNumber = m_sHistory[nRank_p, nBank].nLastActive;
                    m_sPreviousActivate[nValidActiveBanks].dTime = m_sHistory[nRank_p, nBank].dLastActive;
                    nValidActiveBanks++;
                }
            }

            if (nValidActiveBanks < 4) return;

            // Pairwise exchange sort into descending time order, in place on the shared scratch
            // array.
            for (int i = 0; i <= nValidActiveBanks - 2; i++)
            {
                for (int j = i + 1; j <= nValidActiveBanks - 1; j++)
                {
                    if (this.m_sPreviousActivate[i].dTime < this.m_sPreviousActivate[j].dTime)
                    {
                        strucPreviousActivate tempActivate = this.m_sPreviousActivate[i];
                        this.m_sPreviousActivate[i] = this.m_sPreviousActivate[j];
                        this.m_sPreviousActivate[j] = tempActivate;
                    }
                }
            }

            // fourth most recent activate
            tFAWm_Time = this.signal.TIME[nCurrentStateNumber_p] - this.m_sPreviousActivate[3].dTime;
            tFAWm_stateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sPreviousActivate[3].nStateNumber;

            if (tFAWm_Time < this.m_dtFAW)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test12, thisAbsoluteStateNumber, tFAWm_stateNumber, tFAWm_Time);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test12, statusOK, tFAWm_stateNumber, tFAWm_Time);
        }

        /// <summary>
        /// Fails a read or write to a bank in state 2, including after auto-precharge; a bank still
        /// at 8 from InitCompliance passes. Only pass or fail is recorded, with zero deltas.
        /// </summary>
        private void RWtoInactiveRow_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            //	check active and read/write to inactive row error
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            Boolean statusOK = true;
            
            if (this.m_sHistory[nRank_p, nBank_p].nBankState == 2)
            {
                statusOK = false;
                PushComplianceMessage(CommandImpl.n_Test13, thisAbsoluteStateNumber, 0, 0);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test13, statusOK, 0, 0);
        }

        /// <summary>
        /// Fails a refresh while the bank is open (state 3); called for each bank before the
        /// refresh updates its history.
        /// </summary>
        private void RefreshActiveBank_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            Boolean statusOK = true;

            if (this.m_sHistory[nRank_p, nBank_p].nBankState == 3)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test14, thisAbsoluteStateNumber, 0, 0);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test14, statusOK, 0, 0);
        }

        /// <summary>
        /// Fails an activate to a bank still in state 3, which only a precharge clears; called
        /// before TestActivate sets state 3.
        /// </summary>
        private void ActiveToActive_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            // active to active test
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            Boolean statusOK = true;

            if (this.m_sHistory[nRank_p, nBank_p].nBankState == 3)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test15, thisAbsoluteStateNumber, 0, 0);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test15, statusOK, 0, 0);
        }

        /// <summary>
        /// Activate-to-activate period on the same bank against m_dtRC, using bActiveInTrace so the
        /// earlier activate counts even after a precharge.
        /// </summary>
        private void tRCmin_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_sHistory[nRank_p, nBank_p].bActiveInTrace) return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_sHistory[nRank_p, nBank_p].dLastActive;


            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, nBank_p].nLastActive;

            if (timeDelta < this.m_dtRC)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test16, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test16, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Hands the refresh time and trace-wide sample to the rank's all-bank refresh helper,
        /// which stores it and returns a result; FAILED is reported as test 17 and
        /// NO_TEST_PERFORMED records nothing.
        /// </summary>
        private void tREFBWTest(int nRank, long nCurrentStateNum)
        {
            bool statusOK = true;
            double failTimeDelta;
            uint failStateCountDelta;

            ETestResult testResult = this.m_refreshAllBankInfo[nRank].StoreRefreshCommandAndTestBW(this.signal.TIME[nCurrentStateNum], (uint)nCurrentStateNum + this.m_nSampleOffset, out failTimeDelta, out failStateCountDelta);
            if (testResult == ETestResult.FAILED)
            {
                uint absoluteStateNum = (uint)nCurrentStateNum + this.m_nSampleOffset + this.m_nFirstState;
                this.PushComplianceMessage(CommandImpl.n_Test17, absoluteStateNum, failStateCountDelta, failTimeDelta);
                statusOK = false;
            }

            if (testResult != ETestResult.NO_TEST_PERFORMED)
            {
                this.AccumulateSummaryData(CommandImpl.n_Test17, statusOK, failStateCountDelta, failTimeDelta);
            }
        }

        /// <summary>
        /// Runs the six mode-register timing checks of the rank's helper for the current sample and
        /// reports them as tests 18 to 23. The helper gets the trace-wide sample (chunk index plus
        /// offset) while messages get the absolute sample that also adds m_nFirstState. Each check
        /// resets its own pass flag before it runs.
        /// </summary>
        private void LPDDR2ModeRegTests(int nRank_p, uint nCurrentStateNum)
        {
            bool statusOK;
            uint failStateCountDelta;
            double failTimeDelta;

            double time = this.signal.TIME[nCurrentStateNum];
            // nCurrentStateNum is the chunk index cast to uint, so it also indexes TIME directly.
            uint stateNum = nCurrentStateNum + this.m_nSampleOffset + this.m_nFirstState;

            #region DoZQCLTest

            statusOK = true;
            ETestResult testResult = this.m_lpddr2ModeRegisterInfo[nRank_p].DoZQCLTest(time, nCurrentStateNum + this.m_nSampleOffset, out failTimeDelta, out failStateCountDelta);
            if (testResult == ETestResult.FAILED)
            {
                this.PushComplianceMessage(CommandImpl.n_Test18, stateNum, failStateCountDelta, failTimeDelta);
                statusOK = false;
            }
            if (testResult != ETestResult.NO_TEST_PERFORMED)
            {
                this.AccumulateSummaryData(CommandImpl.n_Test18, statusOK, failStateCountDelta, failTimeDelta);
            }

            #endregion

            #region DoZQCSTest

            statusOK = true;
            testResult = this.m_lpddr2ModeRegisterInfo[nRank_p].DoZQCSTest(time, nCurrentStateNum + this.m_nSampleOffset, out failTimeDelta, out failStateCountDelta);
            if (testResult == ETestResult.FAILED)
            {
                this.PushComplianceMessage(CommandImpl.n_Test19, stateNum, failStateCountDelta, failTimeDelta);
                statusOK = false;
            }
            if (testResult != ETestResult.NO_TEST_PERFORMED)
            {
                this.AccumulateSummaryData(CommandImpl.n_Test19, statusOK, failStateCountDelta, failTimeDelta);
            }

            #endregion

            #region DoZQInitTest

            statusOK = true;
            testResult = this.m_lpddr2ModeRegisterInfo[nRank_p].DoZQInitTest(time, nCurrentStateNum + this.m_nSampleOffset, out failTimeDelta, out failStateCountDelta);
            if (testResult == ETestResult.FAILED)
            {
                this.PushComplianceMessage(CommandImpl.n_Test20, stateNum, failStateCountDelta, failTimeDelta);
                statusOK = false;
            }
            if (testResult != ETestResult.NO_TEST_PERFORMED)
            {
                this.AccumulateSummaryData(CommandImpl.n_Test20, statusOK, failStateCountDelta, failTimeDelta);
            }

            #endregion

            #region DoZQResetTest

            statusOK = true;
            testResult = this.m_lpddr2ModeRegisterInfo[nRank_p].DoZQResetTest(time, nCurrentStateNum + this.m_nSampleOffset, out failTimeDelta, out failStateCountDelta);
            if (testResult == ETestResult.FAILED)
            {
                this.PushComplianceMessage(CommandImpl.n_Test21, stateNum, failStateCountDelta, failTimeDelta);
                statusOK = false;
            }
            if (testResult != ETestResult.NO_TEST_PERFORMED)
            {
                this.AccumulateSummaryData(CommandImpl.n_Test21, statusOK, failStateCountDelta, failTimeDelta);
            }

            #endregion

            #region DoMRWTest

            statusOK = true;
            testResult = this.m_lpddr2ModeRegisterInfo[nRank_p].DoMRWTest(time, nCurrentStateNum + this.m_nSampleOffset, this._singleEdgeCapture, out failTimeDelta, out failStateCountDelta);
            if (testResult == ETestResult.FAILED)
            {
                this.PushComplianceMessage(CommandImpl.n_Test22, stateNum, failStateCountDelta, failTimeDelta);
                statusOK = false;
            }
            if (testResult != ETestResult.NO_TEST_PERFORMED)
            {
                // MRW and MRR summaries record half the failing sample delta in both capture
                // modes, while the message keeps the full value; the capture mode itself is passed
                // to the helper.
                this.AccumulateSummaryData(CommandImpl.n_Test22, statusOK, failStateCountDelta / 2, failTimeDelta);
            }

            #endregion

            #region DoMRRTest

            statusOK = true;
            testResult = this.m_lpddr2ModeRegisterInfo[nRank_p].DoMRRTest(time, nCurrentStateNum + this.m_nSampleOffset, this._singleEdgeCapture, out failTimeDelta, out failStateCountDelta);
            if (testResult == ETestResult.FAILED)
            {
                this.PushComplianceMessage(CommandImpl.n_Test23, stateNum, failStateCountDelta, failTimeDelta);
                statusOK = false;
            }
            if (testResult != ETestResult.NO_TEST_PERFORMED)
            {
                this.AccumulateSummaryData(CommandImpl.n_Test23, statusOK, failStateCountDelta / 2, failTimeDelta);
            }

            #endregion
        }

        /// <summary>
        /// All-bank refresh recovery: asks the rank's helper whether this command comes too soon
        /// after the last all-bank refresh; results go to test 25.
        /// </summary>
        private void tREFCabTest(int nRank_p, long nCurrentStateNum)
        {
            bool statusOK = true;
            double failTimeDelta;
            uint failStateCountDelta;

            ETestResult testResult = this.m_refreshAllBankInfo[nRank_p].TesttRFCab(this.signal.TIME[nCurrentStateNum], (uint)nCurrentStateNum + this.m_nSampleOffset, out failTimeDelta, out failStateCountDelta);
            if (testResult == ETestResult.FAILED)
            {
                uint absoluteStateNum = (uint)nCurrentStateNum + this.m_nSampleOffset + this.m_nFirstState;
                this.PushComplianceMessage(CommandImpl.n_Test25, absoluteStateNum, failStateCountDelta, failTimeDelta);
                statusOK = false;
            }

            if (testResult != ETestResult.NO_TEST_PERFORMED)
            {
                this.AccumulateSummaryData(CommandImpl.n_Test25, statusOK, failStateCountDelta, failTimeDelta);
            }
        }

        /// <summary>
        /// Per-bank refresh recovery for one bank through the shared per-bank helper; results go to
        /// test 26.
        /// </summary>
        private void tREFCpbTest(int nRank, int nBank, long nCurrentStateNum)
        {
            bool statusOK = true;
            double failTimeDelta;
            uint failStateCountDelta;

            ETestResult testResult = this.m_refreshPerBankInfo.TesttRFCpb(nRank, nBank, this.signal.TIME[nCurrentStateNum], (uint)nCurrentStateNum + this.m_nSampleOffset, out failTimeDelta, out failStateCountDelta);
            if (testResult == ETestResult.FAILED)
            {
                uint absoluteStateNum = (uint)nCurrentStateNum + this.m_nSampleOffset + this.m_nFirstState;
                this.PushComplianceMessage(CommandImpl.n_Test26, absoluteStateNum, failStateCountDelta, failTimeDelta);
                statusOK = false;
            }

            if (testResult != ETestResult.NO_TEST_PERFORMED)
            {
                this.AccumulateSummaryData(CommandImpl.n_Test26, statusOK, failStateCountDelta, failTimeDelta);
            }
        }

        /// <summary>
        /// Fails when the gap since the rank's last refresh exceeds m_dtREFITimesNine. TestRefresh
        /// calls it before updating bank 0, so the gap ends at the new refresh; e.g. last refresh
        /// at 0, new one at 80 and a limit of 70 fail with a gap of 80.
        /// </summary>
        private void tREFI_DDR3_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            // refresh history is checked on bank 0 only
            if (!this.m_sHistory[nRank_p, 0].bRefreshValid) return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - m_sHistory[nRank_p, 0].dLastRefresh;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, 0].nLastRefresh;
            if (timeDelta > this.m_dtREFITimesNine)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test27, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test27, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Time since the rank's last long ZQ calibration against m_dtZQoper; short calibrations do
        /// not move this reference.
        /// </summary>
        private void tZQoperDDR3_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_normalOpLongCalDDR3[nRank_p].bIsValid) return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_normalOpLongCalDDR3[nRank_p].dTime;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_normalOpLongCalDDR3[nRank_p].nState;
            if (timeDelta < this.m_dtZQoper)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test28, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test28, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Time since the rank's last short calibration against m_dtZQCSddr3; long calibrations do
        /// not move this reference.
        /// </summary>
        private void tZQCSDDR3_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_normalOpShortCalDDR3[nRank_p].bIsValid) return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_normalOpShortCalDDR3[nRank_p].dTime;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_normalOpShortCalDDR3[nRank_p].nState;

            if (timeDelta < this.m_dtZQCSddr3)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test29, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test29, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Sample gap since the rank's previous mode set, halved on dual-edge captures, against
        /// m_ntMRD; it is called only from TestModeSet, so it measures mode set to mode set.
        /// </summary>
        private void tMRD_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_mrsDDR3[nRank_p].bIsValid)
                return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_mrsDDR3[nRank_p].dTime;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_mrsDDR3[nRank_p].nState;

            if (this._singleEdgeCapture)
            {
                if (stateCountDelta < this.m_ntMRD)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test30, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test30, statusOK, stateCountDelta, timeDelta);
            }
            else
            {
                if ((stateCountDelta/2) < this.m_ntMRD)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test30, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test30, statusOK, stateCountDelta/2, timeDelta);
            }
        }

        /// <summary>
        /// Time since the rank's last mode set against m_dtMOD, checked from TestModeSet,
        /// TestRefresh, TestPrecharge, TestActivate, TestWrite, TestRead and TestZQCal.
        /// </summary>
        private void tMOD_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_mrsDDR3[nRank_p].bIsValid)
                return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_mrsDDR3[nRank_p].dTime;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_mrsDDR3[nRank_p].nState;

            if (timeDelta < this.m_dtMOD)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test31, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test31, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Power-down entry too soon after a refresh: sample gap from the rank's last refresh (bank
        /// 0) to the CKE falling edge, halved on dual-edge captures, against m_ntREFPDEN.
        /// </summary>
        private void tREFPDEN_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_sHistory[nRank_p, 0].bRefreshValid) return;

            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, 0].nLastRefresh;
            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_sHistory[nRank_p, 0].dLastRefresh;

            if (this._singleEdgeCapture)
            {
                if (stateCountDelta < this.m_ntREFPDEN)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test32, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test32, statusOK, stateCountDelta, timeDelta);
            }
            else
            {
                if ((stateCountDelta/2) < this.m_ntREFPDEN)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test32, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test32, statusOK, stateCountDelta/2, timeDelta);
            }
        }

        /// <summary>
        /// Finds the smallest sample gap from any bank's last read to the power-down entry, with
        /// its time gap, then applies the capture-mode halving and m_ntRDPDEN. E.g. reads 40 and 12
        /// samples ago on two banks: 12 is used.
        /// </summary>
        private void tRDPDEN_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;
            Boolean readActive = false;

            // readActive marks that a first valid read seeded the minimum; later banks replace it
            // only when closer.
            for (int i = 0; i < this.NumberOfBanks; i++)
            {
                if (m_sHistory[nRank_p, i].bReadValid)
                {
                    if (!readActive)
                    {
                        stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, i].nLastRead;
                        timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_sHistory[nRank_p, i].dLastRead;
                    }
                    else
                    {
                        uint stateCountDeltaTemp = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, i].nLastRead;
                        if (stateCountDeltaTemp < stateCountDelta)
                        {
                            stateCountDelta = stateCountDeltaTemp;
                            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_sHistory[nRank_p, i].dLastRead;
                        }
                    }
                    readActive = true;
                }
            }
            if (!readActive) return;

            if (this._singleEdgeCapture)
            {
                if (stateCountDelta < this.m_ntRDPDEN)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test33, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test33, statusOK, stateCountDelta, timeDelta);
            }
            else
            {
                if ((stateCountDelta/2) < this.m_ntRDPDEN)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test33, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test33, statusOK, stateCountDelta/2, timeDelta);
            }
        }

        /// <summary>
        /// Same search over each bank's last write, checked against m_ntWRPDEN.
        /// </summary>
        private void tWRPDEN_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;
            Boolean writeActive = false;

            for (int i = 0; i < this.NumberOfBanks; i++)
            {
                if (m_sHistory[nRank_p, i].bWriteValid)
                {
                    if (!writeActive)
                    {
                        stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, i].nLastWrite;
                        timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_sHistory[nRank_p, i].dLastWrite;
                    }
                    else
                    {
                        uint stateCountDeltaTemp = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - m_sHistory[nRank_p, i].nLastWrite;
                        if (stateCountDeltaTemp < stateCountDelta)
                        {
                            stateCountDelta = stateCountDeltaTemp;
                            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_sHistory[nRank_p, i].dLastWrite;
                        }
                    }
                    writeActive = true;
                }
            }
            if (!writeActive) return;

            if (this._singleEdgeCapture)
            {
                if (stateCountDelta < this.m_ntWRPDEN)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test34, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test34, statusOK, stateCountDelta, timeDelta);
            }
            else
            {
                if ((stateCountDelta/2) < this.m_ntWRPDEN)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test34, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test34, statusOK, stateCountDelta/2, timeDelta);
            }
        }

        /// <summary>
        /// Activate too soon after the rank's last all-bank precharge, against m_dtRPab.
        /// </summary>
        private void tRPab_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_lpddr2PrechargeAllBanks[nRank_p].bIsValid)
                return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_lpddr2PrechargeAllBanks[nRank_p].dTime;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_lpddr2PrechargeAllBanks[nRank_p].nState;

            if (timeDelta < this.m_dtRPab)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test35, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test35, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Activate too soon after this bank's last precharge, against m_dtRPpb; it reads the same
        /// history as tRP_test with a different limit and test number.
        /// </summary>
        private void tRPpb_test(int nRank_p, int nBank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_sHistory[nRank_p, nBank_p].bPrechargeValid)
                return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_sHistory[nRank_p, nBank_p].dLastPrecharge;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_sHistory[nRank_p, nBank_p].nLastPrecharge;

            if (timeDelta < this.m_dtRPpb)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test36, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test36, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Asks the rank's reset tracker for the tXPR result; its out parameters come as state
        /// count then time, the reverse of the refresh and mode-register helpers.
        /// </summary>
        private void tXPR_test(int nRank, long nCurrentStateNum)
        {
            bool statusOK = true;
            double failTimeDelta;
            uint failStateCountDelta;
            ETestResult testResult = this.m_ddr3ResetInfo[nRank].Do_tXPRTest((uint)nCurrentStateNum + this.m_nSampleOffset, this.signal.TIME[nCurrentStateNum], out failStateCountDelta, out failTimeDelta);
            if (testResult == ETestResult.FAILED)
            {
                uint absoluteStateNum = (uint)nCurrentStateNum + this.m_nSampleOffset + this.m_nFirstState;
                this.PushComplianceMessage(CommandImpl.n_Test37, absoluteStateNum, failStateCountDelta, failTimeDelta);
                statusOK = false;
            }

            if (testResult != ETestResult.NO_TEST_PERFORMED)
            {
                this.AccumulateSummaryData(CommandImpl.n_Test37, statusOK, failStateCountDelta, failTimeDelta);
            }
        }

        /// <summary>
        /// Command after a DDR3-path self-refresh exit, measured from the exit's sample, in samples
        /// against m_ntXSDLL with the usual halving; called only from reads and writes.
        /// </summary>
        private void tXSDLL_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_ckeTransitionEventDDR3[nRank_p].EventIsValidSelfRefreshExit())
                return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_ckeTransitionEventDDR3[nRank_p].eventInfo.dTime;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_ckeTransitionEventDDR3[nRank_p].eventInfo.nState;

            if (this._singleEdgeCapture)
            {
                if (stateCountDelta < this.m_ntXSDLL)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test38, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test38, statusOK, stateCountDelta, timeDelta);
            }
            else
            {
                if ((stateCountDelta/2) < this.m_ntXSDLL)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test38, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test38, statusOK, stateCountDelta/2, timeDelta);
            }
        }

        /// <summary>
        /// Read or write after an exit from precharge power down, in time against m_dtXPDLL.
        /// </summary>
        private void tXPDLL_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_ckeTransitionEventDDR3[nRank_p].EventIsValidPrechargePowerDownExit())
                return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_ckeTransitionEventDDR3[nRank_p].eventInfo.dTime;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_ckeTransitionEventDDR3[nRank_p].eventInfo.nState;

            if (timeDelta < this.m_dtXPDLL)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test39, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test39, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Minimum time between CKE changes on the LPDDR path, measured from the rank's previous
        /// entry or exit and converted to samples by dividing by the sample interval rather than by
        /// subtracting indices.
        /// </summary>
        private void tCKE_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_ckeTransitionEventLPDDR[nRank_p].eventInfo.bIsValid)
                return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_ckeTransitionEventLPDDR[nRank_p].eventInfo.dTime;

            // E.g. 30 time units since the last event with an interval of 2.5 give 12 samples,
            // halved to 6 on dual-edge captures before comparison with m_ntCKE; the cast drops
            // fractions.
            stateCountDelta = (uint)(timeDelta / GetStateSampleInterval(nCurrentStateNumber_p));

            if (this._singleEdgeCapture)
            {
                if (stateCountDelta < this.m_ntCKE)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test40, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test40, statusOK, stateCountDelta, timeDelta);
            }
            else
            {
                if ((stateCountDelta/2) < this.m_ntCKE)
                {
                    statusOK = false;
                    this.PushComplianceMessage(CommandImpl.n_Test40, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
                }
                this.AccumulateSummaryData(CommandImpl.n_Test40, statusOK, stateCountDelta/2, timeDelta);
            }
        }

        /// <summary>
        /// At a self-refresh exit, fails when the rank stayed in self refresh for less than
        /// m_dtCKESR, measured from the entry time, which for a CAF-decoded entry already includes
        /// one sample interval.
        /// </summary>
        private void tCKESR_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_ckeTransitionEventLPDDR[nRank_p].EventIsValidSelfRefreshEntry())
                return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_ckeTransitionEventLPDDR[nRank_p].eventInfo.dTime;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_ckeTransitionEventLPDDR[nRank_p].eventInfo.nState;

            if (timeDelta < this.m_dtCKESR)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test41, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test41, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// At a deep power-down exit, fails when the time since entry is below m_dtDPD.
        /// </summary>
        private void tDPD_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_ckeTransitionEventLPDDR[nRank_p].EventIsValidDeepPowerDownEntry())
                return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_ckeTransitionEventLPDDR[nRank_p].eventInfo.dTime;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_ckeTransitionEventLPDDR[nRank_p].eventInfo.nState;

            if (timeDelta < this.m_dtDPD)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test42, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test42, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Command too soon after an LPDDR self-refresh exit, against m_dtXSR; the exit record is
        /// replaced only by the next CKE change, so each later command is checked against it again.
        /// </summary>
        private void tXSR_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_ckeTransitionEventLPDDR[nRank_p].EventIsValidSelfRefreshExit())
                return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_ckeTransitionEventLPDDR[nRank_p].eventInfo.dTime;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_ckeTransitionEventLPDDR[nRank_p].eventInfo.nState;

            if (timeDelta < this.m_dtXSR)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test43, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test43, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Command too soon after an exit from plain power down, against m_dtXP.
        /// </summary>
        private void tXP_test(int nRank_p, long nCurrentStateNumber_p)
        {
            uint thisAbsoluteStateNumber = (uint)nCurrentStateNumber_p + this.m_nSampleOffset + this.m_nFirstState;
            uint stateCountDelta = 0;
            double timeDelta = 0.0;
            Boolean statusOK = true;

            if (!this.m_ckeTransitionEventLPDDR[nRank_p].EventIsValidPowerDownExit())
                return;

            timeDelta = this.signal.TIME[nCurrentStateNumber_p] - this.m_ckeTransitionEventLPDDR[nRank_p].eventInfo.dTime;
            stateCountDelta = (uint)nCurrentStateNumber_p + this.m_nSampleOffset - this.m_ckeTransitionEventLPDDR[nRank_p].eventInfo.nState;
            if (timeDelta < this.m_dtXP)
            {
                statusOK = false;
                this.PushComplianceMessage(CommandImpl.n_Test44, thisAbsoluteStateNumber, stateCountDelta, timeDelta);
            }
            this.AccumulateSummaryData(CommandImpl.n_Test44, statusOK, stateCountDelta, timeDelta);
        }

        /// <summary>
        /// Adds one evaluation to the test's summary row: integer division by 100 gives the row,
        /// e.g. 1200 would map to row 12, which must be below NUMBEROFTESTS. Failures add to the
        /// failure count and sums; minimum and maximum sample counts and times take every
        /// evaluation, passing or not.
        /// </summary>
        private void AccumulateSummaryData(uint nTestNumber_p, Boolean bPass_p, uint nCycles_p, double dTime_p)
        {
            nTestNumber_p = nTestNumber_p / 100;
            m_MyTestSummary[nTestNumber_p].nOccurrences++;
            if (!bPass_p)
            {
                m_MyTestSummary[nTestNumber_p].nFailures++;
                m_MyTestSummary[nTestNumber_p].nSumFailureStateCount += nCycles_p;
                m_MyTestSummary[nTestNumber_p].dSumFailureTime += dTime_p;
            }

            // Min and max use the value passed in, which the halving checks give already halved.
            if (nCycles_p < m_MyTestSummary[nTestNumber_p].nMinStateCount)
                m_MyTestSummary[nTestNumber_p].nMinStateCount = nCycles_p;

            if (dTime_p < m_MyTestSummary[nTestNumber_p].dMinTime)
                m_MyTestSummary[nTestNumber_p].dMinTime = dTime_p;

            if (nCycles_p > m_MyTestSummary[nTestNumber_p].nMaxStateCount)
                m_MyTestSummary[nTestNumber_p].nMaxStateCount = nCycles_p;

            if (dTime_p > m_MyTestSummary[nTestNumber_p].dMaxTime)
                m_MyTestSummary[nTestNumber_p].dMaxTime = dTime_p;
        }

        /// <summary>
        /// Event-count variant: updates occurrences, failures and the event-count sum and minimum,
        /// leaving the time and state-count fields alone.
        /// </summary>
        private void AccumulateSummaryData(uint nTestNumber_p, Boolean bPass_p, int nEventCount_p)
        {
            nTestNumber_p = nTestNumber_p / 100;
            m_MyTestSummary[nTestNumber_p].nOccurrences++;
            if (!bPass_p)
            {
                m_MyTestSummary[nTestNumber_p].nFailures++;
                m_MyTestSummary[nTestNumber_p].nSumFailureEventCount += nEventCount_p;
            }

            if (nEventCount_p < m_MyTestSummary[nTestNumber_p].nMinEventCount)
                m_MyTestSummary[nTestNumber_p].nMinEventCount = nEventCount_p;
        }

        // push an error onto the stack
        private void PushComplianceMessage(uint nTestNumber_p, uint nStateNumber_p, uint nStateCount_p, double dTime_p)
        {
            // Stores one message unless the test already has 249 failures counted; callers push
            // before AccumulateSummaryData increments nFailures, so with 248 earlier failures the
            // message is kept and with 249 it is dropped.
            uint nTestNumberOnly = nTestNumber_p / 100;

            if ((m_MyTestSummary[nTestNumberOnly].nFailures + 1) < MAX_FAILURES_PER_TEST)
            {
                m_MyComplianceMessage[m_nComplianceIndex].nTestNumber = nTestNumberOnly;
                m_MyComplianceMessage[m_nComplianceIndex].nStateNumber = nStateNumber_p;
                m_MyComplianceMessage[m_nComplianceIndex].nStateCount = nStateCount_p;
                m_MyComplianceMessage[m_nComplianceIndex].dTime = dTime_p;
                m_MyComplianceMessage[m_nComplianceIndex].nDeltaCount = 0;
                m_nComplianceIndex++;
            }
        }

        // special version of the push sequence that uses an extra parameter to note usage
        private void PushComplianceMessage(uint nTestNumber_p, uint nStateNumber_p, uint nStateCount_p, int nDeltaCount)
        {
            // Variant that stores an event-count delta in nDeltaCount and writes no time, under
            // the same per-test cap.
            uint nTestNumberOnly = nTestNumber_p / 100;

            if ((m_MyTestSummary[nTestNumberOnly].nFailures + 1) < MAX_FAILURES_PER_TEST)
            {
                m_MyComplianceMessage[m_nComplianceIndex].nTestNumber = nTestNumberOnly;
                m_MyComplianceMessage[m_nComplianceIndex].nStateNumber = nStateNumber_p;
                m_MyComplianceMessage[m_nComplianceIndex].nStateCount = nStateCount_p;
                m_MyComplianceMessage[m_nComplianceIndex].nDeltaCount = nDeltaCount;
                m_nComplianceIndex++;
            }
        }

    }
}
