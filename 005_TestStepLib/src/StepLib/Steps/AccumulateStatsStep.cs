/*
 * Keeps running statistics for named evaluator variables. CLEAR resets each variable's _min, _max,
 * _count, _sum and _mean companions. ADD_ENTRY folds the variable's current value into those
 * companions, so CLEAR should run first.
 */
using System.Xml.Serialization;
using TestStepLib;
using RalroTra;

namespace TestStepLib.Steps
{
	public class AccumulateStatsStep : TestStep
	{
		public enum OperationType
		{
			CLEAR,
			ADD_ENTRY
		}

		[XmlArrayItem("Variable", typeof(string))]
		[XmlArray("Variables")]
		public string[] Variables;
		public OperationType Operation;

		public AccumulateStatsStep()
		{
		}

		public override bool ImplementPerformStep()
		{

			bool status = false;
			if (this.Operation == OperationType.CLEAR)
			{
				foreach (string varName in this.Variables)
				{
					Eval.SetVar(varName + "_min", double.MaxValue);
					// double.MinValue is the most negative double, so the first added value
					// replaces it as the max.
					Eval.SetVar(varName + "_max", double.MinValue);
					Eval.SetVar(varName + "_count", 0);
					Eval.SetVar(varName + "_sum", 0);
					Eval.SetVar(varName + "_mean", 0);
				}
				status = true;
			}
			else if (this.Operation == OperationType.ADD_ENTRY)
			{
				foreach (string varName in this.Variables)
				{
					double val = Eval.GetVar(varName);
					if (val > Eval.GetVar(varName + "_max"))
						Eval.SetVar(varName + "_max", val);
					if (val < Eval.GetVar(varName + "_min"))
						Eval.SetVar(varName + "_min", val);
					Eval.SetVar(varName + "_count", Eval.GetVar(varName + "_count") + 1);
					Eval.SetVar(varName + "_sum", Eval.GetVar(varName + "_sum") + val);
					// The mean is recomputed from the stored sum and count; e.g. values 2 then 4
					// give sum 6, count 2, mean 3.
					Eval.SetVar(varName + "_mean", Eval.GetVar(varName + "_sum")
						/ Eval.GetVar(varName + "_count"));

				}
				status = true;
			}

			return status;
		}
	}
}
