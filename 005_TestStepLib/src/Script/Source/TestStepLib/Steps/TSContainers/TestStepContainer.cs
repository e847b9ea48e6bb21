using System;
using System.Xml;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections;

namespace TestStepLib.Steps
{
    /// <summary>
    /// This is a container for one or more test steps.
    /// </summary>
    abstract public class TestStepContainer : TestStep
    {
        private StepList mStepList;
        protected StepList mActiveStepList;

        [XmlArray("Steps")]
        [XmlArrayItem("Step", typeof(TestStep))]
        public ArrayList Steps;
        protected bool mGettingLastSubStep;

        abstract public ArrayList AllSteps { get; }

        protected bool mNeedToReGenerateSubsteps = true;

        protected TestStepContainer(XmlElement xmlImplementation, string alternateNamespace)
            : base(xmlImplementation)
        {
            StepList = new StepList();

            StepList.Steps = new ArrayList();
            XmlNodeList infoNodes = xmlImplementation.ChildNodes;
            foreach (XmlNode node in infoNodes)
            {
                // make sure it's an element node, then cast as an element
                if (!(node is XmlElement)) 
                    continue;

                XmlElement element = node as XmlElement;

                if (element.Name != "Steps")
                    continue;

                XmlNodeList stepOrStepContainerNodes = element.ChildNodes;

                foreach (XmlNode childNode in stepOrStepContainerNodes)
                {
                    // make sure it's an element node, then cast as an element
                    if (!(childNode is XmlElement))
                        continue;

                    XmlElement childElement = childNode as XmlElement;

                    string type = childElement.GetAttribute("xsi:type");
                    TestStep ts = MakeStepFromXml(type, childElement, alternateNamespace);
                    StepList.Steps.Add(ts);
                }
            }
        }

        public TestStepContainer() { }

        /// <summary>
        /// The namespace is set by the test plan upon instantiation
        /// </summary>
        [XmlIgnore]
        public override String Namespace
        {
            get
            {
                return mNamespace;
            }
            set
            {
                base.Namespace = value;
                foreach (TestStep s in AllSteps)
                {
                    s.Namespace = value;
                }
            }
        }

        /// <summary>
        /// Returns the last substep that wwould be returned.
        /// </summary>
        public sealed override TestStep GetLastSubstep() {
            TestStep lastStep = null;
            mGettingLastSubStep = true;
            StepList prevActiveStepList = mActiveStepList;
            ComputeSubsteps();
            if (!ReferenceEquals(mActiveStepList, prevActiveStepList)) //if this is the first substep
            {
                foreach (TestStep s in AllSteps)
                {
                    s.SetObjRefs(Evaluator, Test);
                }
            }
            SetObjRefs(Evaluator, Test);

            if (mActiveStepList == null) {
                lastStep = this;
            } else {
                TestStep ts = mActiveStepList.GetLastSubstep();
                lastStep = ts;
            }

            mGettingLastSubStep = true;
            return lastStep;
        }


        public sealed override void SetObjRefs(Evaluator e, Test t)
        {
            base.SetObjRefs(e, t);
            foreach (TestStep s in AllSteps)
            {
                s.SetObjRefs(e, t);
            }
        }


        public TestStepContainer(ArrayList steps) {
            mStepList = new StepList(steps);
        }

        public StepList StepList
        {
            get { return mStepList; }
            set { mStepList = value; }
        }
        public virtual void ComputeSubsteps()
        {
            mActiveStepList = mStepList;
        }

        public override TestStep GetCurrentSubstep()
        {
            if (mActiveStepList == null)
                return null;

            return mActiveStepList.GetCurrentSubstep();
        }

        /// <summary>
        /// Returns the current substep, or null if the substep cannot be retried.
        /// </summary>
        public override TestStep CanRetrySubstep()
        {
            TestStep s = mActiveStepList.GetCurrentStep().CanRetrySubstep();

            //if there's no substep to retry, but we can retry, return this
            if (s == null)
            {
                return AllowRetry ? this : null;
            }

            return s;
        }

        /// <summary>
        /// GetNextSubstep MUST set the variable LastStep to true when it is evaluating the last subskstep 
        /// it detects and reports; otherwise the next call will not attempt to recompute 
        /// the list of substeps.
        /// </summary>
        public sealed override TestStep GetNextSubstep(ref bool isLastStep)
        {
            //
            // Because substeps may not be generated until the actual steps have begun to execute, the 
            // list of substeps for a container step can change as the test proceeds. This can also happen if the
            // user manpulates the list of test steps outside of GetNextSubstep(). In order to ensure that we 
            // get the current list of substeps for our step, we call ComputeSubsteps() at this point.
            // Since performance is a consideration, we only compute the list of substeps whenever we are 
            // at the start of executing the container. We figure we know we're starting when we return true for LastStep.
            //
            if (mNeedToReGenerateSubsteps)
            {
                StepList old = mActiveStepList;
                ComputeSubsteps();
                //if the active step list is new now, then this is the first substep, so we need to set object refs
                if (!ReferenceEquals(mActiveStepList, old))
                {
                    foreach (TestStep s in AllSteps)
                    {
                        s.SetObjRefs(Evaluator, Test);
                    }
                }
            }
            SetObjRefs(Evaluator, Test);

            if (mActiveStepList == null)
            {
                isLastStep = true;
                Complete = true;
                return null;
            }

            TestStep s2 = mActiveStepList.GetNextSubstep(ref isLastStep);

            if (Eval.GetVar("Reserved_BreakStepFlag") == 1.0)
            {
                //This is a break step
                isLastStep = true;
                Complete = true;
                HandleBreakOrContinueStep();
                return null;
            }
            if (Eval.GetVar("Reserved_ContinueStepFlag") == 1.0)
            {
                //This is a continue step
                MarkLastStep(ref isLastStep);
                HandleBreakOrContinueStep();
                if (isLastStep)
                    return null;
                s2 = GetNextSubstep(ref isLastStep);
            }
            if (Eval.GetVar("Reserved_ReturnStepFlag") == 1.0)
            {
                isLastStep = true;
                Complete = true;
                HandleReturnStep();
                return null;
            }

            if (s2 == null)
            {
                MarkLastStep(ref isLastStep);
                s2 = isLastStep ? null : GetNextSubstep(ref isLastStep);
            }
            return s2;
        }

        public virtual void HandleBreakOrContinueStep()
        {
        }
        public virtual void HandleReturnStep()
        {
        }
        public virtual void MarkLastStep(ref bool LastStep)
        {
            LastStep = true;
            Complete = true; //mark containers complete only if last step has been reached
        }
        public override void ResetStep()
        {
            mNeedToReGenerateSubsteps = true;
            if (mStepList == null)
                mStepList = new StepList(Steps);

            if (mStepList != null)
                mStepList.Reset();

            if ((mActiveStepList != null) && (!ReferenceEquals(mActiveStepList, mStepList)))
            {
                // If mStepList was null for some reason, then we set it to Steps. Therefore
                // these two variables may be the same object, in which case there is no
                // need to call reset twice. It leaves the variables in a screwed up state...
                mActiveStepList.Reset();
            }

            base.ResetStep();
        }

        public sealed override bool ImplementPerformStep()
        {
            // shouldn't be called, should never be hit
            throw new Exception("cannot call performstep on an aggregate");
        }

        public sealed override StepInfo GetInfo()
        {
            // shouldn't be called, should never be hit
            throw new Exception("cannot call GetInfo on an aggregate");
        }

        public sealed override void Report()
        {
            // shouldn't be called, should never be hit
            throw new Exception("cannot call Report on an aggregate");
        }

        public sealed override bool ImplementShouldPerformStep()
        {
            // shouldn't be called, should never be hit
            throw new Exception("cannot call ShouldPerformStep on an aggregate");
        }
    }
}
