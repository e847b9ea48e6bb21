using System;
using System.Windows.Forms;
using RalroTra;

namespace TestStepLib.Steps
{
    /// <summary>
    ///		all the parameters for the XMLStep class.
    /// </summary>
    public class XmlStep
        : TestStep
    {
        /// <summary>
        /// If true then the next button is enabled in the test panel when a manual step is executed.
        /// </summary>
        public bool AllowNext
        {
            get { return mAllowNext; }
            set { mAllowNext = value; }
        }
        bool mAllowNext = true;

        /// <summary>
        /// holds all the information that was read in from the xml
        /// file which defines the manual step.
        /// </summary>
        public TestStepLib.StepInfo mStepInfo = null;

        /// <summary>
        /// Create an XmlStep object.
        /// </summary>
        public XmlStep()
        {
        }

        /// <summary>
        /// This is where all the work is done for the XMLStep.  It reads
        /// in the StepSpec xml file and extracts all the information.  Displays the message
        /// to the user, and either waits for the user to confirm the manual step was done or
        /// to check them against the result in a different step.
        /// </summary>
        /// <returns>true if step completed successfully, otherwise false.</returns>
        public override bool ImplementPerformStep()
        {
            if (mStepInfo == null)
            {
                string filename = Utils.GetFile(Settings.GetInstance().ProgramFilesAppDir, StepDescriptor);
                if (filename == null || filename == "" || !System.IO.File.Exists(filename))
                    throw new Exception("File does not exist: " + StepDescriptor);
                mStepInfo = (StepInfo)Utils.GetObjectFromFile(typeof(StepInfo), Settings.GetInstance().ProgramFilesAppDir, StepDescriptor);
            }

            FireStatusChanged(mStepInfo.StepTitle, "Perform the required actions.", mStepInfo.StatusInfo);
            if (mStepInfo.Type == StepInfo.StepType.ManualStep)
            {
                FireNeedUserConfirmation(mAllowNext);
            }
            else if (mStepInfo.Type == StepInfo.StepType.CmdFileScope)
            {
                CmdFileStep cmdFileStep = new CmdFileStep();
                cmdFileStep.SetObjRefs(Eval, mTest);
                cmdFileStep.StepDescriptor = mStepInfo.Filename;
                cmdFileStep.PerformStep();
            }
            else
            {
                throw new Exception("This type of step is not supported yet!");
            }

            return true;
        }

    }
}
