using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TestStepLib
{
    // Class to mark framework applications as ATE applications.
    //
    public class ATEApplicationAttribute : System.Attribute
    {
        public ATEApplicationAttribute() {}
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
