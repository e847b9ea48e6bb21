/*
 * Text box that mirrors its text into a configuration variable named by ConfigVar, which falls
 * back to the control's Name. Every text change is written to configuration at once and can raise
 * ResetConnection. SyncWithPersistedValue reads the stored value back, and the first value it
 * reads becomes the default that ClearSetting restores. It also supplies a report header item and
 * accepts any text as valid for remote use.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RalroTra;
using Agilent.Infiniium.AppFW.Basics;

namespace TestStepLib.Objects
{
	/// <summary>
	/// Summary description for PersistentTextbox.
	/// </summary>
	public class PersistentTextbox : System.Windows.Forms.TextBox, IPersistableControl, IProvideReportHeaderItem
	{
        public event System.EventHandler ResetConnection;

        private bool   mValueChanged;
        private string mConfigVar;
        private string mReportHeaderName;
        private bool   mResetConnectionOnChange;
        private System.ComponentModel.Container components;

        /// <summary>
        /// ResetConnection is raised on a text change only when this is true and a handler is
        /// attached.
        /// </summary>
        private bool ResetConnectionOnChange
        {
            get { return mResetConnectionOnChange; }
            set { mResetConnectionOnChange = value; }
        }

        private string mRemoteLabel;
        public string RemoteLabel
        {
            get { return mRemoteLabel; }
            set { mRemoteLabel = value; }
        }

        private string mRemoteDescription;
        public string RemoteDescription
        {
            get { return mRemoteDescription; }
            set { mRemoteDescription = value; }
        }

        private string mRemoteHint;
        public string RemoteHint
        {
            get { return mRemoteHint; }
            set { mRemoteHint = value; }
        }

        public string[] RemoteChoiceList
        {
            // A single marker entry stands in place of a choice list, matching IsValueValid
            // accepting anything.
            get { return new string[] { AteConstants.STR_ACCEPTS_USER_DEFINED_TEXT }; }
        }

        private bool mDebugOnly;
        public bool DebugOnly
        {
            get { return mDebugOnly; }
            set { mDebugOnly = value; }
        }

        public bool IsValueValid(string value)
        {
            // Textbox can have any value
            return true;
        }

        public void ClearSetting()
        {
            // mDefaultValue comes from the first SyncWithPersistedValue, so before any sync it is
            // null.
            this.Text = mDefaultValue;
            PersistSetting();
        }

        [Category("Persistent Storage"), Description("Specifies the name of a Configuration Variable to use to persist the setting.")]
        public string ReportHeaderName
        {
            get { return mReportHeaderName; }
            set { mReportHeaderName = value; }
        }

        public bool IsEmpty()
        {
            return ((this.Text == null) || (this.Text == ""));
        }

        public ReportHeader.ReportHeaderItem GetHeaderItem()
        {
            // Yields no header item when the text is empty or no header name is set; callers then
            // receive null.
            if (this.IsEmpty() || (mReportHeaderName == null) || (mReportHeaderName == string.Empty)) return null;
            return new ReportHeader.ReportHeaderItem(this.ReportHeaderName, this.Text);
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            mValueChanged = true;
            // Handlers attached to TextChanged run before the value is persisted.
            base.OnTextChanged (e);
            PersistSetting();

            if (ResetConnectionOnChange && (ResetConnection != null))
                ResetConnection(this, new EventArgs());
        }

        public void PersistSetting()
        {
            string valToSave = this.Text;

            // Only when the text changed since the last save is empty text stored as an empty
            // string, and the flag is then cleared.
            if (mValueChanged)
            {
                // If value is empty, store an empty string
                if (this.IsEmpty())
                    valToSave = "";

                mValueChanged = false;
            }

            // Writes even when nothing changed, so ClearSetting and SaveAllSettings always store
            // the current text.
            Config.GetInstance().SetVariable(ConfigVar, valToSave);
        }

        public void SyncWithPersistedValue()
        {
            // Backwards compatibility
            SyncWithPersistedValue(false);
        }

        public void SyncWithPersistedValue(bool initializing)
        {
            string val = Config.GetInstance().GetVariable(ConfigVar);
            // Only the first read sets the default, and later syncs keep it.
            if (mDefaultValue == null) mDefaultValue = val; // Set default value to initial value read from config on load.
            // Assigning Text raises OnTextChanged when the value differs, which writes the same
            // value straight back to configuration.
            this.Text = val;
            if (this.IsEmpty()) this.Text = "";
        }

        [Description("Specifies the name of a Configuration Variable (%CFG:Blah%) to use to persist the setting."), Category("Framework Settings")]
        public string ConfigVar
        {
            get
            {
                // When unset, the control's Name is the variable, so renaming the control changes
                // where the value is stored.
                if (mConfigVar == null)
                    return this.Name;

                return mConfigVar;
            }
            set
            {
                mConfigVar = value;
            }
        }

        private string mDefaultValue;
        public PersistentTextbox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
        }
		#endregion
	}
}
