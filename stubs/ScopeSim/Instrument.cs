// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// The instrument: its settings, error queue, acquisitions, and the execution of SCPI commands.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ScopeSim
{
    /// <summary>A SCPI error, which goes on the error queue.</summary>
    public sealed class ScpiException : Exception
    {
        public readonly int Code;

        public ScpiException(int code, string message)
            : base(message)
        {
            Code = code;
        }
    }

    /// <summary>
    /// The simulated scope; not thread-safe by itself (ScopeServer runs one line at a time under a lock).
    /// A command that is not special is kept as a setting under its short header; its query answers it.
    /// </summary>
    public sealed class Instrument
    {
        public const string DefaultIdn = "KEYSIGHT TECHNOLOGIES,DSO90254A,MY00000001,06.70.00901";
        const string SetupMarker = "# ScopeSim setup";
        static readonly string[] FuncOps = { "ADD", "SUBT", "MULT", "DIV", "INV", "ABS", "MAGN", "DIFF", "INT", "AVER", "FFTM" };
        static readonly string[] ImageFormats = { "GIF", "PNG", "BMP", "BMP8", "JPG", "JPEG", "TIF", "TIFF" };

        /// <summary>
        /// Defaults of the settings the project reads ('#' stands for a number). "=KEY" is the value of another
        /// setting, "xF KEY" F times it: time ranges are 10 scales, channel ranges 8 (divisions on screen).
        /// </summary>
        static readonly Dictionary<string, string> Defaults = new Dictionary<string, string>
        {
            { "DISP", "1" }, { "*ESE", "0" }, { "*SRE", "0" }, { "SYST:HEAD", "0" }, { "SYST:LONG", "0" },
            { "TIM:SCAL", "5E-09" }, { "TIM:RANG", "x10 TIM:SCAL" }, { "TIM:POS", "0" }, { "TIM:REF", "CENT" }, { "TIM:VIEW", "MAIN" },
            { "TIM:WIND:SCAL", "x0.1 TIM:SCAL" }, { "TIM:WIND:RANG", "x10 TIM:WIND:SCAL" }, { "TIM:WIND:POS", "=TIM:POS" },
            { "ACQ:POIN", "5000" }, { "ACQ:AVER", "0" }, { "ACQ:AVER:COUN", "16" }, { "ACQ:MODE", "RTIM" }, { "ACQ:INT", "1" },
            { "CHAN#:DISP", "0" }, { "CHAN#:SCAL", "2E-01" }, { "CHAN#:RANG", "x8 CHAN#:SCAL" }, { "CHAN#:OFFS", "0" },
            { "CHAN#:INP", "DC50" }, { "CHAN#:PROB", "1" }, { "CHAN#:UNIT", "VOLT" }, { "CHAN#:BWL", "0" },
            { "FUNC#:DISP", "0" }, { "FUNC#:VERT", "AUTO" }, { "FUNC#:VERT:RANG", "=CHAN1:RANG" }, { "FUNC#:VERT:OFFS", "=CHAN1:OFFS" },
            { "FUNC#:HOR:RANG", "=TIM:RANG" }, { "FUNC#:HOR:POS", "=TIM:POS" },
            { "WMEM#:DISP", "0" }, { "WMEM#:YRAN", "=CHAN1:RANG" }, { "WMEM#:YOFF", "=CHAN1:OFFS" }, { "WMEM#:XRAN", "=TIM:RANG" }, { "WMEM#:XOFF", "=TIM:POS" },
            { "MEAS:STAT", "1" }, { "MEAS:SOUR", "CHAN1" }, { "MEAS:WIND", "AUTO" },
            { "MEAS:JITT:TREN", "0" }, { "MEAS:JITT:SPEC", "0" }, { "MEAS:JITT:STAT", "0" },
            { "MEAS:JITT:TREN:VERT:RANG", "1E-10" }, { "MEAS:JITT:TREN:VERT:OFFS", "0" }, { "MEAS:JITT:SPEC:VERT:RANG", "1E-11" },
            { "MEAS:JITT:SPEC:VERT:OFFS", "5E-12" }, { "MEAS:JITT:SPEC:HOR:RANG", "1E+09" }, { "MEAS:JITT:SPEC:HOR:POS", "5E+08" },
            { "WAV:SOUR", "CHAN1" }, { "WAV:FORM", "WORD" }, { "WAV:BYT", "MSBF" }, { "WAV:VIEW", "ALL" }, { "WAV:STR", "1" },
            { "DISP:CGR", "0" }, { "DISP:PERS", "MIN" }, { "DISP:CONN", "1" }, { "DISP:ANN#", "0" }, { "HARD:INKS", "0" },
            { "HIST:MODE", "OFF" }, { "HIST:AXIS", "VERT" }, { "HIST:WIND:SOUR", "CHAN1" }, { "HIST:SCAL:SIZE", "2" },
            { "MTES:ENAB", "0" }, { "MTES:SOUR", "CHAN1" }, { "MTES:RUM", "FOR" }, { "MTES:RUM:SOF", "0" }, { "MTES:SCAL:BIND", "0" },
            { "MARK:MODE", "OFF" }, { "TRIG:MODE", "EDGE" }, { "TRIG:SWE", "TRIG" }, { "TRIG:EDGE:SOUR", "CHAN1" }, { "TRIG:EDGE:SLOP", "POS" },
        };

        /// <summary>The *IDN? answer (the --idn option, :SIMulate:IDN).</summary>
        public string Idn = DefaultIdn;
        /// <summary>Print each line and its answer on the console.</summary>
        public bool Log;

        string mOptions = "EZJ,EZP,DEA";
        readonly Dictionary<string, string> mSettings = new Dictionary<string, string>();
        readonly ChannelSignal[] mSignals = { null, new ChannelSignal(), new ChannelSignal(), new ChannelSignal(), new ChannelSignal() };
        readonly Queue<KeyValuePair<int, string>> mErrors = new Queue<KeyValuePair<int, string>>();
        readonly List<MeasStats> mMeasList = new List<MeasStats>();
        readonly Dictionary<string, Thresholds> mThresholds = new Dictionary<string, Thresholds>();
        readonly Dictionary<string, Waveform> mMemories = new Dictionary<string, Waveform>();
        readonly Dictionary<string, Waveform> mCache = new Dictionary<string, Waveform>();
        MaskTest mMask;
        Waveform[] mPool;
        string mPoolKey;
        string mDiskDir = Environment.CurrentDirectory;
        byte[] mBlock;
        long mAcquisitions;
        bool mRunning;
        int mDepth;

        public Instrument()
        {
            mSignals[1].Function = mSignals[2].Function = "SQU";
            mSignals[2].Frequency = 50e6;
            Reset();
        }

        /// <summary>Runs one line (commands separated by ';'); returns the answers of its queries as one line with "\n", or null.</summary>
        public byte[] Execute(string line)
        {
            MemoryStream answer = new MemoryStream();
            bool any = false;
            foreach (string part in Scpi.Split(line.Trim(), ';'))
            {
                int space = part.IndexOfAny(new char[] { ' ', '\t' });
                string header = space < 0 ? part : part.Substring(0, space);
                string text = null;
                mBlock = null;
                try
                {
                    if (part.Length > 0)
                        text = Run(Scpi.ShortHeader(header.TrimEnd('?')), space < 0 ? string.Empty : part.Substring(space + 1).Trim(), header.EndsWith("?"));
                }
                catch (ScpiException e)
                {
                    PushError(e.Code, e.Message);
                }
                catch (Exception e)
                {
                    PushError(-200, "Execution error; " + e.Message);
                }
                if (!header.EndsWith("?"))
                    continue;
                byte[] reply = mBlock ?? Encoding.UTF8.GetBytes(text ?? string.Empty);
                if (any)
                    answer.WriteByte((byte)';');
                answer.Write(reply, 0, reply.Length);
                any = true;
            }
            if (Log)
                Console.WriteLine("> " + line + (any ? "\n< " + (answer.Length > 300 ? answer.Length + " bytes" : Encoding.UTF8.GetString(answer.ToArray())) : string.Empty));
            answer.WriteByte((byte)'\n');
            return any ? answer.ToArray() : null;
        }

        string Run(string h, string args, bool query)
        {
            List<string> a = Scpi.Args(args);
            h = Alias(h);
            string p = Pattern(h);
            int n = Number(h);
            if (!query)
                mCache.Clear();
            switch (query ? p + "?" : p)
            {
                case "*IDN?": return Idn;
                case "*OPC?": return "1";
                case "*OPT?": case "SIM:OPT?": return mOptions;
                // *ESR? and *STB? always answer 0 here, so errors and *OPC never show in the
                // status registers. IEEE 488.2 and SCPI instruments report their set event bits
                // there, and a non-empty error queue in the status byte, so a client of this stub
                // sees errors only by polling :SYST:ERR?.
                case "*ESR?": case "*STB?": case "*TST?": return "0";
                // *OPC returns without setting anything here. Under IEEE 488.2 it sets the
                // operation-complete bit of the event status register once pending operations
                // finish, and *ESR? would then show that bit.
                case "*OPC": case "*WAI": return null;
                case "*RST": case "SYST:PRES": Reset(); return null;
                case "*CLS": mErrors.Clear(); return null;
                case "SYST:ERR?": return NextError(a.Count > 0 && Scpi.NormalizeWord(a[0]) == "STR");
                case "SYST:DATA:VAL?": return a.Count > 0 && Scpi.Unquote(a[0]).ToUpperInvariant() == "FRAM:VERS" ? "1" : "0";
                case "SIM:IDN?": return Scpi.Quote(Idn);
                case "SIM:IDN": Idn = Scpi.Unquote(args); return null;
                case "SIM:OPT": mOptions = Scpi.Unquote(args); return null;
                case "RUN": mRunning = true; return null;
                case "STOP": mRunning = false; return null;
                case "*TRG": case "SING": case "DIG": Acquire(true); mRunning = false; return null;
                case "CDIS":
                case "MEAS:STAT:RES":
                    foreach (MeasStats m in mMeasList)
                        m.Reset();
                    if (p == "CDIS")
                        mMask.Waveforms = mMask.Ticks = 0;
                    return null;
                case "AUT": case "AUT:VERT": Autoscale(a, p == "AUT:VERT"); return null;
                case "MEAS:CLE": mMeasList.Clear(); return null;
                case "MEAS:RES?": return Results();
                case "MEAS:DEF": Define(a); return null;
                case "MEAS:DEF?":
                    string kind = Scpi.NormalizeWord(Arg(a, 0));
                    return kind == "THR" ? Thr(a.Count > 1 ? Scpi.NormalizeWord(a[1]) : string.Empty).ToString() : Generic("MEAS:DEF:" + kind, string.Empty, true);
                case "ACQ:SRAT?": return Scpi.Fmt(Num("ACQ:POIN") / Num("TIM:RANG"));
                case "WAV:DATA?": case "WAV:POIN?": case "WAV:XINC?": case "WAV:XOR?": case "WAV:YINC?": case "WAV:YOR?": case "WAV:PRE?": case "WAV:COUN?":
                    return WaveQuery(p);
                case "DISP:DATA?": mBlock = Block(Screen(a, 0, "PNG")); return null;
                case "DISK:SIM":
                    string image = DiskFiles.MapPath(Arg(a, 0), mDiskDir);
                    DiskFiles.MakeFolder(image);
                    File.WriteAllBytes(image, Screen(a, 1, Path.GetExtension(image).TrimStart('.').ToUpperInvariant()));
                    return null;
                case "DISK:STOR": Store(Scpi.NormalizeWord(Arg(a, 0)), DiskFiles.MapPath(Arg(a, 1), mDiskDir), a.Count > 2 ? a[2] : null); return null;
                case "DISK:LOAD": Load(a); return null;
                case "DISK:PWD?": case "DISK:CDIR?": return Scpi.Quote(mDiskDir);
                case "DISK:CDIR":
                    string dir = DiskFiles.MapPath(Arg(a, 0), mDiskDir);
                    if (!Directory.Exists(dir))
                        throw new ScpiException(-256, "File name not found");
                    mDiskDir = Path.GetFullPath(dir);
                    return null;
                case "STOR": StoreMemory(Scpi.NormalizeWord(Arg(a, 1)), Wave(Arg(a, 0)).Copy()); return null;
                case "WMEM#:SAVE": StoreMemory("WMEM" + n, Wave(Arg(a, 0)).Copy()); return null;
                case "MTES:STAR":
                    mMask.Started = mMask.Running = mRunning = true;
                    mMask.Waveforms = mMask.Ticks = 0;
                    mSettings["MTES:ENAB"] = "1";
                    return null;
                case "MTES:STOP": mMask.Running = false; return null;
                case "MTES:LOAD":
                case "MTES:ALIG":
                    mSettings["MTES:ENAB"] = "1";
                    Align();
                    return p == "MTES:LOAD" ? Generic(h, args, false) : null;
                case "MTES:RUM":
                    string mode = Scpi.NormalizeWord(Arg(a, 0));
                    if (mode != "FOR" && mode != "WAV" && mode != "TIME" && mode != "UI")
                        throw new ScpiException(-224, "Illegal parameter value");
                    mMask.Limit = mode == "FOR" ? 0 : Positive(a, 1, false);
                    mMask.Mode = mode;
                    return Generic(h, args, false);
                case "MTES:COUN:RES": mMask.Waveforms = 0; return null;
                case "MTES:NREG?": return MaskTest.Regions.ToString(Scpi.Inv);
                case "MTES:RUN?": case "MTES:COUN:WAV?": case "MTES:COUN:UI?": case "MTES:COUN:FAIL?": case "MTES:COUN:HITS?": case "MTES:COUN:FWAV?":
                    return MaskCount(p, a);
                case "MTES:SCAL:X#?": return Scpi.Fmt(mMask.X1);
                case "MTES:SCAL:XDEL?": return Scpi.Fmt(mMask.XDelta);
                case "MTES:SCAL:Y#?": return Scpi.Fmt(n == 1 ? mMask.Y1 : mMask.Y2);
                case "MTES:SCAL:X#": mMask.X1 = NumArg(a, 0); return null;
                case "MTES:SCAL:XDEL": mMask.XDelta = Positive(a, 0, false); return null;
                case "MTES:SCAL:Y#":
                    // With BIND on, moving Y1 or Y2 slides the whole mask; with it off, the mask stretches.
                    double delta = NumArg(a, 0) - (n == 1 ? mMask.Y1 : mMask.Y2);
                    bool bind = Scpi.IsTrue(Get("MTES:SCAL:BIND"));
                    mMask.Y1 += n == 1 || bind ? delta : 0;
                    mMask.Y2 += n == 2 || bind ? delta : 0;
                    return null;
            }
            if (p.StartsWith("SIM:CHAN#:"))
                return Simulate(n, h.Substring(h.LastIndexOf(':') + 1), a, query);
            if (query && h.StartsWith("MEAS:HIST:"))
                return Histogram(h.Substring(10));
            string[] nodes = h.Split(':');
            string measurement = nodes.Length == 2 && nodes[0] == "MEAS" ? Regex.Replace(nodes[1], @"\d+$", string.Empty) : string.Empty;
            if (Measurements.Titles.ContainsKey(measurement))
                return MeasureCommand(measurement, a, query);
            if (!query && SetNumeric(p, n, a, args))
                return null;
            if (!query && p.StartsWith("FUNC#:") && Array.IndexOf(FuncOps, nodes[1]) >= 0)
                foreach (string op in FuncOps)
                    mSettings.Remove("FUNC" + n + ":" + op);
            return Generic(h, args, query);
        }

        string Generic(string h, string args, bool query)
        {
            // Any command header is accepted and kept as a setting without error, and a command
            // with no argument is silently ignored. A SCPI instrument rejects a header it does not
            // know with -113, "Undefined header"; here that error comes only from a query of a
            // header that was never set and has no default.
            if (query && Get(h) == null)
                throw new ScpiException(-113, "Undefined header");
            if (query)
                return Get(h);
            if (args.Length > 0)
                mSettings[h] = Scpi.NormalizeValue(args);
            return null;
        }

        static string Alias(string h)
        {
            string n = Number(h).ToString(Scpi.Inv);
            switch (Pattern(h))
            {
                case "MTES:RUNN": return "MTES:RUN";
                case "SYST:ERR:NEXT": return "SYST:ERR";
                case "TIM:WIND:DEL": return "TIM:WIND:POS";
                case "CHAN#:VERT:RANG": return "CHAN" + n + ":RANG";
                case "CHAN#:VERT:OFFS": return "CHAN" + n + ":OFFS";
                case "CHAN#:VERT:SCAL": return "CHAN" + n + ":SCAL";
                case "CHAN#:HOR:RANG": return "TIM:RANG";
                case "CHAN#:HOR:POS": return "TIM:POS";
                case "CHAN#:HOR:SCAL": return "TIM:SCAL";
            }
            return h;
        }

        static string Pattern(string h)
        {
            return Regex.Replace(h, @"\d+", "#");
        }

        static int Number(string h)
        {
            Match m = Regex.Match(h, @"\d{1,5}");
            return m.Success ? int.Parse(m.Value, Scpi.Inv) : 0;
        }

        static string Arg(List<string> a, int i)
        {
            if (i >= a.Count || a[i].Length == 0)
                throw new ScpiException(-109, "Missing parameter");
            return a[i];
        }

        static double NumArg(List<string> a, int i)
        {
            double v;
            if (!Scpi.TryNumber(Arg(a, i), out v))
                throw new ScpiException(-104, "Data type error");
            return v;
        }

        static double Positive(List<string> a, int i, bool zeroAllowed)
        {
            double v = NumArg(a, i);
            if (v < 0 || (v == 0 && !zeroAllowed))
                throw new ScpiException(-222, "Data out of range");
            return v;
        }

        void PushError(int code, string message)
        {
            // Once 30 errors wait, each new one is dropped without a trace. The SCPI standard
            // instead replaces the newest entry of a full queue with -350, "Queue overflow".
            if (mErrors.Count < 30)
                mErrors.Enqueue(new KeyValuePair<int, string>(code, message));
        }

        string NextError(bool withText)
        {
            KeyValuePair<int, string> e = mErrors.Count > 0 ? mErrors.Dequeue() : new KeyValuePair<int, string>(0, "No error");
            return withText ? e.Key + ",\"" + e.Value + "\"" : e.Key.ToString(Scpi.Inv);
        }

        /// <summary>*RST and :SYST:PRESet: all settings back to their defaults. The simulated signals stay as they are.</summary>
        void Reset()
        {
            mSettings.Clear();
            mMeasList.Clear();
            mThresholds.Clear();
            mThresholds[string.Empty] = new Thresholds();
            mMask = new MaskTest();
            mMemories.Clear();
            mCache.Clear();
            mPoolKey = null;
            mRunning = true;
        }

        string Get(string key)
        {
            string value;
            return mSettings.TryGetValue(key, out value) ? value : Default(key);
        }

        double Num(string key)
        {
            double v;
            return Scpi.TryNumber(Get(key), out v) ? v : double.NaN;
        }

        void Put(string key, double value)
        {
            mSettings[key] = Scpi.Fmt(value);
        }

        string Default(string h)
        {
            int n = Number(h);
            string p = Pattern(h), value;
            if (!Defaults.TryGetValue(p, out value) || ((p.StartsWith("CHAN#") || p.StartsWith("WMEM#")) && (n < 1 || n > 4)))
                return null;
            if (p == "CHAN#:DISP")
                return n <= 2 ? "1" : "0";
            string other = value.Substring(value.IndexOf(' ') + 1).Replace("#", n.ToString(Scpi.Inv));
            if (value.StartsWith("="))
                return Get(value.Substring(1));
            return value.StartsWith("x") ? Scpi.Fmt(double.Parse(value.Substring(1, value.IndexOf(' ') - 1), Scpi.Inv) * Num(other)) : value;
        }

        /// <summary>Settings that are numbers the sim works with; a scale and its range are kept together.</summary>
        bool SetNumeric(string p, int n, List<string> a, string args)
        {
            string root = p.StartsWith("CHAN#") ? "CHAN" + n : p.Substring(0, Math.Max(0, p.LastIndexOf(':')));
            double factor = p.StartsWith("CHAN#") ? 8 : 10;
            switch (p)
            {
                case "TIM:SCAL": case "TIM:WIND:SCAL": case "CHAN#:SCAL":
                case "TIM:RANG": case "TIM:WIND:RANG": case "CHAN#:RANG":
                    double v = Positive(a, 0, false);
                    Put(root + ":SCAL", p.EndsWith("SCAL") ? v : v / factor);
                    Put(root + ":RANG", p.EndsWith("SCAL") ? v * factor : v);
                    return true;
                case "TIM:POS": case "TIM:WIND:POS": case "CHAN#:OFFS":
                    Put(p.StartsWith("CHAN#") ? root + ":OFFS" : p, NumArg(a, 0));
                    return true;
                case "ACQ:POIN": case "ACQ:SRAT":
                    if (!Scpi.IsIdentifier(args))
                        mSettings["ACQ:POIN"] = Scpi.FmtInt((long)Math.Max(16, Math.Min(4e6, Math.Round(p == "ACQ:POIN" ? NumArg(a, 0) : Positive(a, 0, false) * Num("TIM:RANG")))));
                    return true;
                case "ACQ:AVER:COUN":
                    mSettings[p] = Scpi.FmtInt((long)Math.Max(1, Math.Min(65536, Math.Round(NumArg(a, 0)))));
                    return true;
            }
            return false;
        }

        /// <summary>:SIMulate:CHANn:FUNCtion|FREQuency|AMPLitude|OFFSet|RISetime|JITTer|NOISe: the signal of a channel.</summary>
        string Simulate(int n, string node, List<string> a, bool query)
        {
            int i = Array.IndexOf(new string[] { "FUNC", "FREQ", "AMPL", "OFFS", "RIS", "JITT", "NOIS" }, node);
            if (n < 1 || n > 4 || i < 0)
                throw new ScpiException(-113, "Undefined header");
            ChannelSignal s = mSignals[n];
            double[] values = { 0, s.Frequency, s.Amplitude, s.Offset, s.RiseTime, s.Jitter, s.Noise };
            if (query)
                return i == 0 ? s.Function : Scpi.Fmt(values[i]);
            string function = i == 0 ? Scpi.NormalizeWord(Arg(a, 0)) : s.Function;
            if (function != "SQU" && function != "SINE" && function != "NONE")
                throw new ScpiException(-224, "Illegal parameter value");
            s.Function = function;
            if (i > 0)
                values[i] = i == 3 ? NumArg(a, 0) : Positive(a, 0, i != 1);
            s.Frequency = values[1];
            s.Amplitude = values[2];
            s.Offset = values[3];
            s.RiseTime = values[4];
            s.Jitter = values[5];
            s.Noise = values[6];
            return null;
        }

        // ---- Acquisitions and records ----

        /// <summary>One acquisition: new records, and one more sample in the statistics of each active measurement.</summary>
        void Acquire(bool countForMask)
        {
            mAcquisitions++;
            mCache.Clear();
            foreach (MeasStats m in mMeasList)
                m.Add(MeasureSafe(m.Name, m.Sources));
            if (countForMask && mMask.Started)
                mMask.Waveforms++;
        }

        /// <summary>A running scope acquires all the time, so a measurement query then sees a new acquisition.</summary>
        void EnsureFresh()
        {
            if (mRunning)
                Acquire(false);
        }

        /// <summary>The record of a source: CHAN1-4, FUNC1-16, WMEM1-4 (a copy of CHAN1 until loaded) or MTR (jitter trend).</summary>
        Waveform Wave(string source)
        {
            string src = Scpi.NormalizeWord(Scpi.Unquote(source));
            int n = Number(src);
            Waveform w;
            if (mCache.TryGetValue(src, out w))
                return w;
            if (mDepth > 8)
                throw new ScpiException(-222, "Data out of range; sources refer to each other");
            mDepth++;
            try
            {
                if (Regex.IsMatch(src, "^CHAN[1-4]$"))
                    w = ChannelRecord(n, mAcquisitions, int.MaxValue);
                else if (Regex.IsMatch(src, "^FUNC([1-9]|1[0-6])$"))
                    w = FunctionRecord(n);
                else if (Regex.IsMatch(src, "^WMEM[1-4]$"))
                    w = mMemories.ContainsKey(src) ? mMemories[src] : Wave("CHAN1");
                else if (src == "MTR")
                    w = TrendRecord();
                else
                    throw new ScpiException(-222, "Data out of range; no source " + src);
            }
            finally
            {
                mDepth--;
            }
            mCache[src] = w;
            return w;
        }

        /// <summary>Channel n over the time base (:ACQ:POINts points over :TIM:RANGe around :TIM:POSition), clipped to the screen.</summary>
        Waveform ChannelRecord(int n, long acquisition, int maxPoints)
        {
            string c = "CHAN" + n;
            int points = (int)Math.Min(maxPoints, Num("ACQ:POIN"));
            Waveform w = new Waveform();
            w.XInc = Num("TIM:RANG") / points;
            w.XOrg = Num("TIM:POS") - Num("TIM:RANG") / 2;
            w.YRange = Num(c + ":RANG");
            w.YCenter = Num(c + ":OFFS");
            w.ScreenScaled = true;
            double noiseScale = Scpi.IsTrue(Get("ACQ:AVER")) ? 1 / Math.Sqrt(Num("ACQ:AVER:COUN")) : 1;
            w.Y = mSignals[n].Generate(acquisition, n, w.XOrg, w.XInc, points, noiseScale);
            for (int i = 0; i < w.Y.Length; i++)
                w.Y[i] = Math.Max(w.YCenter - w.YRange / 2, Math.Min(w.YCenter + w.YRange / 2, w.Y[i]));
            return w;
        }

        /// <summary>FUNCn: its operator (ADD, SUBT, MULT, DIV, INV, ABS; others copy) on its sources; undefined: a copy of CHAN1.</summary>
        Waveform FunctionRecord(int n)
        {
            string op = "MAGN", value;
            List<string> sources = new List<string> { "CHAN1" };
            foreach (string candidate in FuncOps)
            {
                if (mSettings.TryGetValue("FUNC" + n + ":" + candidate, out value) && Scpi.Args(value).Count > 0)
                {
                    op = candidate;
                    sources = Scpi.Args(value);
                }
            }
            Waveform w = Wave(sources[0]).Copy();
            Waveform other = sources.Count > 1 ? Wave(sources[1]) : w;
            for (int i = 0; i < w.Count; i++)
            {
                double y = w.Y[i], z = i < other.Count ? other.Y[i] : double.NaN;
                // FFTM, DIFF and INT pass the first source through unchanged here, while the scope
                // computes an FFT magnitude, a derivative or an integral for them.
                w.Y[i] = op == "INV" ? -y : op == "ABS" ? Math.Abs(y) : op == "ADD" ? y + z : op == "SUBT" ? y - z : op == "MULT" ? y * z : op == "DIV" ? y / z : y;
            }
            w.ScreenScaled = false;
            w.YRange = Num("FUNC" + n + ":VERT:RANG");
            w.YCenter = Num("FUNC" + n + ":VERT:OFFS");
            return w;
        }

        /// <summary>MTRend: the TIE of each rising edge of the measurement source, held until the next edge; holes before the first.</summary>
        Waveform TrendRecord()
        {
            string src = Sources(new List<string>(), 1)[0];
            List<double> times, ties;
            Measurements.Tie(Measurements.Edges(Wave(src), Thr(src)), out times, out ties);
            Waveform w = Wave(src).Copy();
            w.InSeconds = true;
            w.ScreenScaled = false;
            w.YRange = Num("MEAS:JITT:TREN:VERT:RANG");
            w.YCenter = Num("MEAS:JITT:TREN:VERT:OFFS");
            for (int i = 0, k = -1; i < w.Count; i++)
            {
                while (k + 1 < ties.Count && times[k + 1] <= w.Time(i))
                    k++;
                w.Y[i] = k < 0 ? double.NaN : ties[k];
            }
            return w;
        }

        string WaveQuery(string p)
        {
            Waveform w = Wave(Get("WAV:SOUR"));
            string format = Get("WAV:FORM");
            double inc, org;
            w.Scale(format != "BYTE", out inc, out org);
            switch (p)
            {
                case "WAV:DATA":
                    byte[] data = w.Encode(format, Get("WAV:BYT") == "LSBF");
                    mBlock = format == "ASC" ? data : Block(data);
                    return null;
                case "WAV:POIN": return Scpi.FmtInt(w.Count);
                case "WAV:XINC": return Scpi.Fmt(w.XInc);
                case "WAV:XOR": return Scpi.Fmt(w.XOrg);
                case "WAV:YINC": return Scpi.Fmt(inc);
                case "WAV:YOR": return Scpi.Fmt(org);
                case "WAV:COUN": return "1";
            }
            string[] idn = (Idn + ",,").Split(',');
            // The date and time fields of this preamble are constant text, not the date and time
            // of the acquisition as on the scope.
            return string.Join(",", new string[]
            {
                format == "ASC" ? "0" : format == "BYTE" ? "1" : "2", "1", Scpi.FmtInt(w.Count), "1", Scpi.Fmt(w.XInc), Scpi.Fmt(w.XOrg), "0",
                Scpi.Fmt(inc), Scpi.Fmt(org), "0", "1", Scpi.Fmt(w.Count * w.XInc), Scpi.Fmt(w.XOrg + w.Count * w.XInc / 2), Scpi.Fmt(w.YRange),
                Scpi.Fmt(w.YCenter), "\"01 JAN 2024\"", "\"00:00:00:00\"", Scpi.Quote(idn[1] + ":" + idn[2]), "0", "100", "2", w.InSeconds ? "2" : "1", "2.5E+09", "0",
            });
        }

        static byte[] Block(byte[] data)
        {
            string length = Scpi.FmtInt(data.Length);
            byte[] block = new byte[2 + length.Length + data.Length];
            Encoding.ASCII.GetBytes("#" + length.Length + length).CopyTo(block, 0);
            data.CopyTo(block, 2 + length.Length);
            return block;
        }

        /// <summary>:AUToscale sets the channels with a signal so that it spans 6 of the 8 divisions, and 4 periods across; :AUT:VERT the vertical only.</summary>
        void Autoscale(List<string> a, bool verticalOnly)
        {
            string only = a.Count > 0 ? Scpi.NormalizeWord(a[0]) : "ALL";
            if (verticalOnly && only != "ALL" && !Regex.IsMatch(only, "^CHAN[1-4]$"))
                throw new ScpiException(-222, "Data out of range");
            double frequency = 0;
            for (int n = 1; n <= 4; n++)
            {
                ChannelSignal s = mSignals[n];
                bool signal = s.Function != "NONE";
                if (!verticalOnly)
                    mSettings["CHAN" + n + ":DISP"] = signal ? "1" : "0";
                if ((!verticalOnly && !signal) || (verticalOnly && only != "ALL" && only != "CHAN" + n))
                    continue;
                frequency = frequency == 0 && signal ? s.Frequency : frequency;
                double range = Math.Max(((signal ? s.Amplitude : 0) + 6 * s.Noise) / 0.75, 8e-3);
                Put("CHAN" + n + ":RANG", range);
                Put("CHAN" + n + ":SCAL", range / 8);
                Put("CHAN" + n + ":OFFS", s.Offset);
            }
            if (verticalOnly || frequency <= 0)
                return;
            Put("TIM:RANG", 4 / frequency);
            Put("TIM:SCAL", 0.4 / frequency);
            Put("TIM:POS", 0);
        }

        // ---- Measurements ----

        /// <summary>The sources named in the arguments, then those of :MEAS:SOURce, then CHAN1 and CHAN2.</summary>
        List<string> Sources(List<string> a, int count)
        {
            List<string> list = new List<string>();
            foreach (string s in a)
                if (list.Count < count && Regex.IsMatch(Scpi.NormalizeWord(Scpi.Unquote(s)), @"^(CHAN[1-4]|FUNC\d+|WMEM[1-4]|MTR)$"))
                    list.Add(Scpi.NormalizeWord(Scpi.Unquote(s)));
            foreach (string s in Scpi.Args(Get("MEAS:SOUR") + ",CHAN1,CHAN2"))
                if (list.Count < count && !list.Contains(s) && Regex.IsMatch(s, @"^(CHAN[1-4]|FUNC\d+|WMEM[1-4])$"))
                    list.Add(s);
            return list;
        }

        Thresholds Thr(string src)
        {
            Thresholds t;
            return mThresholds.TryGetValue(src, out t) ? t : mThresholds[string.Empty];
        }

        /// <summary>A measurement on the current records, in the zoom window when :TIM:VIEW is WINDow (unless :MEAS:WINDow MAIN).</summary>
        double MeasureSafe(string name, List<string> sources)
        {
            try
            {
                Waveform[] w = new Waveform[sources.Count];
                double center = Num("TIM:WIND:POS"), range = Num("TIM:WIND:RANG");
                for (int i = 0; i < w.Length; i++)
                {
                    w[i] = Wave(sources[i]);
                    if (Get("TIM:VIEW") == "WIND" && Get("MEAS:WIND") != "MAIN")
                        w[i] = w[i].Crop(center - range / 2, center + range / 2);
                }
                return Measurements.Measure(name, w[0], Thr(sources[0]), w.Length > 1 ? w[1] : null, Thr(sources[sources.Count - 1]));
            }
            catch (ScpiException)
            {
                return Scpi.NotMeasured;
            }
        }

        /// <summary>:MEAS:name? [sources] answers a value; :MEAS:name [sources] adds the measurement to the active ones.</summary>
        string MeasureCommand(string name, List<string> a, bool query)
        {
            List<string> sources = Sources(a, name == "DELT" ? 2 : 1);
            if (query)
            {
                EnsureFresh();
                return name == "NPUL" ? Scpi.FmtInt((long)MeasureSafe(name, sources)) : Scpi.Fmt(MeasureSafe(name, sources));
            }
            MeasStats m = new MeasStats();
            m.Name = name;
            m.Sources = sources;
            if (mMeasList.Exists(old => old.Name == name && old.Label() == m.Label()))
                return null;
            m.Add(MeasureSafe(name, sources));
            mMeasList.Add(m);
            if (mMeasList.Count > 20)
                mMeasList.RemoveAt(0);
            return null;
        }

        /// <summary>
        /// :MEAS:RESults?: with :MEAS:STAT ON, "name,current,min,max,mean,stddev,count" for each active measurement, all
        /// joined by commas; OFF: the current values; CURR, MIN, MAX, MEAN, STDD or COUN: that column only.
        /// </summary>
        string Results()
        {
            EnsureFresh();
            string mode = Get("MEAS:STAT");
            List<string> parts = new List<string>();
            foreach (MeasStats m in mMeasList)
            {
                if (mode == "1")
                    parts.Add(m.Label() + "," + m.Get("CURR") + "," + m.Get("MIN") + "," + m.Get("MAX") + "," + m.Get("MEAN") + "," + m.Get("STDD") + "," + m.Get("COUN"));
                else
                    parts.Add(m.Get(mode == "0" ? "CURR" : mode));
            }
            return string.Join(",", parts.ToArray());
        }

        /// <summary>:MEAS:DEFine THResholds,{STANdard | PERCent,u,m,l | VOLTage,u,m,l}[,source]; other kinds are kept as text.</summary>
        void Define(List<string> a)
        {
            string kind = Scpi.NormalizeWord(Arg(a, 0));
            if (kind != "THR")
            {
                mSettings["MEAS:DEF:" + kind] = Scpi.NormalizeValue(string.Join(",", a.ToArray()));
                return;
            }
            Thresholds t = new Thresholds();
            t.Mode = Scpi.NormalizeWord(Arg(a, 1));
            if (t.Mode != "STAN" && t.Mode != "PERC" && t.Mode != "VOLT")
                throw new ScpiException(-224, "Illegal parameter value");
            int next = t.Mode == "STAN" ? 2 : 5;
            if (t.Mode != "STAN")
            {
                t.Upper = NumArg(a, 2);
                t.Middle = NumArg(a, 3);
                t.Lower = NumArg(a, 4);
                if (t.Upper < t.Middle || t.Middle < t.Lower)
                    throw new ScpiException(-222, "Data out of range");
            }
            if (a.Count <= next)
                mThresholds.Clear();
            mThresholds[a.Count > next ? Scpi.NormalizeWord(a[next]) : string.Empty] = t;
        }

        /// <summary>:MEAS:HISTogram:xxx? over the samples of :HIST:WINDow:SOURce inside the window limits (L/R time, B/T value).</summary>
        string Histogram(string name)
        {
            EnsureFresh();
            Waveform w = Wave(Get("HIST:WIND:SOUR"));
            double[] limits = new double[4];
            string[] keys = { "LLIM", "RLIM", "BLIM", "TLIM" };
            for (int i = 0; i < 4; i++)
                if (!Scpi.TryNumber(Get("HIST:WIND:" + keys[i]), out limits[i]))
                    limits[i] = i % 2 == 0 ? double.MinValue : double.MaxValue;
            List<double> hits = new List<double>();
            for (int i = 0; i < w.Count; i++)
                if (w.Time(i) >= limits[0] && w.Time(i) <= limits[1] && w.Y[i] >= limits[2] && w.Y[i] <= limits[3])
                    hits.Add(Get("HIST:AXIS") == "HOR" ? w.Time(i) : w.Y[i]);
            double value = Measurements.Histogram(name, hits);
            return name == "HITS" ? Scpi.FmtInt((long)value) : Scpi.Fmt(value);
        }

        // ---- Mask test ----

        double UiPerWaveform()
        {
            return Num("TIM:RANG") / Math.Max(mMask.XDelta, 1e-15);
        }

        /// <summary>The state queries of the mask test; a running test moves on at each of them and stops the acquisitions when done.</summary>
        string MaskCount(string p, List<string> a)
        {
            long failures, failed;
            if (mMask.Started && mMask.Running && mRunning)
            {
                mMask.Advance(UiPerWaveform());
                mMask.Count(PoolHits(), 0, out failures, out failed);
                mMask.Running &= failures == 0 || !Scpi.IsTrue(Get("MTES:RUM:SOF"));
                mRunning = mMask.Running;
            }
            int region = a.Count > 0 ? Number(a[0]) : 0;
            if (region > MaskTest.Regions)
                throw new ScpiException(-222, "Data out of range");
            if (p == "MTES:RUN")
                return mMask.Running && mRunning ? "1" : "0";
            if (p == "MTES:COUN:WAV" || p == "MTES:COUN:UI")
                return Scpi.FmtInt((long)(mMask.Waveforms * (p == "MTES:COUN:UI" ? UiPerWaveform() : 1)));
            mMask.Count(PoolHits(), region, out failures, out failed);
            return Scpi.FmtInt(p == "MTES:COUN:FWAV" ? failed : failures);
        }

        /// <summary>Hits per region of each pool record of the mask source (channels: records with their own noise).</summary>
        long[][] PoolHits()
        {
            string src = Scpi.NormalizeWord(Get("MTES:SOUR")), c = Regex.IsMatch(src, "^CHAN[1-4]$") ? src : null;
            string key = src + "|" + (c == null ? Scpi.FmtInt(mAcquisitions) : mSignals[Number(c)].Key() + "|" + Get("TIM:RANG") + "|" + Get("TIM:POS")
                + "|" + Get(c + ":RANG") + "|" + Get(c + ":OFFS") + "|" + Get("ACQ:POIN") + "|" + Get("ACQ:AVER") + "|" + Get("ACQ:AVER:COUN"));
            if (key != mPoolKey)
            {
                mPool = new Waveform[MaskTest.PoolSize];
                for (int j = 0; j < MaskTest.PoolSize; j++)
                    mPool[j] = c == null ? Wave(src) : ChannelRecord(Number(c), (1L << 40) + j, 4000);
                mPoolKey = key;
            }
            long[][] hits = new long[MaskTest.PoolSize][];
            for (int j = 0; j < MaskTest.PoolSize; j++)
                hits[j] = mMask.Hits(mPool[j]);
            return hits;
        }

        /// <summary>:MTES:ALIGn (and :MTES:LOAD): Y1 = base, Y2 = top, X1 = the first edge, XDELTA = the mean edge spacing of the source.</summary>
        void Align()
        {
            string src = Scpi.NormalizeWord(Get("MTES:SOUR"));
            double top, bottom, max, min;
            Measurements.Levels(Wave(src), out top, out bottom, out max, out min);
            List<Edge> edges = Measurements.Edges(Wave(src), Thr(src));
            if (edges.Count < 2)
                throw new ScpiException(-221, "Settings conflict; no signal to align the mask to");
            mMask.Y1 = bottom;
            mMask.Y2 = top;
            mMask.X1 = edges[0].Time;
            mMask.XDelta = (edges[edges.Count - 1].Time - edges[0].Time) / (edges.Count - 1);
        }

        // ---- Screen and disk ----

        /// <summary>The screen picture; arguments from index first may name the format and NORMal or INVert (else :HARD:INKS).</summary>
        byte[] Screen(List<string> a, int first, string format)
        {
            bool invert = Scpi.IsTrue(Get("HARD:INKS"));
            for (int i = first; i < a.Count; i++)
            {
                string word = Scpi.NormalizeWord(a[i]);
                format = Array.IndexOf(ImageFormats, word) >= 0 ? word : format;
                invert = word == "INV" || (invert && word != "NORM");
            }
            List<Trace> traces = new List<Trace>();
            string[] colors = { "Yellow", "LimeGreen", "DodgerBlue", "Red", "Orchid", "Orange" };
            for (int k = 0; k < 12; k++)
            {
                string kind = new string[] { "CHAN", "FUNC", "WMEM" }[k / 4], src = kind + (k % 4 + 1);
                string[] keys = kind == "CHAN" ? new string[] { "TIM:RANG", "TIM:POS", src + ":RANG", src + ":OFFS" }
                    : kind == "FUNC" ? new string[] { src + ":HOR:RANG", src + ":HOR:POS", src + ":VERT:RANG", src + ":VERT:OFFS" }
                    : new string[] { src + ":XRAN", src + ":XOFF", src + ":YRAN", src + ":YOFF" };
                if (!Scpi.IsTrue(Get(src + ":DISP")))
                    continue;
                Trace t = new Trace();
                t.Color = Color.FromName(colors[Math.Min(k, 4 + k / 8)]);
                t.HRange = Num(keys[0]);
                t.HCenter = Num(keys[1]);
                t.VRange = Num(keys[2]);
                t.VCenter = Num(keys[3]);
                try
                {
                    t.Wave = Wave(src);
                    traces.Add(t);
                }
                catch (ScpiException)
                {
                    // A function of a missing source is not drawn.
                }
            }
            List<string> texts = new List<string> { (Idn + ",").Split(',')[1], Scpi.Fmt(Num("TIM:SCAL")) + " s/div" };
            if (mMask.Started)
                texts.Add("Mask test: " + mMask.Waveforms + " waveforms");
            foreach (KeyValuePair<string, string> kv in mSettings)
                if (Pattern(kv.Key) == "DISP:ANN#:TEXT" || kv.Key == "SYST:DSP" || kv.Key == "DISP:TEXT")
                    texts.Add(Scpi.Unquote(kv.Value));
            return ScreenImage.Render(traces, mMask, Scpi.IsTrue(Get("MTES:ENAB")), texts, invert, format);
        }

        /// <summary>:DISK:STORe SETup|source,"file"[,format]: a setup as the command lines that restore it, or a waveform.</summary>
        void Store(string source, string path, string format)
        {
            if (source != "SET")
            {
                DiskFiles.WriteWaveform(path, Wave(source), format);
                return;
            }
            StringBuilder sb = new StringBuilder(SetupMarker + "\n");
            List<string> keys = new List<string>(mSettings.Keys);
            keys.Sort(StringComparer.Ordinal);
            foreach (string key in keys)
                sb.Append(key.StartsWith("*") ? string.Empty : ":").Append(key).Append(' ').Append(mSettings[key]).Append('\n');
            sb.Append(":MTES:SCAL:BIND 0;:MTES:SCAL:X1 " + Scpi.Fmt(mMask.X1) + ";:MTES:SCAL:XDEL " + Scpi.Fmt(mMask.XDelta) + ";:MTES:SCAL:Y1 "
                + Scpi.Fmt(mMask.Y1) + ";:MTES:SCAL:Y2 " + Scpi.Fmt(mMask.Y2) + ";:MTES:SCAL:BIND " + Get("MTES:SCAL:BIND") + "\n");
            foreach (KeyValuePair<string, Thresholds> kv in mThresholds)
                sb.Append(":MEAS:DEF ").Append(kv.Value).Append(kv.Key.Length > 0 ? "," + kv.Key : string.Empty).Append('\n');
            foreach (MeasStats m in mMeasList)
                sb.Append(":MEAS:").Append(m.Name).Append(' ').Append(string.Join(",", m.Sources.ToArray())).Append('\n');
            DiskFiles.MakeFolder(path);
            File.WriteAllText(path, sb.ToString());
        }

        /// <summary>:DISK:LOAD "file"[,WMEMn]: a setup restores its settings; a waveform goes into a memory (WMEM1 by default).</summary>
        void Load(List<string> a)
        {
            string path = DiskFiles.MapPath(Arg(a, 0), mDiskDir);
            if (!File.Exists(path))
                throw new ScpiException(-256, "File name not found");
            string[] lines = File.ReadAllLines(path);
            if (lines.Length == 0 || !lines[0].StartsWith(SetupMarker))
            {
                StoreMemory(a.Count > 1 ? Scpi.NormalizeWord(a[1]) : "WMEM1", DiskFiles.ReadWaveform(path, Num("TIM:RANG") / Num("ACQ:POIN")));
                return;
            }
            Reset();
            foreach (string line in lines)
                if (!line.StartsWith("#"))
                    Execute(line);
        }

        /// <summary>Puts a waveform into WMEMn and shows it, scaled to its data unless it brings its own scale.</summary>
        void StoreMemory(string dest, Waveform w)
        {
            if (!Regex.IsMatch(dest, "^WMEM[1-4]$"))
                throw new ScpiException(-222, "Data out of range");
            double[] valid = w.Y.Where(y => !double.IsNaN(y)).DefaultIfEmpty(0).ToArray();
            double min = valid.Min(), max = valid.Max();
            if (!(w.YRange > 0))
            {
                w.YRange = Math.Max((max - min) * 8 / 6, 1e-15);
                w.YCenter = (max + min) / 2;
            }
            w.ScreenScaled = false;
            mMemories[dest] = w;
            mCache.Clear();
            Put(dest + ":YRAN", w.YRange);
            Put(dest + ":YOFF", w.YCenter);
            Put(dest + ":XRAN", w.Count * w.XInc);
            Put(dest + ":XOFF", w.XOrg + w.Count * w.XInc / 2);
            mSettings[dest + ":DISP"] = "1";
        }
    }
}
