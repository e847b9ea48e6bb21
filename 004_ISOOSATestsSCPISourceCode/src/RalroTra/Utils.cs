using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Agilent.Infiniium.AppFW.Remote;
using RalroTra.Utilities;
using TestStepLib;

namespace RalroTra
{
    /// <summary>
    /// General helpers of the application framework: files, formatting, the instrument family and the scope.
    /// </summary>
    public static class Utils
    {
        private const double MAX_JITTER_MEMORY_DEPTH = 4e6;
        private const double MAX_JITTER_EDGES = 1e6;
        private const int DEFAULT_NUM_CHANNELS = 4;
        private static HardwareProfile sHostHardwareProfile;
        private static bool sScopeDefaultIncludesPreset = true;

        /// <summary>The install folder of the application (Settings.ProgramFilesAppDir).</summary>
        public static string ProgramFilesAppDir { get; set; }

        /// <summary>The install folder of the program.</summary>
        public static string ProgramFilesPath { get; set; }

        /// <summary>The folder of the application's data (projects, logs).</summary>
        public static string ApplicationDataPath { get; set; }

        /// <summary>The folder of the application's documents.</summary>
        public static string CommonDocumentsPath { get; set; }

        /// <summary>Whether screen shots are taken with inverted colors.</summary>
        public static bool InvertScreenShots { get; set; }

        /// <summary>Whether DoScopeLightweightDefault presets the scope first.</summary>
        public static bool ScopeDefaultIncludesPreset
        {
            get { return sScopeDefaultIncludesPreset; }
            set { sScopeDefaultIncludesPreset = value; }
        }

        /// <summary>Set while a project is being opened.</summary>
        public static bool LoadingProject { get; set; }

        /// <summary>Set when the application's limits are user-defined.</summary>
        public static bool UserDefinedApp { get; set; }

        /// <summary>Raised when DoScopeLightweightDefault has set the scope to its defaults.</summary>
        public static event EventHandler PresetCompleted;

        /// <summary>
        /// The behaviour of the connected instrument's family, chosen from its *IDN? reply.
        /// Set it to null when the instrument changes.
        /// </summary>
        public static HardwareProfile HostHardwareProfile
        {
            get
            {
                if (sHostHardwareProfile == null)
                {
                    string idn = string.Empty;
                    try
                    {
                        idn = IOManager.I.Scope.Query("*IDN?");
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("No instrument for the hardware profile: " + e.Message);
                    }
                    sHostHardwareProfile = GetHardwareProfile(idn);
                }
                return sHostHardwareProfile;
            }
            set { sHostHardwareProfile = value; }
        }

        // Chooses the hardware profile of an instrument from its *IDN? reply.
        private static HardwareProfile GetHardwareProfile(string idn)
        {
            string[] fields = (idn ?? string.Empty).Split(',');
            string model = (fields.Length > 1 ? fields[1] : string.Empty).ToUpper().Replace("-", "").Replace(" ", "");
            if (model.StartsWith("86"))
            {
                return new HardwareProfileDca();
            }
            if (Regex.IsMatch(model, @"^(DSO|MSO|DSA)(X|V|Z|S)?(8|9)\d{3}|^(DSO|MSO|DSA)S\d|^(UXR|MXR|EXR)"))
            {
                return new HardwareProfileInfiniium();
            }
            if (Regex.IsMatch(model, @"^(DSO|MSO)X?[1-7]\d{3}"))
            {
                return new HardwareProfileInfiniiVision();
            }
            return new HardwareProfileGeneric();
        }

        #region Files

        /// <summary>
        /// Finds a file as given or in the application's install folder; throws when it is in neither.
        /// </summary>
        public static string GetFile(string file)
        {
            if (File.Exists(file))
            {
                return Path.GetFullPath(file);
            }
            if (!string.IsNullOrEmpty(ProgramFilesAppDir) && File.Exists(Path.Combine(ProgramFilesAppDir, file)))
            {
                return Path.Combine(ProgramFilesAppDir, file);
            }
            throw new FileNotFoundException("File not found: " + file, file);
        }

        /// <summary>The path of a file given relative to a folder (or rooted).</summary>
        public static string GetFile(string dir, string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return string.Empty;
            }
            return Path.Combine(dir ?? string.Empty, file.Replace('\\', Path.DirectorySeparatorChar));
        }

        public static object GetObjectFromFile(Type type, string fullPath)
        {
            return GetObjectFromFile(type, fullPath, new Type[0]);
        }

        public static object GetObjectFromFile(Type type, string dir, string file)
        {
            return GetObjectFromFile(type, GetFile(dir, file), new Type[0]);
        }

        public static object GetObjectFromFile(Type type, string dir, string file, Type[] extraTypes)
        {
            return GetObjectFromFile(type, GetFile(dir, file), extraTypes);
        }

        private static object GetObjectFromFile(Type type, string fullPath, Type[] extraTypes)
        {
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("File not found: " + fullPath, fullPath);
            }
            XmlSerializer serializer = new XmlSerializer(type, extraTypes ?? new Type[0]);
            using (StreamReader reader = new StreamReader(fullPath))
            {
                return serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Returns the path of a file as the instrument's tools expect it; a missing file is created when asked.
        /// (No short 8.3 names exist on this platform.)
        /// </summary>
        public static string GetShortPath(string path, bool createIfMissing)
        {
            if (createIfMissing && !File.Exists(path))
            {
                File.WriteAllText(path, string.Empty);
            }
            return Path.GetFullPath(path);
        }

        public static bool PathContainsSubdirectories(string path)
        {
            return Directory.Exists(path) && Directory.GetDirectories(path).Length > 0;
        }

        /// <summary>Waits until a file exists; false after the timeout.</summary>
        public static bool WaitForFileCreation(string path, int timeoutMs, int pollMs)
        {
            while (!File.Exists(path) && timeoutMs > 0)
            {
                timeoutMs -= pollMs;
                Thread.Sleep(pollMs);
            }
            return File.Exists(path);
        }

        /// <summary>Waits until a file can be opened for writing; false after the timeout.</summary>
        public static bool WaitForFileCompletion(string path, int timeoutMs, int pollMs)
        {
            while (true)
            {
                try
                {
                    using (new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.None))
                    {
                        return true;
                    }
                }
                catch (IOException)
                {
                    if (timeoutMs <= 0)
                    {
                        return false;
                    }
                    timeoutMs -= pollMs;
                    Thread.Sleep(pollMs);
                }
            }
        }

        /// <summary>The help file's path relative to the help folder.</summary>
        public static string MakePathRelativeToHelpDir(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }
            url = url.Replace('\\', '/');
            int index = url.IndexOf("help/", StringComparison.OrdinalIgnoreCase);
            return (index == -1) ? url : url.Substring(index + "help/".Length);
        }

        /// <summary>
        /// The address of a help page: a file in the install folder's help folder, or, for a remote client,
        /// the path that the client turns into a web address.
        /// </summary>
        public static string MakeHelpDirUrl(string installDir, string relativeUrl, bool local)
        {
            if (string.IsNullOrEmpty(relativeUrl))
            {
                return relativeUrl;
            }
            if (relativeUrl.Contains("://"))
            {
                return relativeUrl;
            }
            if (!local)
            {
                return "help/" + relativeUrl;
            }
            return new Uri(Path.Combine(Path.Combine(installDir ?? string.Empty, "help"), relativeUrl)).AbsoluteUri;
        }

        #endregion

        #region Processes and sounds

        /// <summary>
        /// Starts a program; when it can't be started, the file given as its argument is opened by the desktop.
        /// </summary>
        public static void Launch(string fullPath, string args, bool waitForComplete, bool show, bool useShellExecute)
        {
            ProcessStartInfo info = new ProcessStartInfo(fullPath, args ?? string.Empty);
            info.UseShellExecute = useShellExecute;
            info.WindowStyle = show ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden;
            Process process;
            try
            {
                process = Process.Start(info);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                info = new ProcessStartInfo(args);
                info.UseShellExecute = true;
                process = Process.Start(info);
            }
            if (process != null && waitForComplete)
            {
                process.WaitForExit();
            }
        }

        public static void Beep(int frequency, int durationMs)
        {
            try
            {
                Console.Beep(frequency, durationMs);
            }
            catch (Exception)
            {
                Console.Write('\a');
            }
        }

        /// <summary>Beeps without waiting for the sound to end.</summary>
        public static void AsyncAttentionBeep()
        {
            ThreadPool.QueueUserWorkItem(delegate { Beep(880, 200); });
        }

        public static bool PingTest(string host, int timeoutMs)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    return ping.Send(host, timeoutMs).Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Shows or hides the program's main window.</summary>
        public static void ShowParentDialog(bool show)
        {
            if (Application.OpenForms.Count > 0)
            {
                Application.OpenForms[0].Visible = show;
            }
        }

        /// <summary>Sends an e-mail through the SMTP server that it names ("host", or "host:port" for a port other than 25).</summary>
        public static void SendEmail(EmailInfo email)
        {
            email.Validate();
            using (MailMessage message = new MailMessage(email.From, email.To, email.Subject ?? string.Empty, email.Body ?? string.Empty))
            {
                string[] server = email.Server.Split(':');
                SmtpClient client = (server.Length == 2) ? new SmtpClient(server[0], int.Parse(server[1])) : new SmtpClient(email.Server);
                client.Send(message);
            }
        }

        #endregion

        #region Formatting

        /// <summary>Formats a value in engineering notation, or plainly.</summary>
        public static string FormatString(double value, bool engineering)
        {
            return engineering ? Evaluator.FormatSci(value) : value.ToString("G6");
        }

        /// <summary>Formats a margin in percent.</summary>
        public static string FormatMargin(double margin)
        {
            return margin.ToString("##0.0");
        }

        /// <summary>Turns a value such as "12.5 mV" with units "V" into its plain number.</summary>
        public static string UnformatSci(string value, string units)
        {
            string text = (value ?? string.Empty).Trim();
            if (!string.IsNullOrEmpty(units) && text.EndsWith(units))
            {
                text = text.Substring(0, text.Length - units.Length).Trim();
            }
            return new PrecisionEngineeringFormatter().Unformat(text.Replace(" ", ""));
        }

        /// <summary>The text of a precision of 10^exponent, e.g. 1e+04.</summary>
        public static string GetStandardPrecisionText(int exponent)
        {
            return "1e" + exponent.ToString("+00;-00");
        }

        public static bool AreEqual(double a, double b)
        {
            return a == b || Math.Abs(a - b) <= 1e-9 * Math.Max(Math.Abs(a), Math.Abs(b));
        }

        public static string CopyString(string text)
        {
            return (text == null) ? null : string.Copy(text);
        }

        public static string EnumToString(Enum value)
        {
            return value.ToString();
        }

        /// <summary>
        /// For setters that exist only so that XmlSerializer can read a report back:
        /// throws when such a setter is called from anywhere else.
        /// </summary>
        public static void AssertSerializingReport()
        {
            foreach (StackFrame frame in new StackTrace().GetFrames())
            {
                Type type = frame.GetMethod().DeclaringType;
                if (type != null && (typeof(XmlSerializationReader).IsAssignableFrom(type) ||
                                     type.Assembly.FullName.StartsWith("Microsoft.GeneratedCode") ||
                                     type.Namespace == "System.Xml.Serialization"))
                {
                    return;
                }
            }
            throw new InvalidOperationException("This report property is read-only; only reading a report may set it.");
        }

        #endregion

        #region Lists

        /// <summary>The items of a that are not in b.</summary>
        public static List<int> SubtractList(List<int> a, List<int> b)
        {
            return a.FindAll(delegate(int i) { return !b.Contains(i); });
        }

        /// <summary>The items of a that are also in b.</summary>
        public static List<int> IntersectList(List<int> a, List<int> b)
        {
            return a.FindAll(delegate(int i) { return b.Contains(i); });
        }

        #endregion

        #region Scope

        /// <summary>What the connected scope has.</summary>
        public class ScopeCapabilities
        {
            public int NChans;
        }

        /// <summary>The scope's capabilities, from its model number (the digit before the model's letter is its channel count).</summary>
        public static ScopeCapabilities GetScopeCapabilities(Sicl io)
        {
            ScopeCapabilities capabilities = new ScopeCapabilities();
            capabilities.NChans = DEFAULT_NUM_CHANNELS;
            string[] fields = io.Query("*IDN?").Split(',');
            if (fields.Length > 1)
            {
                Match match = Regex.Match(fields[1].Trim(), @"([24])[A-Z]*$");
                if (match.Success)
                {
                    capabilities.NChans = int.Parse(match.Groups[1].Value);
                }
            }
            return capabilities;
        }

        /// <summary>True when the scope has one of the options (its *OPT? reply).</summary>
        public static bool IsAnyOptionLicensed(string[] options)
        {
            List<string> installed = HostHardwareProfile.ParseOptions(IOManager.I.Scope.Query("*OPT?"));
            foreach (string option in options)
            {
                foreach (string item in installed)
                {
                    if (string.Equals(item.Trim(), option, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Selects a waveform source and reads how its data converts to volts and seconds.</summary>
        public static void GetVoltageConversionFactors(string source, Sicl io, ref double yInc, ref double yOrg, ref double xInc, ref double xOrg)
        {
            io.Output(":WAV:SOUR " + source);
            yInc = io.QueryDouble(":WAV:YINC?");
            yOrg = io.QueryDouble(":WAV:YOR?");
            xInc = io.QueryDouble(":WAV:XINC?");
            xOrg = io.QueryDouble(":WAV:XOR?");
        }

        /// <summary>
        /// Sets the largest memory depth whose acquisition holds no more edges than jitter analysis takes;
        /// returns the depth set.
        /// </summary>
        public static double SetMaxJitterMemDepth(Sicl io, double measRate, bool bothEdges)
        {
            double sampleRate = io.QueryDouble(":ACQ:SRATE?");
            double edgesPerSecond = measRate * (bothEdges ? 2 : 1);
            double points = MAX_JITTER_MEMORY_DEPTH;
            if (edgesPerSecond > 0)
            {
                points = Math.Min(points, Math.Floor(MAX_JITTER_EDGES / edgesPerSecond * sampleRate));
            }
            io.Output(":ACQ:POINTS " + points);
            return io.QueryDouble(":ACQ:POINTS?");
        }

        /// <summary>Removes the markers from the scope's display.</summary>
        public static void RemoveMarkers(Sicl io)
        {
            io.Output(":MARKer:MODE OFF");
        }

        /// <summary>
        /// Sets the scope to the application's defaults: a preset when ScopeDefaultIncludesPreset,
        /// then cleared measurements and display.
        /// </summary>
        public static void DoScopeLightweightDefault(Sicl io)
        {
            if (ScopeDefaultIncludesPreset)
            {
                HostHardwareProfile.DoPreset(io);
            }
            io.Output(":MEASure:CLEar");
            io.Output(":CDIS");
            RemoveMarkers(io);
            io.ClearErrorQueue();
            if (PresetCompleted != null)
            {
                PresetCompleted(null, EventArgs.Empty);
            }
        }

        #endregion
    }
}
