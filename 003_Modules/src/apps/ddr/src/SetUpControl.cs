/*
 * Setup panel for a logic-analyzer DDR pass/fail test application: the user picks an analyzer
 * module, a memory type, the chip selects to test, the CKE line for each chip select, and whether
 * to acquire fresh data. Each user change goes into the shared MainModel.I through its Set...
 * calls. UpdateFromModel copies the model's state back into the controls and raises
 * mUpdatingFromModel while it runs. GetTestFilter builds the offered test list from the active DDR
 * type, the licence state and the reset-signal flag. The list is published at startup through
 * mOnNeedStartupFilter and again after every DDR type change through RefreshTestList.
 */
namespace Agilent.Logic.Apps.DDR
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The attribute registers this control with TestStepLib as the "Setup" page of the
    /// application, under the given ProgId and description.
    /// </summary>
    [TestStepLib.ATEApplication("Logic Analyzer DDR","Setup",
    ApplicationProgId="DDR_TestApp.SetUpControl",
    Description="LPDDR1, LPDDR2, DDR1, DDR2 and DDR3, LPDDR3 and DDR4 Pass/Fail Testing")]
    public class SetUpControl : TestStepLib.CustomDeviceDescription
    {
        /// <summary>
        /// Nothing in this file assigns this container, so it can still be null when Dispose runs,
        /// which is why Dispose checks it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private TestStepLib.Objects.PersistentTextbox txtUserComment;
        private System.Windows.Forms.Label lblUserComments;
        private System.Windows.Forms.GroupBox grpToolSelection;
        private System.Windows.Forms.Label lblToolInstructions;
        private TestStepLib.Objects.PersistentCfgCombo cmbAvailableModules;
        private System.Windows.Forms.Button btnRefreshAvailableModules;
        /// <summary>
        /// The eight CB_CS checkboxes and eight CKE_Select combos are paired by the digit in their
        /// names, and that digit is the chip-select index their handlers pass to MainModel.I.
        /// </summary>
        private TestStepLib.Objects.PersistentCheckBox CB_CS0;
        private System.Windows.Forms.Label labelDDRType;
        private System.Windows.Forms.GroupBox ChipSelectGroup;
        private TestStepLib.Objects.PersistentCheckBox CB_CS1;
        private TestStepLib.Objects.PersistentCheckBox CB_CS3;
        private TestStepLib.Objects.PersistentCheckBox CB_CS2;
        private TestStepLib.Objects.PersistentCheckBox CB_CS4;
        private TestStepLib.Objects.PersistentCheckBox CB_CS7;
        private TestStepLib.Objects.PersistentCheckBox CB_CS6;
        private TestStepLib.Objects.PersistentCheckBox CB_CS5;
        private TestStepLib.Objects.PersistentCfgCombo DDRTypeSelect;
        private TestStepLib.Objects.PersistentCfgCombo CKE_Select_CS0;
        private TestStepLib.Objects.PersistentCfgCombo CKE_Select_CS7;
        private TestStepLib.Objects.PersistentCfgCombo CKE_Select_CS6;
        private TestStepLib.Objects.PersistentCfgCombo CKE_Select_CS5;
        private TestStepLib.Objects.PersistentCfgCombo CKE_Select_CS4;
        private TestStepLib.Objects.PersistentCfgCombo CKE_Select_CS3;
        private TestStepLib.Objects.PersistentCfgCombo CKE_Select_CS2;
        private TestStepLib.Objects.PersistentCfgCombo CKE_Select_CS1;
        private System.Windows.Forms.GroupBox runOptionsGroupBox;
        private TestStepLib.Objects.PersistentCheckBox acquireNewDataCheckBox;

        /// <summary>
        /// Each array lists the test IDs offered for one DDR type, in display order rather than
        /// sorted (500 and 800 follow 1500). An AOnly array keeps only the first 16 IDs of its full
        /// array and is chosen when HaveLicenseBoth is false.
        /// </summary>
        int[] m_DDR1Tests = new int[]{100, 200, 300 ,400 ,600 ,700 ,900 ,1000, 1100, 1500, 500, 800, 1200,1300,1400, 1600, 2700, 3000};
        int[] m_DDR1TestsAOnly = new int[] { 100, 200, 300, 400, 600, 700, 900, 1000, 1100, 1500, 500, 800, 1200, 1300, 1400, 1600 };
        int[] m_DDR2Tests = new int[]{100, 200, 300 ,400 ,600 ,700 ,900 ,1000, 1100, 1500, 500, 800, 1200,1300,1400, 1600, 2700, 3000};
        int[] m_DDR2TestsAOnly = new int[] { 100, 200, 300, 400, 600, 700, 900, 1000, 1100, 1500, 500, 800, 1200, 1300, 1400, 1600 };
        int[] m_LPDDRTests = new int[]{100,200,300,400,600,700,900,1000,1100,1500,500,800,1200,1300,1400,1600,2700, 3000};
        int[] m_LPDDRTestsAOnly = new int[] { 100, 200, 300, 400, 600, 700, 900, 1000, 1100, 1500, 500, 800, 1200, 1300, 1400, 1600 };
        /// <summary>
        /// The DDR3 set has 26 IDs and adds the 2800–3400, 3800 and 3900 tests to the DDR1/DDR2
        /// set.
        /// </summary>
        int[] m_DDR3Tests = new int[]{100,200,300,400,600,700, 900,1000,1100,1500,500,800,1200,1300, 1400,1600,2700, 2800, 2900,3000, 3100, 3200,3300,3400,3800,3900};
        //Same as above, but with 3700
        int[] m_DDR3TestsWithReset = new int[]{100,200,300,400,600,700, 900,1000, 1100,1500,500,800,1200,1300, 1400,1600,2700, 2800, 2900,3000, 3100, 3200,3300,3400,3700,3800,3900};
        /// <summary>
        /// This is used for DDR3 whenever HaveLicenseBoth is false, whatever the reset flag says.
        /// </summary>
        int[] m_DDR3TestsAOnly = new int[] { 100, 200, 300, 400, 600, 700, 900, 1000, 1100, 1500, 500, 800, 1200, 1300, 1400, 1600 };
        /// <summary>
        /// The LPDDR2 set omits 400 and 1000 and has 31 IDs. Its AOnly variant keeps the first 14.
        /// </summary>
        int[] m_LPDDR2Tests = new int[] { 100, 200, 300, 600, 700, 900, 1100, 1500, 500, 800, 1200, 1300, 1400, 1600, 1700, 1800, 1900, 2000, 2100, 2200, 2300, 2400, 2500, 2600, 3500, 3600, 4000, 4100, 4200, 4300,4400 };
        int[] m_LPDDR2TestsAOnly = new int[] { 100, 200, 300, 600, 700, 900, 1100, 1500, 500, 800, 1200, 1300, 1400, 1600 };
        /// <summary>
        /// Same IDs as the LPDDR2 list. There is no AOnly variant, so GetTestFilter uses this list
        /// regardless of licence.
        /// </summary>
        int[] m_LPDDR3Tests = new int[] { 100, 200, 300, 600, 700, 900, 1100, 1500, 500, 800, 1200, 1300, 1400, 1600, 1700, 1800, 1900, 2000, 2100, 2200, 2300, 2400, 2500, 2600, 3500, 3600, 4000, 4100, 4200, 4300, 4400 };

        //Added 4500 for DQ vs DQ Skew
        int[] m_DDR4Tests = new int[]{100,200,300,400,600,700, 4500, 1000, 4600, 1500,500,800,1200,1300,1400,1600,2700, 2800, 2900,3000, 3100, 3200,3300,3400,3800,3900};
        //Same as above, but with 3700
        int[] m_DDR4TestsWithReset = new int[] { 100, 200, 300, 400, 600, 700, 4500, 1000, 4600, 1500, 500, 800, 1200, 1300, 1400, 1600, 2700, 2800, 2900, 3000, 3100, 3200, 3300, 3400, 3700, 3800, 3900 };

        /// <summary>
        /// Holds the number of CKE names last loaded into the eight CKE combos. The starting value
        /// of -1 forces the first load. A list with the same count but different entries does not
        /// trigger a reload.
        /// </summary>
        int nCKECount = -1;

        /// <summary>
        /// Handles management of run-time user input controls
        /// </summary>
        /// <param name="disposing"></param>
        /// <remarks>
        /// You should only need to make changes to this routine if you introduce new model objects that aren't
        /// disposable
        /// </remarks>

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The components container is never assigned in this file, so the null check
                // prevents a NullReferenceException here.
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // The base class is called on both the disposing and the non-disposing path.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and attaches their handlers, with layout suspended while properties
        /// are set. The module and CKE combos get placeholder choices that UpdateFromModel later
        /// replaces. The combos listen to SelectionChangeCommitted, which WinForms raises only for
        /// user selections. The checkboxes listen to CheckedChanged, which also fires when code
        /// sets Checked. CB_CS0 is set to checked before its handler is attached, so that default
        /// does not reach the model during construction.
        /// </summary>
        private void InitializeComponent()
        {
            txtUserComment = new TestStepLib.Objects.PersistentTextbox();
            lblUserComments = new System.Windows.Forms.Label();
            grpToolSelection = new System.Windows.Forms.GroupBox();
            DDRTypeSelect = new TestStepLib.Objects.PersistentCfgCombo();
            labelDDRType = new System.Windows.Forms.Label();
            btnRefreshAvailableModules = new System.Windows.Forms.Button();
            cmbAvailableModules = new TestStepLib.Objects.PersistentCfgCombo();
            lblToolInstructions = new System.Windows.Forms.Label();
            CB_CS0 = new TestStepLib.Objects.PersistentCheckBox();
            ChipSelectGroup = new System.Windows.Forms.GroupBox();
            CKE_Select_CS7 = new TestStepLib.Objects.PersistentCfgCombo();
            CKE_Select_CS6 = new TestStepLib.Objects.PersistentCfgCombo();
            CKE_Select_CS5 = new TestStepLib.Objects.PersistentCfgCombo();
            CKE_Select_CS4 = new TestStepLib.Objects.PersistentCfgCombo();
            CKE_Select_CS3 = new TestStepLib.Objects.PersistentCfgCombo();
            CKE_Select_CS2 = new TestStepLib.Objects.PersistentCfgCombo();
            CKE_Select_CS1 = new TestStepLib.Objects.PersistentCfgCombo();
            CKE_Select_CS0 = new TestStepLib.Objects.PersistentCfgCombo();
            CB_CS7 = new TestStepLib.Objects.PersistentCheckBox();
            CB_CS6 = new TestStepLib.Objects.PersistentCheckBox();
            CB_CS5 = new TestStepLib.Objects.PersistentCheckBox();
            CB_CS4 = new TestStepLib.Objects.PersistentCheckBox();
            CB_CS3 = new TestStepLib.Objects.PersistentCheckBox();
            CB_CS2 = new TestStepLib.Objects.PersistentCheckBox();
            CB_CS1 = new TestStepLib.Objects.PersistentCheckBox();
            runOptionsGroupBox = new System.Windows.Forms.GroupBox();
            acquireNewDataCheckBox = new TestStepLib.Objects.PersistentCheckBox();
            grpToolSelection.SuspendLayout();
            ChipSelectGroup.SuspendLayout();
            runOptionsGroupBox.SuspendLayout();
            SuspendLayout();
            //
            // txtUserComment
            //
            txtUserComment.AcceptsReturn = true;
            txtUserComment.ConfigVar = "txtUserComment";
            txtUserComment.DebugOnly = false;
            txtUserComment.Location = new System.Drawing.Point(3, 366);
            txtUserComment.Multiline = true;
            txtUserComment.Name = "txtUserComment";
            txtUserComment.RemoteDescription = "Comments to include in the report";
            txtUserComment.RemoteHint = null;
            txtUserComment.RemoteLabel = "User Comments";
            txtUserComment.ReportHeaderName = "User Comments:";
            txtUserComment.Size = new System.Drawing.Size(495, 35);
            txtUserComment.TabIndex = 5;
            //
            // lblUserComments
            //
            lblUserComments.AutoSize = true;
            lblUserComments.Location = new System.Drawing.Point(3, 348);
            lblUserComments.Name = "lblUserComments";
            lblUserComments.Size = new System.Drawing.Size(81, 13);
            lblUserComments.TabIndex = 5;
            lblUserComments.Text = "User Comments";
            //
            // grpToolSelection
            //
            grpToolSelection.Controls.Add(DDRTypeSelect);
            grpToolSelection.Controls.Add(labelDDRType);
            grpToolSelection.Controls.Add(btnRefreshAvailableModules);
            grpToolSelection.Controls.Add(cmbAvailableModules);
            grpToolSelection.Controls.Add(lblToolInstructions);
            grpToolSelection.Location = new System.Drawing.Point(38, 17);
            grpToolSelection.Name = "grpToolSelection";
            grpToolSelection.Size = new System.Drawing.Size(423, 102);
            grpToolSelection.TabIndex = 6;
            grpToolSelection.TabStop = false;
            grpToolSelection.Text = "Module Selection";
            //
            // DDRTypeSelect
            //
            DDRTypeSelect.Choices = new string[] { "DDR1", "DDR2", "DDR3", "DDR4", "LPDDR1", "LPDDR2", "LPDDR3" };
            DDRTypeSelect.ConfigVar = "DDRTypeSelect";
            DDRTypeSelect.DebugOnly = false;
            DDRTypeSelect.DefaultChoiceIndex = 1;
            DDRTypeSelect.DisplayMember = "Member12";
            DDRTypeSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            DDRTypeSelect.FormattingEnabled = true;
            DDRTypeSelect.Location = new System.Drawing.Point(186, 68);
            DDRTypeSelect.Name = "DDRTypeSelect";
            DDRTypeSelect.RemoteDescription = "Select a DDR type";
            DDRTypeSelect.RemoteHint = null;
            DDRTypeSelect.RemoteLabel = "DDR_TYPE";
            DDRTypeSelect.ReportFieldName = "DDR_Type";
            DDRTypeSelect.ResetConnectionOnChange = false;
            DDRTypeSelect.Size = new System.Drawing.Size(121, 21);
            DDRTypeSelect.TabIndex = 4;
            DDRTypeSelect.ValueMember = "Member12";
            DDRTypeSelect.SelectionChangeCommitted += new System.EventHandler(DDRTypeSelect_SelectedIndexChanged);
            //
            // labelDDRType
            //
            labelDDRType.AutoSize = true;
            labelDDRType.Location = new System.Drawing.Point(6, 68);
            labelDDRType.Name = "labelDDRType";
            labelDDRType.Size = new System.Drawing.Size(144, 13);
            labelDDRType.TabIndex = 3;
            labelDDRType.Text = "Select the DDR memory type";
            //
            // btnRefreshAvailableModules
            //
            btnRefreshAvailableModules.Location = new System.Drawing.Point(313, 23);
            btnRefreshAvailableModules.Name = "btnRefreshAvailableModules";
            btnRefreshAvailableModules.Size = new System.Drawing.Size(102, 23);
            btnRefreshAvailableModules.TabIndex = 2;
            btnRefreshAvailableModules.Text = "Refresh";
            btnRefreshAvailableModules.UseVisualStyleBackColor = true;
            btnRefreshAvailableModules.Click += new System.EventHandler(btnRefreshAvailableModules_Click);
            //
            // cmbAvailableModules
            //
            cmbAvailableModules.Choices = new string[] { "", "a" };
            cmbAvailableModules.ConfigVar = "DDRAvailableModules";
            cmbAvailableModules.DebugOnly = false;
            cmbAvailableModules.DefaultChoiceIndex = 0;
            cmbAvailableModules.DisplayMember = "Member12";
            cmbAvailableModules.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbAvailableModules.FormattingEnabled = true;
            cmbAvailableModules.Location = new System.Drawing.Point(186, 25);
            cmbAvailableModules.Name = "cmbAvailableModules";
            cmbAvailableModules.RemoteDescription = "Select a DDR module to analyze";
            cmbAvailableModules.RemoteHint = null;
            cmbAvailableModules.RemoteLabel = "DDR_MODULE_NAME";
            cmbAvailableModules.ReportFieldName = null;
            cmbAvailableModules.ResetConnectionOnChange = false;
            cmbAvailableModules.Size = new System.Drawing.Size(121, 21);
            cmbAvailableModules.TabIndex = 1;
            cmbAvailableModules.ValueMember = "Member12";
            cmbAvailableModules.SelectionChangeCommitted += new System.EventHandler(cmbAvailableModules_SelectedIndexChanged);
            //
            // lblToolInstructions
            //
            lblToolInstructions.AutoSize = true;
            lblToolInstructions.Location = new System.Drawing.Point(6, 25);
            lblToolInstructions.Name = "lblToolInstructions";
            lblToolInstructions.Size = new System.Drawing.Size(161, 13);
            lblToolInstructions.TabIndex = 0;
            lblToolInstructions.Text = "Select a DDR module to analyze";
            //
            // CB_CS0
            //
            CB_CS0.AutoSize = true;
            CB_CS0.Checked = true;
            CB_CS0.CheckState = System.Windows.Forms.CheckState.Checked;
            CB_CS0.ConfigVar = "CS0";
            CB_CS0.DebugOnly = false;
            CB_CS0.Location = new System.Drawing.Point(27, 29);
            CB_CS0.Name = "CB_CS0";
            CB_CS0.RemoteDescription = "Use CS0 Chip Select";
            CB_CS0.RemoteHint = null;
            CB_CS0.RemoteLabel = "CS0_Check";
            CB_CS0.ReportFieldName = "CS0";
            CB_CS0.ResetConnectionOnChange = false;
            CB_CS0.ShowInReport = false;
            CB_CS0.Size = new System.Drawing.Size(89, 17);
            CB_CS0.TabIndex = 7;
            CB_CS0.TestPlanConfigVar = "";
            CB_CS0.Text = "Chip Select 0";
            CB_CS0.UseVisualStyleBackColor = true;
            CB_CS0.CheckedChanged += new System.EventHandler(CB_CS0_CheckedChanged);
            //
            // ChipSelectGroup
            //
            ChipSelectGroup.Controls.Add(CKE_Select_CS7);
            ChipSelectGroup.Controls.Add(CKE_Select_CS6);
            ChipSelectGroup.Controls.Add(CKE_Select_CS5);
            ChipSelectGroup.Controls.Add(CKE_Select_CS4);
            ChipSelectGroup.Controls.Add(CKE_Select_CS3);
            ChipSelectGroup.Controls.Add(CKE_Select_CS2);
            ChipSelectGroup.Controls.Add(CKE_Select_CS1);
            ChipSelectGroup.Controls.Add(CKE_Select_CS0);
            ChipSelectGroup.Controls.Add(CB_CS7);
            ChipSelectGroup.Controls.Add(CB_CS6);
            ChipSelectGroup.Controls.Add(CB_CS5);
            ChipSelectGroup.Controls.Add(CB_CS4);
            ChipSelectGroup.Controls.Add(CB_CS3);
            ChipSelectGroup.Controls.Add(CB_CS2);
            ChipSelectGroup.Controls.Add(CB_CS1);
            ChipSelectGroup.Controls.Add(CB_CS0);
            ChipSelectGroup.Location = new System.Drawing.Point(38, 138);
            ChipSelectGroup.Name = "ChipSelectGroup";
            ChipSelectGroup.Size = new System.Drawing.Size(423, 123);
            ChipSelectGroup.TabIndex = 7;
            ChipSelectGroup.TabStop = false;
            ChipSelectGroup.Text = "Chip Selects";
            //
            // CKE_Select_CS7
            //
            CKE_Select_CS7.Choices = new string[] { "CKE0", "CKE1", "CKE2", "CKE3" };
            CKE_Select_CS7.ConfigVar = "CKESelect7";
            CKE_Select_CS7.DebugOnly = false;
            CKE_Select_CS7.DefaultChoiceIndex = 0;
            CKE_Select_CS7.DisplayMember = "Member12";
            CKE_Select_CS7.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CKE_Select_CS7.FormattingEnabled = true;
            CKE_Select_CS7.Location = new System.Drawing.Point(313, 96);
            CKE_Select_CS7.Name = "CKE_Select_CS7";
            CKE_Select_CS7.RemoteDescription = "Select a CKE value";
            CKE_Select_CS7.RemoteHint = null;
            CKE_Select_CS7.RemoteLabel = "DDR_CS7_CKE_SELECT";
            CKE_Select_CS7.ReportFieldName = "CS7_CKE";
            CKE_Select_CS7.ResetConnectionOnChange = false;
            CKE_Select_CS7.Size = new System.Drawing.Size(69, 21);
            CKE_Select_CS7.TabIndex = 21;
            CKE_Select_CS7.ValueMember = "Member12";
            CKE_Select_CS7.SelectionChangeCommitted += new System.EventHandler(CKE_Select_CS7_SelectedIndexChanged);
            //
            // CKE_Select_CS6
            //
            CKE_Select_CS6.Choices = new string[] { "CKE0", "CKE1", "CKE2", "CKE3" };
            CKE_Select_CS6.ConfigVar = "CKESelect6";
            CKE_Select_CS6.DebugOnly = false;
            CKE_Select_CS6.DefaultChoiceIndex = 0;
            CKE_Select_CS6.DisplayMember = "Member12";
            CKE_Select_CS6.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CKE_Select_CS6.FormattingEnabled = true;
            CKE_Select_CS6.Location = new System.Drawing.Point(313, 73);
            CKE_Select_CS6.Name = "CKE_Select_CS6";
            CKE_Select_CS6.RemoteDescription = "Select a CKE value";
            CKE_Select_CS6.RemoteHint = null;
            CKE_Select_CS6.RemoteLabel = "DDR_CS6_CKE_SELECT";
            CKE_Select_CS6.ReportFieldName = "CS6_CKE";
            CKE_Select_CS6.ResetConnectionOnChange = false;
            CKE_Select_CS6.Size = new System.Drawing.Size(69, 21);
            CKE_Select_CS6.TabIndex = 20;
            CKE_Select_CS6.ValueMember = "Member12";
            CKE_Select_CS6.SelectionChangeCommitted += new System.EventHandler(CKE_Select_CS6_SelectedIndexChanged);
            //
            // CKE_Select_CS5
            //
            CKE_Select_CS5.Choices = new string[] { "CKE0", "CKE1", "CKE2", "CKE3" };
            CKE_Select_CS5.ConfigVar = "CKESelect5";
            CKE_Select_CS5.DebugOnly = false;
            CKE_Select_CS5.DefaultChoiceIndex = 0;
            CKE_Select_CS5.DisplayMember = "Member12";
            CKE_Select_CS5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CKE_Select_CS5.FormattingEnabled = true;
            CKE_Select_CS5.Location = new System.Drawing.Point(313, 50);
            CKE_Select_CS5.Name = "CKE_Select_CS5";
            CKE_Select_CS5.RemoteDescription = "Select a CKE value";
            CKE_Select_CS5.RemoteHint = null;
            CKE_Select_CS5.RemoteLabel = "DDR_CS5_CKE_SELECT";
            CKE_Select_CS5.ReportFieldName = "CS5_CKE";
            CKE_Select_CS5.ResetConnectionOnChange = false;
            CKE_Select_CS5.Size = new System.Drawing.Size(69, 21);
            CKE_Select_CS5.TabIndex = 19;
            CKE_Select_CS5.ValueMember = "Member12";
            CKE_Select_CS5.SelectionChangeCommitted += new System.EventHandler(CKE_Select_CS5_SelectedIndexChanged);
            //
            // CKE_Select_CS4
            //
            CKE_Select_CS4.Choices = new string[] { "CKE0", "CKE1", "CKE2", "CKE3" };
            CKE_Select_CS4.ConfigVar = "CKESelect4";
            CKE_Select_CS4.DebugOnly = false;
            CKE_Select_CS4.DefaultChoiceIndex = 0;
            CKE_Select_CS4.DisplayMember = "Member12";
            CKE_Select_CS4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CKE_Select_CS4.FormattingEnabled = true;
            CKE_Select_CS4.Location = new System.Drawing.Point(313, 27);
            CKE_Select_CS4.Name = "CKE_Select_CS4";
            CKE_Select_CS4.RemoteDescription = "Select a CKE value";
            CKE_Select_CS4.RemoteHint = null;
            CKE_Select_CS4.RemoteLabel = "DDR_CS4_CKE_SELECT";
            CKE_Select_CS4.ReportFieldName = "CS4_CKE";
            CKE_Select_CS4.ResetConnectionOnChange = false;
            CKE_Select_CS4.Size = new System.Drawing.Size(69, 21);
            CKE_Select_CS4.TabIndex = 18;
            CKE_Select_CS4.ValueMember = "Member12";
            CKE_Select_CS4.SelectionChangeCommitted += new System.EventHandler(CKE_Select_CS4_SelectedIndexChanged);
            //
            // CKE_Select_CS3
            //
            CKE_Select_CS3.Choices = new string[] { "CKE0", "CKE1", "CKE2", "CKE3" };
            CKE_Select_CS3.ConfigVar = "CKESelect3";
            CKE_Select_CS3.DebugOnly = false;
            CKE_Select_CS3.DefaultChoiceIndex = 0;
            CKE_Select_CS3.DisplayMember = "Member12";
            CKE_Select_CS3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CKE_Select_CS3.FormattingEnabled = true;
            CKE_Select_CS3.Location = new System.Drawing.Point(122, 96);
            CKE_Select_CS3.Name = "CKE_Select_CS3";
            CKE_Select_CS3.RemoteDescription = "Select a CKE value";
            CKE_Select_CS3.RemoteHint = null;
            CKE_Select_CS3.RemoteLabel = "DDR_CS3_CKE_SELECT";
            CKE_Select_CS3.ReportFieldName = "CS3_CKE";
            CKE_Select_CS3.ResetConnectionOnChange = false;
            CKE_Select_CS3.Size = new System.Drawing.Size(69, 21);
            CKE_Select_CS3.TabIndex = 17;
            CKE_Select_CS3.ValueMember = "Member12";
            CKE_Select_CS3.SelectionChangeCommitted += new System.EventHandler(CKE_Select_CS3_SelectedIndexChanged);
            //
            // CKE_Select_CS2
            //
            CKE_Select_CS2.Choices = new string[] { "CKE0", "CKE1", "CKE2", "CKE3" };
            CKE_Select_CS2.ConfigVar = "CKESelect2";
            CKE_Select_CS2.DebugOnly = false;
            CKE_Select_CS2.DefaultChoiceIndex = 0;
            CKE_Select_CS2.DisplayMember = "Member12";
            CKE_Select_CS2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CKE_Select_CS2.FormattingEnabled = true;
            CKE_Select_CS2.Location = new System.Drawing.Point(122, 73);
            CKE_Select_CS2.Name = "CKE_Select_CS2";
            CKE_Select_CS2.RemoteDescription = "Select a CKE value";
            CKE_Select_CS2.RemoteHint = null;
            CKE_Select_CS2.RemoteLabel = "DDR_CS2_CKE_SELECT";
            CKE_Select_CS2.ReportFieldName = "CS2_CKE";
            CKE_Select_CS2.ResetConnectionOnChange = false;
            CKE_Select_CS2.Size = new System.Drawing.Size(69, 21);
            CKE_Select_CS2.TabIndex = 16;
            CKE_Select_CS2.ValueMember = "Member12";
            CKE_Select_CS2.SelectionChangeCommitted += new System.EventHandler(CKE_Select_CS2_SelectedIndexChanged);
            //
            // CKE_Select_CS1
            //
            CKE_Select_CS1.Choices = new string[] { "CKE0", "CKE1", "CKE2", "CKE3" };
            CKE_Select_CS1.ConfigVar = "CKESelect1";
            CKE_Select_CS1.DebugOnly = false;
            CKE_Select_CS1.DefaultChoiceIndex = 0;
            CKE_Select_CS1.DisplayMember = "Member12";
            CKE_Select_CS1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CKE_Select_CS1.FormattingEnabled = true;
            CKE_Select_CS1.Location = new System.Drawing.Point(122, 50);
            CKE_Select_CS1.Name = "CKE_Select_CS1";
            CKE_Select_CS1.RemoteDescription = "Select a CKE value";
            CKE_Select_CS1.RemoteHint = null;
            CKE_Select_CS1.RemoteLabel = "DDR_CS1_CKE_SELECT";
            CKE_Select_CS1.ReportFieldName = "CS1_CKE";
            CKE_Select_CS1.ResetConnectionOnChange = false;
            CKE_Select_CS1.Size = new System.Drawing.Size(69, 21);
            CKE_Select_CS1.TabIndex = 15;
            CKE_Select_CS1.ValueMember = "Member12";
            CKE_Select_CS1.SelectionChangeCommitted += new System.EventHandler(CKE_Select_CS1_SelectedIndexChanged);
            //
            // CKE_Select_CS0
            //
            CKE_Select_CS0.Choices = new string[] { "CKE0", "CKE1", "CKE2", "CKE3" };
            CKE_Select_CS0.ConfigVar = "CKESelect0";
            CKE_Select_CS0.DebugOnly = false;
            CKE_Select_CS0.DefaultChoiceIndex = 0;
            CKE_Select_CS0.DisplayMember = "Member12";
            CKE_Select_CS0.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            CKE_Select_CS0.FormattingEnabled = true;
            CKE_Select_CS0.Location = new System.Drawing.Point(122, 27);
            CKE_Select_CS0.Name = "CKE_Select_CS0";
            CKE_Select_CS0.RemoteDescription = "Select a CKE value";
            CKE_Select_CS0.RemoteHint = null;
            CKE_Select_CS0.RemoteLabel = "DDR_CS0_CKE_SELECT";
            CKE_Select_CS0.ReportFieldName = "CKE_CS0";
            CKE_Select_CS0.ResetConnectionOnChange = false;
            CKE_Select_CS0.Size = new System.Drawing.Size(69, 21);
            CKE_Select_CS0.TabIndex = 5;
            CKE_Select_CS0.ValueMember = "Member12";
            CKE_Select_CS0.SelectionChangeCommitted += new System.EventHandler(CKE_Select_CS0_SelectedIndexChanged);
            //
            // CB_CS7
            //
            CB_CS7.AutoSize = true;
            CB_CS7.ConfigVar = "CS7";
            CB_CS7.DebugOnly = false;
            CB_CS7.Location = new System.Drawing.Point(218, 98);
            CB_CS7.Name = "CB_CS7";
            CB_CS7.RemoteDescription = "Use CS7 Chip Select";
            CB_CS7.RemoteHint = null;
            CB_CS7.RemoteLabel = "CS7_Check";
            CB_CS7.ReportFieldName = "CS7";
            CB_CS7.ResetConnectionOnChange = false;
            CB_CS7.ShowInReport = false;
            CB_CS7.Size = new System.Drawing.Size(89, 17);
            CB_CS7.TabIndex = 14;
            CB_CS7.TestPlanConfigVar = "";
            CB_CS7.Text = "Chip Select 7";
            CB_CS7.UseVisualStyleBackColor = true;
            CB_CS7.CheckedChanged += new System.EventHandler(CB_CS7_CheckedChanged);
            //
            // CB_CS6
            //
            CB_CS6.AutoSize = true;
            CB_CS6.ConfigVar = "CS6";
            CB_CS6.DebugOnly = false;
            CB_CS6.Location = new System.Drawing.Point(218, 75);
            CB_CS6.Name = "CB_CS6";
            CB_CS6.RemoteDescription = "Use CS6 Chip Select";
            CB_CS6.RemoteHint = null;
            CB_CS6.RemoteLabel = "CS6_Check";
            CB_CS6.ReportFieldName = "CS6";
            CB_CS6.ResetConnectionOnChange = false;
            CB_CS6.ShowInReport = false;
            CB_CS6.Size = new System.Drawing.Size(89, 17);
            CB_CS6.TabIndex = 13;
            CB_CS6.TestPlanConfigVar = "";
            CB_CS6.Text = "Chip Select 6";
            CB_CS6.UseVisualStyleBackColor = true;
            CB_CS6.CheckedChanged += new System.EventHandler(CB_CS6_CheckedChanged);
            //
            // CB_CS5
            //
            CB_CS5.AutoSize = true;
            CB_CS5.ConfigVar = "CS5";
            CB_CS5.DebugOnly = false;
            CB_CS5.Location = new System.Drawing.Point(218, 52);
            CB_CS5.Name = "CB_CS5";
            CB_CS5.RemoteDescription = "Use CS5 Chip Select";
            CB_CS5.RemoteHint = null;
            CB_CS5.RemoteLabel = "CS5_Check";
            CB_CS5.ReportFieldName = "CS5";
            CB_CS5.ResetConnectionOnChange = false;
            CB_CS5.ShowInReport = false;
            CB_CS5.Size = new System.Drawing.Size(89, 17);
            CB_CS5.TabIndex = 12;
            CB_CS5.TestPlanConfigVar = "";
            CB_CS5.Text = "Chip Select 5";
            CB_CS5.UseVisualStyleBackColor = true;
            CB_CS5.CheckedChanged += new System.EventHandler(CB_CS5_CheckedChanged);
            //
            // CB_CS4
            //
            CB_CS4.AutoSize = true;
            CB_CS4.ConfigVar = "CS4";
            CB_CS4.DebugOnly = false;
            CB_CS4.Location = new System.Drawing.Point(218, 29);
            CB_CS4.Name = "CB_CS4";
            CB_CS4.RemoteDescription = "Use CS4 Chip Select";
            CB_CS4.RemoteHint = null;
            CB_CS4.RemoteLabel = "CS4_Check";
            CB_CS4.ReportFieldName = "CS4";
            CB_CS4.ResetConnectionOnChange = false;
            CB_CS4.ShowInReport = false;
            CB_CS4.Size = new System.Drawing.Size(89, 17);
            CB_CS4.TabIndex = 11;
            CB_CS4.TestPlanConfigVar = "";
            CB_CS4.Text = "Chip Select 4";
            CB_CS4.UseVisualStyleBackColor = true;
            CB_CS4.CheckedChanged += new System.EventHandler(CB_CS4_CheckedChanged);
            //
            // CB_CS3
            //
            CB_CS3.AutoSize = true;
            CB_CS3.ConfigVar = "CS3";
            CB_CS3.DebugOnly = false;
            CB_CS3.Location = new System.Drawing.Point(27, 98);
            CB_CS3.Name = "CB_CS3";
            CB_CS3.RemoteDescription = "Use CS3 Chip Select";
            CB_CS3.RemoteHint = null;
            CB_CS3.RemoteLabel = "CS3_Check";
            CB_CS3.ReportFieldName = "CS3";
            CB_CS3.ResetConnectionOnChange = false;
            CB_CS3.ShowInReport = false;
            CB_CS3.Size = new System.Drawing.Size(89, 17);
            CB_CS3.TabIndex = 10;
            CB_CS3.TestPlanConfigVar = "";
            CB_CS3.Text = "Chip Select 3";
            CB_CS3.UseVisualStyleBackColor = true;
            CB_CS3.CheckedChanged += new System.EventHandler(CB_CS3_CheckedChanged);
            //
            // CB_CS2
            //
            CB_CS2.AutoSize = true;
            CB_CS2.ConfigVar = "CS2";
            CB_CS2.DebugOnly = false;
            CB_CS2.Location = new System.Drawing.Point(27, 75);
            CB_CS2.Name = "CB_CS2";
            CB_CS2.RemoteDescription = "Use CS2 Chip Select";
            CB_CS2.RemoteHint = null;
            CB_CS2.RemoteLabel = "CS2_Check";
            CB_CS2.ReportFieldName = "CS2";
            CB_CS2.ResetConnectionOnChange = false;
            CB_CS2.ShowInReport = false;
            CB_CS2.Size = new System.Drawing.Size(89, 17);
            CB_CS2.TabIndex = 9;
            CB_CS2.TestPlanConfigVar = "";
            CB_CS2.Text = "Chip Select 2";
            CB_CS2.UseVisualStyleBackColor = true;
            CB_CS2.CheckedChanged += new System.EventHandler(CB_CS2_CheckedChanged);
            //
            // CB_CS1
            //
            CB_CS1.AutoSize = true;
            CB_CS1.ConfigVar = "CS1";
            CB_CS1.DebugOnly = false;
            CB_CS1.Location = new System.Drawing.Point(27, 52);
            CB_CS1.Name = "CB_CS1";
            CB_CS1.RemoteDescription = "Use CS1 Chip Select";
            CB_CS1.RemoteHint = null;
            CB_CS1.RemoteLabel = "CS1_Check";
            CB_CS1.ReportFieldName = "CS1";
            CB_CS1.ResetConnectionOnChange = false;
            CB_CS1.ShowInReport = false;
            CB_CS1.Size = new System.Drawing.Size(89, 17);
            CB_CS1.TabIndex = 8;
            CB_CS1.TestPlanConfigVar = "";
            CB_CS1.Text = "Chip Select 1";
            CB_CS1.UseVisualStyleBackColor = true;
            CB_CS1.CheckedChanged += new System.EventHandler(CB_CS1_CheckedChanged);
            //
            // runOptionsGroupBox
            //
            runOptionsGroupBox.Controls.Add(acquireNewDataCheckBox);
            runOptionsGroupBox.Location = new System.Drawing.Point(38, 277);
            runOptionsGroupBox.Name = "runOptionsGroupBox";
            runOptionsGroupBox.Size = new System.Drawing.Size(423, 57);
            runOptionsGroupBox.TabIndex = 8;
            runOptionsGroupBox.TabStop = false;
            runOptionsGroupBox.Text = "Data Options";
            //
            // acquireNewDataCheckBox
            //
            acquireNewDataCheckBox.AutoSize = true;
            acquireNewDataCheckBox.ConfigVar = "AcquireNewData";
            acquireNewDataCheckBox.DebugOnly = false;
            acquireNewDataCheckBox.Location = new System.Drawing.Point(8, 24);
            acquireNewDataCheckBox.Name = "acquireNewDataCheckBox";
            acquireNewDataCheckBox.RemoteDescription = null;
            acquireNewDataCheckBox.RemoteHint = null;
            acquireNewDataCheckBox.RemoteLabel = null;
            acquireNewDataCheckBox.ReportFieldName = "AcquireNewData";
            acquireNewDataCheckBox.ResetConnectionOnChange = false;
            acquireNewDataCheckBox.ShowInReport = false;
            acquireNewDataCheckBox.Size = new System.Drawing.Size(340, 17);
            acquireNewDataCheckBox.TabIndex = 0;
            acquireNewDataCheckBox.TestPlanConfigVar = "";
            acquireNewDataCheckBox.Text = "Automatically acquire new Logic Analyzer data when running tests.";
            acquireNewDataCheckBox.UseVisualStyleBackColor = true;
            acquireNewDataCheckBox.CheckedChanged += new System.EventHandler(AcquireNewDataCheckedChanged);
            //
            // SetUpControl
            //
            Controls.Add(runOptionsGroupBox);
            Controls.Add(ChipSelectGroup);
            Controls.Add(grpToolSelection);
            Controls.Add(lblUserComments);
            Controls.Add(txtUserComment);
            Name = "SetUpControl";
            Size = new System.Drawing.Size(500, 406);
            grpToolSelection.ResumeLayout(false);
            grpToolSelection.PerformLayout();
            ChipSelectGroup.ResumeLayout(false);
            ChipSelectGroup.PerformLayout();
            runOptionsGroupBox.ResumeLayout(false);
            runOptionsGroupBox.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// The controls are built before the instance is handed to the model, so they already exist
        /// by the time the model holds a reference.
        /// </summary>
        public SetUpControl()
        {
            InitializeComponent();

            MainModel.I.SetDialog(this);


        }

        /// <summary>
        /// Delegates to GetTestFilter, so the startup list and later refreshes come from the same
        /// selection rules.
        /// </summary>
        protected override TestStepLib.TestFilter mOnNeedStartupFilter()
        {
            return GetTestFilter();
        }

        /// <summary>
        /// Selects an array by DDR type first, then by licence, then by reset flag. For example,
        /// DDR3 with both licences and a reset signal gives m_DDR3TestsWithReset (27 IDs). DDR3
        /// without both licences gives the 16-ID AOnly list. The reset flag affects only DDR3 and
        /// DDR4, and LPDDR3 ignores the licence.
        /// </summary>
        TestStepLib.TestFilter GetTestFilter()
        {
            int DDR = MainModel.I.GetActivateDDR();
            Boolean bReset = MainModel.I.GetHasResetSignal();
            bool bHaveLicBoth = MainModel.I.HaveLicenseBoth();

            // GetActivateDDR returns an int, so each enum member is cast to int before comparing.
            if (DDR == (int)eDDR.kDDRLPDDR2)
            {
                if (bHaveLicBoth)
                {
                    return new TestStepLib.TestFilter(m_LPDDR2Tests, "LPDDR2 Tests");
                }
                else
                {
                    return new TestStepLib.TestFilter(m_LPDDR2TestsAOnly, "LPDDR2 Tests");
                }
            }
            else if (DDR == (int)eDDR.kDDRLPDDR3)
            {
                return new TestStepLib.TestFilter(m_LPDDR3Tests, "LPDDR3 Tests");
            }
            else if (DDR == (int)eDDR.kDDRLPDDR1)
            {
                if (bHaveLicBoth)
                {
                    return new TestStepLib.TestFilter(m_LPDDRTests, "LPDDR Tests");
                }
                else
                {
                    return new TestStepLib.TestFilter(m_LPDDRTestsAOnly, "LPDDR Tests");
                }
            }
            else if (DDR == (int)eDDR.kDDR2)
            {
                if (bHaveLicBoth)
                {
                    return new TestStepLib.TestFilter(m_DDR2Tests, "DDR2 Tests");
                }
                else
                {
                    return new TestStepLib.TestFilter(m_DDR2TestsAOnly, "DDR2 Tests");
                }
            }
            else if (DDR == (int)eDDR.kDDR1)
            {
                if (bHaveLicBoth)
                {
                    return new TestStepLib.TestFilter(m_DDR1Tests, "DDR1 Tests");
                }
                else
                {
                    return new TestStepLib.TestFilter(m_DDR1TestsAOnly, "DDR1 Tests");
                }
            }
            else if (DDR == (int)eDDR.kDDR3)
            {
                if (bHaveLicBoth)
                {
                    if (bReset)
                    {
                        return new TestStepLib.TestFilter(m_DDR3TestsWithReset, "DDR3 Tests");
                    }
                    else
                    {
                        return new TestStepLib.TestFilter(m_DDR3Tests, "DDR3 Tests");
                    }
                }
                else
                {
                    // If only AOnly license, we will not do Write leveling check on DDR3
                    return new TestStepLib.TestFilter(m_DDR3TestsAOnly, "DDR3 Tests");
                }
            }
            else
            {
                // Reached for kDDR4 and for any DDR value not matched above. The licence is not
                // consulted here, so DDR4 always gets the full list, with 3700 added when a reset
                // signal is present.
                if (bReset)
                {
                    return new TestStepLib.TestFilter(m_DDR4TestsWithReset, "DDR4 Tests");
                }
                else
                {
                    return new TestStepLib.TestFilter(m_DDR4Tests, "DDR4 Tests");
                }
            }
        }

        /// <summary>
        /// Only asks the model to re-enumerate. The combo is not changed here; its choices are
        /// rebuilt from MainModel.I.AvailableModules in UpdateFromModel.
        /// </summary>
        private void btnRefreshAvailableModules_Click(object sender, EventArgs e)
        {
            MainModel.I.SetAvailableModules();
        }

        private void cmbAvailableModules_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (mUpdatingFromModel)
            {
                // Ignore this change event if the change is coming from the model and not the GUI
                return;
            }

            // The combo's choices are copied from AvailableModules in the same order, so its
            // SelectedIndex doubles as the model's module index.
            MainModel.I.SetActivateModule(cmbAvailableModules.SelectedIndex);
        }

        /// <summary>
        /// True only while UpdateFromModel is writing to controls. The module combo handler checks
        /// it so that model-driven changes are not sent back to the model.
        /// </summary>
        bool mUpdatingFromModel = false;

        /// <summary>
        /// Copies model state into the controls. Each control is written only when it differs from
        /// the model, which keeps the handlers that fire on programmatic changes from repeating
        /// needless updates. If no module name is active, only the module list is refreshed, and
        /// DDR type, chip selects, CKEs and the acquire flag are left as they are.
        /// </summary>
        public void UpdateFromModel()
        {
            mUpdatingFromModel = true;

            // Put the available modules in the combobox and select the activated module
            cmbAvailableModules.Choices = MainModel.I.AvailableModules.ToArray();
            // Choices is set first and then LoadComboBox is called, the same pairing used below
            // for the CKE combos.
            cmbAvailableModules.LoadComboBox();
            // With no stored module name, index 0 is selected only when the list is non-empty. An
            // empty list leaves the combo without a selection.
            if (String.IsNullOrEmpty(MainModel.I.ActivateModuleName))
            {
                //The module was not stored in the UserConfig, so just select the first module
                if (MainModel.I.AvailableModules.Count > 0)
                {
                    cmbAvailableModules.SelectedIndex = 0;
                }
            }
            else
            {
                cmbAvailableModules.SelectedIndex = (MainModel.I.GetActivateModule());
                // Example: on the first call nCKECount is -1 and the model has 4 CKEs, so all
                // eight combos reload and nCKECount becomes 4. A later call with 4 skips the
                // reload. A call with 0 also skips it and keeps the old names.
                if (MainModel.I.AvailableCKEs.Count > 0 && MainModel.I.AvailableCKEs.Count != nCKECount)
                {
                    CKE_Select_CS0.Choices = MainModel.I.AvailableCKEs.ToArray();
                    CKE_Select_CS0.LoadComboBox();
                    CKE_Select_CS1.Choices = MainModel.I.AvailableCKEs.ToArray();
                    CKE_Select_CS1.LoadComboBox();
                    CKE_Select_CS2.Choices = MainModel.I.AvailableCKEs.ToArray();
                    CKE_Select_CS2.LoadComboBox();
                    CKE_Select_CS3.Choices = MainModel.I.AvailableCKEs.ToArray();
                    CKE_Select_CS3.LoadComboBox();
                    CKE_Select_CS4.Choices = MainModel.I.AvailableCKEs.ToArray();
                    CKE_Select_CS4.LoadComboBox();
                    CKE_Select_CS5.Choices = MainModel.I.AvailableCKEs.ToArray();
                    CKE_Select_CS5.LoadComboBox();
                    CKE_Select_CS6.Choices = MainModel.I.AvailableCKEs.ToArray();
                    CKE_Select_CS6.LoadComboBox();
                    CKE_Select_CS7.Choices = MainModel.I.AvailableCKEs.ToArray();
                    CKE_Select_CS7.LoadComboBox();
                    nCKECount = MainModel.I.AvailableCKEs.Count;
                }

                // Because DDRTypeSelect reacts only to SelectionChangeCommitted, this programmatic
                // change does not run DDRTypeSelect_SelectedIndexChanged or refresh the test list.
                if (MainModel.I.GetActivateDDR() != DDRTypeSelect.SelectedIndex)
                {
                    DDRTypeSelect.SelectedIndex = MainModel.I.GetActivateDDR();
                }

                // Setting Checked raises CheckedChanged, which calls SetActivateCS with the value
                // just read from the model. The comparison limits this to real differences.
                if (MainModel.I.GetActivateCS(0) != CB_CS0.Checked)
                {
                    CB_CS0.Checked = MainModel.I.GetActivateCS(0);
                }
                // The CKE combo's Enabled state follows the chip select's availability, not
                // whether it is checked. Both are updated only when availability changes.
                if (MainModel.I.GetAvailableCS(0) != CB_CS0.Enabled)
                {
                    CB_CS0.Enabled = MainModel.I.GetAvailableCS(0);
                    CKE_Select_CS0.Enabled = CB_CS0.Enabled;
                }

                if (MainModel.I.GetActivateCS(1) != CB_CS1.Checked)
                {
                    CB_CS1.Checked = MainModel.I.GetActivateCS(1);
                }
                if (MainModel.I.GetAvailableCS(1) != CB_CS1.Enabled)
                {
                    CB_CS1.Enabled = MainModel.I.GetAvailableCS(1);
                    CKE_Select_CS1.Enabled = CB_CS1.Enabled;
                }

                if (MainModel.I.GetActivateCS(2) != CB_CS2.Checked)
                {
                    CB_CS2.Checked = MainModel.I.GetActivateCS(2);
                }
                if (MainModel.I.GetAvailableCS(2) != CB_CS2.Enabled)
                {
                    CB_CS2.Enabled = MainModel.I.GetAvailableCS(2);
                    CKE_Select_CS2.Enabled = CB_CS2.Enabled;
                }

                if (MainModel.I.GetActivateCS(3) != CB_CS3.Checked)
                {
                    CB_CS3.Checked = MainModel.I.GetActivateCS(3);
                }
                if (MainModel.I.GetAvailableCS(3) != CB_CS3.Enabled)
                {
                    CB_CS3.Enabled = MainModel.I.GetAvailableCS(3);
                    CKE_Select_CS3.Enabled = CB_CS3.Enabled;
                }

                if (MainModel.I.GetActivateCS(4) != CB_CS4.Checked)
                {
                    CB_CS4.Checked = MainModel.I.GetActivateCS(4);
                }
                if (MainModel.I.GetAvailableCS(4) != CB_CS4.Enabled)
                {
                    CB_CS4.Enabled = MainModel.I.GetAvailableCS(4);
                    CKE_Select_CS4.Enabled = CB_CS4.Enabled;
                }

                if (MainModel.I.GetActivateCS(5) != CB_CS5.Checked)
                {
                    CB_CS5.Checked = MainModel.I.GetActivateCS(5);
                }
                if (MainModel.I.GetAvailableCS(5) != CB_CS5.Enabled)
                {
                    CB_CS5.Enabled = MainModel.I.GetAvailableCS(5);
                    CKE_Select_CS5.Enabled = CB_CS5.Enabled;
                }

                if (MainModel.I.GetActivateCS(6) != CB_CS6.Checked)
                {
                    CB_CS6.Checked = MainModel.I.GetActivateCS(6);
                }
                if (MainModel.I.GetAvailableCS(6) != CB_CS6.Enabled)
                {
                    CB_CS6.Enabled = MainModel.I.GetAvailableCS(6);
                    CKE_Select_CS6.Enabled = CB_CS6.Enabled;
                }

                if (MainModel.I.GetActivateCS(7) != CB_CS7.Checked)
                {
                    CB_CS7.Checked = MainModel.I.GetActivateCS(7);
                }
                if (MainModel.I.GetAvailableCS(7) != CB_CS7.Enabled)
                {
                    CB_CS7.Enabled = MainModel.I.GetAvailableCS(7);
                    CKE_Select_CS7.Enabled = CB_CS7.Enabled;
                }

                // CKE indexes are applied after any reload above, so they select within the newly
                // loaded names.
                if (MainModel.I.GetActivateCKE(0) != CKE_Select_CS0.SelectedIndex)
                {
                    CKE_Select_CS0.SelectedIndex = MainModel.I.GetActivateCKE(0);
                }
                if (MainModel.I.GetActivateCKE(1) != CKE_Select_CS1.SelectedIndex)
                {
                    CKE_Select_CS1.SelectedIndex = MainModel.I.GetActivateCKE(1);
                }
                if (MainModel.I.GetActivateCKE(2) != CKE_Select_CS2.SelectedIndex)
                {
                    CKE_Select_CS2.SelectedIndex = MainModel.I.GetActivateCKE(2);
                }
                if (MainModel.I.GetActivateCKE(3) != CKE_Select_CS3.SelectedIndex)
                {
                    CKE_Select_CS3.SelectedIndex = MainModel.I.GetActivateCKE(3);
                }
                if (MainModel.I.GetActivateCKE(4) != CKE_Select_CS4.SelectedIndex)
                {
                    CKE_Select_CS4.SelectedIndex = MainModel.I.GetActivateCKE(4);
                }
                if (MainModel.I.GetActivateCKE(5) != CKE_Select_CS5.SelectedIndex)
                {
                    CKE_Select_CS5.SelectedIndex = MainModel.I.GetActivateCKE(5);
                }
                if (MainModel.I.GetActivateCKE(6) != CKE_Select_CS6.SelectedIndex)
                {
                    CKE_Select_CS6.SelectedIndex = MainModel.I.GetActivateCKE(6);
                }
                if (MainModel.I.GetActivateCKE(7) != CKE_Select_CS7.SelectedIndex)
                {
                    CKE_Select_CS7.SelectedIndex = MainModel.I.GetActivateCKE(7);
                }

                // Setting Checked here fires AcquireNewDataCheckedChanged, which writes the same
                // value back to the model.
                if (MainModel.I.GetAcquireNewLAData() != acquireNewDataCheckBox.Checked)
                {
                    acquireNewDataCheckBox.Checked = MainModel.I.GetAcquireNewLAData();
                }
            }

            // The flag is cleared only after every control above has been written.
            mUpdatingFromModel = false;
        }

        /// <summary>
        /// Runs only when the user commits a choice. The combo index is passed as the CKE index for
        /// chip select 0, and handlers CS1 to CS7 do the same for their own index.
        /// </summary>
        private void CKE_Select_CS0_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCKE(0, CKE_Select_CS0.SelectedIndex);
        }

        private void CKE_Select_CS1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCKE(1, CKE_Select_CS1.SelectedIndex);
        }

        private void CKE_Select_CS2_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCKE(2, CKE_Select_CS2.SelectedIndex);
        }

        private void CKE_Select_CS3_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCKE(3, CKE_Select_CS3.SelectedIndex);
        }

        private void CKE_Select_CS4_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCKE(4, CKE_Select_CS4.SelectedIndex);
        }

        private void CKE_Select_CS5_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCKE(5, CKE_Select_CS5.SelectedIndex);
        }

        private void CKE_Select_CS6_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCKE(6, CKE_Select_CS6.SelectedIndex);
        }

        private void CKE_Select_CS7_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCKE(7, CKE_Select_CS7.SelectedIndex);
        }

        /// <summary>
        /// Unlike the CKE handlers, these also run when UpdateFromModel changes Checked, since
        /// CheckedChanged is not limited to user input.
        /// </summary>
        private void CB_CS0_CheckedChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCS(0, CB_CS0.Checked);
        }

        private void CB_CS1_CheckedChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCS(1, CB_CS1.Checked);
        }

        private void CB_CS2_CheckedChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCS(2, CB_CS2.Checked);
        }

        private void CB_CS3_CheckedChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCS(3, CB_CS3.Checked);
        }

        private void CB_CS4_CheckedChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCS(4, CB_CS4.Checked);
        }

        private void CB_CS5_CheckedChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCS(5, CB_CS5.Checked);
        }

        private void CB_CS6_CheckedChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCS(6, CB_CS6.Checked);
        }

        private void CB_CS7_CheckedChanged(object sender, System.EventArgs e)
        {
            MainModel.I.SetActivateCS(7, CB_CS7.Checked);
        }

        /// <summary>
        /// A false result from SetActivateDDR makes the combo fall back to index 0, the first entry
        /// in its Choices, and re-applies that index to the model. The second call's result is not
        /// checked. Example: if the model rejects index 5, the combo shows index 0 and the model is
        /// set to 0. The test list is rebuilt in both cases.
        /// </summary>
        private void DDRTypeSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!MainModel.I.SetActivateDDR(DDRTypeSelect.SelectedIndex, false))
            {
                DDRTypeSelect.SelectedIndex = 0;
                MainModel.I.SetActivateDDR(DDRTypeSelect.SelectedIndex, false);
            }

            RefreshTestList();
        }

        /// <summary>
        /// Rebuilds the filter from the model's current state and announces it through the base
        /// class's RaiseTestFilterChanged. This method is public, so it can be called from outside
        /// this control.
        /// </summary>
        public void RefreshTestList()
        {
            RaiseTestFilterChanged(GetTestFilter(), true, true);
        }

        /// <summary>
        /// Also runs when UpdateFromModel sets the checkbox, so the model receives its own value
        /// back.
        /// </summary>
        private void AcquireNewDataCheckedChanged(object sender, EventArgs e)
        {
            MainModel.I.SetAcquireNewLAData(acquireNewDataCheckBox.Checked);
        }
    }
}
