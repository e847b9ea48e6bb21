// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// The simulated input signals and the waveform records computed from them.
using System;
using System.Text;

namespace ScopeSim
{
    /// <summary>One record of samples: time of sample i = XOrg + i * XInc. NaN marks a hole.</summary>
    public sealed class Waveform
    {
        public double[] Y;
        public double XInc;
        public double XOrg;
        public bool InSeconds;
        /// <summary>Vertical screen range and centre, used to encode WORD/BYTE values of channels.</summary>
        public double YRange;
        public double YCenter;
        /// <summary>True when the data are clipped to the screen (channels), so the screen range gives the scale.</summary>
        public bool ScreenScaled;

        public int Count
        {
            get { return Y.Length; }
        }

        public double Time(int i)
        {
            return XOrg + i * XInc;
        }

        public Waveform Copy()
        {
            Waveform w = (Waveform)MemberwiseClone();
            w.Y = (double[])Y.Clone();
            return w;
        }

        /// <summary>The samples from time start to time end (the whole record when the window misses it).</summary>
        public Waveform Crop(double start, double end)
        {
            int first = Math.Max(0, (int)Math.Ceiling((start - XOrg) / XInc));
            int last = Math.Min(Count - 1, (int)Math.Floor((end - XOrg) / XInc));
            if (last - first < 2)
            {
                return this;
            }
            Waveform w = Copy();
            w.Y = new double[last - first + 1];
            Array.Copy(Y, first, w.Y, 0, w.Y.Length);
            w.XOrg = Time(first);
            return w;
        }

        /// <summary>Y increment and origin for WORD (bits = 16) or BYTE (bits = 8) data: volts = value * inc + org.</summary>
        public void Scale(bool word, out double inc, out double org)
        {
            double counts = word ? 60000.0 : 240.0;
            if (ScreenScaled && YRange > 0)
            {
                inc = YRange / counts;
                org = YCenter;
                return;
            }
            double min = double.MaxValue;
            double max = double.MinValue;
            foreach (double y in Y)
            {
                if (!double.IsNaN(y))
                {
                    min = Math.Min(min, y);
                    max = Math.Max(max, y);
                }
            }
            if (min > max)
            {
                min = max = 0;
            }
            org = InSeconds ? 0 : (max + min) / 2;
            double span = InSeconds ? 2 * Math.Max(Math.Abs(max), Math.Abs(min)) : max - min;
            inc = Math.Max(span * 1.05 / counts, InSeconds ? 1e-18 : 1e-12);
        }

        /// <summary>
        /// The data as sent for :WAV:DATA?. WORD: signed 16-bit, MSB first unless lsbFirst, holes = 31232.
        /// BYTE: signed 8-bit, holes = -128. ASCII: comma separated values.
        /// </summary>
        public byte[] Encode(string format, bool lsbFirst)
        {
            if (format == "ASC")
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    sb.Append(Scpi.Fmt(Y[i]));
                }
                return Encoding.ASCII.GetBytes(sb.ToString());
            }
            bool word = format != "BYTE";
            double inc;
            double org;
            Scale(word, out inc, out org);
            byte[] data = new byte[word ? 2 * Count : Count];
            for (int i = 0; i < Count; i++)
            {
                double y = Y[i];
                if (word)
                {
                    short v = double.IsNaN(y) ? (short)31232 : (short)Math.Max(-32000, Math.Min(32000, Math.Round((y - org) / inc)));
                    byte hi = (byte)((v >> 8) & 0xFF);
                    byte lo = (byte)(v & 0xFF);
                    data[2 * i] = lsbFirst ? lo : hi;
                    data[2 * i + 1] = lsbFirst ? hi : lo;
                }
                else
                {
                    sbyte v = double.IsNaN(y) ? (sbyte)-128 : (sbyte)Math.Max(-127, Math.Min(127, Math.Round((y - org) / inc)));
                    data[i] = (byte)v;
                }
            }
            return data;
        }
    }

    /// <summary>The signal that the sim feeds into one channel (its :SIMulate:CHANn settings).</summary>
    public sealed class ChannelSignal
    {
        public string Function = "NONE";
        public double Frequency = 100e6;
        public double Amplitude = 0.8;
        public double Offset;
        public double RiseTime = 100e-12;
        public double Jitter = 2e-12;
        public double Noise = 4e-3;

        public bool HasEdges
        {
            get { return Function != "NONE" && Frequency > 0; }
        }

        public string Key()
        {
            return string.Join("|", new string[] { Function, Scpi.Fmt(Frequency), Scpi.Fmt(Amplitude), Scpi.Fmt(Offset), Scpi.Fmt(RiseTime), Scpi.Fmt(Jitter), Scpi.Fmt(Noise) });
        }

        /// <summary>
        /// The samples of one acquisition. A square wave has a rising edge at t = 0 and every period after,
        /// each edge moved by its own Gaussian jitter and shaped by a tanh with the given 10-90 % rise time;
        /// Gaussian noise is added per sample. The pseudo-random numbers depend only on (acquisition, channel),
        /// so the same acquisition always gives the same record. noiseScale &lt; 1 models averaging.
        /// </summary>
        public double[] Generate(long acquisition, int channel, double t0, double dt, int n, double noiseScale)
        {
            double[] y = new double[n];
            ulong seed = Mix((ulong)acquisition * 1000003UL + (ulong)channel * 7919UL + 17UL);
            double halfPeriod = 0.5 / Math.Max(Frequency, 1e-3);
            double tau = Math.Max(RiseTime, 1e-15) / 2.1972;
            double jitter = Jitter * noiseScale;
            long lastEdge = long.MinValue;
            double edgeTime = 0;
            for (int i = 0; i < n; i++)
            {
                double t = t0 + i * dt;
                double v = Offset;
                if (Function == "SQU")
                {
                    long k = (long)Math.Round(t / halfPeriod);
                    if (k != lastEdge)
                    {
                        lastEdge = k;
                        edgeTime = k * halfPeriod + jitter * Gauss(seed ^ Mix((ulong)k * 2654435761UL + 3UL));
                    }
                    double s = 0.5 * (1 + Math.Tanh((t - edgeTime) / tau));
                    bool rising = (k & 1) == 0;
                    v += Amplitude * ((rising ? s : 1 - s) - 0.5);
                }
                else if (Function == "SINE")
                {
                    long cycle = (long)Math.Floor(t * Frequency);
                    double shift = jitter * Gauss(seed ^ Mix((ulong)cycle * 2654435761UL + 5UL));
                    v += Amplitude / 2 * Math.Sin(2 * Math.PI * Frequency * (t - shift));
                }
                y[i] = v + Noise * noiseScale * Gauss(seed + (ulong)i * 0x9E3779B97F4A7C15UL);
            }
            return y;
        }

        static ulong Mix(ulong x)
        {
            x += 0x9E3779B97F4A7C15UL;
            x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
            x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
            return x ^ (x >> 31);
        }

        static double Gauss(ulong seed)
        {
            ulong a = Mix(seed);
            ulong b = Mix(a ^ 0x5DEECE66DUL);
            double u1 = ((a >> 11) + 1) / 9007199254740993.0;
            double u2 = (b >> 11) / 9007199254740992.0;
            return Math.Sqrt(-2 * Math.Log(u1)) * Math.Cos(2 * Math.PI * u2);
        }
    }
}
