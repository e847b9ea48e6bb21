using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using RalroTra;

namespace TestStepLib.TestPlan
{
	[Serializable]
	public class PermutationVariable
	{
		private string mName;
		private List<PermutationValue> mValues = new List<PermutationValue>();

		private readonly string NL = Environment.NewLine;

		public PermutationVariable()
		{
		}

		public PermutationVariable(string name)
		{
			mName = name;
		}

		public PermutationVariable(PermutationVariable permutationVariable)
		{
			mName = permutationVariable.mName;
			foreach (PermutationValue aValue in permutationVariable.mValues)
			{
				mValues.Add(new PermutationValue(aValue.Name));
			}
		}

		/////////////////////////////////////////////////////////////////////////////////////
		#region PROPERTIES

		/// <summary>
		/// Permutation variable name.
		/// </summary>
		public string Name
		{
			get { return mName; }
			set { mName = value; }
		}

		/// <summary>
		/// Permutation values.
		/// </summary>
		public List<PermutationValue> Values
		{
			get { return mValues; }
			set { mValues = value; }
		}

		/// <summary>
		/// Returns the current permutation term.
		/// </summary>
		public PermutationTerm CurrentPermutationTerm
		{
			get
			{
				foreach (PermutationValue permVal in Values)
					if (permVal.InCurrentPermutation)
						return new PermutationTerm(Name, permVal.Name);
				return new PermutationTerm();
			}
		}
		#endregion //PROPERTIES

		/////////////////////////////////////////////////////////////////////////////////////
		#region PUBLIC FUNCTIONS

		public override string ToString()
		{
			string s = "\t" + mName + NL;

			foreach (PermutationValue permutationValue in mValues)
			{
				s += "\t\t" + permutationValue + NL;
			}

			return s;
		}

		/// <summary>
		/// Return true if permutation value exists in the permutation values list.
		/// </summary>
		/// <param name="valueName">permutation value name</param>
		/// <returns>true if permutation value found</returns>
		public bool ContainsValue(string valueName)
		{
			foreach (PermutationValue value in mValues)
			{
				if (value.Name == valueName)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Called when a trial begins; sets the first permutation value to be in the current permutation.
		/// </summary>
		public void OnStartingTrial()
		{
			foreach (PermutationValue value in mValues)
			{
				mUnselectValue(value);
			}

			mSelectValue(mName, mValues[0]);
		}

		/// <summary>
		/// Called each time a trial is complete; cycles the current permutation value.  If this is the last permutation value, resets the permutation to the first value.
		/// </summary>
		/// <returns>True if all the permutations of the test as described by the permutation variables is complete, false otherwise.</returns>
		public bool NextPermutation()
		{
			bool thisIsTheLastValue = false;
			PermutationValue previousPermValue = null;
			PermutationValue currentPermutationValue = null;
			foreach (PermutationValue value in mValues)
			{
				if (thisIsTheLastValue)
				{
					currentPermutationValue = value;
					break;
				}

				if (value.InCurrentPermutation)
				{
					previousPermValue = value;
					thisIsTheLastValue = true;
				}
			}

			bool permutationsComplete = (previousPermValue != null) && (currentPermutationValue == null);

			// if we got through the list without a current permutation value, or if the value we selected
			// was the last, we rewind to the beginning
			if (currentPermutationValue == null)
				currentPermutationValue = mValues[0];
			foreach (PermutationValue value in mValues)
			{
				if (value.Name == currentPermutationValue.Name)
				{
					mSelectValue(mName, value);
				}
				else
				{
					mUnselectValue(value);
				}
			}

			return permutationsComplete;
		}

		private static void mSelectValue(string varName, PermutationValue permutationValue)
		{
			permutationValue.InCurrentPermutation = true;
			TestStepLib.Config.GetInstance().SetVariable(varName, permutationValue.Name);
		}

		private static void mUnselectValue(PermutationValue permutationValue)
		{
			permutationValue.InCurrentPermutation = false;
		}

		public void SetConfigVars()
		{
			foreach (PermutationValue permutationValue in mValues)
			{
				Config.GetInstance().SetVariable(permutationValue.Name, permutationValue.InCurrentPermutation ? "1.0" : "0.0");
			}
		}
		#endregion //PUBLIC FUNCTIONS
	}
}
