using System;
using Agilent.Infiniium.AppFW.Remote;

namespace RalroTra
{
	/// <summary>
	/// The state of remote control that the application's user messages follow.
	/// </summary>
	public static class RemoteAppUtils
	{
		private static bool sIsRemote;
		private static EventHandler<MessageEventArgs> sAppMessageEventHandlers;

		/// <summary>
		/// True while a remote client's request is being carried out: user messages then go to
		/// the client (or are suppressed) instead of being shown here.
		/// </summary>
		public static bool IsRemote
		{
			get { return sIsRemote; }
			set { sIsRemote = value; }
		}

		/// <summary>
		/// The remote clients' handlers of user messages; null when no client takes them.
		/// </summary>
		public static EventHandler<MessageEventArgs> AppMessageEventHandlers
		{
			get { return sAppMessageEventHandlers; }
			set { sAppMessageEventHandlers = value; }
		}
	}
}
