/*
 * Talks SCPI to one instrument over a plain TCP socket. Commands go out as ASCII lines ending in a
 * newline. Answers are read byte by byte, through a 64 KiB receive buffer and a small state
 * machine that finds where each answer ends and skips newlines inside IEEE 488.2 "#" blocks.
 * Output connects on first use, throws away any unread answer before sending, and marks a command
 * holding '?' as awaiting an answer; Query then reads until that answer ends. CheckErrors drains
 * the instrument's error queue after a command, and most I/O exceptions carry a log of the last 32
 * actions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using RalroTra.Utilities;

namespace RalroTra
{
    /// <summary>
    /// An I/O session with one instrument. It talks SCPI over a TCP socket to the
    /// host and port that a SiclDevice describes; a SICL LAN address "lan[host]:inst0"
    /// is reached on that host and SiclDevice.Port.
    /// </summary>
    public class Sicl
    {
        /// <summary>
        /// Called with the error number and the error report when an instrument reports an error.
        /// </summary>
        public delegate void ErrorCallback(int error, string message);

        /// <summary>
        /// Set while the user has stopped the run; a read that waits on the instrument gives up.
        /// </summary>
        public static bool UserStopped;

        /// <summary>
        /// When false, instrument errors found by CheckOutput are handed to the callback only.
        /// </summary>
        public static bool sReportErrors = true;

        /// <summary>
        /// mAddHistory drops the oldest entry once more than this many are kept.
        /// </summary>
        private const int HISTORY_LENGTH = 32;
        /// <summary>
        /// Caps the error-queue reads of one check at 50, so an instrument that never reports "no
        /// error" cannot keep the loop running forever.
        /// </summary>
        private const int MAX_ERRORS_READ = 50;
        /// <summary>
        /// 100000 µs is 100 ms, so UserStopped and the timeout are checked about ten times a second
        /// while waiting.
        /// </summary>
        private const int POLL_MICROSECONDS = 100000;

        private readonly SiclDevice mDevice;
        private readonly List<string> mHistory = new List<string>();
        /// <summary>
        /// Bytes from mBufferPos up to mBufferLen have been received but not yet handed out by
        /// mNextByte.
        /// </summary>
        private readonly byte[] mBuffer = new byte[65536];
        private Socket mSocket;
        private int mBufferPos;
        private int mBufferLen;
        private long mTimeout;
        /// <summary>
        /// A nesting count: CheckErrors does nothing while it is above zero.
        /// </summary>
        private int mSuspendCount;
        private bool mFailOnIclearTimeout = true;
        private string mLastCommand = string.Empty;

        // The state of the response message being read.
        private enum ReadState { MessageStart, Line, BlockDigitCount, BlockDigits, BlockData, BlockEnd }
        /// <summary>
        /// Output sets this to 1 rather than adding to it, so at most one answer is ever tracked as
        /// unread.
        /// </summary>
        private int mPendingResponses;
        private ReadState mReadState = ReadState.MessageStart;
        /// <summary>
        /// Header digits still to read, and the block length built from them; in BlockData, the
        /// data bytes still to come.
        /// </summary>
        private int mBlockDigitsLeft;
        private long mBlockBytesLeft;

        public Sicl(SiclDevice device)
        {
            mDevice = device;
            mTimeout = device.DefaultTimeoutMs;
        }

        /// <summary>Gets/sets the I/O timeout in milliseconds.</summary>
        public long Timeout
        {
            get { return mTimeout; }
            set { mTimeout = value; }
        }

        /// <summary>Whether a device clear that times out is an error.</summary>
        public bool FailOnIclearTimeout
        {
            get { return mFailOnIclearTimeout; }
            set { mFailOnIclearTimeout = value; }
        }

        /// <summary>The instrument's frame version; 0 when the instrument family has none.</summary>
        public int FrameVersion
        {
            get
            {
                // Each read of this property sends a query; the first run of digits in the answer
                // is the result, for example "+3\n" gives 3.
                HardwareProfile profile = Utils.HostHardwareProfile;
                if (!profile.HasFrameVersions)
                {
                    return 0;
                }
                Match match = Regex.Match(Query(profile.FrameVersionQuery), @"\d+");
                return match.Success ? int.Parse(match.Value) : 0;
            }
        }

        /// <summary>
        /// Opens the connection to the instrument, closing any earlier one.
        /// </summary>
        public void Connect()
        {
            // Closing first also resets the buffer and read state, so bytes from an old connection
            // never mix into the new one.
            Close();
            string host = mGetHost();
            int port = mDevice.Port;
            // A VISA socket resource such as "TCPIP0::host::5025::SOCKET" carries its own port,
            // which replaces mDevice.Port; the host still comes from mGetHost.
            Match socketAddress = Regex.Match(mDevice.FormattedAddress ?? string.Empty, @"^TCPIP\d*::([^:]+)::(\d+)::SOCKET$", RegexOptions.IgnoreCase);
            if (socketAddress.Success)
            {
                port = int.Parse(socketAddress.Groups[2].Value);
            }
            mAddHistory("connect " + host + ":" + port);
            Exception error = null;
            // At least one attempt is made even when RetryConnectCount is zero or negative, and
            // each attempt uses a fresh socket.
            for (int attempt = 0; attempt < Math.Max(1, mDevice.RetryConnectCount); attempt++)
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    IAsyncResult result = socket.BeginConnect(host, port, null, null);
                    // WaitOne takes an int, so a longer timeout is capped at int.MaxValue
                    // milliseconds.
                    if (!result.AsyncWaitHandle.WaitOne((int)Math.Min(mTimeout, int.MaxValue)))
                    {
                        throw new SiclIOTimeoutException("Timed out connecting to " + host + ":" + port);
                    }
                    socket.EndConnect(result);
                    // Turns off Nagle's algorithm so each short command line is sent at once
                    // instead of being held back.
                    socket.NoDelay = true;
                    mSocket = socket;
                    return;
                }
                catch (Exception e)
                {
                    socket.Close();
                    error = e;
                }
            }
            // The loop runs at least once, so error holds the last attempt's exception here.
            throw mMakeException("Unable to connect to " + mDevice.DeviceName + " at " + mDevice.FormattedAddress +
                " (" + host + ":" + port + "): " + error.Message, error);
        }

        /// <summary>Closes the connection.</summary>
        public void Close()
        {
            if (mSocket != null)
            {
                mSocket.Close();
                mSocket = null;
            }
            mBufferPos = mBufferLen = 0;
            mPendingResponses = 0;
            mReadState = ReadState.MessageStart;
        }

        /// <summary>Sends a command or query; the answer of a query is left to be read.</summary>
        public void Output(string command)
        {
            Output(command, null);
        }

        public void Output(string command, string traceLabel)
        {
            mEnsureConnected();
            // An earlier query's unread answer is read and dropped first, so the next bytes
            // received belong to this command.
            mDiscardPendingResponses();
            // Trailing CR and LF are removed and exactly one "\n" is appended as the message end.
            string line = command.TrimEnd('\r', '\n');
            mLastCommand = line;
            mAddHistory((traceLabel == null ? "" : traceLabel + ": ") + "> " + line);
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
            try
            {
                mSocket.Send(bytes);
            }
            catch (SocketException e)
            {
                throw mMakeException("Error sending '" + line + "' to " + mDevice.DeviceName + ": " + e.Message, e);
            }
            // A command counts as a query if it contains '?' anywhere.
            if (line.IndexOf('?') != -1)
            {
                mPendingResponses = 1;
            }
        }

        /// <summary>Sends a query and returns its answer, ending with its line end as the instrument sent it.</summary>
        public string Query(string query)
        {
            return Query(query, null);
        }

        public string Query(string query, string traceLabel)
        {
            Output(query, traceLabel);
            List<byte> bytes = new List<byte>();
            // The returned text includes the closing "\n" and any block header and data, exactly
            // as received.
            while (mPendingResponses > 0)
            {
                bytes.Add(ReadByte());
            }
            string answer = Encoding.ASCII.GetString(bytes.ToArray());
            // Only the first 80 characters of a long answer go into the history.
            mAddHistory("< " + (answer.Length > 80 ? answer.Substring(0, 80) + "..." : answer.TrimEnd()));
            return answer;
        }

        public double QueryDouble(string query)
        {
            string answer = Query(query);
            double value;
            // NumberStyles.Float accepts surrounding white space, so a trailing "\n" parses; for
            // example, "+1.5E-03\n" gives 0.0015.
            if (!double.TryParse(answer, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                throw mMakeException("'" + query + "' returned '" + answer + "', which is not a number", null);
            }
            return value;
        }

        public bool QueryBool(string query)
        {
            string answer = Query(query).Trim().ToUpper();
            // True for "1", "ON", "TRUE" or anything starting with "+1", such as "+1.000E+00";
            // every other answer is false.
            return answer == "1" || answer == "ON" || answer == "TRUE" || answer.StartsWith("+1");
        }

        /// <summary>Sends a command and checks the instrument's error queue.</summary>
        public void CheckOutput(string command)
        {
            CheckOutput(command, null, null);
        }

        public void CheckOutput(string command, ErrorCallback callback, string traceLabel)
        {
            Output(command, traceLabel);
            CheckErrors(command, callback);
        }

        /// <summary>Checks the instrument's error queue after a command or query.</summary>
        public void CheckErrors(string command, ErrorCallback callback)
        {
            // Skipped while errors are suspended or when the device turns error checking off.
            if (mSuspendCount > 0 || !mDevice.CheckErrors)
            {
                return;
            }
            List<string> errors = new List<string>();
            int firstError = 0;
            for (int i = 0; i < MAX_ERRORS_READ; i++)
            {
                // Each query takes one entry off the queue; an entry with the no-error code, "+0"
                // or an empty number ends the loop.
                string answer = Query(mDevice.GetFullErrorQuery());
                string number = answer.Split(',')[0].Trim();
                if (number == mDevice.NoErrString || number == "+0" || number.Length == 0)
                {
                    break;
                }
                // Ignored numbers are left out of the report but still count toward the 50 reads.
                if (mDevice.IgnoreErrors != null && Array.IndexOf(mDevice.IgnoreErrors, number) != -1)
                {
                    continue;
                }
                int error;
                // A number that does not parse leaves error at 0; firstError comes from the first
                // entry that is not ignored.
                int.TryParse(number, out error);
                if (errors.Count == 0)
                {
                    firstError = error;
                }
                errors.Add(answer.Trim());
            }
            if (errors.Count == 0)
            {
                return;
            }
            // For example: "2 error(s) from Scope after ':FOO': -113,...; -222,...\n".
            string message = errors.Count + " error(s) from " + mDevice.DeviceName + " after '" + command.Trim() + "': " +
                string.Join("; ", errors.ToArray()) + "\n";
            if (callback != null)
            {
                // The callback runs before the throw; with sReportErrors false, it is the only
                // place the errors go.
                callback(firstError, message);
            }
            if (sReportErrors)
            {
                throw mMakeException(message, null);
            }
        }

        /// <summary>Reads and discards the instrument's errors.</summary>
        public void ClearErrorQueue()
        {
            for (int i = 0; i < MAX_ERRORS_READ; i++)
            {
                // Uses the short error query with the same end conditions; after 50 reads it
                // simply stops.
                string number = Query(mDevice.GetShortErrorQuery()).Split(',')[0].Trim();
                if (number == mDevice.NoErrString || number == "+0" || number.Length == 0)
                {
                    return;
                }
            }
        }

        /// <summary>Clears the I/O: answers still in transit are discarded.</summary>
        public void DeviceClear()
        {
            mEnsureConnected();
            try
            {
                // Clearing only reads and drops the unread answer; on an I/O failure the
                // connection is dropped, so the next Output reconnects.
                mDiscardPendingResponses();
            }
            catch (SiclIOException)
            {
                mPendingResponses = 0;
                mReadState = ReadState.MessageStart;
                mBufferPos = mBufferLen = 0;
                Close();
                if (mFailOnIclearTimeout)
                {
                    // The exception is passed on only when FailOnIclearTimeout is set; otherwise
                    // the clear counts as done.
                    throw;
                }
            }
        }

        /// <summary>Stops CheckOutput from checking errors until ResumeErrors.</summary>
        public void SuspendErrors()
        {
            // Calls nest: each SuspendErrors needs its own ResumeErrors, and extra resumes at zero
            // are ignored.
            mSuspendCount++;
        }

        public void ResumeErrors()
        {
            if (mSuspendCount > 0)
            {
                mSuspendCount--;
            }
        }

        /// <summary>
        /// Reads one byte of the answer being read. Throws SiclIOReadEndedException when the answer has ended.
        /// </summary>
        public byte ReadByte()
        {
            if (mPendingResponses == 0)
            {
                throw new SiclIOReadEndedException("The instrument's answer has ended");
            }
            byte b = mNextByte();
            switch (mReadState)
            {
                // At the start of an answer, '#' opens a block, a lone '\n' is an empty answer,
                // and any other byte starts a text line.
                case ReadState.MessageStart:
                    if (b == '#')
                    {
                        mReadState = ReadState.BlockDigitCount;
                    }
                    else if (b == '\n')
                    {
                        mEndMessage();
                    }
                    else
                    {
                        mReadState = ReadState.Line;
                    }
                    break;
                case ReadState.Line:
                // In a text line, or after a block's data, the next newline ends the answer.
                case ReadState.BlockEnd:
                    if (b == '\n')
                    {
                        mEndMessage();
                    }
                    break;
                case ReadState.BlockDigitCount:
                    // The byte after '#' gives the digit count, for example '4'; '0' marks an
                    // indefinite block, which is read like a text line up to its newline.
                    mBlockDigitsLeft = b - '0';
                    mBlockBytesLeft = 0;
                    mReadState = (mBlockDigitsLeft > 0) ? ReadState.BlockDigits : ReadState.Line;
                    break;
                case ReadState.BlockDigits:
                    // For "#41000" the four digits build 1000 data bytes; a zero length goes
                    // straight to BlockEnd.
                    mBlockBytesLeft = mBlockBytesLeft * 10 + (b - '0');
                    if (--mBlockDigitsLeft == 0)
                    {
                        mReadState = (mBlockBytesLeft > 0) ? ReadState.BlockData : ReadState.BlockEnd;
                    }
                    break;
                case ReadState.BlockData:
                    // Data bytes are counted, not inspected, so a newline inside the block does
                    // not end the answer.
                    if (--mBlockBytesLeft == 0)
                    {
                        mReadState = ReadState.BlockEnd;
                    }
                    break;
            }
            // Every byte is returned, including the block header and the closing newline.
            return b;
        }

        /// <summary>Reads the given number of bytes of the answer as text.</summary>
        public string ReadString(int count)
        {
            // ASCII decoding turns bytes above 127 into '?'.
            return Encoding.ASCII.GetString(ReadBinary(count));
        }

        /// <summary>Reads the given number of bytes of the answer.</summary>
        public byte[] ReadBinary(int count)
        {
            byte[] bytes = new byte[count];
            // Asking for more bytes than the answer has left throws SiclIOReadEndedException
            // partway through.
            for (int i = 0; i < count; i++)
            {
                bytes[i] = ReadByte();
            }
            return bytes;
        }

        /// <summary>
        /// Reads up to count bytes of the answer into buffer at offset; reads gets the number read.
        /// </summary>
        public void ReadBinary(int offset, int count, ref int reads, byte[] buffer)
        {
            reads = 0;
            // The first byte may wait on the socket; after that, reading goes on only while bytes
            // are already buffered. For example, with count 1000 and 300 bytes buffered, 300 are
            // read without waiting.
            do
            {
                buffer[offset + reads] = ReadByte();
                reads++;
            }
            while (reads < count && mPendingResponses > 0 && mBufferPos < mBufferLen);
        }

        /// <summary>
        /// Sends each line of a command file: blank lines and lines starting with '#' are skipped,
        /// substitute (when given) replaces variables, queries are read and commands checked for errors.
        /// </summary>
        public void RunCmdFile(string path, Func<string, string> substitute, ErrorCallback callback = null)
        {
            foreach (string fileLine in File.ReadAllLines(path))
            {
                string line = fileLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (substitute != null)
                {
                    line = substitute(line);
                }
                // Lines with '?' are sent as queries and their answers dropped, without an error
                // check; all other lines go through CheckOutput.
                if (line.IndexOf('?') != -1)
                {
                    Query(line);
                }
                else
                {
                    CheckOutput(line, callback, null);
                }
            }
        }

        private string mGetHost()
        {
            // "lan[host]:inst0" gives the text inside the brackets, "TCPIP0::host::INSTR" gives
            // its second field, and any other address is used whole.
            string address = (mDevice.FormattedAddress ?? string.Empty).Trim();
            Match lan = Regex.Match(address, @"\[(.*)\]");
            if (lan.Success)
            {
                return lan.Groups[1].Value;
            }
            string[] visa = address.Split(new string[] { "::" }, StringSplitOptions.None);
            if (visa.Length > 1)
            {
                return visa[1];
            }
            return address;
        }

        private void mEnsureConnected()
        {
            if (mSocket == null)
            {
                Connect();
            }
        }

        private void mDiscardPendingResponses()
        {
            while (mPendingResponses > 0)
            {
                ReadByte();
            }
        }

        private void mEndMessage()
        {
            // One answer is complete; the next byte read begins a new one.
            mPendingResponses--;
            mReadState = ReadState.MessageStart;
        }

        private byte mNextByte()
        {
            // Buffered bytes are served first; the socket is waited on only once the buffer is
            // empty.
            if (mBufferPos < mBufferLen)
            {
                return mBuffer[mBufferPos++];
            }
            DateTime start = DateTime.Now;
            while (!mSocket.Poll(POLL_MICROSECONDS, SelectMode.SelectRead))
            {
                if (UserStopped)
                {
                    throw mMakeException("Stopped by the user while waiting for " + mDevice.DeviceName, null);
                }
                // The timeout runs from the start of this wait, not of the whole query, so each
                // refill of the buffer gets the full timeout.
                if ((DateTime.Now - start).TotalMilliseconds > mTimeout)
                {
                    string message = "Timed out after " + mTimeout + " ms waiting for " + mDevice.DeviceName +
                                     " to answer '" + mLastCommand + "'";
                    // A last command containing "DIG" in any case gives a DigTimeoutException; it
                    // derives from SiclIOTimeoutException, so handlers for that type still catch
                    // it.
                    SiclIOTimeoutException timeout = (mLastCommand.ToUpper().IndexOf("DIG") != -1)
                        ? new DigTimeoutException(message)
                        : new SiclIOTimeoutException(message);
                    timeout.ActionHistory = mGetHistory();
                    throw timeout;
                }
            }
            int count;
            try
            {
                count = mSocket.Receive(mBuffer);
            }
            catch (SocketException e)
            {
                throw mMakeException("Error reading from " + mDevice.DeviceName + ": " + e.Message, e);
            }
            // Receive returns 0 when the instrument has closed the connection, so the socket is
            // closed and the read fails.
            if (count == 0)
            {
                Close();
                throw mMakeException(mDevice.DeviceName + " closed the connection", null);
            }
            mBufferPos = 0;
            mBufferLen = count;
            return mBuffer[mBufferPos++];
        }

        private void mAddHistory(string action)
        {
            mHistory.Add(action);
            if (mHistory.Count > HISTORY_LENGTH)
            {
                mHistory.RemoveAt(0);
            }
        }

        private string mGetHistory()
        {
            return "\r\n\r\nI/O history of " + mDevice.DeviceName + ":\r\n" + string.Join("\r\n", mHistory.ToArray());
        }

        private SiclIOException mMakeException(string message, Exception inner)
        {
            // Attaches the current I/O history so the error report shows the commands and answers
            // that led up to it.
            SiclIOException e = new SiclIOException(message, inner);
            e.ActionHistory = mGetHistory();
            return e;
        }

        /// <summary>An instrument I/O error.</summary>
        [Serializable]
        public class SiclIOException : Exception
        {
            private string mActionHistory = string.Empty;

            public SiclIOException(string message) : base(message) { }
            public SiclIOException(string message, Exception inner) : base(message, inner) { }
            protected SiclIOException(SerializationInfo info, StreamingContext context) : base(info, context) { }

            /// <summary>The last commands and answers before the error.</summary>
            public string ActionHistory
            {
                get { return mActionHistory; }
                set { mActionHistory = value; }
            }
        }

        /// <summary>The instrument did not answer in time.</summary>
        [Serializable]
        public class SiclIOTimeoutException : SiclIOException
        {
            public SiclIOTimeoutException(string message) : base(message) { }
            protected SiclIOTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        /// <summary>An acquisition (:DIGitize) did not finish in time.</summary>
        [Serializable]
        public class DigTimeoutException : SiclIOTimeoutException
        {
            public DigTimeoutException(string message) : base(message) { }
            protected DigTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        /// <summary>A read was made after the instrument's answer had ended.</summary>
        [Serializable]
        public class SiclIOReadEndedException : SiclIOException
        {
            public SiclIOReadEndedException(string message) : base(message) { }
            protected SiclIOReadEndedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }
    }
}
