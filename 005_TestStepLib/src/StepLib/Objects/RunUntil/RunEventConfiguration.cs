using System.Windows.Forms;

namespace TestStepLib.RunUntil
{
	internal class RunEventConfigurationEmpty : RunEventConfiguration
	{
		public RunEventConfigurationEmpty(IRunEventParameterModel model) : base(model)
		{
		}
	}
}
