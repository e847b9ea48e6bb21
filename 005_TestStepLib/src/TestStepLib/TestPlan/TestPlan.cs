using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TestStepLib.TestPlan
{
    /// <summary>
    /// The test plan of one test: the permutations of configuration variable values that the test is
    /// to run with, kept as a tree (one level per variable) without the permutations that the test's
    /// TestPlanExclude predicates rule out.  Each leaf also records whether that permutation passed.
    /// TestPlanMgr saves the plans with XmlSerializer, so the public read/write members are what persists.
    /// </summary>
    public class TestPlan
    {
        TestInfo mTestInfo;
        TestPermutationTree mPermutationTree = mNewEmptyTree();

        /// <summary>
        /// For XmlSerializer.
        /// </summary>
        public TestPlan()
        {
            mTestInfo = new TestInfo();
        }

        public TestPlan(TestInfo testInfo)
        {
            mTestInfo = testInfo ?? new TestInfo();
        }

        /// <summary>
        /// The test this plan belongs to.
        /// </summary>
        public TestInfo TestInfo
        {
            get { return mTestInfo; }
            set { mTestInfo = value ?? new TestInfo(); }
        }

        /// <summary>
        /// The permutations of the plan with their results.  Public for XmlSerializer.
        /// </summary>
        public TestPermutationTree PermutationTree
        {
            get { return mPermutationTree; }
            set { mPermutationTree = (value == null || value.Trunk == null) ? mNewEmptyTree() : value; }
        }

        /// <summary>
        /// True when the plan belongs to a test and has at least one permutation to run.
        /// </summary>
        [XmlIgnore]
        public bool Valid
        {
            get { return mTestInfo.TestId != 0 && mPermutationTree.Trunk.SubBranches.Count > 0; }
        }

        /// <summary>
        /// The variables of the plan with the values that occur in at least one of its permutations.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<PermutationVariable> SettingsToPermute
        {
            get { return mPermutationTree.ToVariableContainer(); }
        }

        /// <summary>
        /// The test name and the variable values that the permutations not run yet need; empty when all ran.
        /// </summary>
        [XmlIgnore]
        public string RemainingPermutationsSummary
        {
            get
            {
                var remaining = new PermutationVariableContainer();
                mPermutationTree.GetRemainingPermutationsMap(remaining);
                if (remaining.Count == 0)
                    return string.Empty;
                return mTestInfo.TestName + "\r\n" + remaining;
            }
        }

        /// <summary>
        /// The test name and the tree of the permutations not run yet; empty when all ran.
        /// </summary>
        [XmlIgnore]
        public string RemainingPermutationsDetails
        {
            get
            {
                string map = mPermutationTree.GetRemainingPermutationsMap(new PermutationVariableContainer());
                if (string.IsNullOrEmpty(map))
                    return string.Empty;
                return mTestInfo.TestName + "\r\n" + map;
            }
        }

        /// <summary>
        /// Makes the plan's permutations from the requested settings: every combination of one value per
        /// variable (variables in the order they first occur in the list), leaving out those that the
        /// test's TestPlanExclude predicates match.  Results recorded before are dropped.
        /// </summary>
        /// <param name="requestedSettings">variable/value pairs, several values per variable</param>
        /// <returns>The TestPlanExclude predicates that removed permutations, in order of precedence.</returns>
        public PermutationPredicateContainer Build(List<PermutationTerm> requestedSettings)
        {
            var variables = new PermutationVariableContainer();
            foreach (PermutationTerm term in requestedSettings)
            {
                if (string.IsNullOrEmpty(term.Variable) || string.IsNullOrEmpty(term.Value))
                    throw new ArgumentException(@"Test plan setting '" + term + @"' needs both a variable and a value.");
                variables.Add(term.Variable, term.Value);
            }
            if (variables.Count == 0)
                throw new ArgumentException(@"A test plan for test '" + mTestInfo.TestName + @"' needs at least one setting.");

            var exclusions = new PermutationPredicateContainer(mTestInfo.TestPlanExclude);
            var rejectedPredicates = new PermutationPredicateContainer();
            var tree = new TestPermutationTree(exclusions);
            int level = 1;
            foreach (PermutationVariable variable in variables)
            {
                tree.AddBranches(level, variable, rejectedPredicates);
                level++;
            }
            mPermutationTree = tree;
            return rejectedPredicates;
        }

        /// <summary>
        /// True if the permutation (usually the current one of a test plan run) holds one of the plan's
        /// permutations; it may set further variables that the plan does not permute.
        /// </summary>
        public bool IsCurrentPermuationValid(Permutation permutation)
        {
            return mPermutationTree.ContainsPermutation(permutation);
        }

        public PermutationCompletionStatus GetCompletionStatus()
        {
            var completionStatus = new PermutationCompletionStatus();
            mPermutationTree.GetCompletionStatus(completionStatus);
            return completionStatus;
        }

        /// <summary>
        /// Marks every permutation as not run.
        /// </summary>
        public void ResetCompletionStatus()
        {
            mPermutationTree.ResetAllPermutationResults();
        }

        /// <summary>
        /// Records the result of one trial.  The trial's items name the values it ran with
        /// (ActualDescriptor = variable, ActualValue = value); a trial that does not name a value for
        /// every variable of the plan is not one of its permutations and is ignored.
        /// </summary>
        public void UpdateCompletionStatus(bool passed, List<ReportedTestTrialItem> trialItems)
        {
            var trialPermutation = new Permutation();
            foreach (ReportedTestTrialItem item in trialItems)
                trialPermutation.Add(new PermutationTerm(item.ActualDescriptor, item.ActualValue));

            var planPermutation = new Permutation();
            foreach (PermutationVariable variable in SettingsToPermute)
            {
                PermutationTerm found = null;
                foreach (PermutationValue value in variable.Values)
                {
                    var term = new PermutationTerm(variable.Name, value.Name);
                    if (trialPermutation.Contains(term))
                    {
                        found = term;
                        break;
                    }
                }
                if (found == null)
                    return;
                planPermutation.Add(found);
            }

            mPermutationTree.MarkPermutationResult(planPermutation, passed);
        }

        /// <summary>
        /// Adds the variable values that the plan's permutations not run yet need to the container.
        /// </summary>
        /// <returns>The container passed in.</returns>
        public PermutationVariableContainer GetSettingsRequiredForCompletion(PermutationVariableContainer settingsRequiredForCompletion)
        {
            mPermutationTree.GetRemainingPermutationsMap(settingsRequiredForCompletion);
            return settingsRequiredForCompletion;
        }

        /// <summary>
        /// Called after the plan was read back from TestPlan.dat; repairs what an incomplete file left out.
        /// </summary>
        public void OnProjectLoaded()
        {
            if (mTestInfo == null)
                mTestInfo = new TestInfo();
            if (mPermutationTree == null || mPermutationTree.Trunk == null)
                mPermutationTree = mNewEmptyTree();
            mRecursiveRepairBranch(mPermutationTree.Trunk);
        }

        /// <summary>
        /// Returns the plan to its not-run state.
        /// </summary>
        public void Reset()
        {
            ResetCompletionStatus();
        }

        /// <summary>
        /// True if the plan has a permutation holding all the terms, that is, the plan runs its test with
        /// all of those settings together.
        /// </summary>
        public bool AreAllPermutationTermsRequired(List<PermutationTerm> terms)
        {
            return mRecursiveHasPathWithAllTerms(mPermutationTree.Trunk, terms, new Permutation());
        }

        static TestPermutationTree mNewEmptyTree()
        {
            return new TestPermutationTree(new PermutationPredicateContainer());
        }

        static void mRecursiveRepairBranch(PermutationBranch branch)
        {
            if (branch.SubBranches == null)
                branch.SubBranches = new List<PermutationBranch>();
            if (branch.Value == null)
                branch.Value = string.Empty;
            foreach (PermutationBranch subBranch in branch.SubBranches)
                mRecursiveRepairBranch(subBranch);
        }

        static bool mRecursiveHasPathWithAllTerms(PermutationBranch branch, List<PermutationTerm> terms, Permutation path)
        {
            if (branch.IsLeaf())
            {
                foreach (PermutationTerm term in terms)
                {
                    if (!path.Contains(term))
                        return false;
                }
                return true;
            }

            foreach (PermutationBranch subBranch in branch.SubBranches)
            {
                var subPath = new Permutation(path);
                subPath.Add(new PermutationTerm(branch.SubBranchVarName, subBranch.Value));
                if (mRecursiveHasPathWithAllTerms(subBranch, terms, subPath))
                    return true;
            }
            return false;
        }
    }
}
