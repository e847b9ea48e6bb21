/*
 * Represents one permutation as an ordered list of PermutationTerm objects. Equality and
 * containment compare terms by their Variable and Value, not by reference, and they ignore order.
 * The copy constructor copies each term, so later changes to one permutation's list do not alter
 * the source's list.
 */
using System;
using System.Collections.Generic;

namespace TestStepLib.TestPlan
{
    #region Permutation Class

    ///
    /// This class represents a complete permutation.  It's a list of PermutationTerms.
    ///
    [Serializable]
    public class Permutation
    {
        readonly string NL = Environment.NewLine;
        readonly List<PermutationTerm> Terms = new List<PermutationTerm>();

        public Permutation()
        {
        }

        public Permutation(Permutation right)
        {
            // Each term is cloned through PermutationTerm's copy constructor rather than shared.
            foreach (PermutationTerm term in right.Terms)
            {
                Terms.Add(new PermutationTerm(term));
            }
        }

        public override string ToString()
        {
            string retString = string.Empty;
            foreach (PermutationTerm term in Terms)
            {
                // For terms A and B, this builds "A + B + ", and the trims reduce it to "A + B".
                // No terms gives an empty string.
                retString += term + " + ";
            }
            return retString.TrimEnd(' ').TrimEnd('+').TrimEnd(' ');
        }

        public void Add(PermutationTerm permutationTerm)
        {
            Terms.Add(permutationTerm);
        }

        public void Remove(PermutationTerm permutationTerm)
        {
            // List.Remove matches by the term's Equals and removes only the first match, unlike
            // Contains, which compares Variable and Value.
            Terms.Remove(permutationTerm);
        }

        /// <summary>
        /// Order is ignored. For example, [x=1, y=2] equals [y=2, x=1]: the counts match and each
        /// term of this permutation is found in target.
        /// </summary>
        public bool IsEqualTo(Permutation target)
        {
            if (Terms.Count != target.Terms.Count)
            {
                return false;
            }
            foreach (PermutationTerm term in Terms)
            {
                if (!target.Contains(term))
                {
                    return false;
                }
            }
            return true;
        }

        public bool Contains(PermutationTerm target)
        {
            foreach (PermutationTerm term in Terms)
            {
                if (term.Variable == target.Variable && term.Value == target.Value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when every term of target appears here, so an empty target always gives true.
        /// </summary>
        public bool Contains(Permutation target)
        {
            foreach (PermutationTerm term in target.Terms)
            {
                if (!Contains(term))
                {
                    return false;
                }
            }
            return true;
        }
    }

    #endregion
}
