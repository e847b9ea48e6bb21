// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// The simulated input signals and the waveform records computed from them.
using System;
using System.Linq;
using System.Text;

namespace ScopeSim
{
    /// <summary>One record: sample i is at time XOrg + i * XInc. NaN marks a hole.</summary>
    public sealed class Waveform
    {
        public double[] Y;
        public double XInc;
        public double XOrg;
        public bool InSeconds;
        /// <summary>Vertical screen range and centre. Channel data are clipped to them and encoded by them.</summary>
        public double YRange;
        public double YCenter;
        public bool ScreenScaled;

        public int Count { get { return Y.Length; } }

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

        /// <summary>The samples from time start to end (the whole record when fewer than 3 fall inside).</summary>
        public Waveform Crop(double start, double end)
        {
            int first = Math.Max(0, (int)Math.Ceiling((start - XOrg) / XInc));
            int last = Math.Min(Count - 1, (int)Math.Floor((end - XOrg) / XInc));
            if (last - first < 2)
                return this;
            Waveform w = Copy();
            w.Y = new double[last - first + 1];
            Array.Copy(Y, first, w.Y, 0, w.Y.Length);
            w.XOrg = Time(first);
            return w;
        }

        /// <summary>Y increment and origin of WORD (else BYTE) data: value * inc + org. The screen spans +-30000 (+-120).</summary>
        public void Scale(bool word, out double inc, out double org)
        {
            double[] valid = Y.Where(y => !double.IsNaN(y)).DefaultIfEmpty(0).ToArray();
            double min = valid.Min(), max = valid.Max();
            if (ScreenScaled && YRange > 0)
            {
                min = YCenter - YRange / 2;
                max = YCenter + YRange / 2;
            }
            else if (InSeconds)
            {
                max = Math.Max(Math.Abs(min), Math.Abs(max)) * 1.05;
                min = -max;
            }
            org = (max + min) / 2;
            inc = Math.Max((max - min) / (word ? 60000.0 : 240.0), InSeconds ? 1e-18 : 1e-12);
        }

        /// <summary>:WAV:DATA? data. WORD: signed 16 bit, MSB first unless lsbFirst, holes 31232; BYTE: signed 8 bit; ASC: text.</summary>
        public byte[] Encode(string format, bool lsbFirst)
        {
            if (format == "ASC")
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < Count; i++)
                    sb.Append(i > 0 ? "," : string.Empty).Append(Scpi.Fmt(Y[i]));
                return Encoding.ASCII.GetBytes(sb.ToString());
            }
            bool word = format != "BYTE";
            double inc, org;
            Scale(word, out inc, out org);
            byte[] data = new byte[word ? 2 * Count : Count];
            for (int i = 0; i < Count; i++)
            {
                double v = Math.Max(-32000, Math.Min(32000, Math.Round((Y[i] - org) / inc)));
                if (!word)
                {
                    data[i] = (byte)(sbyte)(double.IsNaN(Y[i]) ? -128 : Math.Max(-127, Math.Min(127, v)));
                    continue;
                }
                short s = double.IsNaN(Y[i]) ? (short)31232 : (short)v;
                data[2 * i + (lsbFirst ? 1 : 0)] = (byte)(s >> 8);
                data[2 * i + (lsbFirst ? 0 : 1)] = (byte)s;
            }
            return data;
        }
    }

    /// <summary>The signal fed into one channel (its :SIMulate:CHANn settings).</summary>
    public sealed class ChannelSignal
    {
        public string Function = "NONE";
        public double Frequency = 100e6;
        public double Amplitude = 0.8;
        public double Offset;
        public double RiseTime = 100e-12;
        public double Jitter = 2e-12;
        public double Noise = 4e-3;

        public string Key()
        {
            return Function + "|" + Frequency + "|" + Amplitude + "|" + Offset + "|" + RiseTime + "|" + Jitter + "|" + Noise;
        }

        /// <summary>
        /// One acquisition. A square wave rises at t = 0 and every period after; each edge is moved by its own
        /// Gaussian jitter and shaped by a tanh of the given 10-90 % rise time. Gaussian noise is added to every
        /// sample. The pseudo-random numbers depend only on (acquisition, channel, edge or sample), so a record
        /// can be computed again identically. noiseScale &lt; 1 models averaging.
        /// </summary>
        public double[] Generate(long acquisition, int channel, double t0, double dt, int n, double noiseScale)
        {
            double[] y = new double[n];
            ulong seed = Mix((ulong)acquisition * 1000003UL + (ulong)channel * 7919UL);
            double halfPeriod = 0.5 / Math.Max(Frequency, 1e-3);
            double tau = Math.Max(RiseTime, 1e-15) / 2.1972;
            long lastEdge = long.MinValue;
            double edge = 0;
            for (int i = 0; i < n; i++)
            {
                double t = t0 + i * dt;
                double v = Offset;
                if (Function == "SQU")
                {
                    long k = (long)Math.Round(t / halfPeriod);
                    if (k != lastEdge)
                        edge = k * halfPeriod + Jitter * noiseScale * Gauss(seed ^ Mix((ulong)k + 3UL));
                    lastEdge = k;
                    double s = 0.5 * (1 + Math.Tanh((t - edge) / tau));
                    v += Amplitude * (((k & 1) == 0 ? s : 1 - s) - 0.5);
                }
                else if (Function == "SINE")
                {
                    long cycle = (long)Math.Floor(t * Frequency);
                    double shift = Jitter * noiseScale * Gauss(seed ^ Mix((ulong)cycle + 5UL));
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
            ulong a = Mix(seed), b = Mix(a ^ 0x5DEECE66DUL);
            return Math.Sqrt(-2 * Math.Log(((a >> 11) + 1) / 9007199254740993.0)) * Math.Cos(2 * Math.PI * (b >> 11) / 9007199254740992.0);
        }
    }
}
