/*
 * Implements an if/else test step: the if branch is the container's Steps and the else branch is
 * ElseSteps, both of which can be parsed from XML. ResetStep builds the else StepList, and
 * ComputeSubsteps evaluates Condition through Eval to choose which StepList becomes
 * mActiveStepList. mElseStepList is only assigned in ResetStep, so the else branch is only
 * reachable after ResetStep has run. The Forward methods re-raise substep events as this step's
 * own events.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using RalroTra;
using TestStepLib;

namespace TestStepLib.Steps
{
	public class ConditionalStep : TestStepContainer
	{
		/// <summary>
		/// Initializes a new instance of the ConditionalStep class.
		/// </summary>
		/// 
		public ConditionalStep() : base()
		{
		}

		/// <summary>
		/// Among the child elements, this constructor reads only Condition and ElseSteps and skips
		/// non-element nodes; ElseSteps is replaced with a new empty list before parsing.
		/// </summary>
		public ConditionalStep(XmlElement xmlImplementation, string alternateNamespace)
            : base(xmlImplementation, alternateNamespace)
		{
			// May need to set up local state for the subclass...
			ElseSteps = new ArrayList();
			XmlNodeList children = xmlImplementation.ChildNodes;

			// Parse child nodes. The only required child node is the condition
			foreach (XmlNode node in children)
			{
				if (node is XmlElement)
				{
					XmlElement childElement = node as XmlElement;
					// Set the condition string
					if(childElement.Name == "Condition")
						Condition = childElement.InnerText;
					// Parsing the sub-steps under the <ElseSteps>
					else if(childElement.Name == "ElseSteps")
					{
						XmlNodeList stepsNodes = childElement.ChildNodes;
						foreach (XmlNode stepNode in stepsNodes)
						{
							if (stepNode is XmlElement)
							{
								XmlElement stepElement = stepNode as XmlElement;
								// Each else step's concrete type comes from its xsi:type
								// attribute, which MakeStepFromXml uses together with
								// alternateNamespace to build the step.
								string stepType = stepElement.GetAttribute("xsi:type");
								
								// 3.20 fix for customsteps
							    TestStep step = TestStep.MakeStepFromXml(stepType,stepElement, alternateNamespace);
								ElseSteps.Add(step);								
							}
						}
					}

				}
			}
		}

        private ArrayList mElseSteps;
        private StepList mElseStepList;
        [XmlArray("ElseSteps"), XmlArrayItem("Step", typeof(TestStep))]
        public ArrayList ElseSteps
        { 
            get 
            {
                return mElseSteps;
            }
            set 
            {
                mElseSteps = value;
            }
        }



        /// <summary>
        /// Returns a fresh list on each call, with the if steps first and then the else steps,
        /// skipping whichever list is null.
        /// </summary>
        public override ArrayList AllSteps
		{
			get 
			{
				ArrayList tmpAll = new ArrayList();

				if (Steps!=null)
					tmpAll.AddRange(Steps);
				if (ElseSteps!=null)
					tmpAll.AddRange(ElseSteps);

				return tmpAll;
			}
		}
		public string Condition;
        public string DefaultVar;
		public override string ToString()
		{
			return "<ConditionalStep (" + Condition + ")>";
		}

		public override void ResetStep()
		{	
			// The else StepList is built once, and only if ElseSteps has entries; later calls just
			// reset the existing one.
			if (mElseStepList == null)	
			{
				if (ElseSteps!=null && ElseSteps.Count>0)
					mElseStepList = new StepList(ElseSteps);
			}
			if (mElseStepList != null)
			{
				mElseStepList.Reset();
			}

			base.ResetStep();
		}

        override public void ComputeSubsteps()
		{
            // Small Hack...
            string dv = DefaultVar;
            // A non-empty DefaultVar is handed to Eval before the condition is evaluated.
            if (dv != null && dv != "")
                Eval.DefaultVar(dv);

            // Evaluate Condition (e.g. %CFG:x% > 1.0 -or- %CFG:y% = "ABC" etc...
            bool conditionMet = true;
            // Cleared on every call, so the flag reflects only this evaluation.
            mNeedToReGenerateSubsteps = false;

            try
            {
                // Only an exact result of 1.0 counts as true; for example, 0.0 or 2.0 selects the
                // else branch.
                conditionMet = Eval.Evaluate(Condition, false) == 1.0;
            }
            catch
            {
				mNeedToReGenerateSubsteps = true;
				// When mGettingLastSubStep is set, the error is swallowed and conditionMet stays
				// true, so the if branch is chosen while the flag marks the substeps for
				// regeneration.
				if(!mGettingLastSubStep)
					throw;
            }

            AppDebug.Trace("ConditionalStep: " + Condition + "\n   " + conditionMet);
            if (conditionMet)
			{
				if (StepList == null)
				{
					AppDebug.Trace("Oops");
					// Builds the if StepList from Steps on demand when nothing has created it yet.
					StepList = new StepList(Steps);
				}
				AppDebug.Trace("Conditional (" + Condition + ") setting activesteps = IfSteps\n   IfSteps = "
							+ (StepList == null ? "null" : StepList.ToString()));
				mActiveStepList = StepList;
			}
			else
			{
				if (ElseSteps!=null && ElseSteps.Count>0)
					mActiveStepList = mElseStepList;
				else
					mActiveStepList = null;
			}
		}

        #region Event Forwarders
		/// <summary>
		/// These handlers re-raise a substep's events through this step's own Fire methods, passing
		/// the original sender along for new results.
		/// </summary>
		public void ForwardNeedConfirmation(object sender, EventArgs e)
		{
            FireNeedUserConfirmation();
		}
		public void ForwardStatusChanged(object sender, TestStep.StatusEventArgs e)
		{
            FireStatusChanged(e.title, e.status, e.instructions);
		}
		public void ForwardNewResult(object sender, TestStep.ReportResultArgs e)
		{
			FireNewResult(sender, e);
		}
        #endregion
	}
}
