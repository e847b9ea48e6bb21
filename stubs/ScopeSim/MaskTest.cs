// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// The mask test: a simple eye mask scaled by X1/XDELTA/Y1/Y2, tested against the simulated signal.
using System;

namespace ScopeSim
{
    /// <summary>
    /// The mask, in units of the scale: u = ((t - X1) / XDELTA) modulo 1, v = (volts - Y1) / (Y2 - Y1).
    /// Region 1: the hexagon in the eye centre (u 0.2..0.8, v 0.25..0.75, pointed at u = 0.2 and 0.8).
    /// Region 2: above v = 1.25. Region 3: below v = -0.25.
    /// Failures are the samples inside a region. They are counted on a pool of PoolSize simulated
    /// waveforms (the tested waveform i is pool waveform i mod PoolSize), so the counts are deterministic,
    /// grow with the number of waveforms and follow the scale at once, as the alignment search needs.
    /// </summary>
    public sealed class MaskTest
    {
        public const int Regions = 3;
        public const int PoolSize = 16;

        public double X1;
        public double XDelta = 5e-9;
        public double Y1 = -0.4;
        public double Y2 = 0.4;

        public bool Started;
        public bool Running;
        public long Waveforms;
        public int Ticks;
        /// <summary>Run-until mode: FOR, WAV, TIME or UI, with its limit.</summary>
        public string Mode = "FOR";
        public double Limit;

        public void Reset()
        {
            Started = Running = false;
            Waveforms = 0;
            Ticks = 0;
        }

        public static int Region(double u, double v)
        {
            if (v > 1.25)
            {
                return 2;
            }
            if (v < -0.25)
            {
                return 3;
            }
            if (u > 0.2 && u < 0.8)
            {
                double half = 0.25 * Math.Min(1.0, Math.Min(u - 0.2, 0.8 - u) / 0.15);
                if (Math.Abs(v - 0.5) < half)
                {
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>Hits per region (index 1..3) of one waveform.</summary>
        public long[] Hits(Waveform w)
        {
            long[] hits = new long[Regions + 1];
            double height = Y2 - Y1;
            if (XDelta <= 0 || height == 0)
            {
                return hits;
            }
            for (int i = 0; i < w.Count; i++)
            {
                if (double.IsNaN(w.Y[i]))
                {
                    continue;
                }
                double u = (w.Time(i) - X1) / XDelta;
                u -= Math.Floor(u);
                hits[Region(u, (w.Y[i] - Y1) / height)]++;
            }
            return hits;
        }

        /// <summary>Failures in one region (0 = all regions) and failed waveforms, over Waveforms tested waveforms.</summary>
        public void Count(long[][] poolHits, int region, out long failures, out long failedWaveforms)
        {
            failures = 0;
            failedWaveforms = 0;
            for (int j = 0; j < PoolSize; j++)
            {
                long times = Waveforms / PoolSize + (j < Waveforms % PoolSize ? 1 : 0);
                long hits = 0;
                for (int r = 1; r <= Regions; r++)
                {
                    if (region == 0 || region == r)
                    {
                        hits += poolHits[j][r];
                    }
                }
                failures += times * hits;
                if (poolHits[j][1] + poolHits[j][2] + poolHits[j][3] > 0)
                {
                    failedWaveforms += times;
                }
            }
        }

        /// <summary>
        /// Progress of a running test, made at each query of its state: a quarter of the run-until limit
        /// (so four queries finish it), or 50 waveforms per query when it runs forever or for a time.
        /// </summary>
        public void Advance(double uiPerWaveform)
        {
            if (!Running)
            {
                return;
            }
            Ticks++;
            long target = 0;
            if (Mode == "WAV")
            {
                target = (long)Math.Max(1, Math.Ceiling(Limit));
            }
            else if (Mode == "UI")
            {
                target = (long)Math.Max(1, Math.Ceiling(Limit / Math.Max(uiPerWaveform, 1e-9)));
            }
            if (target > 0)
            {
                Waveforms = Math.Max(Waveforms, Math.Min(target, Waveforms + (long)Math.Ceiling(target / 4.0)));
                Running = Waveforms < target;
            }
            else
            {
                Waveforms += 50;
                Running = Mode == "FOR" || Ticks < 4;
            }
        }
    }
}
