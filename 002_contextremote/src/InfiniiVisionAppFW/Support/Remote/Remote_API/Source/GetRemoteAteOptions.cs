using System;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Class that encapsulates the options used to establish the remote connection with the target app.
    /// </summary>
    [Serializable]
    [Browsable(true)]
    public class GetRemoteAteOptions
    {
        private string mIpAddress;
        private bool mUseCustomPort;
        private long mTimeoutInSeconds = 30;

        /// <summary>
        /// Creates a default option object.
        /// </summary>
        public GetRemoteAteOptions()
        {
        } // ctor

        /// <summary>
        /// Gets/sets the network (IP) address of the target.
        /// </summary>
        public string IpAddress
        {
            get { return mIpAddress; }
            set { mIpAddress = value; }
        }

        /// <summary>
        /// Gets/sets whether the custom user port defined on the target machine is used
        /// instead of the standard ports.
        /// </summary>
        public bool UseCustomPort
        {
            get { return mUseCustomPort; }
            set { mUseCustomPort = value; }
        }

        /// <summary>
        /// Gets/sets how long to wait for the target app to launch, in seconds.  The default is 30 seconds.
        /// </summary>
        public long TimeoutInSeconds
        {
            get { return mTimeoutInSeconds; }
            set { mTimeoutInSeconds = value; }
        }
    } // GetRemoteAteOptions class
} // Agilent.Infiniium.AppFW.Remote namespace
