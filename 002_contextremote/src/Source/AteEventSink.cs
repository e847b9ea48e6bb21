namespace Agilent.Infiniium.AppFW.Remote.Advanced {
    using Agilent.Infiniium.AppFW.Remote;
    using Agilent.Infiniium.AppFW.Remote.Exceptions;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Windows.Forms;

    [Browsable(false)]
    public class NamespaceDoc {
    }
    
    /// <summary>
    /// Redirects some remote callbacks to the ATE client
    /// </summary>
    [Category("Advanced Remote Messaging")]
    [Browsable(true)]
    public class AteEventSink : EventSink {
        /// <summary>
        /// Handles a server callback when the server changes it's test-list (i.e. selection of enabled tests)
        /// </summary>
        public event EventHandler<TestListChangedEventArgs> TestListChangedEvent {
            // Only one subscriber is kept: a later add replaces the earlier handler, and remove
            // clears whatever handler is set, even if a different delegate is passed. The private
            // setter also subscribes to or unsubscribes from the remote event.
            add { this.TestListChangedHandler = value; }
            remove { this.TestListChangedHandler = null; }
        }

        /// <summary>
        /// Handles a server callback when the server generates a new set of results
        /// </summary>
        [Browsable(false)]
        public event EventHandler ResultsChangedEvent {
            add { this.ResultsChangedHandler = value; }
            remove { this.ResultsChangedHandler = null; }
        }

        /// <summary>
        /// Handles a server callback when the server is closing
        /// </summary>
        public event EventHandler<RemoteAteEventArgs> AppClosingEvent {
            add { this.AppClosingHandler = value; }
            remove { this.AppClosingHandler = null; }
        }

        /// <summary>
        /// Handles a server callback when the server needs a simple messagebox to appear
        /// </summary>
        public event EventHandler<MessageEventArgs> SimpleMessageEvent {
            add { this.SimpleMessageHandler = value; }
            remove { this.SimpleMessageHandler = null; }
        }

        /// <summary>
        /// Handles a server callback when the server needs an operator to respond to a data request.
        /// </summary>
        public event EventHandler<MessageEventArgs> DataInputMessageEvent {
            add { this.DataInputMessageHandler = value; }
            remove { this.DataInputMessageHandler = null; }
        }

        /// <summary>
        /// For internal use.  Returns an event sink object associated with the ATE application rather than 
        /// with the test engine.
        /// </summary>
        [Browsable(false)]
        public EventSink AppEventSink {
            // Null unless the four-argument constructor found, reached and created an application
            // event sink.
            get { return mAppEventSink; }
        }

        /// <summary>
        /// Subscribes to or unsubscribes from the test engine's message event and passes the
        /// setting on to the application event sink, if any.
        /// </summary>
        [Browsable(false)]
        protected override bool RedirectMessagesToClientImp {
            get {
                return this.RedirectMessagesToClient;
            }
            set {
                if (value) {
                    // A new delegate over the same target and method compares equal, so the -=
                    // below removes the one added here.
                    this.mRemoteAte.MessageEvent += new EventHandler<MessageEventArgs>(OnMessage);
                }
                else {
                    this.mRemoteAte.MessageEvent -= new EventHandler<MessageEventArgs>(OnMessage);
                }
                if (this.AppEventSink != null) {
                    // Keeps the application-level sink's redirection in step with this one.
                    this.AppEventSink.RedirectMessagesToClient = value;
                }
            }
        }

        /// <summary>
        /// When this is class is instantiated to marshall callbacks to the client in a 
        /// keyresponder/summarydatabase application, this constructor version never finds the AppFw 
        /// event sink since mApplicationDirectory is null.
        /// The ctor version with the applicationDirectory string provides the mApplicationDirectory.
        /// </summary>
        /// <param name="remoteAte">The TestEngine object being marshalled across the remote boundary</param>
        /// <param name="owner">Left Form handle for the client.</param>
        /// <param name="ipAddress">In this version, not required.</param>
        public AteEventSink(IRemoteAte remoteAte, Form owner, string ipAddress) : this(remoteAte, owner, ipAddress, null) {
        }
        /// <summary>
        /// This constructor version is called when the remote client is a keyresponder/summarydatabase application.
        /// (The AppEventSink is never found unless this version calls it since only it passes applicationDirectory.)
        /// </summary>
        /// <param name="remoteAte">The TestEngine object being marshalled across the remote boundary</param>
        /// <param name="owner">Left Form handle for the client.</param>
        /// <param name="ipAddress">Used to create a url string for web content.</param>
        /// <param name="applicationDirectory">Used to locate the application dll.</param>
        [Browsable(false)]
        public AteEventSink(IRemoteAte remoteAte, Form owner, string ipAddress, string applicationDirectory) {
            mOwner = owner;
            mIpAddress = ipAddress;
            mRemoteAte = remoteAte;
            if (mRemoteAte == null) {
                // Checked before subscribing, since every event hookup below needs the test
                // engine.
                throw new System.ArgumentException("AteEventSink constructor requires a non-null reference to an object implementing IRemoteAte.");
            }
#pragma warning disable 0618   // disable obsolete warning since we're intentionally using the obsolete event
            // Answers the older client-validation callback with this client's IP address.
            mRemoteAte.ValidateClientsEvent += new EventHandler<RemoteAteEventArgs>(OnValidateClients);
#pragma warning restore 0618
            mRemoteAte.PingEvent += new EventHandler<RemoteAteEventArgs>(OnPingReply);
            mRemoteAte.RunStoppingEvent += new EventHandler<RemoteAteEventArgs>(OnRunStopping);
            // The application event sink is attempted only when both the address and the directory
            // are non-empty. Otherwise AppEventSink stays null.
            if (!(string.IsNullOrEmpty(ipAddress) || string.IsNullOrEmpty(applicationDirectory))) {
                this.CreateAppEventSink(ipAddress, applicationDirectory);
            }
        }

        /// <summary>
        /// For internal use. Remotely pings the server
        /// </summary>
        /// <param name="reportResult">Whether to display a dialog describing the ping result.</param>
        /// <returns>Returns true if a positive result is returned and false for no server found or for an error.</returns>
        public bool PingServer(bool reportResult) {
            // Cleared first so that a reply left over from an earlier ping is not taken as this
            // ping's callback.
            this.mPingReply = string.Empty;
            bool foundHost = false;
            bool foundHostAndCallback = false;
            try {
                this.mRemoteAte.Ping();
                foundHost = true;
                // OnPingReply sets mPingReply during the Ping call. A reply that has not arrived
                // by the time Ping returns counts as a failed callback.
                foundHostAndCallback = !string.IsNullOrEmpty(mPingReply);
            }
            catch (TestEngineNotFoundException) { }
            // Exceptions from different versions of .net...
            catch (SocketException) { }
            catch (System.Runtime.Remoting.RemotingException) { }
            // The dialog shows one of three outcomes: the server's reply, host found without a
            // callback, or no host.
            if (reportResult) {
                UserMsgDlg dlg = new UserMsgDlg();
                dlg.Args.Caption = "Ping Result";
                dlg.Args.Buttons = MessageBoxButtons.OK;
                if (foundHostAndCallback) {
                    dlg.Args.Message = this.mPingReply;
                }
                else if (foundHost) { // did not get the callback
                    dlg.Args.Message = "Server found but callback failed.";
                }
                else {
                    dlg.Args.Message = "Server not found.";
                }
                dlg.ShowDialog();
            }
            // Returns true only when the host answered and the ping callback delivered a non-empty
            // reply.
            return foundHostAndCallback;
        }
        /// <summary>
        /// Response to the event sent from the test engine when we should display a simple message.
        /// </summary>
        /// <param name="sender">This object</param>
        /// <param name="e">Arguments from the test engine.</param>
        [Browsable(false)]
        public void OnMessage(object sender, MessageEventArgs e) {
            // A null argument is rejected, because e.DataRequired decides which handler runs.
            if (e == null) {
                throw new ArgumentException("AteEventSink.OnMessage requries as non-null AppMessageEventArgs argument");
            }
            // Without an owner form, or when already on the UI thread, the handler runs directly
            // on the current thread.
            if (this.mOwner != null && this.mOwner.InvokeRequired) {
                EventHandler<MessageEventArgs> eventHandler;
                if (e.DataRequired) {
                    eventHandler = new EventHandler<MessageEventArgs>(this.InUIOnDataInputRequiredMessage);
                }
                else {
                    eventHandler = new EventHandler<MessageEventArgs>(this.InUIOnSimpleMessage);
                }
                // Invoke blocks this callback thread until the UI-thread handler returns, so the
                // response has been sent through ReceiveRemoteResponse before the server's call
                // returns.
                this.mOwner.Invoke(eventHandler, new object[] { sender, e });
            }
            else if (e.DataRequired) {
                this.InUIOnDataInputRequiredMessage(this, e);
            }
            else {
                this.InUIOnSimpleMessage(this, e);
            }
        }

        /// <summary>
        /// An obsolete event from the older remote architecture.
        /// </summary>
        /// <param name="sender">Who called</param>
        /// <param name="e">Immediately returns to the test engine.
        /// </param>
        [Browsable(false)]
        public void OnValidateClients(object sender, RemoteAteEventArgs e) {
            if (e == null) {
                throw new System.ArgumentException("AteEventSink.OnValidateClients requres a non-null eventargs parameter");
            }
            // The client reports its own IP address back to the server.
            e.MessageFromClient = RemoteAteUtilities.GetIpAddress();
        }

        /// <summary>
        /// The server calls back to the client with it's own version of useful data
        /// </summary>
        /// <param name="sender">Call originator</param>
        /// <param name="e">Data transfer object</param>
        [Browsable(false)]
        public void OnPingReply(object sender, RemoteAteEventArgs e) {
            if (e == null) {
                throw new ArgumentException("AteEventSink.OnPingReply requries a non-null eventargs parameter.");
            }
            // Stores the server's reply for PingServer to read after Ping returns.
            this.mPingReply = e.MessageFromServer;
        }

        /// <summary>
        /// Handles the event sent from the test engine when the test list changes
        /// </summary>
        /// <param name="sender">This object</param>
        /// <param name="e">Arguments from the test engine.</param>
        [Browsable(false)]
        public void OnTestListChanged(object sender, TestListChangedEventArgs e) {
            if (this.TestListChangedHandler != null) {
                this.TestListChangedHandler(this, e);
            }
        }

        /// <summary>
        /// Handles the event sent from the test engine when the test engine creates new results.
        /// </summary>
        /// <param name="sender">This object</param>
        /// <param name="e">Event arguments</param>
        [Browsable(false)]
        public void OnResultsChanged(object sender, EventArgs e) {
            if (this.ResultsChangedHandler != null) {
                this.ResultsChangedHandler(this, e);
            }
        }

        /// <summary>
        /// Handles the event sent from the test engine when the test engine is about to stop.
        /// </summary>
        /// <param name="sender">The callback sender.</param>
        /// <param name="e">The event arguments</param>
        [Browsable(false)]
        public void OnRunStopping(object sender, RemoteAteEventArgs e) {
            // Cancels a data-input dialog that is open when the run stops. Nothing happens when no
            // dialog is showing.
            if (this.mDataInputDlg != null) {
                this.mDataInputDlg.Cancel();
            }
        }
        /// <summary>
        /// Handles the event sent from the test engine when the application is closing.
        /// </summary>
        /// <param name="sender">The callback sender.</param>
        /// <param name="e">The event arguments</param>
        [Browsable(false)]
        public void OnAppClosing(object sender, RemoteAteEventArgs e) {
            if (this.AppClosingHandler != null) {
                // The original sender is passed through, unlike the other forwarding handlers,
                // which pass this object.
                this.AppClosingHandler(sender, e);
            }
        }

        private EventHandler<RemoteAteEventArgs> AppClosingHandler {
            get {
                return this.mAppClosing;
            }
            set {
                this.mAppClosing = value;
                // A null handler unsubscribes from the remote closing event, and any other value
                // subscribes.
                if (this.mAppClosing == null) {
                    this.mRemoteAte.ClosingEvent -= new EventHandler<RemoteAteEventArgs>(OnAppClosing);
                }
                else {
                    this.mRemoteAte.ClosingEvent += new EventHandler<RemoteAteEventArgs>(OnAppClosing);
                }
            }
        }

        private EventHandler<MessageEventArgs> SimpleMessageHandler {
            get {
                return this.mSimpleMessageHandler;
            }
            set {
                this.mSimpleMessageHandler = value;
                // Setting a handler turns redirection on, but clearing it leaves redirection on.
                // Messages then fall back to the default dialogs.
                if (value != null) {
                    this.RedirectMessagesToClient = true;
                }
            }
        }

        private EventHandler<MessageEventArgs> DataInputMessageHandler {
            get {
                return this.mDataInputMessageHandler;
            }
            set {
                this.mDataInputMessageHandler = value;
                if (value != null) {
                    this.RedirectMessagesToClient = true;
                }
            }
        }

        private EventHandler ResultsChangedHandler {
            get {
                return this.mResultsChangedHandler;
            }
            set {
                this.mResultsChangedHandler = value;
                // Only a non-null handler keeps the remote results event subscribed.
                if (this.mResultsChangedHandler == null) {
                    this.mRemoteAte.ResultsChangedEvent -= new EventHandler(OnResultsChanged);
                }
                else {
                    this.mRemoteAte.ResultsChangedEvent += new EventHandler(OnResultsChanged);
                }
            }
        }

        private EventHandler<TestListChangedEventArgs> TestListChangedHandler {
            get {
                return this.mTestListChangedHandler;
            }
            set {
                this.mTestListChangedHandler = value;
                // Only a non-null handler keeps the remote test-list event subscribed.
                if (this.mTestListChangedHandler == null) {
                    this.mRemoteAte.TestListChangedEvent -= new EventHandler<TestListChangedEventArgs>(OnTestListChanged);
                }
                else {
                    this.mRemoteAte.TestListChangedEvent += new EventHandler<TestListChangedEventArgs>(OnTestListChanged);
                }
            }
        }

        [Browsable(false)]
        protected override void Dispose(bool isDisposing) {
            // Repeated Dispose calls return here, because mAlreadyDisposed is set even when the
            // first call throws.
            if (this.mAlreadyDisposed) {
                return;
            }
            try {
                if (isDisposing) {
                    try {
                        // Every callback is removed, including ones that may never have been
                        // added, so no remote event keeps a reference to this sink.
                        this.mRemoteAte.PingEvent -= new EventHandler<RemoteAteEventArgs>(OnPingReply);
                        this.mRemoteAte.MessageEvent -= new EventHandler<MessageEventArgs>(OnMessage);
                        this.mRemoteAte.TestListChangedEvent -= new EventHandler<TestListChangedEventArgs>(OnTestListChanged);
                        this.mRemoteAte.ResultsChangedEvent -= new EventHandler(OnResultsChanged);
                        this.mRemoteAte.ClosingEvent -= new EventHandler<RemoteAteEventArgs>(OnAppClosing);
                        this.mRemoteAte.RunStoppingEvent -= new EventHandler<RemoteAteEventArgs>(OnRunStopping);
#pragma warning disable 0618 // disable obsolete warning here too
                        this.mRemoteAte.ValidateClientsEvent -= new EventHandler<RemoteAteEventArgs>(OnValidateClients);
#pragma warning restore 0618
                        if (this.mDataInputDlg != null) {
                            this.mDataInputDlg.Dispose();
                        }
                        if (this.AppEventSink != null) {
                            this.AppEventSink.Dispose();
                        }
                    }
                    catch {
                        // Any failure while unsubscribing or disposing is replaced by
                        // TestEngineNotFoundException and the original exception is lost. The
                        // finally block still marks the object disposed and calls the base
                        // Dispose.
                        throw new TestEngineNotFoundException(); // Generally due to a xap timeout on the server not the client...we're gone...
                    }
                }
            }
            finally {
                this.mAlreadyDisposed = true;
                base.Dispose(isDisposing);
            }
        }

        private void InUIOnDataInputRequiredMessage(object sender, MessageEventArgs e) {
            if (this.DataInputMessageHandler == null) {
                // The dialog stays in mDataInputDlg only while ShowDialog runs, which lets
                // OnRunStopping cancel it. The field is null again once the dialog closes.
                this.mDataInputDlg = new DataInputDlg();
                this.mDataInputDlg.Caption = e.Caption;
                this.mDataInputDlg.Instructions = e.Message;
                e.Response = this.mDataInputDlg.ShowDialog(this.mOwner);
                e.Data = this.mDataInputDlg.Data;
                this.mDataInputDlg = null;
            }
            else {
                this.DataInputMessageHandler(this, e);
            }
            // The response always goes back to the test engine, whether the default dialog or the
            // client's handler filled it in.
            this.mRemoteAte.ReceiveRemoteResponse(e);
        }

        private void InUIOnSimpleMessage(object sender, MessageEventArgs e) {
            if (!string.IsNullOrEmpty(e.Url)) {
                e.Url = "http://" + this.mIpAddress + "/" + e.Url;
            }
            if (this.SimpleMessageHandler == null) {
                UserMsgDlg dlg = new UserMsgDlg();
                dlg.Args = e;
                dlg.Owner = this.mOwner;
                // The default dialog is modal, and its result becomes the response returned to the
                // server.
                e.Response = dlg.ShowDialog();
            }
            else {
                this.SimpleMessageHandler(this, e);
            }
            this.mRemoteAte.ReceiveRemoteResponse(e);
        }

        private void CreateAppEventSink(string IPAddress, string applicationDirectory) {
            // Find the app's dll in an optional subdirectory below the AM...
            // ignore errors that could otherwise help us find our dll; all we want to discern is 
            // whether we can create something useful (i.e. a functioning AppEventSink)
            string[] dlls = Directory.GetFiles(applicationDirectory, "*.dll");
            foreach (string dllFile in dlls) {
                // ReflectionOnlyLoadFrom has no way to do this...Use LoadFrom here...
                Assembly assembly;
                try {
                    assembly = Assembly.LoadFrom(dllFile);
                }
                catch (BadImageFormatException) {
                    continue;
                }
                catch (FileLoadException) {
                    continue;
                }
                foreach (Type type in assembly.GetExportedTypes()) {
                    foreach (Type derivitive in type.GetInterfaces()) {
                        // The interface is matched by its full name string, not by type identity.
                        if (derivitive.FullName == "Agilent.Infiniium.AppFW.Remote.IRemoteAppUtilities") {
                            foreach (MemberInfo member in type.GetMembers()) {
                                // The factory is called as a static method with no arguments. Only
                                // a result whose ApplicationName equals the test engine's is used.
                                if (member.GetCustomAttributes(typeof(UtilityFactoryMethodAttribute), false).Length > 0) {
                                    MethodInfo method = type.GetMethod(member.Name);
                                    object utils = method.Invoke(null, null);
                                    IRemoteAppUtilities remoteAppUtils = utils as IRemoteAppUtilities;
                                    if (remoteAppUtils != null && remoteAppUtils.ApplicationName == this.mRemoteAte.ApplicationName) {
                                        // Found the appication DLL.
                                        MethodInfo activatorMethod = GetRemoteAppAccessor(type);
                                        if (activatorMethod != null) {
                                            // The activator must be static and take the IP address
                                            // as its only argument. A result that is not an
                                            // IRemoteApp is ignored.
                                            IRemoteApp remoteApp = activatorMethod.Invoke(null, new object[] { IPAddress }) as IRemoteApp;
                                            if (remoteApp != null) {
                                                try {
                                                    // Ping confirms that the application is reachable
                                                    // before an event sink is built for it.
                                                    remoteApp.Ping();
                                                    MethodInfo appEventSinkFactory = GetAppEventSinkFactoryMethod(type);
                                                    if (appEventSinkFactory != null) {
                                                        // The search does not stop after a match, so the
                                                        // last matching type that succeeds determines
                                                        // mAppEventSink.
                                                        this.mAppEventSink = appEventSinkFactory.Invoke(null, new object[] { remoteApp, this.mOwner }) as EventSink;
                                                    }
                                                }
                                                catch (SocketException) {
                                                    // squelch exception due to no app being there at this time.
                                                    if (this.AppEventSink != null) {
                                                        this.AppEventSink.Dispose();
                                                    }
                                                    this.mAppEventSink = null;
                                                }
                                                catch (System.Runtime.Remoting.RemotingException) {
                                                    // squelch exception due to no app being there at this time.
                                                    if (this.AppEventSink != null) {
                                                        this.AppEventSink.Dispose();
                                                    }
                                                    this.mAppEventSink = null;
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first public member marked with ActivatorMethodAttribute, looked up again by
        /// name as a method. Returns null when no member carries the attribute.
        /// </summary>
        private static MethodInfo GetRemoteAppAccessor(Type type) {
            MethodInfo retVal;
            foreach (MemberInfo member in type.GetMembers()) {
                if (member.GetCustomAttributes(typeof(ActivatorMethodAttribute), false).Length > 0) {
                    retVal = type.GetMethod(member.Name);
                    return retVal;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first public member marked with EventSinkFactoryMethodAttribute, looked up
        /// by name. Returns null when none carries it.
        /// </summary>
        private static MethodInfo GetAppEventSinkFactoryMethod(Type type) {
            MethodInfo retVal;
            foreach (MemberInfo member in type.GetMembers()) {
                if (member.GetCustomAttributes(typeof(EventSinkFactoryMethodAttribute), false).Length > 0) {
                    retVal = type.GetMethod(member.Name);
                    return retVal;
                }
            }
            return null;
        }

        private IRemoteAte mRemoteAte;
        private EventHandler<TestListChangedEventArgs> mTestListChangedHandler;
        private EventHandler mResultsChangedHandler;
        private EventHandler<RemoteAteEventArgs> mAppClosing;
        private EventHandler<MessageEventArgs> mSimpleMessageHandler;
        private EventHandler<MessageEventArgs> mDataInputMessageHandler;
        private DataInputDlg mDataInputDlg;
        private Form mOwner;
        /// <summary>
        /// The server address used to build absolute URLs for web content in messages.
        /// </summary>
        private readonly string mIpAddress;
        private string mPingReply;
        private bool mAlreadyDisposed;
        private EventSink mAppEventSink;
    }
}
