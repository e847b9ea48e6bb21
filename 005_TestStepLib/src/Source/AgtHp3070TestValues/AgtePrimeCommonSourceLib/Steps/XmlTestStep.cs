using System;
using System.IO;
using System.Collections;
using System.Text.RegularExpressions;
using RalroTra;
using TestStepLib;
using TestStepLib.Objects;
using TestStepLib.TestPlan;

namespace TestStepLib.Steps
{
    /// <summary>
    /// Summary description for XmlTestStep.
    /// </summary>
    public class XmlTestStep : TestStepContainer
    {
        public XmlTestStep()
        {
        }

        public override ArrayList AllSteps
        {
            get
            {
                // this must not return only the child.
                // it must return the child and its children
                // for purposes of the Eval tab.  We are making
                // a dangerous assumption here that the XmlTestStep
                // will only have one child, which happens to be the whole test.
                return Steps;
            }
        }

        public override void ComputeSubsteps()
        {
            if (mActiveStepList == null)
            {
                string xmlDescriptor = Eval.SubstituteVars(this.StepDescriptor);
                Regex descriptorPattern = new Regex(@"^(.*)#(.*)$", RegexOptions.None);
                Match descriptorMatch = descriptorPattern.Match(xmlDescriptor);
                if (!descriptorMatch.Success)
                {
                    throw new Exception("Invalid XML Test Descriptor.  Expected form is xml.file#TestTag: " + xmlDescriptor);
                }
                string xmlFile = null;
                string testTag = null;
                xmlFile = descriptorMatch.Groups[1].Value;
                testTag = descriptorMatch.Groups[2].Value;
                string xmlPath = Utils.GetFile(Settings.GetInstance().ConfigDir, xmlFile);
                // test the file here:
                if ((xmlPath == null) || (xmlPath == "") || (File.Exists(xmlPath) == false))
                {
                    throw new Exception("File does not exist: " + xmlFile);
                }
                Test test = XmlTestCache.Instance.GetTest(testTag, xmlFile);
                if (test == null)
                {
                    throw new Exception("Cannot find TestTag:" + testTag + " in file: " + xmlFile);
                }
                this.StepList = new StepList(test.Steps);
                mActiveStepList = this.StepList;
                this.Steps = this.mActiveStepList.Steps;
                foreach (TestStep step in test.Steps)
                {
                    step.SetObjRefs(this.Evaluator, this.mTest);
                    step.ResetStep();
                }
            }
        }
    }
}
