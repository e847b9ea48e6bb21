/*
 * Keeps the application's named string settings in one table, reached through a static current
 * instance, and derives directory paths from three base folders. Every table write goes through
 * SetSetting, which rejects four computed read-only names and normalises line breaks. It then lets
 * SettingChanging handlers veto the change, stores the value, raises SettingChanged and rewrites a
 * Globals.js lookup file when a connectivity help directory is configured. LoadSettings reads a
 * saved Setting array, fills in three defaults and applies only names with the "_cfg_" prefix,
 * while SaveSettings writes the whole table back. Setting the program-files or application-data
 * base folder at once recomputes and stores the derived folder settings, and several directory
 * getters create their folder on disk as they are read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using RalroTra;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.IO;

namespace TestStepLib
{
    public class Settings
    {
        /// <summary>
        /// Key names for the margin settings read and written by MarginWarningLevel,
        /// MarginCriticalLevel and MarginHighlightingEnabled below; they are public static fields,
        /// so assigning them elsewhere changes which table entry those properties use.
        /// </summary>
        public static string WarnAtSetting = "WarnAtPercent";
        public static string CriticalAtSetting = "CriticalAtPercent";
        public static string MarginHighlightingSetting = "MarginReporting";

        /// <summary>
        /// Carries one setting name and value to ConnectionChanged, SettingChanging and
        /// SettingChanged handlers; a handler sets Cancel to true to veto the change, and the
        /// raising code reads Cancel after the handlers return.
        /// </summary>
        public class SettingChangingEventArgs
        {
            public string Setting;
            public string NewValue;
            public bool Cancel = false;
            public SettingChangingEventArgs(string Stg, string Val)
            {
                Setting = Stg;
                NewValue = Val;
            }
        }

        /// <summary>
        /// The static initializer builds the first instance, and the constructor overwrites this
        /// field with each new instance, so GetInstance always returns the most recently
        /// constructed Settings.
        /// </summary>
        private static Settings sCurrentSettings = new Settings();
        public delegate void SettingChangedHandler(object sender, SettingChangingEventArgs e);
        public const string REPORT_FILES_DIR = "report_files";

        /// <summary>
        /// Base folder values held outside the table; their property setters copy them into the
        /// table and into the matching Utils paths.
        /// </summary>
        string mProgramFilesDir;
        string mApplicationDataDir;
        string mCommonDocumentsDir;

        public void LoadSettings(String filename)
        {
            // The file must hold a serialized Setting array, the same type SaveSettings writes;
            // the array is copied into a list so missing defaults can be appended.
            Setting[] loadedSettings = (Setting[])Utils.GetObjectFromFile(typeof(Setting[]), filename);
            var settingsList = new List<Setting>(loadedSettings);

            // Defaults are added before the apply loop, so a file lacking them still ends with the
            // three "_cfg_" entries set to "1", empty and "false".
            mAddMissingSettings(settingsList);
            foreach (Setting setting in settingsList) {
                // Only "_cfg_" names are applied; path and other entries that SaveSettings wrote
                // are skipped on reload, so the current session's values for them stay in place.
                // Each applied entry passes through SetSetting, so events fire and Globals.js is
                // rewritten once per entry.
                if (setting.Name.StartsWith("_cfg_")) {
                    SetSetting(setting.Name, setting.Value);
                }
            }
        }

        static void mAddMissingSettings(ICollection<Setting> settings) {
            mAddIfMissing(settings, CFG_REPETITIVERUNCOUNT, "1");
            mAddIfMissing(settings, CFG_SELECTEDTESTS, string.Empty);
            mAddIfMissing(settings, CFG_REPETITIVERUNENABLED, "false");
        }

        /// <summary>
        /// Scans by exact, case-sensitive name; an existing entry keeps its value even if empty,
        /// and only a missing name gets the default appended.
        /// </summary>
        static void mAddIfMissing(ICollection<Setting> settings, string var, string defaultValue) {
            foreach (Setting setting in settings) {
                if (setting.Name == var) return;
            }

            var newSetting = new Setting();
            newSetting.Name = var;
            newSetting.Value = defaultValue;
            settings.Add(newSetting);
        }

        public void SaveSettings(String filename)
        {
            // Saves every table entry, not just "_cfg_" ones; the Hashtable gives no order
            // guarantee, so the entry order in the file may differ between saves.
            Setting[] settings = GetSettings();
            TestList.SendObjectToFile(settings, typeof(Setting[]), filename); //Should match type in LoadSettings()
        }

        public Setting[] GetSettings()
        {
            // Builds a fresh Setting object per entry, so callers that edit the returned array do
            // not change the table.
            ArrayList list = new ArrayList();
            foreach (String name in SettingTable.Keys)
            {
                Setting setting = new Setting();
                setting.Name = name;
                setting.Value = (String)SettingTable[name];
                list.Add(setting);
            }
            return (Setting[])list.ToArray(typeof(Setting));
        }

        public void UpdatePathSettings()
        {
            // Copies the derived "app" folder into the AppDir setting and the shared Utils path;
            // it reads the ProgramFilesAppDir setting, so it must run after ProgramFilesDir has
            // been assigned.
            SetSetting(APP_DIR_SETTING, ProgramFilesAppDir);
            Utils.ProgramFilesAppDir = ProgramFilesAppDir;
        }

        /// <summary>
        /// Holds names added through AddCompatibleLongAppName; the two read-only accessors wrap
        /// this same list, so later additions show through views already handed out.
        /// </summary>
        readonly List<String> mCompatibleLongAppNames = new List<string>();

        public string ProgramFilesDir
        {
            get { return mProgramFilesDir; }
            set
            {
                // The field is assigned first because the calls below read it back through the
                // property.
                mProgramFilesDir = value;
                SetSetting(TEST_CONFIG_DIR_SETTING, ProgramFilesDir);
                SetSetting(PROGRAM_FILES_DIR_SETTING, ProgramFilesDir);
                // With "C:\Apps" assigned, TestConfigDir and ProgramFilesDir both become "C:\Apps"
                // and ProgramFilesAppDir becomes "C:\Apps\app".
                SetSetting(PROGRAM_FILES_APP_DIR_SETTING, Path.Combine(ProgramFilesDir, SCRATCH_PAD_APP));
                Utils.ProgramFilesPath = mProgramFilesDir;
            }
        }
        
        public string ProgramFilesAppDir
        {
            get { return GetSetting(PROGRAM_FILES_APP_DIR_SETTING); }
        }

        public string ApplicationDataDir
        {
            get { return mApplicationDataDir; }
            set
            {
                // The field must be set first, since ProjectDir and the other derived getters read
                // ApplicationDataDir. With "D:\Data", ReportDir and ProjectDir become
                // "D:\Data\Project" (created on disk), the project app and sl folders sit beneath
                // it, and the data app and log folders become "D:\Data\app" and "D:\Data\log".
                mApplicationDataDir = value;
                SetSetting(REPORT_DIR_SETTING, ProjectDir);
                SetSetting(PROJECT_DIR_SETTING, ProjectDir);
                SetSetting(PROJECT_APP_DIR_SETTING, ProjectAppDir);
                SetSetting(PROJECT_SL_DIR_SETTING, ProjectSLDir);
                SetSetting(REPORT_FILES_DIR_SETTING, ReportFilesDir);
                SetSetting(APPLICATION_DATA_DIR_SETTING, ApplicationDataDir);
                SetSetting(APPLICATION_DATA_APPDIR_SETTING, Path.Combine(ApplicationDataDir, SCRATCH_PAD_APP));
                SetSetting(APPLICATION_DATA_LOGDIR_SETTING, Path.Combine(ApplicationDataDir, "log"));
                Utils.ApplicationDataPath = mApplicationDataDir;
            }
        }

        public string ApplicationDataAppDir
        {
            get { return GetSetting(APPLICATION_DATA_APPDIR_SETTING); }
        }

        public string CommonDocumentsDir
        {
            get { return mCommonDocumentsDir; }
            set
            {
                mCommonDocumentsDir = value;
                SetSetting(COMMON_DOCUMENTS_DIR_SETTING, CommonDocumentsDir);
                Utils.CommonDocumentsPath = mCommonDocumentsDir;
            }
        }

        public string ApplicationDataLogDir
        {
            get
            {
                // Reads the stored path rather than recomputing it, then creates the folder on
                // every read; CreateDirectory does nothing when the folder already exists.
                string dir = GetSetting(APPLICATION_DATA_LOGDIR_SETTING);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public string GetTestConfigDir()
        {
            // Returns the field rather than the TestConfigDir setting, so a table value written
            // directly under that name is not seen here.
            return ProgramFilesDir;
        }

        public const string TEST_CONFIG_DIR_SETTING = "TestConfigDir";
        public const string PROGRAM_FILES_DIR_SETTING = "ProgramFilesDir";
        public const string PROGRAM_FILES_APP_DIR_SETTING = "ProgramFilesAppDir";

        public const string APPLICATION_DATA_DIR_SETTING = "ApplicationDataDir";
        public const string APPLICATION_DATA_APPDIR_SETTING = "ApplicationDataAppDir";
        public const string APPLICATION_DATA_LOGDIR_SETTING = "ApplicationDataLogDir";

        /// <summary>
        /// Subfolder names joined onto the base folders; SCRATCH_PAD is the project folder under
        /// application data, and the app and sl names are used under both bases.
        /// </summary>
        const String SCRATCH_PAD = "Project";
        public const String SCRATCH_PAD_APP = "app";
        public const String SCRATCH_PAD_SL = "sl";

        public const string COMMON_DOCUMENTS_DIR_SETTING = "CommonDocumentsDir";

        public const string APP_DIR_SETTING = "AppDir";
        public string AppDir
        {
            get { return ProgramFilesAppDir; }
        }
        
        const String CONFIG_SUBDIR = "config";

        public string ConfigDir
        {
            get { return Path.Combine(ProgramFilesAppDir, CONFIG_SUBDIR); }
        }

        public const String SELECTED_TESTS_SETTING = "SelectedTests";
        const String CFG_SELECTEDTESTS = "_cfg_SelectedTests";
        const String CFG_REPETITIVERUNENABLED = "_cfg_RepetitiveRunEnabled";
        const String CFG_REPETITIVERUNCOUNT = "_cfg_RepetitiveRunCount";


        /// <summary>
        /// The single store for named settings, mapping string names to string values; only
        /// SetSetting writes to it.
        /// </summary>
        private Hashtable SettingTable = new Hashtable();


        private const string HideMainWhileTestingSetting = "HideMainWhileTesting";
        private const string ConnectionSetting = "CurrentConnection";

        /// <summary>
        /// Plain fields exposed by the DefaultDocumentsDir, UserFileDir and UserFileName
        /// properties; they are not in the table, so they are neither saved nor exported to
        /// Globals.js.
        /// </summary>
        string mDefaultDocumentsDir = @"c:\testdata\Unknown App";
        string mUserFileDir = String.Empty;
        string mUserFileName = String.Empty;

        /// <summary>Default constructor</summary>
        public Settings()
        {
            // Must come before the setters below: SetSetting calls mUpdateDynamicVariables, which
            // reaches the instance through GetInstance.
            sCurrentSettings = this;
            // The table is empty here, so the connection setter sees a change and stores
            // "UNKNOWN"; no ConnectionChanged handler can be attached yet.
            CurrentConnnection = "UNKNOWN";

            // Always run Test Apps with "Hide Main While Testing" option checked.
            HideMainWhileTesting = true;
        }

        /// <summary>
        /// These four names are never stored: SetSetting throws for them and GetSetting computes
        /// them on each read.
        /// </summary>
        static bool mIsReadOnlySetting(String setting)
        {
            if (setting == "RTFrameVersion") return true;
            if (setting == "MaxMemForFunctions") return true;
            if (setting == "RTFrameVersion_Legacy") return true;
            if (setting == "RTFrameVersion_TRex") return true;

            return false;
        }

        static string mGetReadOnlySetting(String setting)
        {
            // Queried live from the connected scope on every read, so the value tracks the
            // instrument rather than any saved file.
            if (setting == "RTFrameVersion") return IOManager.I.Scope.FrameVersion.ToString(); 
            if (setting == "MaxMemForFunctions") return Agilent.Infiniium.AppFW.Basics.PublicAteConstants.MaxMemForFunctions.ToString();
            // Fixed values returned for the two remaining frame version names.
            if (setting == "RTFrameVersion_Legacy") return 0.ToString();
            if (setting == "RTFrameVersion_TRex") return 1.ToString();
            return String.Empty;
        }

        /// <summary>Boolean strue when apps hide main window</summary>
        public bool HideMainWhileTesting
        {
            get
            {
                // The getter returns true whatever was stored; the setter still records the value
                // in the table, where it is saved and exported.
                return true;
            }
            set { SetSetting(HideMainWhileTestingSetting, value.ToString()); }
        }

        public string CurrentConnnection
        {
            get { return GetSetting(ConnectionSetting); }
            set
            {
                // Handlers run only on a real change. ConnectionChanged can cancel first, and
                // SetSetting can then still be vetoed by a SettingChanging handler, so a value is
                // stored only after passing both.
                String OldConn = GetSetting(ConnectionSetting);
                if (value != OldConn)
                {
                    SettingChangingEventArgs Args = new SettingChangingEventArgs(ConnectionSetting, value);
                    if (ConnectionChanged != null) ConnectionChanged(this, Args);
                    if (!Args.Cancel)
                        SetSetting(ConnectionSetting, value);
                }
            }
        }

        public event SettingChangedHandler ConnectionChanged;
        public event SettingChangedHandler SettingChanging;
        public event SettingChangedHandler SettingChanged;

        /// <summary>Return static instance of the settings</summary>
        /// <returns>Instance</returns>
        public static Settings GetInstance()
        {
            return sCurrentSettings;
        }

        RegistryKey OpenCreateKey(String KeyName)
        {
            RegistryKey RegKey;


            // Tries the machine-wide key with write access; a denied open or a missing key falls
            // back to creating the key under the current user.
            try { RegKey = Registry.LocalMachine.OpenSubKey(KeyName, true); }
            catch (System.Security.SecurityException) { RegKey = null; }
            if (RegKey == null) RegKey = Registry.CurrentUser.CreateSubKey(KeyName);
            return RegKey;
        }

        /// <summary>Set auto advance status</summary>
        /// <param name="autoadvance"></param>
        public void SetAutoAdvance(bool autoadvance)
        {
            RegistryKey RegKey;

            RegKey = OpenCreateKey(@"SOFTWARE\Agilent\Infiniium Apps\SATA");
            // A bool passed to SetValue is stored as its string form "True" or "False", which
            // GetAutoAdvance reads back and parses.
            RegKey.SetValue("AutoAdvance", autoadvance);

            RegKey.Close();
        }

        /// <summary>Get auto advance setting</summary>
        /// <returns>Whether to auto advance</returns>
        public bool GetAutoAdvance()
        {
            // Defaults to "True" when the value has never been written, so auto advance is on for
            // a fresh install.
            String strVal = "True";
            String AppKey = @"SOFTWARE\Agilent\Infiniium Apps\SATA";
            RegistryKey RegKey = OpenCreateKey(AppKey);

            if (RegKey != null && RegKey.GetValue("AutoAdvance") != null)
                strVal = (String)RegKey.GetValue("AutoAdvance");

            RegKey.Close();
            return Boolean.Parse(strVal);
        }

        /// <summary>Get AutoReport setting</summary>
        /// <returns>AutoReport setting</returns>
        public bool GetAutoReport()
        {
            return true;
        }

        /// <summary>Get boolean setting with default</summary>
        /// <param name="SettingName">Setting to lookup</param>
        /// <param name="DefaultValue">Default value</param>
        /// <returns>Boolean</returns>
        public bool GetBoolSetting(String SettingName, bool DefaultValue)
        {
            // A missing setting is stored with the default's text before parsing. Boolean.Parse
            // takes "True" or "false" in any case and throws FormatException for other text.
            String strVal = GetOrDefaultSetting(SettingName, DefaultValue.ToString());
            return Boolean.Parse(strVal);
        }

        /// <summary>Get boolean setting with default</summary>
        /// <param name="SettingName">Setting to lookup</param>
        /// <returns>Boolean</returns>
        public bool GetBoolSetting(String SettingName)
        {
            return GetBoolSetting(SettingName, true);
        }

        /// <summary>Get double setting</summary>
        /// <param name="SettingName">Setting to get</param>
        /// <returns>Double</returns>
        public double GetDoubleSetting(string SettingName)
        {
            // default is 0.0, should never actually get there becase
            // any app that asks for a double setting should be setting it
            // at construction
            string strVal = GetOrDefaultSetting(SettingName, "0.0");
            // A stored value that is not a valid number throws FormatException here rather than
            // falling back to the default.
            return Double.Parse(strVal);
        }

        /// <summary>Get decimal setting</summary>
        /// <param name="SettingName">Setting to get</param>
        /// <returns>Decimal</returns>
        public Decimal GetDecimalSetting(string SettingName)
        {
            // default is 0.0, should never actually get there because
            // any app that asks for a decimal setting should be setting it
            // at construction
            string strVal = GetOrDefaultSetting(SettingName, "0");
            return Decimal.Parse(strVal);
        }

        /// <summary>Check if a setting exists</summary>
        /// <param name="SettingName">Setting</param>
        /// <returns>True if exists</returns>
        public bool SettingExists(String SettingName)
        {
            return SettingTable.ContainsKey(SettingName);
        }

        /// <summary>Get setting value with default</summary>
        /// <param name="SettingName">Setting to get</param>
        /// <param name="DefaultValue">Value to return if setting doesn't exist</param>
        /// <returns>Setting Value</returns>
        public String GetOrDefaultSetting(String SettingName, String DefaultValue)
        {
            // Unlike GetSetting, a miss stores the default through SetSetting, which raises the
            // change events and rewrites Globals.js; later calls return the stored value.
            if (SettingTable.ContainsKey(SettingName))
                return (String)SettingTable[SettingName];

            SetSetting(SettingName, DefaultValue);
            return DefaultValue;
        }

        /// <summary>Get setting</summary>
        /// <param name="SettingName">Setting to get</param>
        /// <returns>Setting value or String.Empty if not set</returns>
        public String GetSetting(String SettingName)
        {
            // Stored entries are checked first; read-only names cannot be stored, so for them the
            // second check always decides.
            if (SettingTable.ContainsKey(SettingName))
                return (String)SettingTable[SettingName];

            if (mIsReadOnlySetting(SettingName))
                return mGetReadOnlySetting(SettingName);

            return String.Empty;
        }

        // Helper function to resolve the user's setting name, in the case
        // where the AM has modified the name internally
        // (e.g. localization has added "*_cfg_" to the name.) 
        public string UserSettingName(string SettingName)
        {
            // strip off _cfg_ for now
            const string cfg_ = "_cfg_";
            // Strips one leading prefix only: "_cfg_SelectedTests" becomes "SelectedTests", and a
            // name without the prefix is returned unchanged.
            if (SettingName.StartsWith(cfg_))
                return SettingName.Substring(cfg_.Length);
            return SettingName;
        }

        /// <summary>Set a setting</summary>
        /// <param name="SettingName">Setting name</param>
        /// <param name="NewVal">New Value</param>
        /// <returns>True if setting is changed</returns>
        public bool SetSetting(String SettingName, String NewVal)
        {
            return SetSetting(SettingName, NewVal, false);
        }

        /// <summary>
        /// With force set, SettingChanging handlers are skipped and cannot veto, but SettingChanged
        /// still fires. Returns false only when a handler cancelled.
        /// </summary>
        public bool SetSetting(String SettingName, String NewVal, bool force)
        {
            if (mIsReadOnlySetting(SettingName))
                throw new ArgumentException("Illegal request: read-only value '" + SettingName + "' cannot be set.");

            // Normalises line breaks to CRLF: "a\nb" becomes "a\r\nb", and an existing "a\r\nb"
            // first turns into "a\r\r\nb" and is folded back by the next line. NewVal must not be
            // null, since Replace is called on it.
            NewVal = NewVal.Replace("\n", "\r\n");
            NewVal = NewVal.Replace("\r\r", "\r");

            String OldVal = null;
            bool SettingCanged = true;
            // OldVal is null, so this comparison holds for any non-null value and the veto step
            // runs whenever a handler is attached and force is false, even when the value is
            // unchanged.
            if (OldVal != NewVal && SettingChanging != null && !force)
            {
                SettingChangingEventArgs Args = new SettingChangingEventArgs(SettingName, NewVal);
                SettingChanging(this, Args);
                SettingCanged = !Args.Cancel;
            }

            if (SettingCanged)
            {
                // Adds new names and overwrites existing ones, so a name appears at most once.
                if (SettingTable.ContainsKey(SettingName))
                    SettingTable[SettingName] = NewVal;
                else
                    SettingTable.Add(SettingName, NewVal);

                if (SettingChanged != null)
                {
                    SettingChangingEventArgs Args = new SettingChangingEventArgs(SettingName, NewVal);
                    SettingChanged(this, Args);
                }

                // Runs after each accepted change, so Globals.js reflects the table right after
                // every write.
                mUpdateDynamicVariables();
            }
            return SettingCanged;
        }


        public String GetGlobalVarJSFile()
        {
            // A null result tells mUpdateDynamicVariables to skip writing the file.
            if (ConnectivityHelpDir == null) return null;

            string VarFile = Path.Combine(ConnectivityHelpDir, "Globals.js");
            return VarFile;
        }

        /// <summary>Directory for Connectivity helpdir data</summary>
        public String ConnectivityHelpDir
        {
            get
            {
                // The stored value is treated as relative to the application data folder, and the
                // combined folder is created on every read; an empty setting yields null.
                String helpDir = GetSetting("ConnectivityHelpDir");
                if (string.IsNullOrEmpty(helpDir))
                    return null;
                String VarFile = Path.Combine(ApplicationDataDir, helpDir);
                Directory.CreateDirectory(VarFile);
                return VarFile;
            }
            set
            {
                SetSetting("ConnectivityHelpDir", value);
            }
        }

        /// <summary>
        /// Holds the limit set folder as it was assigned, typically a relative path.
        /// </summary>
        string mLimitSetDir;

        public string LimitSetDir
        {
            get
            {
                // mLimitSetDir holds a relative path, so convert it to a fully-qualified path here.
                return Path.Combine(ProgramFilesAppDir, mLimitSetDir);
            }
            set
            {
                // test program developers rely on this being accessed in xml as a relative path!!!
                mLimitSetDir = value;
            }
        }


        private void mUpdateDynamicVariables()
        {
            String varfile = GetInstance().GetGlobalVarJSFile();

            if (varfile != null)
            {
                // Each call rewrites the whole file, emitting one VariableLookup assignment per
                // table entry. A failure during the loop is swallowed, and the finally block still
                // closes the writer, leaving whatever lines were written.
                StreamWriter writer = new StreamWriter(varfile);
                writer.WriteLine("var VariableLookup = new Object();");
                try
                {
                    foreach (string key in SettingTable.Keys)
                    {
                        writer.WriteLine("VariableLookup['" + key + "']= \"" + mEscapeString((string)SettingTable[key]) + "\";");
                    }
                }
                catch (Exception ) { /*Just move on we wont update the variables do to errors */ }
                finally { writer.Close(); }
            }
        }

        /// <summary>
        /// Backslashes are doubled first so the escapes added by later steps are not doubled again;
        /// CRLF is turned into the two-character escapes before any lone "\n" is handled. For
        /// example, a value ab"c becomes ab\"c.
        /// </summary>
        public string mEscapeString(string input)
        {
            string newValue;
            newValue = input.Replace("\\", "\\\\");
            newValue = newValue.Replace("\r\n", "\\r\\n");
            newValue = newValue.Replace("\"", "\\\"");
            newValue = newValue.Replace("\n", "\\n");
            return newValue;
        }

        public string GetScopeAddress()
        {
            return GetSetting("ScopeAddress");
        }


        #region Public Report Dir Commands
        public string GetReportFile()
        {
            string reportFile = Path.Combine(ProjectDir, "report.html");
            return reportFile;
        }

        public string ReportDir
        {
            // returns the deparmentalized directory
            get { return ProjectDir; }
        }

        public string ProjectDir
        {
            get
            {
                // An unset data folder yields an empty string, which the project app, sl and
                // report files getters check to return empty too.
                if (String.IsNullOrEmpty(ApplicationDataDir))
                    return string.Empty;

                string projectDir = Path.Combine(ApplicationDataDir, SCRATCH_PAD);
                // Reading this property creates the project folder, so the ApplicationDataDir
                // setter creates it as a side effect.
                Directory.CreateDirectory(projectDir);
                return projectDir;
            }
        }

        public string ProjectAppDir
        {
            get
            {
                if (String.IsNullOrEmpty(ProjectDir))
                    return String.Empty;
                return Path.Combine(ProjectDir, SCRATCH_PAD_APP);
            }
        }

        public string ProjectSLDir
        {
            get
            {
                if (String.IsNullOrEmpty(ProjectDir))
                    return String.Empty;
                return Path.Combine(ProjectDir, SCRATCH_PAD_SL);
            }
        }


        const String REPORT_DIR_SETTING = "ReportDir";
        const String PROJECT_DIR_SETTING = "ProjectDir";
        const String PROJECT_APP_DIR_SETTING = "ProjectAppDir";
        const String PROJECT_SL_DIR_SETTING = "ProjectSLDir";

        public string ReportFilesDir
        {
            get
            {
                if (String.IsNullOrEmpty(ProjectDir))
                    return String.Empty;
                // With ApplicationDataDir "D:\Data" this gives "D:\Data\Project\report_files"; the
                // folder itself is not created here.
                return Path.Combine(ProjectDir, REPORT_FILES_DIR);
            }
        }

        const String REPORT_FILES_DIR_SETTING = "ReportFilesDir";
        #endregion Public Report Dir Commands



        #region LongAppName Properties

        /// <summary>Set/Get the default Long App Name</summary>
        /// <remarks>
        /// The long app names change with each release (e.g. "Infiniium 6.70 Application"
        /// So assume the current app version works.
        /// </remarks>
        public string LongAppName
        {
            set
            {
                SetSetting("LongAppName", value);
            }
            get
            {
                return (GetSetting("LongAppName"));
            }
        }

        /// <summary>Get LongAppNames of compatible scopes</summary>
        public ReadOnlyCollection<string> CompatibleLongAppNames
        {
            get { return mCompatibleLongAppNames.AsReadOnly(); }
        }

        /// <summary>Add a long app name to compatible long app name array</summary>
        /// <param name="name">string, e.g. "Infiniium a.bb.cc Applicaiton", where
        /// a.bb.cc is a version number.
        /// </param>
        public void AddCompatibleLongAppName(string name)
        {
            // String for consistency between apps
            string strippedName = Agilent.Infiniium.AppFW.Remote.StringUtils.GetTextPreceding(name, " Application");
            // Whatever the framework helper returns for the name, the suffix is appended, so every
            // stored entry ends in " Application"; duplicates are not filtered.
            strippedName += " Application";
            mCompatibleLongAppNames.Add(strippedName);
        }

        /// <summary>Get compatible list of LongAppNames</summary>
        /// <returns>String array of app names</returns>
        public ReadOnlyCollection<String> GetCompatibleLongAppNames()
        {
            return mCompatibleLongAppNames.AsReadOnly();
        }
        #endregion LongAppName Properties

        const string DEVICE_NAME_SETTING = "DeviceName";

        /// <summary>Name of the device</summary>
        public string DeviceName
        {
            get { return GetSetting(DEVICE_NAME_SETTING); }
            set { SetSetting(DEVICE_NAME_SETTING, value); }
        }

        #region DefaultDocumentsDir / UserFileDir / UserFileName / UserProjectBaseDir / UserProjectDir / UserProjectName

        /// <summary>Default documents directory</summary>
        public string DefaultDocumentsDir
        {
            set { mDefaultDocumentsDir = value; }
            get { return mDefaultDocumentsDir; }
        }

        /// <summary>Directory where user wants to save current project file</summary>
        public string UserFileDir
        {
            set { mUserFileDir = value; }
            get { return mUserFileDir; }
        }

        /// <summary>Name of current disc project file such as "SciTest"</summary>
        public string UserFileName
        {
            set { mUserFileName = value; }
            get { return mUserFileName; }
        }

        // There is no UserProject class!

        string mUserProjectBaseDir = "";
        string mUserProjectDir = "";
        string mUserProjectName = "";

        /// <summary>Directory holding per-user or "Project" subfolder
        /// of Project Discoverability folder</summary>
        public string UserProjectBaseDir
        {
            set { mUserProjectBaseDir = value; }
            get { return mUserProjectBaseDir; }
        }

        /// <summary>Directory for current project folder</summary>
        public string UserProjectDir
        {
            set { mUserProjectDir = value; }
            get { return mUserProjectDir; }
        }

        /// <summary>Name of current project discoverability project or ""</summary>
        public string UserProjectName
        {
            // Stored both in the field, which the getter returns, and in the table, so it is saved
            // and exported to Globals.js.
            set { mUserProjectName = value; SetSetting("UserProjectName", value); }
            get { return mUserProjectName; }
        }

        /// <summary>Full path file name of current project file legal name</summary>
        public string UserProjectPathName
        {
            get
            {
                // Joins the project folder with the cleaned project name and a ".proj" extension;
                // an empty name gives a file named just ".proj".
                return Path.Combine(UserProjectDir, Agilent.Infiniium.AppFW.Remote.StringUtils.ReplaceIllegalFileNameChars(UserProjectName) + ".proj");
            }
        }

        /// <summary>True if has a defined project base directory</summary>
        public bool UserNamedProject
        {
            // did the Automation manager tell us where the user wants to 
            // save their project file?
            get { return UserProjectBaseDir != ""; }
        }

        #endregion DefaultDocumentsDir / UserFileDir / UserFileName / UserProjectBaseDir / UserProjectDir / UserProjectName in Settings

        public bool HasSetting(string setting)
        {
            // Checks stored entries only, so the four computed read-only names report false.
            return SettingTable.ContainsKey(setting);
        }


        public decimal MarginWarningLevel
        {
            // Requires the setting to be stored; GetSetting returns an empty string for a missing
            // name, and decimal.Parse rejects it with FormatException. Both directions use the
            // current culture, so a set value parses back.
            get { return decimal.Parse(GetSetting(WarnAtSetting)); }
            set { SetSetting(WarnAtSetting, value.ToString()); }
        }

        public decimal MarginCriticalLevel
        {
            get { return decimal.Parse(GetSetting(CriticalAtSetting)); }
            set { SetSetting(CriticalAtSetting, value.ToString()); }
        }

        private static String mLimitSetName = String.Empty;
        public static String LimitSetName
        {
            get { return mLimitSetName; }
            set
            {
                // Kept in a static field and also pushed to the shared Config variable for the
                // active limit set, so both views change together.
                mLimitSetName = value;
                // limit set override follows test program style of just setting config var "ActiveLimitSetName"
                Config.GetInstance().SetVariable(Agilent.Infiniium.AppFW.Basics.PublicAteConstants.ActiveLimitSetNameConfig, value);
            }
        }


        public bool MarginHighlightingEnabled
        {
            // A missing setting gives an empty string, which bool.Parse rejects, so the setting
            // must be stored before the first read.
            get { return bool.Parse(GetSetting(MarginHighlightingSetting)); }
            set { SetSetting(MarginHighlightingSetting, value.ToString()); }
        }

        /// <summary>
        /// This flag and the ones below are plain fields outside the table, so they are not saved
        /// by SaveSettings, not raised through the change events and not written to Globals.js.
        /// </summary>
        private bool mReadOnly;

        /// <summary>Return true if the app is in read-only mode and should not prompt user or save files or table data</summary>
        public bool ReadOnly
        {
            get { return mReadOnly; }
            set { mReadOnly = value; }
        }

        Agilent.Infiniium.AppFW.Remote.AutoRecoveryType mAutoRecoveryDataMode;

        public Agilent.Infiniium.AppFW.Remote.AutoRecoveryType AutoRecoveryDataMode
        {
            get { return mAutoRecoveryDataMode; }
            set { mAutoRecoveryDataMode = value; }
        }

        bool mStoreAllTrials = true;
        public bool StoreAllTrials
        {
            get { return mStoreAllTrials; }
            set { mStoreAllTrials = value; }
        }

         bool mTestHarnessLoaded = false;

        public bool TestHarnessLoaded
        {
            get { return mTestHarnessLoaded; }
            set { mTestHarnessLoaded = value; }
        }

    }


    /// <summary>Setting in configuration file.</summary>
    public class Setting
    {
        /// <summary>
        /// The public parameterless constructor and public fields let the Setting array be rebuilt
        /// from a file by LoadSettings and written by SaveSettings.
        /// </summary>
        public Setting() { }
        /// <summary>Name of setting</summary>
        public String Name;
        /// <summary>Value of setting</summary>
        public String Value;
    }
}
