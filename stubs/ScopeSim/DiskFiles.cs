// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// The scope's disk: where paths go, and waveform files in the formats the sim writes and reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ScopeSim
{
    public static class DiskFiles
    {
        /// <summary>
        /// A path sent to the scope as a local path of this machine. The app and the sim share the file
        /// system, so an existing or rooted local path is used as it is (a Mono program may write names
        /// with a '\' in them). A Windows path such as D:\User Files\x, which has no meaning here, goes into
        /// a folder under the sim's working directory: ScopeSimDisk/D/User Files/x. A relative path is
        /// relative to the sim's current folder (:DISK:CDIR, :DISK:PWD?).
        /// </summary>
        public static string MapPath(string path, string currentDir)
        {
            path = Scpi.Unquote(path);
            if (File.Exists(path) || Directory.Exists(path))
            {
                return path;
            }
            Match drive = Regex.Match(path, @"^([A-Za-z]):[\\/]*(.*)$");
            if (drive.Success)
            {
                string rest = drive.Groups[2].Value.Replace('\\', '/');
                return Path.Combine(Path.Combine(Path.Combine(Environment.CurrentDirectory, "ScopeSimDisk"), drive.Groups[1].Value.ToUpperInvariant()), rest);
            }
            if (path.StartsWith("/"))
            {
                return path;
            }
            return Path.Combine(currentDir, path.Replace('\\', '/'));
        }

        static void MakeFolder(string path)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Writes a waveform. Format (or else the file extension): CSV ("time,value" lines), TSV,
        /// TXT/YVAL (one value a line), or INT/BIN/WFM (the Infiniium .wfm layout that RalroTra.WfmFileWriter
        /// writes: 296 byte header, then little-endian 16-bit values).
        /// </summary>
        public static void WriteWaveform(string path, Waveform w, string format)
        {
            MakeFolder(path);
            string ext = Path.GetExtension(path).TrimStart('.').ToUpperInvariant();
            string kind = string.IsNullOrEmpty(format) ? ext : Scpi.ShortNode(format);
            if (kind == "CSV" || kind == "TSV" || kind == "TXT" || kind == "YVAL" || kind == "TEXT")
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < w.Count; i++)
                {
                    if (kind == "CSV" || kind == "TSV")
                    {
                        sb.Append(Scpi.Fmt(w.Time(i))).Append(kind == "CSV" ? ',' : '\t');
                    }
                    sb.Append(Scpi.Fmt(w.Y[i])).Append('\n');
                }
                File.WriteAllText(path, sb.ToString());
                return;
            }
            double inc, org;
            w.Scale(true, out inc, out org);
            using (BinaryWriter bw = new BinaryWriter(File.Create(path)))
            {
                bw.Write(new byte[296]);
                bw.Seek(0, SeekOrigin.Begin);
                bw.Write((byte)0x2B);
                bw.Write((byte)1);
                bw.Seek(4, SeekOrigin.Begin);
                bw.Write(8);
                int units = w.InSeconds ? 11 : 1;
                WriteAxis(bw, 84, w.Count - 1, (float)w.YRange, w.YCenter, inc, org, units);
                double xRange = w.Count * w.XInc;
                WriteAxis(bw, 136, w.Count - 1, (float)xRange, w.XOrg + xRange / 2, w.XInc, w.XOrg, 11);
                WriteAxis(bw, 188, w.Count - 1, (float)xRange, w.XOrg + xRange / 2, w.XInc, w.XOrg, 11);
                bw.Seek(292, SeekOrigin.Begin);
                bw.Write(2);
                foreach (double y in w.Y)
                {
                    bw.Write(double.IsNaN(y) ? (short)31232 : (short)Math.Max(-32000, Math.Min(32000, Math.Round((y - org) / inc))));
                }
            }
        }

        static void WriteAxis(BinaryWriter bw, int at, int maxPt, float range, double center, double inc, double org, int units)
        {
            bw.Seek(at, SeekOrigin.Begin);
            bw.Write(maxPt);
            bw.Write(range);
            bw.Write(center);
            bw.Write(inc);
            bw.Write(org);
            bw.Write(1);
            bw.Write(units);
            bw.Write(9);
            bw.Write(1);
            bw.Write(0);
        }

        /// <summary>Reads a waveform written as above (or by WfmFileWriter); text files may hold "time,value" or values only.</summary>
        public static Waveform ReadWaveform(string path, double defaultXInc)
        {
            byte[] bytes = File.ReadAllBytes(path);
            Waveform w = new Waveform();
            if (bytes.Length >= 296 && bytes[0] == 0x2B)
            {
                int points = Math.Min(BitConverter.ToInt32(bytes, 84) + 1, (bytes.Length - 296) / 2);
                points = Math.Max(points, 0);
                w.YRange = BitConverter.ToSingle(bytes, 88);
                w.YCenter = BitConverter.ToDouble(bytes, 92);
                double yInc = BitConverter.ToDouble(bytes, 100);
                double yOrg = BitConverter.ToDouble(bytes, 108);
                w.InSeconds = BitConverter.ToInt32(bytes, 120) == 11;
                w.XInc = BitConverter.ToDouble(bytes, 152);
                w.XOrg = BitConverter.ToDouble(bytes, 160);
                w.Y = new double[points];
                for (int i = 0; i < points; i++)
                {
                    short v = BitConverter.ToInt16(bytes, 296 + 2 * i);
                    w.Y[i] = v == 31232 ? double.NaN : v * yInc + yOrg;
                }
            }
            else
            {
                List<double> times = new List<double>();
                List<double> values = new List<double>();
                foreach (string raw in Encoding.UTF8.GetString(bytes).Split('\n'))
                {
                    string[] cells = raw.Trim().Split(new char[] { ',', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    double a, b;
                    if (cells.Length >= 2 && Scpi.TryNumber(cells[0], out a) && Scpi.TryNumber(cells[1], out b))
                    {
                        times.Add(a);
                        values.Add(b);
                    }
                    else if (cells.Length == 1 && Scpi.TryNumber(cells[0], out a))
                    {
                        values.Add(a);
                    }
                }
                if (values.Count == 0)
                {
                    throw new InvalidDataException("no waveform data in " + path);
                }
                w.Y = values.ToArray();
                w.XInc = times.Count == values.Count && times.Count > 1 ? (times[times.Count - 1] - times[0]) / (times.Count - 1) : defaultXInc;
                w.XOrg = times.Count == values.Count && times.Count > 0 ? times[0] : 0;
            }
            if (w.XInc <= 0 || double.IsNaN(w.XInc))
            {
                w.XInc = defaultXInc;
            }
            return w;
        }
    }
}
