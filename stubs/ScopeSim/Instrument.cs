// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// The instrument: its settings, error queue, acquisitions, and the execution of SCPI commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ScopeSim
{
    /// <summary>A SCPI error that goes on the error queue.</summary>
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
    /// The simulated scope. Not thread-safe by itself: ScopeServer runs one command line at a time under a lock.
    /// Any command that is not special is kept as a setting under its short header and answered by its query.
    /// </summary>
    public sealed class Instrument
    {
        public const string DefaultIdn = "KEYSIGHT TECHNOLOGIES,DSO90254A,MY00000001,06.70.00901";
        const string SetupMarker = "# ScopeSim setup";
        static readonly string[] FuncOps = { "ADD", "SUBT", "MULT", "DIV", "INV", "ABS", "MAGN", "DIFF", "INT", "AVER", "FFTM" };
        static readonly string[] Colors = { "Yellow", "LimeGreen", "DodgerBlue", "Red" };

        /// <summary>The *IDN? answer (the --idn option; :SIMulate:IDN).</summary>
        public string Idn = DefaultIdn;
        /// <summary>Print every line and answer on the console.</summary>
        public bool Log;

        string mOptions = "EZJ,EZP,DEA";
        readonly Dictionary<string, string> mSettings = new Dictionary<string, string>();
        readonly ChannelSignal[] mSignals = new ChannelSignal[5];
        readonly Queue<KeyValuePair<int, string>> mErrors = new Queue<KeyValuePair<int, string>>();
        readonly List<MeasStats> mMeasList = new List<MeasStats>();
        readonly Dictionary<string, Thresholds> mThresholds = new Dictionary<string, Thresholds>();
        readonly Dictionary<string, Waveform> mMemories = new Dictionary<string, Waveform>();
        readonly Dictionary<string, Waveform> mCache = new Dictionary<string, Waveform>();
        MaskTest mMask = new MaskTest();
        Waveform[] mPool;
        string mPoolKey;
        long mAcquisitions;
        bool mRunning = true;
        int mDepth;
        string mDiskDir = Environment.CurrentDirectory;

        public Instrument()
        {
            for (int n = 1; n <= 4; n++)
            {
                mSignals[n] = new ChannelSignal();
            }
            mSignals[1].Function = "SQU";
            mSignals[2].Function = "SQU";
            mSignals[2].Frequency = 50e6;
            Reset();
        }

        /// <summary>Runs one line (commands separated by ';'). Returns the answer line with its "\n", or null.</summary>
        public byte[] Execute(string line)
        {
            List<byte[]> answers = new List<byte[]>();
            foreach (string part in Scpi.Split(line.Trim(), ';'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                int space = part.IndexOfAny(new char[] { ' ', '\t' });
                string header = space < 0 ? part : part.Substring(0, space);
                string args = space < 0 ? string.Empty : part.Substring(space + 1).Trim();
                bool query = header.EndsWith("?");
                string answer;
                byte[] block = null;
                try
                {
                    answer = Run(Scpi.ShortHeader(header.TrimEnd('?')), args, query, out block);
                }
                catch (ScpiException e)
                {
                    PushError(e.Code, e.Message);
                    answer = null;
                }
                catch (Exception e)
                {
                    PushError(-200, "Execution error; " + e.Message);
                    answer = null;
                }
                if (block != null)
                {
                    answers.Add(block);
                }
                else if (query)
                {
                    answers.Add(Encoding.UTF8.GetBytes(answer ?? string.Empty));
                }
            }
            if (Log)
            {
                Console.WriteLine("> " + line);
            }
            if (answers.Count == 0)
            {
                return null;
            }
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < answers.Count; i++)
            {
                if (i > 0)
                {
                    ms.WriteByte((byte)';');
                }
                ms.Write(answers[i], 0, answers[i].Length);
            }
            ms.WriteByte((byte)'\n');
            if (Log)
            {
                Console.WriteLine("< " + (ms.Length > 200 ? ms.Length + " bytes" : Encoding.UTF8.GetString(ms.ToArray()).TrimEnd()));
            }
            return ms.ToArray();
        }

        string Run(string h, string args, bool query, out byte[] block)
        {
            block = null;
            List<string> a = Scpi.Args(args);
            h = Alias(h);
            string p = Pattern(h);
            int n = Number(h);
            if (!query)
            {
                mCache.Clear();
            }
            if (h.StartsWith("*"))
            {
                return Common(h, args, query);
            }
            if (query)
            {
                switch (p)
                {
                    case "SYST:ERR":
                        return NextError(a.Count > 0 && Scpi.NormalizeWord(a[0]) == "STR");
                    case "SYST:DATA:VAL":
                        return a.Count > 0 && Scpi.Unquote(a[0]).ToUpperInvariant().StartsWith("FRAM:VERS") ? "1" : "0";
                    case "MEAS:RES":
                        return Results();
                    case "MEAS:DEF":
                        return DefineQuery(a);
                    case "ACQ:SRAT":
                        return Scpi.Fmt(Num("ACQ:POIN") / Num("TIM:RANG"));
                    case "DISP:DATA":
                        block = Block(Screen(a));
                        return null;
                    case "DISK:PWD":
                    case "DISK:CDIR":
                        return Scpi.Quote(mDiskDir);
                    case "SIM:OPT":
                        return mOptions;
                    case "SIM:IDN":
                        return Scpi.Quote(Idn);
                    case "WAV:DATA":
                    case "WAV:POIN":
                    case "WAV:XINC":
                    case "WAV:XOR":
                    case "WAV:YINC":
                    case "WAV:YOR":
                    case "WAV:PRE":
                    case "WAV:COUN":
                        return WaveQuery(h, out block);
                }
            }
            else
            {
                switch (p)
                {
                    case "SYST:PRES":
                        Reset();
                        return null;
                    case "RUN":
                        mRunning = true;
                        return null;
                    case "STOP":
                        mRunning = false;
                        return null;
                    case "SING":
                    case "DIG":
                        Acquire(true);
                        mRunning = false;
                        return null;
                    case "CDIS":
                        mMask.Waveforms = 0;
                        mMask.Ticks = 0;
                        foreach (MeasStats m in mMeasList)
                        {
                            m.Reset();
                        }
                        return null;
                    case "AUT":
                    case "AUT:VERT":
                        Autoscale(a, p == "AUT:VERT");
                        return null;
                    case "MEAS:CLE":
                        mMeasList.Clear();
                        return null;
                    case "MEAS:STAT:RES":
                        foreach (MeasStats m in mMeasList)
                        {
                            m.Reset();
                        }
                        return null;
                    case "MEAS:DEF":
                        Define(a);
                        return null;
                    case "DISK:STOR":
                        Store(a);
                        return null;
                    case "DISK:LOAD":
                        Load(a);
                        return null;
                    case "DISK:SIM":
                        SaveImage(a);
                        return null;
                    case "DISK:CDIR":
                        string dir = DiskFiles.MapPath(Arg(a, 0), mDiskDir);
                        if (!Directory.Exists(dir))
                        {
                            throw new ScpiException(-256, "File name not found");
                        }
                        mDiskDir = Path.GetFullPath(dir);
                        return null;
                    case "STOR":
                        StoreMemory(Scpi.NormalizeWord(Arg(a, 1)), Wave(Arg(a, 0)).Copy());
                        return null;
                    case "WMEM#:SAVE":
                        StoreMemory("WMEM" + n, Wave(Arg(a, 0)).Copy());
                        return null;
                    case "SIM:OPT":
                        mOptions = Scpi.Unquote(args);
                        return null;
                    case "SIM:IDN":
                        Idn = Scpi.Unquote(args);
                        return null;
                }
            }
            string answer;
            if (h.StartsWith("MTES:") && Mask(p, n, a, args, query, out answer))
            {
                return answer;
            }
            if (p.StartsWith("SIM:CHAN#:"))
            {
                return Simulate(n, h.Substring(h.LastIndexOf(':') + 1), a, query);
            }
            if (query && h.StartsWith("MEAS:HIST:"))
            {
                return Histogram(h.Substring(10));
            }
            string[] nodes = h.Split(':');
            string measName = nodes.Length == 2 && nodes[0] == "MEAS" ? nodes[1].TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9') : null;
            if (measName != null && Measurements.Titles.ContainsKey(measName))
            {
                return MeasureCommand(measName, a, query);
            }
            if (!query && SetNumeric(p, n, a, args))
            {
                return null;
            }
            if (!query && p.StartsWith("FUNC#:") && Array.IndexOf(FuncOps, nodes[1]) >= 0)
            {
                foreach (string op in FuncOps)
                {
                    mSettings.Remove("FUNC" + n + ":" + op);
                }
            }
            return Generic(h, args, query);
        }

        string Generic(string h, string args, bool query)
        {
            if (query)
            {
                string value = Get(h);
                if (value == null)
                {
                    throw new ScpiException(-113, "Undefined header");
                }
                return value;
            }
            if (args.Length > 0)
            {
                mSettings[h] = Scpi.NormalizeValue(args);
            }
            return null;
        }

        string Common(string h, string args, bool query)
        {
            switch (h)
            {
                case "*IDN":
                    if (query)
                    {
                        return Idn;
                    }
                    break;
                case "*OPC":
                    return query ? "1" : null;
                case "*OPT":
                    if (query)
                    {
                        return mOptions;
                    }
                    break;
                case "*RST":
                    Reset();
                    return null;
                case "*CLS":
                    mErrors.Clear();
                    return null;
                case "*ESR":
                case "*STB":
                case "*TST":
                    return query ? "0" : null;
                case "*TRG":
                    Acquire(true);
                    return null;
                case "*WAI":
                    return null;
            }
            return Generic(h, args, query);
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
            Match m = Regex.Match(h, @"\d+");
            return m.Success && m.Value.Length < 6 ? int.Parse(m.Value, Scpi.Inv) : 0;
        }

        static string Arg(List<string> a, int i)
        {
            if (i >= a.Count || a[i].Length == 0)
            {
                throw new ScpiException(-109, "Missing parameter");
            }
            return a[i];
        }

        static double NumArg(List<string> a, int i)
        {
            double v;
            if (!Scpi.TryNumber(Arg(a, i), out v))
            {
                throw new ScpiException(-104, "Data type error");
            }
            return v;
        }

        static double Positive(List<string> a, int i, bool zeroAllowed)
        {
            double v = NumArg(a, i);
            if (v < 0 || (v == 0 && !zeroAllowed))
            {
                throw new ScpiException(-222, "Data out of range");
            }
            return v;
        }

        void PushError(int code, string message)
        {
            if (mErrors.Count < 30)
            {
                mErrors.Enqueue(new KeyValuePair<int, string>(code, message));
            }
        }

        string NextError(bool withText)
        {
            if (mErrors.Count == 0)
            {
                return withText ? "0,\"No error\"" : "0";
            }
            KeyValuePair<int, string> e = mErrors.Dequeue();
            return withText ? e.Key + ",\"" + e.Value + "\"" : e.Key.ToString(Scpi.Inv);
        }

        /// <summary>*RST and :SYST:PRESet: all settings back to their defaults. The simulated signals stay.</summary>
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
            return Scpi.TryNumber(Get(key) ?? string.Empty, out v) ? v : double.NaN;
        }

        void Put(string key, double value)
        {
            mSettings[key] = Scpi.Fmt(value);
        }

        /// <summary>Defaults of the settings the project reads; ranges are 10 (time) or 8 (volts) times the scales.</summary>
        string Default(string h)
        {
            int n = Number(h);
            string p = Pattern(h);
            if ((p.StartsWith("CHAN#") || p.StartsWith("WMEM#")) && (n < 1 || n > 4))
            {
                return null;
            }
            switch (p)
            {
                case "DISP": return "1";
                case "*ESE": case "*SRE": return "0";
                case "TIM:SCAL": return "5E-09";
                case "TIM:RANG": return Scpi.Fmt(10 * Num("TIM:SCAL"));
                case "TIM:POS": return "0";
                case "TIM:REF": return "CENT";
                case "TIM:VIEW": return "MAIN";
                case "TIM:WIND:SCAL": return Scpi.Fmt(Num("TIM:SCAL") / 10);
                case "TIM:WIND:RANG": return Scpi.Fmt(10 * Num("TIM:WIND:SCAL"));
                case "TIM:WIND:POS": return Get("TIM:POS");
                case "ACQ:POIN": return "5000";
                case "ACQ:AVER": return "0";
                case "ACQ:AVER:COUN": return "16";
                case "ACQ:MODE": return "RTIM";
                case "ACQ:INT": return "1";
                case "ACQ:COMP": return "100";
                case "CHAN#:DISP": return n <= 2 ? "1" : "0";
                case "CHAN#:SCAL": return "2E-01";
                case "CHAN#:RANG": return Scpi.Fmt(8 * Num("CHAN" + n + ":SCAL"));
                case "CHAN#:OFFS": return "0";
                case "CHAN#:INP": return "DC50";
                case "CHAN#:PROB": return "1";
                case "CHAN#:UNIT": return "VOLT";
                case "CHAN#:BWL": return "0";
                case "FUNC#:DISP": return "0";
                case "FUNC#:VERT": return "AUTO";
                case "FUNC#:VERT:RANG": return Get("CHAN1:RANG");
                case "FUNC#:VERT:OFFS": return Get("CHAN1:OFFS");
                case "FUNC#:HOR:RANG": return Get("TIM:RANG");
                case "FUNC#:HOR:POS": return Get("TIM:POS");
                case "WMEM#:DISP": return "0";
                case "WMEM#:YRAN": return Get("CHAN1:RANG");
                case "WMEM#:YOFF": return Get("CHAN1:OFFS");
                case "WMEM#:XRAN": return Get("TIM:RANG");
                case "WMEM#:XOFF": return Get("TIM:POS");
                case "MEAS:STAT": return "1";
                case "MEAS:SOUR": return "CHAN1";
                case "MEAS:WIND": return "AUTO";
                case "MEAS:JITT:TREN": case "MEAS:JITT:SPEC": case "MEAS:JITT:STAT": return "0";
                case "MEAS:JITT:TREN:VERT:RANG": return "1E-10";
                case "MEAS:JITT:TREN:VERT:OFFS": return "0";
                case "MEAS:JITT:SPEC:VERT:RANG": return "1E-11";
                case "MEAS:JITT:SPEC:VERT:OFFS": return "5E-12";
                case "MEAS:JITT:SPEC:HOR:RANG": return "1E+09";
                case "MEAS:JITT:SPEC:HOR:POS": return "5E+08";
                case "WAV:SOUR": return "CHAN1";
                case "WAV:FORM": return "WORD";
                case "WAV:BYT": return "MSBF";
                case "WAV:VIEW": return "ALL";
                case "WAV:STR": return "1";
                case "DISP:CGR": return "0";
                case "DISP:PERS": return "MIN";
                case "DISP:CONN": return "1";
                case "DISP:ANN#": return "0";
                case "HARD:INKS": return "0";
                case "HIST:MODE": return "OFF";
                case "HIST:AXIS": return "VERT";
                case "HIST:WIND:SOUR": return "CHAN1";
                case "HIST:SCAL:SIZE": return "2";
                case "HIST:WIND:LLIM": return Scpi.Fmt(Num("TIM:POS") - Num("TIM:RANG") / 2);
                case "HIST:WIND:RLIM": return Scpi.Fmt(Num("TIM:POS") + Num("TIM:RANG") / 2);
                case "HIST:WIND:BLIM": return Scpi.Fmt(Num("CHAN1:OFFS") - Num("CHAN1:RANG") / 2);
                case "HIST:WIND:TLIM": return Scpi.Fmt(Num("CHAN1:OFFS") + Num("CHAN1:RANG") / 2);
                case "MTES:ENAB": return "0";
                case "MTES:SOUR": return "CHAN1";
                case "MTES:RUM": return "FOR";
                case "MTES:RUM:SOF": return "0";
                case "MTES:SCAL:BIND": return "0";
                case "MARK:MODE": return "OFF";
                case "TRIG:MODE": return "EDGE";
                case "TRIG:SWE": return "TRIG";
                case "TRIG:EDGE:SOUR": return "CHAN1";
                case "TRIG:EDGE:SLOP": return "POS";
                case "SYST:HEAD": case "SYST:LONG": return "0";
            }
            return null;
        }

        /// <summary>Settings that are numbers the sim works with; scale and range are kept together.</summary>
        bool SetNumeric(string p, int n, List<string> a, string args)
        {
            string c = "CHAN" + n;
            switch (p)
            {
                case "TIM:SCAL":
                case "TIM:RANG":
                case "TIM:WIND:SCAL":
                case "TIM:WIND:RANG":
                case "CHAN#:SCAL":
                case "CHAN#:RANG":
                    if (p.StartsWith("CHAN") && (n < 1 || n > 4))
                    {
                        throw new ScpiException(-113, "Undefined header");
                    }
                    string root = p.StartsWith("CHAN") ? c : p.Substring(0, p.LastIndexOf(':'));
                    double factor = p.StartsWith("CHAN") ? 8 : 10;
                    double v = Positive(a, 0, false);
                    bool isScale = p.EndsWith("SCAL");
                    Put(root + ":SCAL", isScale ? v : v / factor);
                    Put(root + ":RANG", isScale ? v * factor : v);
                    return true;
                case "TIM:POS":
                case "TIM:WIND:POS":
                case "CHAN#:OFFS":
                    if (p.StartsWith("CHAN") && (n < 1 || n > 4))
                    {
                        throw new ScpiException(-113, "Undefined header");
                    }
                    Put(p.StartsWith("CHAN") ? c + ":OFFS" : p, NumArg(a, 0));
                    return true;
                case "ACQ:POIN":
                case "ACQ:SRAT":
                    if (Scpi.IsIdentifier(args))
                    {
                        return true;
                    }
                    double points = p == "ACQ:POIN" ? NumArg(a, 0) : Positive(a, 0, false) * Num("TIM:RANG");
                    mSettings["ACQ:POIN"] = ((long)Math.Max(16, Math.Min(4000000, Math.Round(points)))).ToString(Scpi.Inv);
                    return true;
                case "ACQ:AVER:COUN":
                    mSettings[p] = ((long)Math.Max(1, Math.Min(65536, Math.Round(NumArg(a, 0))))).ToString(Scpi.Inv);
                    return true;
            }
            return false;
        }

        string Simulate(int n, string node, List<string> a, bool query)
        {
            if (n < 1 || n > 4)
            {
                throw new ScpiException(-113, "Undefined header");
            }
            ChannelSignal s = mSignals[n];
            switch (node)
            {
                case "FUNC":
                    if (query)
                    {
                        return s.Function;
                    }
                    string f = Scpi.NormalizeWord(Arg(a, 0));
                    if (f != "SQU" && f != "SINE" && f != "NONE")
                    {
                        throw new ScpiException(-224, "Illegal parameter value");
                    }
                    s.Function = f;
                    return null;
                case "FREQ":
                    return query ? Scpi.Fmt(s.Frequency) : Assign(ref s.Frequency, Positive(a, 0, false));
                case "AMPL":
                    return query ? Scpi.Fmt(s.Amplitude) : Assign(ref s.Amplitude, Positive(a, 0, true));
                case "OFFS":
                    return query ? Scpi.Fmt(s.Offset) : Assign(ref s.Offset, NumArg(a, 0));
                case "RIS":
                    return query ? Scpi.Fmt(s.RiseTime) : Assign(ref s.RiseTime, Positive(a, 0, true));
                case "JITT":
                    return query ? Scpi.Fmt(s.Jitter) : Assign(ref s.Jitter, Positive(a, 0, true));
                case "NOIS":
                    return query ? Scpi.Fmt(s.Noise) : Assign(ref s.Noise, Positive(a, 0, true));
            }
            throw new ScpiException(-113, "Undefined header");
        }

        static string Assign(ref double field, double value)
        {
            field = value;
            return null;
        }

        // ---- Acquisitions and waveform records ----

        /// <summary>One acquisition: new records, one more sample for the statistics of each active measurement.</summary>
        void Acquire(bool countForMask)
        {
            mAcquisitions++;
            mCache.Clear();
            foreach (MeasStats m in mMeasList)
            {
                m.Add(MeasureSafe(m.Name, m.Sources));
            }
            if (countForMask && mMask.Started)
            {
                mMask.Waveforms++;
            }
        }

        /// <summary>A running scope acquires all the time: measurement queries then see a new acquisition.</summary>
        void EnsureFresh()
        {
            if (mRunning)
            {
                Acquire(false);
            }
        }

        Waveform Wave(string source)
        {
            string src = Scpi.NormalizeWord(Scpi.Unquote(source));
            Waveform w;
            if (mCache.TryGetValue(src, out w))
            {
                return w;
            }
            if (mDepth > 8)
            {
                throw new ScpiException(-222, "Data out of range; sources refer to each other");
            }
            mDepth++;
            try
            {
                w = MakeWave(src);
            }
            finally
            {
                mDepth--;
            }
            mCache[src] = w;
            return w;
        }

        Waveform MakeWave(string src)
        {
            int n = Number(src);
            switch (Pattern(src))
            {
                case "CHAN#":
                    if (n >= 1 && n <= 4)
                    {
                        return ChannelRecord(n, mAcquisitions, int.MaxValue);
                    }
                    break;
                case "FUNC#":
                    if (n >= 1 && n <= 16)
                    {
                        return FunctionRecord(n);
                    }
                    break;
                case "WMEM#":
                    if (n >= 1 && n <= 4)
                    {
                        Waveform memory;
                        return mMemories.TryGetValue(src, out memory) ? memory : Wave("CHAN1");
                    }
                    break;
                case "MTR":
                    return TrendRecord();
            }
            throw new ScpiException(-222, "Data out of range; no such source " + src);
        }

        /// <summary>Channel n over the time base (:ACQ:POINts points, :TIM:RANGe wide, centred on :TIM:POSition), clipped to the screen.</summary>
        Waveform ChannelRecord(int n, long acquisition, int maxPoints)
        {
            string c = "CHAN" + n;
            int points = (int)Math.Min(maxPoints, Num("ACQ:POIN"));
            double range = Num("TIM:RANG");
            Waveform w = new Waveform();
            w.XInc = range / points;
            w.XOrg = Num("TIM:POS") - range / 2;
            w.YRange = Num(c + ":RANG");
            w.YCenter = Num(c + ":OFFS");
            w.ScreenScaled = true;
            double noiseScale = Scpi.IsTrue(Get("ACQ:AVER")) ? 1 / Math.Sqrt(Math.Max(1, Num("ACQ:AVER:COUN"))) : 1;
            w.Y = mSignals[n].Generate(acquisition, n, w.XOrg, w.XInc, points, noiseScale);
            double low = w.YCenter - w.YRange / 2;
            double high = w.YCenter + w.YRange / 2;
            for (int i = 0; i < w.Y.Length; i++)
            {
                w.Y[i] = Math.Max(low, Math.Min(high, w.Y[i]));
            }
            return w;
        }

        /// <summary>FUNCn: its operator (ADD, SUBT, MULT, DIV, INV, ABS, MAGN ...) on its sources; undefined = a copy of CHAN1.</summary>
        Waveform FunctionRecord(int n)
        {
            string prefix = "FUNC" + n + ":";
            string op = "MAGN";
            List<string> sources = new List<string>();
            foreach (string candidate in FuncOps)
            {
                string value;
                if (mSettings.TryGetValue(prefix + candidate, out value))
                {
                    op = candidate;
                    sources = Scpi.Args(value);
                }
            }
            Waveform w = Wave(sources.Count > 0 ? sources[0] : "CHAN1").Copy();
            w.ScreenScaled = false;
            Waveform other = sources.Count > 1 && (op == "ADD" || op == "SUBT" || op == "MULT" || op == "DIV") ? Wave(sources[1]) : null;
            for (int i = 0; i < w.Count; i++)
            {
                double y = w.Y[i];
                double z = other != null && i < other.Count ? other.Y[i] : 0;
                switch (op)
                {
                    case "INV": y = -y; break;
                    case "ABS": y = Math.Abs(y); break;
                    case "ADD": y += z; break;
                    case "SUBT": y -= z; break;
                    case "MULT": y *= z; break;
                    case "DIV": y = z == 0 ? double.NaN : y / z; break;
                }
                w.Y[i] = y;
            }
            w.YRange = Num(prefix + "VERT:RANG");
            w.YCenter = Num(prefix + "VERT:OFFS");
            return w;
        }

        /// <summary>MTRend: the TIE of each rising edge of the measurement source, held until the next edge; holes before the first.</summary>
        Waveform TrendRecord()
        {
            string src = Sources(new List<string>(), 1)[0];
            Waveform source = Wave(src);
            List<double> times;
            List<double> ties;
            Measurements.Tie(Measurements.Edges(source, Thr(src)), out times, out ties);
            Waveform w = source.Copy();
            w.InSeconds = true;
            w.ScreenScaled = false;
            w.YRange = Num("MEAS:JITT:TREN:VERT:RANG");
            w.YCenter = Num("MEAS:JITT:TREN:VERT:OFFS");
            int k = -1;
            for (int i = 0; i < w.Count; i++)
            {
                while (k + 1 < ties.Count && times[k + 1] <= w.Time(i))
                {
                    k++;
                }
                w.Y[i] = k < 0 ? double.NaN : ties[k];
            }
            return w;
        }

        string WaveQuery(string h, out byte[] block)
        {
            block = null;
            Waveform w = Wave(Get("WAV:SOUR"));
            string format = Get("WAV:FORM");
            double inc, org;
            w.Scale(format != "BYTE", out inc, out org);
            switch (h)
            {
                case "WAV:DATA":
                    byte[] data = w.Encode(format, Get("WAV:BYT") == "LSBF");
                    if (format == "ASC")
                    {
                        return Encoding.ASCII.GetString(data);
                    }
                    block = Block(data);
                    return null;
                case "WAV:POIN": return w.Count.ToString(Scpi.Inv);
                case "WAV:XINC": return Scpi.Fmt(w.XInc);
                case "WAV:XOR": return Scpi.Fmt(w.XOrg);
                case "WAV:YINC": return Scpi.Fmt(inc);
                case "WAV:YOR": return Scpi.Fmt(org);
                case "WAV:COUN": return "1";
            }
            string[] idn = Idn.Split(',');
            string model = (idn.Length > 1 ? idn[1] : "SCOPE") + ":" + (idn.Length > 2 ? idn[2] : "0");
            string[] fields =
            {
                format == "ASC" ? "0" : format == "BYTE" ? "1" : "2", "1", w.Count.ToString(Scpi.Inv), "1",
                Scpi.Fmt(w.XInc), Scpi.Fmt(w.XOrg), "0", Scpi.Fmt(inc), Scpi.Fmt(org), "0", "1",
                Scpi.Fmt(w.Count * w.XInc), Scpi.Fmt(w.XOrg + w.Count * w.XInc / 2), Scpi.Fmt(w.YRange), Scpi.Fmt(w.YCenter),
                "\"01 JAN 2024\"", "\"00:00:00:00\"", Scpi.Quote(model), "0", "100", "2", w.InSeconds ? "2" : "1", "2.5E+09", "0",
            };
            return string.Join(",", fields);
        }

        static byte[] Block(byte[] data)
        {
            string length = data.Length.ToString(Scpi.Inv);
            byte[] head = Encoding.ASCII.GetBytes("#" + length.Length + length);
            byte[] all = new byte[head.Length + data.Length];
            head.CopyTo(all, 0);
            data.CopyTo(all, head.Length);
            return all;
        }

        void Autoscale(List<string> a, bool verticalOnly)
        {
            List<int> channels = new List<int> { 1, 2, 3, 4 };
            if (verticalOnly && a.Count > 0 && Scpi.NormalizeWord(a[0]) != "ALL")
            {
                string c = Scpi.NormalizeWord(a[0]);
                int n = Number(c);
                if (Pattern(c) != "CHAN#" || n < 1 || n > 4)
                {
                    throw new ScpiException(-222, "Data out of range");
                }
                channels = new List<int> { n };
            }
            double frequency = 0;
            foreach (int n in channels)
            {
                ChannelSignal s = mSignals[n];
                bool signal = s.Function != "NONE";
                if (!verticalOnly)
                {
                    mSettings["CHAN" + n + ":DISP"] = signal ? "1" : "0";
                    if (!signal)
                    {
                        continue;
                    }
                }
                if (frequency == 0 && s.HasEdges)
                {
                    frequency = s.Frequency;
                }
                double range = Math.Max(((signal ? s.Amplitude : 0) + 6 * s.Noise) / 0.75, 8e-3);
                Put("CHAN" + n + ":RANG", range);
                Put("CHAN" + n + ":SCAL", range / 8);
                Put("CHAN" + n + ":OFFS", s.Offset);
            }
            if (!verticalOnly && frequency > 0)
            {
                Put("TIM:RANG", 4 / frequency);
                Put("TIM:SCAL", 0.4 / frequency);
                Put("TIM:POS", 0);
            }
        }

        // ---- Measurements ----

        static bool IsSource(string s)
        {
            return Regex.IsMatch(s, @"^(CHAN[1-4]|FUNC\d+|WMEM[1-4]|MTR)$");
        }

        /// <summary>The sources named in the arguments, then those of :MEAS:SOURce, then CHAN1, CHAN2.</summary>
        List<string> Sources(List<string> a, int count)
        {
            List<string> list = new List<string>();
            foreach (string s in a)
            {
                string w = Scpi.NormalizeWord(Scpi.Unquote(s));
                if (IsSource(w) && list.Count < count)
                {
                    list.Add(w);
                }
            }
            foreach (string s in Scpi.Args(Get("MEAS:SOUR")))
            {
                if (list.Count < count && IsSource(s) && !list.Contains(s))
                {
                    list.Add(s);
                }
            }
            while (list.Count < count)
            {
                list.Add(list.Contains("CHAN1") ? "CHAN2" : "CHAN1");
            }
            return list;
        }

        Thresholds Thr(string src)
        {
            Thresholds t;
            return mThresholds.TryGetValue(src, out t) ? t : mThresholds[string.Empty];
        }

        /// <summary>The record a measurement sees: the zoom window when :TIM:VIEW is WINDow (unless :MEAS:WINDow MAIN).</summary>
        Waveform MeasWave(string src)
        {
            Waveform w = Wave(src);
            if (Get("TIM:VIEW") == "WIND" && Get("MEAS:WIND") != "MAIN")
            {
                double center = Num("TIM:WIND:POS");
                double range = Num("TIM:WIND:RANG");
                w = w.Crop(center - range / 2, center + range / 2);
            }
            return w;
        }

        double MeasureSafe(string name, List<string> sources)
        {
            try
            {
                Waveform b = name == "DELT" ? MeasWave(sources[1]) : null;
                return Measurements.Measure(name, MeasWave(sources[0]), Thr(sources[0]), b, b == null ? null : Thr(sources[1]));
            }
            catch (ScpiException)
            {
                return Scpi.NotMeasured;
            }
        }

        string MeasureCommand(string name, List<string> a, bool query)
        {
            List<string> sources = Sources(a, name == "DELT" ? 2 : 1);
            if (query)
            {
                EnsureFresh();
                double value = MeasureSafe(name, sources);
                return name == "NPUL" && value < Scpi.NotMeasured ? ((long)value).ToString(Scpi.Inv) : Scpi.Fmt(value);
            }
            MeasStats m = new MeasStats();
            m.Name = name;
            m.Sources = sources;
            foreach (MeasStats old in mMeasList)
            {
                if (old.Label() == m.Label() && old.Name == name)
                {
                    return null;
                }
            }
            m.Add(MeasureSafe(name, sources));
            mMeasList.Add(m);
            if (mMeasList.Count > 20)
            {
                mMeasList.RemoveAt(0);
            }
            return null;
        }

        /// <summary>
        /// :MEAS:RESults?: statistics ON (1): "name,current,min,max,mean,stddev,count" for each active measurement,
        /// all joined by commas; OFF (0): the current values; CURR, MIN, MAX, MEAN, STDD, COUN: that column only.
        /// </summary>
        string Results()
        {
            EnsureFresh();
            string mode = Get("MEAS:STAT");
            List<string> parts = new List<string>();
            foreach (MeasStats m in mMeasList)
            {
                bool any = m.Count > 0;
                switch (mode)
                {
                    case "1": parts.Add(m.Line()); break;
                    case "MIN": parts.Add(Scpi.Fmt(any ? m.Min : Scpi.NotMeasured)); break;
                    case "MAX": parts.Add(Scpi.Fmt(any ? m.Max : Scpi.NotMeasured)); break;
                    case "MEAN": parts.Add(Scpi.Fmt(any ? m.Mean : Scpi.NotMeasured)); break;
                    case "STDD": parts.Add(Scpi.Fmt(any ? m.StdDev : Scpi.NotMeasured)); break;
                    case "COUN": parts.Add(Scpi.FmtInt(m.Count)); break;
                    default: parts.Add(Scpi.Fmt(m.Current)); break;
                }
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
            int next = 2;
            if (t.Mode == "PERC" || t.Mode == "VOLT")
            {
                t.Upper = NumArg(a, 2);
                t.Middle = NumArg(a, 3);
                t.Lower = NumArg(a, 4);
                if (t.Upper < t.Middle || t.Middle < t.Lower)
                {
                    throw new ScpiException(-222, "Data out of range");
                }
                next = 5;
            }
            else if (t.Mode != "STAN")
            {
                throw new ScpiException(-224, "Illegal parameter value");
            }
            if (a.Count > next)
            {
                mThresholds[Scpi.NormalizeWord(a[next])] = t;
            }
            else
            {
                mThresholds.Clear();
                mThresholds[string.Empty] = t;
            }
        }

        string DefineQuery(List<string> a)
        {
            string kind = Scpi.NormalizeWord(Arg(a, 0));
            if (kind == "THR")
            {
                return Thr(a.Count > 1 ? Scpi.NormalizeWord(a[1]) : string.Empty).ToString();
            }
            return Generic("MEAS:DEF:" + kind, string.Empty, true);
        }

        /// <summary>:MEAS:HISTogram:xxx? over the samples of :HIST:WINDow:SOURce inside the window limits.</summary>
        string Histogram(string name)
        {
            EnsureFresh();
            Waveform w = Wave(Get("HIST:WIND:SOUR"));
            double left = Limit("HIST:WIND:LLIM", double.MinValue);
            double right = Limit("HIST:WIND:RLIM", double.MaxValue);
            double bottom = Limit("HIST:WIND:BLIM", double.MinValue);
            double top = Limit("HIST:WIND:TLIM", double.MaxValue);
            bool vertical = Get("HIST:AXIS") != "HOR";
            List<double> hits = new List<double>();
            for (int i = 0; i < w.Count; i++)
            {
                double t = w.Time(i);
                double y = w.Y[i];
                if (!double.IsNaN(y) && t >= left && t <= right && y >= bottom && y <= top)
                {
                    hits.Add(vertical ? y : t);
                }
            }
            double value = Measurements.Histogram(name, hits);
            return name == "HITS" ? ((long)value).ToString(Scpi.Inv) : Scpi.Fmt(value);
        }

        double Limit(string key, double otherwise)
        {
            string text;
            double v;
            return mSettings.TryGetValue(key, out text) && Scpi.TryNumber(text, out v) ? v : otherwise;
        }

        // ---- Mask test ----

        bool Mask(string p, int n, List<string> a, string args, bool query, out string answer)
        {
            answer = null;
            long failures, failed;
            switch (query ? p + "?" : p)
            {
                case "MTES:STAR":
                    mMask.Started = mMask.Running = true;
                    mMask.Waveforms = 0;
                    mMask.Ticks = 0;
                    mRunning = true;
                    mSettings["MTES:ENAB"] = "1";
                    return true;
                case "MTES:STOP":
                    mMask.Running = false;
                    return true;
                case "MTES:ALIG":
                    Align();
                    return true;
                case "MTES:LOAD":
                    mSettings["MTES:LOAD"] = args;
                    mSettings["MTES:ENAB"] = "1";
                    Align();
                    return true;
                case "MTES:RUM":
                    string mode = Scpi.NormalizeWord(Arg(a, 0));
                    if (mode != "FOR" && mode != "WAV" && mode != "TIME" && mode != "UI")
                    {
                        throw new ScpiException(-224, "Illegal parameter value");
                    }
                    mMask.Limit = mode == "FOR" ? 0 : Positive(a, 1, false);
                    mMask.Mode = mode;
                    mSettings["MTES:RUM"] = Scpi.NormalizeValue(args);
                    return true;
                case "MTES:COUN:RES":
                    mMask.Waveforms = 0;
                    return true;
                case "MTES:NREG?":
                    answer = MaskTest.Regions.ToString(Scpi.Inv);
                    return true;
                case "MTES:RUN?":
                    Progress();
                    answer = mMask.Running && mRunning ? "1" : "0";
                    return true;
                case "MTES:COUN:WAV?":
                    Progress();
                    answer = Scpi.FmtInt(mMask.Waveforms);
                    return true;
                case "MTES:COUN:UI?":
                    Progress();
                    answer = Scpi.FmtInt((long)(mMask.Waveforms * UiPerWaveform()));
                    return true;
                case "MTES:COUN:FAIL?":
                case "MTES:COUN:HITS?":
                case "MTES:COUN:FWAV?":
                    Progress();
                    int region = a.Count > 0 ? Number(Scpi.NormalizeWord(a[0])) : 0;
                    if (region < 0 || region > MaskTest.Regions)
                    {
                        throw new ScpiException(-222, "Data out of range");
                    }
                    mMask.Count(PoolHits(), region, out failures, out failed);
                    answer = Scpi.FmtInt(p == "MTES:COUN:FWAV" ? failed : failures);
                    return true;
                case "MTES:SCAL:X#?":
                    answer = Scpi.Fmt(mMask.X1);
                    return true;
                case "MTES:SCAL:XDEL?":
                    answer = Scpi.Fmt(mMask.XDelta);
                    return true;
                case "MTES:SCAL:Y#?":
                    answer = Scpi.Fmt(n == 1 ? mMask.Y1 : mMask.Y2);
                    return true;
                case "MTES:SCAL:X#":
                    mMask.X1 = NumArg(a, 0);
                    return true;
                case "MTES:SCAL:XDEL":
                    mMask.XDelta = Positive(a, 0, false);
                    return true;
                case "MTES:SCAL:Y#":
                    // With BIND on, moving Y1 or Y2 slides the whole mask; with it off, it stretches.
                    double v = NumArg(a, 0);
                    double delta = v - (n == 1 ? mMask.Y1 : mMask.Y2);
                    bool bind = Scpi.IsTrue(Get("MTES:SCAL:BIND"));
                    mMask.Y1 += n == 1 || bind ? delta : 0;
                    mMask.Y2 += n == 2 || bind ? delta : 0;
                    return true;
            }
            return false;
        }

        double UiPerWaveform()
        {
            return Num("TIM:RANG") / Math.Max(mMask.XDelta, 1e-15);
        }

        /// <summary>A running mask test moves on at each query of its state; a finished one stops the acquisitions.</summary>
        void Progress()
        {
            if (!mMask.Started || !mMask.Running || !mRunning)
            {
                return;
            }
            mMask.Advance(UiPerWaveform());
            long failures, failed;
            mMask.Count(PoolHits(), 0, out failures, out failed);
            if (mMask.Running && failures > 0 && Scpi.IsTrue(Get("MTES:RUM:SOF")))
            {
                mMask.Running = false;
            }
            if (!mMask.Running)
            {
                mRunning = false;
            }
        }

        /// <summary>Hits per region of each pool waveform of the mask source (records with their own noise).</summary>
        long[][] PoolHits()
        {
            string src = Scpi.NormalizeWord(Get("MTES:SOUR"));
            int n = Pattern(src) == "CHAN#" ? Number(src) : 0;
            string key = src + "|" + (n >= 1 && n <= 4
                ? mSignals[n].Key() + "|" + Get("TIM:RANG") + "|" + Get("TIM:POS") + "|" + Get("CHAN" + n + ":RANG") + "|" + Get("CHAN" + n + ":OFFS")
                    + "|" + Get("ACQ:POIN") + "|" + Get("ACQ:AVER") + "|" + Get("ACQ:AVER:COUN")
                : mAcquisitions.ToString(Scpi.Inv));
            if (key != mPoolKey)
            {
                mPool = new Waveform[MaskTest.PoolSize];
                for (int j = 0; j < MaskTest.PoolSize; j++)
                {
                    mPool[j] = n >= 1 && n <= 4 ? ChannelRecord(n, (1L << 40) + j, 4000) : Wave(src);
                }
                mPoolKey = key;
            }
            long[][] hits = new long[MaskTest.PoolSize][];
            for (int j = 0; j < MaskTest.PoolSize; j++)
            {
                hits[j] = mMask.Hits(mPool[j]);
            }
            return hits;
        }

        /// <summary>:MTES:ALIGn (and :MTES:LOAD): Y1 = base, Y2 = top, X1 = first edge, XDELTA = mean edge spacing of the source.</summary>
        void Align()
        {
            string src = Scpi.NormalizeWord(Get("MTES:SOUR"));
            Waveform w = Wave(src);
            double top, bottom, max, min;
            Measurements.Levels(w, out top, out bottom, out max, out min);
            List<Edge> edges = Measurements.Edges(w, Thr(src));
            if (edges.Count < 2)
            {
                throw new ScpiException(-221, "Settings conflict; no signal to align the mask to");
            }
            mMask.Y1 = bottom;
            mMask.Y2 = top;
            mMask.X1 = edges[0].Time;
            mMask.XDelta = (edges[edges.Count - 1].Time - edges[0].Time) / (edges.Count - 1);
        }

        // ---- Screen and disk ----

        byte[] Screen(List<string> a)
        {
            string format = "PNG";
            bool invert = Scpi.IsTrue(Get("HARD:INKS"));
            foreach (string arg in a)
            {
                string w = Scpi.NormalizeWord(arg);
                if (Array.IndexOf(new string[] { "GIF", "PNG", "BMP", "BMP8", "JPG", "JPEG", "TIF", "TIFF" }, w) >= 0)
                {
                    format = w;
                }
                invert = w == "INV" || (invert && w != "NORM");
            }
            return Render(format, invert);
        }

        byte[] Render(string format, bool invert)
        {
            List<Trace> traces = new List<Trace>();
            for (int n = 1; n <= 12; n++)
            {
                string kind = n <= 4 ? "CHAN" : n <= 8 ? "FUNC" : "WMEM";
                string src = kind + ((n - 1) % 4 + 1);
                if (!Scpi.IsTrue(Get(src + ":DISP")))
                {
                    continue;
                }
                Trace t = new Trace();
                try
                {
                    t.Wave = Wave(src);
                }
                catch (ScpiException)
                {
                    continue;
                }
                t.Color = System.Drawing.Color.FromName(kind == "CHAN" ? Colors[n - 1] : kind == "FUNC" ? "Orchid" : "WhiteSmoke");
                t.HRange = Num(kind == "CHAN" ? "TIM:RANG" : kind == "FUNC" ? src + ":HOR:RANG" : src + ":XRAN");
                t.HCenter = Num(kind == "CHAN" ? "TIM:POS" : kind == "FUNC" ? src + ":HOR:POS" : src + ":XOFF");
                t.VRange = Num(kind == "CHAN" ? src + ":RANG" : kind == "FUNC" ? src + ":VERT:RANG" : src + ":YRAN");
                t.VCenter = Num(kind == "CHAN" ? src + ":OFFS" : kind == "FUNC" ? src + ":VERT:OFFS" : src + ":YOFF");
                traces.Add(t);
            }
            List<string> texts = new List<string>();
            string[] idn = Idn.Split(',');
            texts.Add(idn.Length > 1 ? idn[1] : Idn);
            texts.Add(Scpi.Fmt(Num("TIM:SCAL")) + " s/div");
            if (mMask.Started)
            {
                texts.Add("Mask: " + mMask.Waveforms + " wfms");
            }
            foreach (KeyValuePair<string, string> kv in mSettings)
            {
                if (Pattern(kv.Key) == "DISP:ANN#:TEXT" || kv.Key == "SYST:DSP" || kv.Key == "DISP:TEXT")
                {
                    texts.Add(Scpi.Unquote(kv.Value));
                }
            }
            return ScreenImage.Render(traces, mMask, Scpi.IsTrue(Get("MTES:ENAB")), texts, invert, format);
        }

        /// <summary>:DISK:SIMage "file"[,format,...]: a picture of the screen; the format comes from the arguments or the extension.</summary>
        void SaveImage(List<string> a)
        {
            string path = DiskFiles.MapPath(Arg(a, 0), mDiskDir);
            string format = Path.GetExtension(path).TrimStart('.').ToUpperInvariant();
            bool invert = Scpi.IsTrue(Get("HARD:INKS"));
            for (int i = 1; i < a.Count; i++)
            {
                string w = Scpi.NormalizeWord(a[i]);
                if (Array.IndexOf(new string[] { "GIF", "PNG", "BMP", "JPG", "TIF" }, w) >= 0)
                {
                    format = w;
                }
                invert = w == "INV" || (invert && w != "NORM");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, Render(format, invert));
        }

        /// <summary>:DISK:STORe SETup|source,"file"[,format]: a setup as command lines, or a waveform (see DiskFiles).</summary>
        void Store(List<string> a)
        {
            string source = Scpi.NormalizeWord(Arg(a, 0));
            string path = DiskFiles.MapPath(Arg(a, 1), mDiskDir);
            if (source != "SET")
            {
                DiskFiles.WriteWaveform(path, Wave(source), a.Count > 2 ? a[2] : null);
                return;
            }
            StringBuilder sb = new StringBuilder(SetupMarker + "\n");
            List<string> keys = new List<string>(mSettings.Keys);
            keys.Sort(StringComparer.Ordinal);
            foreach (string key in keys)
            {
                sb.Append(key.StartsWith("*") ? string.Empty : ":").Append(key).Append(' ').Append(mSettings[key]).Append('\n');
            }
            sb.Append(":MTES:SCAL:X1 ").Append(Scpi.Fmt(mMask.X1)).Append('\n');
            sb.Append(":MTES:SCAL:XDEL ").Append(Scpi.Fmt(mMask.XDelta)).Append('\n');
            sb.Append(":MTES:SCAL:BIND 0;:MTES:SCAL:Y1 ").Append(Scpi.Fmt(mMask.Y1)).Append(";:MTES:SCAL:Y2 ").Append(Scpi.Fmt(mMask.Y2));
            sb.Append(";:MTES:SCAL:BIND ").Append(Get("MTES:SCAL:BIND")).Append('\n');
            foreach (KeyValuePair<string, Thresholds> kv in mThresholds)
            {
                sb.Append(":MEAS:DEF ").Append(kv.Value).Append(kv.Key.Length > 0 ? "," + kv.Key : string.Empty).Append('\n');
            }
            foreach (MeasStats m in mMeasList)
            {
                sb.Append(":MEAS:").Append(m.Name).Append(' ').Append(string.Join(",", m.Sources.ToArray())).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, sb.ToString());
        }

        /// <summary>:DISK:LOAD "file"[,WMEMn]: a setup restores the settings; a waveform goes into a memory (WMEM1 by default).</summary>
        void Load(List<string> a)
        {
            string path = DiskFiles.MapPath(Arg(a, 0), mDiskDir);
            if (!File.Exists(path))
            {
                throw new ScpiException(-256, "File name not found");
            }
            string[] lines = File.ReadAllLines(path);
            if (lines.Length > 0 && lines[0].StartsWith(SetupMarker))
            {
                Reset();
                foreach (string line in lines)
                {
                    if (line.Trim().Length > 0 && !line.StartsWith("#"))
                    {
                        Execute(line);
                    }
                }
                return;
            }
            string dest = a.Count > 1 ? Scpi.NormalizeWord(a[1]) : "WMEM1";
            if (!Regex.IsMatch(dest, "^WMEM[1-4]$"))
            {
                throw new ScpiException(-222, "Data out of range");
            }
            StoreMemory(dest, DiskFiles.ReadWaveform(path, Num("TIM:RANG") / Num("ACQ:POIN")));
        }

        void StoreMemory(string dest, Waveform w)
        {
            if (!Regex.IsMatch(dest, "^WMEM[1-4]$"))
            {
                throw new ScpiException(-222, "Data out of range");
            }
            double min = double.MaxValue, max = double.MinValue;
            foreach (double y in w.Y)
            {
                if (!double.IsNaN(y))
                {
                    min = Math.Min(min, y);
                    max = Math.Max(max, y);
                }
            }
            if (!(w.YRange > 0) && max >= min)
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
