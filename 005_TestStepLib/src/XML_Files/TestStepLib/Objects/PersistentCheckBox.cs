/*
 * Wraps a check box whose state is stored as the string "1.0" or "0.0" in a Config variable named
 * by ConfigVar, read back by SyncWithPersistedValue and written by PersistSetting after each
 * accepted change. OnCheckedChanged first raises ChoiceChanged so subscribers can veto a change; a
 * veto flips the box back under the mSuppressEvents counter, which makes the nested
 * OnCheckedChanged return early. Accepted changes are persisted, passed to the base event, and
 * optionally followed by ResetConnection. It can also supply a Yes/No report header item.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using RalroTra;



namespace TestStepLib.Objects
{
	/// <summary>
	/// Summary description for PersistentCheckBox.
	/// </summary>
	public class PersistentCheckBox : System.Windows.Forms.CheckBox, IPersistableControl, IProvideReportHeaderItem
	{
	
        private System.ComponentModel.IContainer components;

		/// <summary>
		/// mCancelled holds the last ChoiceChanged veto and blocks PersistSetting while set;
		/// mSuppressEvents is a counter rather than a flag so nested suppression from
		/// FireChoiceChanged and mCancelCheckedChanged unwinds correctly.
		/// </summary>
		private  bool mCancelled = false;
		private  int mSuppressEvents = 0;

        public event System.EventHandler ResetConnection;

		bool mResetConnectionOnChange = false;
		public bool ResetConnectionOnChange
		{
			get { return mResetConnectionOnChange; }
			set	{ mResetConnectionOnChange = value; }
		}



		private string mRemoteLabel = null;
		public string RemoteLabel
		{
			get { return mRemoteLabel; }
			set	{ mRemoteLabel = value; }
		}		

		private string mRemoteDescription = null;
		public string RemoteDescription
		{
			get { return mRemoteDescription; }
			set	{ mRemoteDescription = value; }
		}		

		private string mRemoteHint = null;
		public string RemoteHint
		{
			get { return mRemoteHint; }
			set	{ mRemoteHint = value; }
		}		

		/// <summary>
		/// Builds a new array on each call, matching the two strings PersistSetting writes.
		/// </summary>
		public string [] RemoteChoiceList
		{
			get { return new string[] { "0.0","1.0" }; }
		}




		private bool mDebugOnly = false;
		public bool DebugOnly
		{
			get { return mDebugOnly; }
			set	{ mDebugOnly = value; }
		}

		/// <summary>
		/// Accepts any invariant-culture number equal to exactly 0 or 1, so "1", "1.0" and "0e0"
		/// pass while "0.5" or "yes" return false.
		/// </summary>
		public bool IsValueValid(string value)
		{
			try
			{
				double i = System.Double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
				if (i == 0 || i == 1)
					return true;
			}
			catch (FormatException)
			{
			}
			return false;
		}


		private System.Collections.ArrayList mValues = new System.Collections.ArrayList();


		private string mDefaultValue = null;		
		private string mConfigVar = null;		
		private bool mInSyncSetting = false;
		private bool mShowInReport = false;
		private string mReportFieldName = null;

		
		private  bool mFirstTime = true;
		public PersistentCheckBox()
		{
            //
			// Required for designer support
			//
			InitializeComponent();
		}

		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Implementation of IPersistableControl

		/// <summary>
		/// Writes the default captured by the first sync back to Config, then re-reads it so the
		/// box shows it.
		/// </summary>
		public  void ClearSetting()
		{
			Config.GetInstance().SetVariable(ConfigVar, mDefaultValue);
			SyncWithPersistedValue(false);
		}

		public  void PersistSetting()
		{
            if (DesignMode)
                return;

			if (mSuppressEvents == 0 && !mCancelled)
			{
				Config.GetInstance().SetVariable(ConfigVar, Checked ? "1.0" : "0.0");
			}
		}

		#endregion

		#region Implementation of IProvideReportHeaderItem

		/// <summary>
		/// Checks the raw flag, not ShowInReport, so an item is still produced under the ConfigVar
		/// fallback name when no ReportFieldName is set.
		/// </summary>
		public  ReportHeader.ReportHeaderItem GetHeaderItem()
		{
			if (mShowInReport)
			{
				return new ReportHeader.ReportHeaderItem(
                    ReportFieldName,
                    this.Checked ? "Yes" : "No");
			}
			return null;
		}

		#endregion
	
		private void mSyncWithPersistedValue()
		{
			SyncWithPersistedValue(false);
		}

		public  void  SyncWithPersistedValue(bool initializing)
		{
			if (mFirstTime)
			{
				mFirstTime = false;
			}

			if (!DesignMode && !mInSyncSetting)
			{
				try
				{
					// Guards against a nested sync, since setting Checked below runs
					// OnCheckedChanged.
					mInSyncSetting = true;
					if (mDefaultValue == null)
					{
						// Only the first sync records the default, taken from the designer-set
						// state, for later use by ClearSetting.
						mDefaultValue = this.Checked? "1.0" : "0.0";
					}

                    // By default, make button match code checked state
                    bool b = this.Checked;
					Config.GetInstance().GetVariable(ConfigVar, ref b);
					Checked = b;
				}
				finally
				{
					mInSyncSetting = false;
				}
			}
		}




		[Category("Framework Settings"), 
			Description("Specifies whether this value appears in the HTML report.")]
			public bool ShowInReport
		{
			get { return mShowInReport &&
                    mReportFieldName != null &&
                    mReportFieldName != string.Empty; }
			set { mShowInReport = value; }
		}

		[Category("Framework Settings"), 
		Description("Specifies a descriptive name for this setting in the HTML report.")]
		public string ReportFieldName
		{
			get { return mReportFieldName == null ? ConfigVar : mReportFieldName; }
			set { mReportFieldName = value; }
		}

		[Category("Framework Settings"), 
		Description("Specifies the name of a Configuration Variable (%CFG:Blah%) to use to persist the setting.")]
		public string ConfigVar
		{
			// With no ConfigVar set, the control Name is the key; a box named chkAuto persists
			// under chkAuto.
			get { return mConfigVar == null ? this.Name : mConfigVar; }
			set { mConfigVar = value; }
		}



        protected override void OnCheckedChanged(EventArgs e)
		{
			if (mSuppressEvents > 0)
			{
				return;
			}
			try
			{
				mCancelled = FireChoiceChanged();
			}
			catch
			{
				// Reverts the toggle and writes the restored state to Config before rethrowing, so
				// a failing handler leaves the previous state in place.
				mCancelCheckedChanged();
				throw;
			}
			
			if (mCancelled)
			{
				// Neither base.OnCheckedChanged nor ResetConnection runs for a vetoed change, so
				// CheckedChanged listeners never see it.
				mCancelCheckedChanged();
				return;
			}
			
			PersistSetting();
			base.OnCheckedChanged(e);

            if (ResetConnectionOnChange && ResetConnection != null)
                ResetConnection(this, new EventArgs());
        }

        private  void mCancelCheckedChanged()
		{
			try
			{
				// Raising the counter makes the OnCheckedChanged raised by this flip return at
				// once, so it neither fires ChoiceChanged nor loops.
				mSuppressEvents++;
				Checked = !Checked;
				mCancelled = false;
			}
			finally
			{
				mSuppressEvents--;
			}
			PersistSetting();
		}


        public event CancelEventHandler ChoiceChanged;

		protected  bool FireChoiceChanged()
        {
            if (mSuppressEvents == 0 && ChoiceChanged != null)
            {
                CancelEventArgs e = new CancelEventArgs();
                try
                {
                    // Any Checked change made by a handler is ignored by OnCheckedChanged while
                    // the counter is raised.
                    mSuppressEvents++;
                    ChoiceChanged(this, e);
                }
                finally
                {
                    mSuppressEvents--;
                }
                return e.Cancel;
            }
            return false;
        }




        private  void mUpdateUI()
		{
		}

		#region Keyboard event handling

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
        }

		#endregion Keyboard event handling



        private string mTestPlanConfigVar = string.Empty;

        public string TestPlanConfigVar
        {
            set { mTestPlanConfigVar = value; }
            get { return mTestPlanConfigVar; }
        }



        #region Designer Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

	}


}
