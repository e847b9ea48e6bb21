// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// The mask test: a simple eye mask scaled by X1/XDELTA/Y1/Y2, tested against the simulated signal.
using System;

namespace ScopeSim
{
    /// <summary>
    /// The mask, in units of its scale: u = ((t - X1) / XDELTA) modulo 1, v = (volts - Y1) / (Y2 - Y1).
    /// Region 1: a hexagon in the eye centre (u 0.2..0.8, v 0.25..0.75, pointed at u = 0.2 and 0.8);
    /// region 2: v above 1.25; region 3: v below -0.25. Failures are the samples inside a region. They are
    /// counted on a pool of PoolSize records with their own noise (tested waveform i is pool record i mod
    /// PoolSize), so the counts are deterministic, grow with the waveforms and follow the scale at once,
    /// which is what an alignment search that moves X1 or Y2 needs.
    /// </summary>
    public sealed class MaskTest
    {
        public const int Regions = 3;
        public const int PoolSize = 16;

        public double X1, XDelta = 5e-9, Y1 = -0.4, Y2 = 0.4;
        public bool Started, Running;
        public long Waveforms;
        public int Ticks;
        /// <summary>Run-until mode (FOR, WAV, TIME or UI) and its limit.</summary>
        public string Mode = "FOR";
        public double Limit;

        public static int Region(double u, double v)
        {
            if (v > 1.25 || v < -0.25)
                return v > 1.25 ? 2 : 3;
            double half = 0.25 * Math.Min(1.0, Math.Min(u - 0.2, 0.8 - u) / 0.15);
            return Math.Abs(v - 0.5) < half ? 1 : 0;
        }

        /// <summary>Hits per region (index 1..3) of one record.</summary>
        public long[] Hits(Waveform w)
        {
            long[] hits = new long[Regions + 1];
            for (int i = 0; i < w.Count && XDelta > 0 && Y2 != Y1; i++)
            {
                double u = (w.Time(i) - X1) / XDelta;
                if (!double.IsNaN(w.Y[i]))
                    hits[Region(u - Math.Floor(u), (w.Y[i] - Y1) / (Y2 - Y1))]++;
            }
            return hits;
        }

        /// <summary>Failures in one region (0 = all) and failed waveforms, over the waveforms tested so far.</summary>
        public void Count(long[][] poolHits, int region, out long failures, out long failedWaveforms)
        {
            failures = failedWaveforms = 0;
            for (int j = 0; j < PoolSize; j++)
            {
                long times = Waveforms / PoolSize + (j < Waveforms % PoolSize ? 1 : 0);
                for (int r = 1; r <= Regions; r++)
                    failures += region == 0 || region == r ? times * poolHits[j][r] : 0;
                failedWaveforms += poolHits[j][1] + poolHits[j][2] + poolHits[j][3] > 0 ? times : 0;
            }
        }

        /// <summary>
        /// The progress of a running test at each query of its state: a quarter of the WAV or UI limit (so four
        /// queries finish it), or 50 waveforms for FOR and TIME (a TIME test ends after four queries).
        /// </summary>
        public void Advance(double uiPerWaveform)
        {
            if (!Running)
                return;
            Ticks++;
            long target = Mode == "WAV" ? (long)Math.Ceiling(Limit) : Mode == "UI" ? (long)Math.Ceiling(Limit / Math.Max(uiPerWaveform, 1e-9)) : 0;
            if (target > 0)
            {
                Waveforms = Math.Max(Waveforms, Math.Min(target, Waveforms + (long)Math.Ceiling(target / 4.0)));
                Running = Waveforms < target;
                return;
            }
            Waveforms += 50;
            Running = Mode != "TIME" || Ticks < 4;
        }
    }
}
