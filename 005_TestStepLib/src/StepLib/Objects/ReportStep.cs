using System.Xml.Serialization;
using TestStepLib;

namespace TestStepLib.Steps
{
	/// <summary>
	/// grouping test report step support class.
	/// </summary>
	public class ReportStep
	{
		public string ActualDescriptor;
		public string ActualValue;
		public bool NeedImage;

		[XmlIgnore]
		public string Imagefile="";

		public ReportStep()
		{}
	}
}
