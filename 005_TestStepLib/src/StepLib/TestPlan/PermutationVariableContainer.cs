using System;
using System.Collections;
using System.Collections.Generic;

namespace TestStepLib.TestPlan
{
	/// <summary>
	/// An ordered set of permutation variables, each with its values.  It also steps through
	/// every permutation of those values like an odometer (the last variable changes fastest),
	/// setting the Config variables of each permutation as it becomes the current one.
	/// </summary>
	[Serializable]
	public class PermutationVariableContainer : IEnumerable<PermutationVariable>
	{
		private enum IterationState
		{
			BeforeFirst,
			InProgress,
			Finished
		}

		private readonly List<PermutationVariable> mVariables = new List<PermutationVariable>();
		private IterationState mState = IterationState.BeforeFirst;
		private Dictionary<string, string> mConfigBeforeTrial;

		/////////////////////////////////////////////////////////////////////////////////////
		#region PROPERTIES

		/// <summary>
		/// Number of variables.
		/// </summary>
		public int Count
		{
			get { return mVariables.Count; }
		}

		#endregion //PROPERTIES

		/////////////////////////////////////////////////////////////////////////////////////
		#region PUBLIC FUNCTIONS

		public IEnumerator<PermutationVariable> GetEnumerator()
		{
			return mVariables.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Removes every variable and forgets the permutation in progress.
		/// </summary>
		public void Clear()
		{
			mVariables.Clear();
			mState = IterationState.BeforeFirst;
			mConfigBeforeTrial = null;
		}

		/// <summary>
		/// Adds a variable; when one of that name exists already, its missing values are added to it.
		/// </summary>
		/// <param name="permutationVariable">variable to add</param>
		public void Add(PermutationVariable permutationVariable)
		{
			PermutationVariable existing = mFindVar(permutationVariable.Name);
			if (existing == null)
			{
				mVariables.Add(new PermutationVariable(permutationVariable));
				return;
			}

			foreach (PermutationValue value in permutationVariable.Values)
			{
				if (!existing.ContainsValue(value.Name))
					existing.Values.Add(new PermutationValue(value.Name));
			}
		}

		/// <summary>
		/// Adds a value to a variable, adding the variable first when it is not there yet.  Duplicates are ignored.
		/// </summary>
		/// <param name="variableName">permutation variable name (a Config variable)</param>
		/// <param name="valueName">permutation value name</param>
		public void Add(string variableName, string valueName)
		{
			PermutationVariable variable = mFindVar(variableName);
			if (variable == null)
			{
				variable = new PermutationVariable(variableName);
				mVariables.Add(variable);
			}

			if (!variable.ContainsValue(valueName))
				variable.Values.Add(new PermutationValue(valueName));
		}

		/// <summary>
		/// Return true if a variable of that name exists.
		/// </summary>
		/// <param name="variableName">permutation variable name</param>
		public bool ContainsVar(string variableName)
		{
			return mFindVar(variableName) != null;
		}

		/// <summary>
		/// Returns a copy of the named variable and its values; a variable without values when there is no such variable.
		/// </summary>
		/// <param name="variableName">permutation variable name</param>
		public PermutationVariable CopyVarInfo(string variableName)
		{
			PermutationVariable variable = mFindVar(variableName);
			return variable == null ? new PermutationVariable(variableName) : new PermutationVariable(variable);
		}

		/// <summary>
		/// Called when a trial begins: remembers the Config variables that the permutations will change
		/// (they are put back when the last permutation is done) and selects the first value of every variable.
		/// </summary>
		public void OnStartingTrial()
		{
			mConfigBeforeTrial = new Dictionary<string, string>();
			foreach (PermutationVariable variable in mVariables)
			{
				mRememberConfigVar(variable.Name);
				foreach (PermutationValue value in variable.Values)
					mRememberConfigVar(value.Name);
			}

			mSelectFirstPermutation();
			mState = IterationState.BeforeFirst;
		}

		/// <summary>
		/// Makes the next permutation the current one and sets its Config variables: for each variable,
		/// the variable holds the selected value's name, and each value's own variable is "1.0" or "0.0".
		/// The first call after OnStartingTrial gives the first permutation.
		/// </summary>
		/// <returns>True if there is a current permutation; false when all of them are done
		/// (the Config variables are then back as they were at OnStartingTrial).</returns>
		public bool NextPermutation()
		{
			List<PermutationVariable> variables = mVariablesWithValues();
			if (variables.Count == 0)
			{
				mState = IterationState.Finished;
				return false;
			}

			switch (mState)
			{
				case IterationState.BeforeFirst:
					if (mConfigBeforeTrial == null)
						mSelectFirstPermutation();
					mState = IterationState.InProgress;
					mSetConfigVars(variables);
					return true;

				case IterationState.InProgress:
					// Odometer: advance the last variable; when it wraps around, carry to the one before it.
					for (int i = variables.Count - 1; i >= 0; i--)
					{
						bool wrapped = variables[i].NextPermutation();
						if (!wrapped)
						{
							mSetConfigVars(variables);
							return true;
						}
					}
					mState = IterationState.Finished;
					mRestoreConfigVars();
					return false;

				default:
					return false;
			}
		}

		/// <summary>
		/// The selected value of every variable.
		/// </summary>
		public Permutation GetCurrentPermutation()
		{
			Permutation permutation = new Permutation();
			foreach (PermutationVariable variable in mVariables)
			{
				foreach (PermutationValue value in variable.Values)
				{
					if (value.InCurrentPermutation)
					{
						permutation.Add(new PermutationTerm(variable.Name, value.Name));
						break;
					}
				}
			}
			return permutation;
		}

		public override string ToString()
		{
			string s = string.Empty;
			foreach (PermutationVariable variable in mVariables)
				s += variable.ToString();
			return s;
		}

		#endregion //PUBLIC FUNCTIONS

		private PermutationVariable mFindVar(string variableName)
		{
			foreach (PermutationVariable variable in mVariables)
			{
				if (variable.Name == variableName)
					return variable;
			}
			return null;
		}

		private List<PermutationVariable> mVariablesWithValues()
		{
			List<PermutationVariable> variables = new List<PermutationVariable>();
			foreach (PermutationVariable variable in mVariables)
			{
				if (variable.Values.Count > 0)
					variables.Add(variable);
			}
			return variables;
		}

		private void mSelectFirstPermutation()
		{
			foreach (PermutationVariable variable in mVariablesWithValues())
				variable.OnStartingTrial();
		}

		private static void mSetConfigVars(List<PermutationVariable> variables)
		{
			foreach (PermutationVariable variable in variables)
			{
				Config.GetInstance().SetVariable(variable.Name, variable.CurrentPermutationTerm.Value);
				variable.SetConfigVars();
			}
		}

		private void mRememberConfigVar(string name)
		{
			if (!string.IsNullOrEmpty(name) && !mConfigBeforeTrial.ContainsKey(name))
				mConfigBeforeTrial.Add(name, Config.GetInstance().GetVariable(name));
		}

		private void mRestoreConfigVars()
		{
			if (mConfigBeforeTrial == null)
				return;
			foreach (KeyValuePair<string, string> saved in mConfigBeforeTrial)
				Config.GetInstance().SetVariable(saved.Key, saved.Value);
			mConfigBeforeTrial = null;
		}
	}
}
