/*
 * Steps through an ArrayList of TestStep objects one substep at a time, keeping the current step
 * index in mCurrentStepIndex. GetNextSubstep asks the current step for its next substep and moves
 * to the following step once the current one reports Complete. Control flow between nested lists
 * goes through the shared Evaluator variables Reserved_ReturnStepFlag, Reserved_BreakStepFlag and
 * Reserved_ContinueStepFlag. Reset should run before a new pass, since it rewinds the index and
 * resets every step.
 */
using System;
using System.Collections;
using TestStepLib.Steps;

namespace TestStepLib
{
    public class StepList
    {
        private ArrayList mSteps;

        public ArrayList Steps
        {
            get { return mSteps; }
            set { mSteps = value; }
        }

        private int mCurrentStepIndex = 0;
        /// <summary>
        /// When true, this list consumes a set Reserved_ReturnStepFlag and keeps running; when
        /// false, a set flag ends the list early.
        /// </summary>
        private bool mHoldsEntireTest = false;

        public void Reset()
        {
            mCurrentStepIndex = 0;
            if (mHoldsEntireTest)
                Evaluator.Instance.SetVar("Reserved_ReturnStepFlag", 0);
            if (mSteps != null)
            {
                foreach (TestStep step in mSteps)
                {
                    step.ResetStep();
                }
            }
        }

        /// <summary>
        /// Needs a non-null list and a current index below Count, because unlike GetCurrentStep it
        /// does no empty check.
        /// </summary>
        public TestStep CanRetryCurrentStep()
        {
            TestStep test = (TestStep)mSteps[mCurrentStepIndex];
            return test.CanRetrySubstep();
        }

        public TestStep GetCurrentStep()
        {
            if (mSteps == null || mSteps.Count <= 0)
                return null;
            else
                return (TestStep)mSteps[mCurrentStepIndex];
        }

        public TestStep GetCurrentSubstep()
        {
            if (mSteps == null || mSteps.Count <= 0)
                return null;
            else
            {
                TestStep step = (TestStep)mSteps[mCurrentStepIndex];
                return step.GetCurrentSubstep();
            }
        }

        public TestStep GetLastSubstep()
        {

            // Answers from the final element of the list, whatever the current index is, so the
            // list must be non-empty.
            return ((TestStep)mSteps[mSteps.Count - 1]).GetLastSubstep();
        }

        public TestStep GetNextSubstep(ref bool lastStep)
        {
            // An index at or past Count means every step has already been consumed.
            if (mCurrentStepIndex >= mSteps.Count)
            {
                lastStep = true;
                return null;
            }
            TestStep step = (TestStep)mSteps[mCurrentStepIndex];

            TestStep parentStep = step;
            // A completed step is reset before the index moves on, so it can run again when the
            // list is entered on a later pass.
            if (step.Complete)
            {
                step.ResetStep();
                mCurrentStepIndex++;

                if (mCurrentStepIndex >= mSteps.Count)
                {
                    lastStep = true;
                    return null;
                }
                else
                    parentStep = (TestStep)mSteps[mCurrentStepIndex];
            }

            // Find the next substep
            bool parentLastStep = false;
            TestStep nextSubstep = parentStep.GetNextSubstep(ref parentLastStep);

            // The flag is checked after the parent was asked for a substep, so a return set inside
            // it ends this list unless this list holds the entire test.
            if (Evaluator.Instance.GetVar("Reserved_ReturnStepFlag") == 1)
            {
                if (mHoldsEntireTest)
                {
                    Evaluator.Instance.SetVar("Reserved_ReturnStepFlag", 0);
                }
                else
                {
                    lastStep = true;
                    return null;
                }
            }

            // These flags are set on each call that reads a substep from such a step, not only on
            // the first call.
            if (parentStep is BreakStep)
            {
                Evaluator.Instance.SetVar("Reserved_BreakStepFlag", 1);
            }
            if (parentStep is ContinueStep)
            {
                Evaluator.Instance.SetVar("Reserved_ContinueStepFlag", 1);
            }
            if (parentStep is ReturnStep)
            {
                Evaluator.Instance.SetVar("Reserved_ReturnStepFlag", 1);
            }
            if (nextSubstep == null)
            {
                // Example: with 3 steps and index 2, a null substep plus parentLastStep true sets
                // lastStep before the recursive call finishes the list.
                if (parentLastStep && mCurrentStepIndex == mSteps.Count - 1)
                    lastStep = true;

                return GetNextSubstep(ref lastStep);
            }
            else
                return nextSubstep;
        }

        public StepList()
            : this(null)
        {
        }

        public StepList(ArrayList steps)
            : this(steps, false)
        {
        }

        /// <summary>
        /// steps may be null; GetNextSubstep, GetLastSubstep and CanRetryCurrentStep need the Steps
        /// property set first.
        /// </summary>
        public StepList(ArrayList steps, bool holdsEntireTest)
        {
            mSteps = steps;
            mHoldsEntireTest = holdsEntireTest;
        }
    }
}
