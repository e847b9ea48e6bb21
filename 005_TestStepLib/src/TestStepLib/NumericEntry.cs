using System;
using System.IO;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;


namespace TestStepLib
{
	/// <summary>
	/// Summary description for NumericEntry.
	/// Modified for 3.20: replaced numpad with a popup numpad so that
	/// user will still be caped on main screen when entering channel settings.
	/// </summary>
    public class NumericEntry : System.Windows.Forms.TextBox
	{
		private System.ComponentModel.Container components;
		private PopupNumpad mNumpadDlg;
		private static Cursor sKeypadCursor;
		private double mNumber;
		private ToolTip mToolTip = new ToolTip();
		public NumericEntry()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			


			// Add any constructor code after InitializeComponent call
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(NumericEntry_MouseDown);
			this.Validating += new System.ComponentModel.CancelEventHandler(NumericEntry_Validating);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(NumericEntry_KeyPress);
			if(sKeypadCursor == null)
			{
			    Assembly myAssembly = Assembly.GetExecutingAssembly();
				Stream keyCursor = myAssembly.GetManifestResourceStream("TestStepLib.Objects.Keypad.cur");
				sKeypadCursor = new Cursor(keyCursor);
			}
			this.Cursor = sKeypadCursor;
		}
        protected void NumericEntry_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            e.Handled = true;
        }
        protected void NumericEntry_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                mNumber = double.Parse(this.Text);
                mToolTip.Active = false;
            }
            catch (Exception )
            {
                e.Cancel = true;
                this.SelectAll();
                mToolTip.SetToolTip(this, "Error: Invalid Numeric Expression (" + this.Text + ").\nTry Again.");
                mToolTip.ReshowDelay = 0;
                mToolTip.ShowAlways = true;
                mToolTip.InitialDelay = 0;
                mToolTip.Active = true;

                // Put the cursor on the control upon which the validation error occurred.
                Point p = new Point();
                Rectangle r = this.Bounds;
                p = new Point((r.Left + this.Bounds.Right) / 2, (this.Bounds.Top + this.Bounds.Bottom) / 2 - 75);
                Cursor.Position = this.PointToScreen(p);

                // Audible feedback...
                RalroTra.Utils.Beep(500, 500);
                e.Cancel = true;
            }
        }
        protected void NumericEntry_Leave(object sender, System.EventArgs e)
        {
            try
            {
                mNumber = double.Parse(this.Text);
                mToolTip.Active = false;
            }
            catch (Exception )
            {
                this.SelectAll();
                this.Focus();
            }
        }
		protected void NumericEntry_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(mNumpadDlg == null)
			{
				mNumpadDlg = new PopupNumpad();
			}
			mNumpadDlg.EntryText = this.Text;
			mNumpadDlg.Location = Cursor.Position; //so that it stays within the screen
			if(DialogResult.OK == mNumpadDlg.ShowDialog(this))
			{
				this.Text = mNumpadDlg.EntryText;
			}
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
		}
		#endregion
	}
}
