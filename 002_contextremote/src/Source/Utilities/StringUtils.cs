/*
 * Static string helpers with no shared state: GDI+ text measurement and pixel-based line wrapping,
 * prefix and suffix trimming, loose numeric comparison, case-insensitive splitting around a
 * marker, quoting, CSV joining and splitting MessageBoxButtons names. Wrapping runs from
 * WrapLongLines, which measures each line with GetTextDimensions and hands over-wide lines to
 * mWrapLongLine. That method grows a row one character at a time and then lets
 * mAdjustLineWrapToAvoidWordSplit move characters back to the last allowed break character.
 */
namespace Agilent.Infiniium.AppFW.Remote {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;

    /// <summary>
    /// Assorted string helpers.
    /// </summary>
    [Browsable(false)]
    public class StringUtils {
        /// <summary>
        /// Measures the text as drawn with the given graphics and font.
        /// </summary>
        public static TextDimensions GetTextDimensions(string text, Graphics graphics, Font font) {
            if (string.IsNullOrEmpty(text)) {
                return new TextDimensions(0, 0);
            }
            // The measured size includes the width of the two added characters, and any trailing
            // spaces of the input are no longer at the end of the measured text.
            text += "XX";
            RectangleF bounds = new RectangleF(0f, 0f, 1000f, 1000f);
            StringFormat format = new StringFormat();
            CharacterRange[] ranges = new CharacterRange[] { new CharacterRange(0, text.Length) };
            format.SetMeasurableCharacterRanges(ranges);
            Region[] regions = graphics.MeasureCharacterRanges(text, font, bounds, format);
            // The result is passed as the bottom edge plus one and the right edge plus one, each
            // truncated to int; the text is laid out inside a 1000 by 1000 box.
            bounds = regions[0].GetBounds(graphics);
            return new TextDimensions((int)(bounds.Bottom + 1f), (int)(bounds.Right + 1f));
        }

        /// <summary>
        /// Counts the occurrences of a pattern in the text.
        /// </summary>
        public static int NumInstances(string text, string pattern) {
            if (string.IsNullOrEmpty(pattern)) {
                return 0;
            }
            int count = 0;
            // Each search restarts one character after the previous match, so overlapping matches
            // are counted: "aa" in "aaa" gives 2.
            for (int start = 0; text.IndexOf(pattern, start) >= 0; start = text.IndexOf(pattern, start) + 1) {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Removes the prefix from the start of the text if present.
        /// </summary>
        public static string TrimStart(string text, string prefix) {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(prefix)) {
                return text;
            }
            if (text.Length < prefix.Length) {
                return text;
            }
            // The `!=` test is ordinal and case-sensitive, and at most one copy of the prefix is
            // removed: ("abab", "ab") gives "ab".
            string head = text.Substring(0, prefix.Length);
            if (head != prefix) {
                return text;
            }
            return text.Substring(prefix.Length, text.Length - prefix.Length);
        }

        /// <summary>
        /// Removes the suffix from the end of the text if present.
        /// </summary>
        public static string TrimEnd(string text, string suffix) {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(suffix)) {
                return text;
            }
            if (text.Length < suffix.Length) {
                return text;
            }
            // As with TrimStart, the match is case-sensitive and only one copy of the suffix is
            // removed.
            string tail = text.Substring(text.Length - suffix.Length, suffix.Length);
            if (tail != suffix) {
                return text;
            }
            return text.Substring(0, text.Length - suffix.Length);
        }

        public static string ReplaceLineBreaksWithSpaces(string message) {
            // "\r" is dropped first, so both "\r\n" and a lone "\n" become two spaces.
            return message.Replace("\r", string.Empty).Replace("\n", "  ");
        }

        /// <summary>
        /// Splits lines wider than maxLength into several rows.
        /// </summary>
        public static List<string> WrapLongLines(List<string> lines, int maxLength, Graphics graphics, Font font) {
            List<string> result = new List<string>();
            foreach (string line in lines) {
                TextDimensions dimensions = GetTextDimensions(line, graphics, font);
                // A line that fits, including an empty one, is kept unchanged; only wider lines
                // are split.
                if (dimensions.Width <= maxLength) {
                    result.Add(line);
                }
                else {
                    List<string> rows = mWrapLongLine(line, maxLength, graphics, font);
                    foreach (string row in rows) {
                        result.Add(row);
                    }
                }
            }
            return result;
        }

        public static string SingleQuote(string textToQuote) {
            return "'" + textToQuote + "'";
        }

        public static string DoubleQuote(string textToQuote) {
            return "\"" + textToQuote + "\"";
        }

        private static List<string> mWrapLongLine(string line, int maxLength, Graphics graphics, Font font) {
            List<string> rows = new List<string>();
            if (string.IsNullOrEmpty(line)) {
                return rows;
            }
            string row = string.Empty;
            // Every pass adds at least one character to the row, because an empty row measures 0
            // wide, so the loop always ends.
            while (line.Length > 0) {
                // The loop stops only after the row has become wider than maxLength, so a row that
                // leaves it usually holds one character too many.
                while (line.Length > 0 && GetTextDimensions(row, graphics, font).Width <= maxLength) {
                    mTransferHeadCharToAnotherTail(ref line, ref row);
                }
                // If no break character is found, the row keeps the character that made it
                // overflow. An empty line and a too-narrow maxLength can both yield rows wider
                // than maxLength.
                if (GetTextDimensions(row, graphics, font).Width > maxLength) {
                    mAdjustLineWrapToAvoidWordSplit(ref line, ref row);
                }
                rows.Add(row);
                row = string.Empty;
            }
            return rows;
        }

        private static void mAdjustLineWrapToAvoidWordSplit(ref string line, ref string row) {
            // The scan works on copies so that the original split can be kept when no break point
            // exists. Example: row "hello wor" with line "ld" becomes row "hello " and line
            // "world".
            string newLine = line;
            string newRow = row;
            while (newRow.Length > 0 && !mIsAllowedLineWrapChar(newRow[newRow.Length - 1])) {
                mTransferTailCharToAnotherHead(ref newRow, ref newLine);
            }
            // A row that would be empty or only whitespace is rejected and the caller's strings
            // stay as they were.
            if (newRow.Trim().Length == 0) {
                return;
            }
            line = newLine;
            row = newRow;
        }

        private static void mTransferHeadCharToAnotherTail(ref string losingString, ref string gainingString) {
            // Both helpers need a non-empty losing string; callers check Length before calling.
            gainingString = gainingString + losingString[0];
            losingString = losingString.Substring(1, losingString.Length - 1);
        }

        private static void mTransferTailCharToAnotherHead(ref string losingString, ref string gainingString) {
            gainingString = losingString[losingString.Length - 1] + gainingString;
            losingString = losingString.Substring(0, losingString.Length - 1);
        }

        private static bool mIsAllowedLineWrapChar(char c) {
            if (c == ' ') {
                return true;
            }
            if (c == '-') {
                return true;
            }
            if (c == '.') {
                return true;
            }
            if (c == '?') {
                return true;
            }
            if (c == '!') {
                return true;
            }
            if (c == '.') {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares two strings as numbers; returns null if either does not look numeric.
        /// </summary>
        public static bool? CompareNumerically(string value1, string value2) {
            // "E" is accepted because the check lowercases each character. Signs, dots and "e" may
            // appear anywhere, so "1-2" passes here and is then rejected by double.Parse.
            if (!mIsLikelyNumeric(value1)) {
                return null;
            }
            if (!mIsLikelyNumeric(value2)) {
                return null;
            }
            try {
                // An empty string passes the character check because its loop never runs, then
                // double.Parse throws FormatException and null is returned. Parsing uses the
                // current culture.
                double number1 = double.Parse(value1);
                double number2 = double.Parse(value2);
                // Exact double equality: "1.0" and "1" compare true.
                return number1 == number2;
            }
            catch (FormatException) {
                return null;
            }
        }

        private static bool mIsLikelyNumeric(string value) {
            for (int i = 0; i < value.Length; i++) {
                // char.IsNumber also accepts non-ASCII digits and numeric symbols, which
                // double.Parse may then reject.
                char c = value.ToLower()[i];
                if (!mIsNumericRelatedChar(c)) {
                    return false;
                }
            }
            return true;
        }

        private static bool mIsNumericRelatedChar(char c) {
            if (char.IsNumber(c)) {
                return true;
            }
            if (c == '.') {
                return true;
            }
            if (c == '-') {
                return true;
            }
            if (c == '+') {
                return true;
            }
            if (c == 'e') {
                return true;
            }
            return false;
        }

        public static List<string> EnumToStrings(Type enumType) {
            List<string> names = new List<string>();
            // One name is added per value that Enum.GetValues returns, in that order.
            foreach (object value in Enum.GetValues(enumType)) {
                names.Add(value.ToString());
            }
            return names;
        }

        public static string ReplaceIllegalFileNameChars(string fullPath) {
            // Path separators and the drive colon are replaced too, so "C:\a.txt" becomes "C
            // a.txt", a single name rather than a path.
            char[] illegalChars = new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
            string result = fullPath;
            foreach (char c in illegalChars) {
                result = result.Replace(c, ' ');
            }
            return result;
        }

        /// <summary>
        /// Returns the text before the first (case-insensitive) occurrence of textFollowingResult.
        /// </summary>
        public static string GetTextPreceding(string completeText, string textFollowingResult) {
            if (string.IsNullOrEmpty(completeText)) {
                return completeText;
            }
            // The index comes from the lowercased copy and is applied to the original text. A null
            // marker throws.
            int index = completeText.ToLower().IndexOf(textFollowingResult.ToLower());
            if (index < 0) {
                // When the marker is missing, the whole text is returned, while GetTextFollowing
                // returns an empty string in the same case.
                return completeText;
            }
            string result = completeText.Substring(0, index);
            return result;
        }

        /// <summary>
        /// Returns the text after the first (case-insensitive) occurrence of textPrecedingResult.
        /// </summary>
        public static string GetTextFollowing(string completeText, string textPrecedingResult) {
            if (string.IsNullOrEmpty(completeText)) {
                return completeText;
            }
            int index = completeText.ToLower().IndexOf(textPrecedingResult.ToLower());
            if (index < 0) {
                return string.Empty;
            }
            int precedingLength = textPrecedingResult.Length;
            // The original marker length is used to skip past the match: ("Key=Value", "key=")
            // gives "Value".
            int start = index + precedingLength;
            string result = completeText.Substring(start, completeText.Length - start);
            return result;
        }

        public static string StringListToCSV(List<string> list) {
            string csv = string.Empty;
            foreach (string item in list) {
                csv = csv + item + ",";
            }
            // TrimEnd removes every trailing comma, so trailing empty items vanish as well: ["a",
            // ""] gives "a".
            csv = csv.TrimEnd(new char[] { ',' });
            return csv;
        }

        public static string ReplaceMultiSpaceSegementsWithSingleSpace(string s) {
            if (string.IsNullOrEmpty(s)) {
                return s;
            }
            // Repeated replacement is needed because one pass turns four spaces into two. Leading
            // and trailing spaces are then trimmed.
            while (s.Contains("  ")) {
                s = s.Replace("  ", " ");
            }
            return s.Trim();
        }

        /// <summary>
        /// Splits a MessageBoxButtons name such as "OKCancel" into its button names.
        /// </summary>
        public static List<string> ParseMessageBoxButtonNames(string messageBoxButtons) {
            List<string> names = new List<string>();
            string name = string.Empty;
            // Each uppercase letter starts a new name, and lowercase letters extend the current
            // one. "YesNoCancel" gives Yes, No, Cancel.
            for (int i = 0; i < messageBoxButtons.Length; i++) {
                char c = messageBoxButtons[i];
                if (char.IsUpper(c)) {
                    if (string.IsNullOrEmpty(name)) {
                        name = name + c;
                    }
                    else if (name == "O" && c == 'K') {
                        names.Add("OK");
                        name = string.Empty;
                    }
                    else {
                        names.Add(name);
                        name = c.ToString();
                    }
                }
                else {
                    name = name + c;
                }
            }
            // The last name has no following capital to close it, so it is added here.
            if (!string.IsNullOrEmpty(name)) {
                names.Add(name);
            }
            return names;
        }
    }
}
