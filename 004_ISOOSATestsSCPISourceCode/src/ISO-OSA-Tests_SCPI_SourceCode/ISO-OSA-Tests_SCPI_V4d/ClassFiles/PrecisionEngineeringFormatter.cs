using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace RalroTra
{
  /// <summary>
  /// A custom format class that constrains output to engineering notation or returns SI prefix relative values.
  /// Typical instantiation of this class is through a formatted string for a user interface display of numeric values.
  /// </summary>
  public class PrecisionEngineeringFormatter : ICustomFormatter, IFormatProvider
  {
    #region Public Constants

    private const Int32 s_defaultSignificantDigits = 4;

    #endregion

    #region Private Attributes

    #region SiPrefix Class

    /// <summary>
    /// A private class representing an SiPrefix
    /// </summary>
    private class SiPrefix
    {
      public char Prefix;
      public int Exponent;

      public SiPrefix(char prefix, int exponent)
      {
        Prefix = prefix;
        Exponent = exponent;
      }
    }
    #endregion

    private static Hashtable mSiPrefixes = new Hashtable();

    #region Class Static Fields
    /// <summary>
    /// Stores a default instance of the PrecisionEngineeringFormatter.
    /// </summary>
    private static PrecisionEngineeringFormatter s_defaultEngFormatter;
    #endregion

    #endregion

    /// <summary>
    /// Constructor.
    /// </summary>
    public PrecisionEngineeringFormatter()
    {
      mSiPrefixes.Clear();
      mSiPrefixes.Add('y', new SiPrefix('y', -24));
      mSiPrefixes.Add('z', new SiPrefix('z', -21));
      mSiPrefixes.Add('a', new SiPrefix('a', -18));
      mSiPrefixes.Add('f', new SiPrefix('f', -15));
      mSiPrefixes.Add('p', new SiPrefix('p', -12));
      mSiPrefixes.Add('n', new SiPrefix('n', - 9));
      mSiPrefixes.Add('µ', new SiPrefix('µ', -6));
      mSiPrefixes.Add('u', new SiPrefix('u', -6));
      mSiPrefixes.Add('m', new SiPrefix('m', -3));

      mSiPrefixes.Add('E', new SiPrefix('E', 18));
      mSiPrefixes.Add('Z', new SiPrefix('Z', 21));
      mSiPrefixes.Add('Y', new SiPrefix('Y', 24));
      mSiPrefixes.Add('P', new SiPrefix('P', 15));
      mSiPrefixes.Add('T', new SiPrefix('T', 12));
      mSiPrefixes.Add('G', new SiPrefix('G', 9));
      mSiPrefixes.Add('M', new SiPrefix('M', 6));
      mSiPrefixes.Add('k', new SiPrefix('k', 3));
    }
        
    #region Interface ICustomFormatter Members
    string ICustomFormatter.Format(string format, object arg, IFormatProvider formatProvider)
    {
      if (arg == null)
        throw new ArgumentNullException("arg");

      // return as a string if null/empty format
      if (format == null || format.Length == 0)
        return string.Format("{0}", arg);

      // return using the default format if not a valid format
      if (!IsValidFormat(format))
      {
        if (arg is IFormattable)
          return ((IFormattable)arg).ToString(format, null);
        else
          return arg.ToString();
      }

      int significantDigits = GetSignificantDigits(format);

      // auto-significant digits on Ptn format.  Default to 4 otherwise.
      if (format[0] != 'P' && significantDigits == 0)
        throw new System.FormatException("Significant Digits out of range");

      double number = Convert.ToDouble(arg);

      // Infinity and NaN cannot be formatted
      if (Double.IsNaN(number) || Double.IsInfinity(number))
        return number.ToString();

      char baseChr = (format[0] == 'm') ? 'e' : 'E';

      // auto-significant digits on Ptn format
      if (format[0] == 'P')
      {
        int exponent = 0;
        const int maxSigDigits = 7;
        if (number == 0)
        {
          exponent = 0;
        }
        else
        {
          double exp = Math.Log10(Math.Abs(number));
          if (exp >= 0)
          {
            exponent = (int) exp;
          }
          else
          {
            exponent = (int)Math.Floor(exp);
          }
        }
        significantDigits = exponent - significantDigits + 1;
        significantDigits = Math.Max(1, significantDigits);
        significantDigits = Math.Min(maxSigDigits, significantDigits);
      }

      String fmt = String.Format("{{0:{0}{1}}}", baseChr, (significantDigits - 1));
      String rawText = String.Format(fmt, number);

      // remove any trailing Exponent text (i.e. ".123E+009" should be ".123")

      string removeNumberExponent = rawText.Substring(rawText.Length - 5, 2);
      double numericValue = number;

      try
      {
        numericValue = Double.Parse(rawText);
      }
      catch
      {
      }

      Int32 exponent2;
      Int32 firstDigit;
      bool positiveExponent;
      
      if (numericValue == 0) // first digit is 0-9, we need to align to ^3
      {
        positiveExponent = true;
        exponent2 = 0;
        firstDigit = 0;
      }
      else
      {
        double expval = Math.Log10(Math.Abs(numericValue));
        
        if (expval >= 0)
        {
          positiveExponent = true;
          exponent2 = (int)expval;
          firstDigit = exponent2 % 3;
        }
        else
        {
          positiveExponent = false;
          exponent2 = (int)Math.Abs(Math.Floor(expval));
          int firstDigitOffset = exponent2 % 3;
          firstDigit = (firstDigitOffset == 0) ? 0 : 3 - firstDigitOffset;
        }
      }

      // manipulate the numeric part

      StringBuilder engNumText = new StringBuilder(rawText.Substring(0, rawText.Length - 5));

      string localDecimalSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
      int oldIndexOfDecimal = rawText.IndexOf(localDecimalSeparator);
      if (oldIndexOfDecimal != -1)
      {
        int newIndexOfDecimal = oldIndexOfDecimal + firstDigit;
        engNumText.Remove(oldIndexOfDecimal, localDecimalSeparator.Length);

        if (newIndexOfDecimal < (engNumText.Length))
          engNumText.Insert(newIndexOfDecimal, localDecimalSeparator);
      }

      // prepend 0s if shifted decimal position exceeds the current number of significant digits

      int prependCount = Math.Max(0, (firstDigit - significantDigits + 1));
      if (prependCount > 0)
      {
        String prependPadding = new String('0', prependCount);
        engNumText.Append(prependPadding);
      }
            

      // add the exponent (handle positive and negative exponent values)

      if (positiveExponent)
      {
        exponent2 -= firstDigit;
      }
      else
      {
        exponent2 += firstDigit;
      }

      // shape the exponent according to the format 

      string suffix = string.Empty;
      int realExponent = exponent2 * (positiveExponent ? 1 : -1);

      string formatChars = GetFormatChars(format);
      if (("PA").Contains(formatChars.Substring(0, 1)) && ExponentInSiRange(realExponent))
      {
        if (formatChars.Length == 1)
          suffix = " ";
        suffix += GetSiPrefixAbbreviation(realExponent);
      }
      else if (formatChars.Substring(0, 1) == "S" && ExponentInSiRange(realExponent))
      {
        if (formatChars.Length == 1)
          suffix = " ";
        suffix += GetSiPrefix(realExponent);
      }
      else if (formatChars.Length == 2) // means a lower case or capital 'e' has been requested
      {
        if (positiveExponent)
          removeNumberExponent = removeNumberExponent.Substring(0, 1);

        suffix = string.Format("{0}{1}", removeNumberExponent, exponent2);
      }
      else
      {
        suffix = string.Format("{0}{1:000}", removeNumberExponent, exponent2);
      }

      engNumText.Append(suffix);

      return engNumText.ToString();
    }
    #endregion

    #region Public Static Methods

    /// <summary>
    /// Unformats a value, converting it into its raw value.
    /// For example:
    /// Unformat("123.456k") = "123456"
    /// </summary>
    /// <param name="formattedValue"></param>
    /// <returns></returns>
    public string Unformat(string formattedValue)
    {
      if (formattedValue.ToLower().Equals("infinity"))
        return formattedValue;

      if (formattedValue.ToLower().Equals("-infinity"))
        return formattedValue;

      char chr = formattedValue[formattedValue.Length - 1];

      SiPrefix sip = mSiPrefixes[chr] as SiPrefix;
      if (sip == null)
        return formattedValue;  // then formattedValue does not end in an si pre fix letter

      formattedValue = formattedValue.Substring(0, formattedValue.Length - 1);

      double val = double.Parse(formattedValue);

      int absval = Math.Abs(sip.Exponent);
      double exp = Math.Pow(10, absval);
      double newval;
      if (sip.Exponent > 0)
      {
        newval = val*= exp;
      }
      else
      {
        newval = val /= exp;
      }
      return newval.ToString();
    }

    #endregion


    #region Private Methods
    private bool ExponentInSiRange(Int32 exponent)
    {
      return !(exponent > 24 || exponent < -24);
    }

    /// <summary>
    /// Extracts the letters from the supplied format input.
    /// </summary>
    private string GetFormatChars(string format)
    {
      StringBuilder chars = new StringBuilder();
      foreach (char chr in format)
      {
        if (Char.IsLetter(chr))
          chars.Append(chr);
      }
      
      return chars.ToString();
    }

    /// <summary>
    /// Extracts the length value from the supplied format input.
    /// </summary>
    private int GetSignificantDigits(string format)
    {
      StringBuilder number = new StringBuilder();
      foreach (char chr in format)
      {
        if (Char.IsDigit(chr) || chr == '-' || chr == '+')
          number.Append(chr);
      }
      string numberStr = number.ToString();
      if (numberStr.Length > 0)
        return Int32.Parse(numberStr);
      else
        return s_defaultSignificantDigits;
    }

    public static string GetSiPrefix(Int32 exponent)
    {
      switch (exponent)
      {
        case -24:
          return "yocto";
        case -21:
          return "zepto";
        case -18:
          return "atto";
        case -15:
          return "femto";
        case -12:
          return "pico";
        case -9:
          return "nano";
        case -6:
          return "micro";
        case -3:
          return "milli";
        case 0:
          return string.Empty;
        case +3:
          return "kilo";
        case +6:
          return "mega";
        case +9:
          return "giga";
        case +12:
          return "tera";
        case +15:
          return "peta";
        case +18:
          return "exa";
        case +21:
          return "zetta";
        case +24:
          return "yotta";
      }

      return string.Empty;
    }

    public static bool IsSiPrefix(char chr)
    {
      return mSiPrefixes[chr] != null;
    }

    public static int GetExponent(char chr)
    {
      SiPrefix pref = (SiPrefix) mSiPrefixes[chr];
      if (pref == null)
        return 0;
      return pref.Exponent;
    }


    public string GetSiPrefixAbbreviation(Int32 exponent)
    {
      switch (exponent)
      {
        case -24:
          return "y";
        case -21:
          return "z";
        case -18:
          return "a";
        case -15:
          return "f";
        case -12:
          return "p";
        case -9:
          return "n";
        case -6:
          return "µ";
        case -3:
          return "m";
        case 0:
          return string.Empty;
        case +3:
          return "k";
        case +6:
          return "M";
        case +9:
          return "G";
        case +12:
          return "T";
        case +15:
          return "P";
        case +18:
          return "E";
        case +21:
          return "Z";
        case +24:
          return "Y";
      }

      return string.Empty;
    }

    /// <summary>
    /// Checks to see if format consists solely of the following letters:
    /// M, m, Mt, mt, A, S, At, St, Pt
    /// </summary>
    /// <param name="format"></param>
    /// <returns></returns>
    private bool IsValidFormat(string format)
    {
      bool bIsValid = false;

      string formatChars = GetFormatChars(format);

      switch (string.IsInterned(formatChars))
      {
        case "M":
        case "m":
        case "Mt":
        case "mt":
        case "A":
        case "S":
        case "At":
        case "St":
        case "Pt":
          bIsValid = true;
          break;
      }

      return bIsValid;
    }
    #endregion

    #region IFormatProvider Members

    object IFormatProvider.GetFormat(Type formatType)
    {
      if (formatType == typeof(ICustomFormatter))
        return this;
      else
        return null;
    }
    #endregion

    #region Class Properties
    /// <summary>
    /// Returns a thread-safe autocreated default engineering formatter.
    /// </summary>
    public static PrecisionEngineeringFormatter Default
    {
      get
      {
        if (s_defaultEngFormatter == null)
        {
          lock (typeof(PrecisionEngineeringFormatter))
          {
            if (s_defaultEngFormatter == null)
            {
              s_defaultEngFormatter = new PrecisionEngineeringFormatter();
            }
          }
        }
        return s_defaultEngFormatter;
      }
    }
    #endregion

    #region Class Static Fields
    /// <summary>
    /// Stores an static instance of the PrecisionEngineeringFormatter.
    /// </summary>
    private static PrecisionEngineeringFormatter sStaticFormatter = new PrecisionEngineeringFormatter();
    #endregion
  }
}
