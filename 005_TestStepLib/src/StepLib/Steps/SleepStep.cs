/*
 * Pauses the run for the number in StepDescriptor, which must be plain integer text or int.Parse
 * throws.
 */
using TestStepLib;
using RalroTra;
using TestStepLib.Objects;

namespace TestStepLib.Steps
{
	public class SleepStep : TestStepLib.Steps.TestStep
	{
		public SleepStep() : this(null) { }

		public SleepStep(System.Xml.XmlElement xmlImplementation) : base(xmlImplementation)
		{
		}

		public override bool ImplementPerformStep()
		{
			int sleepTime = int.Parse(this.StepDescriptor);
			RunMgr.I.Sleep(sleepTime);
			return true;
		}
	}

}
