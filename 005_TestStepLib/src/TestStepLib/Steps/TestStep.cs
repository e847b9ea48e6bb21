/*
 * The abstract base of every step, and the place where steps are built, run, walked and heard
 * from. MakeStepFromXml picks the step class from CustomTypes.TypeArray and builds it through a
 * constructor or a cached XmlSerializer. SetObjRefs then gives the step its Evaluator and Test.
 * PerformStep runs it, and container code walks steps through GetNextSubstep, Complete and
 * ResetStep. The TranslateParam overloads read parameters through Eval, and the Fire and Report
 * methods pass status, results and images on to the owning Test. Static state shared by all steps
 * is the current step and the serializer cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using TestStepLib.Objects;

namespace TestStepLib.Steps
{
    /// <summary>
    /// The base of every test step. A test's XML lists its steps; XmlSerializer builds them from
    /// their public fields. A step runs through PerformStep, which calls ImplementPerformStep.
    /// </summary>
    public abstract class TestStep : IStepReportable
    {
        #region Event arguments and delegates

        /// <summary>
        /// Carries one result to Test.New_Result. Results built by ReportFieldValue and
        /// ReportImageFile always have result set to true.
        /// </summary>
        public class ReportResultArgs : EventArgs
        {
            public Test test;
            public ComplianceStep compliancestep;
            public bool result;

            public ReportResultArgs(Test t, ComplianceStep cs, bool result)
            {
                this.test = t;
                this.compliancestep = cs;
                this.result = result;
            }
        }

        /// <summary>
        /// Passed unchanged by FireNewScopeImage to Test.ForwardReportNewImage.
        /// </summary>
        public class ReportImageArgs : EventArgs
        {
            public Test test;
            public ComplianceStep compliancestep;
            public int imageId;
            public bool circleRedPoints;

            public ReportImageArgs(Test t, ComplianceStep cs, int imageId, bool circleRedPoints)
            {
                this.test = t;
                this.compliancestep = cs;
                this.imageId = imageId;
                this.circleRedPoints = circleRedPoints;
            }
        }

        public class StatusEventArgs : EventArgs
        {
            public TestStep step;
            public string title;
            public string status;
            public string instructions;
            public bool crunching;

            public StatusEventArgs(TestStep step, string title, string status, string instructions, bool crunching)
            {
                this.step = step;
                this.title = title;
                this.status = status;
                this.instructions = instructions;
                this.crunching = crunching;
            }
        }

        public class CancelTestEventArgs : EventArgs
        {
            public bool ContinueNextTest;

            public CancelTestEventArgs(bool continueNextTest)
            {
                ContinueNextTest = continueNextTest;
            }
        }

        public class VerifyConnectionEventArgs : EventArgs
        {
            public string Message;

            public VerifyConnectionEventArgs(string message)
            {
                Message = message;
            }
        }

        public class GetWizardFormArgs : EventArgs
        {
            public Form WizardForm;
        }

        public class GetExistingResultEventArgs : EventArgs
        {
            public ReportedTest Result;
        }

        public delegate void StatusHandler(object sender, StatusEventArgs e);
        public delegate void CancelTestHandler(object sender, CancelTestEventArgs e);
        public delegate void ReportImageHandler(object sender, ReportImageArgs e);
        public delegate void ReportResultHandler(object sender, ReportResultArgs e);
        public delegate void VerifyConnectionHandler(object sender, VerifyConnectionEventArgs e);
        public delegate void GetWizardFormHandler(object sender, GetWizardFormArgs e);
        public delegate void GetExistingResultHandler(object sender, GetExistingResultEventArgs e);

        #endregion

        /// <summary>
        /// Shared by every step. PerformStep sets it before any check and never clears it, so after
        /// a step ends or throws it still names that step.
        /// </summary>
        private static TestStep sCurrentStep;
        /// <summary>
        /// Keyed by the step type's assembly-qualified name plus the XML root element name, so one
        /// type read under two element names gets two serializers. Access is guarded by locking the
        /// dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, XmlSerializer> sSerializers = new Dictionary<string, XmlSerializer>();
        private string mStepDescriptor;
        private Evaluator mEvaluator;
        private bool mComplete;
        private double mPercentComplete;
        /// <summary>
        /// Zero means PercentComplete is not rounded. PerformStep sets it back to zero on every
        /// run.
        /// </summary>
        private double mProgressGranularity;
        protected Test mTest;
        /// <summary>
        /// Subclasses fill this in, and GetInfo copies it into the StepInfo it returns.
        /// </summary>
        protected string mStatusInfo = string.Empty;
        protected string mNamespace;

        /// <summary>Whether the step may be tried again when it fails.</summary>
        public bool AllowRetry;

        public TestStep()
        {
        }

        /// <summary>Builds the step from its XML: the StepDescriptor child element.</summary>
        public TestStep(XmlElement xmlImplementation)
        {
            // With no XML, or no StepDescriptor child, the descriptor stays null.
            if (xmlImplementation != null)
            {
                XmlElement descriptor = xmlImplementation["StepDescriptor"];
                if (descriptor != null)
                {
                    mStepDescriptor = descriptor.InnerText;
                }
            }
        }

        /// <summary>The step that is running or ran last.</summary>
        public static TestStep CurrentStep
        {
            get { return sCurrentStep; }
        }

        /// <summary>What the step works on: a command, a file, an expression.</summary>
        public string StepDescriptor
        {
            get { return mStepDescriptor; }
            set { mStepDescriptor = value; }
        }

        [XmlIgnore]
        public Evaluator Eval
        {
            get { return mEvaluator; }
            set { mEvaluator = value; }
        }

        [XmlIgnore]
        public Evaluator Evaluator
        {
            get { return mEvaluator; }
        }

        [XmlIgnore]
        public Test Test
        {
            get { return mTest; }
            set { mTest = value; }
        }

        /// <summary>The namespace of the application whose test holds the step.</summary>
        [XmlIgnore]
        public virtual string Namespace
        {
            get { return mNamespace; }
            set { mNamespace = value; }
        }

        /// <summary>Set once the step has been handed out by GetNextSubstep.</summary>
        [XmlIgnore]
        public bool Complete
        {
            get { return mComplete; }
            set { mComplete = value; }
        }

        /// <summary>How far the running step has come, 0 to 100.</summary>
        [XmlIgnore]
        public double PercentComplete
        {
            get { return mPercentComplete; }
            set
            {
                // Example: granularity 10 and a value of 37 gives Floor(3.7) * 10 = 30. Values of
                // 100 or more skip the rounding so completion is shown exactly. The clamp then
                // keeps the result in 0 to 100, so -5 becomes -10 and then 0.
                if (mProgressGranularity > 0 && value < 100)
                {
                    value = Math.Floor(value / mProgressGranularity) * mProgressGranularity;
                }
                mPercentComplete = Math.Max(0, Math.Min(100, value));
            }
        }

        /// <summary>
        /// Sets how progress is shown: in steps of granularity percent, up to frequency percent.
        /// </summary>
        public void ConfigureTestStepProgressIndicator(double granularity, double frequency)
        {
            // A frequency below 1 counts as 1. For example, granularity 2 with frequency 5 gives
            // steps of 10. Since PerformStep resets the granularity, this only takes effect when
            // called from within ImplementPerformStep.
            mProgressGranularity = granularity * Math.Max(frequency, 1);
            mPercentComplete = 0;
        }

        /// <summary>Runs the step; returns true when it succeeded.</summary>
        public bool PerformStep()
        {
            // The order matters. Progress state from a previous run is cleared first, then
            // CheckForCancel may throw TestCancelledException before any work is done.
            sCurrentStep = this;
            mPercentComplete = 0;
            mProgressGranularity = 0;
            CheckForCancel();
            if (!ImplementShouldPerformStep())
            {
                // A skipped step counts as a success, and its PercentComplete stays 0.
                return true;
            }
            bool result = ImplementPerformStep();
            // This is only reached when ImplementPerformStep returns. An exception leaves the last
            // value it set.
            mPercentComplete = 100;
            return result;
        }

        /// <summary>The work of the step.</summary>
        public abstract bool ImplementPerformStep();

        /// <summary>Whether the step is to run now.</summary>
        public virtual bool ImplementShouldPerformStep()
        {
            return true;
        }

        public virtual StepInfo GetInfo()
        {
            StepInfo info = new StepInfo();
            // The runtime class name, so Report uses captions such as the subclass's own name.
            info.StepTitle = GetType().Name;
            info.StatusInfo = mStatusInfo;
            return info;
        }

        /// <summary>Reports the step's descriptor as a text result of its test.</summary>
        public virtual void Report()
        {
            ReportFieldValue(GetInfo().StepTitle, StepDescriptor);
        }

        public virtual void SetObjRefs(Evaluator e, Test t)
        {
            mEvaluator = e;
            mTest = t;
        }

        #region Substep walk

        /// <summary>A plain step is its own single substep.</summary>
        public virtual TestStep GetNextSubstep(ref bool lastStep)
        {
            // A plain step is handed out once: the first call returns this, and the second returns
            // null, both with lastStep true. ResetStep clears Complete so the step can be handed
            // out again.
            if (Complete)
            {
                lastStep = true;
                return null;
            }
            Complete = true;
            lastStep = true;
            return this;
        }

        public virtual TestStep GetCurrentSubstep()
        {
            return this;
        }

        public virtual TestStep GetLastSubstep()
        {
            return this;
        }

        public virtual TestStep CanRetrySubstep()
        {
            // Null means the failed step is not to be retried.
            return AllowRetry ? this : null;
        }

        public virtual void ResetStep()
        {
            Complete = false;
        }

        /// <summary>
        /// Builds a step from its XML element: type names the step class (its xsi:type), found among the
        /// step types of the program and of the plug-ins, first in alternateNamespace.
        /// </summary>
        public static TestStep MakeStepFromXml(string type, XmlElement xmlImplementation, string alternateNamespace)
        {
            // The prefix up to the first colon is dropped, so "p:MyStep" becomes "MyStep". With no
            // colon, IndexOf gives -1 and the whole string is kept.
            string typeName = type.Substring(type.IndexOf(':') + 1);
            Type stepType = null;
            foreach (Type candidate in CustomTypes.TypeArray)
            {
                // The first matching type is kept unless a later match lies in alternateNamespace.
                // So a match in that namespace wins (the last one if there are several), and
                // otherwise the first in TypeArray order is used.
                if (candidate.Name == typeName && typeof(TestStep).IsAssignableFrom(candidate) &&
                    (stepType == null || candidate.Namespace == alternateNamespace))
                {
                    stepType = candidate;
                }
            }
            if (stepType == null)
            {
                throw new Exception("Unknown test step type: " + type);
            }
            // Constructors are tried in this order: (XmlElement, string), then (XmlElement), then
            // XmlSerializer over the public fields.
            ConstructorInfo withNamespace = stepType.GetConstructor(new Type[] { typeof(XmlElement), typeof(string) });
            if (withNamespace != null)
            {
                return (TestStep)withNamespace.Invoke(new object[] { xmlImplementation, alternateNamespace });
            }
            ConstructorInfo withXml = stepType.GetConstructor(new Type[] { typeof(XmlElement) });
            if (withXml != null)
            {
                return (TestStep)withXml.Invoke(new object[] { xmlImplementation });
            }
            // The root is the element's own name, so the element deserializes whatever its tag.
            // The serializer is cached because XmlSerializer instances built with an
            // XmlRootAttribute are not reused by the framework.
            XmlSerializer serializer = mGetSerializer(stepType, xmlImplementation.Name);
            using (XmlNodeReader reader = new XmlNodeReader(xmlImplementation))
            {
                return (TestStep)serializer.Deserialize(reader);
            }
        }

        private static XmlSerializer mGetSerializer(Type stepType, string rootName)
        {
            string key = stepType.AssemblyQualifiedName + "|" + rootName;
            lock (sSerializers)
            {
                XmlSerializer serializer;
                if (!sSerializers.TryGetValue(key, out serializer))
                {
                    serializer = new XmlSerializer(stepType, new XmlRootAttribute(rootName));
                    sSerializers.Add(key, serializer);
                }
                return serializer;
            }
        }

        #endregion

        #region Parameters

        /// <summary>True when a parameter was given.</summary>
        public bool ParameterDefined(string parameter)
        {
            // Null or empty means the parameter was not given, so every TranslateParam overload
            // leaves the caller's value as it was.
            return !string.IsNullOrEmpty(parameter);
        }

        /// <summary>A text parameter with its %...% substitutions made.</summary>
        public void TranslateParam(string parameter, ref string value)
        {
            if (ParameterDefined(parameter))
            {
                // These overloads use Eval, so SetObjRefs or the Eval setter must have run first.
                value = Eval.SubstituteVars(parameter);
            }
        }

        /// <summary>A numeric parameter: an expression evaluated.</summary>
        public void TranslateParam(string parameter, ref double value)
        {
            if (ParameterDefined(parameter))
            {
                value = Eval.Evaluate(parameter);
            }
        }

        public void TranslateParam(string parameter, ref int value)
        {
            if (ParameterDefined(parameter))
            {
                // Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
                value = (int)Math.Round(Eval.Evaluate(parameter));
            }
        }

        public void TranslateParam(string parameter, ref long value)
        {
            if (ParameterDefined(parameter))
            {
                value = (long)Math.Round(Eval.Evaluate(parameter));
            }
        }

        /// <summary>A boolean parameter: true/false, or an expression that is not 0.</summary>
        public void TranslateParam(string parameter, ref bool value)
        {
            if (ParameterDefined(parameter))
            {
                // Variables are substituted first, then the text is tried as a boolean without
                // regard to case, then evaluated. For example, "TRUE" gives true and "1-1"
                // evaluates to 0, which gives false.
                string text = Eval.SubstituteVars(parameter).Trim();
                bool flag;
                value = bool.TryParse(text, out flag) ? flag : Eval.Evaluate(text) != 0;
            }
        }

        #endregion

        #region Events to the test

        /// <summary>Throws when the user has stopped the run or the test is cancelled.</summary>
        public void CheckForCancel()
        {
            // The user's stop is checked first, so its message is used when both conditions hold.
            if (RunMgr.I.UserStopped)
            {
                throw new TestCancelledException(Test.AbortTestException.RunStoppedByUserMessage);
            }
            // A step with no test only checks the user's stop.
            if (mTest != null && mTest.IsCancelled())
            {
                throw new TestCancelledException("The test was cancelled.");
            }
        }

        public void FireStatusChanged(string title, string status, string instructions)
        {
            // The three-argument overload reports that the step is not crunching.
            FireStatusChanged(title, status, instructions, false);
        }

        public void FireStatusChanged(string title, string status, string instructions, bool crunching)
        {
            // Every Fire method here does nothing when the step has no test, so without
            // SetObjRefs, status, results and images are dropped silently.
            if (mTest != null)
            {
                mTest.FireStatusChanged(this, title, status, instructions, crunching);
            }
        }

        public void FireNeedUserConfirmation()
        {
            // By default the user is allowed to go on.
            FireNeedUserConfirmation(true);
        }

        /// <summary>Asks the user to confirm before the test goes on; allowNext lets the user go on.</summary>
        public void FireNeedUserConfirmation(bool allowNext)
        {
            if (mTest != null)
            {
                mTest.FireNeedUserConfirmation(this, new Test.UserConfirmationEventArgs(allowNext));
            }
        }

        public void FireNewResult(ComplianceStep cs, bool result)
        {
            FireNewResult(this, new ReportResultArgs(mTest, cs, result));
        }

        /// <summary>
        /// The given sender is passed through unchanged; the two-argument FireNewResult passes this
        /// step.
        /// </summary>
        public void FireNewResult(object sender, ReportResultArgs e)
        {
            if (mTest != null)
            {
                mTest.New_Result(sender, e);
            }
        }

        public void FireNewScopeImage(object sender, ReportImageArgs e)
        {
            if (mTest != null)
            {
                mTest.ForwardReportNewImage(sender, e);
            }
        }

        public void OnVerifyConnection(string message)
        {
            if (mTest != null)
            {
                mTest.ForwardVerifyConnection(this, new VerifyConnectionEventArgs(message));
            }
        }

        /// <summary>Reports a text value of the test.</summary>
        public void ReportFieldValue(string caption, string value)
        {
            // Defaults are no units, no summary reference, no statistics, no link, and
            // decimalPoints 0, which leaves DecimalPoints unset.
            ReportFieldValue(caption, value, string.Empty, false, false, string.Empty, string.Empty, 0);
        }

        /// <summary>Reports a text value of the test, with its units and a link to a file.</summary>
        public void ReportFieldValue(string caption, string value, string units, bool summaryReference,
            bool accumulateStatistics, string linkText, string linkFile, int decimalPoints)
        {
            ComplianceStep result = new ComplianceStep();
            result.SetObjRefs(Eval, mTest);
            result.ActualDescriptor = caption;
            result.ActualText = value;
            // The same text is stored as both the shown text and the value.
            result.ActualValue = value;
            result.Units = units;
            result.SummaryReference = summaryReference;
            result.AccumulateStatistics = accumulateStatistics;
            result.LinkText = linkText;
            result.LinkFile = linkFile;
            // Only a positive count is stored; 0 or less keeps the ComplianceStep's own default.
            if (decimalPoints > 0)
            {
                result.DecimalPoints = decimalPoints.ToString();
            }
            // A field value is always reported as a passing result.
            FireNewResult(this, new ReportResultArgs(mTest, result, true));
        }

        /// <summary>
        /// Adds an image file to the test's report: copied into the report files folder when asked,
        /// the original deleted when asked.
        /// </summary>
        public void ReportImageFile(string file, string caption, bool copyToReportFiles, bool deleteOriginal, bool summaryReference)
        {
            string imageFile = file;
            if (copyToReportFiles)
            {
                // The target path comes from AteFileManager for this test. Its folder is created
                // first, and an existing file of that name is overwritten.
                imageFile = AteFileManager.Instance.MakeDecoratedPathFileName(mTest, Path.GetFileName(file));
                Directory.CreateDirectory(Path.GetDirectoryName(imageFile));
                File.Copy(file, imageFile, true);
                // The original is deleted only after a successful copy. deleteOriginal has no
                // effect when copyToReportFiles is false.
                if (deleteOriginal)
                {
                    File.Delete(file);
                }
            }
            // An image result has empty text and never adds to statistics, and its caption serves
            // as both descriptor and image caption.
            ComplianceStep result = new ComplianceStep();
            result.SetObjRefs(Eval, mTest);
            result.ActualDescriptor = caption;
            result.ActualText = string.Empty;
            result.Imagefile = imageFile;
            result.ImageCaption = caption;
            result.SummaryReference = summaryReference;
            result.AccumulateStatistics = false;
            FireNewResult(this, new ReportResultArgs(mTest, result, true));
        }

        #endregion
    }
}
