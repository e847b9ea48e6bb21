using System.Xml.Serialization;
using System.Xml;
using System.Collections;
using RalroTra;

namespace TestStepLib.Steps
{	
	/// <summary>
	/// This class implements a while step. 
	/// </summary>
	public class WhileStep : TestStepContainer
	{
        public string Condition;

        public override ArrayList AllSteps
        {
            get
            {
                // Note: This function needs to return all steps contained within this step. It must
                // be maintained as new steps are added. The purpose is to determine the total number of
                // steps in the test so that it can report percent complete.
                
                ArrayList rc = new ArrayList();
                if (Steps != null)
                {
                    rc.AddRange(Steps);
                }
                return rc;
            }
        }   // end of property.

        public WhileStep()
        {
        }
		
		public WhileStep(XmlElement xmlImplementation, string alternateNamespace) : base(xmlImplementation, alternateNamespace)
		{
            XmlNodeList children = xmlImplementation.ChildNodes;

            foreach (XmlNode node in children)
            {
                XmlElement element;

                if (node is XmlElement)
                {
                    element = node as XmlElement;

                    if (element.Name == "Condition")
                    {
                        Condition = element.InnerText;
                    }
                }
            }   // end of loop.
        }

        public override void MarkLastStep(ref bool lastStep)
        {            
            bool keepGoing = Eval.Evaluate(Condition) == 1;

            if (keepGoing)
            {
                lastStep = false;
                // If keepGoing is set, then need to restart all child steps again here.
                this.Complete = false;
                base.ResetStep();
                return;
            }
            // Did not reset, so do base class behavior.
            base.MarkLastStep(ref lastStep);
        }

        public override void ComputeSubsteps()
        {
            mNeedToReGenerateSubsteps = false;
            // On steps that need this, must evaluate substeps only right before execution of this step.
            // On a while statement this needs to be evaluated over and over to be correct.
            bool ableToEvaluate = Eval.Evaluate(Condition) == 1;
            if (ableToEvaluate)
            {
                mActiveStepList = StepList;
            }
            else
            {
                mActiveStepList = null;
            }
        }
        // Breaks and continues are handled differently by each kind of step.
        public override void HandleBreakOrContinueStep()
        {
            // This will have been handled at the container.
            Eval.SetVar("Reserved_BreakStepFlag", 0);
            Eval.SetVar("Reserved_ContinueStepFlag", 0);
            return;
        }
	}   // end of class.
}   // end of namespace.
