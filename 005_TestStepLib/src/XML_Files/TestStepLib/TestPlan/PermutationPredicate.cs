using System;
using System.Xml;
using System.Xml.Serialization;

namespace TestStepLib.TestPlan
{
	/// <summary>
	/// PermutationPredicate represents a boolean operation. It contains
	/// an array of PermutationTerms and a string operator that can be
	/// used to combine the terms together.
	/// 
	/// The list of allowed PermutationTerms is shown in the Term
	/// attribute below.  Only the first one (currently "AND") is
	/// supported.
	/// </summary>
	public class PermutationPredicate
	{
		public PermutationPredicate()
		{
		}

		private string mOperator = string.Empty;
        [XmlAttribute("operator")]
		public string Operator
		{
			get { return mOperator; }
			set { mOperator = value; }
		}
		
        private PermutationTerm[] mTerms = new PermutationTerm[] { };
        [XmlArray("Terms"), XmlArrayItem("PermutationTerm")]
		public PermutationTerm[] Terms
		{
			get { return mTerms; }
			set
			{
				if (value.Length < 1)
					throw new ArgumentException("Every PermutationPredicate requires at "
						+ "least 1 PermutationTerm.");
	
				// we don't know all the types of operators at this point in time, so if
				// it is and'ed together, you need at least two.
				if (Operator.ToLower() == "and" && value.Length < 2)
					throw new ArgumentException("Every PermutationPredicate of type 'AND' "
						+ "requires at least 2 PermutationTerms (only 1 provided).");

				mTerms = value;
			}
		}


		/// <summary>
		/// ToString converts the PermutationPredicate into a human readable string.
		/// </summary>
		/// <returns>Human readable string for the current PermutationPredicate object</returns>
		public override string ToString()
		{
			string ret = string.Empty;

			string joiner = " " + Operator + " ";
			foreach(PermutationTerm term in Terms)
			{
				ret += term + joiner;
			}

			// this takes off one extra joiner at the end, so take it off
			int lastJoiner = ret.LastIndexOf(joiner);
			if (lastJoiner >= 0)
				ret = ret.Substring(0, lastJoiner);

			return ret;
		}


		/// <summary>
		/// Compares two PermutationPredicate objects to determine if they are identitcal.
		/// </summary>
		/// <param name="right">Object to compare against this</param>
		/// <returns>True is the objects are identical; false otherwise.</returns>
		public override bool Equals(object right)
		{
			if (right == null)
				return false;

			// these are the same object, it doesn't matter what the contents hold
			if (object.ReferenceEquals(this, right))
				return true;

			// make sure both objects are the same type
			if (GetType() != right.GetType())
				return false;

			return mCompareMembers(this, right as PermutationPredicate);
		}

		public override int GetHashCode()
		{
			string s = string.Empty;

			foreach (PermutationTerm term in Terms)
			{
				s += term;
			}
			
			return (Operator + s).GetHashCode();
		}


		private static bool mCompareMembers(PermutationPredicate left, PermutationPredicate right)
		{
			if (left.Operator.ToLower() != right.Operator.ToLower())
				return false;

			if (left.Terms.Length != right.Terms.Length)
				return false;

			for (int i = 0; i < left.Terms.Length; i++)
			{
				if (left.Terms[i] != right.Terms[i])
					return false;
			}
			
			return true;
		}
	}
}
