using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Agilent.Infiniium.AppFW.Remote;
using RalroTra;
using TestStepLib.TestPlan;

namespace TestStepLib.Objects
{
    /// <summary>
    /// New, Save and Open of a project. The session works in Settings.ProjectDir; a saved project is
    /// a copy of that folder in a folder of the project's name, with its &lt;name&gt;.proj file:
    /// the settings (the Config variables), run.dat, TestPlan.dat, report.dat, files.dat,
    /// RawResults.txt, the HTML report and the generated report files.
    /// </summary>
    public class ProjectMgr
    {
        public const string PROJECT_FILE_EXTENSION = ".proj";
        public const string SETTINGS_FILENAME = "settings.dat";
        private const string FILES_FILENAME = "files.dat";
        private const string RAW_RESULTS_FILENAME = "RawResults.txt";
        private const string XML_ELEMENT_PROJECT = "Project";

        private readonly RunEngine mEngine;
        private readonly Dictionary<string, string> mDefaultConfig = new Dictionary<string, string>();
        /// <summary>
        /// False after each ResultsChanged; true after a Save or an Open.
        /// </summary>
        private bool mResultsSaved;

        /// <summary>A new project has been made: its settings are at their defaults.</summary>
        public event EventHandler NewProjectCreated;
        /// <summary>A project has been opened: its settings, run configuration and results are back.</summary>
        public event EventHandler ProjectLoaded;
        /// <summary>The project is about to be saved: its settings are saved next.</summary>
        public event EventHandler SavingProject;

        /// <summary>
        /// Joins the projects to the run engine. The Config variables as they are now are the defaults
        /// that New goes back to.
        /// </summary>
        public ProjectMgr(RunEngine engine)
        {
            mEngine = engine;
            mEngine.ResultsChanged += delegate { mResultsSaved = false; };
            // Config variables set before construction become the defaults that New and Open
            // restore.
            foreach (Setting setting in Settings.GetInstance().GetSettings())
            {
                if (setting.Name.StartsWith(Config.CONFIG_PREFIX))
                {
                    mDefaultConfig[setting.Name] = setting.Value;
                }
            }
        }

        /// <summary>The .proj file of the project, or an empty string when the project has not been saved.</summary>
        public string ProjectPathName
        {
            get
            {
                Settings settings = Settings.GetInstance();
                // An empty UserProjectName means the project was never saved, whatever
                // UserProjectPathName holds.
                return string.IsNullOrEmpty(settings.UserProjectName) ? string.Empty : settings.UserProjectPathName;
            }
        }

        /// <summary>The project has results that have changed since it was saved or opened.</summary>
        public bool ResultsUnsaved
        {
            // A project without results is never counted as unsaved.
            get { return !mResultsSaved && mEngine.ResultsExist; }
        }

        /// <summary>Starts a new project: no results, no generated files, the settings at their defaults.</summary>
        public void New()
        {
            mAssertNotRunning();
            string projectDir = Settings.GetInstance().ProjectDir;
            // The working folder is created if missing and emptied, including subfolders.
            mClearFolder(projectDir);
            mRestoreDefaultConfig();
            // Test-plan runs end first: they hide the repetition Once that RunMgr.Reset activates.
            if (TestPlanMgr.I.CapabilityEnabled)
            {
                TestPlanMgr.I.Reset();
            }
            RunMgr.I.Reset();
            mResetFileManager(projectDir);
            mEngine.Reporter.Clear();
            mEngine.RawResults.PersistenceDirectory = projectDir;
            mEngine.RawResults.RemoveAllResults();
            mResetTests();
            Settings.GetInstance().UserProjectName = string.Empty;
            Settings.GetInstance().UserProjectDir = string.Empty;
            // The empty report is written so the working folder holds the files of an empty
            // project.
            mEngine.Reporter.Save(projectDir);
            mEngine.Reporter.WriteHtmlReport();
            mEngine.OnAllResultsChanged();
            mRaise(NewProjectCreated);
        }

        /// <summary>Saves the project again under its name.</summary>
        public string Save()
        {
            Settings settings = Settings.GetInstance();
            if (string.IsNullOrEmpty(settings.UserProjectName))
            {
                throw new InvalidOperationException("The project has no name yet; save it with a name.");
            }
            // The base is the parent of the project's folder, so the project is written back into
            // the same folder.
            return Save(Path.GetDirectoryName(settings.UserProjectDir), settings.UserProjectName);
        }

        /// <summary>
        /// Saves the project as baseDirectory\name\name.proj with its files beside it; returns the .proj path.
        /// </summary>
        public string Save(string baseDirectory, string projectName)
        {
            mAssertNotRunning();
            // "name.proj" becomes "name", so the folder and file do not carry the extension twice.
            if (projectName.EndsWith(PROJECT_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase))
            {
                projectName = projectName.Substring(0, projectName.Length - PROJECT_FILE_EXTENSION.Length);
            }
            Settings settings = Settings.GetInstance();
            string projectDir = settings.ProjectDir;
            // Only the folder name has illegal characters replaced; the project name is kept as
            // given.
            string folder = Path.Combine(baseDirectory, StringUtils.ReplaceIllegalFileNameChars(projectName));
            // Saving into the working folder would delete the files that are about to be copied.
            if (mSamePath(folder, projectDir))
            {
                throw new ArgumentException("A project cannot be saved into the working folder " + projectDir + ".");
            }
            // Raised before any state is written, so handlers can still change what gets saved.
            mRaise(SavingProject);

            // Set before SaveSettings, so settings.dat records the project's own name and folder.
            settings.UserProjectBaseDir = baseDirectory;
            settings.UserProjectDir = folder;
            settings.UserProjectName = projectName;

            settings.SaveSettings(Path.Combine(projectDir, SETTINGS_FILENAME));
            RunMgr.I.Save();
            if (TestPlanMgr.I.CapabilityEnabled)
            {
                TestPlanMgr.I.Save();
            }
            mEngine.Reporter.Save(projectDir);
            AteFileManager.Instance.Save(projectDir);
            mEngine.RawResults.PersistenceDirectory = projectDir;
            mEngine.RawResults.PersistToFile();
            mEngine.Reporter.WriteHtmlReport();

            Directory.CreateDirectory(folder);
            // Entries named like working-folder entries are deleted first, so a copied subfolder
            // holds only the new files; other entries of the target stay.
            foreach (string entry in Directory.GetFileSystemEntries(projectDir))
            {
                mDelete(Path.Combine(folder, Path.GetFileName(entry)));
            }
            mCopyFolder(projectDir, folder);

            // Read after the name and folder are set above, so it points into the new project
            // folder.
            string projectFile = settings.UserProjectPathName;
            mWriteProjectFile(projectFile, projectName);
            mResultsSaved = true;
            return projectFile;
        }

        /// <summary>
        /// Opens the project of a .proj file: its files replace the working folder's, and its settings,
        /// run configuration, results and generated files come back; results of an older data format are
        /// brought up to date and the HTML report is written again. Returns notes for the user (what a
        /// conversion changed, a run configuration that could not be restored), or an empty string. A
        /// project that fails to load is thrown, and a new project takes its place.
        /// </summary>
        public string Open(string projectPathName)
        {
            mAssertNotRunning();
            if (!File.Exists(projectPathName))
            {
                throw new FileNotFoundException("Project file not found: " + projectPathName, projectPathName);
            }
            Settings settings = Settings.GetInstance();
            string projectDir = settings.ProjectDir;
            string folder = Path.GetDirectoryName(Path.GetFullPath(projectPathName));
            string notes = string.Empty;

            Utils.LoadingProject = true;
            try
            {
                // Opening the working folder's own .proj skips the copy, which would clear the
                // files before copying them.
                if (!mSamePath(folder, projectDir))
                {
                    mClearFolder(projectDir);
                    mCopyFolder(folder, projectDir);
                }

                // Defaults come first, so a Config variable missing from settings.dat gets its
                // default, not the last project's value.
                mRestoreDefaultConfig();
                string settingsFile = Path.Combine(projectDir, SETTINGS_FILENAME);
                if (File.Exists(settingsFile))
                {
                    settings.LoadSettings(settingsFile);
                }
                // As in New, test-plan runs end before the run settings reset; loading the test plans activates
                // the repetition of their run mode, so the loaded repetition is activated again where it is offered.
                if (TestPlanMgr.I.CapabilityEnabled)
                {
                    TestPlanMgr.I.Reset();
                }
                RunMgr.I.Load(ref notes);
                if (TestPlanMgr.I.CapabilityEnabled)
                {
                    // Read before TestPlanMgr.Load activates the repetition of its run mode.
                    string repetition = RunMgr.I.RunEvent.RepetitionDefinition.Name;
                    TestPlanMgr.I.Load();
                    if (RunMgr.I.RunUntilRepetitionOptions.Contains(repetition))
                    {
                        RunMgr.I.ActivateRunRepetition(repetition);
                    }
                }
                if (File.Exists(Path.Combine(projectDir, FILES_FILENAME)))
                {
                    AteFileManager.Instance.Load(projectDir);
                }
                else
                {
                    // Without files.dat the file manager starts empty.
                    mResetFileManager(projectDir);
                }

                mEngine.RawResults.PersistenceDirectory = projectDir;
                string conversion = mEngine.Reporter.Load(projectDir);
                if (!string.IsNullOrEmpty(conversion))
                {
                    // Notes are separated by a blank line.
                    notes += (notes.Length > 0 ? "\n\n" : string.Empty) + "The results were converted to the current data format:\n" + conversion;
                }
                if (File.Exists(Path.Combine(projectDir, RAW_RESULTS_FILENAME)))
                {
                    mEngine.RawResults.LoadFromFile();
                }
                else
                {
                    mEngine.RawResults.RemoveAllResults();
                }

                mResetTests();
                if (mEngine.TestList != null)
                {
                    foreach (ReportedTest reportedTest in mEngine.Reporter.ReportedTestsUnsorted)
                    {
                        Test test = mEngine.TestList.GetTest(reportedTest.TestDescription.TestID);
                        if (test != null)
                        {
                            // Results whose test is not in the test list are skipped.
                            test.SyncToResult(reportedTest, mEngine.RawResults);
                        }
                    }
                }

                string projectName = Path.GetFileNameWithoutExtension(projectPathName);
                // Set as Save does, so a later Save() writes into this same folder.
                settings.UserProjectBaseDir = Path.GetDirectoryName(folder);
                settings.UserProjectDir = folder;
                settings.UserProjectName = projectName;
            }
            catch
            {
                // The working folder holds no project now: a new one takes its place.
                Utils.LoadingProject = false;
                // If New throws, its exception replaces the one that failed the load.
                New();
                throw;
            }
            finally
            {
                Utils.LoadingProject = false;
            }

            // The report is saved again, in the current data format after any conversion, and the
            // HTML report rewritten.
            mEngine.Reporter.Save(projectDir);
            mEngine.Reporter.WriteHtmlReport();
            mEngine.OnAllResultsChanged();
            mResultsSaved = true;
            mRaise(ProjectLoaded);
            return notes;
        }

        #region Helpers

        private void mRaise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void mAssertNotRunning()
        {
            if (mEngine.IsRunning)
            {
                throw new InvalidOperationException("Projects cannot be changed during a run.");
            }
        }

        // Sets the Config variables back to their values when the projects were joined to the engine.
        private void mRestoreDefaultConfig()
        {
            Settings settings = Settings.GetInstance();
            foreach (Setting setting in settings.GetSettings())
            {
                // Config variables not known at construction are set empty, not removed.
                if (setting.Name.StartsWith(Config.CONFIG_PREFIX) && !mDefaultConfig.ContainsKey(setting.Name))
                {
                    settings.SetSetting(setting.Name, string.Empty, true);
                }
            }
            foreach (KeyValuePair<string, string> setting in mDefaultConfig)
            {
                settings.SetSetting(setting.Key, setting.Value, true);
            }
        }

        private void mResetTests()
        {
            if (mEngine.TestList == null)
            {
                return;
            }
            foreach (Test test in mEngine.TestList.Tests)
            {
                test.ResetMultiTrial();
                test.Reset(true);
            }
        }

        // The file manager forgets its files: it loads an empty files.dat.
        private static void mResetFileManager(string projectDir)
        {
            // A fresh manager writes an empty files.dat, which the shared Instance then loads.
            new AteFileManager().Save(projectDir);
            AteFileManager.Instance.Load(projectDir);
        }

        private static void mWriteProjectFile(string projectFile, string projectName)
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(projectFile, writerSettings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(XML_ELEMENT_PROJECT);
                writer.WriteElementString("Name", projectName);
                writer.WriteElementString("Application", Settings.GetInstance().LongAppName ?? string.Empty);
                // The "s" format is yyyy-MM-ddTHH:mm:ss in local time, without a time zone.
                writer.WriteElementString("Saved", DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
                // The data format is written as the enum's integer value.
                writer.WriteElementString("DataFormat", ((int)ComplianceReporter.CurrentDataFormat).ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        private static bool mSamePath(string a, string b)
        {
            // Full paths with a trailing separator trimmed are compared, ignoring case where the
            // separator is '\\'.
            return string.Equals(Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar),
                                 Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar),
                                 Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        private static void mClearFolder(string folder)
        {
            // A missing folder is created, so clearing it never fails for lack of the folder.
            Directory.CreateDirectory(folder);
            foreach (string entry in Directory.GetFileSystemEntries(folder))
            {
                mDelete(entry);
            }
        }

        private static void mDelete(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        // Copies a folder's files and subfolders, except .proj files, into another folder.
        private static void mCopyFolder(string from, string to)
        {
            // .proj files are left out; Save writes a fresh one after copying.
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                if (!file.EndsWith(PROJECT_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
                }
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                mCopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }

        #endregion
    }
}
