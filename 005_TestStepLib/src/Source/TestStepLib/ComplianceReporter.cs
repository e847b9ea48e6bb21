using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Agilent.Infiniium.AppFW.Basics;
using Agilent.Infiniium.AppFW.Remote;
using RalroTra;
using RalroTra.Utilities;
using TestStepLib.Objects;
using TestStepLib.Steps;
using TestStepLib.Transforms;

namespace TestStepLib
{
    /// <summary>
    /// The results of the session: one ReportedTest per test that reported results, the report
    /// header, the results file report.dat (read back, older data formats brought up to date) and
    /// the HTML report that the report view shows. XmlSerializer writes it as report.dat: DataFormat,
    /// ReportHeader, TestResults (a Result per test) and AnyTestHasMultipleTrials.
    /// </summary>
    [XmlRoot(XML_ELEMENT_ROOT)]
    public class ComplianceReporter
    {
        #region Constants

        /// <summary>How many trials of a test keep their details by default.</summary>
        public const int NUM_EXTREME_TRIALS_TO_STORE = 10;

        /// <summary>The results file in the project folder.</summary>
        public const string REPORT_DATA_FILENAME = "report.dat";

        private const string XML_ELEMENT_ROOT = "ComplianceReporter";
        private const string XML_ELEMENT_RESULT = "Result";
        private const string HISTOGRAM_FILE_SUFFIX = "_histogram.png";
        private const int HISTOGRAM_WIDTH = 480;
        private const int HISTOGRAM_HEIGHT = 300;

        #endregion

        #region Trial storage and view settings

        /// <summary>How many stored trials the report and the results view show per test.</summary>
        public static int ViewFilterExtremeNTrials = NUM_EXTREME_TRIALS_TO_STORE;

        /// <summary>Whether the report shows the trials' images.</summary>
        public static bool ViewFilterShowImages = true;

        /// <summary>How many of a test's stored trials keep their generated files (images).</summary>
        public static int MaxTrialsToStoreFiles = NUM_EXTREME_TRIALS_TO_STORE;

        /// <summary>How many of a test's trials (the most extreme, per store mode) keep their details.</summary>
        public static int NumExtremeTrialsToStore = NUM_EXTREME_TRIALS_TO_STORE;

        /// <summary>The order in which stored trials are shown.</summary>
        public static ReportedTestTrialContainer.ResultSortingScheme TrialOrderingScheme =
            ReportedTestTrialContainer.ResultSortingScheme.WorstFirst;

        /// <summary>
        /// The number of trials whose details must be kept (a test plan keeps one per permutation);
        /// never fewer than NUM_EXTREME_TRIALS_TO_STORE.
        /// </summary>
        public static int MaxTrialsToStoreDetails
        {
            get { return NumExtremeTrialsToStore; }
            set { NumExtremeTrialsToStore = Math.Max(NUM_EXTREME_TRIALS_TO_STORE, value); }
        }

        /// <summary>The data format that this program writes.</summary>
        public static DataFormatConverter.eDataFormat CurrentDataFormat
        {
            get { return DataFormatConverter.eDataFormat.LegacyVersionDeleteableTrials; }
        }

        #endregion

        #region Members

        // The trial whose items are being recorded on this thread, for AssertSingleComplianceItem.
        [ThreadStatic]
        private static ReportedTestTrial sTrialBeingRecorded;
        [ThreadStatic]
        private static string sTestBeingRecorded;

        private static XmlSerializer sSerializer;

        private readonly Dictionary<int, ReportedTest> mReportedTests = new Dictionary<int, ReportedTest>();
        private ReportHeader mReportHeader = new ReportHeader();
        private DataFormatConverter.eDataFormat mDataFormat = CurrentDataFormat;
        private TestList mTestList;
        private CoreResultsManager mCoreResultsManager;

        #endregion

        public ComplianceReporter()
        {
            mEnsureMarginSettings();
        }

        #region Properties

        /// <summary>The header of the report: groups of name/value pairs.</summary>
        [XmlElement(Order = 2)]
        public ReportHeader ReportHeader
        {
            get { return mReportHeader; }
            set
            {
                Utils.AssertSerializingReport();
                mReportHeader = value ?? new ReportHeader();
            }
        }

        /// <summary>The data format of the results held (the current one once loaded or converted).</summary>
        [XmlIgnore]
        public DataFormatConverter.eDataFormat DataFormat
        {
            get { return mDataFormat; }
        }

        /// <summary>
        /// The data format as report.dat holds it: its number, as XmlSerializer writes the enum (a
        /// conversion by DataFormatConverter writes its name, which is read too).
        /// </summary>
        [XmlElement("DataFormat", Order = 1)]
        public string DataFormatText
        {
            get { return ((int)mDataFormat).ToString(CultureInfo.InvariantCulture); }
            set
            {
                Utils.AssertSerializingReport();
                mDataFormat = (DataFormatConverter.eDataFormat)Enum.Parse(typeof(DataFormatConverter.eDataFormat), value.Trim());
            }
        }

        /// <summary>The results in report.dat, by test ID; a report being read brings its results in here.</summary>
        [XmlArray(Order = 3)]
        [XmlArrayItem(XML_ELEMENT_RESULT)]
        public ReportedTest[] TestResults
        {
            get
            {
                List<ReportedTest> results = ReportedTestsSorted;
                foreach (ReportedTest reportedTest in results)
                {
                    reportedTest.PreSerialize();
                }
                return results.ToArray();
            }
            set
            {
                Utils.AssertSerializingReport();
                lock (mReportedTests)
                {
                    mReportedTests.Clear();
                    foreach (ReportedTest reportedTest in value ?? new ReportedTest[0])
                    {
                        reportedTest.PostDeserialize();
                        mReportedTests[reportedTest.TestDescription.TestID] = reportedTest;
                    }
                }
            }
        }

        /// <summary>True when any test has results of more than one trial.</summary>
        [XmlElement(Order = 4)]
        public bool AnyTestHasMultipleTrials
        {
            get
            {
                foreach (ReportedTest reportedTest in ReportedTestsUnsorted)
                {
                    if (reportedTest.HasMultipleTrials)
                    {
                        return true;
                    }
                }
                return false;
            }
            set { Utils.AssertSerializingReport(); }
        }

        /// <summary>The tests that the results belong to; a test's name and description come from it.</summary>
        [XmlIgnore]
        public TestList TestList
        {
            get { return mTestList; }
            set
            {
                mTestList = value;
                foreach (ReportedTest reportedTest in ReportedTestsUnsorted)
                {
                    mLinkTest(reportedTest);
                }
            }
        }

        /// <summary>The raw results log (RawResults.txt) of the session.</summary>
        [XmlIgnore]
        public CoreResultsManager CoreResultsManager
        {
            get { return mCoreResultsManager; }
            set
            {
                mCoreResultsManager = value;
                foreach (ReportedTest reportedTest in ReportedTestsUnsorted)
                {
                    reportedTest.CoreResultsManager = value;
                }
            }
        }

        /// <summary>The tests that have results, in no particular order.</summary>
        [XmlIgnore]
        public IEnumerable<ReportedTest> ReportedTestsUnsorted
        {
            get
            {
                List<ReportedTest> list = new List<ReportedTest>();
                lock (mReportedTests)
                {
                    foreach (ReportedTest reportedTest in mReportedTests.Values)
                    {
                        if (reportedTest.TrialSummary.NumTrials > 0)
                        {
                            list.Add(reportedTest);
                        }
                    }
                }
                return list;
            }
        }

        /// <summary>The tests that have results, by test ID.</summary>
        [XmlIgnore]
        public List<ReportedTest> ReportedTestsSorted
        {
            get
            {
                List<ReportedTest> list = new List<ReportedTest>(ReportedTestsUnsorted);
                list.Sort(delegate(ReportedTest a, ReportedTest b) { return a.TestDescription.TestID.CompareTo(b.TestDescription.TestID); });
                return list;
            }
        }

        /// <summary>True when any test has results.</summary>
        [XmlIgnore]
        public bool ResultsExist
        {
            get { return ReportedTestsSorted.Count > 0; }
        }

        #endregion

        #region Static helpers for the report's callers

        /// <summary>
        /// Checks the trial being recorded on this thread: a trial reports exactly one compliance result
        /// (the test's pass/fail, value and margin). Throws when it has none or more than one.
        /// </summary>
        public static void AssertSingleComplianceItem()
        {
            ReportedTestTrial trial = sTrialBeingRecorded;
            if (trial != null && trial.ReportedTestTrialComplianceItems.Count != 1)
            {
                throw new InvalidOperationException(string.Format(
                    "A trial of a test must report exactly one compliance result; test '{0}' reported {1}.",
                    sTestBeingRecorded, trial.ReportedTestTrialComplianceItems.Count));
            }
        }

        /// <summary>
        /// Takes a screenshot of the scope into the report files folder; returns the image's path,
        /// or an empty string when screen capture is inhibited or the instrument has no screenshot.
        /// An imageName without extension gets the one of the instrument's image format.
        /// </summary>
        public static string GenerateScreenShot(string imageName)
        {
            if (InternalSettingsMgr.I.InhibitScreenCapture || InternalSettingsMgr.I.NoScope)
            {
                return string.Empty;
            }
            HardwareProfile profile = Utils.HostHardwareProfile;
            bool readsBlock = profile is HardwareProfileInfiniium || profile is HardwareProfileInfiniiVision;
            if (!Path.HasExtension(imageName))
            {
                imageName += (profile is HardwareProfileInfiniiVision) ? ".png" : ".gif";
            }
            string reportFilesDir = Settings.GetInstance().ReportFilesDir;
            Directory.CreateDirectory(reportFilesDir);

            Sicl scope = IOManager.I.Scope;
            ScreenCaptureArgs args = new ScreenCaptureArgs();
            args.IO = scope;
            args.ReportFilesDir = reportFilesDir;
            args.FullPath = Path.Combine(reportFilesDir, imageName);
            args.RelPath = Path.Combine(Settings.REPORT_FILES_DIR, imageName);
            profile.DoScreenCaptureCommand(args);
            if (readsBlock)
            {
                File.WriteAllBytes(args.FullPath, mReadDefiniteBlock(new SiclReadStream(scope)));
            }
            return File.Exists(args.FullPath) ? args.FullPath : string.Empty;
        }

        // Reads an IEEE 488.2 binary block answer (#<n><length><data>) and the rest of the answer.
        private static byte[] mReadDefiniteBlock(Stream answer)
        {
            int b;
            do
            {
                b = answer.ReadByte();
            }
            while (b != -1 && b != '#');
            if (b == -1)
            {
                throw new InvalidDataException("The instrument's screenshot answer holds no binary block.");
            }
            int numDigits = answer.ReadByte() - '0';
            long length = 0;
            for (int i = 0; i < numDigits; i++)
            {
                length = length * 10 + (answer.ReadByte() - '0');
            }
            MemoryStream data = new MemoryStream();
            while ((numDigits == 0 || data.Length < length) && (b = answer.ReadByte()) != -1)
            {
                data.WriteByte((byte)b);
            }
            while (answer.ReadByte() != -1)
            {
            }
            return data.ToArray();
        }

        #endregion

        #region Recording results

        /// <summary>
        /// The results of a test; with create, an empty one is made for a test of the test list
        /// when there is none. Null when there is none.
        /// </summary>
        public ReportedTest GetReportedTest(int id, bool create)
        {
            lock (mReportedTests)
            {
                ReportedTest reportedTest;
                if (mReportedTests.TryGetValue(id, out reportedTest) || !create)
                {
                    return reportedTest;
                }
                Test test = (mTestList == null) ? null : mTestList.GetTest(id);
                if (test == null)
                {
                    return null;
                }
                reportedTest = new ReportedTest();
                reportedTest.CreationTime = DateTime.Now;
                reportedTest.CopyTestStaticInfoFrom(test);
                reportedTest.CoreResultsManager = mCoreResultsManager;
                mReportedTests[id] = reportedTest;
                return reportedTest;
            }
        }

        /// <summary>Adds a result of a step to the trial that the test is running.</summary>
        internal ReportedTestTrialItem AddResult(Test test, ComplianceStep result, bool passed, IResultNotifySink sink)
        {
            ReportedTest reportedTest = mGetOrMakeReportedTest(test);
            mBeginRecording(reportedTest, test);
            try
            {
                return reportedTest.AddItem(result, test, passed, false, sink);
            }
            finally
            {
                mEndRecording();
            }
        }

        /// <summary>The trial that the test is running (null when it has reported nothing yet).</summary>
        internal ReportedTestTrial GetCurrentTrial(Test test)
        {
            ReportedTest reportedTest = GetReportedTest(test.Header.ID, false);
            return (reportedTest == null) ? null : reportedTest.CurrentTestTrial;
        }

        /// <summary>Stores the test's trial by the store rules; the sink hears of the new result.</summary>
        internal void FinishTrial(Test test, IResultNotifySink sink)
        {
            ReportedTest reportedTest = mGetOrMakeReportedTest(test);
            mBeginRecording(reportedTest, test);
            try
            {
                reportedTest.TestDate = DateTime.Now;
                reportedTest.FinishCurrentTrial(sink);
            }
            finally
            {
                mEndRecording();
            }
        }

        /// <summary>
        /// Discards what the test reported in the trial that it did not finish; a test left without
        /// any trial has no results.
        /// </summary>
        internal void AbortTrial(Test test, IResultNotifySink sink)
        {
            ReportedTest reportedTest = GetReportedTest(test.Header.ID, false);
            if (reportedTest != null)
            {
                reportedTest.AbortCurrentTrial(sink);
                if (reportedTest.TrialSummary.NumTrials == 0)
                {
                    lock (mReportedTests)
                    {
                        mReportedTests.Remove(test.Header.ID);
                    }
                }
            }
        }

        /// <summary>Adds a user table to the trial that the test is running.</summary>
        public void AddUserTable(Test test, TableData table)
        {
            mGetOrMakeReportedTest(test).ReportTable(table);
        }

        /// <summary>Removes the results of a test.</summary>
        public void Remove(int testId)
        {
            lock (mReportedTests)
            {
                mReportedTests.Remove(testId);
            }
        }

        /// <summary>Removes all results and the report header.</summary>
        public void Clear()
        {
            lock (mReportedTests)
            {
                mReportedTests.Clear();
            }
            mReportHeader = new ReportHeader();
            mDataFormat = CurrentDataFormat;
        }

        private ReportedTest mGetOrMakeReportedTest(Test test)
        {
            ReportedTest reportedTest = GetReportedTest(test.Header.ID, true);
            if (reportedTest == null)
            {
                reportedTest = new ReportedTest();
                reportedTest.CreationTime = DateTime.Now;
                reportedTest.CopyTestStaticInfoFrom(test);
                reportedTest.CoreResultsManager = mCoreResultsManager;
                lock (mReportedTests)
                {
                    mReportedTests[test.Header.ID] = reportedTest;
                }
            }
            return reportedTest;
        }

        private static void mBeginRecording(ReportedTest reportedTest, Test test)
        {
            sTrialBeingRecorded = reportedTest.CurrentTestTrial;
            sTestBeingRecorded = test.Header.Name;
        }

        private static void mEndRecording()
        {
            sTrialBeingRecorded = null;
            sTestBeingRecorded = null;
        }

        private void mLinkTest(ReportedTest reportedTest)
        {
            Test test = (mTestList == null) ? null : mTestList.GetTest(reportedTest.TestDescription.TestID);
            if (test != null)
            {
                reportedTest.CopyTestStaticInfoFrom(test);
            }
        }

        #endregion

        #region report.dat

        /// <summary>Writes the results to report.dat in the folder.</summary>
        public void Save(string directory)
        {
            XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
            noNamespaces.Add(string.Empty, string.Empty);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(Path.Combine(directory, REPORT_DATA_FILENAME), settings))
            {
                mSerializer.Serialize(writer, this, noNamespaces);
            }
        }

        /// <summary>
        /// Replaces the results with those of report.dat in the folder. A file of an older data format
        /// is brought up to date first (its raw results, in that folder, too); returns what the
        /// conversion changed, or an empty string. Nothing is loaded when there is no report.dat.
        /// </summary>
        public string Load(string directory)
        {
            string reportFile = Path.Combine(directory, REPORT_DATA_FILENAME);
            Clear();
            if (!File.Exists(reportFile))
            {
                return string.Empty;
            }

            string applicationName = Settings.GetInstance().LongAppName;
            string conversionReasons = string.Empty;
            DataFormatConverter.Characteristic characteristic =
                DataFormatConverter.GetDataCharacteristicsFromFile(applicationName, directory, ref conversionReasons);
            if (characteristic == DataFormatConverter.Characteristic.NeedsUpgrade)
            {
                throw new NotSupportedException("The results were saved in a newer data format than this program reads.");
            }
            if (characteristic == DataFormatConverter.Characteristic.NeedsConversion)
            {
                DataFormatConverter converter = new DataFormatConverter(this);
                CoreResultsManager rawResults = mCoreResultsManager ?? new CoreResultsManager();
                rawResults.PersistenceDirectory = directory;
                converter.CoreResultsManager = rawResults;
                converter.BringDataFormatUpToDate(applicationName, reportFile);
            }
            else
            {
                conversionReasons = string.Empty;
            }

            ComplianceReporter loaded;
            using (XmlReader reader = XmlReader.Create(reportFile))
            {
                loaded = (ComplianceReporter)mSerializer.Deserialize(reader);
            }
            mDataFormat = loaded.mDataFormat;
            mReportHeader = loaded.mReportHeader;
            foreach (ReportedTest reportedTest in loaded.ReportedTestsUnsorted)
            {
                reportedTest.CoreResultsManager = mCoreResultsManager;
                mLinkTest(reportedTest);
                lock (mReportedTests)
                {
                    mReportedTests[reportedTest.TestDescription.TestID] = reportedTest;
                }
            }
            return conversionReasons;
        }

        private static XmlSerializer mSerializer
        {
            get
            {
                if (sSerializer == null)
                {
                    sSerializer = new XmlSerializer(typeof(ComplianceReporter));
                }
                return sSerializer;
            }
        }

        #endregion

        #region HTML report

        /// <summary>
        /// Writes the HTML report (Settings.GetReportFile()): the header, a summary of every test and
        /// per test its trial summary tables, images, user tables, each trial's reported items and a
        /// histogram of its values.
        /// Returns the report's path.
        /// </summary>
        public string WriteHtmlReport()
        {
            mEnsureMarginSettings();
            string reportFile = Settings.GetInstance().GetReportFile();
            string reportDir = Path.GetDirectoryName(reportFile);
            List<ReportedTest> reportedTests = ReportedTestsSorted;
            string title = string.IsNullOrEmpty(Settings.GetInstance().LongAppName)
                ? "Compliance Test Report" : Settings.GetInstance().LongAppName + " Report";

            StringBuilder html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html><head><meta charset=\"utf-8\"><title>" + mEncode(title) + "</title>");
            html.AppendLine("<style>");
            html.AppendLine("body { font-family: Arial, sans-serif; font-size: 10pt; }");
            html.AppendLine("table { border-collapse: collapse; margin: 6px 0 14px 0; }");
            html.AppendLine("th, td { border: 1px solid #999; padding: 2px 6px; text-align: left; vertical-align: top; }");
            html.AppendLine("th { background: #dde4ee; } caption { text-align: left; font-weight: bold; }");
            html.AppendLine(".pass { color: #070; } .fail { color: #c00; font-weight: bold; } .warn { background: #ffd; }");
            html.AppendLine(".summaryrow { background: #f2f2f2; }");
            html.AppendLine("</style></head><body>");
            html.AppendLine("<h1>" + mEncode(title) + "</h1>");

            foreach (ReportHeader.ReportHeaderGroup group in mReportHeader.ReportHeaderGroups)
            {
                html.AppendLine("<table class=\"header\"><caption>" + mEncode(group.GroupName) + "</caption>");
                foreach (ReportHeader.ReportHeaderItem item in group.ReportHeaderItems)
                {
                    html.AppendLine("<tr><th>" + mEncode(item.Name) + "</th><td>" + mEncode(item.Value) + "</td></tr>");
                }
                html.AppendLine("</table>");
            }

            html.AppendLine("<h2>Summary</h2>");
            if (reportedTests.Count == 0)
            {
                html.AppendLine("<p>No test results.</p>");
            }
            else
            {
                html.AppendLine("<table class=\"summary\"><tr><th>Test</th><th>Result</th><th>Actual Value</th>" +
                                "<th>Margin</th><th>Limits</th><th>Trials</th></tr>");
                foreach (ReportedTest reportedTest in reportedTests)
                {
                    mAppendSummaryRow(html, reportedTest);
                }
                html.AppendLine("</table>");
            }

            foreach (ReportedTest reportedTest in reportedTests)
            {
                mAppendTestSection(html, reportedTest, reportDir);
            }
            html.AppendLine("</body></html>");

            Directory.CreateDirectory(reportDir);
            File.WriteAllText(reportFile, html.ToString(), new UTF8Encoding(false));
            return reportFile;
        }

        private void mAppendSummaryRow(StringBuilder html, ReportedTest reportedTest)
        {
            CTrialSummary summary = reportedTest.TrialSummary;
            string passClass = summary.Pass ? "pass" : "fail";
            html.AppendLine("<tr><td><a href=\"#test" + reportedTest.TestDescription.TestID + "\">" +
                            mEncode(mTestName(reportedTest)) + "</a></td>" +
                            "<td class=\"" + passClass + "\">" + (summary.Pass ? "Pass" : "Fail") + "</td>" +
                            "<td>" + mEncode(summary.SummaryActualValue) + "</td>" +
                            "<td>" + mEncode(summary.Margin) + " %</td>" +
                            "<td>" + mEncode(mLimits(reportedTest)) + "</td>" +
                            "<td>" + summary.NumPassedTrials + " of " + summary.NumTrials + " passed</td></tr>");
        }

        private void mAppendTestSection(StringBuilder html, ReportedTest reportedTest, string reportDir)
        {
            int id = reportedTest.TestDescription.TestID;
            html.AppendLine("<h2 id=\"test" + id + "\">" + mEncode(mTestName(reportedTest)) + "</h2>");
            try
            {
                CTestSummaryInfo description = reportedTest.TestDescription;
                if (!string.IsNullOrEmpty(description.TestDescription))
                {
                    html.AppendLine("<p>" + mEncode(description.TestDescription) + "</p>");
                }
                if (!string.IsNullOrEmpty(description.TestReference))
                {
                    html.AppendLine("<p>Reference: " + mEncode(description.TestReference) + "</p>");
                }
                CTrialSummary summary = reportedTest.TrialSummary;
                html.AppendLine("<p class=\"" + (summary.Pass ? "pass" : "fail") + "\">" + (summary.Pass ? "Pass" : "Fail") +
                                ": " + summary.NumPassedTrials + " of " + summary.NumTrials + " trials passed; limits " +
                                mEncode(mLimits(reportedTest)) + "</p>");

                reportedTest.UpdateTrialSummaryTables();
                foreach (TrialSummaryTable table in reportedTest.TrialSummaryTables)
                {
                    mAppendTable(html, table, reportDir);
                }
                foreach (ReportedTestTrial trial in reportedTest.ReportedTestTrials.GetStoredTrialResults(ViewFilterExtremeNTrials))
                {
                    mAppendTrialItems(html, trial, reportDir);
                }

                string histogram = mWriteHistogram(reportedTest);
                if (histogram != null)
                {
                    html.AppendLine("<p><img class=\"histogram\" src=\"" + mImageSource(histogram, reportDir) +
                                    "\" alt=\"Histogram\"></p>");
                }
            }
            catch (Exception e)
            {
                html.AppendLine("<p class=\"fail\">The results of this test could not be shown: " + mEncode(e.Message) + "</p>");
            }
        }

        private void mAppendTable(StringBuilder html, TrialSummaryTable table, string reportDir)
        {
            html.AppendLine("<table><caption>" + mEncode(table.Name) + "</caption>");
            if (table.Header.Count > 0)
            {
                html.Append("<tr>");
                foreach (TrialSummaryTable.Column column in table.Header)
                {
                    html.Append("<th>" + mEncode(column.Name) + "</th>");
                }
                html.AppendLine("</tr>");
            }
            int columns = Math.Max(1, table.Header.Count);
            foreach (TrialSummaryTable.Row row in table.Rows)
            {
                if (row.UserTable != null)
                {
                    html.AppendLine("<tr><td colspan=\"" + columns + "\">");
                    mAppendTable(html, row.UserTable, reportDir);
                    html.AppendLine("</td></tr>");
                }
                else if (table.Type == TrialSummaryTable.SummaryTableType.IMAGE_SUMMARY && row.Columns.Count == 2)
                {
                    html.AppendLine("<tr><td>" + mEncode(row.Columns[0].Name) + "<br><img src=\"" +
                                    mImageSource(row.Columns[1].Name, reportDir) + "\" alt=\"" +
                                    mEncode(row.Columns[0].Name) + "\"></td></tr>");
                }
                else
                {
                    html.Append(row.Type == TrialSummaryTable.Row.TableRowType.SUMMARY_ROW ? "<tr class=\"summaryrow\">" : "<tr>");
                    foreach (TrialSummaryTable.Column column in row.Columns)
                    {
                        html.Append("<td" + mMarkupClass(column.MarkupType) + ">" + mEncode(column.Name) + "</td>");
                    }
                    html.AppendLine("</tr>");
                }
            }
            html.AppendLine("</table>");
        }

        // The items that the steps reported for a trial, by description and value; a link item links to its file.
        private static void mAppendTrialItems(StringBuilder html, ReportedTestTrial trial, string reportDir)
        {
            if (trial.ReportedTestTrialItems.Count == 0)
            {
                return;
            }
            html.AppendLine("<table><caption>" + mEncode(trial.TrialName) + ": reported items</caption><tr><th>Item</th><th>Value</th></tr>");
            foreach (ReportedTestTrialItem item in trial.ReportedTestTrialItems)
            {
                string value = item.IsFixedWidthText ? "<pre>" + mEncode(item.ActualValue) + "</pre>" : mEncode(item.ActualValue).Replace("\n", "<br>");
                if (!string.IsNullOrEmpty(item.LinkFile))
                {
                    value = "<a href=\"" + mImageSource(item.LinkFile, reportDir) + "\">" + mEncode(item.LinkText) + "</a>";
                }
                html.AppendLine("<tr><td>" + mEncode(item.ActualDescriptor) + "</td><td>" + value + "</td></tr>");
            }
            html.AppendLine("</table>");
        }

        // Draws the histogram of the test's actual values into the report files folder; null when the
        // test has fewer than two different values.
        private string mWriteHistogram(ReportedTest reportedTest)
        {
            Test.TestHeader.TrialHistSettings histSettings = new Test.TestHeader.TrialHistSettings();
            if (histSettings.HistType == Test.TestHeader.TrialHistType.NONE || !histSettings.ReportImage ||
                reportedTest.TrialSummary.NumTrials < 2)
            {
                return null;
            }
            List<double> values = mGetActualValues(reportedTest);
            values.Sort();
            if (values.Count < 2 || values[0] == values[values.Count - 1])
            {
                return null;
            }

            // The extremes go first: the histogram's bins then hold every later value.
            Histogram histogram = new Histogram();
            histogram.AddValue(values[0]);
            histogram.AddValue(values[values.Count - 1]);
            for (int i = 1; i < values.Count - 1; i++)
            {
                histogram.AddValue(values[i]);
            }

            string units = reportedTest.ReportedTestTrials.ActualValueStats.Units;
            histSettings.HistTitle = histSettings.HistTitle ?? "Histogram of " + mTestName(reportedTest);
            histSettings.XAxisTitle = string.IsNullOrEmpty(units) ? "actual value" : "actual value (" + units + ")";

            string reportFilesDir = Settings.GetInstance().ReportFilesDir;
            Directory.CreateDirectory(reportFilesDir);
            string file = Path.Combine(reportFilesDir, reportedTest.TestDescription.TestID + HISTOGRAM_FILE_SUFFIX);
            using (Bitmap plot = histogram.GetHistBitmap(HISTOGRAM_WIDTH, HISTOGRAM_HEIGHT))
            using (Bitmap image = new Bitmap(HISTOGRAM_WIDTH, HISTOGRAM_HEIGHT + 60))
            using (Graphics g = Graphics.FromImage(image))
            using (Font font = new Font(FontFamily.GenericSansSerif, 9f))
            {
                g.Clear(Color.White);
                g.DrawString(histSettings.HistTitle, font, Brushes.Black, 6, 4);
                g.DrawImage(plot, 0, 22, HISTOGRAM_WIDTH, HISTOGRAM_HEIGHT);
                int axisY = 22 + (int)(HISTOGRAM_HEIGHT * 0.9);
                g.DrawLine(Pens.Gray, HISTOGRAM_WIDTH * 0.1f, axisY, HISTOGRAM_WIDTH * 0.9f, axisY);
                g.DrawString(Evaluator.FormatSci(values[0]) + units, font, Brushes.Black, HISTOGRAM_WIDTH * 0.1f, axisY + 4);
                g.DrawString(Evaluator.FormatSci(values[values.Count - 1]) + units, font, Brushes.Black,
                             HISTOGRAM_WIDTH * 0.75f, axisY + 4);
                g.DrawString(histSettings.XAxisTitle + ", " + values.Count + " trials; y: " + histSettings.YAxisTitle,
                             font, Brushes.Black, HISTOGRAM_WIDTH * 0.1f, axisY + 22);
                image.Save(file, ImageFormat.Png);
            }
            return file;
        }

        // The actual values of every trial of the test: from the raw results log, else from the stored trials.
        private List<double> mGetActualValues(ReportedTest reportedTest)
        {
            List<double> values = new List<double>();
            if (mCoreResultsManager != null && mCoreResultsManager.HaveResults)
            {
                foreach (CoreResultInfo info in mCoreResultsManager.GetResultsForTestIdCopy(reportedTest.TestDescription.TestID))
                {
                    double value;
                    if (double.TryParse(info.ActualValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value) &&
                        !double.IsNaN(value) && !double.IsInfinity(value))
                    {
                        values.Add(value);
                    }
                }
            }
            if (values.Count == 0)
            {
                foreach (ReportedTestTrial trial in reportedTest.ReportedTestTrials.mExtremeTrialResults)
                {
                    double value = trial.SummaryDoubleActualValue;
                    if (!double.IsNaN(value) && !double.IsInfinity(value))
                    {
                        values.Add(value);
                    }
                }
            }
            return values;
        }

        private static string mTestName(ReportedTest reportedTest)
        {
            string name = reportedTest.TestDescription.TestName;
            return (string.IsNullOrEmpty(name) ? "Test" : name) + " (ID " + reportedTest.TestDescription.TestID + ")";
        }

        private static string mLimits(ReportedTest reportedTest)
        {
            string limits = reportedTest.TestDescription.ShortTestDescriptor;
            return string.IsNullOrEmpty(limits) ? reportedTest.TestDescription.TestDescriptor : limits;
        }

        private static string mMarkupClass(TrialSummaryTable.Column.TableMarkupType markup)
        {
            switch (markup)
            {
                case TrialSummaryTable.Column.TableMarkupType.FAIL:
                    return " class=\"fail\"";
                case TrialSummaryTable.Column.TableMarkupType.WARNING:
                    return " class=\"warn\"";
                case TrialSummaryTable.Column.TableMarkupType.PASS:
                    return " class=\"pass\"";
                default:
                    return string.Empty;
            }
        }

        // An image's address in the report: relative to the report's folder when the image is inside it.
        private static string mImageSource(string imageFile, string reportDir)
        {
            string full = Path.GetFullPath(imageFile);
            string dir = Path.GetFullPath(reportDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (full.StartsWith(dir, StringComparison.Ordinal))
            {
                return mEncode(full.Substring(dir.Length).Replace(Path.DirectorySeparatorChar, '/'));
            }
            return mEncode(new Uri(full).AbsoluteUri);
        }

        private static string mEncode(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }

        // The margin status of results reads these settings; give them defaults when no one has.
        private static void mEnsureMarginSettings()
        {
            Settings settings = Settings.GetInstance();
            settings.GetOrDefaultSetting(Settings.WarnAtSetting, "5");
            settings.GetOrDefaultSetting(Settings.CriticalAtSetting, "0");
            settings.GetOrDefaultSetting(Settings.MarginHighlightingSetting, "True");
        }

        #endregion
    }
}
