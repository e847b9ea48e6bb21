using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TestStepLib.RunUntil
{
	/// <summary>
	/// The control that shows and edits a run event's parameters. It follows its model: whenever the
	/// model changes, UpdateFromModel runs with UpdatingFromModel set.
	/// </summary>
	public class RunEventConfiguration : UserControl
	{
		private readonly IRunEventParameterModel mModel;
		private readonly List<ControlInfo> mControls = new List<ControlInfo>();
		private bool mUpdatingFromModel;

		public RunEventConfiguration(IRunEventParameterModel model)
		{
			mModel = model;
			mModel.ModelChanged += new EventHandler(mModel_ModelChanged);
		}

		protected IRunEventParameterModel Model
		{
			get { return mModel; }
		}

		/// <summary>True while the controls are being set from the model.</summary>
		public bool UpdatingFromModel
		{
			get { return mUpdatingFromModel; }
		}

		/// <summary>True when the event has nothing to configure.</summary>
		public bool Empty
		{
			get { return Controls.Count == 0; }
		}

		/// <summary>Ties a control to the parameter whose value it shows.</summary>
		protected void RegisterControl(Control control, string parameterName)
		{
			mControls.Add(new ControlInfo(control, parameterName));
		}

		/// <summary>Shows the model's values: each registered control gets its parameter's value.</summary>
		protected virtual void UpdateFromModel()
		{
			foreach (ControlInfo info in mControls)
			{
				info.Control.Text = Model.GetConfigurationParameter(info.ParameterName);
			}
		}

		private void mModel_ModelChanged(object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler(mModel_ModelChanged), sender, e);
				return;
			}
			mUpdatingFromModel = true;
			try
			{
				UpdateFromModel();
			}
			finally
			{
				mUpdatingFromModel = false;
			}
		}
	}

	internal class RunEventConfigurationEmpty : RunEventConfiguration
	{
		public RunEventConfigurationEmpty(IRunEventParameterModel model) : base(model)
		{
		}
	}
}
