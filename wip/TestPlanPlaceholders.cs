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
