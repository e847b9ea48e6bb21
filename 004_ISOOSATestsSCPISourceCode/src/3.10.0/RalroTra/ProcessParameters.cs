namespace RalroTra
{
	/// <summary>
	/// Class to contain process parameters for LaunchFile
	/// </summary>
	public class ProcessParameters
	{
		#region Public Data Members
		/// <summary>
		/// Command line arguments to pass to application
		/// </summary>
		public string Args
		{
			get { return mArgs; }
			set { mArgs = value; }
		}

		/// <summary>
		/// The full file name of process being launched
		/// </summary>
		public string FullPath
		{
			get { return mFullPath; }
			set { mFullPath = value; }
		}

		/// <summary>
		/// Indicates if the startup window should be visible
		/// </summary>
		public bool Show
		{
			get { return mShow; }
			set { mShow = value; }
		}

		/// <summary>
		/// Indicates if the shell should be used to start the process
		/// </summary>
		public bool UseShellExecute
		{
			get { return mUseShellExecute; }
			set { mUseShellExecute = value; }
		}

		/// <summary>
		/// Indicates if the launching application should continue running until
		/// this process specified in FullPath is terminated
		/// </summary>
		public bool WaitForComplete
		{
			get { return mWaitForComplete; }
			set { mWaitForComplete = value; }
		}

		/// <summary>
		/// Indicates if the launching application should continue running until
		/// this process is started
		/// </summary>
		public bool WaitForStart
		{
			get { return mWaitForStart; }
			set { mWaitForStart = value; }
		}

		/// <summary>
		/// If WaitForStart is true, this specifies the number of milliseconds the launching
		/// application should wait for the new process to start before returning from LaunchFile().
		/// </summary>
		public int WaitForStartTimeoutInMilliseconds
		{
			get { return mWaitForStartTimeoutInMilliseconds; }
			set { mWaitForStartTimeoutInMilliseconds = value; }
		}
		#endregion // Public Members

		#region Private Data Members
		private string mArgs;
		private string mFullPath;
		private bool mShow;
		private bool mUseShellExecute;
		private bool mWaitForComplete;
		private bool mWaitForStart;
		private int mWaitForStartTimeoutInMilliseconds = 5000;
		#endregion // Private Members
	}
}
