using System.Windows.Forms;
using System;
using System.Text.RegularExpressions;

namespace RalroTra
{
    /// <summary>
    /// An object that provides methods to access a 
    /// SICL handle encapsulated by the Handle class
    /// </summary>
    public class SiclDevice
    {
        /// <summary>
        /// Connection method
        /// </summary>
        public enum ConnectionType
        {
            /// <summary>
            /// Use SCPI LAN
            /// </summary>
            SCPI_SICL_LAN,
            /// <summary>
            /// Use sockets
            /// </summary>
            SCPI_SOCKET
        }
        /// <summary>
        /// Error codes to not report
        /// </summary>
        public string[] IgnoreErrors;
        private string mAddress;
        private string mFullAddress;
        /// <summary>
        /// Full error query to use when CheckHandleError is set
        /// </summary>
        public string HandleFullErrorQuery;
        /// <summary>
        /// Short error query to use when CheckHandleError is set
        /// </summary>
        public string HandleShortErrorQuery;
        /// <summary>
        /// Value set to indicate that an instrument handler set an error
        /// </summary>
        public bool CheckHandleError;
        /// <summary>
        /// Name associated by a setup file
        /// </summary>
        public string HandleName;
        /// <summary>
        /// Name of the device
        /// </summary>
        public string DeviceName = "scope";
        /// <summary>
        /// User friendly name of the device
        /// </summary>
        public string DeviceNameFriendly = string.Empty;
        /// <summary>
        /// Full error query
        /// </summary>
        public string FullErrorQuery = ":SYST:ERR? STR";
        /// <summary>
        /// String to indicate no error
        /// </summary>
        public string NoErrString = "0";
        /// <summary>
        /// Send EOI in socket data
        /// </summary>
        public bool SendEndI = true;
        /// <summary>
        /// Short error query
        /// </summary>
        public string ShortErrorQuery = ":SYST:ERR?";
        /// <summary>
        /// Check for errors when this is set
        /// </summary>
        public bool CheckErrors = true;
        /// <summary>
        /// How to connect to the instrument
        /// </summary>
        public ConnectionType ConnectionMethod;
        /// <summary>
        /// Default timeout to use in milliseconds
        /// </summary>
        public int DefaultTimeoutMs = 30000;
        /// <summary>
        /// Number of retries to use when connecting
        /// </summary>
        public int RetryConnectCount = 1;
        /// <summary>
        /// Port for sockets
        /// </summary>
        public int Port = 5025;
        /// <summary>
        /// Address with a "%a" string replaced by the "Address"
        /// </summary>
        public string FullAddress = "%a";
        /// <summary>
        /// A string to store thenstrument's address
        /// </summary>
        public string Address
        {
            get { return mAddress; }
            set { mAddress = value; }
        }
        /// <summary>
        /// Complete address, can be IPv4
        /// </summary>
        public string FormattedAddress
        {
            get
            {
                mUpdateFullAddress();
                return mFullAddress;
            }
            set
            {
                mAddress = FullAddress = mFullAddress = value;
            }
        }
        private void mPingTest()
        {
            Regex regex = new Regex(@"^(.*)\[(.*)\](.*)$");
            Match match = regex.Match(FullAddress);
            if (match.Success)
            {
                string address = match.Groups[2].Value;
                if (!Utils.PingTest(address, 3000))
                {
                    throw new System.IO.IOException("Device Not Responding at " + address);
                }
            }
        }
        public string GetFullErrorQuery()
        {
            return CheckHandleError ? HandleFullErrorQuery : FullErrorQuery;
        }
        public string GetShortErrorQuery()
        {
            return CheckHandleError ? HandleShortErrorQuery : ShortErrorQuery;
        }
        private void mUpdateFullAddress()
        {
            mFullAddress = FullAddress.Replace("%a", mAddress);
        }
    }
}
