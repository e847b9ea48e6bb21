using System;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote
{
    /// <summary>
    /// Event arguments passed between the application and a remote client (ping, run stopping, closing).
    /// </summary>
    [Serializable]
    [Browsable(false)]
    public class RemoteAteEventArgs : EventArgs
    {
        private readonly string mMessageFromServer;
        private string mMessageFromClient;

        public RemoteAteEventArgs(string messageFromServer)
        {
            mMessageFromServer = messageFromServer;
        }

        /// <summary>
        /// Gets the text that the application sent with the event.
        /// </summary>
        public string MessageFromServer
        {
            get { return mMessageFromServer; }
        }

        /// <summary>
        /// Gets/sets the text that the client answers with.
        /// </summary>
        public string MessageFromClient
        {
            get { return mMessageFromClient; }
            set { mMessageFromClient = value; }
        }
    }

    /// <summary>
    /// Event arguments sent when the application's selection of tests changes.
    /// </summary>
    [Serializable]
    public class TestListChangedEventArgs : EventArgs
    {
    }
}
