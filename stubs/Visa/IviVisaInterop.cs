// Stand-in for the VISA COM library (Ivi.Visa.Interop, VISA COM 3.0): the resource list comes from
// the VISA_RESOURCES setting, and TCPIP resources are reached over a plain TCP (SCPI raw socket) connection.
//
// Settings (environment variables):
//   VISA_RESOURCES   ';'-separated VISA resource strings, each optionally followed by "=alias", e.g.
//                    TCPIP0::127.0.0.1::inst0::INSTR=MyScope;TCPIP0::127.0.0.1::5025::SOCKET;GPIB0::7::INSTR
//   VISA_INSTR_PORT  TCP port used for TCPIP INSTR resources (TCPIP0::host[::inst0][::INSTR]); default 5025.
//
// FindRsrc matches and returns the expanded names (TCPIP0::host becomes TCPIP0::host::inst0::INSTR).
// TCPIP0::host::inst0::INSTR (or TCPIP0::host) opens a TCP socket to host on VISA_INSTR_PORT;
// TCPIP0::host::port::SOCKET opens a TCP socket to host on that port. Like real VISA, FindRsrc("?*INSTR")
// lists INSTR resources only, so the stand-in scope is found by the INSTR form. GPIB, ASRL, USB and VXI
// resources are listed but cannot be reached here: Open throws. Errors are COMExceptions carrying the
// VISA status code, as with the real library; FindRsrc throws VI_ERROR_RSRC_NFOUND when nothing matches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Ivi.Visa.Interop
{
    public enum AccessMode
    {
        /// <summary>
        /// Only NO_LOCK is defined in this stub, unlike the real AccessMode, which also has
        /// exclusive-lock, shared-lock and load-config values. Open here ignores whichever mode is
        /// passed.
        /// </summary>
        NO_LOCK = 0
    }

    public interface IVisaSession
    {
        /// <summary>
        /// The real IVisaSession also declares lock, unlock and timeout members. This stub declares
        /// only Close, so code that uses those members builds against the real library but not
        /// against this stub.
        /// </summary>
        void Close();
    }

    /// <summary>Message-based session: raw string I/O that FormattedIO488 builds on.</summary>
    public interface IMessage : IVisaSession
    {
        /// <summary>Sends the text as it is; returns the number of bytes sent.</summary>
        int WriteString(string data);

        /// <summary>Reads up to count bytes, stopping after the termination character ("\n").</summary>
        string ReadString(int count);
    }

    public interface IResourceManager3
    {
        void ParseRsrcEx(string resourceName, ref short interfaceType, ref short interfaceNumber,
            ref string resourceClass, ref string unaliasedExpandedResourceName, ref string aliasIfExists);
    }

    /// <summary>
    /// The real IFormattedIO488 also offers numeric, list and IEEE block reads and writes and
    /// explicit flushes. This stub declares only IO and string reads and writes.
    /// </summary>
    public interface IFormattedIO488
    {
        IMessage IO { get; set; }

        void WriteString(string data, bool flushAndEND);

        string ReadString();
    }

    public class ResourceManager : IResourceManager3
    {
        public const string ResourcesVariable = "VISA_RESOURCES";
        public const string InstrPortVariable = "VISA_INSTR_PORT";
        public const int DefaultInstrPort = 5025;

        public string[] FindRsrc(string expr)
        {
            Regex pattern = VisaStatus.ToRegex(expr);
            List<string> found = new List<string>();
            foreach (ConfiguredResource configured in ConfiguredResource.ReadSetting())
            {
                string name = configured.Name;
                try
                {
                    name = ResourceAddress.Parse(name).ExpandedName;
                }
                catch (COMException)
                {
                    // listed as written: Open reports the bad name
                }
                if (pattern.IsMatch(name) && !found.Contains(name))
                {
                    found.Add(name);
                }
            }
            if (found.Count == 0)
            {
                throw VisaStatus.Error(VisaStatus.RsrcNotFound,
                    "No resource in " + ResourcesVariable + " matches \"" + expr + "\"");
            }
            return found.ToArray();
        }

        /// <summary>
        /// In this stub the mode and optionString arguments are ignored, whereas real VISA applies
        /// the requested lock and option string. openTimeout serves only as the connect timeout
        /// here, and the session then reuses it for every read and write.
        /// </summary>
        public IVisaSession Open(string resourceName, AccessMode mode, int openTimeout, string optionString)
        {
            ResourceAddress address = ResourceAddress.Parse(ConfiguredResource.Unalias(resourceName));
            if (address.InterfaceType != ResourceAddress.InterfaceTcpip)
            {
                throw VisaStatus.Error(VisaStatus.RsrcNotFound,
                    "Resource " + resourceName + " cannot be reached: only TCPIP resources are available");
            }
            return new TcpipSession(address.Host, address.Port, openTimeout);
        }

        public void ParseRsrcEx(string resourceName, ref short interfaceType, ref short interfaceNumber,
            ref string resourceClass, ref string unaliasedExpandedResourceName, ref string aliasIfExists)
        {
            ResourceAddress address = ResourceAddress.Parse(ConfiguredResource.Unalias(resourceName));
            interfaceType = address.InterfaceType;
            interfaceNumber = address.InterfaceNumber;
            resourceClass = address.ResourceClass;
            unaliasedExpandedResourceName = address.ExpandedName;
            aliasIfExists = ConfiguredResource.AliasOf(address);
        }
    }

    public class FormattedIO488Class : IFormattedIO488
    {
        private const int ReadChunk = 4096;

        private IMessage mIO;
        private StringBuilder mWriteBuffer = new StringBuilder();

        public IMessage IO
        {
            get { return mIO; }
            set
            {
                mIO = value;
                mWriteBuffer.Length = 0;
            }
        }

        /// <summary>
        /// Buffers the text; with flushAndEND the buffer is sent followed by the END mark,
        /// which on a socket is the "\n" terminator.
        /// </summary>
        public void WriteString(string data, bool flushAndEND)
        {
            mWriteBuffer.Append(data);
            if (flushAndEND)
            {
                if (mWriteBuffer.Length == 0 || mWriteBuffer[mWriteBuffer.Length - 1] != '\n')
                {
                    mWriteBuffer.Append('\n');
                }
                string text = mWriteBuffer.ToString();
                mWriteBuffer.Length = 0;
                mCheckIO().WriteString(text);
            }
        }

        /// <summary>Reads one response line, terminator ("\n") included.</summary>
        public string ReadString()
        {
            IMessage io = mCheckIO();
            StringBuilder line = new StringBuilder();
            do
            {
                line.Append(io.ReadString(ReadChunk));
            }
            while (line.Length == 0 || line[line.Length - 1] != '\n');
            return line.ToString();
        }

        private IMessage mCheckIO()
        {
            if (mIO == null)
            {
                throw VisaStatus.Error(VisaStatus.InvObject, "FormattedIO488.IO is not set");
            }
            return mIO;
        }
    }

    /// <summary>A TCPIP session: a TCP connection with VISA's message semantics ("\n" terminates a read).</summary>
    internal class TcpipSession : IMessage
    {
        private static readonly Encoding msEncoding = Encoding.GetEncoding(28591);

        private TcpClient mClient;
        private NetworkStream mStream;
        private byte[] mBuffer = new byte[4096];
        private int mBufferPos;
        private int mBufferLen;
        private string mPeer;

        public TcpipSession(string host, int port, int timeoutMs)
        {
            mPeer = host + ":" + port.ToString(CultureInfo.InvariantCulture);
            if (timeoutMs <= 0)
            {
                timeoutMs = 2000;
            }
            mClient = new TcpClient();
            try
            {
                IAsyncResult pending = mClient.BeginConnect(host, port, null, null);
                if (!pending.AsyncWaitHandle.WaitOne(timeoutMs))
                {
                    throw VisaStatus.Error(VisaStatus.Timeout, "Timeout connecting to " + mPeer);
                }
                mClient.EndConnect(pending);
            }
            catch (SocketException e)
            {
                mClient.Close();
                throw VisaStatus.Error(VisaStatus.RsrcNotFound, "Cannot connect to " + mPeer + ": " + e.Message);
            }
            catch
            {
                mClient.Close();
                throw;
            }
            mClient.NoDelay = true;
            // The open timeout also becomes the socket send and receive timeout here. Real VISA
            // keeps a separate Timeout attribute on each session, which the caller can change
            // after Open; this stub has no such attribute.
            mClient.ReceiveTimeout = timeoutMs;
            mClient.SendTimeout = timeoutMs;
            mStream = mClient.GetStream();
        }

        public int WriteString(string data)
        {
            byte[] bytes = msEncoding.GetBytes(data);
            try
            {
                mCheckOpen().Write(bytes, 0, bytes.Length);
            }
            catch (System.IO.IOException e)
            {
                throw VisaStatus.Error(VisaStatus.ConnectionLost, "Write to " + mPeer + " failed: " + e.Message);
            }
            return bytes.Length;
        }

        public string ReadString(int count)
        {
            NetworkStream stream = mCheckOpen();
            StringBuilder text = new StringBuilder();
            while (text.Length < count)
            {
                if (mBufferPos == mBufferLen)
                {
                    try
                    {
                        // A read that times out raises IOException, which is reported as
                        // VI_ERROR_TMO. Any other IOException on read is also reported as a
                        // timeout in this stub, not as a lost connection.
                        mBufferLen = stream.Read(mBuffer, 0, mBuffer.Length);
                    }
                    catch (System.IO.IOException e)
                    {
                        throw VisaStatus.Error(VisaStatus.Timeout, "Read from " + mPeer + " failed: " + e.Message);
                    }
                    mBufferPos = 0;
                    if (mBufferLen == 0)
                    {
                        if (text.Length > 0)
                        {
                            break;
                        }
                        throw VisaStatus.Error(VisaStatus.ConnectionLost, "Connection to " + mPeer + " closed");
                    }
                }
                char c = (char)mBuffer[mBufferPos++];
                text.Append(c);
                if (c == '\n')
                {
                    break;
                }
            }
            return text.ToString();
        }

        public void Close()
        {
            if (mClient != null)
            {
                mClient.Close();
                mClient = null;
                mStream = null;
            }
        }

        private NetworkStream mCheckOpen()
        {
            if (mStream == null)
            {
                throw VisaStatus.Error(VisaStatus.InvObject, "Session to " + mPeer + " is closed");
            }
            return mStream;
        }
    }

    /// <summary>One entry of the VISA_RESOURCES setting.</summary>
    internal class ConfiguredResource
    {
        public string Name;
        public string Alias;

        public static List<ConfiguredResource> ReadSetting()
        {
            List<ConfiguredResource> list = new List<ConfiguredResource>();
            string setting = Environment.GetEnvironmentVariable(ResourceManager.ResourcesVariable);
            if (string.IsNullOrEmpty(setting))
            {
                return list;
            }
            foreach (string entry in setting.Split(';'))
            {
                string text = entry.Trim();
                if (text.Length == 0)
                {
                    continue;
                }
                ConfiguredResource resource = new ConfiguredResource();
                int equals = text.IndexOf('=');
                resource.Name = (equals < 0 ? text : text.Substring(0, equals)).Trim();
                resource.Alias = equals < 0 ? string.Empty : text.Substring(equals + 1).Trim();
                list.Add(resource);
            }
            return list;
        }

        /// <summary>The resource string an alias stands for, or the name itself when it is no alias.</summary>
        public static string Unalias(string name)
        {
            if (name == null)
            {
                throw VisaStatus.Error(VisaStatus.InvRsrcName, "Resource name is null");
            }
            string trimmed = name.Trim();
            foreach (ConfiguredResource resource in ReadSetting())
            {
                if (resource.Alias.Length > 0 && string.Equals(resource.Alias, trimmed, StringComparison.OrdinalIgnoreCase))
                {
                    return resource.Name;
                }
            }
            return trimmed;
        }

        public static string AliasOf(ResourceAddress address)
        {
            foreach (ConfiguredResource resource in ReadSetting())
            {
                if (resource.Alias.Length == 0)
                {
                    continue;
                }
                ResourceAddress other;
                try
                {
                    other = ResourceAddress.Parse(resource.Name);
                }
                catch (COMException)
                {
                    continue;
                }
                if (string.Equals(other.ExpandedName, address.ExpandedName, StringComparison.OrdinalIgnoreCase))
                {
                    return resource.Alias;
                }
            }
            return string.Empty;
        }
    }

    /// <summary>A parsed VISA resource string.</summary>
    internal class ResourceAddress
    {
        // VI_INTF_* values
        public const short InterfaceGpib = 1;
        public const short InterfaceVxi = 2;
        public const short InterfaceGpibVxi = 3;
        public const short InterfaceAsrl = 4;
        public const short InterfacePxi = 5;
        public const short InterfaceTcpip = 6;
        public const short InterfaceUsb = 7;

        private static readonly Regex msSyntax = new Regex(@"^([A-Za-z-]+?)(\d*)((?:::[^:]+)*)$");

        public short InterfaceType;
        public short InterfaceNumber;
        public string ResourceClass;
        public string ExpandedName;
        public string Host;
        public int Port;

        public static ResourceAddress Parse(string resourceName)
        {
            Match match = msSyntax.Match(resourceName.Trim());
            if (!match.Success)
            {
                throw mInvalid(resourceName);
            }
            string prefix = match.Groups[1].Value.ToUpperInvariant();
            ResourceAddress address = new ResourceAddress();
            address.InterfaceNumber = 0;
            if (match.Groups[2].Value.Length > 0)
            {
                short number;
                if (!short.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out number))
                {
                    throw mInvalid(resourceName);
                }
                address.InterfaceNumber = number;
            }
            List<string> parts = new List<string>(match.Groups[3].Value.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries));
            address.ResourceClass = "INSTR";
            if (parts.Count > 0)
            {
                string last = parts[parts.Count - 1].ToUpperInvariant();
                if (last == "INSTR" || last == "SOCKET" || last == "INTFC" || last == "BACKPLANE" || last == "SERVANT" || last == "RAW")
                {
                    address.ResourceClass = last;
                    parts.RemoveAt(parts.Count - 1);
                }
            }
            string board = prefix + address.InterfaceNumber.ToString(CultureInfo.InvariantCulture);

            switch (prefix)
            {
                case "TCPIP":
                    address.InterfaceType = InterfaceTcpip;
                    if (parts.Count < 1)
                    {
                        throw mInvalid(resourceName);
                    }
                    address.Host = parts[0];
                    if (address.ResourceClass == "SOCKET")
                    {
                        int port;
                        if (parts.Count != 2 || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out port)
                            || port < 1 || port > 65535)
                        {
                            throw mInvalid(resourceName);
                        }
                        address.Port = port;
                        address.ExpandedName = board + "::" + address.Host + "::" + port.ToString(CultureInfo.InvariantCulture) + "::SOCKET";
                    }
                    else if (address.ResourceClass == "INSTR")
                    {
                        if (parts.Count > 2)
                        {
                            throw mInvalid(resourceName);
                        }
                        string device = parts.Count == 2 ? parts[1] : "inst0";
                        address.Port = mInstrPort();
                        address.ExpandedName = board + "::" + address.Host + "::" + device + "::INSTR";
                    }
                    else
                    {
                        throw mInvalid(resourceName);
                    }
                    break;
                case "GPIB":
                    address.InterfaceType = InterfaceGpib;
                    address.ExpandedName = mGeneric(board, parts, address.ResourceClass, resourceName, 1, 2);
                    break;
                case "GPIB-VXI":
                    address.InterfaceType = InterfaceGpibVxi;
                    address.ExpandedName = mGeneric(board, parts, address.ResourceClass, resourceName, 1, 1);
                    break;
                case "VXI":
                    address.InterfaceType = InterfaceVxi;
                    address.ExpandedName = mGeneric(board, parts, address.ResourceClass, resourceName, 1, 1);
                    break;
                case "PXI":
                    address.InterfaceType = InterfacePxi;
                    address.ExpandedName = mGeneric(board, parts, address.ResourceClass, resourceName, 1, 3);
                    break;
                case "ASRL":
                    address.InterfaceType = InterfaceAsrl;
                    address.ExpandedName = mGeneric(board, parts, address.ResourceClass, resourceName, 0, 0);
                    break;
                case "USB":
                    address.InterfaceType = InterfaceUsb;
                    address.ExpandedName = mGeneric(board, parts, address.ResourceClass, resourceName, 3, 4);
                    break;
                default:
                    throw mInvalid(resourceName);
            }
            return address;
        }

        private static string mGeneric(string board, List<string> parts, string resourceClass, string resourceName, int minParts, int maxParts)
        {
            if (parts.Count < minParts || parts.Count > maxParts)
            {
                throw mInvalid(resourceName);
            }
            StringBuilder expanded = new StringBuilder(board);
            foreach (string part in parts)
            {
                expanded.Append("::").Append(part);
            }
            expanded.Append("::").Append(resourceClass);
            return expanded.ToString();
        }

        private static int mInstrPort()
        {
            string setting = Environment.GetEnvironmentVariable(ResourceManager.InstrPortVariable);
            if (string.IsNullOrEmpty(setting))
            {
                return ResourceManager.DefaultInstrPort;
            }
            int port;
            if (!int.TryParse(setting.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out port) || port < 1 || port > 65535)
            {
                throw VisaStatus.Error(VisaStatus.InvRsrcName,
                    ResourceManager.InstrPortVariable + " is not a TCP port: \"" + setting + "\"");
            }
            return port;
        }

        private static COMException mInvalid(string resourceName)
        {
            return VisaStatus.Error(VisaStatus.InvRsrcName, "Invalid resource name \"" + resourceName + "\"");
        }
    }

    /// <summary>VISA status codes and the VISA resource expression syntax.</summary>
    internal static class VisaStatus
    {
        public const int InvObject = unchecked((int)0xBFFF000E);
        public const int InvExpr = unchecked((int)0xBFFF0010);
        public const int RsrcNotFound = unchecked((int)0xBFFF0011);
        public const int InvRsrcName = unchecked((int)0xBFFF0012);
        public const int Timeout = unchecked((int)0xBFFF0015);
        public const int ConnectionLost = unchecked((int)0xBFFF00A6);

        public static COMException Error(int status, string message)
        {
            return new COMException(message, status);
        }

        /// <summary>
        /// Translates a VISA resource expression ('?' any one character, '*' / '+' zero / one or more of
        /// the preceding item, [list], [^list], (group), a|b, '\' escape) into an anchored,
        /// case-insensitive regular expression.
        /// </summary>
        public static Regex ToRegex(string expr)
        {
            if (expr == null)
            {
                throw Error(InvExpr, "Resource expression is null");
            }
            StringBuilder pattern = new StringBuilder("^(?:");
            bool inList = false;
            for (int i = 0; i < expr.Length; i++)
            {
                char c = expr[i];
                if (c == '\\' && i + 1 < expr.Length)
                {
                    pattern.Append(Regex.Escape(expr[++i].ToString()));
                }
                else if (inList)
                {
                    if (c == ']')
                    {
                        inList = false;
                        pattern.Append(']');
                    }
                    else if (c == '^' || c == '-')
                    {
                        pattern.Append(c);
                    }
                    else
                    {
                        pattern.Append(Regex.Escape(c.ToString()));
                    }
                }
                else if (c == '?')
                {
                    pattern.Append('.');
                }
                else if (c == '*' || c == '+' || c == '|' || c == '(' || c == ')')
                {
                    pattern.Append(c);
                }
                else if (c == '[')
                {
                    inList = true;
                    pattern.Append('[');
                }
                else
                {
                    pattern.Append(Regex.Escape(c.ToString()));
                }
            }
            pattern.Append(")$");
            try
            {
                return new Regex(pattern.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
            catch (ArgumentException e)
            {
                throw Error(InvExpr, "Invalid resource expression \"" + expr + "\": " + e.Message);
            }
        }
    }
}
