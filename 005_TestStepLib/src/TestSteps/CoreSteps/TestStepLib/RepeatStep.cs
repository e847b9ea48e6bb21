using System.Xml.Serialization;
using System.Collections;
using RalroTra;

namespace TestStepLib.Steps
{	
	/// <summary>
	/// This class implements a repeat N step. 
	/// </summary>
	public class RepeatStep : TestStepContainer
	{
        public string RepCount = "1";
		private int Count;

		public RepeatStep()
		{
		}

        /// <summary>
        /// Return all the steps contained within this step recursively.

        /// Note: This function needs to return all steps contained within this step. It must
        /// be maintained as new steps are added. The purpose is to determine the total number of
        /// steps in the test so that it can report percent complete.
        /// </summary>
        public override ArrayList AllSteps
        {
            get
            {
                return Steps;
            }
        }   // end of property.

        public override void ComputeSubsteps()
        {
            base.ComputeSubsteps();            
        }

// Misc functions
        public override void ResetStep()
        {
            // Reset is called when the group step reaches its last step. Do a real reset of vars here.
            base.ResetStep();

            // If nesting step, need to reset the loop counter.
            Count = 0;
        }

        /// <summary>
        /// This function will not reset all child steps, because it is for repeat step
        /// that has not fully finished all of its counts..
        /// </summary>
        public void PartiallyResetStep()
        {
            base.ResetStep();
        }

        public override void MarkLastStep(ref bool LastStep)
        {
            Count++;
            int max = (int)(float.Parse(Eval.SubstituteVars(RepCount)));
            double percentComplete = Count * 1.0 / max;
            if (percentComplete > PercentComplete + 0.1)
            {
                PercentComplete = percentComplete;
            }
            if (Count >= max)
            {
                // If this is the last pass, the count will be incremented to the total
                // number of repetitions and no further work needs to be done.
                base.MarkLastStep(ref LastStep);
                return;
            }
            LastStep = false;
            Complete = false;
            PartiallyResetStep();            
        }

        public override void HandleBreakOrContinueStep()
        {
            Eval.SetVar("Reserved_BreakStepFlag", 0);
            Eval.SetVar("Reserved_ContinueStepFlag", 0);
        }
    }	// end of class.
}	// end of namespace.
