/*
 * Holds one step's settings as public fields that XmlSerializer writes and reads under a
 * WizardInfo root element.
 */
using System;
using System.Xml.Serialization;

namespace TestStepLib
{
	[XmlRoot("WizardInfo")]
	public class StepInfo
	{
		public enum StepType
		{
			/// <summary>
			/// The XmlEnum strings are what the XML holds, so renaming a member is harmless but
			/// changing a string breaks stored files.
			/// </summary>
			[XmlEnum("81134CmdFile")] CmdFile81134,
			[XmlEnum("ScopeCmdFile")] CmdFileScope,
			[XmlEnum("Scope Setup")] SetupFileScope,
			[XmlEnum("GenericCmdFile")] CmdFileGeneric,
			[XmlEnum("ShellEx")] ShellEx,
			[XmlEnum("ManualStep")] ManualStep
		};

		public string Filename;
		public string Graphic = "";
		private const string DEFAULT_GRAPHIC = "";
		public bool Wait = true;
		public string Args;
		public bool Show;
		public string ExceptionText = "";
		public string StatusInfo;
		public string StepTitle;
		public StepType Type;
	}
}
