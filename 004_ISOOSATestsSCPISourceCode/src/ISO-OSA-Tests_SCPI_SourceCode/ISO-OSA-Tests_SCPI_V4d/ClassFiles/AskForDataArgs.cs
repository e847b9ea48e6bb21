namespace RalroTra
{
	/// <summary>
	/// Summary description for AskForDataArgs.
	/// </summary>
	public class AskForDataArgs
	{				
		string mMessage;  // The Tell string to display to the user
		string mCaption;  // The caption used to identify the string		
    string mInitialData; // What should be set as default in the answer box

		bool mWrap = true;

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
    
    public string InitialData
    {
      get { return mInitialData; }
      set { mInitialData = value; }
    }
	}
}
