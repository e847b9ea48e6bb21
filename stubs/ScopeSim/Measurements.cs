// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// Measurements computed from waveform records: levels, edges, timing, jitter, histograms, statistics.
using System;
using System.Collections.Generic;

namespace ScopeSim
{
    /// <summary>Measurement thresholds (:MEAS:DEF THR,...): STAN = 90/50/10 %, PERC u,m,l in %, VOLT u,m,l in volts.</summary>
    public sealed class Thresholds
    {
        public string Mode = "STAN";
        public double Upper = 90;
        public double Middle = 50;
        public double Lower = 10;

        public void Levels(double top, double bottom, out double upper, out double middle, out double lower)
        {
            if (Mode == "VOLT")
            {
                upper = Upper;
                middle = Middle;
                lower = Lower;
                return;
            }
            double amplitude = top - bottom;
            upper = bottom + amplitude * Upper / 100;
            middle = bottom + amplitude * Middle / 100;
            lower = bottom + amplitude * Lower / 100;
        }

        public override string ToString()
        {
            if (Mode == "STAN")
            {
                return "THR,STAN";
            }
            return "THR," + Mode + "," + Scpi.Fmt(Upper) + "," + Scpi.Fmt(Middle) + "," + Scpi.Fmt(Lower);
        }
    }

    public struct Edge
    {
        public double Time;
        public bool Rising;
        /// <summary>Time from the lower to the upper threshold (rise or fall time).</summary>
        public double Span;
    }

    /// <summary>Running statistics of one active measurement.</summary>
    public sealed class MeasStats
    {
        public string Name;
        public List<string> Sources = new List<string>();
        public double Current = Scpi.NotMeasured;
        public double Min;
        public double Max;
        public double Mean;
        public double M2;
        public long Count;

        public void Add(double value)
        {
            Current = value;
            if (value >= Scpi.NotMeasured)
            {
                return;
            }
            Count++;
            if (Count == 1)
            {
                Min = Max = value;
            }
            Min = Math.Min(Min, value);
            Max = Math.Max(Max, value);
            double delta = value - Mean;
            Mean += delta / Count;
            M2 += delta * (value - Mean);
        }

        public void Reset()
        {
            Count = 0;
            Mean = M2 = 0;
            Current = Scpi.NotMeasured;
        }

        public double StdDev
        {
            get { return Count > 0 ? Math.Sqrt(M2 / Count) : 0; }
        }

        /// <summary>"name,current,min,max,mean,stddev,count".</summary>
        public string Line()
        {
            string none = Scpi.Fmt(Scpi.NotMeasured);
            return Label() + "," + Scpi.Fmt(Current) + "," + (Count > 0 ? Scpi.Fmt(Min) : none) + "," + (Count > 0 ? Scpi.Fmt(Max) : none)
                + "," + (Count > 0 ? Scpi.Fmt(Mean) : none) + "," + (Count > 0 ? Scpi.Fmt(StdDev) : none) + "," + Scpi.FmtInt(Count);
        }

        /// <summary>The Infiniium name of the measurement, e.g. "Frequency(1)", "Delta time(1-2)", "V p-p(f1)".</summary>
        public string Label()
        {
            string title;
            if (!Measurements.Titles.TryGetValue(Name, out title))
            {
                title = Name;
            }
            List<string> shortSources = new List<string>();
            foreach (string s in Sources)
            {
                shortSources.Add(s.StartsWith("CHAN") ? s.Substring(4) : s.StartsWith("FUNC") ? "f" + s.Substring(4) : s.StartsWith("WMEM") ? "m" + s.Substring(4) : s);
            }
            return title + "(" + string.Join("-", shortSources.ToArray()) + ")";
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

        /// <summary>Top and base by the histogram mode of the upper and lower halves, as a scope does.</summary>
        public static void Levels(Waveform w, out double top, out double bottom, out double max, out double min)
        {
            max = double.MinValue;
            min = double.MaxValue;
            foreach (double y in w.Y)
            {
                if (!double.IsNaN(y))
                {
                    max = Math.Max(max, y);
                    min = Math.Min(min, y);
                }
            }
            if (min > max)
            {
                top = bottom = max = min = double.NaN;
                return;
            }
            const int Bins = 200;
            int[] counts = new int[Bins];
            double width = Math.Max((max - min) / Bins, 1e-15);
            foreach (double y in w.Y)
            {
                if (!double.IsNaN(y))
                {
                    counts[Math.Min(Bins - 1, (int)((y - min) / width))]++;
                }
            }
            top = ModeMean(w, counts, Bins / 2, Bins, min, width);
            bottom = ModeMean(w, counts, 0, Bins / 2, min, width);
        }

        static double ModeMean(Waveform w, int[] counts, int from, int to, double min, double width)
        {
            int best = from;
            for (int i = from; i < to; i++)
            {
                if (counts[i] > counts[best])
                {
                    best = i;
                }
            }
            double lo = min + (best - 3) * width;
            double hi = min + (best + 4) * width;
            double sum = 0;
            int n = 0;
            foreach (double y in w.Y)
            {
                if (y >= lo && y <= hi)
                {
                    sum += y;
                    n++;
                }
            }
            return n > 0 ? sum / n : min + (best + 0.5) * width;
        }

        /// <summary>Edges that go from below the lower to above the upper threshold (or back); time at the middle.</summary>
        public static List<Edge> FindEdges(Waveform w, double upper, double middle, double lower)
        {
            List<Edge> edges = new List<Edge>();
            int state = 0;
            int lastLow = -1;
            int lastHigh = -1;
            double[] y = w.Y;
            for (int i = 0; i < y.Length; i++)
            {
                if (double.IsNaN(y[i]))
                {
                    continue;
                }
                if (y[i] <= lower)
                {
                    if (state == 2)
                    {
                        edges.Add(MakeEdge(w, lastHigh, i, false, upper, middle, lower));
                    }
                    state = 1;
                    lastLow = i;
                }
                else if (y[i] >= upper)
                {
                    if (state == 1)
                    {
                        edges.Add(MakeEdge(w, lastLow, i, true, upper, middle, lower));
                    }
                    state = 2;
                    lastHigh = i;
                }
            }
            return edges;
        }

        static Edge MakeEdge(Waveform w, int from, int to, bool rising, double upper, double middle, double lower)
        {
            Edge e = new Edge();
            e.Rising = rising;
            e.Time = Crossing(w, from, to, middle);
            double start = Interpolate(w, from, rising ? lower : upper);
            double end = Interpolate(w, to - 1, rising ? upper : lower);
            e.Span = end - start;
            return e;
        }

        static double Crossing(Waveform w, int from, int to, double level)
        {
            for (int j = from; j < to; j++)
            {
                if ((w.Y[j] - level) * (w.Y[j + 1] - level) <= 0 && w.Y[j] != w.Y[j + 1])
                {
                    return Interpolate(w, j, level);
                }
            }
            return w.Time(from);
        }

        static double Interpolate(Waveform w, int j, double level)
        {
            double a = w.Y[j];
            double b = w.Y[j + 1];
            double f = b == a ? 0 : (level - a) / (b - a);
            return w.Time(j) + Math.Max(0, Math.Min(1, f)) * w.XInc;
        }

        public static List<Edge> Edges(Waveform w, Thresholds thr)
        {
            double top, bottom, max, min, upper, middle, lower;
            Levels(w, out top, out bottom, out max, out min);
            if (double.IsNaN(top) || top - bottom <= 0.5 * (max - min))
            {
                return new List<Edge>();
            }
            thr.Levels(top, bottom, out upper, out middle, out lower);
            return FindEdges(w, upper, middle, lower);
        }

        static List<double> Times(List<Edge> edges, bool rising)
        {
            List<double> times = new List<double>();
            foreach (Edge e in edges)
            {
                if (e.Rising == rising)
                {
                    times.Add(e.Time);
                }
            }
            return times;
        }

        /// <summary>Time interval error of each rising edge against the straight line fitted through all of them.</summary>
        public static void Tie(List<Edge> edges, out List<double> times, out List<double> ties)
        {
            times = Times(edges, true);
            ties = new List<double>();
            int n = times.Count;
            if (n < 3)
            {
                return;
            }
            double sx = 0, sy = 0, sxx = 0, sxy = 0;
            for (int i = 0; i < n; i++)
            {
                sx += i;
                sy += times[i];
                sxx += (double)i * i;
                sxy += i * times[i];
            }
            double slope = (n * sxy - sx * sy) / (n * sxx - sx * sx);
            double intercept = (sy - slope * sx) / n;
            for (int i = 0; i < n; i++)
            {
                ties.Add(times[i] - (intercept + slope * i));
            }
        }

        static double Mean(List<double> values)
        {
            if (values.Count == 0)
            {
                return Scpi.NotMeasured;
            }
            double sum = 0;
            foreach (double v in values)
            {
                sum += v;
            }
            return sum / values.Count;
        }

        /// <summary>Widths between an edge of one kind and the next edge of the other kind.</summary>
        static List<double> Widths(List<Edge> edges, bool positive)
        {
            List<double> widths = new List<double>();
            for (int i = 0; i + 1 < edges.Count; i++)
            {
                if (edges[i].Rising == positive && edges[i + 1].Rising != positive)
                {
                    widths.Add(edges[i + 1].Time - edges[i].Time);
                }
            }
            return widths;
        }

        static List<double> Periods(List<Edge> edges)
        {
            List<double> rising = Times(edges, true);
            List<double> periods = new List<double>();
            for (int i = 1; i < rising.Count; i++)
            {
                periods.Add(rising[i] - rising[i - 1]);
            }
            return periods;
        }

        /// <summary>
        /// One measurement by its short name on waveform a (b for two-source measurements).
        /// Timing values are the mean over all cycles in the record; TIE is that of the last rising edge.
        /// </summary>
        public static double Measure(string name, Waveform a, Thresholds thrA, Waveform b, Thresholds thrB)
        {
            double top, bottom, max, min;
            Levels(a, out top, out bottom, out max, out min);
            if (double.IsNaN(top))
            {
                return Scpi.NotMeasured;
            }
            double upper, middle, lower;
            thrA.Levels(top, bottom, out upper, out middle, out lower);
            switch (name)
            {
                case "VPP": return max - min;
                case "VMAX": return max;
                case "VMIN": return min;
                case "VTOP": return top;
                case "VBAS": return bottom;
                case "VAMP": return top - bottom;
                case "VUPP": return upper;
                case "VMID": return middle;
                case "VLOW": return lower;
                case "OVER": return top - bottom > 0.5 * (max - min) ? (max - top) / (top - bottom) * 100 : Scpi.NotMeasured;
                case "PRES": return top - bottom > 0.5 * (max - min) ? (bottom - min) / (top - bottom) * 100 : Scpi.NotMeasured;
                case "VAV":
                case "VRMS":
                    double sum = 0, squares = 0;
                    int n = 0;
                    foreach (double y in a.Y)
                    {
                        if (!double.IsNaN(y))
                        {
                            sum += y;
                            squares += y * y;
                            n++;
                        }
                    }
                    return name == "VAV" ? sum / n : Math.Sqrt(squares / n);
            }
            // Edge based measurements need a signal with two clear levels (noise alone has none).
            List<Edge> edges = top - bottom > 0.5 * (max - min) ? FindEdges(a, upper, middle, lower) : new List<Edge>();
            List<double> periods = Periods(edges);
            switch (name)
            {
                case "PER": return Mean(periods);
                case "FREQ":
                    double period = Mean(periods);
                    return period >= Scpi.NotMeasured || period <= 0 ? Scpi.NotMeasured : 1 / period;
                case "RIS":
                case "FALL":
                    List<double> spans = new List<double>();
                    foreach (Edge e in edges)
                    {
                        if (e.Rising == (name == "RIS"))
                        {
                            spans.Add(e.Span);
                        }
                    }
                    return Mean(spans);
                case "PWID": return Mean(Widths(edges, true));
                case "NWID": return Mean(Widths(edges, false));
                case "NPUL": return Widths(edges, true).Count;
                case "DUTY":
                    double width = Mean(Widths(edges, true));
                    double cycle = Mean(periods);
                    return width >= Scpi.NotMeasured || cycle >= Scpi.NotMeasured ? Scpi.NotMeasured : width / cycle * 100;
                case "CTCJ":
                    if (periods.Count < 2)
                    {
                        return Scpi.NotMeasured;
                    }
                    double worst = 0;
                    for (int i = 1; i < periods.Count; i++)
                    {
                        worst = Math.Max(worst, Math.Abs(periods[i] - periods[i - 1]));
                    }
                    return worst;
                case "TIEC":
                case "TIED":
                    List<double> times, ties;
                    Tie(edges, out times, out ties);
                    return ties.Count > 0 ? ties[ties.Count - 1] : Scpi.NotMeasured;
                case "DELT":
                    List<double> first = Times(edges, true);
                    List<double> second = b == null ? new List<double>() : Times(Edges(b, thrB), true);
                    if (first.Count == 0 || second.Count == 0)
                    {
                        return Scpi.NotMeasured;
                    }
                    double best = second[0];
                    foreach (double t in second)
                    {
                        if (Math.Abs(t - first[0]) < Math.Abs(best - first[0]))
                        {
                            best = t;
                        }
                    }
                    return best - first[0];
            }
            return Scpi.NotMeasured;
        }

        /// <summary>:MEAS:HIST:xxx? of the values (vertical) or times (horizontal) inside the histogram window.</summary>
        public static double Histogram(string name, List<double> hits)
        {
            if (name == "HITS")
            {
                return hits.Count;
            }
            if (hits.Count == 0)
            {
                return Scpi.NotMeasured;
            }
            hits.Sort();
            double mean = Mean(hits);
            double sq = 0;
            foreach (double h in hits)
            {
                sq += (h - mean) * (h - mean);
            }
            double sd = Math.Sqrt(sq / hits.Count);
            switch (name)
            {
                case "PP": return hits[hits.Count - 1] - hits[0];
                case "MAX": return hits[hits.Count - 1];
                case "MIN": return hits[0];
                case "MEAN": return mean;
                case "MED": return hits[hits.Count / 2];
                case "STDD": return sd;
                case "M1S":
                case "M2S":
                case "M3S":
                    int k = name[1] - '0';
                    int inside = 0;
                    foreach (double h in hits)
                    {
                        if (Math.Abs(h - mean) <= k * sd)
                        {
                            inside++;
                        }
                    }
                    return 100.0 * inside / hits.Count;
            }
            return Scpi.NotMeasured;
        }
    }
}
