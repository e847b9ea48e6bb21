using System.Xml.Serialization;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for CallTestStep.
	/// </summary>
	public class CallTestStep : TestStep
	{
		public CallTestStep() : base()
		{
		}



		public override bool ImplementPerformStep()
		{
			return true;
		}

	}

}
