// TEMPORARY placeholders so that the build reaches method bodies; each is replaced by its real class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TestStepLib.Objects;
namespace TestStepLib.TestPlan
{
    public class TestPlan
    {
        public TestPlan() { }
        public TestPlan(TestInfo info) { TestInfo = info; }
        public TestInfo TestInfo;
        public bool Valid { get { throw new NotImplementedException(); } }
        public IEnumerable<PermutationVariable> SettingsToPermute { get { throw new NotImplementedException(); } }
        public string RemainingPermutationsSummary { get { throw new NotImplementedException(); } }
        public string RemainingPermutationsDetails { get { throw new NotImplementedException(); } }
        public PermutationPredicateContainer Build(List<PermutationTerm> terms) { throw new NotImplementedException(); }
        public bool IsCurrentPermuationValid(Permutation p) { throw new NotImplementedException(); }
        public PermutationCompletionStatus GetCompletionStatus() { throw new NotImplementedException(); }
        public void ResetCompletionStatus() { throw new NotImplementedException(); }
        public void UpdateCompletionStatus(bool b, List<ReportedTestTrialItem> items) { throw new NotImplementedException(); }
        public PermutationVariableContainer GetSettingsRequiredForCompletion(PermutationVariableContainer c) { throw new NotImplementedException(); }
        public void OnProjectLoaded() { throw new NotImplementedException(); }
        public void Reset() { throw new NotImplementedException(); }
        public bool AreAllPermutationTermsRequired(List<PermutationTerm> terms) { throw new NotImplementedException(); }
    }
    public class TestInfo { public int TestId; public string TestName; }
    public class PermutationVariableContainer : IEnumerable<PermutationVariable>
    {
        public IEnumerator<PermutationVariable> GetEnumerator() { throw new NotImplementedException(); }
        IEnumerator IEnumerable.GetEnumerator() { throw new NotImplementedException(); }
        public void Clear() { throw new NotImplementedException(); }
        public void Add(PermutationVariable v) { throw new NotImplementedException(); }
        public void Add(string var, string val) { throw new NotImplementedException(); }
        public int Count { get { throw new NotImplementedException(); } }
        public bool ContainsVar(string s) { throw new NotImplementedException(); }
        public PermutationVariable CopyVarInfo(string s) { throw new NotImplementedException(); }
        public void OnStartingTrial() { throw new NotImplementedException(); }
        public bool NextPermutation() { throw new NotImplementedException(); }
        public Permutation GetCurrentPermutation() { throw new NotImplementedException(); }
    }
    public class PermutationPredicateContainer
    {
        public PermutationPredicateContainer() { }
        public PermutationPredicateContainer(PermutationPredicateContainer c) { }
        public bool IsExcluded(Permutation p, PermutationPredicateContainer c) { throw new NotImplementedException(); }
    }
    public class PermutationValue { public PermutationValue(string n) { Name = n; } public string Name; public bool InCurrentPermutation; }
    public class ManageTestPlansDlg : Form { public ManageTestPlansDlg(List<TestInfo> l) { } }
}
namespace TestStepLib
{
    public class OneOfNCombo : ComboBox
    {
        public string VariableName;
        public Choice[] Choices;
        public string Validate() { throw new NotImplementedException(); }
        public void SetDefaultChoice(string s, bool b) { throw new NotImplementedException(); }
        public void SetEvaluator(Evaluator e) { throw new NotImplementedException(); }
        public void ProcessEntry() { throw new NotImplementedException(); }
        public string GetComboText(string s) { throw new NotImplementedException(); }
        public OneOfNCombo CloneForConfigInfo() { throw new NotImplementedException(); }
    }
    public class ControlValidationInfo { }
    public class ValidatingControlEventArgs : EventArgs { }
    public class PopupNumpad : Form { public string EntryText; }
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
    public class GeneratedFileSaveStatus { }
    public class TestIdLimitsPair { public int TestId; public TestStepLib.Steps.ComplianceLimits Limits; }
}
namespace TestStepLib.Customizations.Menu
{
    public class MenuShellExecute : CustomMenuItemBase { public override void PerformMenuAction() { throw new NotImplementedException(); } }
}
namespace TestStepLib.Objects
{
    public class ReportTextItemOptions { public string Caption; public string Value; public bool SummaryReference; }
    public class PersistentCfgCombo : ComboBox { }
}
namespace TestStepLib.Transforms
{
    public class XmlTransformToEngineering
    {
        public static void TransformEngineeringDocument(XmlDocument d) { throw new NotImplementedException(); }
        public class ValueAndUnits
        {
            public static ValueAndUnits Parse(XmlNode n) { throw new NotImplementedException(); }
            public static ValueAndUnits Parse(XmlNode n, bool b) { throw new NotImplementedException(); }
            public string Units; public double DoubleValue;
        }
    }
}
namespace ZenriVio.Forms
{
    public class ChooseLimitSetDialog : Form { public ChooseLimitSetDialog(ZenriVio.LimitModel m) { } public string Action; public string LimitFileFullPath; }
}
namespace TestStepLib.Steps
{
    public abstract class CheckSignalStep : TestStep { protected bool mAllowNext; protected abstract bool ImplementCheck(RalroTra.Sicl io); public override bool ImplementPerformStep() { throw new NotImplementedException(); } }
}
namespace RalroTra
{
    public static class AnalysisFunctions
    {
        public static Sicl IO;
        public static void ShowWorstInContext(string s) { throw new NotImplementedException(); }
        public static void ShowWorstInContext(string s, double a, double b) { throw new NotImplementedException(); }
    }
}
