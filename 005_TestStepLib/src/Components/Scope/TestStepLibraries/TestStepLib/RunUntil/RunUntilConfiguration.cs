/*
 * Two WinForms editors, both derived from RunEventConfiguration, each tie one named configuration
 * parameter of an IRunEventParameterModel to a control. The check-box editor keeps TestPlanMgr's
 * skip-completed-permutations flag in step in both directions. A guard flag stops the manager's
 * change event from being echoed back to the manager. The combo-box editor fills its list from the
 * model's option list and writes the chosen text back to the model. Both override UpdateFromModel,
 * and their control handlers do nothing while the base reports UpdatingFromModel.
 */
using System;
using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Remote.ContextHelp;
using TestStepLib.TestPlan;

namespace TestStepLib.RunUntil
{
    public struct ControlInfo
    {
        public Control Control;
        public string ParameterName;
        public ControlInfo(Control control, string parameteName)
        {
            Control = control;
            ParameterName = parameteName;
        }
    }

    public class RunEventConfigurationTestPlan : RunEventConfiguration
    {
        /// <summary>
        /// True only while TestPlanMgr_SkipCompletedPermutationsChanged is setting the check box,
        /// so the CheckedChanged it causes does not write the same value straight back to
        /// TestPlanMgr.
        /// </summary>
        private bool mUpdatingFromTetPlanMgr;
        private readonly string mParameterName;

        public RunEventConfigurationTestPlan(IRunEventParameterModel model, string parameterName, string parameterCaption) : base(model)
        {
            mParameterName = parameterName;

            InitializeComponent();

            this.chkSkipCompletedPermutations.Text = parameterCaption;

            // Keeps the check box showing the flag when it is changed through TestPlanMgr from
            // anywhere else.
            TestPlanMgr.I.SkipCompletedPermutationsChanged += TestPlanMgr_SkipCompletedPermutationsChanged;

            ContextHelpMgr.I.SetControlContextHelp(ContextHelpMgr.MAIN_GUI_TYPE_NAME, this.chkSkipCompletedPermutations, "When permutation results exist, skip those permutations during the run.", RemoteHintFactory.MakeSimpleSingleProperty("TestPlanSettings", String.Empty, Model.GetConfigurationParameterOptions(mParameterName)));
        }

        protected override void UpdateFromModel()
        {
            // The model's value is pushed into TestPlanMgr, not into the check box; bool.Parse
            // accepts only "True" or "False" in any case and throws FormatException on anything
            // else, including null.
            TestPlanMgr.I.SkipCompletedPermutations = bool.Parse(Model.GetConfigurationParameter(mParameterName));
        }

        private void TestPlanMgr_SkipCompletedPermutationsChanged(object sender, EventArgs e)
        {
            mUpdatingFromTetPlanMgr = true;
            chkSkipCompletedPermutations.Checked = TestPlanMgr.I.SkipCompletedPermutations;
            mUpdatingFromTetPlanMgr = false;
        }

        private void chkSkipCompletedPermutations_CheckedChanged(object sender, EventArgs e)
        {
            // Skips changes made by code, so only a user's click reaches TestPlanMgr.
            if (UpdatingFromModel || mUpdatingFromTetPlanMgr) return;

            TestPlanMgr.I.SkipCompletedPermutations = this.chkSkipCompletedPermutations.Checked;
        }

        private System.ComponentModel.IContainer components = null;
        private CheckBox chkSkipCompletedPermutations;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.chkSkipCompletedPermutations = new CheckBox();
            this.SuspendLayout();
            // 
            // chkSkipCompletedPermutations
            // 
            this.chkSkipCompletedPermutations.AutoSize = true;
            this.chkSkipCompletedPermutations.Location = new System.Drawing.Point(3, 3);
            this.chkSkipCompletedPermutations.Name = "chkSkipCompletedPermutations";
            this.chkSkipCompletedPermutations.Size = new System.Drawing.Size(162, 17);
            this.chkSkipCompletedPermutations.TabIndex = 0;
            this.chkSkipCompletedPermutations.Text = "Skip completed permutations";
            this.chkSkipCompletedPermutations.UseVisualStyleBackColor = true;
            this.chkSkipCompletedPermutations.CheckedChanged += new EventHandler(this.chkSkipCompletedPermutations_CheckedChanged);
            // 
            // RunEventConfigurationTestPlan
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.chkSkipCompletedPermutations);
            this.Name = "RunUntilConfigurationTestPlan";
            this.Size = new System.Drawing.Size(168, 23);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    } // RunEventConfigurationTestPlan

    public class RunEventConfigurationComboBox : RunEventConfiguration
    {
        private readonly string mParameterName;
        private readonly string mLabel;

        public RunEventConfigurationComboBox(IRunEventParameterModel model, string parameterName, string label) : base(model)
        {
            mParameterName = parameterName;
            mLabel = label;

            InitializeComponent();

            RegisterControl(this.cmbParameter, parameterName);
        }

        public ComboBox ComboControl
        {
            get { return cmbParameter; }
        }

        private void RunUntilComboConfig_Load(object sender, EventArgs e)
        {
            // The caption comes from the constructor argument but is applied on Load, replacing
            // the designer placeholder text.
            lblCaption.Text = mLabel;
        }

        private void cbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (UpdatingFromModel) return;

            // With the DropDownList style the text is always one of the listed options.
            Model.SetConfigurationParameter(mParameterName, cmbParameter.Text);
        } // cbParameter_SelectedIndexChanged

        protected override void UpdateFromModel()
        {
            // Clearing and refilling the list can raise SelectedIndexChanged; the
            // UpdatingFromModel check in the handler is what keeps these changes out of the model.
            this.cmbParameter.Items.Clear();

            foreach (string item in Model.GetConfigurationParameterOptions(mParameterName))
            {
                this.cmbParameter.Items.Add(item);
            }

            // The match ignores case through ToLower. If several items match, the last one stays
            // selected; if none match, nothing is selected after the Clear above.
            foreach (string item in cmbParameter.Items)
            {
                if (item.ToLower() == Model.GetConfigurationParameter(mParameterName).ToLower())
                {
                    cmbParameter.SelectedItem = item;
                }

            }

        }

        private System.ComponentModel.IContainer components = null;
        private Label lblCaption;
        private ComboBox cmbParameter;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblCaption = new Label();
            this.cmbParameter = new ComboBox();
            this.SuspendLayout();
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Location = new System.Drawing.Point(3, 3);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(48, 13);
            this.lblCaption.TabIndex = 0;
            this.lblCaption.Text = "(caption)";
            // 
            // cmbParameter
            // 
            this.cmbParameter.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbParameter.FormattingEnabled = true;
            this.cmbParameter.Location = new System.Drawing.Point(0, 20);
            this.cmbParameter.Name = "cmbParameter";
            this.cmbParameter.Size = new System.Drawing.Size(121, 21);
            this.cmbParameter.TabIndex = 1;
            this.cmbParameter.SelectedIndexChanged += new EventHandler(this.cbParameter_SelectedIndexChanged);
            // 
            // RunEventConfigurationComboBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.cmbParameter);
            this.Controls.Add(this.lblCaption);
            this.Name = "RunUntilConfigurationComboBox";
            this.Size = new System.Drawing.Size(190, 75);
            this.Load += new EventHandler(this.RunUntilComboConfig_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

}
