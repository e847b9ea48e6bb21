using System;

namespace TestStepLib.TestPlan
{
	/// <summary>
	/// One value that a permutation variable can take; it is also the name of the Config
	/// variable that is "1.0" while this value is the variable's current one.
	/// </summary>
	[Serializable]
	public class PermutationValue
	{
		private string mName;
		private bool mInCurrentPermutation;

		public PermutationValue(string name)
		{
			mName = name;
		}

		/// <summary>
		/// Permutation value name.
		/// </summary>
		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		/// <summary>
		/// True while this value is the selected value of its variable in the current permutation.
		/// </summary>
		public bool InCurrentPermutation
		{
			get { return mInCurrentPermutation; }
			set { mInCurrentPermutation = value; }
		}

		public override string ToString()
		{
			return mName;
		}
	}
}
