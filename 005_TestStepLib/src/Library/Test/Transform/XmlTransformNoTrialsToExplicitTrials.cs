/*
 * Converts an XML results document that has no trials into one with a single explicit trial, with
 * every change made in place. TransformDocument runs the node transforms in a fixed order.
 * Reference and Result nodes first get numeric DoubleMargin and DoubleActualValue children. Each
 * Result then gets NumTrials=1, an OverallReferences copy of its References, a TrialResults block
 * and a ReferenceStats block. The order matters because mCreateRefStat reads the DoubleActualValue
 * written by the first pass.
 */
using System.Xml;

namespace TestStepLib.Transforms
{
	public class XmlTransformNoTrialsToExplicitTrials
	{
		/// <summary>
		/// Shared by mCreateRefStats and mCreateRefStat. It is reset to 0 for each Result and
		/// written as OrderNum, so three references get 0, 1 and 2.
		/// </summary>
		private static int mCount;

		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtAddNumTrials1 = mAddNumTrials1;
		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtCopyReferencesToOverallReferences = mCopyReferencesToOverallReferences;
		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtCreateRefStats = mCreateRefStats;
		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtCreateTrialResults = mCreateTrialResults;
		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtOldToNewReference = mOldToNewReference;

		public static void TransformDocument(XmlDocument xmlDoc)
		{
			XmlNode nodeRoot = xmlDoc.DocumentElement;

			XmlNodeList references = nodeRoot.SelectNodes("descendant::TestResults/Result/References/Reference");
			XmlDocumentHelper.TransformNodeList(xmlDoc, references, dlgtOldToNewReference);

			XmlNodeList results = nodeRoot.SelectNodes("descendant::TestResults/Result");

			// Result nodes get the same conversion, which reads their own Margin and ActualValue
			// children.
			XmlDocumentHelper.TransformNodeList(xmlDoc, results, dlgtOldToNewReference);

			XmlDocumentHelper.TransformNodeList(xmlDoc, results, dlgtAddNumTrials1);
			XmlDocumentHelper.TransformNodeList(xmlDoc, results, dlgtCopyReferencesToOverallReferences);
			XmlDocumentHelper.TransformNodeList(xmlDoc, results, dlgtCreateTrialResults);
			XmlDocumentHelper.TransformNodeList(xmlDoc, results, dlgtCreateRefStats);
		}

		/// <summary>
		/// Builds one ReferenceStat for each References/Reference under ReferenceStats, in document
		/// order.
		/// </summary>
		private static void mCreateRefStats(XmlDocument xmlDoc, XmlNode nodeResult)
		{
			XmlNode nodeRefStats = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeResult, "ReferenceStats");

			XmlNodeList references = nodeResult.SelectNodes("References/Reference");
			mCount = 0;
			foreach (XmlNode node in references)
			{
				mCreateRefStat(xmlDoc, nodeRefStats, node);
				mCount++;
			}
			// Also adds an empty ReferenceStat directly under the Result, outside ReferenceStats.
			XmlDocumentHelper.CreateChildElement(xmlDoc, nodeResult, "ReferenceStat");
		}

		/// <summary>
		/// Each stat describes a single sample. For a value of 2.5, mSum, mMin and mMax are 2.5,
		/// mSumSq is 6.25 and mCount is 1.
		/// </summary>
		private static void mCreateRefStat(XmlDocument xmlDoc, XmlNode nodeRefStats, XmlNode nodeReference)
		{
			XmlNode nodeRefStat = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeRefStats, "ReferenceStat");

			double value = XmlDocumentHelper.GetDoubleChildElementValue(nodeReference, "DoubleActualValue");
			string caption = XmlDocumentHelper.GetChildElementText(nodeReference, "ActualDescriptor");

			// ToString uses the current culture's number format.
			string valueString = value.ToString();
			string value2String = (value * value).ToString();
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "Tag", caption);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "Name", caption);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mSum", valueString);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mSumSq", value2String);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mMin", valueString);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mMax", valueString);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mCount", "1");
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "OrderNum", mCount.ToString());
		}

		/// <summary>
		/// Adds one trial, numbered 0, in an element named "Reference". It copies the Result's leaf
		/// children (those with no child elements), including the NumTrials added earlier, because
		/// TrialResults was added after it. It also copies each reference, renamed
		/// "TrailReference", into TrialReferences.
		/// </summary>
		private static void mCreateTrialResults(XmlDocument xmlDoc, XmlNode nodeResult)
		{
			XmlNode nodeTrialResults = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeResult, "TrialResults");
			XmlNode nodeTrial = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeTrialResults, "Reference");
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeTrial, "TrialNum", "0");
			XmlNode nodeTrialReferences = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeTrial, "TrialReferences");

			XmlDocumentHelper.CopyNodeListTo(xmlDoc, nodeResult, "*[count(*)=0]", nodeTrial);
			XmlDocumentHelper.CopyNodeListAndRenameTo(xmlDoc, nodeResult, "References/Reference", "TrailReference", nodeTrialReferences);
		}

		private static void mCopyReferencesToOverallReferences(XmlDocument xmlDoc, XmlNode node)
		{
			XmlDocumentHelper.CopyChildNode(xmlDoc, node, "References", "OverallReferences");
		}

		private static void mAddNumTrials1(XmlDocument xmlDoc, XmlNode node)
		{
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, node, "NumTrials", "1");
		}

		/// <summary>
		/// Reads Margin as a plain double and ActualValue through the unit-aware helper, then
		/// writes both back as Double* text. Both summary flags are set to false, and
		/// ActualDescriptor is copied into both caption elements.
		/// </summary>
		private static void mOldToNewReference(XmlDocument xmlDoc, XmlNode node)
		{
			double margin = XmlDocumentHelper.GetDoubleChildElementValue(node, "Margin");
            double actualValue = XmlDocumentHelper.GetDoubleChildElementValueFromDoubleWithUnits(node, "ActualValue");

			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, node, "DoubleMargin", margin.ToString());
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, node, "DoubleActualValue", actualValue.ToString());
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, node, "SummaryReference", "false");
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, node, "ComputeSummaryStats", "false");
			XmlDocumentHelper.CopyChildNode(xmlDoc, node, "ActualDescriptor", "ImageCaption");
			XmlDocumentHelper.CopyChildNode(xmlDoc, node, "ActualDescriptor", "ReportImageDescription");
		}
	}
}
