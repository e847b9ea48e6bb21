// Stand-in for the oscilloscope (a Keysight Infiniium) used for tries and tests; not a real instrument.
// SCPI text helpers: splitting program messages, short forms of headers, number formats.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ScopeSim
{
    public static class Scpi
    {
        /// <summary>The Infiniium answer for a value that cannot be measured.</summary>
        public const double NotMeasured = 9.99999E+37;

        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Splits text at a separator that is not inside '...' or "..." quotes.</summary>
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
                    {
                        quote = '\0';
                    }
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

        /// <summary>The arguments of a command, split at commas; an empty text gives no arguments.</summary>
        public static List<string> Args(string text)
        {
            if (text.Trim().Length == 0)
            {
                return new List<string>();
            }
            return Split(text, ',');
        }

        /// <summary>Short form of one header node: TIMebase->TIM, CHANNEL1->CHAN1.</summary>
        public static string ShortNode(string node)
        {
            int end = node.Length;
            while (end > 0 && char.IsDigit(node[end - 1]))
            {
                end--;
            }
            string word = node.Substring(0, end).ToUpperInvariant();
            string number = node.Substring(end);
            if (word.Length > 4)
            {
                word = "AEIOU".IndexOf(word[3]) >= 0 ? word.Substring(0, 3) : word.Substring(0, 4);
            }
            return word + number;
        }

        /// <summary>Short form of a whole header (no leading ':' and no '?'). Common commands stay as they are.</summary>
        public static string ShortHeader(string header)
        {
            header = header.Trim().TrimStart(':');
            if (header.StartsWith("*"))
            {
                return header.ToUpperInvariant();
            }
            string[] nodes = header.Split(':');
            for (int i = 0; i < nodes.Length; i++)
            {
                nodes[i] = ShortNode(nodes[i]);
            }
            return string.Join(":", nodes);
        }

        public static bool IsIdentifier(string text)
        {
            if (text.Length == 0 || !char.IsLetter(text[0]))
            {
                return false;
            }
            int i = 0;
            while (i < text.Length && char.IsLetter(text[i]))
            {
                i++;
            }
            while (i < text.Length && char.IsDigit(text[i]))
            {
                i++;
            }
            return i == text.Length;
        }

        /// <summary>
        /// The form a setting is kept in: words become their short form (WINDOW->WIND, CHANNEL1->CHAN1),
        /// ON/OFF become 1/0, numbers and quoted strings stay as sent.
        /// </summary>
        public static string NormalizeValue(string args)
        {
            List<string> parts = Args(args);
            for (int i = 0; i < parts.Count; i++)
            {
                parts[i] = NormalizeWord(parts[i]);
            }
            return string.Join(",", parts.ToArray());
        }

        public static string NormalizeWord(string word)
        {
            if (!IsIdentifier(word))
            {
                return word;
            }
            string upper = word.ToUpperInvariant();
            if (upper == "ON")
            {
                return "1";
            }
            if (upper == "OFF")
            {
                return "0";
            }
            return ShortNode(word);
        }

        public static string Unquote(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && (text[0] == '"' || text[0] == '\'') && text[text.Length - 1] == text[0])
            {
                string q = text[0].ToString();
                return text.Substring(1, text.Length - 2).Replace(q + q, q);
            }
            return text;
        }

        public static string Quote(string text)
        {
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        public static bool TryNumber(string text, out double value)
        {
            text = Unquote(text ?? string.Empty);
            return double.TryParse(text, NumberStyles.Float, Inv, out value) && !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>A number as the sim answers it: invariant, exponent form, up to 12 digits.</summary>
        public static string Fmt(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || Math.Abs(value) >= Scpi.NotMeasured)
            {
                return "9.99999E+37";
            }
            if (value == 0)
            {
                return "0";
            }
            return value.ToString("0.###########E+00", Inv);
        }

        public static string FmtInt(long value)
        {
            return value.ToString(Inv);
        }

        /// <summary>True for 1/ON (any case) and numbers other than 0.</summary>
        public static bool IsTrue(string value)
        {
            double d;
            if (TryNumber(value, out d))
            {
                return d != 0;
            }
            return value.Trim().ToUpperInvariant() == "ON";
        }
    }
}
