/*
 * Keeps process-wide debug switches in static fields and writes exception reports. LogException is
 * the core path. It stops at the debugger when sBreak is set. In remote mode it passes the
 * exception to RemoteTestUtils and rethrows whatever comes back. Otherwise it rotates numbered log
 * files in the settings' log directory and writes a report: a timestamp, application and
 * instrument details, the exception details, all settings and the loaded assemblies. ShowException
 * logs and then tells the user, DoException rethrows with a message that carries extra details
 * when verbose or debug is on, and ReleaseStatus decides ShowDeveloperStuff.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

using RalroTra;
using static RalroTra.Sicl;
using Agilent.Infiniium.AppFW.Remote;

namespace TestStepLib
{
	public class AppDebug
	{
		/// <summary>
		/// Log files are named prefix + number + ".log", where number 1 is the newest.
		/// </summary>
		private const string LogFileNamePrefix = "exception_";
		/// <summary>
		/// Upper bound of the rotation in PrepareForNewExceptionLog, so at most ten exception logs
		/// are kept and older ones are deleted.
		/// </summary>
		private const int NumLogFiles = 10;

		/// <summary>
		/// Starts true, so GetExceptionMsg appends error details by default even when debug mode is
		/// off.
		/// </summary>
		private static bool sVerbose = true;
		private static bool sDebug = false;
		private static bool sKeepOnTop = true;
		/// <summary>
		/// When true, LogException breaks into the debugger and returns without writing any log or
		/// handling remote exceptions.
		/// </summary>
		private static bool sBreak = false;
		/// <summary>
		/// Readable through QuickTest only; no setter exists here.
		/// </summary>
		private static bool msQuickTest = false;
		private static bool mSingleStep = false;
        private static bool mScopePresent = true;

		/// <summary>
		/// SetDebug(true) assigns a fresh window on every call and SetDebug(false) sets it to null.
		/// ShowDebugOutput checks for null, but callers of GetDebugOutput must check for it
		/// themselves.
		/// </summary>
		public static DebugOutput mDebugOutputWindow;

		public static bool Exiting = false;



		public AppDebug()
		{
		}

		public static void Break()
		{
        }

		public static bool GetDebug()
		{
			return sDebug;
		}

		public static bool GetVerbose()
		{
			return sVerbose;
		}

		public static bool KeepOnTop
		{
			get { return sKeepOnTop; }
			set { sKeepOnTop = value; }
		}

		public static bool QuickTest 
		{
			get { return msQuickTest; }
		}

		public static void ShowDebugOutput()
		{
			if ( mDebugOutputWindow != null )
			{
				mDebugOutputWindow.Show();
			}
		}

		public static DebugOutput GetDebugOutput()
		{
			return mDebugOutputWindow;
		}

        /// <summary>
        /// Shifts the shared Debug.IndentLevel for one Trace call and then shifts it back. For
        /// example, at level 1 with RelativeIndent 2 the message is traced at level 3 and the level
        /// returns to 1.
        /// </summary>
        public static void TraceRelative( int RelativeIndent, string str )
        {
            System.Diagnostics.Debug.IndentLevel += RelativeIndent;
            Trace(str);
            System.Diagnostics.Debug.IndentLevel -= RelativeIndent;
        }

        /// <summary>
        /// Traces the message first and then, when asked, traces the current call stack one indent
        /// level deeper, restoring the level afterwards.
        /// </summary>
        public static void Trace(string str, bool DumpStackTrace)
        {
            Trace(str);
            if (DumpStackTrace)
            {
                System.Diagnostics.Debug.IndentLevel++;
                System.Diagnostics.StackTrace ct = new System.Diagnostics.StackTrace();
                Trace("\r\nStackTrace: " + ct.ToString() + "\r\n");
                System.Diagnostics.Debug.IndentLevel--;
            }
        }
        public static void Trace(string str)
        {
            if ( !sDebug ) return;
        }
		/// <summary>
		/// Debug mode and the output window are switched together, so the window exists only while
		/// debug is on, unless a caller assigns the public field directly.
		/// </summary>
		public static void SetDebug( bool debug )
		{
			sDebug = debug;
			if ( debug )
			{
				mDebugOutputWindow = new DebugOutput();
			}
			else
			{
				mDebugOutputWindow = null;
			}
		}

		public static void SetVerbose( bool verbose )
		{
			sVerbose = verbose;
		}

		public static bool SingleStep
		{
			get { return mSingleStep; }
			set { mSingleStep = value; }
		}

        public static bool ScopePresent
        {
            // Both conditions must hold: setting the flag true cannot make a host without a scope
            // hardware profile report a scope.
            get { return Utils.HostHardwareProfile.IsScope && mScopePresent; }
            set { mScopePresent = value; }
        }
        /// <summary>
        /// title is not used by this method; ShowException uses it for the on-screen message.
        /// </summary>
        public static void LogException(Exception e, string title, string msg)
        {
            if (sBreak)
            {
                Debugger.Break();
                return;
            }

            if (RemoteAppUtils.IsRemote)
            {
                // The remote handler may return null, and in that case nothing is thrown and
                // nothing is logged locally.
                Exception remoteEx = RemoteTestUtils.HandleRemoteException(e);
                if (remoteEx != null)
                    throw remoteEx;
            }
            else
            {
                string exceptionLog = GetExceptionDetails(e, msg);
                // Without a configured log directory the method returns silently, so no file is
                // created.
                if (string.IsNullOrEmpty( Settings.GetInstance().ApplicationDataLogDir))
                {
                    return;
                }

                // Rotation runs before the new file is created, so the previous newest log becomes
                // exception_2.log.
                string logFileName = PrepareForNewExceptionLog(Settings.GetInstance().ApplicationDataLogDir);
                if (File.Exists(logFileName))
                {
                    File.Delete(logFileName);
                }
                FileStream fileStream = null;
                StreamWriter streamWriter = null;
                try
                {
                    fileStream = (FileStream)File.Create(logFileName);
                    streamWriter = new StreamWriter(fileStream);

                    streamWriter.WriteLine("Exception Log: " + DateTime.Now);

                    // lots of exceptions in this next section - just surround with a generic exception
                    try
                    {
                        // Any exception from these lookups ends the header section at once, so the
                        // lines after a failing property are skipped while the exception details
                        // below are still written.
                        if (Config.GetInstance().LongAppName != null)
                        {
                            streamWriter.WriteLine("Application: " + Config.GetInstance().LongAppName);
                        }
                        if (Config.GetInstance().AppVersion != null)
                        {
                            streamWriter.WriteLine("Application Version: " + Config.GetInstance().AppVersion);
                        }
                        if (Settings.GetInstance().ProjectDir != null)
                        {
                            streamWriter.WriteLine("Report Directory: " + Settings.GetInstance().ProjectDir);
                        }
                        if (Settings.GetInstance().CurrentConnnection != null)
                        {
                            streamWriter.WriteLine("Current Connection: " + Settings.GetInstance().CurrentConnnection);
                        }
                        if (Settings.GetInstance().ProgramFilesDir != null)
                        {
                            streamWriter.WriteLine("Program Files: " + Settings.GetInstance().ProgramFilesDir);
                        }
                        // crashes if not connected, or is remote
                        if (Config.GetInstance().InfiniiumSWVersion != null)
                        {
                            streamWriter.WriteLine("Infiniium SW Version: " + Config.GetInstance().InfiniiumSWVersion);
                        }
                        // crashes if not connected, or is remote
                        if (Config.GetInstance().ModelNumber != null)
                        {
                            streamWriter.WriteLine("Model Number: " + Config.GetInstance().ModelNumber);
                        }
                        // crashes if not connected, or is remote
                        if (Config.GetInstance().IdnString != null)
                        {
                            streamWriter.WriteLine("IDN: " + Config.GetInstance().IdnString);
                        }
                        // crashes if not connected, or is remote
                        if (Config.GetInstance().OptString != null)
                        {
                            streamWriter.WriteLine("OPT: " + Config.GetInstance().OptString);
                        }
                        // crashes if not connected, or is remote
                        if (Config.GetInstance().SerialNumber != null)
                        {
                            streamWriter.WriteLine("Serial Number: " + Config.GetInstance().SerialNumber + "\n\n");
                        }
                    }
                    catch
                    {
                    }
                    streamWriter.Write(exceptionLog);
                    Setting[] settings = Settings.GetInstance().GetSettings();
                    // The heading is written only when at least one setting exists.
                    if (settings != null && settings.Length > 0 )
                    {
                        streamWriter.WriteLine("\n\nSettings:\n");
                    }
                    foreach (Setting setting in settings)
                    {
                        streamWriter.WriteLine("{0} = {1}", setting.Name, setting.Value);
                    }
                    {
                        // Every assembly loaded in the current AppDomain is listed with its name
                        // and version.
                        Assembly[] list = AppDomain.CurrentDomain.GetAssemblies();
                        streamWriter.WriteLine("\n\nAssemblies Loaded:\n");
                        foreach (Assembly asm in list)
                        {
                             streamWriter.WriteLine("Name: " + asm.GetName().Name);
                             streamWriter.WriteLine("Version: " + asm.GetName().Version);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // The writer is closed before the stream so its buffered text is flushed; the
                    // null checks cover a failure in File.Create or the writer constructor.
                    if (streamWriter != null)
                    {
                        streamWriter.Close();
                    }
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                }
            }
        }

        public static void ShowException(Exception e, string title, string msg)
        {
            LogException(e, title, msg);
            // With title "Load" and msg "bad file" the text is "Exception: Load\r\nbad file"; with
            // an empty or null msg it is just "Exception: Load".
            string fullTitle = "Exception: " + title + (string.IsNullOrEmpty(msg) ? string.Empty : "\r\n") + msg;
            UserMsg.Tell(fullTitle, UserMsg.EMsgType.Error);
        }

        /// <summary>
        /// Shifts logs up by one from the highest number down so that nothing is overwritten. With
        /// ten files the loop deletes exception_10, moves 9 to 10, 8 to 9, and so on down to 1 to
        /// 2, then returns the now-free exception_1.log path. Gaps in the sequence are skipped
        /// because each move is guarded by File.Exists.
        /// </summary>
        private static string PrepareForNewExceptionLog(string strPath)
		{
            string newLogName = Path.Combine(strPath, "exception_1.log");
			for (int count = NumLogFiles; count > 1; count--)
			{
                string oldFile = Path.Combine(strPath, LogFileNamePrefix + (count - 1) + ".log");
                string newFile = Path.Combine(strPath, LogFileNamePrefix + count + ".log");
				if (File.Exists(newFile))
				{
					File.Delete(newFile);
				}
				if (File.Exists(oldFile))
				{
					File.Move(oldFile, newFile);
				}
			}
			return newLogName;
		}

        public enum ProductReleaseStatus
        {
            DEVELOPMENT ,
            PRE_ALPHA,
            ALPHA,
            BETA,
            RELEASE_CANDIDATE,
            RELEASED,
        }

        /// <summary>
        /// Defaults to BETA, so ShowDeveloperStuff is true until something changes the status.
        /// </summary>
        static ProductReleaseStatus mReleaseStatus = ProductReleaseStatus.BETA;

        public static ProductReleaseStatus ReleaseStatus
        {
            get { return mReleaseStatus; }
            set { mReleaseStatus = value; }
        }

        public static bool ShowDeveloperStuff
        {
            // True for DEVELOPMENT, PRE_ALPHA, ALPHA and BETA; false only for RELEASE_CANDIDATE
            // and RELEASED.
            get { return (AppDebug.ReleaseStatus != ProductReleaseStatus.RELEASED) && (AppDebug.ReleaseStatus != ProductReleaseStatus.RELEASE_CANDIDATE); }
        }

        /// <summary>
        /// Returns an empty string for a null exception. Otherwise it returns the full ToString
        /// text, followed by the ActionHistory of a SiclIOException. That exception is either e
        /// itself or, failing that, its innermost base exception.
        /// </summary>
        private static string GetExceptionDetails(Exception e, string msg)
        {
            // add additional details about exceptions, these will only end up in the log
            string exceptionDetails = "";
            if (e != null)
            {
                exceptionDetails = "\r\n\r\nDetails: " + e.ToString(); 
                SiclIOException siclEx = e as SiclIOException;
                if (siclEx == null)
                {
                    siclEx = e.GetBaseException() as SiclIOException;
                }
                if( siclEx != null)
                {
                    exceptionDetails += siclEx.ActionHistory;
                }
            }
            return exceptionDetails;
        }

        private static string GetExceptionMsg(Exception e, string msg)
        {
            string fullMsg = msg;
            if (e != null)
            {
                // add debugging information in debug mode, like the type of exceptions, to help debugging
                if (sVerbose || sDebug)
                {
                    // The plain message is followed by e.Message and then the full details, so
                    // verbose output contains the message text twice: once alone and once inside
                    // ToString.
                    fullMsg += "\r\n\r\nError: " + e.Message + GetExceptionDetails(e, msg);
                }
            }
            return fullMsg;
        }

        public static void DoException( Exception e, string msg )
        {
            // Always throws. The original exception is kept as InnerException, so callers up the
            // stack can still reach its type and stack trace.
            throw new Exception(GetExceptionMsg(e, msg), e);
        }
    }
}
