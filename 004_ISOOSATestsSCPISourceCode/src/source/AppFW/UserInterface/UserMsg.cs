using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms; //for MessageBox, FileDialog
using System.Diagnostics;
using System.Text.RegularExpressions;
using RalroTra;
using RalroTra.Utilities;
using Ivi.Visa.Interop;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using Agilent.Infiniium.AppFW.Basics;

namespace RalroTra
{
	/// <summary>
	/// Provides simple general-purpose message box features
	/// allowing the user to control appearance and update
	/// a message log
	/// </summary>
	public class UserMsg : IUserMessage
	{
		/// <summary>
		/// Serializes WriteToLog across threads. NewLog, when it is called from Initialize, runs
		/// outside this lock.
		/// </summary>
		private static readonly object sSyncObject = new object();
		private bool mBeepWhenUserPrompted = true;
		private bool mBeepOnlyDuringRun = true;
		private static UserMsg sObj = new UserMsg();
		private static DataInputDlg sDataInputDlg = null;
		const string s_strPathPrefix = "message_";
		private static string s_strPath = "";
		private static string s_strPathFile = "";
		private static string s_strAppName = "";
		private const int NUM_LOG_FILES = 10;
		private static Form mMainDlg = null;
		private static UserMsgDlg mCurrentMessage = null;
		private static MessageEventArgs s_MessageArgs = null;
		/// <summary>
		/// Suppressed messages are kept newest-first at index 0. Only the latest five are retained,
		/// and unused slots are null.
		/// </summary>
		private static readonly int mMaxNumSuppressedMessages = 5;
		private static bool mRemoteSuppressAllMessages = false;
		// RemoteSuppressSimpleMessages refers to all message types except DataInputDlgs
		private static bool mRemoteSuppressSimpleMessages = false;
		private static bool mSuppressDataInputMessages = false;
		private static bool mSuppressCustomMessages = false;
		private static readonly MessageEventArgs[] mSuppressedMessages =
			new MessageEventArgs[mMaxNumSuppressedMessages];
		private static readonly ArrayList mMessageAutoResponseMap =
			new ArrayList();
		private static string sInstallDirectory;

		// window type prefs
		private static bool mShowInformationDialogs = true;
		private static bool mShowWarningDialogs = true;
		private static bool mShowErrorDialogs = true;

		/// <summary>
		/// Four-letter codes start each log entry after the timestamp. T is Tell, A is Ask, D is
		/// AskForData; SPR means suppressed, DSB type disabled, LCL shown locally, RMT sent to the
		/// remote client.
		/// </summary>
		private static readonly string LOG_CODE_TELL_SUPPRESSED = "TSPR";
		private static readonly string LOG_CODE_TELL_TYPE_DISABLED = "TDSB";
		private static readonly string LOG_CODE_TELL_DISPLAYED_LOCALLY = "TLCL";
		private static readonly string LOG_CODE_TELL_REDIRECTED_TO_REMOTE_MACHINE = "TRMT";
		private static readonly string LOG_CODE_ASK_SUPPRRESSED = "ASPR";
		private static readonly string LOG_CODE_ASK_DISPLAYED_LOCALLY = "ALCL";
		private static readonly string LOG_CODE_ASK_REDIRECTED_TO_REMOTE_MACHINE = "ARMT";
		private static readonly string LOG_CODE_ASKFORDATA_SUPPRRESSED = "DSPR";
		private static readonly string LOG_CODE_ASKFORDATA_DISPLAYED_LOCALLY = "DLCL";
		private static readonly string LOG_CODE_ASKFORDATA_REDIRECTED_TO_REMOTE_MACHINE = "DRMT";
		public static readonly string LOG_CODE_REMOTE_PROGRAMMING_INTERFACE_CALL = "RPIC";
		public static readonly string LOG_CODE_REMOTE_PROGRAMMING_INTERFACE_RESPONSE = "RPIR";

		private static bool mLogEvents = false;

		// For limiting the size of the log file
		private static readonly double MAX_LOGFILE_SIZE = 10e6;

		/// <summary>
		/// Message categories
		/// </summary>
		[CLSCompliant(true)]
		public enum EMsgType
		{
			InternalError = 0,
			Event = 1,
			Info = 2,
			Warning = 3,
			Error = 4,
		}

		/// <summary>
		/// Return instance of the class
		/// </summary>
		public static UserMsg I
		{
			// The static initializer runs once, so every caller gets the same instance, which
			// holds only the beep settings.
			get
			{
				//static initialization, thread-safe
				return sObj;
			}
		}

		/// <summary>
		/// Indicates that messages should not be posted to user interface
		/// </summary>
		public static bool RemoteSuppressAllMessages
		{
			get { return mRemoteSuppressAllMessages; }
			set { mRemoteSuppressAllMessages = value; }
		}

		/// <summary>
		/// Indicates that simple messages should not be posted to the user
		/// interface. These include Ask and Tell messages. Does not affect
		/// AskForData messages. Note that if RemoteSuppressAllMessages is true,
		/// then RemoteSuppressSimpleMessages will also be true.
		/// </summary>
		public static bool RemoteSuppressSimpleMessages
		{
			get
			{
				// Suppress-all overrides this getter without touching the stored value, so
				// clearing it restores the earlier setting.
				if (RemoteSuppressAllMessages)
				{
					return true;
				}
				return mRemoteSuppressSimpleMessages;
			}
			set { mRemoteSuppressSimpleMessages = value; }
		}

		/// <summary>
		/// Indicates that AskForData messages should not be posted to the user
		/// interface. Does not affect other message types. Note that if
		/// RemoteSuppressAllMessages is true, then RemoteSuppressDataInputMessages
		/// will also be true.
		/// </summary>
		public static bool RemoteSuppressDataInputMessages
		{
			get
			{
				if (RemoteSuppressAllMessages)
				{
					return true;
				}
				return mSuppressDataInputMessages;
			}
			set { mSuppressDataInputMessages = value; }
		}
        
		/// <summary>
		/// Indicates that Custom messages (which are usually dialog boxes containing
		/// multiple questions and responses) should not be posted to the user
		/// interface. Does not affect other message types. Note that if
		/// RemoteSuppressAllMessages is true, then RemoteSuppressCustomMessages
		/// will also be true.
		/// </summary>
		[Obsolete]
		public static bool RemoteSuppressCustomMessages
		{
			get
			{
				if (RemoteSuppressAllMessages)
				{
					return true;
				}
				return mSuppressCustomMessages;
			}
			set { mSuppressCustomMessages = value; }
		}

		/// <summary>
		/// Return a list of the messages that have been suppressed.
		/// </summary>
		public static MessageEventArgs[] SuppressedMessages
		{
			// This is the live array, not a copy. Later pushes and purges show through it.
			get { return mSuppressedMessages; }
		}
		/// <summary>
		/// Indicate if messages should be redirected to remote client.
		/// </summary>
		public static bool RedirectMessagesToRemoteClient
		{
			get
			{
				// Redirection depends only on whether a client handler is registered.
				return (RemoteAppUtils.AppMessageEventHandlers != null);
			}
		}
		/// <summary>
		/// If set to true, dialogs of type EMsgType.Information will be displayed
		/// in the user interface.
		/// </summary>
		public static bool ShowInformationDialogs
		{
			get { return mShowInformationDialogs; }
			set { mShowInformationDialogs = value; }
		}
		/// <summary>
		/// If set to true, dialogs of type EMsgType.Warning will be displayed
		/// in the user interface.
		/// </summary>
		public static bool ShowWarningDialogs
		{
			get { return mShowWarningDialogs; }
			set { mShowWarningDialogs = value; }
		}
		/// <summary>
		/// If set to true, dialogs of type EMsgType.Error will be displayed
		/// in the user interface
		/// </summary>
		public static bool ShowErrorDialogs
		{
			get { return mShowErrorDialogs; }
			set { mShowErrorDialogs = value; }
		}
		/// <summary>
		/// If the current message queue is non-empty, the current
		/// message will be stored in CurrentMessage.  If there is
		/// not open message, CurrentMessage will be null.
		/// </summary>
		public static UserMsgDlg CurrentMessage
		{
			get
			{
				return mCurrentMessage;
			}
			set
			{
				mCurrentMessage = value;
			}
		}
		/// <summary>
		/// When set to true, both the user interface display and the message
		/// log will contain Event messages.  Allowing this messages for a part of the
		/// UI or a test run allows a log for an entire session to be captured.
		/// </summary>
		public static bool LogEvents
		{
			get
			{
				return mLogEvents;
			}
			set
			{
				mLogEvents = value;
			}
		}
		/// <summary>
		/// If set to true, the computer's speaker will play a "tada" noise when a user
		/// prompt is displayed
		/// </summary>
		public bool BeepOnUserPrompt
		{
			get
			{
				return mBeepWhenUserPrompted;
			}
			set
			{
				mBeepWhenUserPrompted = value;
			}
		}
		/// <summary>
		/// If this and BeepOnUserPrompt are set to true, the Hydra will
		/// beep when a user dialog occurs only when the Hydra is in the
		/// run state
		/// </summary>
		public bool BeepOnlyDuringRun
		{
			get
			{
				return mBeepOnlyDuringRun;
			}
			set
			{
				mBeepOnlyDuringRun = value;
			}
		}
		/// <summary>
		/// Produce a quick "attention beep"
		/// </summary>
		public void Beep()
		{
			Utils.AsyncAttentionBeep();
		}
		/// <summary>
		/// Return a printable string for a message type
		/// </summary>
		/// <param name="eMsgType">the message type</param>
		/// <returns>a string, obviously</returns>
		public static string ToString(UserMsg.EMsgType eMsgType)
		{
			switch (eMsgType)
			{
				case EMsgType.Event:
					return "Event";
				case EMsgType.Info:
					return "Information";
				case EMsgType.Warning:
					return "Warning";
				case EMsgType.Error:
					return "Error";
				case EMsgType.InternalError:
					return "Internal Error";
				default:
					return "";
			}
		}
		/// <summary>
		/// Used to convert UserMsg.EMsgType into MessageBoxIcon
		/// </summary>
		/// <param name="eMsgType">Event, Info, Warning, or Error</param>
		/// <returns>The corresponding icon</returns>
		public static MessageBoxIcon ToIcon(UserMsg.EMsgType eMsgType)
		{
			switch (eMsgType)
			{
				case EMsgType.Info:
					return MessageBoxIcon.Asterisk;
				case EMsgType.Warning:
					return MessageBoxIcon.Warning;
				case EMsgType.Error:
					return MessageBoxIcon.Error;
				default:
					return MessageBoxIcon.None;	//no icon for Event and InternalError
			}
		}

		/// <summary>
		/// The path to install to is saved so that non-static methods can reference the path in Ask.
		/// Non-static methods cannot call static methods of the base class.
		/// </summary>
		public static void Initialize(string strAppName, string installBaseDirectory,
			string strLogPath, Form mainDlg)
		{
			// The app name must be set before NewLog, which writes it into the log header.
			s_strAppName = strAppName;
			sInstallDirectory = installBaseDirectory;
			s_strPath = strLogPath;

			// Create a valid message log
			UserMsg.NewLog(strLogPath);
			mMainDlg = mainDlg;
		}
		/// <summary>
		/// Creates a new log file.  This method will remove older log files,
		/// change file names, and create a new log making the latest first
		/// </summary>
		/// <param name="strPath">
		/// The path indicating where the log files are/will be stored
		/// </param>
		public static void NewLog(string strPath)
		{
			// Rotation keeps message_1 as the newest file and message_10 as the oldest. Counting
			// down from i = 10, message_i is deleted and message_(i-1) is moved into its place, so
			// every target is free before it is filled. For example, files 1..3 become 2..4, then
			// a fresh message_1 is created.
			s_strPathFile = Path.Combine(strPath, "message_1.log");

			//Fool with all the older file names to conduct an orderly transition
			for (int i = NUM_LOG_FILES; i > 1; i--)
			{
				//Change the temporary old path to a new path
				string strTempOldPath = Path.Combine(strPath, s_strPathPrefix + (i - 1) + ".log");
				string strTempNewPath = Path.Combine(strPath, s_strPathPrefix + i + ".log");

				// Delete the new path if it already exists
				if (File.Exists(strTempNewPath))
				{
					File.Delete(strTempNewPath);
				}
				// Move file only if it exists
				if (File.Exists(strTempOldPath))
				{
					File.Move(strTempOldPath, strTempNewPath);
				}
			}

			// Create the new message_1.log file
			StreamWriter swr = new StreamWriter(s_strPathFile, true);	//append files for remote operation openning twice

			//write the header: maybe this is too useful to be useful
			swr.WriteLine(s_strAppName + " Message Log");
			swr.WriteLine("");					//blank line

			swr.Close();
		}

		/// <summary>
		/// Writes a message to the user message log
		/// </summary>
		/// <param name="strMessage">the message to write to the log</param>
		public static void WriteToLog(string strMessage)
		{
			lock(sSyncObject)
			{
				// Write the message with the current data/time to the log
				string strOutMessage = DateTime.Now + " " + strMessage;

				try
				{
					// If the message path does not exist, return
					if (!File.Exists(s_strPathFile))
					{
						// Until Initialize supplies a path, s_strPath is empty and log entries are
						// dropped without error.
						if (s_strPath == "") {
							return;
						}

						//Just delete old files and open a new one
						UserMsg.NewLog(s_strPath);
					}

					// Delete and start a new log file if the log is getting too large
					FileInfo finfoLogFile = new FileInfo(s_strPathFile);
					// The size is checked before writing, so a file can pass 10e6 bytes
					// (10,000,000) by one entry before rotation moves it to message_2.
					if (finfoLogFile.Length >= MAX_LOGFILE_SIZE)
					{
						UserMsg.NewLog(s_strPath);
					}

					// Open for appending (since we are opening and closing the file every time,
					// we could delete the entire path & NewLog instead of setting the "true" flag)
					StreamWriter swr = new StreamWriter(s_strPathFile, true);
					swr.WriteLine(strOutMessage);

					swr.Close();
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}

		/// <summary>
		/// Shows the message log file in Notepad
		/// </summary>
		public static void ShowLog()
		{
			try
			{
				Utils.Launch("notepad.exe", s_strPathFile, false, true, true);
			}
			catch (System.ComponentModel.Win32Exception e)
			{
				Tell("The message log " + s_strPathFile + " could not be opened: " + e.Message, "Message Log", EMsgType.Error);
			}
		}		

		/// <summary>
		/// Returns true if message type should be displayed
		/// </summary>
		/// <param name="messageType">type of message we're checking</param>
		/// <returns>true if message type is enabled; else false</returns>
		static private bool mMessageTypeEnabled(EMsgType messageType)
		{
			// In remote mode every type counts as enabled, so Event messages are logged there
			// whatever LogEvents is set to.
			if (RemoteAppUtils.IsRemote) {
				// Displays should always be made on remote client asap.
				return true;
			}

			switch (messageType)
			{
			case EMsgType.InternalError:
				return true;
			case EMsgType.Event:
				// Either timeout-analysis setting forces Event messages into the log.
				// AnalyzeTimeouts reads the "TimeoutReport" lines from that log.
				if(InternalSettingsMgr.I.AnalyzeTimeouts || InternalSettingsMgr.I.TraceTestStepFlow>0)
				{
					return true;
				}
				return LogEvents;
			case EMsgType.Info:
				return ShowInformationDialogs;
			case EMsgType.Warning:
				return mShowWarningDialogs;
			case EMsgType.Error:
				return mShowErrorDialogs;
			default:
				throw new ArgumentOutOfRangeException("messageType");
			}
		}

		/// <summary>
		/// Displays a message dialog
		/// </summary>
		/// <param name="strMessage">the message to display</param>
		/// <param name="messageType">Event, Info, Warning, or Error</param>
		static public void Tell(string strMessage, UserMsg.EMsgType messageType)
		{
			Tell(strMessage, "", messageType);
		}

		/// <summary>
		/// Displays a message dialog
		/// </summary>
		/// <param name="strMessage">the message to dislay</param>
		/// <param name="strCaption">title: Appname + ": " + Message Type + ": " + strCaption</param>
		/// <param name="messageType">Event, Info, Warning, or Error</param>
		static public void Tell(string strMessage, string strCaption, UserMsg.EMsgType messageType)
		{
			Tell(null, strMessage, strCaption, messageType);
		}

		/// <summary>
		/// Display a message dialog with default buttons
		/// </summary>
		/// <param name="owner">parent dialog</param>
		/// <param name="strMessage">the message to display</param>
		/// <param name="strCaption">title: Appname + ": " + Message Type + ": " + strCaption</param>
		/// <param name="messageType">Event, Info, Warning, or Error</param>
		static public void Tell(Form owner, string strMessage, string strCaption, EMsgType messageType)
		{
			TellArgs ta = new TellArgs();
			ta.Message = strMessage;
			ta.Caption = strCaption;
			ta.MessageType = messageType;

			Tell(owner, ta);
		}

		/// <summary>
		/// Display a message dialog with optional (non-standard) buttons
		/// </summary>
		/// <param name="ta">Message, caption and message type to display</param>
		static public void Tell(TellArgs ta)
		{
			Tell(null, ta);
		}

		/// <summary>
		/// Display a message dialog with optional (non-standard) buttons
		/// </summary>
		/// <param name="owner">The parent (emcompassing) dialog; message appears
		///		within this vicinity so that the user is not confused as to which
		///		window message is intended for</param>
		/// <param name="ta">Message, caption and message type to display</param>
		static public void Tell(Form owner, TellArgs ta)
		{
			bool displayMessageLocally = true;

			if (mMessageTypeEnabled(ta.MessageType))
			{
				MessageEventArgs messageArgs = new MessageEventArgs();
				messageArgs.Message = ta.Message;
				messageArgs.Wrap = ta.Wrap;

				// Example: app "Scope", Warning, caption "Probe" gives "Scope Warning: Probe". An
				// empty caption gives "Scope Warning".
				string caption = s_strAppName + " " + ToString(ta.MessageType) +
					(String.IsNullOrEmpty(ta.Caption) ? "" : ": ") + ta.Caption;
				messageArgs.Caption = caption;

				messageArgs.Buttons = MessageBoxButtons.OK;
				messageArgs.Icon = UserMsg.ToIcon(ta.MessageType);
				messageArgs.DefaultButton = MessageBoxDefaultButton.Button1;

				// Event messages never open a dialog. When enabled they only reach the log below.
				bool remoteSuppressTell = RemoteAppUtils.IsRemote && RemoteSuppressSimpleMessages;
				// Treat Event messages only as informational
				if (ta.MessageType != EMsgType.Event)
				{
					if (remoteSuppressTell)
					{
						// A Tell needs no input, so it is recorded as answered OK without looking
						// up an auto-response.
						messageArgs.Response = DialogResult.OK;
						PushSuppressedUserMessage(messageArgs);
					}
					else
					{
						if(RemoteAppUtils.IsRemote)
						{
                            EventHandler<MessageEventArgs> ameHandler = RemoteAppUtils.AppMessageEventHandlers;

                            // Remote mode with no client handler falls back to a local dialog.
                            displayMessageLocally = (ameHandler == null);
                            if (!displayMessageLocally)
                            {
                                messageArgs.Caption = "[Remote]" + messageArgs.Caption; //mark that message is coming from remote machine
                                TryAppMessageEventHandler(ameHandler, messageArgs);
                            }
						}

						if (displayMessageLocally)
						{
							if (mInvokeRequired())
							{
								// Show the message on the thread that owns the main dialog
								object[] args = { owner, ta };
								// Invoke blocks until Tell has run again on the dialog's thread,
								// and that inner call does the logging. Returning here keeps the
								// entry from being written twice.
								mMainDlg.Invoke(new ITellDelegate( Tell ), args);
								return;
							}
							else
							{
								CurrentMessage = new UserMsgDlg();
								CurrentMessage.Owner = owner;
								CurrentMessage.Args = messageArgs;
								CurrentMessage.TopMost = true;
								CurrentMessage.StartPosition = FormStartPosition.CenterParent;

								Utils.AsyncAttentionBeep();

								// Pop up a modal dialog so that the program flow will
								// be stopped during data collection and it will be brought to
								// the foreground so that the user notices the message
								CurrentMessage.ShowDialog(owner);

								// RemoteClose marks the dialog CloseRequestAccepted when it closes
								// it from another thread. If a client handler now exists, the
								// message is sent again through the remote path with IsRemote
								// forced true. The recursive call writes its own log entry, so
								// this call returns without logging. The finally block always
								// leaves IsRemote false.
								if (CurrentMessage.DlgStatus == UserMsgDlg.EDlgStatus.CloseRequestAccepted &&
									RemoteAppUtils.AppMessageEventHandlers != null)
								{
									RemoteAppUtils.IsRemote = true;
									try
									{
										Tell(owner, ta);
									}
									finally
									{
										RemoteAppUtils.IsRemote = false;
									}
									return;
								}
							}		// !mInvokeRequired
						}		// displayMessageLocally
					}		// remoteSuppressTell
				}		// ta.MessageType != EMsgType.Event
			}		// mMessageTypeEnabled(ta.MessageType)
			else if (ta.MessageType == EMsgType.Event)
			{
				return;
			}

			// Precedence is remote suppression, then a disabled type, then local versus forwarded
			// display. A disabled Event has already returned above, so it is never logged.
			string logMessagePrefix;
			if (RemoteAppUtils.IsRemote && RemoteSuppressSimpleMessages)
			{
				logMessagePrefix = LOG_CODE_TELL_SUPPRESSED;
			}
			else if(!mMessageTypeEnabled(ta.MessageType))
			{
				logMessagePrefix = LOG_CODE_TELL_TYPE_DISABLED;
			}
			else if (displayMessageLocally)
			{
				logMessagePrefix = LOG_CODE_TELL_DISPLAYED_LOCALLY;
			}
			else
			{
				logMessagePrefix = LOG_CODE_TELL_REDIRECTED_TO_REMOTE_MACHINE;
			}
			WriteToLog(logMessagePrefix + " " + ToString(ta.MessageType) + " " + ta.Message);
		}

		private static void TryAppMessageEventHandler(
			EventHandler<MessageEventArgs> ameHandler, MessageEventArgs args)
		{
			try
			{
				// Handler exceptions are logged, then rethrown as ClientCallbackErrorException.
				// The original exception survives only as text in the message.
				ameHandler(null, args);
			}
			catch (Exception ex)
			{
				string baseMessage = "Client's AppMessageEvent handler\n" +
					ameHandler.Method +
					"\n\nthrew exception: \n" + ex.GetType() + ": " + ex.Message +
					"\n\nApp message event was:\n" + args.Message;
				WriteToLog(baseMessage);
				throw new ClientCallbackErrorException(
					baseMessage);
			}
		}

		/// <summary>
		/// Display a dialog query with user-specified buttons
		/// </summary>
		/// <param name="strMessage">The message to display</param>
		/// <param name="strCaption">The message caption</param>
		/// <param name="mbb">User specified buttons</param>
		/// <param name="mbdb">User specified default button</param>
		/// <returns>The value of the user choice, i.e. the button they pushed</returns>
		public static DialogResult Ask(string strMessage, string strCaption,
			MessageBoxButtons mbb, MessageBoxDefaultButton mbdb)
		{
			return Ask(null, strMessage, strCaption, mbb, mbdb);
		}

		/// <summary>
		/// Display a dialog query with user-specified buttons
		/// </summary>
		/// <param name="owner">parent dialog</param>
		/// <param name="strMessage">The message to display</param>
		/// <param name="strCaption">The message caption</param>
		/// <param name="mbb">User specified buttons</param>
		/// <param name="mbdb">User specified default button</param>
		/// <returns>The value of the user choice, i.e. the button they pushed</returns>
		public static DialogResult Ask(System.Windows.Forms.Form owner, string strMessage,
			string strCaption, MessageBoxButtons mbb, MessageBoxDefaultButton mbdb)
		{
			MessageEventArgs args = new MessageEventArgs();
			args.Message = strMessage;
			args.Caption = strCaption;
			args.Buttons = mbb;
			args.Icon = MessageBoxIcon.Question;
			args.DefaultButton = mbdb;

			return Ask(owner, args);
		}

        /// <summary>
        /// Display a dialog query using the parameters specified by a
        /// MessageEventArgs structure.
        /// </summary>
        /// <param name="args">Specifies the formatting for the dialog</param>
        /// <returns>The user response</returns>
		public static DialogResult Ask(MessageEventArgs args)
        {
            return Ask(null, args);
        }

		/// <summary>
		/// Display a dialog query with all parameters specified in a MessageEventArgs instance.
		/// </summary>
		/// <param name="owner">parent dialog</param>
		/// <param name="mea">Specifies the dialog characteristics and messages to display</param>
		/// <returns>The user response</returns>
        public static DialogResult Ask(System.Windows.Forms.Form owner, MessageEventArgs mea)
        {
            mea.Validate();

            // Work on a copy so the caption and Url changes below never alter the caller's object.
            // The Invoke path depends on this.
            MessageEventArgs args = new MessageEventArgs();
            args.Message = mea.Message;

            args.Caption = mea.Caption;
            args.Buttons = mea.Buttons;
            args.Icon = MessageBoxIcon.Question;
            args.DefaultButton = mea.DefaultButton;
            args.Url = mea.Url;
            args.SuppressionResponse = mea.SuppressionResponse;

            // The ": " separator is added only when both parts are non-empty. "Scope" plus
            // "Confirm" gives "Scope: Confirm"; an empty app name gives just "Confirm".
            string caption = s_strAppName +
                (!String.IsNullOrEmpty(s_strAppName) &&  !String.IsNullOrEmpty(args.Caption) ? ": " : "") +
				mea.Caption;
            args.Caption = caption;

			args.Wrap = mea.Wrap;

			bool displayMessageLocally = true;
			DialogResult dlgResult = DialogResult.None;
			bool remoteSuppressAsk = RemoteAppUtils.IsRemote && RemoteSuppressSimpleMessages;

			if (remoteSuppressAsk)
			{
				// If amto is not DialogResult.None, then the message can be
				// safely suppressed since the user input is not required
				MessageAutoResponse amto = GetAutoResponse(args);
				// SuppressionResponse wins over the registered patterns. With neither one,
				// GetAutoResponseForMessage throws, so a suppressed Ask with no known answer
				// aborts instead of returning None. A response that does not fit the buttons, such
				// as Yes for OKCancel, is rejected by ValidateResponse.
				dlgResult = amto.DialogResult;

				args.Response = dlgResult;
				ValidateResponse(args);
				PushSuppressedUserMessage(args);
			}
			else
			{
				if(RemoteAppUtils.IsRemote)
				{
                    EventHandler<MessageEventArgs> ameHandler = RemoteAppUtils.AppMessageEventHandlers;
                    displayMessageLocally = (ameHandler == null);
                    if (!displayMessageLocally)
                    {
                        // Clear the single response slot before calling the client, so a response
                        // left over from an earlier message can never be paired with this one.
                        s_MessageArgs = null;
                        // Indicate this message originated from remote programmer
                        args.Caption = "[Remote]" + args.Caption;
                        // Make the url client-independent
                        string url = Utils.MakePathRelativeToHelpDir(args.Url);
                        // The remote and local copies of the Url differ only in the last argument
                        // passed to MakeHelpDirUrl.
                        args.Url = Utils.MakeHelpDirUrl(sInstallDirectory, url, false);

                        TryAppMessageEventHandler(ameHandler, args);

                        // The handler is expected to call ReceiveRemoteResponse before it returns,
                        // which fills s_MessageArgs. If it never does, s_MessageArgs is still null
                        // from the reset above, and ExtractResponse logs the mismatch and throws
                        // ArgumentException.
                        UserResponsePair response = ExtractResponse(args, s_MessageArgs);
                        dlgResult = response.DialogResult;
                    }
                }

				if (displayMessageLocally)
				{
					// Process Abort in GUI thread
					if (mInvokeRequired())
					{
						object[] dialogParams = { owner, mea };
						// Pass the caller's original mea, not the modified copy. The inner call
						// rebuilds args from it, so the app name and "[Remote]" are not added
						// twice.
						return (DialogResult)mMainDlg.Invoke(new IAskDelegate(Ask), dialogParams);
					}
					else
					{
						// Make the url client-dependent
						string url = Utils.MakePathRelativeToHelpDir(args.Url);
						args.Url = Utils.MakeHelpDirUrl(sInstallDirectory, url, true);

						CurrentMessage = new UserMsgDlg();
						CurrentMessage.Owner = owner;
						CurrentMessage.Args = args;
						CurrentMessage.TopMost = true;

						CurrentMessage.StartPosition = FormStartPosition.CenterParent;
						Utils.AsyncAttentionBeep();

                        dlgResult = CurrentMessage.ShowDialog(owner);

						// Same rerouting as in Tell: a dialog closed by RemoteClose is sent again
						// to the remote client. The recursive call's result and its log entry
						// replace this call's.
						if (CurrentMessage.DlgStatus == UserMsgDlg.EDlgStatus.CloseRequestAccepted &&
							RemoteAppUtils.AppMessageEventHandlers != null)
						{
							RemoteAppUtils.IsRemote = true;
							try
							{
								return Ask(owner, mea);
							}
							finally
							{
								RemoteAppUtils.IsRemote = false;
							}
						}
					}		// !mInvokeRequired
				}		// displayMessageLocally
			}		// remoteSuppressAsk

			string logMessagePrefix;
			if (RemoteSuppressSimpleMessages)
			{
				logMessagePrefix = LOG_CODE_ASK_SUPPRRESSED;
			}
			else
			{
				if (displayMessageLocally)
				{
					logMessagePrefix = LOG_CODE_ASK_DISPLAYED_LOCALLY;
				}
				else
				{
					logMessagePrefix = LOG_CODE_ASK_REDIRECTED_TO_REMOTE_MACHINE;
				}
			}

			WriteToLog(logMessagePrefix + " '" + args.Message + "' Response=" + dlgResult +
				"(" + args.Buttons + ")");

            return dlgResult;
        }

		/// <summary>
		/// Without a main dialog, nothing is marshalled and dialogs open on the calling thread.
		/// </summary>
		private static bool mInvokeRequired()
		{
			return ((mMainDlg != null) && mMainDlg.InvokeRequired);
		}

		/// <summary>
		/// This will return a double value from a user.  This function will not return until
		/// a valid double value is entered by the user.
		/// </summary>
		/// <param name="message">message to ask user</param>
		/// <param name="caption">caption appears at top of message</param>
		/// <returns>The value the user entered</returns>
		public static double AskForDouble(string message, string caption)
		{
			bool bDoubleValue = false;
			double dblValue = 0.0;
			while(!bDoubleValue)
			{
				try
				{
					// Parsing uses the current culture's number format.
					dblValue = double.Parse(AskForData(null, message,
						caption));
					bDoubleValue = true;
				}
				catch(FormatException)
				{
					Tell("Please enter a numeric value.", "Incorrect data format",
						EMsgType.Error);
				}
			}

			return dblValue;
		}

		/// <summary>
		/// This will return a long from a user.  This function will not return until
		/// a valid long value is entered by the user.
		/// </summary>
		/// <param name="message">message to ask user</param>
		/// <param name="caption">caption appears at top of message</param>
		/// <returns>The value the user entered</returns>
		public static long AskForLong(string message, string caption)
		{
			bool bLongValue = false;
			long lValue = 0;
			while(!bLongValue)
			{
				try
				{
					// Values outside the long range raise OverflowException, which this loop does
					// not catch.
					lValue = long.Parse(AskForData(null, message,
						caption));
					bLongValue = true;
				}
				catch(FormatException)
				{
					Tell("Please enter an integer.", "Incorrect data format",
						EMsgType.Error);
				}
			}

			return lValue;
		}

		/// <summary>
		/// This will return a string from a user.  This function will not return until
		/// the user enters some text.
		/// </summary>
		/// <param name="message">message to ask user</param>
		/// <param name="caption">caption appears at top of message</param>
		/// <returns>The value the user entered</returns>
		public static string AskForString(string message, string caption)
		{
			return AskForData(null, message, caption);
		}

		/// <summary>
		/// This function will ask for text data from the user
		/// </summary>
		/// <param name="owner">owner of the dialog</param>
		/// <param name="message">message to prompt to the user</param>
		/// <param name="caption">caption on the dialog</param>
		/// <returns>The value the user entered.</returns>
		public static string AskForData(IWin32Window owner, string message, string caption)
		{
			AskForDataArgs ai = new AskForDataArgs();
			ai.Message = message;
			ai.Caption = caption;

			return AskForData(owner, ai);
		}

		/// <summary>
		/// This function will ask for text data from the user
		/// </summary>
		/// <param name="afda">contains all the arguments to provide the user</param>
		/// <returns>The value the user entered.</returns>
		public static string AskForData(AskForDataArgs afda)
		{
			return AskForData(null, afda);
		}

		/// <summary>
		/// This function will ask for text data from the user.
		/// </summary>
		/// <param name="owner">parent dialog</param>
		/// <param name="afda">contains all the arguments to provide the user.</param>
		/// <returns>The data the user specifies</returns>
		public static string AskForData(IWin32Window owner, AskForDataArgs afda)
		{
			bool displayMessageLocally = true;
			MessageEventArgs args = new MessageEventArgs();
			args.Buttons = MessageBoxButtons.OKCancel;
			args.Message = afda.Message;

			string caption = s_strAppName +
				(!String.IsNullOrEmpty(s_strAppName) && !String.IsNullOrEmpty(afda.Caption) ? ": " : "") +
				afda.Caption;
			args.Caption = caption;
			args.DataRequired = true;

			// Every branch below overwrites this default (DialogResult.None, null data) or leaves
			// the method.
			UserResponsePair urp = new UserResponsePair();
			bool remoteSuppressAskForData = RemoteAppUtils.IsRemote && RemoteSuppressDataInputMessages;

			if (remoteSuppressAskForData)
			{
				// If amto is not DialogResult.None, then the message can be
				// safely suppressed since the user input is not required
				MessageAutoResponse amto = GetAutoResponseForMessage(afda.Message);

				urp = new UserResponsePair(amto.DialogResult, amto.Data);
				args.Response = amto.DialogResult;
				args.Data = amto.Data;
				ValidateResponse(args);
				PushSuppressedUserMessage(args);
			}
			else
			{
				if(RemoteAppUtils.IsRemote)
				{
                    EventHandler<MessageEventArgs> ameHandler = RemoteAppUtils.AppMessageEventHandlers;
                    displayMessageLocally = (ameHandler == null);
                    if (!displayMessageLocally)
                    {
                        s_MessageArgs = null;
                        // Indicate this message originated from remote programmer
                        args.Caption = "[Remote]" + args.Caption;

                        TryAppMessageEventHandler(ameHandler, args);

                        urp = ExtractResponse(args, s_MessageArgs);
                    }
			    }
			    
				if (displayMessageLocally)
				{
					if (mInvokeRequired())
					{
						// Show the prompt on the thread that owns the main dialog
						object[] dialogParams = { owner, afda };
						// Invoke blocks until the inner call returns. That call does the logging
						// and throws on Cancel itself.
						return (string)mMainDlg.Invoke(new IAskForDataDelegate(AskForData), dialogParams);
					}
					else
					{
						sDataInputDlg = new DataInputDlg();
						// The local dialog shows afda.Caption as given. The composed caption with
						// the app name goes only to the remote client.
						sDataInputDlg.Caption = afda.Caption;
						sDataInputDlg.Data = afda.InitialData;
						sDataInputDlg.Instructions = afda.Message;
						sDataInputDlg.TopMost = true;
						sDataInputDlg.StartPosition = FormStartPosition.CenterParent;

						Utils.AsyncAttentionBeep();

						DialogResult dlgResult = sDataInputDlg.ShowDialog(owner);

						urp = new UserResponsePair(dlgResult, sDataInputDlg.Data);
					}		// !mInvokeRequired
				}		// displayMessageLocally
			}		// remoteSuppressAskForData

			// Return to FALSE state
			sDataInputDlg = null;

			// If the user cancelled out, abort the test
			if (urp.DialogResult == DialogResult.Cancel)
			{
				// This applies to every path: a local Cancel, a remote client's Cancel, or a
				// Cancel auto-response. Callers such as AskForDouble therefore leave their retry
				// loops through this exception.
				throw new Utilities.UserCancelledTestException();
			}	// DialogResult.Cancel

			string logMessagePrefix;
			if (remoteSuppressAskForData)
			{
				logMessagePrefix = LOG_CODE_ASKFORDATA_SUPPRRESSED;
			}
			else
			{
				if (displayMessageLocally)
				{
					logMessagePrefix = LOG_CODE_ASKFORDATA_DISPLAYED_LOCALLY;
				}
				else
				{
					logMessagePrefix = LOG_CODE_ASKFORDATA_REDIRECTED_TO_REMOTE_MACHINE;
				}
			}

			WriteToLog(logMessagePrefix + " '" + afda.Message + "' Response=" + urp.Data +
				" (" + urp.DialogResult + ")");

			return urp.Data;
		}
        /// <summary>
		/// When running under remote control, programmer application
		/// can specify a response to a previously displayed message
		/// with this method.
		/// </summary>
		/// <param name="args">A MessageEventArgs instance already configured with
		/// a response and data element which is what the user would have specified
		/// if the message was displayed locally</param>
		public static void ReceiveRemoteResponse(MessageEventArgs args)
		{
			ValidateResponse(args);

            // Single slot: a later response overwrites an earlier unread one. Validation runs
            // first, so a response that does not fit the buttons throws back to the caller and
            // leaves the slot unchanged.
            s_MessageArgs = args;
		}

		/// <summary>
		/// When this application is running in remote mode, this
		/// method pairs up a response from the remote programmer
		/// application with a message that was previously sent
		/// to it.  The argsWithResponse parameter is the response
		/// that has been received from the RPA. If args.data and
		/// argsWithResponse.data are null, they will be ignored.
		/// </summary>
		/// <param name="args">A self-contained description of
		/// a message that was previously displayed on the screen
		/// of the remote machine. Generally it would be an
		/// unmodified MessageEventArgs received from the RPA.</param>
		/// <param name="argsWithResponse">Should contain a response and, if applicable,
		/// a data string specified by the remote programmer</param>
		/// <returns>The value the user entered.</returns>
		private static UserResponsePair ExtractResponse(
			MessageEventArgs args, MessageEventArgs argsWithResponse)
		{
			if (args != null && argsWithResponse != null &&
				!String.IsNullOrEmpty(args.Message) && !String.IsNullOrEmpty(argsWithResponse.Message))
			{
				// Split always returns at least one element, so index 0 exists. Only the first
				// segment is compared. For example, "Connect probe\r\nPress OK" is compared as
				// "Connect probe".
				string[] messageLine = args.Message.Split(new char[] {'\n', '\r', '\t'});
				string[] messageLineWithResponse = argsWithResponse.Message.Split(new char[] {'\n', '\r', '\t'});

				// IMPORTANT: The comparison of message lines above is kludgy and limited, but
				// it should work in all circumstances if UserMsg is modified in ways that are
				// safe to remote operation.
				if (messageLine[0] == messageLineWithResponse[0] && // Compare only first line since CR/LFs are replaced when sent via COM
					args.Caption == argsWithResponse.Caption &&
					args.Buttons == argsWithResponse.Buttons &&
					args.Icon == argsWithResponse.Icon &&
					args.DefaultButton == argsWithResponse.DefaultButton)
				{
					return new UserResponsePair(argsWithResponse.Response, argsWithResponse.Data);
				}
			}

			// Reached when either side is null or empty, or when any compared field differs. The
			// caption must match including the "[Remote]" prefix that was added before the handler
			// was called. InternalError is always enabled, so this Tell is always shown or
			// forwarded.
			Tell("Response received from remote user for unknown message", EMsgType.InternalError);
			WriteToLog("Internal Error: \nargs = " + args + "; argsWithResponse = " + argsWithResponse);
			throw new System.ArgumentException();
		}

		private static void ValidateResponse(MessageEventArgs args)
		{
			bool validResponse = true;
			// Response None fails every button set. Button sets not listed here are rejected
			// outright.
			switch (args.Buttons)
			{
				case MessageBoxButtons.AbortRetryIgnore:

					if (args.Response != DialogResult.Abort &&
					    args.Response != DialogResult.Retry &&
						args.Response != DialogResult.Ignore)
					{
						validResponse = false;
					}

					break;

				case MessageBoxButtons.OK:

					if (args.Response != DialogResult.OK)
					{
						validResponse = false;
					}

					break;

				case MessageBoxButtons.OKCancel:

					if (args.Response != DialogResult.OK &&
						args.Response != DialogResult.Cancel)
					{
						validResponse = false;
					}

					break;

				case MessageBoxButtons.RetryCancel:

					if (args.Response != DialogResult.Retry &&
						args.Response != DialogResult.Cancel)
					{
						validResponse = false;
					}

					break;

				case MessageBoxButtons.YesNo:

					if (args.Response != DialogResult.Yes && args.Response != DialogResult.No)
					{
						validResponse = false;
					}

					break;

				case MessageBoxButtons.YesNoCancel:

					if (args.Response != DialogResult.Yes &&
						args.Response != DialogResult.No &&
						args.Response != DialogResult.Cancel)
					{
						validResponse = false;
					}

					break;

				default:
					throw new ArgumentOutOfRangeException("Unhandled button type in UserMsg.ValidateResponse: " + args.Buttons);
			}	// switch (args.Buttons)

			if (!validResponse)
			{
				string exceptionMessage = "Invalid response for query.\n\nMessage = " +
					args.Message +
					"\nValid responses = " + args.Buttons +
					"\nResponse received = " + args.Response;

				throw new UserMessageResponseErrorException(exceptionMessage);
			}
		}

		/// <summary>
		/// Removes all messages from the log of suppressed messages
		/// This is a must before starting remote operation
		/// </summary>
		public static void PreRemoteRun()
		{
			// Clearing the buffer keeps messages suppressed in an earlier remote run out of this
			// run's list.
			PurgeSuppressedUserMessages();
		}

		/// <summary>
		/// Removes all messages from stack of previously suppressed messages
		/// </summary>
		private static void PurgeSuppressedUserMessages()
		{
			for (int i = 0; i < mMaxNumSuppressedMessages; i++)
			{
				mSuppressedMessages[i] = null;
			}
		}

		/// <summary>
		/// Push the specified message onto the top of the stack of
		/// suppressed messages that have been received by this instance.
		/// The pushed message causes another message to be de-queued.
		/// </summary>
		/// <param name="args">Holds the message to push</param>
		private static void PushSuppressedUserMessage(MessageEventArgs args)
		{
			// Move stack down
			for (int i = mMaxNumSuppressedMessages - 1; i > 0; i--)
			{
				// Shift from the bottom up so each slot is copied before it is overwritten. The
				// entry at index 4 is dropped. After six pushes, index 0 holds the newest message
				// and the first push is gone.
				mSuppressedMessages[i] = mSuppressedMessages[i - 1];
			}

			mSuppressedMessages[0] = args;
		}


		/// <summary>
		/// Associate a message description with a specific dialog result response.
		/// Only effective in remote operation.
		/// </summary>
		/// <param name="messageRegEx">message specifier or regular expression</param>
		/// <param name="autoResponse">result that should be returned for messages
		/// of the specified type</param>
		public static void RegisterAutoResponse(string messageRegEx, DialogResult autoResponse)
		{
			RegisterAutoResponse(messageRegEx, autoResponse, string.Empty);
		}

		/// <summary>
		/// Associate a response instance with a message description.  When a message is
		/// to be dispayed, the message type and test condition may cause response
		/// to be sent to the caller by this class.
		/// </summary>
		/// <param name="messageRegEx">message specifier or regular expression</param>
		/// <param name="autoResponse">result that should be returned for messages
		/// of the specified type</param>
		/// <param name="data">string that should be associated with dialog result
		/// response</param>
		public static void RegisterAutoResponse(
			string messageRegEx, DialogResult autoResponse, string data)
		{
			// Don't double include repeats
			foreach (MessageAutoResponse mar in mMessageAutoResponseMap)
			{
				// Patterns are compared as exact strings. Registering an existing pattern again,
				// even with a different response, keeps the first registration. Unregister it
				// first to change it.
				if (messageRegEx == mar.MessageRegEx)
				{
					return;
				}
			}
			mMessageAutoResponseMap.Add(new MessageAutoResponse(messageRegEx, autoResponse, data));
		}

		/// <summary>
		/// If a message connection exists for the specified MessageRegEx, asociation
		/// is removed.
		/// </summary>
		/// <param name="messageRegEx">Regular Expression for message connection</param>
		public static void UnregisterRemoteAutoResponse(string messageRegEx)
		{
			// Matches are collected first because removing from an ArrayList while enumerating it
			// throws InvalidOperationException.
			ArrayList arrDelete = new ArrayList();
			foreach (MessageAutoResponse mar in mMessageAutoResponseMap)
			{
				if (messageRegEx == mar.MessageRegEx)
				{
					arrDelete.Add(mar);
				}
			}

			foreach (MessageAutoResponse delete in arrDelete)
			{
				mMessageAutoResponseMap.Remove(delete);
			}
		}

		/// <summary>
		/// Get a DialogResult which should be auto-responded to the message
		/// described in the MessageEventArgs structure.
		/// </summary>
		/// <param name="args">Structure describing the characteristics of the
		/// message box.</param>
		/// <returns>The suppression response of args if one is set; otherwise the
		/// registered auto response matching the message.</returns>
		private static MessageAutoResponse GetAutoResponse(MessageEventArgs args)
		{
			if (args.SuppressionResponse != DialogResult.None)
			{
				// An explicit SuppressionResponse carries no data.
				return new MessageAutoResponse(String.Empty, args.SuppressionResponse, String.Empty);
			}
			MessageAutoResponse dr = GetAutoResponseForMessage(args.Message);
			return dr;
		}

		/// <summary>
		/// Get a DialogResult which should be auto-responded to the specified
		/// message text.
		/// </summary>
		/// <param name="message">Message that will be displayed to the user</param>
		/// <returns>The first registered auto response whose expression matches;
		/// throws if no match exists</returns>
		private static MessageAutoResponse GetAutoResponseForMessage(string message)
		{
			foreach (MessageAutoResponse amto in mMessageAutoResponseMap)
			{
				// The first match in registration order wins. IsMatch is unanchored, so a pattern
				// matching any part of the text applies. Literal text containing regex
				// metacharacters must be escaped.
				if (Regex.IsMatch(message, amto.MessageRegEx))
				{
					return amto;
				}
			}

			// IMPORTANT: Do not change this message without talking to the
			// IMeasure development team.
			throw new UserMessageResponseErrorException(
				"Action aborted because a message requiring user input was suppressed: '" +
				message + "'");
		}


		/// <summary>
		///		Provides support for premature closure of a user message box.
		///		Call this function to close the message box programmatically.
		/// </summary>
		public static void RemoteStop()
		{
			// Cancels only the data-input dialog. RemoteClose handles message dialogs.
			if (sDataInputDlg != null)
			{
				sDataInputDlg.Cancel();
			}
		}

		/// <summary>
		///		Provides support for premature closure of a user message box.
		///		Call this function to close the message box programmatically.
		/// </summary>
		public static void RemoteClose()
		{
			if (CurrentMessage != null)
			{
				// Only an Active dialog is closed. Setting CloseRequestAccepted afterwards is what
				// Tell and Ask check once ShowDialog returns, to reroute the message.
				if(CurrentMessage.DlgStatus == UserMsgDlg.EDlgStatus.Active)
				{
					if (CurrentMessage.InvokeRequired)
					{
						if(sCloseInvoker==null)
						{
							// One delegate is created and reused for every cross-thread close.
							sCloseInvoker = new MethodInvoker(mClose);
						}
						// CurrentMessage was created in a
						// different thread than this remote call is being
						// executing (from the remote request code)...so we must
						// invoke the close on the same thread the modal dialog box
						// was created on.
						MethodInvoker method = sCloseInvoker;

						CurrentMessage.Invoke(method);
					}
					else
					{
						// The user message was created
						// in this thread so we can just call close..
						CurrentMessage.Close();
					}

					CurrentMessage.DlgStatus = UserMsgDlg.EDlgStatus.CloseRequestAccepted;
				}
			}
		}

		private static MethodInvoker sCloseInvoker;

		private static void mClose()
		{
			CurrentMessage.Close();
		}

		/// <summary>
		/// Checks the dictionary of internal settings and reports
		/// current values to the user.
		/// </summary>
		public static void ReportInternalSettings()
		{
			if (InternalSettingsMgr.I.ActiveSettings.Count > 0)
			{
				string message = "The following internal settings are active:\n\n";
				foreach (InternalSettingsMgr.NameValuePair nvp
					in InternalSettingsMgr.I.ActiveSettings)
				{
					message += nvp.Name + " " + nvp.Value + '\n';
				}
				Tell(message, EMsgType.Info);
			}
		}

		/// <summary>
		/// Reads only the current message_1.log, not rotated files. timeouts.txt is overwritten
		/// with every line containing "timeoutreport" in any letter case. Only the labelled lines
		/// feed the statistics.
		/// </summary>
		public static void AnalyzeTimeouts()
		{
			List<string> logEntries = new List<string>();

			// Read all text
			StreamReader logReader = new StreamReader(s_strPathFile);

			// Create/overwrite timeout analysis file
			StreamWriter timeoutReportWriter = new StreamWriter(Path.Combine(s_strPath, "timeouts.txt"));

			while (!logReader.EndOfStream)
			{
				string timeout = logReader.ReadLine();
				if (timeout.ToLower().Contains("timeoutreport"))
				{
					timeoutReportWriter.WriteLine(timeout);
					// Add labeled entries to list
					if (timeout.ToLower().Contains(" label="))
					{
						logEntries.Add(timeout);
					}
				}
			}

			logReader.Close();
			timeoutReportWriter.Close();
			mGenerateTimeoutStats(logEntries);
		}

		private static void mGenerateTimeoutStats(List<string> logEntries)
		{
			// Create a hash element for each label (in loose, opportunistic fashion)
			Hashtable statsMap = new Hashtable();
			foreach (string logEntry in logEntries)
			{
				// Extract label from "TimeoutReport label='...' startIndex|elapsed|timeout|result"
				string label = mExtractLabel(logEntry);

				// Find or create the statistics for this label
				TimeoutStat timeoutStat = null;
				if (statsMap.ContainsKey(label))
				{
					timeoutStat = (TimeoutStat)statsMap[label];
				}
				else
				{
					timeoutStat = new TimeoutStat();
					statsMap.Add(label, timeoutStat);
				}

				// Service this (SomeString', 31|50.003487|50|Success'
				string[] strSplit =
					logEntry.TrimEnd(new char[] { '\'' }).Split(new char[] { '|' });

				// Record elapsed time found in timeout report log line
				double timeoutResult = Double.Parse(strSplit[1]);
				timeoutStat.AddValue(timeoutResult);
			}

			// Generate stats file
			StreamWriter timeoutStatsWriter =
				new StreamWriter(Path.Combine(s_strPath, "timeoutstats.txt"));

			// Hashtable order is unspecified, so the order of lines in the stats file can vary
			// between runs.
			foreach (DictionaryEntry statPair in statsMap)
			{
				// Generate labeled counter
				string statLine = statPair.Key + ":";

				TimeoutStat stats = (TimeoutStat) statPair.Value;
				statLine += " Count=" + stats.Count;
				statLine += " Min=" + stats.Min;
				statLine += " Max=" + stats.Max;
				statLine += " Mean=" + stats.Mean;
				statLine += " STD=" + stats.STD;

				timeoutStatsWriter.WriteLine(statLine.TrimEnd(new char[] {','}));
			}

			timeoutStatsWriter.Close();
		}

		private static string mExtractLabel(string logEntry)
		{
			// Find index of start of label: "TimeoutReport label='...' startIndex|elapsed|timeout|result"
			string labelStartMarker = " label='";
			// Searching the lowercased text lets "Label='" match as well. "TimeoutReport
			// label='Init' 3|1.2|5|Success" yields "Init".
			int labelStartIndex = logEntry.ToLower().IndexOf(labelStartMarker) + labelStartMarker.Length;

			// Extract string from beginning of label to end of entry
			string strLogEntry = logEntry.Substring(labelStartIndex,
				logEntry.Length - labelStartIndex);

			// Find index of end of label: "TimeoutReport label='...' startIndex|elapsed|timeout|result"
			string labelEndMarker = "'";
			int labelEndIndex = strLogEntry.IndexOf(labelEndMarker);

			// Extract label portion
			strLogEntry = strLogEntry.Substring(0, labelEndIndex);

			return strLogEntry;
		}

		private delegate void ITellDelegate(Form owner, TellArgs ta);
		private delegate DialogResult IAskDelegate(Form owner, MessageEventArgs args);
		private delegate string IAskForDataDelegate(IWin32Window owner, AskForDataArgs afda);

		private class TimeoutStat
		{
			/// <summary>
			/// Running sums let Mean and STD be computed without storing the values. STD is the
			/// sample standard deviation, sqrt((n*sumSq - sum^2) / (n*(n-1))). For values 1 and 3:
			/// n=2, sum=4, sumSq=10, so (20-16)/2 = 2, STD ≈ 1.414, Mean 2.
			/// </summary>
			private long mCount;
			/// <summary>
			/// The starting extremes guarantee that the first value sets both Min and Max.
			/// </summary>
			private double mMin = double.MaxValue;
			private double mMax = double.MinValue;
			private double mSum;
			private double mSumSq;

			public long Count { get {return mCount;} }

			public double Min
			{
				get
				{
					return mMin;
				}
			}

			public double Max
			{
				get
				{
					return mMax;
				}
			}

			public double Mean { get { return mSum/mCount; } }

			public  double STD
			{
				get
				{
					return Math.Sqrt((mCount*mSumSq - Math.Pow(mSum, 2)) / (mCount * (mCount-1)));
				}
			}

			public void AddValue(double value)
			{
				if (value < mMin)
				{
					mMin = value;
				}
				if (value > mMax)
				{
					mMax = value;
				}
				mCount++;
				mSum += value;
				mSumSq += value * value;
			}
		}

		private struct MessageAutoResponse
		{
			private readonly string mMessageRegEx;
			private readonly DialogResult mAutoResponse;
			private readonly string mData;

			public string MessageRegEx
			{
				get { return mMessageRegEx; }
			}

			public DialogResult DialogResult
			{
				get { return mAutoResponse; }
			}

			public string Data
			{
				get { return mData; }
			}

			public MessageAutoResponse(string messageRegEx, DialogResult autoResponse,
				string data)
			{
				this.mMessageRegEx = messageRegEx;
				this.mAutoResponse = autoResponse;
				this.mData = data;
			}
		}

		public struct UserResponsePair
		{
			private readonly DialogResult mDialogResult;
			private readonly string mData;

			public DialogResult DialogResult
			{
				get
				{
					return mDialogResult;
				}
			}

			public string Data
			{
				get
				{
					return mData;
				}
			}

			public UserResponsePair(DialogResult dialogResult, string data)
			{
				this.mDialogResult = dialogResult;
				this.mData = data;
			}
		}
	}
}
