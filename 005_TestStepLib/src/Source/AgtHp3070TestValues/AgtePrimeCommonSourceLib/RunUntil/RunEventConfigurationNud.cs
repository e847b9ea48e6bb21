/*
 * Edits one named configuration parameter of a run-event model through a numeric up-down box. User
 * edits go to the model as strings, and UpdateFromModel pulls the stored string back into the box,
 * with the base class's UpdatingFromModel flag keeping the two directions from echoing each other.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace TestStepLib.RunUntil
{
    public class RunEventConfigurationNud : RunEventConfiguration
    {
        private readonly string mParameterName;
        private readonly string mLabel;

        #region Constructor

        public RunEventConfigurationNud(IRunEventParameterModel model, string parameterName, string label)
            : base(model)
        {
            mParameterName = parameterName;
            mLabel = label;

            // InitializeComponent has to run first because it creates nudParameter, which
            // RegisterControl then receives.
            InitializeComponent();
            RegisterControl(nudParameter, parameterName);
        }

        #endregion



        /// <summary>
        /// Lets callers set limits on the box, such as its range.
        /// </summary>
        public NumericUpDown NudControl
        {
            get { return nudParameter; }
        }



        private void RunUntilNudConfig_Load(object sender, EventArgs e)
        {
            // Applied on Load, replacing the designer's placeholder caption.
            lblCaption.Text = mLabel;
        }

        private void nudParameter_ValueChanged(object sender, EventArgs e)
        {
            // Skips changes caused by UpdateFromModel so a refresh does not write the same value
            // back.
            if (UpdatingFromModel)
                return;

            Model.SetConfigurationParameter(mParameterName, nudParameter.Value.ToString());
            this.Focus(); // return focus back to main form to resolve validation errors (in the lib AppFwMgr.exe)
        }

        private void nudParameter_Validating(object sender, CancelEventArgs e)
        {
            // Refills an emptied box from Value so that the text and the value agree.
            if (string.IsNullOrEmpty(nudParameter.Text))
                nudParameter.Text = nudParameter.Value.ToString();
        }

        protected override void UpdateFromModel()
        {
            // decimal.Parse throws on a non-numeric stored value, and a value outside the box's
            // Minimum and Maximum throws ArgumentOutOfRangeException.
            nudParameter.Value = decimal.Parse(Model.GetConfigurationParameter(mParameterName));
        }

        #region Dispose and Designer crap

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NumericUpDown nudParameter;
        private System.Windows.Forms.Label lblCaption;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.nudParameter = new System.Windows.Forms.NumericUpDown();
            this.lblCaption = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.nudParameter)).BeginInit();
            this.SuspendLayout();
            // 
            // nudParameter
            // 
            this.nudParameter.Location = new System.Drawing.Point(0, 21);
            this.nudParameter.Name = "nudParameter";
            this.nudParameter.Size = new System.Drawing.Size(115, 20);
            this.nudParameter.TabIndex = 0;
            this.nudParameter.ValueChanged += new System.EventHandler(this.nudParameter_ValueChanged);
            this.nudParameter.Validating += new System.ComponentModel.CancelEventHandler(this.nudParameter_Validating);
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Location = new System.Drawing.Point(3, 3);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(48, 13);
            this.lblCaption.TabIndex = 1;
            this.lblCaption.Text = "(caption)";
            // 
            // RunUntilConfigurationNud
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.lblCaption);
            this.Controls.Add(this.nudParameter);
            this.Name = "RunUntilConfigurationNud";
            this.Size = new System.Drawing.Size(190, 75);
            this.Load += new System.EventHandler(this.RunUntilNudConfig_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudParameter)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion
    }
}
