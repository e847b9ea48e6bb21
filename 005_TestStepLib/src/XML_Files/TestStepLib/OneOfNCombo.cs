using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using RalroTra;
using TestStepLib.Objects;
using Agilent.Infiniium.AppFW.Remote.Exceptions;

namespace TestStepLib
{
	/// <summary>
	/// One setting of userconfig.xml: a drop-down list of Choices whose value is kept in the Config
	/// variable VariableName, and the user's own choice also in VariableName_Current (test steps and
	/// test plans may change VariableName during a run; PersistSetting puts the user's choice back).
	/// A choice picked in the list is committed when the control is validated (focus leaves it) or by
	/// ProcessEntry; ValidatingControl lets the application refuse it with a reason.
	/// XmlSerializer reads and writes it through IXmlSerializable, since a Control's own members
	/// cannot be serialized:
	/// &lt;OneOfNCombo&gt;
	///   &lt;VariableName&gt;Speed&lt;/VariableName&gt; &lt;Label&gt;Data rate&lt;/Label&gt; &lt;Description&gt;...&lt;/Description&gt;
	///   &lt;DebugOnly&gt;false&lt;/DebugOnly&gt; &lt;ResetConnectionOnChange&gt;false&lt;/ResetConnectionOnChange&gt;
	///   &lt;Choices&gt;&lt;Choice name="Gen 1" value="1.5" default="true" /&gt;...&lt;/Choices&gt;
	/// &lt;/OneOfNCombo&gt;
	/// </summary>
	public class OneOfNCombo : System.Windows.Forms.ComboBox, IXmlSerializable, IPersistableControl, IProvideReportHeaderItem
	{
		public const string CURRENT_SUFFIX = "_Current";

		private static readonly XmlSerializer sChoicesSerializer = mMakeChoicesSerializer();

		private System.ComponentModel.Container components;

		/// <summary>Raised before a new value is stored; a handler refuses it through e.Info.Refuse(reason).</summary>
		public event ValidatingControlEventHandler ValidatingControl;

		/// <summary>Raised when a validated value has been stored in the Config variables.</summary>
		public event EventHandler ControlChanging;

		public event System.EventHandler ResetConnection;

		private string mVariableName;
		private string mLabel;
		private string mDescription;
		private bool mDebugOnly;
		private bool mResetConnectionOnChange;
		private string mRemoteHint;
		private Choice[] mChoices = new Choice[0];

		private Evaluator mEvaluator;
		private string mValue;
		private bool mEntryPending;
		private int mSuppressEvents;

		public OneOfNCombo()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#region Settings read from userconfig.xml

		/// <summary>The Config variable (without "_cfg_") that holds the value of the chosen Choice.</summary>
		public string VariableName
		{
			get { return mVariableName; }
			set
			{
				mVariableName = value;
				this.Name = value;
			}
		}

		/// <summary>The caption of the setting on the configuration tab, in the report and the remote interface.</summary>
		public string Label
		{
			get { return mLabel; }
			set { mLabel = value; }
		}

		/// <summary>Help text: the tool tip and the remote description.</summary>
		public string Description
		{
			get { return mDescription; }
			set { mDescription = value; }
		}

		public bool DebugOnly
		{
			get { return mDebugOnly; }
			set { mDebugOnly = value; }
		}

		public bool ResetConnectionOnChange
		{
			get { return mResetConnectionOnChange; }
			set { mResetConnectionOnChange = value; }
		}

		public Choice[] Choices
		{
			get { return mChoices; }
			set
			{
				mChoices = (value == null) ? new Choice[0] : value;
				if (mEvaluator != null)
				{
					SetEvaluator(mEvaluator);
				}
			}
		}

		#endregion

		#region Implementation of IXmlSerializable

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty)
			{
				return;
			}

			reader.MoveToContent();
			while (reader.NodeType == XmlNodeType.Element)
			{
				switch (reader.LocalName)
				{
					case "VariableName":
						VariableName = reader.ReadElementContentAsString().Trim();
						break;
					case "Label":
						mLabel = reader.ReadElementContentAsString();
						break;
					case "Description":
						mDescription = reader.ReadElementContentAsString();
						break;
					case "DebugOnly":
						mDebugOnly = reader.ReadElementContentAsBoolean();
						break;
					case "ResetConnectionOnChange":
						mResetConnectionOnChange = reader.ReadElementContentAsBoolean();
						break;
					case "Choices":
						Choices = (Choice[])sChoicesSerializer.Deserialize(reader);
						break;
					default:
						reader.Skip();
						break;
				}
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString("VariableName", mVariableName ?? string.Empty);
			if (mLabel != null)
			{
				writer.WriteElementString("Label", mLabel);
			}
			if (mDescription != null)
			{
				writer.WriteElementString("Description", mDescription);
			}
			writer.WriteElementString("DebugOnly", XmlConvert.ToString(mDebugOnly));
			writer.WriteElementString("ResetConnectionOnChange", XmlConvert.ToString(mResetConnectionOnChange));

			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
			namespaces.Add(string.Empty, string.Empty);
			sChoicesSerializer.Serialize(writer, mChoices, namespaces);
		}

		// Choice.Show is settable only so that the application can hide a choice at run time;
		// in the file, the "show" attribute says it.
		private static XmlSerializer mMakeChoicesSerializer()
		{
			XmlAttributes ignore = new XmlAttributes();
			ignore.XmlIgnore = true;
			XmlAttributeOverrides overrides = new XmlAttributeOverrides();
			overrides.Add(typeof(Choice), "Show", ignore);
			return new XmlSerializer(typeof(Choice[]), overrides, new Type[0], new XmlRootAttribute("Choices"), null);
		}

		#endregion

		#region Used by UserConfigs

		/// <summary>The errors of this setting in userconfig.xml, one a line; empty when there are none.</summary>
		public string Validate()
		{
			if (string.IsNullOrEmpty(mVariableName))
			{
				return "A OneOfNCombo has no VariableName.\n";
			}
			if (mChoices.Length == 0)
			{
				return mVariableName + ": there are no choices.\n";
			}

			string errors = string.Empty;
			ArrayList values = new ArrayList();
			int defaults = 0;
			int debugDefaults = 0;
			foreach (Choice c in mChoices)
			{
				if (values.Contains(c.Value))
				{
					errors += mVariableName + ": the value '" + c.Value + "' is given to more than one choice.\n";
				}
				values.Add(c.Value);

				try
				{
					if (c.Default)
					{
						defaults++;
					}
					if (c.DebugDefault)
					{
						debugDefaults++;
					}
					if (c.Show && !string.IsNullOrEmpty(c.Available))
					{
						mEvaluateCondition(c.Available);
					}
				}
				catch (Exception e)
				{
					errors += mVariableName + ": choice '" + c.Name + "' has an expression that cannot be evaluated (" + e.Message + ").\n";
				}
			}
			if (defaults > 1)
			{
				errors += mVariableName + ": more than one choice is the default.\n";
			}
			if (debugDefaults > 1)
			{
				errors += mVariableName + ": more than one choice is the debug default.\n";
			}
			return errors;
		}

		/// <summary>Makes the choice with this value the default, of compliance mode or of debug mode.</summary>
		public void SetDefaultChoice(string choiceValue, bool complianceDefault)
		{
			foreach (Choice c in mChoices)
			{
				string isDefault = (c.Value == choiceValue) ? "true" : "false";
				if (complianceDefault)
				{
					c.sDefault = isDefault;
				}
				else
				{
					c.sDebugDefault = isDefault;
				}
			}
		}

		/// <summary>The evaluator of the choices' show, available and default expressions.</summary>
		public void SetEvaluator(Evaluator e)
		{
			mEvaluator = e;
			foreach (Choice c in mChoices)
			{
				c.SetEvaluator(e);
			}
		}

		/// <summary>
		/// Commits the choice that the user picked and has not yet been validated (a tool bar click
		/// takes no focus, so the control is not validated); a refused choice is put back and the
		/// user is told why.
		/// </summary>
		public void ProcessEntry()
		{
			if (!mEntryPending)
			{
				return;
			}
			mEntryPending = false;
			UserConfigs configs = UserConfigs.GetInstance();
			if (configs != null && configs.UnValidatedCombo == this)
			{
				configs.UnValidatedCombo = null;
			}

			Choice choice = SelectedItem as Choice;
			if (choice == null)
			{
				return;
			}
			string reason;
			if (!mChangeValue(choice.Value, out reason))
			{
				mLoadItems(mValue);
				UserMsg.Tell(reason, mCaption, UserMsg.EMsgType.Warning);
			}
		}

		/// <summary>The name of the choice with this value, or the value itself when no choice has it.</summary>
		public string GetComboText(string value)
		{
			Choice choice = mFindChoice(value);
			return (choice == null) ? value : choice.Name;
		}

		/// <summary>A copy of the settings, whose choices keep the visibility they have now.</summary>
		public OneOfNCombo CloneForConfigInfo()
		{
			OneOfNCombo clone = new OneOfNCombo();
			clone.VariableName = mVariableName;
			clone.mLabel = mLabel;
			clone.mDescription = mDescription;
			clone.mDebugOnly = mDebugOnly;
			clone.mResetConnectionOnChange = mResetConnectionOnChange;
			clone.mRemoteHint = mRemoteHint;

			Choice[] choices = new Choice[mChoices.Length];
			for (int i = 0; i < mChoices.Length; i++)
			{
				choices[i] = mChoices[i].CloneForConfigInfo();
			}
			clone.Choices = choices;
			if (mEvaluator != null)
			{
				clone.SetEvaluator(mEvaluator);
			}
			return clone;
		}

		#endregion

		/// <summary>
		/// Sets the value as the remote interface (SetConfig) does: it must be the value of an available
		/// choice, and the ValidatingControl handlers must accept it.
		/// </summary>
		/// <exception cref="InvalidConfigActionException">The value is refused; the message says why.</exception>
		public void SetValue(string value)
		{
			string reason;
			if (!mChangeValue(value, out reason))
			{
				throw new InvalidConfigActionException(reason);
			}
		}

		/// <summary>Selects the default choice of debug mode or of compliance mode and stores it.</summary>
		public void SelectDefaultChoice(bool debugMode)
		{
			mEntryPending = false;
			mStore(mDefaultValue(debugMode));
			mLoadItems(mValue);
		}

		#region Implementation of IPersistableControl

		public string ConfigVar
		{
			get { return mVariableName; }
		}

		public string RemoteLabel
		{
			get { return mCaption; }
		}

		public string RemoteDescription
		{
			get { return mDescription; }
		}

		public string RemoteHint
		{
			get { return mRemoteHint; }
			set { mRemoteHint = value; }
		}

		/// <summary>The values of the choices offered now.</summary>
		public string[] RemoteChoiceList
		{
			get
			{
				ArrayList values = new ArrayList();
				foreach (Choice c in mChoices)
				{
					if (c.Show)
					{
						values.Add(c.Value);
					}
				}
				return (string[])values.ToArray(typeof(string));
			}
		}

		/// <summary>True when the value belongs to a choice that is offered and available.</summary>
		public bool IsValueValid(string value)
		{
			Choice choice = mFindChoice(value);
			return (choice != null) && mIsAvailable(choice);
		}

		/// <summary>Stores the value in force again, in VariableName and VariableName_Current.</summary>
		public void PersistSetting()
		{
			if (DesignMode || mValue == null)
			{
				return;
			}
			mStore(mValue);
		}

		/// <summary>Takes the value from the Config variables; a value that no choice has gives the default.</summary>
		public void SyncWithPersistedValue(bool initializing)
		{
			if (DesignMode)
			{
				return;
			}
			mEntryPending = false;
			string value = Config.GetInstance().GetVariable(mVariableName + CURRENT_SUFFIX);
			if (value == string.Empty)
			{
				value = Config.GetInstance().GetVariable(mVariableName);
			}
			if (mFindChoice(value) == null)
			{
				value = mDefaultValue(false);
			}
			mStore(value);
			mLoadItems(mValue);
		}

		public void ClearSetting()
		{
			SelectDefaultChoice(false);
		}

		#endregion

		#region Implementation of IProvideReportHeaderItem

		public ReportHeader.ReportHeaderItem GetHeaderItem()
		{
			if (mValue == null)
			{
				return null;
			}
			return new ReportHeader.ReportHeaderItem(mCaption, GetComboText(mValue));
		}

		#endregion

		#region Entry handling

		protected override void OnSelectionChangeCommitted(EventArgs e)
		{
			if (mSuppressEvents == 0)
			{
				mEntryPending = true;
				UserConfigs configs = UserConfigs.GetInstance();
				if (configs != null)
				{
					configs.UnValidatedCombo = this;
				}
			}
			base.OnSelectionChangeCommitted(e);
		}

		protected override void OnValidating(CancelEventArgs e)
		{
			base.OnValidating(e);
			if (!e.Cancel)
			{
				ProcessEntry();
			}
		}

		// The DropDown handlers (the application's OnControlPoppingUp) may show or hide choices
		// before the list opens.
		protected override void OnDropDown(EventArgs e)
		{
			base.OnDropDown(e);
			Choice picked = SelectedItem as Choice;
			mLoadItems((mEntryPending && picked != null) ? picked.Value : mValue);
		}

		private bool mChangeValue(string newValue, out string reason)
		{
			reason = string.Empty;
			if (newValue == mValue)
			{
				return true;
			}

			Choice choice = mFindChoice(newValue);
			if (choice == null)
			{
				reason = "'" + newValue + "' is not a value of " + mCaption + ".";
				return false;
			}
			if (!mIsAvailable(choice))
			{
				reason = "'" + choice.Name + "' is not available for " + mCaption + ".";
				return false;
			}

			ControlValidationInfo info = new ControlValidationInfo(mVariableName, mValue, newValue);
			if (ValidatingControl != null)
			{
				ValidatingControl(this, new ValidatingControlEventArgs(info));
			}
			if (!info.IsValid)
			{
				reason = (info.Reason != string.Empty) ? info.Reason : "'" + choice.Name + "' is not allowed for " + mCaption + ".";
				return false;
			}

			mStore(newValue);
			if (ControlChanging != null)
			{
				ControlChanging(this, new EventArgs());
			}
			mLoadItems(mValue);

			if (ResetConnectionOnChange && ResetConnection != null)
			{
				ResetConnection(this, new EventArgs());
			}
			return true;
		}

		#endregion

		private string mCaption
		{
			get { return string.IsNullOrEmpty(mLabel) ? mVariableName : mLabel; }
		}

		private void mStore(string value)
		{
			mValue = value;
			Config.GetInstance().SetVariable(mVariableName, value);
			Config.GetInstance().SetVariable(mVariableName + CURRENT_SUFFIX, value);
		}

		// Fills the list with the choices that are shown and selects the one with this value.
		private void mLoadItems(string selectedValue)
		{
			try
			{
				mSuppressEvents++;
				BeginUpdate();
				Items.Clear();
				Choice selected = null;
				foreach (Choice c in mChoices)
				{
					if (c.Show)
					{
						Items.Add(c);
						if (c.Value == selectedValue)
						{
							selected = c;
						}
					}
				}
				SelectedItem = selected;
			}
			finally
			{
				EndUpdate();
				mSuppressEvents--;
			}
		}

		private Choice mFindChoice(string value)
		{
			foreach (Choice c in mChoices)
			{
				if (c.Value == value)
				{
					return c;
				}
			}
			return null;
		}

		private bool mIsAvailable(Choice choice)
		{
			if (choice.AlwaysAvailable)
			{
				return true;
			}
			if (!choice.Show)
			{
				return false;
			}
			return string.IsNullOrEmpty(choice.Available) || mEvaluateCondition(choice.Available);
		}

		private bool mEvaluateCondition(string expression)
		{
			if (mEvaluator != null)
			{
				return mEvaluator.Evaluate(expression) != 0.0;
			}
			return bool.Parse(expression.Trim());
		}

		// The shown choice marked as default for the mode, else the first shown choice.
		private string mDefaultValue(bool debugMode)
		{
			Choice first = null;
			foreach (Choice c in mChoices)
			{
				if (!c.Show)
				{
					continue;
				}
				if (debugMode ? c.DebugDefault : c.Default)
				{
					return c.Value;
				}
				if (first == null)
				{
					first = c;
				}
			}
			if (first == null && mChoices.Length > 0)
			{
				first = mChoices[0];
			}
			return (first == null) ? string.Empty : first.Value;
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
			this.components = new System.ComponentModel.Container();
			this.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		}
		#endregion
	}
}
