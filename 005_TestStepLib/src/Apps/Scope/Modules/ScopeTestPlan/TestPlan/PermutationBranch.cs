/*
 * Represents a node in a tree of permutation values. Each node holds a value, an optional
 * pass/fail result, and the name of the variable that its sub-branches vary.
 * RecursiveGetCompletionStatus walks the tree depth-first and updates one shared
 * PermutationCompletionStatus, setting its flags from the result on each leaf.
 */
using System.Collections.Generic;

namespace TestStepLib.TestPlan
{
    public class PermutationBranch
    {
        #region Fields

        string mValue = string.Empty;
        /// <summary>
        /// Null means the permutation ending at this node has not produced a result yet.
        /// </summary>
        bool? mPassed;
        string mSubBranchVarName;
        List<PermutationBranch> mSubBranches = new List<PermutationBranch>();

        #endregion

        #region Properties

        public string Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public bool? Passed
        {
            get { return mPassed; }
            set { mPassed = value; }
        }

        public string SubBranchVarName
        {
            get { return mSubBranchVarName; }
            set { mSubBranchVarName = value; }
        }

        public List<PermutationBranch> SubBranches
        {
            get { return mSubBranches; }
            set { mSubBranches = value; }
        }

        #endregion

        #region Methods

        public PermutationBranch()
        {
        }

        public PermutationBranch(string value)
        {
            mValue = value;
        }

        /// <summary>
        /// A node is a leaf when it has a value and no sub-branch variable. For example, Value="5"
        /// with SubBranchVarName=null is a leaf. A node with an empty value is never a leaf, even
        /// if it has no children.
        /// </summary>
        public bool IsLeaf()
        {
            return ((!string.IsNullOrEmpty(mValue)) && string.IsNullOrEmpty(mSubBranchVarName));
        }

        /// <summary>
        /// Only moves the flags one way: the Any flags are set to true, and AllPermutationsRan only
        /// to false. The caller must start from suitable values. A non-leaf with no sub-branches
        /// leaves the status unchanged.
        /// </summary>
        public void RecursiveGetCompletionStatus(PermutationCompletionStatus completionStatus)
        {
            if (IsLeaf())
            {
                if (mPassed.HasValue)
                {
                    completionStatus.AnyPermutationRan = true;
                    if (mPassed.Value)
                    {
                        completionStatus.AnyPermutationPassed = true;
                    }
                    else
                    {
                        completionStatus.AnyPermutationFailed = true;
                    }
                    return;
                }
                // A leaf without a result means at least one permutation has not run yet.
                completionStatus.AllPermutationsRan = false;
                return;
            }
            foreach (PermutationBranch branch in mSubBranches)
            {
                branch.RecursiveGetCompletionStatus(completionStatus);
            }
        }

        #endregion
    }
}
