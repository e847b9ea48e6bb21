/*
 * Finds the evaluated value furthest from the nominal and stores it in the named evaluator
 * variable. Any parse or evaluation error is reported and the step fails.
 */
using System;
using System.Xml.Serialization;
using TestStepLib;
using RalroTra;

namespace TestStepLib.Steps
{
	public class ComputeWorstCase : TestStep
	{
		public string NominalValue;
		public string VariableName;

		[XmlArrayItem("Value", typeof(string))]
		public string[] Values;

		public override string ToString()
		{
			string ret = "<ComputeWorstCase: Nominal: " + NominalValue + ", VariableName: " + VariableName + ",\nValues:";
			foreach (string val in Values)
				ret = ret + val + ",";
			ret += ">";
			return ret;
		}



		public override bool ImplementPerformStep()
		{
			bool status = new bool();

			status = false;
			try
			{
				string nomValue = this.Evaluator.SubstituteVars(NominalValue);
				string varName = this.Evaluator.SubstituteVars(VariableName);
				string[] vals = (string[])this.Values.Clone();
				// A pick is replaced only by a strictly larger distance, so ties keep the earlier
				// value, and if every value equals the nominal, the nominal is stored. For
				// example, nominal 5 with 4, 7, 3 gives distances 1, 2, 2 and stores 7.
				double worst = 0.0;
				double nom = double.Parse(nomValue);
				double wc_val = nom;
				foreach (string _val in vals)
				{
					string val = this.Evaluator.SubstituteVars(_val);
					double dval = Evaluator.Evaluate(val);
					double diff = Math.Abs(dval - nom);
					if (diff > worst)
					{
						worst = diff;
						wc_val = dval;
					}
				}
				this.Evaluator.SetVar(varName, wc_val);

				status = true;
			}
			catch (Exception e)
			{
				AppDebug.DoException(e, "Error Computing Worst Case for " + this.ToString());

			}


			return status;
		}
	}
}
