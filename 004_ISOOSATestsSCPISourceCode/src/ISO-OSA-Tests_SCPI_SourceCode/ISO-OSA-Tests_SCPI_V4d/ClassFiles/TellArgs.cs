namespace RalroTra
{
	/// <summary>
	/// Summary description for TellArgs.
	/// </summary>
	public class TellArgs
	{

		UserMsg.EMsgType mMessageType;
		string mMessage;  // The Tell string to display to the user
		string mCaption;  // The caption used to identify the string
		bool mWrap = true;

		public UserMsg.EMsgType MessageType
		{
			get
			{
				return mMessageType;
			}
			set
			{
				mMessageType = value;
			}
		}

		public string Message
		{
			get { return mMessage; }
			set { mMessage = value; }
		}
		
		public string Caption
		{
			get { return mCaption; }
			set { mCaption = value; }
		}

		public bool Wrap
		{
			get { return mWrap; }
			set { mWrap = value; }
		}
	}
}
