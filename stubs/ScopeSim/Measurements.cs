// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// Measurements computed from waveform records: levels, edges, timing, jitter, histograms, statistics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScopeSim
{
    /// <summary>:MEAS:DEFine THResholds: STAN = 90/50/10 %, PERC upper,middle,lower in %, VOLT upper,middle,lower in volts.</summary>
    public sealed class Thresholds
    {
        public string Mode = "STAN";
        public double Upper = 90, Middle = 50, Lower = 10;

        public double[] Levels(double top, double bottom)
        {
            if (Mode == "VOLT")
                return new double[] { Upper, Middle, Lower };
            double a = (top - bottom) / 100;
            return new double[] { bottom + a * Upper, bottom + a * Middle, bottom + a * Lower };
        }

        public override string ToString()
        {
            return Mode == "STAN" ? "THR,STAN" : "THR," + Mode + "," + Scpi.Fmt(Upper) + "," + Scpi.Fmt(Middle) + "," + Scpi.Fmt(Lower);
        }
    }

    public struct Edge
    {
        public double Time;
        public bool Rising;
        /// <summary>Time from the lower to the upper threshold (rise or fall time).</summary>
        public double Span;
    }

    /// <summary>An active measurement and its statistics over the acquisitions.</summary>
    public sealed class MeasStats
    {
        public string Name;
        public List<string> Sources;
        public double Current = Scpi.NotMeasured, Min, Max, Mean, M2;
        public long Count;

        public void Add(double value)
        {
            Current = value;
            if (value >= Scpi.NotMeasured)
                return;
            Min = Count == 0 ? value : Math.Min(Min, value);
            Max = Count == 0 ? value : Math.Max(Max, value);
            Count++;
            double delta = value - Mean;
            Mean += delta / Count;
            M2 += delta * (value - Mean);
        }

        public void Reset()
        {
            Count = 0;
            Mean = M2 = 0;
        }

        /// <summary>One statistic: CURR, MIN, MAX, MEAN, STDD or COUN.</summary>
        public string Get(string what)
        {
            if (what == "COUN")
                return Scpi.FmtInt(Count);
            if (what == "CURR" || Count == 0)
                return Scpi.Fmt(what == "CURR" ? Current : Scpi.NotMeasured);
            return Scpi.Fmt(what == "MIN" ? Min : what == "MAX" ? Max : what == "MEAN" ? Mean : Math.Sqrt(M2 / Count));
        }

        /// <summary>The Infiniium name, e.g. "Frequency(1)", "Delta time(1-2)", "V p-p(f1)" (f = function, m = memory).</summary>
        public string Label()
        {
            List<string> shortNames = new List<string>();
            foreach (string s in Sources)
                shortNames.Add(s.Replace("CHAN", string.Empty).Replace("FUNC", "f").Replace("WMEM", "m"));
            return Measurements.Titles[Name] + "(" + string.Join("-", shortNames.ToArray()) + ")";
        }
    }

    public static class Measurements
    {
        public static readonly Dictionary<string, string> Titles = new Dictionary<string, string>
        {
            { "FREQ", "Frequency" }, { "PER", "Period" }, { "VPP", "V p-p" }, { "VMAX", "V max" }, { "VMIN", "V min" },
            { "VAMP", "V amptd" }, { "VTOP", "V top" }, { "VBAS", "V base" }, { "VAV", "V avg" }, { "VRMS", "V rms" },
            { "RIS", "Rise time" }, { "FALL", "Fall time" }, { "PWID", "+ Width" }, { "NWID", "- Width" },
            { "DUTY", "Duty cycle" }, { "DELT", "Delta time" }, { "TIEC", "TIE" }, { "TIED", "TIE" },
            { "CTCJ", "Cycle-cycle jitter" }, { "OVER", "Overshoot" }, { "PRES", "Preshoot" },
            { "VUPP", "V upper" }, { "VMID", "V middle" }, { "VLOW", "V lower" }, { "NPUL", "Num pulses" },
        };

        /// <summary>Max, min, and top and base as the histogram modes of the upper and lower halves, as a scope finds them.</summary>
        public static void Levels(Waveform w, out double top, out double bottom, out double max, out double min)
        {
            double[] y = w.Y.Where(v => !double.IsNaN(v)).ToArray();
            top = bottom = max = min = double.NaN;
            if (y.Length == 0)
                return;
            max = y.Max();
            min = y.Min();
            double width = Math.Max((max - min) / 200, 1e-15);
            int[] counts = new int[200];
            foreach (double v in y)
                counts[Math.Min(199, (int)((v - min) / width))]++;
            top = ModeMean(y, counts, 100, min, width);
            bottom = ModeMean(y, counts, 0, min, width);
        }

        static double ModeMean(double[] y, int[] counts, int from, double min, double width)
        {
            int best = from;
            for (int i = from; i < from + 100; i++)
                if (counts[i] > counts[best])
                    best = i;
            double[] near = y.Where(v => v >= min + (best - 3) * width && v <= min + (best + 4) * width).ToArray();
            return near.Length > 0 ? near.Average() : min + (best + 0.5) * width;
        }

        /// <summary>True when the record has two clear levels (noise alone has not), so edges can be measured.</summary>
        static bool TwoLevels(double top, double bottom, double max, double min)
        {
            return top - bottom > 0.5 * (max - min);
        }

        /// <summary>Edges from below the lower to above the upper threshold (or back); their time is at the middle one.</summary>
        public static List<Edge> Edges(Waveform w, Thresholds thr)
        {
            double top, bottom, max, min;
            Levels(w, out top, out bottom, out max, out min);
            List<Edge> edges = new List<Edge>();
            if (double.IsNaN(top) || !TwoLevels(top, bottom, max, min))
                return edges;
            double[] level = thr.Levels(top, bottom);
            int state = 0, lastLow = -1, lastHigh = -1;
            for (int i = 0; i < w.Count; i++)
            {
                if (w.Y[i] <= level[2])
                {
                    if (state == 2)
                        edges.Add(MakeEdge(w, lastHigh, i, false, level));
                    state = 1;
                    lastLow = i;
                }
                else if (w.Y[i] >= level[0])
                {
                    if (state == 1)
                        edges.Add(MakeEdge(w, lastLow, i, true, level));
                    state = 2;
                    lastHigh = i;
                }
            }
            return edges;
        }

        static Edge MakeEdge(Waveform w, int from, int to, bool rising, double[] level)
        {
            Edge e = new Edge();
            e.Rising = rising;
            e.Time = w.Time(from);
            for (int j = from; j < to; j++)
            {
                if ((w.Y[j] - level[1]) * (w.Y[j + 1] - level[1]) <= 0 && w.Y[j] != w.Y[j + 1])
                {
                    e.Time = Interpolate(w, j, level[1]);
                    break;
                }
            }
            e.Span = Interpolate(w, to - 1, rising ? level[0] : level[2]) - Interpolate(w, from, rising ? level[2] : level[0]);
            return e;
        }

        static double Interpolate(Waveform w, int j, double level)
        {
            double a = w.Y[j], b = w.Y[j + 1];
            return w.Time(j) + (b == a ? 0 : Math.Max(0, Math.Min(1, (level - a) / (b - a)))) * w.XInc;
        }

        static List<double> Select(List<Edge> edges, bool rising, bool spans)
        {
            return edges.Where(e => e.Rising == rising).Select(e => spans ? e.Span : e.Time).ToList();
        }

        /// <summary>Time interval error of each rising edge against the straight line fitted through all of them.</summary>
        public static void Tie(List<Edge> edges, out List<double> times, out List<double> ties)
        {
            times = Select(edges, true, false);
            ties = new List<double>();
            int n = times.Count;
            double sx = 0, sy = 0, sxx = 0, sxy = 0;
            for (int i = 0; i < n; i++)
            {
                sx += i;
                sy += times[i];
                sxx += (double)i * i;
                sxy += i * times[i];
            }
            double slope = (n * sxy - sx * sy) / (n * sxx - sx * sx);
            for (int i = 0; n >= 3 && i < n; i++)
                ties.Add(times[i] - ((sy - slope * sx) / n + slope * i));
        }

        static double Mean(List<double> values)
        {
            return values.Count == 0 ? Scpi.NotMeasured : values.Average();
        }

        /// <summary>Differences between each edge of the given kind and the next edge (of the other kind when widths).</summary>
        static List<double> Gaps(List<Edge> edges, bool rising, bool periods)
        {
            List<double> list = new List<double>();
            List<double> times = Select(edges, true, false);
            for (int i = 0; periods && i + 1 < times.Count; i++)
                list.Add(times[i + 1] - times[i]);
            for (int i = 0; !periods && i + 1 < edges.Count; i++)
                if (edges[i].Rising == rising && edges[i + 1].Rising != rising)
                    list.Add(edges[i + 1].Time - edges[i].Time);
            return list;
        }

        /// <summary>
        /// One measurement by its short name on a (b: second source of DELT). Timing values are the mean over the
        /// cycles of the record; TIE is that of the last rising edge; CTCJ the largest change between periods.
        /// </summary>
        public static double Measure(string name, Waveform a, Thresholds thr, Waveform b, Thresholds thrB)
        {
            double top, bottom, max, min;
            Levels(a, out top, out bottom, out max, out min);
            if (double.IsNaN(top))
                return Scpi.NotMeasured;
            double[] level = thr.Levels(top, bottom);
            bool twoLevels = TwoLevels(top, bottom, max, min);
            IEnumerable<double> valid = a.Y.Where(y => !double.IsNaN(y));
            switch (name)
            {
                case "VPP": return max - min;
                case "VMAX": return max;
                case "VMIN": return min;
                case "VTOP": return top;
                case "VBAS": return bottom;
                case "VAMP": return top - bottom;
                case "VUPP": return level[0];
                case "VMID": return level[1];
                case "VLOW": return level[2];
                case "VAV": return valid.Average();
                case "VRMS": return Math.Sqrt(valid.Average(y => y * y));
                case "OVER": return twoLevels ? (max - top) / (top - bottom) * 100 : Scpi.NotMeasured;
                case "PRES": return twoLevels ? (bottom - min) / (top - bottom) * 100 : Scpi.NotMeasured;
            }
            List<Edge> edges = Edges(a, thr);
            List<double> periods = Gaps(edges, true, true);
            double period = Mean(periods);
            double width = Mean(Gaps(edges, true, false));
            switch (name)
            {
                case "PER": return period;
                case "FREQ": return period >= Scpi.NotMeasured ? period : 1 / period;
                case "RIS": return Mean(Select(edges, true, true));
                case "FALL": return Mean(Select(edges, false, true));
                case "PWID": return width;
                case "NWID": return Mean(Gaps(edges, false, false));
                case "NPUL": return Gaps(edges, true, false).Count;
                case "DUTY": return width >= Scpi.NotMeasured || period >= Scpi.NotMeasured ? Scpi.NotMeasured : width / period * 100;
                case "CTCJ":
                    double worst = periods.Count < 2 ? Scpi.NotMeasured : 0;
                    for (int i = 1; i < periods.Count; i++)
                        worst = Math.Max(worst, Math.Abs(periods[i] - periods[i - 1]));
                    return worst;
                case "TIEC":
                case "TIED":
                    List<double> times, ties;
                    Tie(edges, out times, out ties);
                    return ties.Count > 0 ? ties[ties.Count - 1] : Scpi.NotMeasured;
                // DELT here always runs from the first rising edge of the first source to the
                // rising edge of the second source nearest to it, both at the middle threshold;
                // the instrument instead picks the edges, their direction and their number from
                // its delta-time definition, which this stub does not read.
                case "DELT":
                    List<double> first = Select(edges, true, false);
                    List<double> second = b == null ? new List<double>() : Select(Edges(b, thrB), true, false);
                    if (first.Count == 0 || second.Count == 0)
                        return Scpi.NotMeasured;
                    double best = second[0];
                    foreach (double t in second)
                        if (Math.Abs(t - first[0]) < Math.Abs(best - first[0]))
                            best = t;
                    return best - first[0];
            }
            return Scpi.NotMeasured;
        }

        /// <summary>:MEAS:HISTogram:xxx? (PP, MAX, MIN, MEAN, MED, STDD, HITS, M1S/M2S/M3S) of the values hit.</summary>
        public static double Histogram(string name, List<double> hits)
        {
            if (name == "HITS" || hits.Count == 0)
                return name == "HITS" ? hits.Count : Scpi.NotMeasured;
            hits.Sort();
            double mean = hits.Average(), sd = Math.Sqrt(hits.Average(h => (h - mean) * (h - mean)));
            switch (name)
            {
                case "PP": return hits[hits.Count - 1] - hits[0];
                case "MAX": return hits[hits.Count - 1];
                case "MIN": return hits[0];
                case "MEAN": return mean;
                case "MED": return hits[hits.Count / 2];
                case "STDD": return sd;
                case "M1S": case "M2S": case "M3S": return 100.0 * hits.Count(h => Math.Abs(h - mean) <= (name[1] - '0') * sd) / hits.Count;
            }
            return Scpi.NotMeasured;
        }
    }
}
