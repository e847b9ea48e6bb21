// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// The scope's disk: where paths go, and the waveform files the sim writes and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ScopeSim
{
    public static class DiskFiles
    {
        /// <summary>
        /// A path sent to the scope. The app and the sim share this machine's file system, so a rooted local
        /// path is used as it is. A Windows path such as D:\User Files\x means nothing here and goes under the
        /// sim's working directory, into ScopeSimDisk/D/User Files/x. A relative path is relative to the current folder (:DISK:CDIR, :DISK:PWD?).
        /// </summary>
        public static string MapPath(string path, string currentDir)
        {
            path = Scpi.Unquote(path);
            Match drive = Regex.Match(path, @"^([A-Za-z]):[\\/]*(.*)$");
            if (path.StartsWith("/"))
                return path;
            if (drive.Success)
                return Path.Combine(Environment.CurrentDirectory, "ScopeSimDisk", drive.Groups[1].Value.ToUpperInvariant(), drive.Groups[2].Value.Replace('\\', '/'));
            return Path.Combine(currentDir, path.Replace('\\', '/'));
        }

        public static void MakeFolder(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        }

        /// <summary>
        /// Writes a waveform; the format (else the extension) picks CSV ("time,value" lines), TSV, TXT/YVAL (values),
        /// or anything else (INTernal, BIN, .wfm): the Infiniium .wfm layout that RalroTra.WfmFileWriter writes,
        /// a 296 byte header (Y axis at byte 84, X axis at 136) and little-endian 16 bit values.
        /// </summary>
        public static void WriteWaveform(string path, Waveform w, string format)
        {
            MakeFolder(path);
            string kind = Scpi.ShortNode(string.IsNullOrEmpty(format) ? Path.GetExtension(path).TrimStart('.') : format);
            if (kind == "CSV" || kind == "TSV" || kind == "TXT" || kind == "YVAL" || kind == "TEXT")
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < w.Count; i++)
                {
                    if (kind == "CSV" || kind == "TSV")
                        sb.Append(Scpi.Fmt(w.Time(i))).Append(kind == "CSV" ? ',' : '\t');
                    sb.Append(Scpi.Fmt(w.Y[i])).Append('\n');
                }
                File.WriteAllText(path, sb.ToString());
                return;
            }
            double inc, org, xRange = w.Count * w.XInc;
            w.Scale(true, out inc, out org);
            using (BinaryWriter bw = new BinaryWriter(File.Create(path)))
            {
                bw.Write(new byte[296]);
                bw.Seek(0, SeekOrigin.Begin);
                bw.Write(new byte[] { 0x2B, 1, 0, 0, 8, 0, 0, 0 });
                WriteAxis(bw, 84, w.Count - 1, (float)w.YRange, w.YCenter, inc, org, w.InSeconds ? 11 : 1);
                WriteAxis(bw, 136, w.Count - 1, (float)xRange, w.XOrg + xRange / 2, w.XInc, w.XOrg, 11);
                WriteAxis(bw, 188, w.Count - 1, (float)xRange, w.XOrg + xRange / 2, w.XInc, w.XOrg, 11);
                bw.Seek(292, SeekOrigin.Begin);
                bw.Write(2);
                foreach (double y in w.Y)
                    bw.Write(double.IsNaN(y) ? (short)31232 : (short)Math.Max(-32000, Math.Min(32000, Math.Round((y - org) / inc))));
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
            foreach (int v in new int[] { 1, units, 9, 1, 0 })
                bw.Write(v);
        }

        /// <summary>Reads a waveform written as above (or by WfmFileWriter); text may hold "time,value" or values only.</summary>
        public static Waveform ReadWaveform(string path, double defaultXInc)
        {
            byte[] bytes = File.ReadAllBytes(path);
            Waveform w = new Waveform();
            List<double> times = new List<double>(), values = new List<double>();
            if (bytes.Length >= 296 && bytes[0] == 0x2B)
            {
                int points = Math.Max(0, Math.Min(BitConverter.ToInt32(bytes, 84) + 1, (bytes.Length - 296) / 2));
                w.YRange = BitConverter.ToSingle(bytes, 88);
                w.YCenter = BitConverter.ToDouble(bytes, 92);
                w.InSeconds = BitConverter.ToInt32(bytes, 120) == 11;
                w.XInc = BitConverter.ToDouble(bytes, 152);
                w.XOrg = BitConverter.ToDouble(bytes, 160);
                for (int i = 0; i < points; i++)
                {
                    short v = BitConverter.ToInt16(bytes, 296 + 2 * i);
                    values.Add(v == 31232 ? double.NaN : v * BitConverter.ToDouble(bytes, 100) + BitConverter.ToDouble(bytes, 108));
                }
            }
            else
            {
                foreach (string line in Encoding.UTF8.GetString(bytes).Split('\n'))
                {
                    string[] cells = line.Trim().Split(new char[] { ',', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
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
                    throw new ScpiException(-257, "File name error; no waveform data");
                bool withTimes = times.Count == values.Count && times.Count > 1;
                w.XInc = withTimes ? (times[times.Count - 1] - times[0]) / (times.Count - 1) : defaultXInc;
                w.XOrg = withTimes ? times[0] : 0;
            }
            w.Y = values.ToArray();
            w.XInc = w.XInc > 0 ? w.XInc : defaultXInc;
            return w;
        }
    }
}
