using System;
using System.ComponentModel;
using System.Windows.Forms;
using RalroTra;

namespace TestStepLib.Objects
{
	/// <summary>
	/// A drop-down list of fixed texts (Choices) that keeps the text of the selected choice in a
	/// Config variable, like PersistentCheckBox and PersistentTextbox keep theirs.
	/// </summary>
	public class PersistentCfgCombo : System.Windows.Forms.ComboBox, IPersistableControl, IProvideReportHeaderItem
	{
		private System.ComponentModel.IContainer components;

		public event System.EventHandler ResetConnection;

		private string[] mChoices = new string[0];
		private int mDefaultChoiceIndex = 0;
		private string mConfigVar = null;
		private string mReportFieldName = null;
		private int mSuppressEvents = 0;

		bool mResetConnectionOnChange = false;
		public bool ResetConnectionOnChange
		{
			get { return mResetConnectionOnChange; }
			set { mResetConnectionOnChange = value; }
		}

		private string mRemoteLabel = null;
		public string RemoteLabel
		{
			get { return mRemoteLabel; }
			set { mRemoteLabel = value; }
		}

		private string mRemoteDescription = null;
		public string RemoteDescription
		{
			get { return mRemoteDescription; }
			set { mRemoteDescription = value; }
		}

		private string mRemoteHint = null;
		public string RemoteHint
		{
			get { return mRemoteHint; }
			set { mRemoteHint = value; }
		}

		public string[] RemoteChoiceList
		{
			get { return (string[])mChoices.Clone(); }
		}

		private bool mDebugOnly = false;
		public bool DebugOnly
		{
			get { return mDebugOnly; }
			set { mDebugOnly = value; }
		}

		public bool IsValueValid(string value)
		{
			return Array.IndexOf(mChoices, value) >= 0;
		}

		public PersistentCfgCombo()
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

		[Category("Framework Settings"),
		Description("Specifies the texts offered in the list; LoadComboBox puts them in the list.")]
		public string[] Choices
		{
			get { return mChoices; }
			set { mChoices = (value == null) ? new string[0] : value; }
		}

		[Category("Framework Settings"),
		Description("Specifies the choice selected when the Configuration Variable holds none of the choices.")]
		public int DefaultChoiceIndex
		{
			get { return mDefaultChoiceIndex; }
			set { mDefaultChoiceIndex = value; }
		}

		[Category("Framework Settings"),
		Description("Specifies a descriptive name for this setting in the HTML report; none leaves it out of the report.")]
		public string ReportFieldName
		{
			get { return mReportFieldName; }
			set { mReportFieldName = value; }
		}

		[Category("Framework Settings"),
		Description("Specifies the name of a Configuration Variable (%CFG:Blah%) to use to persist the setting.")]
		public string ConfigVar
		{
			get { return mConfigVar == null ? this.Name : mConfigVar; }
			set { mConfigVar = value; }
		}

		/// <summary>
		/// Puts the Choices in the list and selects the one that the Configuration Variable holds,
		/// or the default choice when it holds none of them.
		/// </summary>
		public void LoadComboBox()
		{
			try
			{
				mSuppressEvents++;
				BeginUpdate();
				Items.Clear();
				Items.AddRange(mChoices);
			}
			finally
			{
				EndUpdate();
				mSuppressEvents--;
			}

			int index = DesignMode ? -1 : Items.IndexOf(Config.GetInstance().GetVariable(ConfigVar));
			mSelect(index < 0 ? mDefaultIndex() : index);
		}

		#region Implementation of IPersistableControl

		public void ClearSetting()
		{
			if (Items.Count == 0)
			{
				LoadComboBox();
			}
			mSelect(mDefaultIndex());
		}

		public void PersistSetting()
		{
			if (DesignMode)
				return;

			// Nothing selected (no choices yet): the stored value stays.
			if (SelectedIndex >= 0)
			{
				Config.GetInstance().SetVariable(ConfigVar, Items[SelectedIndex].ToString());
			}
		}

		public void SyncWithPersistedValue(bool initializing)
		{
			if (!DesignMode)
			{
				LoadComboBox();
			}
		}

		#endregion

		#region Implementation of IProvideReportHeaderItem

		public ReportHeader.ReportHeaderItem GetHeaderItem()
		{
			if (string.IsNullOrEmpty(mReportFieldName) || SelectedIndex < 0)
			{
				return null;
			}
			return new ReportHeader.ReportHeaderItem(mReportFieldName, Items[SelectedIndex].ToString());
		}

		#endregion

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			if (mSuppressEvents > 0)
			{
				return;
			}

			PersistSetting();
			if (ResetConnectionOnChange && ResetConnection != null)
				ResetConnection(this, new EventArgs());
		}

		// Selects without the change events of a user's choice, and stores the selection.
		private void mSelect(int index)
		{
			try
			{
				mSuppressEvents++;
				SelectedIndex = index;
			}
			finally
			{
				mSuppressEvents--;
			}
			PersistSetting();
		}

		private int mDefaultIndex()
		{
			if (mDefaultChoiceIndex >= 0 && mDefaultChoiceIndex < Items.Count)
				return mDefaultChoiceIndex;
			return (Items.Count > 0) ? 0 : -1;
		}

		#region Designer Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		}
		#endregion
	}
}
