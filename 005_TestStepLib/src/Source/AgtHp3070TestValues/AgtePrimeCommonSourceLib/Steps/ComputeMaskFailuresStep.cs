using System;
using System.Windows.Forms;
using RalroTra;
using TestStepLib.Objects;

namespace TestStepLib.Steps
{
	/// <summary>
	/// A test step that gets the number of failures for each mask region and in total.
	/// It stores those values as evaluator variables named after the StepDescriptor of the step.
	/// </summary>
	public class ComputeMaskFailuresStep : TestStep
	{
		public override bool ImplementPerformStep()
		{
			bool bRet = false;

			try
			{
				Sicl io = IOManager.I.GetConnection();

				if (StepDescriptor == null)
				{
					throw new Exception("Cannot have ResultVar == null for ComputeMaskFailures Step");
				}

				// get number of regions
				string strRegionNum = io.Query(":MTES:NREGIONS?");
				int iRegionNum=(int)float.Parse(strRegionNum);
				int iTotalFailures = 0;
				for (int i = 0; i < iRegionNum; i++)
				{
					string strFailures = io.Query(":MTES:COUNT:FAILURES? REGION"+(i+1));
					int iFailures = (int)float.Parse(strFailures);
					iTotalFailures += iFailures;
					Eval.SetVar(StepDescriptor + "_REG" + (i+1)+ "Failures", (double)iFailures);
				}			
				// now store the total.
				Eval.SetVar(StepDescriptor+"TotalFailures", (double)iTotalFailures);

				bRet = true;
			}
			catch(System.Exception ex)
			{
				AppDebug.DoException(ex, "Error Computing Mask Test Failures.");
			}
			return bRet;
		}
	}
}
