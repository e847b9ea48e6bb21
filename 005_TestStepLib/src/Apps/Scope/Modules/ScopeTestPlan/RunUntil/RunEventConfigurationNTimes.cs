/*
 * Provides a WinForms user control that edits two settings of an IRunEventParameterModel, the
 * number of runs and whether to pause between runs, under parameter names supplied by the caller.
 * Each control's change handler writes its value back to the model as a string. UpdateFromModel
 * copies the model's values into the controls. The pause checkbox also pushes its state into
 * RunMgr.I.RepetitionPause, so the run manager follows the checkbox directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Remote.ContextHelp;
using TestStepLib.Objects;

namespace TestStepLib.RunUntil
{
    public class RunEventConfigurationNTimes : RunEventConfiguration
    {
        /// <summary>
        /// These are keys into the model's configuration parameters, fixed for the life of the
        /// control.
        /// </summary>
        readonly string mParameterNameNumRuns;
        readonly string mParameterNamePause;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblParameter;
        private System.Windows.Forms.NumericUpDown nudNumberOfRuns;
        private System.Windows.Forms.CheckBox chkNTimesPause;

        public RunEventConfigurationNTimes(IRunEventParameterModel model, string numRunsParameterName, string pauseParameterName)
            : base(model)
        {
            mParameterNameNumRuns = numRunsParameterName;
            mParameterNamePause = pauseParameterName;
            // The controls are null until InitializeComponent creates them, so the context-help
            // registration below must come after it.
            InitializeComponent();
            ContextHelpMgr.I.SetControlContextHelp(ContextHelpMgr.MAIN_GUI_TYPE_NAME, nudNumberOfRuns,
                "The number of times to run the selected tests.",
                RemoteHintFactory.MakeSimpleSingleProperty(mParameterNameNumRuns, "num runs", Model.GetConfigurationParameterOptions(mParameterNameNumRuns)));
            ContextHelpMgr.I.SetControlContextHelp(ContextHelpMgr.MAIN_GUI_TYPE_NAME, chkNTimesPause,
                "Pause in between each run.",
                RemoteHintFactory.MakeSimpleSingleProperty(mParameterNamePause, "boolean", Model.GetConfigurationParameterOptions(mParameterNamePause)));
        }

        public NumericUpDown Nud
        {
            get { return nudNumberOfRuns; }
        }

        private void nudNumberOfRuns_ValueChanged(object sender, EventArgs e)
        {
            // Stored as text. UpdateFromModel reads it back with int.Parse, so this only
            // round-trips while the control shows whole numbers, for example 5 stored as "5".
            Model.SetConfigurationParameter(mParameterNameNumRuns, nudNumberOfRuns.Value.ToString());
        }

        protected override void UpdateFromModel()
        {
            // int.Parse throws on a null, empty or non-integer string. A value outside the
            // control's Minimum..Maximum range throws ArgumentOutOfRangeException. Setting Value
            // also fires ValueChanged, which writes the same number back to the model.
            nudNumberOfRuns.Value = int.Parse(Model.GetConfigurationParameter(mParameterNameNumRuns));
            var str = Model.GetConfigurationParameter(mParameterNamePause);
            // An empty or missing pause parameter leaves the checkbox in its current state instead
            // of failing in bool.Parse.
            if (!String.IsNullOrEmpty(str))
            {
                // Setting Checked fires CheckedChanged when the state differs. That writes the
                // value back and also updates RunMgr's pause flag.
                chkNTimesPause.Checked = bool.Parse(str);
            }
        }

        private void chkNTimesPause_CheckedChanged(object sender, EventArgs e)
        {
            Model.SetConfigurationParameter(mParameterNamePause, chkNTimesPause.Checked.ToString());
            // Keeps the run manager's repetition pause in step with the checkbox on every change,
            // including changes made from the model.
            RunMgr.I.RepetitionPause = chkNTimesPause.Checked;
        }

        /// <summary>
        /// On focus, selects all text in the NumericUpDown's inner TextBox so that typing replaces
        /// the count instead of appending to it. Only the first TextBox child is used.
        /// </summary>
        private void nudNumberOfRuns_Enter(object sender, EventArgs e)
        {
            foreach (Control ctrl in nudNumberOfRuns.Controls)
            {
                if (ctrl is TextBox)
                {
                    (ctrl as TextBox).SelectAll();
                    break;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is only non-null if designer code creates it. InitializeComponent here
            // does not, so usually only the base dispose runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            lblParameter = new System.Windows.Forms.Label();
            nudNumberOfRuns = new System.Windows.Forms.NumericUpDown();
            chkNTimesPause = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.nudNumberOfRuns)).BeginInit();
            this.SuspendLayout();
            //
            // lblParameter
            //
            lblParameter.AutoSize = true;
            lblParameter.Location = new System.Drawing.Point(0, 8);
            lblParameter.Name = "lblParameter";
            lblParameter.Size = new System.Drawing.Size(82, 13);
            lblParameter.TabIndex = 0;
            lblParameter.Text = "Number of runs:";
            //
            // nudNumberOfRuns
            //
            nudNumberOfRuns.Location = new System.Drawing.Point(85, 4);
            nudNumberOfRuns.Name = "nudNumberOfRuns";
            nudNumberOfRuns.Size = new System.Drawing.Size(46, 20);
            nudNumberOfRuns.TabIndex = 1;
            nudNumberOfRuns.ValueChanged += new System.EventHandler(this.nudNumberOfRuns_ValueChanged);
            nudNumberOfRuns.Enter += new System.EventHandler(this.nudNumberOfRuns_Enter);
            //
            // chkNTimesPause
            //
            chkNTimesPause.AutoSize = true;
            chkNTimesPause.Location = new System.Drawing.Point(137, 7);
            chkNTimesPause.Name = "chkNTimesPause";
            chkNTimesPause.Size = new System.Drawing.Size(56, 17);
            chkNTimesPause.TabIndex = 2;
            chkNTimesPause.Text = "Pause";
            chkNTimesPause.UseVisualStyleBackColor = true;
            chkNTimesPause.CheckedChanged += new System.EventHandler(this.chkNTimesPause_CheckedChanged);
            //
            // RunEventConfigurationNTimes
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.chkNTimesPause);
            this.Controls.Add(this.nudNumberOfRuns);
            this.Controls.Add(this.lblParameter);
            this.Name = "RunEventConfigurationNTimes";
            this.Size = new System.Drawing.Size(196, 29);
            ((System.ComponentModel.ISupportInitialize)(this.nudNumberOfRuns)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
