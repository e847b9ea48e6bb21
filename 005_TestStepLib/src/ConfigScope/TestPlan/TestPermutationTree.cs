/*
 * Builds and queries a tree in which each root-to-leaf path is one permutation of test settings,
 * given as (variable, value) terms. Every branch names the variable its children stand for, and
 * each child holds one value of it. Levels are added one at a time with AddBranches, which drops
 * candidates matched by the exclusion predicates and prunes branches that end up without children.
 * Leaf branches carry a nullable pass/fail result, which is set by MarkPermutationResult, cleared
 * by ResetAllPermutationResults and summarised by the completion-status and remaining-map queries.
 */
using System;
using System.Collections.Generic;

namespace TestStepLib.TestPlan
{
	/// <summary>
	/// Tree of test setting permutations and their pass/fail results.
	/// </summary>
	public class TestPermutationTree
	{
		private PermutationBranch mTrunk;
		private readonly PermutationPredicateContainer mExclusionPredicates = new PermutationPredicateContainer();

		/// <summary>
		/// This constructor leaves the trunk null, so Trunk must be assigned before any method that
		/// walks the tree is called.
		/// </summary>
		public TestPermutationTree()
		{
		}

		public TestPermutationTree(PermutationPredicateContainer exclusionPredicates)
		{
			mExclusionPredicates = new PermutationPredicateContainer(exclusionPredicates);
			mTrunk = new PermutationBranch();
		}

		public PermutationBranch Trunk
		{
			get { return mTrunk; }
			set { mTrunk = value; }
		}

		public override string ToString()
		{
			return mRecursiveToString(mTrunk, 1);
		}

		/// <summary>
		/// Level 1 adds children directly to the trunk. A deeper level starts at each trunk child
		/// with that child's term already in the permutation, and removes trunk children that
		/// gained no descendants; for example, if every (B, value) pair is excluded under A=a2, the
		/// a2 branch is removed.
		/// </summary>
		public void AddBranches(int levelToCreate, PermutationVariable permutationVariable, PermutationPredicateContainer rejectedPermutations)
		{
			if (levelToCreate == 1)
			{
				mRecursiveAddBranches(mTrunk, levelToCreate, 0, permutationVariable, new Permutation(), rejectedPermutations);
				return;
			}

			List<PermutationBranch> emptyBranches = new List<PermutationBranch>();
			foreach (PermutationBranch subBranch in mTrunk.SubBranches)
			{
				Permutation permutation = new Permutation();
				permutation.Add(new PermutationTerm(mTrunk.SubBranchVarName, subBranch.Value));
				mRecursiveAddBranches(subBranch, levelToCreate, 1, permutationVariable, permutation, rejectedPermutations);
				if (subBranch.SubBranches.Count == 0)
					emptyBranches.Add(subBranch);
			}
			foreach (PermutationBranch emptyBranch in emptyBranches)
				mTrunk.SubBranches.Remove(emptyBranch);

			if (mTrunk.SubBranches.Count == 0)
				mTrunk.SubBranchVarName = string.Empty;
		}

		public void ResetAllPermutationResults()
		{
			mRecursiveResetAllPermutationResults(mTrunk);
		}

		/// <summary>
		/// The flag is shared through every level of the recursion, so only the first branch whose
		/// path equals the permutation is marked, and nothing is marked when no path matches.
		/// </summary>
		public void MarkPermutationResult(Permutation permuation, bool passed)
		{
			bool finished = false;
			mRecursiveMarkPermutationResult(mTrunk, permuation, new Permutation(), passed, ref finished);
		}

		public string GetRemainingPermutationsMap(PermutationVariableContainer settingsRequiredForCompletion)
		{
			PermutationCompletionStatus status = new PermutationCompletionStatus();
			mTrunk.RecursiveGetCompletionStatus(status);
			// If every permutation has already run, the map is empty and the container passed in
			// is left unchanged.
			if (status.AllPermutationsRan)
				return string.Empty;

			string map = mRecursiveGetRemainingPermutationsMap(settingsRequiredForCompletion, mTrunk, 1);
			return map;
		}

		public void GetCompletionStatus(PermutationCompletionStatus completionStatus)
		{
			mTrunk.RecursiveGetCompletionStatus(completionStatus);
		}

		public bool ContainsPermutation(Permutation permutation)
		{
			return mRecursiveContainsPermutation(permutation, mTrunk);
		}

		public PermutationVariableContainer ToVariableContainer()
		{
			PermutationVariableContainer result = new PermutationVariableContainer();
			mRecursiveToVariableContainer(mTrunk, result);
			return result;
		}

		/// <summary>
		/// Walks down to the branch one level above levelToCreate while carrying the path's terms.
		/// There it keeps each value whose extended permutation is not excluded by the stored
		/// predicates together with rejectedPredicates. On the way back up, a branch that received
		/// no children is removed, and its parent's variable name is cleared once it has no
		/// sub-branches left.
		/// </summary>
		private void mRecursiveAddBranches(PermutationBranch currentBranch, int levelToCreate, int currentLevel, PermutationVariable permutationVariable, Permutation currentPermutation, PermutationPredicateContainer rejectedPredicates)
		{
			if (levelToCreate == currentLevel + 1)
			{
				PermutationVariable allowedVariable = new PermutationVariable(permutationVariable.Name);
				foreach (PermutationValue value in permutationVariable.Values)
				{
					Permutation candidate = new Permutation(currentPermutation);
					candidate.Add(new PermutationTerm(permutationVariable.Name, value.Name));
					if (!mExclusionPredicates.IsExcluded(candidate, rejectedPredicates))
						allowedVariable.Values.Add(new PermutationValue(value.Name));
				}

				// If no value is allowed, the branch stays childless so the caller can prune it.
				if (allowedVariable.Values.Count == 0)
					return;

				currentBranch.SubBranchVarName = allowedVariable.Name;
				foreach (PermutationValue allowedValue in allowedVariable.Values)
					currentBranch.SubBranches.Add(new PermutationBranch(allowedValue.Name));
				return;
			}

			List<PermutationBranch> emptyBranches = new List<PermutationBranch>();
			foreach (PermutationBranch subBranch in currentBranch.SubBranches)
			{
				Permutation subPermutation = new Permutation(currentPermutation);
				subPermutation.Add(new PermutationTerm(currentBranch.SubBranchVarName, subBranch.Value));
				mRecursiveAddBranches(subBranch, levelToCreate, currentLevel + 1, permutationVariable, subPermutation, rejectedPredicates);
				if (subBranch.SubBranches.Count == 0)
					emptyBranches.Add(subBranch);
			}
			foreach (PermutationBranch emptyBranch in emptyBranches)
				currentBranch.SubBranches.Remove(emptyBranch);

			if (currentBranch.SubBranches.Count == 0)
				currentBranch.SubBranchVarName = string.Empty;
		}

		/// <summary>
		/// Indentation grows by two steps per level. At indentLevel 1 the variable name gets 4
		/// spaces and its values get 8, and a value's own variable name then gets 12.
		/// </summary>
		private string mRecursiveToString(PermutationBranch branch, int indentLevel)
		{
			char indentChar = ' ';
			int indentSize = 4;
			string text = string.Empty;
			text = text + new string(indentChar, indentLevel * indentSize) + branch.SubBranchVarName + "\r\n";
			foreach (PermutationBranch subBranch in branch.SubBranches)
			{
				text = text + new string(indentChar, (indentLevel + 1) * indentSize) + subBranch.Value + "\r\n";
				if (!string.IsNullOrEmpty(subBranch.SubBranchVarName))
					text += mRecursiveToString(subBranch, indentLevel + 2);
			}
			return text;
		}

		/// <summary>
		/// Lists only sub-branches that have not all run. A value line and its entry in
		/// settingsRequiredForCompletion are added just when that sub-branch has no Passed result.
		/// Nested variables are still visited for a sub-branch that has a result but unfinished
		/// descendants.
		/// </summary>
		private string mRecursiveGetRemainingPermutationsMap(PermutationVariableContainer settingsRequiredForCompletion, PermutationBranch branch, int indentLevel)
		{
			char indentChar = ' ';
			int indentSize = 4;
			string text = string.Empty;
			text = text + new string(indentChar, indentLevel * indentSize) + branch.SubBranchVarName + "\r\n";

			if (!settingsRequiredForCompletion.ContainsVar(branch.SubBranchVarName))
				settingsRequiredForCompletion.Add(new PermutationVariable(branch.SubBranchVarName));

			// Values are checked against this copy, taken before the loop, so values added during
			// the loop are not seen by it.
			PermutationVariable variableInfo = settingsRequiredForCompletion.CopyVarInfo(branch.SubBranchVarName);
			foreach (PermutationBranch subBranch in branch.SubBranches)
			{
				PermutationCompletionStatus status = new PermutationCompletionStatus();
				subBranch.RecursiveGetCompletionStatus(status);
				if (status.AllPermutationsRan)
					continue;

				if (!subBranch.Passed.HasValue)
				{
					text = text + new string(indentChar, (indentLevel + 1) * indentSize) + subBranch.Value + "\r\n";
					if (!variableInfo.ContainsValue(subBranch.Value))
						settingsRequiredForCompletion.Add(branch.SubBranchVarName, subBranch.Value);
				}
				if (!string.IsNullOrEmpty(subBranch.SubBranchVarName))
					text += mRecursiveGetRemainingPermutationsMap(settingsRequiredForCompletion, subBranch, indentLevel + 2);
			}
			return text;
		}

		/// <summary>
		/// Only leaves hold results, so Passed is cleared on leaves alone.
		/// </summary>
		private void mRecursiveResetAllPermutationResults(PermutationBranch permutationBranch)
		{
			if (permutationBranch.IsLeaf())
			{
				permutationBranch.Passed = null;
				return;
			}
			foreach (PermutationBranch subBranch in permutationBranch.SubBranches)
				mRecursiveResetAllPermutationResults(subBranch);
		}

		private void mRecursiveMarkPermutationResult(PermutationBranch permutationBranch, Permutation targetPermutation, Permutation currentPermutation, bool passed, ref bool finished)
		{
			foreach (PermutationBranch subBranch in permutationBranch.SubBranches)
			{
				if (finished)
					return;

				PermutationTerm term = new PermutationTerm(permutationBranch.SubBranchVarName, subBranch.Value);
				// The term is added before the comparison and removed after the recursive call
				// returns, so currentPermutation always holds exactly the path to the current
				// branch.
				currentPermutation.Add(term);
				if (currentPermutation.IsEqualTo(targetPermutation))
				{
					subBranch.Passed = passed;
					finished = true;
					return;
				}
				mRecursiveMarkPermutationResult(subBranch, targetPermutation, currentPermutation, passed, ref finished);
				currentPermutation.Remove(term);
			}
		}

		/// <summary>
		/// At each level only the first child whose term appears in the permutation is followed.
		/// Reaching a leaf returns true, so terms in the permutation for variables not in the tree
		/// do not affect the result.
		/// </summary>
		private bool mRecursiveContainsPermutation(Permutation permutation, PermutationBranch branch)
		{
			if (branch.IsLeaf())
				return true;

			foreach (PermutationBranch subBranch in branch.SubBranches)
			{
				if (permutation.Contains(new PermutationTerm(branch.SubBranchVarName, subBranch.Value)))
					return mRecursiveContainsPermutation(permutation, subBranch);
			}
			return false;
		}

		/// <summary>
		/// Adds every (variable, value) pair found anywhere in the tree, visiting each branch that
		/// has a sub-branch variable.
		/// </summary>
		private static void mRecursiveToVariableContainer(PermutationBranch permutationBranch, PermutationVariableContainer result)
		{
			foreach (PermutationBranch subBranch in permutationBranch.SubBranches)
			{
				result.Add(permutationBranch.SubBranchVarName, subBranch.Value);
				if (!string.IsNullOrEmpty(subBranch.SubBranchVarName))
					mRecursiveToVariableContainer(subBranch, result);
			}
		}
	}
}
