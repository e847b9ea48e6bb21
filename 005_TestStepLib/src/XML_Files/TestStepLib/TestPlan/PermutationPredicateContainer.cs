using System;
using System.Collections;
using System.Collections.Generic;

namespace TestStepLib.TestPlan
{
	/// <summary>
	/// An ordered list of PermutationPredicates, such as a test's TestPlanExclude list.  The order
	/// is the order of precedence: a permutation is excluded by the first predicate that matches it.
	/// </summary>
	public class PermutationPredicateContainer : IEnumerable<PermutationPredicate>
	{
		private readonly List<PermutationPredicate> mPredicates = new List<PermutationPredicate>();

		public PermutationPredicateContainer()
		{
		}

		public PermutationPredicateContainer(PermutationPredicateContainer right)
		{
			if (right != null)
				mPredicates.AddRange(right.mPredicates);
		}

		public PermutationPredicateContainer(IEnumerable<PermutationPredicate> predicates)
		{
			if (predicates == null)
				return;
			foreach (PermutationPredicate predicate in predicates)
				Add(predicate);
		}

		/// <summary>
		/// Number of predicates.
		/// </summary>
		public int Count
		{
			get { return mPredicates.Count; }
		}

		/// <summary>
		/// Appends a predicate unless an equal one is already there.
		/// </summary>
		/// <param name="predicate">predicate to add</param>
		public void Add(PermutationPredicate predicate)
		{
			if (predicate != null && !mPredicates.Contains(predicate))
				mPredicates.Add(predicate);
		}

		public IEnumerator<PermutationPredicate> GetEnumerator()
		{
			return mPredicates.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns true if a predicate of this container matches the permutation, that is, when the
		/// permutation contains every term of the predicate ("AND").  A predicate whose variables are
		/// not all in the permutation yet does not match.  The first matching predicate is added to
		/// rejectedPredicates, which thus collects the predicates that removed permutations.
		/// </summary>
		/// <param name="candidate">permutation to check</param>
		/// <param name="rejectedPredicates">receives the matching predicate; may be null</param>
		public bool IsExcluded(Permutation candidate, PermutationPredicateContainer rejectedPredicates)
		{
			foreach (PermutationPredicate predicate in mPredicates)
			{
				if (mMatches(predicate, candidate))
				{
					if (rejectedPredicates != null)
						rejectedPredicates.Add(predicate);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// One predicate per line.
		/// </summary>
		public override string ToString()
		{
			string s = string.Empty;
			foreach (PermutationPredicate predicate in mPredicates)
				s += predicate + Environment.NewLine;
			return s;
		}

		private static bool mMatches(PermutationPredicate predicate, Permutation candidate)
		{
			if (predicate.Terms.Length == 0)
				return false;

			if (predicate.Terms.Length > 1 && predicate.Operator.ToLower() != "and")
				throw new ArgumentException("TestPlanExclude predicate '" + predicate + "' uses the operator '" +
					predicate.Operator + "'; only 'AND' is supported.");

			foreach (PermutationTerm term in predicate.Terms)
			{
				if (!candidate.Contains(term))
					return false;
			}
			return true;
		}
	}
}
