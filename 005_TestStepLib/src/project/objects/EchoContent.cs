/*
 * Maps a content XML element: its text is Data, plus defaulted type and mode attributes.
 */
using System.Xml.Serialization;
using System.Xml;

namespace TestStepLib
{
    [XmlRoot("content")]
	public class EchoContent
	{
		[XmlText()]
		public string Data;

		[XmlAttribute("type")]
		public string Type = "text/html";

		[XmlAttribute("mode")]
		public string Mode = "escaped";
	}
}
