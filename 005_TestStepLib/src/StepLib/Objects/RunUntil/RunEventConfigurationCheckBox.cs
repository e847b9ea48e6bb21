/*
 * Binds one configuration parameter to a check box: UpdateFromModel parses the stored value into
 * Checked, and a user change writes "True" or "False" back through
 * Model.SetConfigurationParameter.
 */
using System;
using System.Windows.Forms;

namespace TestStepLib.RunUntil
{
	/// <summary>
	/// A run event's configuration with one boolean parameter shown as a check box.
	/// </summary>
	public class RunEventConfigurationCheckBox : RunEventConfiguration
	{
		private readonly string mParameterName;
		private readonly CheckBox chkParameter = new CheckBox();

		public RunEventConfigurationCheckBox(IRunEventParameterModel model, string parameterName, string caption)
			: base(model)
		{
			mParameterName = parameterName;
			chkParameter.AutoSize = true;
			chkParameter.Location = new System.Drawing.Point(3, 3);
			chkParameter.Text = caption;
			chkParameter.CheckedChanged += new EventHandler(chkParameter_CheckedChanged);
			Controls.Add(chkParameter);
			AutoSize = true;
			RegisterControl(chkParameter, parameterName);
		}

		protected override void UpdateFromModel()
		{
			// The stored value must be text that bool.Parse accepts, such as "True" or "false";
			// anything else, including an empty string, throws FormatException.
			chkParameter.Checked = bool.Parse(Model.GetConfigurationParameter(mParameterName));
		}

		private void chkParameter_CheckedChanged(object sender, EventArgs e)
		{
			// Setting Checked in UpdateFromModel also raises CheckedChanged; this guard stops that
			// echo from writing the value back to the model.
			if (UpdatingFromModel)
				return;

			Model.SetConfigurationParameter(mParameterName, chkParameter.Checked.ToString());
		}
	}
}
