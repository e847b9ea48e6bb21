/*
 * Static helpers that edit an XmlDocument in place: they create child elements and attributes,
 * copy or rename children found by XPath, delete nodes and read child text as strings or numbers.
 * A rename is built from a copy under the new name followed by removal of the old node. New nodes
 * are created from the passed document, so the nodes being changed must belong to that document.
 */
using System.Xml;

namespace TestStepLib.Transforms
{
	public class XmlDocumentHelper
	{
		public delegate void NodeTransformDelegate(XmlDocument doc, XmlNode node);

		/// <summary>
		/// Calls the delegate once for each node, in list order, passing the document so the
		/// delegate can create new nodes.
		/// </summary>
		public static void TransformNodeList(XmlDocument doc, XmlNodeList nodeList,
			NodeTransformDelegate dlgt)
		{
			foreach (XmlNode node in nodeList)
				dlgt(doc, node);
		}

		/// <summary>
		/// When newValue is the empty string InnerText is not set, so the element is left with no
		/// child nodes.
		/// </summary>
		public static XmlElement CreateChildElementWithValue(
			XmlDocument xmlDoc, XmlNode node, string newChildName, string newValue)
		{
			XmlElement newElement = CreateChildElement(xmlDoc, node, newChildName);
			if (newValue != string.Empty)
				newElement.InnerText = newValue;
			return newElement;
		}

		public static XmlElement CreateChildElement(
			XmlDocument xmlDoc, XmlNode node, string newElementName)
		{
			XmlElement newElement = xmlDoc.CreateElement(newElementName);
			node.AppendChild(newElement);
			return newElement;
		}

		/// <summary>
		/// Inserts after the first child that referenceElementName selects relative to node; when
		/// nothing matches, InsertAfter with a null reference puts the new element first among
		/// node's children.
		/// </summary>
		public static XmlElement CreateChildElementAfterFirst(
			XmlDocument xmlDoc, XmlNode node, string referenceElementName,
			string newElementName)
		{
			XmlElement newElement = xmlDoc.CreateElement(newElementName);
			XmlNodeList nl = xmlDoc.GetElementsByTagName(referenceElementName);
			node.InsertAfter(newElement, node.SelectSingleNode(referenceElementName));
			return newElement;
		}

		/// <summary>
		/// The old node must have a child at nodeName; otherwise SelectSingleNode returns null and
		/// reading InnerText throws NullReferenceException.
		/// </summary>
		public static XmlElement CreateChildElementWithValueFromNode(XmlDocument xmlDoc,
			XmlNode newNode, string nodeName, XmlNode oldNode)
		{
			return CreateChildElementWithValue(xmlDoc, newNode, nodeName,
				oldNode.SelectSingleNode(nodeName).InnerText);
		}

		public static XmlElement CreateChildElementWithValueFromNode(XmlDocument xmlDoc,
			XmlNode newNode, string newNodeName, XmlNode oldNode, string oldNodeName)
		{
			return CreateChildElementWithValue(xmlDoc, newNode, newNodeName,
				oldNode.SelectSingleNode(oldNodeName).InnerText);
		}

		/// <summary>
		/// The attribute has no prefix and an empty namespace, so it is written unqualified.
		/// </summary>
		public static void CreateAttribute(XmlDocument xmlDoc, XmlNode node,
			string newAttributeName, string newAttributeValue)
		{
			XmlAttribute newAttr = xmlDoc.CreateAttribute("", newAttributeName, "");
			newAttr.InnerText = newAttributeValue;
			node.Attributes.Append(newAttr);
		}

		public static XmlElement CreateChildElementWithAttribute(XmlDocument xmlDoc, XmlNode node,
			string newChildName, string newAttributeName, string newAttributeValue)
		{
			XmlElement element = CreateChildElement(xmlDoc, node, newChildName);
			CreateAttribute(xmlDoc, element, newAttributeName, newAttributeValue);
			return element;
		}

		/// <summary>
		/// Removes only the first match; further children with the same name stay in place.
		/// </summary>
		public static void DeleteChildNode(XmlNode node, string childName)
		{
			XmlNode keptChild = node.SelectSingleNode(childName);
			if (keptChild != null)
				node.RemoveChild(keptChild);
		}

		/// <summary>
		/// The renamed copy is appended as the last child of node, so the child changes position;
		/// if no old child exists, nothing changes.
		/// </summary>
		public static void RenameChildNode(XmlDocument xmlDoc, XmlNode node,
			string oldChildName, string newChildName)
		{
			CopyChildNode(xmlDoc, node, oldChildName, newChildName);
			XmlNode childToRemove = node.SelectSingleNode(oldChildName);
			if (childToRemove != null)
				node.RemoveChild(childToRemove);
		}

		/// <summary>
		/// Each node matching the XPath is copied under nodeNewParent with the new name, keeping
		/// its attributes and a deep copy of its children; the originals stay where they are.
		/// </summary>
		public static void CopyNodeListAndRenameTo(XmlDocument xmlDoc, XmlNode nodeReference,
			string xpathRelativeNodesToCopy, string newNodeName, XmlNode nodeNewParent)
		{
			XmlNodeList nodeList = nodeReference.SelectNodes(xpathRelativeNodesToCopy);
			if (nodeList == null)
				return;

			foreach (XmlNode nodeToCopy in nodeList)
				CopyNodeTo(xmlDoc, nodeToCopy, nodeNewParent, newNodeName);
		}

		public static void CopyNodeListTo(XmlDocument xmlDoc, XmlNode nodeReference,
			string xpathRelativeNodesToCopy, XmlNode nodeNewParent)
		{
			XmlNodeList nodeList = nodeReference.SelectNodes(xpathRelativeNodesToCopy);
			if (nodeList == null)
				return;

			foreach (XmlNode nodeToCopy in nodeList)
				CopyNodeTo(nodeToCopy, nodeNewParent);
		}

		/// <summary>
		/// Clone on XmlNode is a deep copy, and the clone belongs to the same document as the
		/// original.
		/// </summary>
		public static void CopyNodeTo(XmlNode nodeToCopy, XmlNode nodeNewParent)
		{
			nodeNewParent.AppendChild(nodeToCopy.Clone());
		}

		public static void CopyNodeTo(XmlDocument xmlDoc, XmlNode nodeToCopy,
			XmlNode nodeNewParent, string newNodeName)
		{
			// Creates a node of the original's node type under the new name, then copies the
			// attributes and deep-copies the children in order before appending it as the last
			// child.
			XmlNode copiedNode = xmlDoc.CreateNode(nodeToCopy.NodeType, newNodeName, null);
			if (nodeToCopy.Attributes != null)
				foreach (XmlAttribute attr in nodeToCopy.Attributes)
					copiedNode.Attributes.Append((XmlAttribute)attr.Clone());
			foreach (XmlNode child in nodeToCopy.ChildNodes)
				CopyNodeTo(child, copiedNode);
			nodeNewParent.AppendChild(copiedNode);
		}

		/// <summary>
		/// The original child remains; the copy is appended at the end of nodeParent's children.
		/// </summary>
		public static void CopyChildNode(XmlDocument xmlDoc, XmlNode nodeParent,
			string oldChildName, string newChildName)
		{
			XmlNode nodeToCopy = nodeParent.SelectSingleNode(oldChildName);
			if (nodeToCopy != null)
				CopyNodeTo(xmlDoc, nodeToCopy, nodeParent, newChildName);
		}

		public static double GetDoubleChildElementValueFromDoubleWithUnits(XmlNode node,
			string childName)
		{
			XmlNode keptChild = node.SelectSingleNode(childName);
			XmlTransformToEngineering.ValueAndUnits vU =
				XmlTransformToEngineering.ValueAndUnits.Parse(keptChild, false);
			return vU.DoubleValue;
		}

		public static string GetChildElementText(XmlNode node, string childName)
		{
			XmlNode keptChild = node.SelectSingleNode(childName);
			if (keptChild == null)
				return string.Empty;
			else
				return keptChild.InnerText;
		}

		/// <summary>
		/// A missing child gives 0.0; text that is present is parsed with the current culture, and
		/// text that is not a number throws FormatException.
		/// </summary>
		public static double GetDoubleChildElementValue(XmlNode node, string childName)
		{
			XmlNode keptChild = node.SelectSingleNode(childName);
			if (keptChild == null)
				return 0.0;
			else
				return double.Parse(keptChild.InnerText);
		}

		public static void DeleteNode(XmlNode nodeToDelete)
		{
			if (nodeToDelete != null)
				nodeToDelete.ParentNode.RemoveChild(nodeToDelete);
		}

		/// <summary>
		/// Unlike GetChildElementText there is no fallback: the XPath must match, or reading
		/// InnerText throws NullReferenceException.
		/// </summary>
		public static string GetChildXPathElementText(XmlNode nodeRef, string xpath)
		{
			XmlNode keptChild = nodeRef.SelectSingleNode(xpath);
			return keptChild.InnerText;

		}


	}
}
