// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// SCPI text helpers: splitting program messages, short forms of headers, number formats.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ScopeSim
{
    public static class Scpi
    {
        /// <summary>The Infiniium answer for a value that cannot be measured.</summary>
        public const double NotMeasured = 9.99999E+37;
        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>The suffix multipliers of numbers, from 1E18 down to 1E-18 in steps of 1E3 (none for 1E0).</summary>
        static readonly string[] Multipliers = { "EX", "PE", "T", "G", "MA", "K", "", "M", "U", "N", "P", "F", "A" };

        /// <summary>Splits text at a separator that is not inside '...' or "..." quotes; parts are trimmed.</summary>
        public static List<string> Split(string text, char separator)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            char quote = '\0';
            foreach (char c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == separator)
                {
                    parts.Add(current.ToString().Trim());
                    current.Length = 0;
                    continue;
                }
                current.Append(c);
            }
            parts.Add(current.ToString().Trim());
            return parts;
        }

        /// <summary>The arguments of a command, split at commas; an empty text gives none.</summary>
        public static List<string> Args(string text)
        {
            return text.Trim().Length == 0 ? new List<string>() : Split(text, ',');
        }

        /// <summary>Short form of one node: TIMebase->TIM, CHANNEL1->CHAN1 (4 letters, 3 if the 4th is a vowel).</summary>
        public static string ShortNode(string node)
        {
            int end = node.Length;
            while (end > 0 && char.IsDigit(node[end - 1]))
                end--;
            string word = node.Substring(0, end).ToUpperInvariant();
            if (word.Length > 4)
                word = word.Substring(0, "AEIOU".IndexOf(word[3]) >= 0 ? 3 : 4);
            return word + node.Substring(end);
        }

        /// <summary>Short form of a header without ':' in front and without '?'; common commands (*IDN) stay.</summary>
        public static string ShortHeader(string header)
        {
            header = header.Trim().TrimStart(':').ToUpperInvariant();
            if (header.StartsWith("*"))
                return header;
            string[] nodes = header.Split(':');
            for (int i = 0; i < nodes.Length; i++)
                nodes[i] = ShortNode(nodes[i]);
            return string.Join(":", nodes);
        }

        public static bool IsIdentifier(string text)
        {
            return Regex.IsMatch(text, "^[A-Za-z]+[0-9]*$");
        }

        /// <summary>How a setting is kept: words in short form (WINDOW->WIND), ON/OFF as 1/0, the rest as sent.</summary>
        public static string NormalizeValue(string args)
        {
            List<string> parts = Args(args);
            for (int i = 0; i < parts.Count; i++)
                parts[i] = NormalizeWord(parts[i]);
            return string.Join(",", parts.ToArray());
        }

        public static string NormalizeWord(string word)
        {
            if (!IsIdentifier(word))
                return word;
            string upper = word.ToUpperInvariant();
            return upper == "ON" ? "1" : upper == "OFF" ? "0" : ShortNode(word);
        }

        public static string Unquote(string text)
        {
            text = text.Trim();
            if (text.Length < 2 || (text[0] != '"' && text[0] != '\'') || text[text.Length - 1] != text[0])
                return text;
            string q = text[0].ToString();
            return text.Substring(1, text.Length - 2).Replace(q + q, q);
        }

        public static string Quote(string text)
        {
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// A number as the Infiniium takes it: exponent form, or with a suffix multiplier (28000m = 0.028K = 28E-3K = 28):
        /// EX, PE, T, G, MA (mega), K, M (milli), U, N, P, F, A, in either case.
        /// </summary>
        public static bool TryNumber(string text, out double value)
        {
            text = Unquote(text ?? string.Empty);
            Match suffix = Regex.Match(text, @"^([+-]?(\d+\.?\d*|\.\d+)(E[+-]?\d+)?)\s*(EX|PE|MA|[TGKMUNPFA])$", RegexOptions.IgnoreCase);
            if (suffix.Success)
            {
                if (!double.TryParse(suffix.Groups[1].Value, NumberStyles.Float, Inv, out value))
                    return false;
                value *= Math.Pow(10, 18 - 3 * Array.IndexOf(Multipliers, suffix.Groups[4].Value.ToUpperInvariant()));
                return !double.IsInfinity(value);
            }
            return double.TryParse(text, NumberStyles.Float, Inv, out value) && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>A number as the sim answers it: invariant culture, exponent form, up to 12 digits.</summary>
        public static string Fmt(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || Math.Abs(value) >= NotMeasured)
                return "9.99999E+37";
            return value == 0 ? "0" : value.ToString("0.###########E+00", Inv);
        }

        public static string FmtInt(long value)
        {
            return value.ToString(Inv);
        }

        /// <summary>True for ON and for numbers other than 0.</summary>
        public static bool IsTrue(string value)
        {
            double d;
            return TryNumber(value, out d) ? d != 0 : (value ?? string.Empty).Trim().ToUpperInvariant() == "ON";
        }
    }
}
