using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;
using RalroTra;

namespace TestStepLib.Transforms
{
	/// <summary>
	/// Transforms report documents of data format LegacyVersionExplicitTrials to
	/// LegacyVersionEngineeringUnits. The old format wrote numeric actual values as plain
	/// numbers followed by their units ("0.0125 V", "1.234E-09 s"); the new one writes them in
	/// engineering notation with an SI prefix, the way the reporter formats them now
	/// ("12.5mV", "1.234ns"), keeping the significant digits that were written. Values with
	/// units in the trial summary tables are changed the same way.
	/// </summary>
	public class XmlTransformToEngineering
	{
		private const string ACTUAL_VALUE = "ActualValue";
		private const string DOUBLE_ACTUAL_VALUE = "DoubleActualValue";
		private const int MAX_SIGNIFICANT_DIGITS = 15;

		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtActualValueToEngineering = mActualValueToEngineering;
		private static readonly XmlDocumentHelper.NodeTransformDelegate dlgtTableValueToEngineering = mTableValueToEngineering;

		public static void TransformEngineeringDocument(XmlDocument xmlDoc)
		{
			XmlNode nodeRoot = xmlDoc.DocumentElement;

			// The results, their references and the references of each trial all hold an ActualValue.
			XmlNodeList valueOwners = nodeRoot.SelectNodes("descendant::TestResults/Result/descendant-or-self::*[" + ACTUAL_VALUE + "]");
			XmlDocumentHelper.TransformNodeList(xmlDoc, valueOwners, dlgtActualValueToEngineering);

			XmlNodeList tableValues = nodeRoot.SelectNodes(
				"descendant::TestResults/Result/TrialSummaryTables/TrialSummaryTable/Rows/Row/Columns/Column/Name");
			XmlDocumentHelper.TransformNodeList(xmlDoc, tableValues, dlgtTableValueToEngineering);
		}

		private static void mActualValueToEngineering(XmlDocument xmlDoc, XmlNode nodeOwner)
		{
			XmlNode nodeValue = nodeOwner.SelectSingleNode(ACTUAL_VALUE);
			NumberText number;
			if (mTryParseNumberText(nodeValue.InnerText, out number) && mIsFinite(number.Value))
			{
				nodeValue.InnerText = mFormatEngineering(number.Value, number.SignificantDigits) + number.Rest;
			}
		}

		// Only cells that are a number with units or in exponent notation: counts and labels stay.
		private static void mTableValueToEngineering(XmlDocument xmlDoc, XmlNode nodeCell)
		{
			NumberText number;
			if (mTryParseNumberText(nodeCell.InnerText, out number) && mIsFinite(number.Value) &&
				(number.Rest.Length > 0 || number.HasExponent))
			{
				nodeCell.InnerText = mFormatEngineering(number.Value, number.SignificantDigits) + number.Rest;
			}
		}

		private static string mFormatEngineering(double value, int significantDigits)
		{
			return string.Format(PrecisionEngineeringFormatter.Default, "{0:At" + significantDigits + "}", value);
		}

		private static bool mIsFinite(double value)
		{
			return !double.IsNaN(value) && !double.IsInfinity(value);
		}

		#region Number text

		// A number as written in a report, and what follows it.
		private struct NumberText
		{
			public double Value;
			public int SignificantDigits;
			public bool HasExponent;
			public string Rest;
		}

		// "[sign]digits[.digits][E[sign]digits] [rest]", or infinity or NaN followed by the rest.
		private static bool mTryParseNumberText(string text, out NumberText number)
		{
			number = new NumberText();
			number.Rest = string.Empty;
			if (text == null)
			{
				return false;
			}
			text = text.Trim();

			Match special = Regex.Match(text, @"^([-+]?)(infinity|inf|nan)(?![a-z])\s*(.*)$", RegexOptions.IgnoreCase);
			if (special.Success)
			{
				string word = special.Groups[2].Value.ToLower();
				number.Value = word == "nan" ? double.NaN :
					(special.Groups[1].Value == "-" ? double.NegativeInfinity : double.PositiveInfinity);
				number.SignificantDigits = 1;
				number.Rest = special.Groups[3].Value.Trim();
				return true;
			}

			string separator = Regex.Escape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
			Match match = Regex.Match(text,
				@"^(?<mantissa>[-+]?(?:\d+(?:" + separator + @"\d*)?|" + separator + @"\d+))(?:[eE](?<exponent>[-+]?\d+))?\s*(?<rest>.*)$");
			if (!match.Success)
			{
				return false;
			}
			string mantissa = match.Groups["mantissa"].Value;
			string exponent = match.Groups["exponent"].Value;
			double value;
			if (!double.TryParse(mantissa + (exponent.Length > 0 ? "E" + exponent : string.Empty),
				NumberStyles.Float, CultureInfo.CurrentCulture, out value))
			{
				return false;
			}

			string digits = Regex.Replace(mantissa, @"\D", string.Empty).TrimStart('0');
			number.Value = value;
			number.SignificantDigits = Math.Max(1, Math.Min(MAX_SIGNIFICANT_DIGITS, digits.Length));
			number.HasExponent = exponent.Length > 0;
			number.Rest = match.Groups["rest"].Value.Trim();
			return true;
		}

		#endregion

		/// <summary>
		/// The actual value of a result or reference element (its ActualValue child) as a number
		/// and its units.
		/// </summary>
		public class ValueAndUnits
		{
			private string mUnits = string.Empty;
			private double mDoubleValue = double.NaN;

			/// <summary>The units without an SI prefix, e.g. "V"; empty when there are none.</summary>
			public string Units
			{
				get { return mUnits; }
			}

			/// <summary>The value in those units; NaN when the actual value is not a number.</summary>
			public double DoubleValue
			{
				get { return mDoubleValue; }
			}

			/// <summary>
			/// The actual value of the element as written in engineering notation ("12.5mV"):
			/// its DoubleActualValue when it has one.
			/// </summary>
			public static ValueAndUnits Parse(XmlNode node)
			{
				return Parse(node, true);
			}

			/// <summary>
			/// The actual value of the element. engineeringText: the text may carry an SI prefix before
			/// its units ("12.5mV"), and the element's DoubleActualValue, when it has one, is the value
			/// and settles whether a leading letter is a prefix; false: the text is a plain number
			/// followed by its units ("0.0125 V"), as the formats before LegacyVersionEngineeringUnits
			/// wrote it.
			/// </summary>
			public static ValueAndUnits Parse(XmlNode node, bool engineeringText)
			{
				ValueAndUnits result = new ValueAndUnits();
				double known = double.NaN;
				XmlNode nodeDouble = node.SelectSingleNode(DOUBLE_ACTUAL_VALUE);
				if (engineeringText && nodeDouble != null &&
					!double.TryParse(nodeDouble.InnerText.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out known))
				{
					known = double.NaN;
				}
				result.mDoubleValue = known;

				XmlNode nodeValue = node.SelectSingleNode(ACTUAL_VALUE);
				NumberText number;
				if (nodeValue == null || !mTryParseNumberText(nodeValue.InnerText, out number))
				{
					return result;
				}

				double value = number.Value;
				string units = number.Rest;
				if (engineeringText && units.Length > 0 && mIsSiPrefix(units[0]))
				{
					double prefixed = value * Math.Pow(10, PrecisionEngineeringFormatter.GetExponent(units[0]));
					bool isPrefix = double.IsNaN(known) ? units.Length > 1 : mIsCloser(prefixed, value, known);
					if (isPrefix)
					{
						value = prefixed;
						units = units.Substring(1);
					}
				}
				result.mUnits = units;
				if (double.IsNaN(result.mDoubleValue))
				{
					result.mDoubleValue = value;
				}
				return result;
			}

			private static bool mIsSiPrefix(char letter)
			{
				// The formatter's prefix table is filled when its first instance is made.
				return PrecisionEngineeringFormatter.Default != null && PrecisionEngineeringFormatter.IsSiPrefix(letter);
			}

			// Whether a is nearer to target than b, by ratio (the two readings differ by powers of 1000).
			private static bool mIsCloser(double a, double b, double target)
			{
				if (target == 0 || double.IsInfinity(target))
				{
					return Math.Abs(a - target) < Math.Abs(b - target);
				}
				return Math.Abs(Math.Log10(Math.Abs(a / target))) < Math.Abs(Math.Log10(Math.Abs(b / target)));
			}
		}
	}
}
