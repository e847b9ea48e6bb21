/*
 * Keeps the list of one-of-N configuration combos deserialized from XML and looks them up by
 * variable name. Each constructed instance replaces the static one returned by GetInstance, so the
 * last one built wins. A combo's current choice is read from the Config variable named
 * VariableName plus "_Current"; the default-choice setters throw InvalidConfigActionException for
 * unknown names or values. SetEvaluator must run after Configs is filled, as it walks every combo.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using RalroTra;
using Agilent.Infiniium.AppFW.Remote.Exceptions;

namespace TestStepLib
{
	public class UserConfigs : ISettings
	{
		[XmlArrayItem("OneOfNCombo")]
		public OneOfNCombo[] Configs;

		private static UserConfigs sCurrentConfig;
		private Evaluator mEvaluator;

        private OneOfNCombo mUnValidatedCombo;
        public OneOfNCombo UnValidatedCombo
        {
            get { return mUnValidatedCombo; }
            set { mUnValidatedCombo = value; }
        }

		public void Validate()
		{
			string s=string.Empty;
			foreach (OneOfNCombo config in Configs)
			{
				s += config.Validate();
			}
			// Whitespace-only results count as no errors, so no message is shown.
			if (s.Trim()!=string.Empty)
				UserMsg.Tell("The file userconfig.xml contains the following error(s):\n\n" + s, UserMsg.EMsgType.Error);
		}


		public void SetConfigComplianceDefaultChoice(string configVarName, string choiceValue)
		{

			SetConfigDefaultChoice(configVarName, choiceValue, true);
		}

		public void SetConfigDebugDefaultChoice(string configVarName, string choiceValue)
		{

			SetConfigDefaultChoice(configVarName, choiceValue, false);
		}


		public void SetConfigDefaultChoice(string configVarName, string choiceValue, bool complianceDefault)
		{
            // Only the first combo with that name is searched; if its choices lack the value, the
            // method throws without trying later combos of the same name.
            foreach(OneOfNCombo set in Configs)
			{
				if (set.VariableName == configVarName)
				{			
					foreach(Choice c in set.Choices)
					{
						if (c.Value == choiceValue)
						{
							set.SetDefaultChoice(choiceValue, complianceDefault);					
							return;
						}
					}
					throw new InvalidConfigActionException("Choice '" + choiceValue + "' does not exist for config '" + configVarName + "'");

				}
			}
			throw new InvalidConfigActionException("Config '" + configVarName + "' does not exist.");
		}
	

		public void WriteExample(string filename)
		{
			OneOfNCombo one = new OneOfNCombo();
			Choice c1 = new Choice();
			Choice c2 = new Choice();
			Choice c3 = new Choice();
			Choice c4 = new Choice();
			one.Choices = new Choice[] { c1,c2,c3,c4 };
			// Replaces this instance's Configs with the sample before writing it out.
			Configs = new OneOfNCombo[] { one };
			TestList.SendObjectToFile(this, typeof(UserConfigs), filename);
		}

		public OneOfNCombo GetConfig(string Variable)
		{
			// The name is mapped through UserSettingName before matching, unlike
			// SetConfigDefaultChoice, which compares the raw name.
			string validString = Settings.GetInstance().UserSettingName(Variable);
			foreach (OneOfNCombo dl in Configs)
			{
				if (dl.VariableName == validString)
				{
					return dl;
				}
			}
			return null;
		}

		public static UserConfigs GetInstance()
		{
			return sCurrentConfig;
		}

		public UserConfigs()
		{
			sCurrentConfig = this;
		}

		public void SetEvaluator(Evaluator e)
		{
			mEvaluator = e;
			foreach (OneOfNCombo config in Configs)
			{
				config.SetEvaluator(e);
			}
		}
		public void OnToolBarButtonClicked()
		{
            // The pending combo is processed but not cleared, so a later click processes it again.
            if(mUnValidatedCombo!=null)
				mUnValidatedCombo.ProcessEntry();
		}

		public string GetUserReadableValue(string var)
		{
			OneOfNCombo found = GetConfig(var);
			// This can occur if the configuration item was not loaded via userConfigs.xml.
			if(found == null)
			{
				return "UNKNOWN";
			}

			string rawHidden = Config.GetInstance().GetVariable(found.VariableName + "_Current");
			// This can only occur if Config.GetVariable() fails for some reason.
			if(rawHidden == null)
			{
				return "UNKNOWN";
			}
						
			string ret = found.GetComboText(rawHidden);

			return ret;
			
		}

		public string GetConfigChoiceName(string configVariableName)
		{

			OneOfNCombo config = GetConfig(configVariableName);
			if (config == null)
				return string.Empty;
			string val =  Config.GetInstance().GetVariable(config.VariableName + "_Current");
			foreach(Choice c in config.Choices)
			{
				// Matching is by exact string, so a stored "1.0" does not match a choice valued
				// "1".
				if ( c.Value == val )
					return c.Name;
			}
			return string.Empty;
		}

		public OneOfNCombo[] CloneOneOfNComboArrayForConfigInfo()
		{
			OneOfNCombo[] clones = new OneOfNCombo[Configs.Length];
			for (int i=0; i < Configs.Length; i++)
			{
				// Returns a new array of the same length holding per-combo clones.
				clones[i] = Configs[i].CloneForConfigInfo();
			}
			
			return clones;
		}
	}




}
