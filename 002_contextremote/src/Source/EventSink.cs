namespace Agilent.Infiniium.AppFW.Remote.Advanced {
    using System.ComponentModel;

    /// <summary>
    /// Base of the client-side objects that the application calls back through the remote interface.
    /// </summary>
    [Browsable(false)]
    public abstract class EventSink : Component {
        /// <summary>
        /// Gets/sets whether the application's user messages are sent to this client.
        /// </summary>
        public bool RedirectMessagesToClient {
            get { return this.mRedirectMessagesToClient; }
            set {
                if (value != this.mRedirectMessagesToClient) {
                    this.RedirectMessagesToClientImp = value;
                    this.mRedirectMessagesToClient = value;
                }
            }
        }

        /// <summary>
        /// Subscribes to or unsubscribes from the application's messages.
        /// </summary>
        protected abstract bool RedirectMessagesToClientImp { get; set; }

        /// <summary>
        /// The application holds callbacks to the sink for as long as the client lives.
        /// </summary>
        public override object InitializeLifetimeService() {
            return null;
        }

        private bool mRedirectMessagesToClient;
    }
}
