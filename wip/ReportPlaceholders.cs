// TEMPORARY placeholders so that the build reaches method bodies; each is replaced by its real class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TestStepLib.Objects;
namespace TestStepLib
{
    public class ComplianceReporter
    {
        public const int NUM_EXTREME_TRIALS_TO_STORE = 10;
        public static int ViewFilterExtremeNTrials;
        public static bool ViewFilterShowImages;
        public static int MaxTrialsToStoreFiles;
        public static int MaxTrialsToStoreDetails;
        public static int NumExtremeTrialsToStore;
        public static ReportedTestTrialContainer.ResultSortingScheme TrialOrderingScheme;
        public static TestStepLib.Transforms.DataFormatConverter.eDataFormat CurrentDataFormat;
        public TestStepLib.Transforms.DataFormatConverter.eDataFormat DataFormat;
        public IEnumerable<ReportedTest> ReportedTestsUnsorted { get { throw new NotImplementedException(); } }
        public ReportedTest GetReportedTest(int id, bool b) { throw new NotImplementedException(); }
        public static void AssertSingleComplianceItem() { throw new NotImplementedException(); }
        public static string GenerateScreenShot(string s) { throw new NotImplementedException(); }
    }
}
namespace TestStepLib.Objects
{
    public class ReportTextItemOptions { public string Caption; public string Value; public bool SummaryReference; }
}
