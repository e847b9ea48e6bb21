/*
 * Rewrites an XmlDocument in place so that every TestResults/Result element changes layout. The
 * flat layout carries Header, NumTrials, TrialResults and loose value fields on the Result; the
 * new one is built from TestDescription, ReportedTestTrials and TrialSummary sections, and the
 * ReportHeader items are regrouped under HeaderGroups. TransformDocument selects the Result
 * elements once and runs a fixed series of per-result passes through
 * XmlDocumentHelper.TransformNodeList. Each pass reads old elements that earlier passes leave in
 * place, and the last pass deletes them; each new section is inserted after the one the previous
 * pass made, so the passes cannot be reordered. Numeric values are gathered into ResultStat
 * objects, and text beginning with "inf" or "-inf" goes to dedicated infinity calls instead of
 * double.Parse.
 */
using System;
using System.Xml;
using System.Text.RegularExpressions;
using TestStepLib;
using System.Collections;
using System.Collections.Generic;

namespace TestStepLib.Transforms
{
	/// <summary>
	/// Transforms documents in output.xml schema version CVSex_0_0_4
	/// to  output.xml schema version CVSmt_0_0_1
	/// </summary>
	public class XmlTransformToMultiTrials
	{
        /// <summary>
        /// Starting value for the running minimum in mCreateTrialSummarySection. Margins smaller
        /// than it replace it, which covers the ±100 fallbacks and the ±1 infinity substitutes used
        /// there. When a Result has no Reference, this value is what gets written out as Margin and
        /// DoubleMargin.
        /// </summary>
        private const double POS_INF = 1.79769313486231e+308;
        /// <summary>
        /// Compared with StartsWith against lower-cased text, so "inf", "Inf" and "INFINITY" all
        /// count as positive infinity. Because "-inf..." does not start with "inf", the positive
        /// and negative checks never both match, whatever order they run in.
        /// </summary>
        private const string STR_POS_INF = "inf";
        private const string STR_NEG_INF = "-inf";
        /// <summary>
        /// Exact lower-cased matches for these full words are recognised by ParseAlphaNumericValue,
        /// and they are also the text written for an infinite summed value in
        /// mTransformTrialSummaryTable.
        /// </summary>
        private const string STR_POS_INFINITY = "infinity";
        private const string STR_NEG_INFINITY = "-infinity";

		/// <summary>
		/// Each delegate wraps a method taking (XmlDocument, XmlNode) so it can be handed to
		/// XmlDocumentHelper.TransformNodeList together with a node list; holding them in static
		/// fields creates each delegate once for the type.
		/// </summary>
		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtCreateReportedTestTrialsSection = mCreateReportedTestTrialsSection;
		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtCreateTestDescriptionSection = mCreateTestDescriptionSection;
		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtCreateTrialSummarySection = mCreateTrialSummarySection;
		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtFinalModifications = mFinalModifications;
		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtOldToNewTestTrialResult = mTransformOldToNewTestTrialResult;
		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtTransformOldToNewReportedTestTrialItem = mTransformOldToNewReportedTestTrialItem;
		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtTransformTrialSummaryTablesSection = mTransformTrialSummaryTablesSection;
		private static XmlDocumentHelper.NodeTransformDelegate dlgtAddNumTrials1 = mAddNumTrials1;
		private static XmlDocumentHelper.NodeTransformDelegate dlgtCopyReferencesToOverallReferences = mCopyReferencesToOverallReferences;
		private static XmlDocumentHelper.NodeTransformDelegate dlgtCreateTrialResults = mCreateTrialResults;
		private static XmlDocumentHelper.NodeTransformDelegate dlgtOldToNewTestResult = mOldToNewTestResult;
		private static XmlDocumentHelper.NodeTransformDelegate dlgtTransformReportHeaderSection = mTransformReportHeaderSection;

		#region Document
		/// <summary>
		/// Entry point: the argument is modified in place and nothing is returned. Each Result must
		/// carry NumTrials, Header/ID and a TrialResults section with Reference and
		/// TrialReferences/TrailReference entries, because the passes below read these with no null
		/// checks.
		/// </summary>
		public static void TransformDocument(XmlDocument xmlDoc)
        {
            XmlNode nodeDocElem = xmlDoc.DocumentElement;
            // Selected once and reused by every pass; the descendant axis matches Result children
            // of TestResults at any depth below the root. The passes add and remove children of
            // these Result elements, never the Result elements themselves, so the same list stays
            // valid throughout.
            XmlNodeList nodeListResult = nodeDocElem.SelectNodes("descendant::TestResults/Result");

			// TestDescription is made first because ReportedTestTrials is later placed after it,
			// and TrialSummary after ReportedTestTrials.
			XmlDocumentHelper.TransformNodeList(xmlDoc, nodeListResult, dlgtCreateTestDescriptionSection);
            // Runs while NumTrials is still present, since mFinalModifications deletes it.
            XmlDocumentHelper.TransformNodeList(xmlDoc, nodeListResult, dlgtTransformTrialSummaryTablesSection);

            // Needs the TestDescription from the first pass, and still reads the old TrialResults
            // and Header.
            XmlDocumentHelper.TransformNodeList(xmlDoc, nodeListResult, dlgtCreateReportedTestTrialsSection);
            // Reads the old TrialResults/Reference entries again, independently of the
            // ReportedTestTrials just built, and inserts TrialSummary after that section.
            XmlDocumentHelper.TransformNodeList(xmlDoc, nodeListResult, dlgtCreateTrialSummarySection);


			// Called directly rather than through a node list, since it works on the single
			// ReportHeader under the root.
			mTransformReportHeaderSection(xmlDoc, xmlDoc.DocumentElement);

            // Created as "false" before the final pass, because mFinalModifications looks this
            // element up on the root and writes to it with no null check.
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, xmlDoc.DocumentElement, "AnyTestHasMultipleTrials", "false");

            // Deletes the old elements that every earlier pass reads, so it must stay the last
            // per-result pass.
            XmlDocumentHelper.TransformNodeList(xmlDoc, nodeListResult, dlgtFinalModifications);

            // Final delete
            XmlDocumentHelper.DeleteNode(nodeDocElem.SelectSingleNode("InhibitScreenCapture"));
            // Both lookups find only a direct child of the root, so same-named elements deeper in
            // the tree stay.
            XmlDocumentHelper.DeleteNode(nodeDocElem.SelectSingleNode("IllegalChars"));
        }
		#endregion

		#region Result node
		/// <summary>
		/// Moves the root's ReportHeader/HeaderItems into a new
		/// ReportHeader/HeaderGroups/HeaderGroup named "Test Session Details", then removes the
		/// originals; every node is found from doc.DocumentElement.
		/// </summary>
		private static void mTransformReportHeaderSection(XmlDocument doc, XmlNode node)
		{

			// need to remove the mHeaderList element from ReportHeader
			// need to remove the mHeaderItemList element from ReportHeader
			// need to add a HeaderGroups element to the ReportHeader element
			// need to add HeaderGroup to the HeaderGroups element
			// need to copy header items to the HeaderGroup element

			XmlNode nodeReportHeader = doc.DocumentElement.SelectSingleNode("ReportHeader");


			// Captured before the copy, so the list holds only the original HeaderItems elements;
			// the copies land under HeaderGroup and are not touched by the deletion loop below.
			XmlNodeList nodeListHeaderItems = doc.DocumentElement.SelectNodes("ReportHeader/HeaderItems");

			XmlNode nodeHeaderGroups = XmlDocumentHelper.CreateChildElement(doc, nodeReportHeader, "HeaderGroups");
			XmlNode nodeHeaderGroup = XmlDocumentHelper.CreateChildElement(doc, nodeHeaderGroups, "HeaderGroup");
			XmlDocumentHelper.CreateChildElementWithValue(doc, nodeHeaderGroup, "GroupName", "Test Session Details");
			// The helper is given "HeaderItems" as the child name to copy from ReportHeader and
			// the new HeaderGroup as the destination.
			XmlDocumentHelper.CopyNodeListTo(doc, doc.DocumentElement.SelectSingleNode("ReportHeader"), "HeaderItems", nodeHeaderGroup);

			// NOW REMOVE THE OLD HEADER ITEMS AND LIST
			foreach (XmlNode nodeHeaderItems in nodeListHeaderItems)
			{
				XmlDocumentHelper.DeleteNode(nodeHeaderItems);
			}
		}

		/// <summary>
		/// Final per-result pass. It drops the old-schema elements the earlier passes read, turns
		/// Hidden into IsHidden, removes DATA_ROW rows from the summary tables and raises the
		/// document-level AnyTestHasMultipleTrials flag.
		/// </summary>
		private static void mFinalModifications(XmlDocument xmlDoc, XmlNode resultNode)
		{
			// Parsed here because NumTrials is deleted further down; a missing or non-numeric
			// NumTrials makes this line throw.
			long numTrials = long.Parse(resultNode.SelectSingleNode("NumTrials").InnerText);

			// Each element is looked up by direct child name with SelectSingleNode, so only the
			// first match of each name is removed.
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("Header"));
            XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("OverallReferences"));
            XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("TrialResults"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("ReferenceStats"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("ActualDescriptorNoSummary"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("ActualDescriptor"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("ActualValue"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("DoubleActualValue"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("DoubleMargin"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("LinkText"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("LinkFile"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("InsertAtFront"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("SummaryReference"));

			// Fields that CreateTrialResultsTrailReference writes per item in the new layout, such
			// as Passed, StepNum, Margin and ImageFile, are removed from the Result itself.
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("Pass"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("code"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("StepNum"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("Margin"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("ImageFile"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("ComputeSummaryStats"));

			// TestDescriptor and ShortTestDescriptor were already copied into TestDescription, so
			// the Result-level originals go.
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("ImageCaption"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("ReportImageDescription"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("TestDescriptor"));
			// NumTrials can go now, because its value was parsed at the top of this method.
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("NumTrials"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("ShortTestDescriptor"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("References"));

			// Hidden is read before IsHidden is created and before Hidden is deleted. IsHidden is
			// given "Hidden" as the sibling to follow, and takes Hidden's text unchanged, or
			// "false" when the Result has no Hidden.
			XmlNode nodeHidden = resultNode.SelectSingleNode("Hidden");
			XmlDocumentHelper.CreateChildElementAfterFirst(xmlDoc, resultNode, "Hidden", "IsHidden");
			resultNode.SelectSingleNode("IsHidden").InnerText = (nodeHidden == null) ? "false" : nodeHidden.InnerText;
			// Deleted only after its text has been copied into IsHidden.
			XmlDocumentHelper.DeleteNode(nodeHidden);

			// Runs after mTransformTrialSummaryTable has added its summed row, so only the
			// per-trial DATA_ROW rows go and the SUMMARY_ROW rows stay.
			DeleteTrialSummaryTableDataRows(resultNode);
			
			// Both spellings of the result type element are removed.
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("mResultType"));
			XmlDocumentHelper.DeleteNode(resultNode.SelectSingleNode("ResultType"));

            // Any Result with NumTrials above zero sets the root flag to "true". Nothing here
            // resets it, so one such Result anywhere in the report is enough.
            if (numTrials > 0)
            {
                // this test had more than 1 trial
                xmlDoc.DocumentElement.SelectSingleNode("AnyTestHasMultipleTrials").InnerText = "true";
            }

        }

		/// <summary>
		/// Removes each Row, under any TrialSummaryTable of the Result, whose Type attribute is
		/// "DATA_ROW"; rows with another Type or no Type stay.
		/// </summary>
		private static void DeleteTrialSummaryTableDataRows(XmlNode resultNode)
		{
			XmlNodeList nodeListRows = resultNode.SelectNodes("TrialSummaryTables/TrialSummaryTable/Rows/Row");
			foreach (XmlNode nodeRow in nodeListRows)
			{
				foreach (XmlAttribute attrTypeDataRow in nodeRow.Attributes)
				{
					if ((attrTypeDataRow.Name == "Type") && (attrTypeDataRow.InnerText == "DATA_ROW"))
					{
						XmlDocumentHelper.DeleteNode(nodeRow);
					}
				}
			}
		}

		/// <summary>
		/// Appends a newNodeName element under nodeParent holding the ResultStat's totals (mSum,
		/// mSumSq, mMin, mMax, mCount), and writes tagName into both Tag and Name. The element is
		/// returned so callers can append OrderNum and Units after these fields.
		/// </summary>
		private static XmlNode mCreateRefStat(XmlDocument xmlDoc, XmlNode nodeParent, string newNodeName, string tagName, ResultStat stats)
		{
			XmlNode nodeRefStat = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeParent, newNodeName);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mSum", stats.Sum.ToString());
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mSumSq", stats.mSumSq.ToString());
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mMin", stats.mMin.ToString());
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mMax", stats.mMax.ToString());
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "mCount", stats.mCount.ToString());
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "Tag", tagName);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "Name", tagName);
			return nodeRefStat;
		}

		/// <summary>
		/// Wraps a Result from the single-trial layout as one trial. TrialResults/Reference, with
		/// TrialNum "0", receives copies of the Result's leaf children, and each
		/// References/Reference is copied, renamed TrailReference, into TrialReferences. The result
		/// has the shape that CreateTrialResultsSubsection reads.
		/// </summary>
		private static void mCreateTrialResults(XmlDocument xmlDoc, XmlNode nodeResult)
		{
			XmlNode nodeTrialResults = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeResult, "TrialResults");
			XmlNode nodeReference = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeTrialResults, "Reference");
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeReference, "TrialNum", "0");
			XmlNode nodeTrialReferences = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeReference, "TrialReferences");
			// copy the leaf elements of the result into the single trial reference
			XmlDocumentHelper.CopyNodeListTo(xmlDoc, nodeResult, "*[count(*)=0]", nodeReference);
			// The "*[count(*)=0]" path above picks only child elements without element children; a
			// References container that holds Reference entries is therefore skipped there, and
			// its entries are handled here instead.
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

		#region Test Description
		/// <summary>
		/// Collects six texts from the Result and its Header, then builds TestDescription through
		/// CreateChildElementAfterFirst with TrialSummaryTables as the sibling. The texts go in
		/// under new names: Header/Name becomes TestName, Header/ID becomes TestID and
		/// Header/Reference becomes TestReference. The source elements stay until
		/// mFinalModifications.
		/// </summary>
		private static void mCreateTestDescriptionSection(XmlDocument xmlDoc, XmlNode node)
		{
			string shortDescriptor = XmlDocumentHelper.GetChildElementText(node, "ShortTestDescriptor");
			string testDescription = XmlDocumentHelper.GetChildElementText(node, "Header/Description");
			string testReference = XmlDocumentHelper.GetChildElementText(node, "Header/Reference");
			string testDescriptor = XmlDocumentHelper.GetChildElementText(node, "TestDescriptor");
			string testName = XmlDocumentHelper.GetChildElementText(node, "Header/Name");
			string id = XmlDocumentHelper.GetChildElementText(node, "Header/ID");
			XmlNode newTestDescriptionNode = XmlDocumentHelper.CreateChildElementAfterFirst(xmlDoc,
																node,
																"TrialSummaryTables",
																"TestDescription");
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTestDescriptionNode, "ShortTestDescriptor", shortDescriptor);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTestDescriptionNode, "TestDescription", testDescription);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTestDescriptionNode, "TestReference", testReference);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTestDescriptionNode, "TestDescriptor", testDescriptor);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTestDescriptionNode, "TestName", testName);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTestDescriptionNode, "TestID", id);
			// AppendChild puts the empty ExtraData last among the children present at this point.
			newTestDescriptionNode.AppendChild(xmlDoc.CreateElement("ExtraData"));
		}
		#endregion

		#region Trial Summary Tables
		/// <summary>
		/// Dispatches each TrialSummaryTable on its Type attribute: TRIAL_SUMMARY and IMAGE_SUMMARY
		/// tables are reshaped, and any other Type is left as it is.
		/// </summary>
		private static void mTransformTrialSummaryTablesSection(XmlDocument doc, XmlNode resultNode)
		{
			long trials = GetNumTrialsFromResult(resultNode);
			// A count of 0 is treated as 1, so multiplying a summary value by it keeps the value.
			// For example, a mean of 3.2 stays 3.2 instead of becoming 0.
			if (trials == 0)
			{
				trials = 1;
			}
			XmlNodeList nodeListTrialSummaryTable = resultNode.SelectNodes("TrialSummaryTables/TrialSummaryTable");
			foreach (XmlNode nodeTrialSummaryTable in nodeListTrialSummaryTable)
			{
				foreach (XmlAttribute attrType in nodeTrialSummaryTable.Attributes)
				{
					if (attrType.Name == "Type")
					{
						if (attrType.InnerText == "TRIAL_SUMMARY")
						{
							mTransformTrialSummaryTable(doc, trials, nodeTrialSummaryTable);
						}
						else if (attrType.InnerText == "IMAGE_SUMMARY")
						{
							mTransformImageSummaryTable(doc, trials, nodeTrialSummaryTable);
						}

					}
				}
			}
		}

		/// <summary>
		/// Reshapes a TRIAL_SUMMARY table. It renames the table, turns a "Trial #" header column
		/// into ".", and renames the Mean and StDev labels in SUMMARY_ROW rows. It then appends a
		/// new SUMMARY_ROW whose columns hold each summary value multiplied by numTrials. Columns
		/// named "NaN" are deleted only at the end. DATA_ROW rows stay in place here;
		/// DeleteTrialSummaryTableDataRows removes them in the final pass.
		/// </summary>
		private static void mTransformTrialSummaryTable(XmlDocument doc, long numTrials, XmlNode trialSummaryTableNode)
		{
			List<XmlNode> dataRows = new List<XmlNode>();

			XmlNode nodeName = trialSummaryTableNode.SelectSingleNode("Name");
			if (nodeName != null)
			{
				// The table name is overwritten with fixed text, whatever it held before; a table
				// without a Name element is left without one.
				nodeName.InnerText = "Overall Summary + details of worst 1 trials";
			}
			// change the header Trial # to be .
			XmlNodeList nodeListNamesOfHeaderColumns = trialSummaryTableNode.SelectNodes("Header/Column/Name");
			foreach (XmlNode nodeHeaderColumnName in nodeListNamesOfHeaderColumns)
			{
				// Only a column name that is exactly "Trial #" is replaced.
				if (nodeHeaderColumnName.InnerText == "Trial #")
				{
					nodeHeaderColumnName.InnerText = ".";
				}
			}
			
			// remove the trial row
			XmlNode summaryRow = null;
			// Rows are classified by their Type attribute. A row is visited once per attribute,
			// but only the Type attribute can match either branch.
			XmlNodeList nodeListRows = trialSummaryTableNode.SelectNodes("Rows/Row");
			List<XmlNode> nodesTobeRemoved = new List<XmlNode>();
			foreach (XmlNode nodeRow in nodeListRows)
			{
				foreach (XmlAttribute attr in nodeRow.Attributes)
				{

					if ((attr.Name == "Type") && (attr.InnerText == "SUMMARY_ROW"))
					{
						// now stretch the summary data out for numTrials.
						XmlNodeList nodeListDataColumn = nodeRow.SelectNodes("Columns/Column");
						foreach (XmlNode nodeDataColumn in nodeListDataColumn)
						{
							XmlNode nodeColumnName = nodeDataColumn.SelectSingleNode("Name");
							// A column named "Mean" marks the row whose values are summed below,
							// and is renamed "Avg". If several SUMMARY_ROW rows contain "Mean",
							// the last one seen becomes summaryRow.
							if (nodeColumnName.InnerText == "Mean")
							{
								summaryRow = nodeRow;
								nodeColumnName.InnerText = "Avg";
							}
							else if (nodeColumnName.InnerText == "StDev")
							{
								nodeColumnName.InnerText = "StdDev";
							}
							else if (nodeColumnName.InnerText == "NaN")
							{
								// NaN columns are queued rather than deleted, so the list being
								// walked is not changed mid-loop, and the positions counted by
								// loopiter below still include them.
								nodesTobeRemoved.Add(nodeDataColumn);
							}
						}
					}
					else if ((attr.Name == "Type") && (attr.InnerText == "DATA_ROW"))
					{
						dataRows.Add(nodeRow);
					} // if type data row
				}
			}

			// now add a SUMMARY_ROW
            XmlNode nodeRows = trialSummaryTableNode.SelectSingleNode("Rows");
            // The new row is appended under Rows with two leading label columns, "Sum" and one
            // with an empty Name, matching the two leading columns the loop below skips.
            XmlNode nodeSummaryRow = XmlDocumentHelper.CreateChildElementWithAttribute(doc, nodeRows, "Row", "Type", "SUMMARY_ROW");
            XmlNode nodeColumns = XmlDocumentHelper.CreateChildElement(doc, nodeSummaryRow, "Columns");
			XmlNode nodeSumColumn = XmlDocumentHelper.CreateChildElementWithAttribute(doc, nodeColumns, "Column", "MarkupType", "NONE");
			XmlDocumentHelper.CreateChildElementWithValue(doc, nodeSumColumn, "Name", "Sum");

			XmlNode nodeRowNameColumn = XmlDocumentHelper.CreateChildElementWithAttribute(doc, nodeColumns, "Column", "MarkupType", "NONE");
			XmlDocumentHelper.CreateChildElement(doc, nodeRowNameColumn, "Name");

			// for each column that stat was taken on, add a column so that it is a sum instead.
			int loopiter = 0;
			// When no "Mean" column was found, the new row keeps only its two label columns.
			if (summaryRow != null)
			{
				XmlNodeList nodeListSummaryColumnValueNames = summaryRow.SelectNodes("Columns/Column/Name");
				foreach (XmlNode nodeSummaryColumnValueName in nodeListSummaryColumnValueNames)
				{
					loopiter++;
					// The first two columns of the summary row are skipped as labels. From the
					// third column on, each value that is not empty and not "NaN" gets one column
					// in the new row, so each skipped value leaves the new row one column shorter.
					if (loopiter > 2)
					{
						string sValue = string.Empty;
						if ((nodeSummaryColumnValueName.InnerText != null) && (nodeSummaryColumnValueName.InnerText != string.Empty) && (nodeSummaryColumnValueName.InnerText != "NaN"))
						{
							AlphaNumericValue avn;
							// The text is split into its numeric prefix and unit suffix. For
							// example, "2.5 ms" with numTrials 4 splits into Value "2.5 " and
							// Units "ms", and 2.5 × 4 gives "10ms". Text equal to "infinity" or
							// "-infinity" is written back in that lower-case form, without units.
							avn = ParseAlphaNumericValue(nodeSummaryColumnValueName.InnerText);
							if (avn.Value.ToLower().StartsWith(STR_POS_INF))
							{
								sValue = STR_POS_INFINITY;
							}
							else if (avn.Value.ToLower().StartsWith(STR_NEG_INF))
							{
								sValue = STR_NEG_INFINITY;
							}
							else
							{
								// double.Parse follows the current culture, and it throws when the
								// prefix is empty, as happens for text that starts with a letter,
								// since the regex then matches only an empty prefix.
								double dvalue = double.Parse(avn.Value);
                                sValue = (dvalue * (double)numTrials).ToString() + avn.Units;
							}

							XmlNode nodeSumColValue = XmlDocumentHelper.CreateChildElementWithAttribute(doc, 
																nodeColumns, "Column", "MarkupType", "NONE");
	                        XmlDocumentHelper.CreateChildElementWithValue(doc, nodeSumColValue, "Name", sValue);
						}
			        }
				}
			}

			// remove the old things that we shouldn't keep.
			foreach (XmlNode nodeToRemove in nodesTobeRemoved)
			{
				// The queued NaN-named summary columns are deleted only now, after the summary row
				// has been read.
				XmlDocumentHelper.DeleteNode(nodeToRemove);
			}
		}

		/// <summary>
		/// Removes every Row under the image table's Rows; the table's other children are kept.
		/// </summary>
		private static void mTransformImageSummaryTable(XmlDocument doc, long trials, XmlNode imageSummaryTableNode)
		{
			// for image table, delete all except the 3 captions
			XmlNodeList nodeListRows = imageSummaryTableNode.SelectNodes("Rows/Row");
			foreach (XmlNode nodeRow in nodeListRows)
			{
				XmlDocumentHelper.DeleteNode(nodeRow);
			}
		}

		#endregion

        /// <summary>
        /// Builds ReportedTestTrials, placed after TestDescription, with children in this order:
        /// TrialResults, mActualValueStats, mMarginStats, ReferenceStats, TestID, NumFailedTrials
        /// and ResultsStatList. CreateTrialResultsSubsection must run first, because it yields the
        /// compliance step descriptor that the statistics subsections use to separate the
        /// compliance measurement from the others.
        /// </summary>
        private static void mCreateReportedTestTrialsSection(XmlDocument xmlDoc, XmlNode resultNode)
        {
            // we can delete the "Header" element
            // Add the "ReportedTestTrials" as last node == TestDescription
            // Have to create the TrialResults in it.
            XmlNode nodeReportedTestTrial = XmlDocumentHelper.CreateChildElementAfterFirst(xmlDoc, resultNode, "TestDescription", "ReportedTestTrials");

			// ADD TRIAL RESULTS DATA
            string complianceStepDescriptor;
            string units;
            // complianceStepDescriptor comes back as the ActualDescriptor text of the last old
            // Reference, since every Reference yields at least one compliance item; it stays
            // "unknown" only when TrialResults holds no Reference.
            CreateTrialResultsSubsection(resultNode, nodeReportedTestTrial, xmlDoc, out complianceStepDescriptor, out units);

            // add one statistic per actual value.
			// it is the summary that gets added as a  reference stat
            CreateActualValueStatsSubsection(resultNode, nodeReportedTestTrial, xmlDoc, complianceStepDescriptor, units);

            // add one statistic for the margin
            CreateMarginStatsSubsection(resultNode, nodeReportedTestTrial, xmlDoc);

            // add one statistic each refstat instance
            CreateReferenceStatsSubsection(resultNode, nodeReportedTestTrial, xmlDoc, complianceStepDescriptor);

			//NOW ADD THE TestID
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeReportedTestTrial, "TestID", resultNode.SelectSingleNode("Header").SelectSingleNode("ID").InnerText);


			// NOW CALCULATE THE NUMBER OF FAILED TRIALS
			long numFailedTrials = 0;
			// Counts TrailReference entries with Pass "false" across all old References, not the
			// References themselves, and each TrailReference must have a Pass child or the lookup
			// throws. mCreateTrialSummarySection counts failed References separately.
			XmlNodeList nodeListTrialResultTrailReferences = resultNode.SelectNodes("TrialResults/Reference/TrialReferences/TrailReference");
			foreach (XmlNode nodeTrialResultTrailReference in nodeListTrialResultTrailReferences)
			{
				if (nodeTrialResultTrailReference.SelectSingleNode("Pass").InnerText == "false")
				{
					numFailedTrials += 1;
				}
			}
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeReportedTestTrial, "NumFailedTrials", numFailedTrials.ToString());

            CreateResultsStatListSubsection(resultNode, nodeReportedTestTrial, xmlDoc, complianceStepDescriptor);
        }

        /// <summary>
        /// For each old TrialResults/Reference, builds an output Reference holding
        /// ReportedTestTrialItems, ReportedTestTrialComplianceItems, TrialNum and IsComplete, in
        /// that order. A TrailReference whose ActualDescriptor text equals its Reference's
        /// ActualDescriptor becomes a compliance item; every other TrailReference becomes a plain
        /// item.
        /// </summary>
        private static void CreateTrialResultsSubsection(XmlNode resultNode, XmlNode reportedTestTrialsNode, XmlDocument xmlDoc,
                                                         out string complianceStepDescriptor, out string units)
        {
            complianceStepDescriptor = "unknown";
            units = "unknown";
            // The Result must have a TrialResults child, as it is used with no null check.
            XmlNode nodeTrialResults = resultNode.SelectSingleNode("TrialResults");
            XmlNodeList nodeListReference = nodeTrialResults.SelectNodes("Reference");
            XmlNode nodeOutputTrialResults = XmlDocumentHelper.CreateChildElement(xmlDoc,
                                                                        reportedTestTrialsNode,
                                                                        "TrialResults");

            foreach (XmlNode nodeReference in nodeListReference)
            {
                XmlNode nodeActualDescriptor = nodeReference.SelectSingleNode("ActualDescriptor");
                XmlNode nodeOutputReference = XmlDocumentHelper.CreateChildElement(xmlDoc,
                                                                        nodeOutputTrialResults,
                                                                        "Reference");
                XmlNode nodeReportedTestTrialItems = XmlDocumentHelper.CreateChildElement(xmlDoc,
                                                                        nodeOutputReference,
                                                                        "ReportedTestTrialItems");
                XmlNode nodeReportedTestTrialComplianceItems = XmlDocumentHelper.CreateChildElement(xmlDoc,
                                                                        nodeOutputReference,
                                                                        "ReportedTestTrialComplianceItems");

                XmlNodeList nodeListTrialReferences = nodeReference.SelectNodes("TrialReferences/TrailReference");
                bool foundComplianceItemInTrialReference = false;
                // CREATE reference entry for each compliance item
                foreach (XmlNode nodeTrialReference in nodeListTrialReferences)
                {
                    XmlNode nodeTrialReferenceActualDescriptor = nodeTrialReference.SelectSingleNode("ActualDescriptor");
                    // For example, a Reference with ActualDescriptor "Voltage" and TrailReferences
                    // "Voltage" and "Current" yields one compliance item from the first and one
                    // plain item from the second. Several matching TrailReferences each become a
                    // compliance item.
                    bool isComplianceItem = (nodeTrialReferenceActualDescriptor.InnerText == nodeActualDescriptor.InnerText);
                    foundComplianceItemInTrialReference |= isComplianceItem;
                    CreateTrialResultsTrailReference(nodeActualDescriptor, isComplianceItem, nodeReference, nodeTrialReference, 
                        nodeReportedTestTrialComplianceItems, nodeReportedTestTrialItems, xmlDoc, ref complianceStepDescriptor);
                }
                // In the new schema, we always have to have the ReportedTestTrialComplianceItem
                // we will just repeat the value from the reference and use that.
                if (!foundComplianceItemInTrialReference)
                {
                    // The Reference itself is passed as both the old Reference and the trial
                    // source, so its own ActualValue, Pass, Margin and other fields fill the one
                    // compliance item.
                    CreateTrialResultsTrailReference(nodeActualDescriptor, true, nodeReference, nodeReference,
                        nodeReportedTestTrialComplianceItems, nodeReportedTestTrialItems, xmlDoc, ref complianceStepDescriptor);
                }
                // at this point we have the Reference element with the compliance and non-compliance items in it.
                // In the new schema, we also need an element for TrialNum (so we can see which number trial this reference came from)
                // and IsComplete Which means that all references/step descriptors were run for this trial.
                XmlNode nodeTrialNumSection = XmlDocumentHelper.CreateChildElement(xmlDoc,
                                                        nodeOutputReference,
                                                        "TrialNum");
                XmlNode nodeTrialNumInReferenceNode = nodeReference.SelectSingleNode("TrialNum");
                // The old Reference must have a TrialNum child, whose text is copied unchanged.
                nodeTrialNumSection.InnerText = nodeTrialNumInReferenceNode.InnerText;
                XmlNode nodeIsCompleteSection = XmlDocumentHelper.CreateChildElement(xmlDoc,
                                                        nodeOutputReference,
                                                        "IsComplete");
                nodeIsCompleteSection.InnerText = "true";// this was an item in the old schema, as it told us if this
                // reference for this trial was actually done.  Always true in the new schema.
            }
        }

        /// <summary>
        /// Appends one item, under rttciNode for a compliance item or rttiNode otherwise, filled
        /// from oldTrialReferenceNode in a fixed child order. Both kinds get ActualDescriptor,
        /// ActualValue, DoubleActualValue, IsSummaryReference, IsFixedWidthText "false", StepNum,
        /// AccumulateStatistics, ImageCaption and ReportImageDescription. LinkText, LinkFile,
        /// InsertAtFront and ImageFile appear only when the source has them. Compliance items also
        /// get Units, DoubleMargin, Margin and Passed, and they set the caller's
        /// complianceStepDescriptor.
        /// </summary>
        private static void CreateTrialResultsTrailReference(XmlNode complianceStepDescriptorNode, bool isComplianceItem, XmlNode oldReferenceNode, 
            XmlNode oldTrialReferenceNode, XmlNode rttciNode, XmlNode rttiNode, 
            XmlDocument xmlDoc,
            ref string complianceStepDescriptor)
        {
            // front end
            // is this compliance or non-compliance?
            XmlNode nodeListItem;
            if (isComplianceItem)
            {
                // Taken from the Reference's ActualDescriptor, which for a matching TrailReference
                // has the same text, and for the fallback call is the node the item is built from.
                complianceStepDescriptor = complianceStepDescriptorNode.InnerText;
                nodeListItem = XmlDocumentHelper.CreateChildElement(xmlDoc, rttciNode, "ReportedTestTrialComplianceItem");
            }
            else
            {
                nodeListItem = XmlDocumentHelper.CreateChildElement(xmlDoc, rttiNode, "ReportedTestTrialItem");
            }

            // set 2 or 3 items
            XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                    nodeListItem, 
                                                                    "ActualDescriptor", 
                                                                    oldTrialReferenceNode);
            XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                    nodeListItem,
                                                                    "ActualValue",
                                                                    oldTrialReferenceNode);
            if (isComplianceItem)
            {
                // new schema: units go with the actual value for compliance steps
                XmlTransformToEngineering.ValueAndUnits newValueAndUnits;
                // Units are derived by XmlTransformToEngineering.ValueAndUnits.Parse from the
                // whole source node, not from a single child.
                newValueAndUnits = XmlTransformToEngineering.ValueAndUnits.Parse(oldTrialReferenceNode);
                string units = newValueAndUnits.Units;
                XmlNode newUnitsSection = XmlDocumentHelper.CreateChildElementWithValue(xmlDoc,
                    nodeListItem, "Units", units);
            }
            // The created node is kept so the plain-item branch below can test its text for "NaN".
            XmlNode nodeDoubleActualValue = XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                    nodeListItem,
                                                                    "DoubleActualValue",
                                                                    oldTrialReferenceNode);
            if (oldTrialReferenceNode.SelectSingleNode("LinkText") != null)
            {
                XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                        nodeListItem,
                                                                        "LinkText",
                                                                        oldTrialReferenceNode);
            }
            if (oldTrialReferenceNode.SelectSingleNode("LinkFile") != null)
            {
                XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                        nodeListItem,
                                                                        "LinkFile",
                                                                        oldTrialReferenceNode);
            }
            if (oldTrialReferenceNode.SelectSingleNode("InsertAtFront") != null)
            {
                XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                        nodeListItem,
                                                                        "InsertAtFront",
                                                                        oldTrialReferenceNode);
            }
            // The source element named SummaryReference is copied in under the new name
            // IsSummaryReference.
            XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                    nodeListItem,
                                                                    "IsSummaryReference",
                                                                    oldTrialReferenceNode,
                                                                    "SummaryReference");
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc,
                                                                    nodeListItem,
                                                                    "IsFixedWidthText",
                                                                    "false");
            XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                    nodeListItem,
                                                                    "StepNum",
                                                                    oldTrialReferenceNode);
            if (oldTrialReferenceNode.SelectSingleNode("ImageFile") != null)
            {
                XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                        nodeListItem,
                                                                        "ImageFile",
                                                                        oldTrialReferenceNode);
            }
            if (isComplianceItem)
            {
                // this node does not exist in the old schema (Valid For: Sxx)
                XmlDocumentHelper.CreateChildElementWithValue(xmlDoc,
                                                   nodeListItem,
                                                   "AccumulateStatistics",
                                                   "true");
            }
            else // compliance items always show refs/stats
            {
                // For a plain item, AccumulateStatistics takes the text of ComputeSummaryStats,
                // but a DoubleActualValue of exactly "NaN" forces it to "false".
                XmlNode nodeAccumulateStatsSection = XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                    nodeListItem,
                                                                    "AccumulateStatistics",
                                                                    oldTrialReferenceNode,
                                                                    "ComputeSummaryStats");
                if (nodeDoubleActualValue.InnerText == "NaN")
                {
                    // we cannot accumulate stats on a unititialized actual value
                    nodeAccumulateStatsSection.InnerText = "false";
                }
            }

            XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                    nodeListItem,
                                                                    "ImageCaption",
                                                                    oldTrialReferenceNode);
            XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                    nodeListItem,
                                                                    "ReportImageDescription",
                                                                    oldTrialReferenceNode);
            if (isComplianceItem)
            {
                // DoubleMargin comes from the old Reference rather than the trial entry, so every
                // compliance item of one Reference shares that margin, while Margin is taken per
                // trial entry, with the ±100 fallback.
                XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                        nodeListItem,
                                                                        "DoubleMargin",
                                                                        oldReferenceNode);
                string newMarginValue = GetMarginFromMarginPassNode(oldTrialReferenceNode, "Margin", "Pass");
                XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, 
                                                                        nodeListItem,
                                                                        "Margin", newMarginValue);
                XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, 
                                                                        nodeListItem,
                                                                        "Passed",
                                                                        oldTrialReferenceNode,
                                                                        "Pass");
            }
        }

        /// <summary>
        /// Returns the text of marginElementName, or a pass/fail value when that element is missing
        /// or holds exactly "NaN": "100" if passElementName holds "true", and "-100" for any other
        /// text. For example, Margin "NaN" with Pass "false" gives "-100", while Margin "7.5" gives
        /// "7.5" whatever Pass holds. In the fallback case the pass element must exist, or the
        /// lookup throws.
        /// </summary>
        private static string GetMarginFromMarginPassNode(XmlNode nodeContainingMarginAndPassElements, 
            string marginElementName, string passElementName)
        {
            // use margin node if it exists.
            // if it doesn't or its value = NaN, use the pass node to determine -100 (fail) or 100 (pass)
            XmlNode nodeMargin = nodeContainingMarginAndPassElements.SelectSingleNode(marginElementName);
            if ((nodeMargin == null) || (nodeMargin.InnerText == "NaN"))
            {
                bool passed = (nodeContainingMarginAndPassElements.SelectSingleNode(passElementName).InnerText == "true");
                if (!passed)
                {
                    return "-100";
                }
                return "100";
            }
            return nodeMargin.InnerText;
        }

        /// <summary>
        /// Feeds into one ResultStat the DoubleActualValue of every old Reference whose
        /// ActualDescriptor equals complianceStepDescriptor, and writes it as mActualValueStats
        /// with OrderNum 0. Because the descriptor is the last Reference's ActualDescriptor, at
        /// least that Reference matches, so exactly one element is written whenever TrialResults
        /// has a Reference.
        /// </summary>
        private static void CreateActualValueStatsSubsection(XmlNode resultNode, XmlNode reportedTestTrialsNode, XmlDocument xmlDoc, 
                    string complianceStepDescriptor, string units)
        {
            XmlNodeList nodeListReferenceActualValues = resultNode.SelectNodes("TrialResults/Reference");
            Hashtable hashStatsPerMeasurementByActualDescriptor = new Hashtable();
            long iterNum = 0;
            foreach (XmlNode nodeReferenceActualValue in nodeListReferenceActualValues)
            {
                // add the measurement into a hashtable if it isn't already there
                string actual = nodeReferenceActualValue.SelectSingleNode("ActualDescriptor").InnerText;
                // DoubleActualValue is read from every Reference, matching or not, so each
                // Reference must have one.
                string doubleActualValue = nodeReferenceActualValue.SelectSingleNode("DoubleActualValue").InnerText;
                if (actual == complianceStepDescriptor) // only add measurements that are the compliance step
                {
                    if (!hashStatsPerMeasurementByActualDescriptor.ContainsKey(actual)) // put something into the hashtable
                    {
                        hashStatsPerMeasurementByActualDescriptor.Add(actual, new ResultStat());
                    }
                    ResultStat thisStat = (ResultStat) hashStatsPerMeasurementByActualDescriptor[actual];
                    // For example, values "1.5", "Inf" and "2" lead to AddStat(1.5),
                    // AddPositiveInfinity() and AddStat(2) on the same ResultStat; any other text
                    // goes through double.Parse.
                    if (doubleActualValue.ToLower().StartsWith(STR_POS_INF))
                    {
                        thisStat.AddPositiveInfinity();
                    }
                    else if (doubleActualValue.ToLower().StartsWith(STR_NEG_INF))
                    {
                        thisStat.AddNegativeInfinity();
                    }
                    else
                    {
                        thisStat.AddStat(double.Parse(doubleActualValue));
                    }
                }
                iterNum++;
            }
            int iter = 0;
            foreach (DictionaryEntry item in hashStatsPerMeasurementByActualDescriptor)
            {
                String actualKey = (string) item.Key;
                ResultStat stat = (ResultStat) item.Value;
                XmlNode nodeRefStat = mCreateRefStat(xmlDoc, reportedTestTrialsNode, "mActualValueStats", 
                    actualKey, stat);
                XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "OrderNum", iter.ToString());
                iter++;
            }
        }

        /// <summary>
        /// Builds one mMarginStats element (tag "Margin", OrderNum "0", Units "%") from every old
        /// Reference's DoubleMargin, with missing or "NaN" margins replaced by ±100 taken from
        /// Pass. For example, "5", "NaN" with Pass "false", and "-inf" add 5, -100 and a negative
        /// infinity. The element is written even when there is no Reference.
        /// </summary>
        private static void CreateMarginStatsSubsection(XmlNode resultNode, XmlNode reportedTestTrialsNode, XmlDocument xmlDoc)
        {
            XmlNode nodeTrialResults = resultNode.SelectSingleNode("TrialResults");
            XmlNodeList nodeListReference = nodeTrialResults.SelectNodes("Reference");
            ResultStat marginStat = new ResultStat();
            foreach (XmlNode nodeReference in nodeListReference)
            {
                string doubleMargin = GetMarginFromMarginPassNode(nodeReference, "DoubleMargin", "Pass");
                if (doubleMargin.ToLower().StartsWith(STR_POS_INF))
                {
                    marginStat.AddPositiveInfinity();
                }
                else if (doubleMargin.ToLower().StartsWith(STR_NEG_INF))
                {
                    marginStat.AddNegativeInfinity();
                }
                else
                {
                    marginStat.AddStat(double.Parse(doubleMargin));
                }
            }
            XmlNode nodeRefStat = mCreateRefStat(xmlDoc, reportedTestTrialsNode, "mMarginStats", 
                "Margin", marginStat);
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "OrderNum", "0");
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "Units", "%");
        }

        /// <summary>
        /// ReferenceStats gets one ReferenceStat per non-compliance descriptor.
        /// CreateResultsStatListSubsection fills ResultsStatList from the same old TrialResults
        /// with ResultStat elements, so the two lists hold the same figures under different element
        /// names.
        /// </summary>
        private static void CreateReferenceStatsSubsection(XmlNode resultNode, 
                            XmlNode reportedTestTrialsNode, XmlDocument xmlDoc, string complianceStepDescriptor)
        {
            XmlNode nodeReferenceStats = XmlDocumentHelper.CreateChildElement(xmlDoc,
                                                        reportedTestTrialsNode,
                                                        "ReferenceStats");
            CreateReferenceStatsContents(resultNode, complianceStepDescriptor, nodeReferenceStats, xmlDoc, "ReferenceStat");
        }

        private static void CreateResultsStatListSubsection(XmlNode resultNode, XmlNode reportedTestTrialsNode, 
            XmlDocument xmlDoc, string complianceStepDescriptor)
        {
			// the name should be result statistics section
			XmlNode nodeResultsStatList = XmlDocumentHelper.CreateChildElement(xmlDoc,
                                                        reportedTestTrialsNode,
                                                        "ResultsStatList");
            CreateReferenceStatsContents(resultNode, complianceStepDescriptor, nodeResultsStatList, xmlDoc, "ResultStat");
        }

        /// <summary>
        /// Groups the DoubleActualValue of every TrailReference under every old Reference by its
        /// ActualDescriptor, leaving out the compliance step descriptor and values that are exactly
        /// "NaN", and writes one newNodeName element per descriptor. OrderNum counts in Hashtable
        /// enumeration order, which is not guaranteed to follow document order.
        /// </summary>
        private static void CreateReferenceStatsContents(XmlNode resultNode, 
            string complianceStepDescriptor, XmlNode referenceStatsNode, 
            XmlDocument xmlDoc, string newNodeName)
        {
            XmlNodeList nodeListReferences = resultNode.SelectNodes("TrialResults/Reference");
            Hashtable hashReferenceStatsPerDescriptor = new Hashtable();
            long iterNum = 0;
            foreach (XmlNode nodeReference in nodeListReferences)
            {
                // build a structure of reference stats for each unique actual descriptor (measurement)
                XmlNodeList nodeListTrialReferences = nodeReference.SelectNodes("TrialReferences/TrailReference");
                foreach (XmlNode nodeTrialReference in nodeListTrialReferences)
                {
                    string actualDescriptor = nodeTrialReference.SelectSingleNode("ActualDescriptor").InnerText;
                    string trialReferenceDoubleActualValue = nodeTrialReference.SelectSingleNode("DoubleActualValue").InnerText;
                    // For example, with compliance descriptor "Voltage", TrailReferences Current
                    // "0.2", Current "NaN" and Temp "inf" give a Current stat holding only 0.2 and
                    // a Temp stat holding one positive infinity.
                    if ((actualDescriptor != complianceStepDescriptor) && (trialReferenceDoubleActualValue != "NaN"))
                    {
                        if (!hashReferenceStatsPerDescriptor.ContainsKey(actualDescriptor)) // put something into the hashtable
                        {
                            hashReferenceStatsPerDescriptor.Add(actualDescriptor, new ResultStat());
                        }
                        ResultStat thisStat = (ResultStat) hashReferenceStatsPerDescriptor[actualDescriptor];
                        if (trialReferenceDoubleActualValue.ToLower().StartsWith(STR_POS_INF))
                        {
                            thisStat.AddPositiveInfinity();
                        }
                        else if (trialReferenceDoubleActualValue.ToLower().StartsWith(STR_NEG_INF))
                        {
                            thisStat.AddNegativeInfinity();
                        }
                        else
                        {
                            thisStat.AddStat(double.Parse(trialReferenceDoubleActualValue));
                        }
                    }
                }
                iterNum++;
            }
            int iter = 0;
            foreach (DictionaryEntry item in hashReferenceStatsPerDescriptor)
            {
                String actualDescriptorKey = (string) item.Key;
                ResultStat stat = (ResultStat) item.Value;
                XmlNode nodeRefStat = mCreateRefStat(xmlDoc, referenceStatsNode, newNodeName, 
                    actualDescriptorKey, stat);
                // this new schema wants an order num
                XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeRefStat, "OrderNum", iter.ToString());
                iter++;
            }
        }

        /// <summary>
        /// Adds TrialSummary after ReportedTestTrials, summarising the old TrialResults/Reference
        /// entries. It counts References whose Pass is "false", picks as the worst trial the one
        /// with the smallest DoubleMargin, and records that trial's Margin, ActualValue and
        /// one-based number. NumTrials and NumStoredTrials are both the number of References, and
        /// NumPassedTrials is that number minus the failures.
        /// </summary>
        private static void mCreateTrialSummarySection(XmlDocument xmlDoc, XmlNode resultNode)
        {
            XmlNode newTrialSummaryNode = XmlDocumentHelper.CreateChildElementAfterFirst(xmlDoc, resultNode, "ReportedTestTrials", "TrialSummary");
            XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, newTrialSummaryNode, "Pass", resultNode);
            XmlNodeList nodeListReference = resultNode.SelectNodes("TrialResults/Reference");
            int trialsFailed = 0;
            double trialMargin = POS_INF;
            double trialMarginDouble = POS_INF; // Start this way so the first result is always lowest
            long trialNum = 0;
            string actualDescriptor = string.Empty;
            string actualValue = string.Empty;
            // with the margin abstraction to produce -100/100 values when the margin is not filled in,
            // we really don't need to do the be branching for a "TrialResults" section that we don't need
            foreach (XmlNode nodeReference in nodeListReference)
            {
                // Every Reference needs TrialNum (parsable as a long) and Pass children;
                // ActualValue is read whenever the Reference becomes the worst so far.
                long nextTrialNum = long.Parse(nodeReference.SelectSingleNode("TrialNum").InnerText);
                if (nodeReference.SelectSingleNode("Pass").InnerText == "false")
                {
                    trialsFailed++;
                }
                double nextMargin = double.Parse(GetMarginFromMarginPassNode(nodeReference, "Margin", "Pass"));
                string strNextMarginDouble = GetMarginFromMarginPassNode(nodeReference, "DoubleMargin", "Pass");
                double nextMarginDouble;
                // For the comparison only, infinite margins count as 1.0 and -1.0. For example,
                // 0.3 (trial 0), "NaN" with Pass "false" (trial 1) and "-inf" (trial 2) compare as
                // 0.3, -100 and -1.0, so trial 1 is the worst and WorstTrialNumOneBased is "2".
                if (strNextMarginDouble.ToLower().StartsWith(STR_POS_INF))
                {
                    nextMarginDouble = 1.0;
                }
                else if (strNextMarginDouble.ToLower().StartsWith(STR_NEG_INF))
                {
                    nextMarginDouble = -1.0;
                }
                else
                {
                    nextMarginDouble = double.Parse(strNextMarginDouble);
                }
                // The strict less-than keeps the earliest Reference when margins tie.
                if (nextMarginDouble < trialMarginDouble)
                {
                    trialMargin = nextMargin;
                    trialMarginDouble = nextMarginDouble;
                    trialNum = nextTrialNum;
                    actualValue = nodeReference.SelectSingleNode("ActualValue").InnerText;
                }
                // SummaryActualDescriptor comes from the Reference with TrialNum 0, or from the
                // last such Reference if several have it, and stays empty when none does.
                if (nextTrialNum == 0)
                {
                    // this is the first one, remember its value
                    actualDescriptor = nodeReference.SelectSingleNode("ActualDescriptor").InnerText;
                }
            }
            
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTrialSummaryNode, "NumFailedTrials", trialsFailed.ToString());
            // this number has never been correct and will not be correct until it is time for calcuations like correlation
            // we will tell the front end to ignore it for now.
            long actualNumTrialResults = nodeListReference.Count;
            // With no Reference, NumTrials and NumStoredTrials are "0", WorstTrialNumOneBased is
            // "1", and Margin and DoubleMargin carry the text of the POS_INF starting value.
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTrialSummaryNode, "NumTrials", actualNumTrialResults.ToString());
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTrialSummaryNode, "WorstTrialNumOneBased", (trialNum + 1).ToString());
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTrialSummaryNode, "NumStoredTrials", nodeListReference.Count.ToString());

            // this is from the old schema...
            XmlDocumentHelper.CreateChildElementWithValueFromNode(xmlDoc, newTrialSummaryNode, "SummaryPassed", resultNode, "Pass");
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTrialSummaryNode, "SummaryActualDescriptor", actualDescriptor);
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTrialSummaryNode, "Margin", trialMargin.ToString());
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTrialSummaryNode, "SummaryActualValue", actualValue);
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTrialSummaryNode, "DoubleMargin", trialMarginDouble.ToString());
            XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, newTrialSummaryNode, "NumPassedTrials", 
                (actualNumTrialResults - trialsFailed).ToString());

        }

        /// <summary>
        /// Reads the Result's NumTrials; it throws when the element is missing or its text is not
        /// an integer that fits a long.
        /// </summary>
        private static long GetNumTrialsFromResult(XmlNode resultNode)
        {
            XmlNode nodeNumTrials = resultNode.SelectSingleNode("NumTrials");
            long num = long.Parse(nodeNumTrials.InnerText);
            return num;
        }

        /// <summary>
        /// Splits text into a leading number and trailing units. Exact "infinity" or "-infinity",
        /// in any letter case, come back lower-cased with empty units.
        /// </summary>
        private static AlphaNumericValue ParseAlphaNumericValue(string textToModify)
        {
			AlphaNumericValue avn;
			// Both fields are set first because a struct local must be definitely assigned before
			// it is returned.
			avn.Value = default(string);
			avn.Units = default(string);

            if (textToModify.ToLower() == STR_POS_INFINITY)
            {
                avn.Value = STR_POS_INFINITY;
                avn.Units = "";
            }
            else if (textToModify.ToLower() == STR_NEG_INFINITY)
            {
                avn.Value = STR_NEG_INFINITY;
                avn.Units = "";
            }
	        else
	        {
		        // The pattern takes optional whitespace, an optional sign, digits, dots and
		        // commas, an optional exponent and trailing whitespace; everything after it
		        // becomes Units. For example, "  -1.5e3 mV" gives Value "  -1.5e3 " and Units
		        // "mV". Every part is optional, so the match always succeeds, leaving Value empty
		        // or whitespace when no number leads the text.
		        avn.Value = Regex.Match(textToModify, @"^\s*[-+]?[0-9.,]*([eE][-+]?[0-9]+)?\s*").Value; 
		        avn.Units = textToModify.Substring(avn.Value.Length);
	        }
			return avn;
        }

		/// <summary>
		/// Builds ReportedTestTrials under the Result, copies TrialResults into it and deletes the
		/// original. It then splits each copied Reference into compliance and plain items, computes
		/// margin and actual value statistics, and appends a TrialSummary holding NumTrials.
		/// </summary>
		private static void mOldToNewTestResult(XmlDocument xmlDoc, XmlNode node)
		{
			// create the reported test trials section;
			XmlNode nodeReportedTestTrials =
				XmlDocumentHelper.CreateChildElement(xmlDoc, node, "ReportedTestTrials");

			// move the trial results after. 
			XmlDocumentHelper.CopyNodeListAndRenameTo(xmlDoc, node,
				"TrialResults", "TrialResults", nodeReportedTestTrials);

			// now remove the old /Result/EngrResult/
			XmlDocumentHelper.DeleteChildNode(node, "TrialResults");

			// *************** TEST RESULT DATA ************

			// get the list of references
			XmlNodeList nodeListReferences = nodeReportedTestTrials.SelectNodes("TrialResults/Reference");

			// for each reference convert the txt_result to new schema
			XmlDocumentHelper.TransformNodeList(xmlDoc, nodeListReferences, dlgtOldToNewTestTrialResult);

			// nodeListReferences was selected under the new ReportedTestTrials, so the statistics
			// read the transformed References.
			mComputeSummaryStats(xmlDoc, nodeReportedTestTrials, nodeListReferences);

			// *************** TRIAL SUMMARY  ************
			XmlNode nodeTrialSummary = XmlDocumentHelper.CreateChildElement(xmlDoc, node, "TrialSummary");

			string strNumTrials = XmlDocumentHelper.GetChildElementText(node, "NumTrials");
			int numTrials = int.Parse(strNumTrials);
			// A NumTrials of 0 or below is written as 1: "0" gives "1" and "3" stays "3".
			// int.Parse throws for text that does not fit an int.
			numTrials = Math.Max(1, numTrials);
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeTrialSummary, "NumTrials", numTrials.ToString());
		}

		/// <summary>
		/// Builds statistics from every Reference's DoubleMargin, tagged "Margin", and from every
		/// Reference's DoubleActualValue, tagged "ActualValue", both under nodeReportedTestTrials.
		/// </summary>
		private static void mComputeSummaryStats(XmlDocument xmlDoc, XmlNode nodeReportedTestTrials, XmlNodeList allTrialResults)
		{
			mComputeAndCreateRefStat(xmlDoc, nodeReportedTestTrials, "TrialResults/Reference/DoubleMargin", 
				nodeReportedTestTrials, "mMarginStats", "Margin");

			mComputeAndCreateRefStat(xmlDoc, nodeReportedTestTrials, "TrialResults/Reference/DoubleActualValue",
				nodeReportedTestTrials, "mActualValueStats", "ActualValue");
		}

		/// <summary>
		/// Selects values with sXPathValueList relative to nodeResult and reduces them through
		/// mComputeStats to a ResultStat tagged sRefStatTag.
		/// </summary>
		private static void mComputeAndCreateRefStat(XmlDocument xmlDoc, XmlNode nodeResult, string sXPathValueList,
			XmlNode newParent, string sRefstatElementName, string sRefStatTag)
		{
			XmlNodeList nodeValues = nodeResult.SelectNodes(sXPathValueList);
			ResultStat refStat = mComputeStats(nodeValues, sRefStatTag);
		}

		/// <summary>
		/// Creates a ResultStat with refStatTag as its first two constructor arguments and an empty
		/// third, then adds each node's text. Text starting with "inf" or "-inf", ignoring case,
		/// goes to the infinity methods, and anything else goes through double.Parse, which throws
		/// on non-numeric text. An empty list yields a ResultStat to which nothing was added.
		/// </summary>
		private static ResultStat mComputeStats(XmlNodeList nodeValues, string refStatTag)
		{
			ResultStat refStat = new ResultStat(refStatTag, refStatTag, string.Empty);
			foreach (XmlNode nodeValue in nodeValues)
			{
				if (nodeValue.InnerText.ToLower().StartsWith(STR_POS_INF))
				{
					refStat.AddPositiveInfinity();
				}
				else if (nodeValue.InnerText.ToLower().StartsWith(STR_NEG_INF))
				{
					refStat.AddNegativeInfinity();
				}
				else
				{
					double value = double.Parse(nodeValue.InnerText);
					refStat.AddStat(value);
				}
			}
			return refStat;
		}

		// this function fixes up ReportedTestTrialComplianceItems and ReportedTestTrialItems
		private static void mTransformOldToNewReportedTestTrialItem(XmlDocument xmlDoc, XmlNode nodeItem)
		{
			// fix up ReportedTestTrialComplianceItem by renameing Pass node
			string sDoubleMargin = XmlDocumentHelper.GetChildXPathElementText(nodeItem, "../../DoubleMargin");

			// sDoubleMargin was read before any change through "../../DoubleMargin", which climbs
			// from the item past its items container to the Reference, so each item ends up with
			// its Reference's margin. The four renames map the old child names to the new ones.
			XmlDocumentHelper.RenameChildNode(xmlDoc, nodeItem, "SummaryReference", "IsSummaryReference");
			XmlDocumentHelper.RenameChildNode(xmlDoc, nodeItem, "Pass", "Passed");
            XmlDocumentHelper.RenameChildNode(xmlDoc, nodeItem, "code", "IsFixedWidthText");
            XmlDocumentHelper.RenameChildNode(xmlDoc, nodeItem, "ComputeSummaryStats", "AccumulateStatistics");
			// Now set the double margin with the value from the result
			XmlNode nodeDoubleMargin = nodeItem.SelectSingleNode("DoubleMargin");
			// The if governs only the deletion: the item's own DoubleMargin, if any, is removed,
			// and one holding the Reference's value is always created below.
			if (nodeDoubleMargin != null)
			XmlDocumentHelper.DeleteChildNode(nodeItem, "DoubleMargin");
			XmlDocumentHelper.CreateChildElementWithValue(xmlDoc, nodeItem, "DoubleMargin", sDoubleMargin);
		}

		// this function transforms one TrialResult into a list of
		// ReportedTestTrialComplianceItems and
		// a list of ReportTestTrialItems
		private static void mTransformOldToNewTestTrialResult(XmlDocument xmlDoc, XmlNode nodeTrialResult)
		{

			// *************** REPORTED TEST TRIAL COMPLIANCE ITEM DATA ************

			// create the reported test trial compliance item node;
			XmlNode nodeComplianceItems = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeTrialResult,
								"ReportedTestTrialComplianceItems");

			// move the reported test trial result items node after. 
			XmlDocumentHelper.CopyNodeListAndRenameTo(xmlDoc, nodeTrialResult, 
				"TrialReferences/TrailReference[string(Margin)]",
				"ReportedTestTrialComplianceItem", nodeComplianceItems);

			// Only TrailReference entries whose Margin has non-empty text, tested by XPath
			// string(Margin), become compliance items. Entries without a Margin or with an empty
			// one go to ReportedTestTrialItems through the not(...) test below, so each entry
			// lands in exactly one of the two lists.
			XmlNodeList nodeListReportedTestTrialComplianceItems = nodeComplianceItems.SelectNodes("ReportedTestTrialComplianceItem");

			// for each reportedTestTrialComplianceItem convert to new schema
			XmlDocumentHelper.TransformNodeList(xmlDoc, nodeListReportedTestTrialComplianceItems, dlgtTransformOldToNewReportedTestTrialItem);

			// *************** REPORTED TEST TRIAL ITEM DATA ************

			// create the reported test trial item node;
			XmlNode nodeReportedTestTrialItems = XmlDocumentHelper.CreateChildElement(xmlDoc, nodeTrialResult,
								"ReportedTestTrialItems");

			// move the reported test trial result items node after. 
			XmlDocumentHelper.CopyNodeListAndRenameTo(xmlDoc, nodeTrialResult, "TrialReferences/TrailReference[not(string(Margin))]",
				"ReportedTestTrialItem", nodeReportedTestTrialItems);

			// Plain items get the same renaming and DoubleMargin pass as the compliance items.
			XmlNodeList nodeListReportedTestTrialItems = nodeReportedTestTrialItems.SelectNodes("ReportedTestTrialItem");

			// for each reportedTestTrialComplianceItem convert to new schema
			XmlDocumentHelper.TransformNodeList(xmlDoc, nodeListReportedTestTrialItems, dlgtTransformOldToNewReportedTestTrialItem);
		}

		// computes max number of trials in the whole tester output report
		public static int MaxNumTrialsInReport(XmlDocument xmlDoc)
		{
			// Meaningful only after TransformDocument, because NumStoredTrials is written by
			// mCreateTrialSummarySection. The largest value is taken from the ResultStat's Max and
			// cast to int, which drops any fraction.
			XmlNodeList nodeListNumStoredTrialsElements = xmlDoc.DocumentElement.SelectNodes(
				"TestResults/Result/TrialSummary/NumStoredTrials");
			ResultStat storedTrialsStat = mComputeStats(nodeListNumStoredTrialsElements, String.Empty);
			int value = (int)storedTrialsStat.Max;
			return value;
		}
		#endregion

        /// <summary>
        /// Result of ParseAlphaNumericValue: Value holds the numeric prefix text, including any
        /// surrounding whitespace the pattern took, and Units holds the rest of the string.
        /// </summary>
        private struct AlphaNumericValue
        {
            public string Value;
            public string Units;
        }
    }
	
}
