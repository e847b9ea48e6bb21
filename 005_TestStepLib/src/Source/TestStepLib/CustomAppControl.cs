using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TestStepLib
{
    // Class to mark framework applications as ATE applications.
    //
    public class ATEApplicationAttribute : System.Attribute
    {
        private string mApplicationName;
        private string mTabName;

        public ATEApplicationAttribute() {}

        /// <param name="applicationName">The application's name.</param>
        /// <param name="tabName">The caption of the application's set-up tab.</param>
        public ATEApplicationAttribute(string applicationName, string tabName)
        {
            mApplicationName = applicationName;
            mTabName = tabName;
        }

        public string ApplicationName
        {
            get { return mApplicationName; }
        }

        public string TabName
        {
            get { return mTabName; }
        }

        /// <summary>The program identifier of the application's set-up class.</summary>
        public string ApplicationProgId { get; set; }

        /// <summary>What the application tests.</summary>
        public string Description { get; set; }
    }

    /// <summary>
	/// Summary description for CustomAppControl.
	/// </summary>
	public class CustomAppControl : System.Windows.Forms.UserControl
	{
        private System.ComponentModel.Container components;
        protected Evaluator           mEvaluator;
        protected UserConfigs         mUserConfigs;
        protected TestList            mTestList;
        protected ComplianceReporter  mComplianceReporter;

        public CustomAppControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        virtual protected void Initialize()
        {
        }

        public void SetObjects(Evaluator e,UserConfigs uc,TestList tl,ComplianceReporter cr)
        {
            mEvaluator          = e;
            mUserConfigs        = uc;
            mTestList           = tl;
            mComplianceReporter = cr;

            Initialize();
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
				
		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
		}
		#endregion
    }
}
