/*
 * Splits one text command line into a command name, a query flag and a list of parameters. Parse
 * resets the state kept on the instance, then walks the trimmed line one character at a time
 * through a ParseState machine. mHandleParameterDelimiter picks the next state, mFinishParameter
 * moves the text gathered so far into Parameters, and the final checks reject an unclosed quote.
 * Results stay in the instance fields until the next Parse call, so read Command, IsQuery and
 * Parameters only after Parse returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Agilent.Infiniium.AppFW.Remote.Exceptions;


namespace RalroTra
{
  /// <summary>
  /// New ARSL command parser
  /// </summary>
  public class ArslParser
  {
    #region Enums
    /// <summary>
    /// Where the parser is in the line: the command name, the gap before a parameter, or inside a
    /// bare, single-quoted or double-quoted parameter.
    /// </summary>
    private enum ParseState
    {
      READING_COMMAND,
      LOOKING_FOR_PARAMETER_START,
      READING_SPACE_DELIMITED_PARAMETER,
      READING_SINGLE_QUOTE_DELIMITED_PARAMETER,
      READING_DOUBLE_QUOTE_DELIMITED_PARAMETER
    }
    #endregion Enums

    #region Constants
    public static readonly string MSG_COMMAND_STARTS_WITH_ILLEGAL_CHAR =
      "Command cannot start with parameter delimiters: space, single quote (') or double quote(\")";

    private static readonly char COMMENT = '#';
    private static readonly char DOUBLE_QUOTE = '"';
    public static readonly string MSG_PARAMETER_MISSING_CLOSING_DOUBLE_QUOTE =
      "The last parameter is missing its closing double quote.";
    public static readonly string MSG_PARAMETER_MISSING_CLOSING_SINGLE_QUOTE =
      "The last parameter is missing its closing single quote.";
    private static readonly char QUERY = '?';
    private static readonly char SINGLE_QUOTE = '\'';
    private static readonly char SPACE = ' ';

    /// <summary>
    /// Filled once by the static constructor with space, single quote and double quote as
    /// one-character strings, which mIsParameterDelimiter looks up.
    /// </summary>
    private static readonly List<string> sParameterDelimiters;
    #endregion Constants

    #region Properties

    public string Command
    {
      get { return mCommand; }
    }

    public List<string> Parameters
    {
      get { return mParameters; }
    }

    public bool IsQuery
    {
      get { return mIsQuery; }
    }

    public static List<string> ParameterDelimiters
    {
      get { return sParameterDelimiters; }
    }

    public static string QueryIndicator
    {
      get { return QUERY.ToString(); }
    }

    public static string CommentIndicator
    {
      get { return COMMENT.ToString(); }
    }
    #endregion Properties

    #region Fields
    /// <summary>
    /// Parameters returns this same list, and mReset clears it at the start of every Parse, so a
    /// list kept from an earlier parse changes with the next one.
    /// </summary>
    private readonly List<string> mParameters = new List<string>();
    private string mCommand = string.Empty;
    private string mCurrentParameter;
    private bool mIsQuery;

    private ParseState mParseState;
    #endregion Fields

    #region Constructors
    static ArslParser()
    {
      sParameterDelimiters = new List<string>();
      sParameterDelimiters.Add(SPACE.ToString());
      sParameterDelimiters.Add(SINGLE_QUOTE.ToString());
      sParameterDelimiters.Add(DOUBLE_QUOTE.ToString());
    }
    #endregion Constructors

    #region Public methods
    /// <summary>
    /// Convert a text command into command and parameters
    /// </summary>
    /// <param name="commandLine"></param>
    public void Parse(string commandLine)
    {
      // Clears the previous parse so a reused instance starts in READING_COMMAND with no command,
      // no parameters and no query flag.
      mReset();

      if (!string.IsNullOrEmpty(commandLine))
      {
        commandLine = commandLine.Trim();
      }

      // Null, empty or whitespace-only input returns here with Command and Parameters left empty.
      if (string.IsNullOrEmpty(commandLine))
      {
        return;
      }
      StringReader reader = new StringReader(commandLine);
      bool isFirstChar = true;
      // Reading stops once a '?' has been seen, so anything after it is dropped; for example "FOO?
      // 1" gives Command FOO, IsQuery true and no parameters.
      while (reader.Peek() != -1 && !mIsQuery)
      {
        char currentChar = (char)reader.Read();
        if (isFirstChar)
        {
          // Only a '#' as the first character after trimming makes the whole line a comment; a '#'
          // later in the line is ordinary text.
          if (currentChar == COMMENT)
          {
            return;
          }

          isFirstChar = false;
        }

        switch (mParseState)
        {
          case ParseState.READING_COMMAND:
            if (mIsParameterDelimiter(currentChar))
            {
              // Command is empty only at the first character, so this rejects a line that starts
              // with a quote, since leading spaces were already trimmed.
              if (string.IsNullOrEmpty(Command))
              {
                // The first char was a parameter delimiter
                throw new ArslCommandException(MSG_COMMAND_STARTS_WITH_ILLEGAL_CHAR);
              }
              mHandleParameterDelimiter(currentChar);
            }
            else if (currentChar == QUERY)
            {
              mIsQuery = true;
            }
            else
            {
              mCommand += currentChar;
            }
            break;
          case ParseState.LOOKING_FOR_PARAMETER_START:
            if (mIsParameterDelimiter(currentChar))
            {
              mHandleParameterDelimiter(currentChar);
            }
            else
            {
              mCurrentParameter += currentChar;
              // A non-delimiter starts a bare parameter that runs until the next space or quote.
              mParseState = ParseState.READING_SPACE_DELIMITED_PARAMETER;
            }
            break;
          case ParseState.READING_SPACE_DELIMITED_PARAMETER:
            if (mIsParameterDelimiter(currentChar))
            {
              // A quote right after bare text ends that parameter and opens a quoted one, so a'b'
              // gives two parameters.
              mFinishParameter();
              mHandleParameterDelimiter(currentChar);
            }
            else
            {
              mCurrentParameter += currentChar;
            }
            break;
          case ParseState.READING_SINGLE_QUOTE_DELIMITED_PARAMETER:
            if (currentChar == SINGLE_QUOTE)
            {
              // The closing quote ends the parameter even when it is empty, so '' adds an empty
              // string. Example: MEAS 'a b' 3 gives Command MEAS and parameters "a b" and "3".
              mFinishParameter();
              mParseState = ParseState.LOOKING_FOR_PARAMETER_START;
            }
            else
            {
              mCurrentParameter += currentChar;
            }
            break;
          case ParseState.READING_DOUBLE_QUOTE_DELIMITED_PARAMETER:
            if (currentChar == DOUBLE_QUOTE)
            {
              mFinishParameter();
              mParseState = ParseState.LOOKING_FOR_PARAMETER_START;
            }
            else
            {
              mCurrentParameter += currentChar;
            }
            break;
          default:
            throw new ArgumentOutOfRangeException("Unhandled Parse State: " + mParseState);
        }
      }
      // Ending inside a quoted state means the last quote was never closed.
      if (mParseState == ParseState.READING_SINGLE_QUOTE_DELIMITED_PARAMETER)
      {
        throw new ArslCommandException(MSG_PARAMETER_MISSING_CLOSING_SINGLE_QUOTE);
      }
      if (mParseState == ParseState.READING_DOUBLE_QUOTE_DELIMITED_PARAMETER)
      {
        throw new ArslCommandException(MSG_PARAMETER_MISSING_CLOSING_DOUBLE_QUOTE);
      }
      if (!string.IsNullOrEmpty(mCurrentParameter))
      {
        // Command line has a final unquoted parameter
        Parameters.Add(mCurrentParameter);
      }
    }
    #endregion Public methods

    #region Private methods

    /// <summary>
    /// Initialize for a new parse
    /// </summary>
    private void mReset()
    {
      mCommand = string.Empty;
      mParameters.Clear();
      mCurrentParameter = string.Empty;
      mParseState = ParseState.READING_COMMAND;
      mIsQuery = false;
    }

    private void mFinishParameter()
    {
      Parameters.Add(mCurrentParameter);
      mCurrentParameter = string.Empty;
    }

    /// <summary>
    /// A space only waits for the next parameter; a quote opens the matching quoted state, where
    /// only that same quote ends the parameter, so spaces and the other quote are kept as text.
    /// </summary>
    private void mHandleParameterDelimiter(char currentChar)
    {
      if (currentChar == SPACE)
      {
        mParseState = ParseState.LOOKING_FOR_PARAMETER_START;
      }
      if (currentChar == SINGLE_QUOTE)
      {
        mParseState = ParseState.READING_SINGLE_QUOTE_DELIMITED_PARAMETER;
        return;
      }

      if (currentChar == DOUBLE_QUOTE)
      {
        mParseState = ParseState.READING_DOUBLE_QUOTE_DELIMITED_PARAMETER;
      }
    }

    private static bool mIsParameterDelimiter(char currentChar)
    {
      return ParameterDelimiters.Contains(currentChar.ToString());
    }
    #endregion Private methods
  }
}
