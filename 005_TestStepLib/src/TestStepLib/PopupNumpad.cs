using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace TestStepLib
{
	/// <summary>
	/// The on-screen numeric keypad that NumericEntry pops up at the cursor: the keys edit
	/// EntryText, OK closes the dialog when the text is a number.
	/// </summary>
	public class PopupNumpad : System.Windows.Forms.Form
	{
		private const int KEY_WIDTH = 44;
		private const int KEY_HEIGHT = 36;
		private const int GAP = 4;

		private System.ComponentModel.Container components;
		private System.Windows.Forms.TextBox txtEntry;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public PopupNumpad()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>The number as the user has typed it so far.</summary>
		public string EntryText
		{
			get { return txtEntry.Text; }
			set { txtEntry.Text = (value == null) ? string.Empty : value; }
		}

		// The size of the window border is known only once the window exists.
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.ClientSize = new Size(btnCancel.Right + GAP, btnCancel.Bottom + GAP);
		}

		// Opens at the requested location, moved as little as needed to stay within the screen,
		// with the text selected so that the first key replaces it.
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (!Visible)
			{
				return;
			}
			Rectangle screen = Screen.GetWorkingArea(Location);
			int left = Math.Max(screen.Left, Math.Min(Left, screen.Right - Width));
			int top = Math.Max(screen.Top, Math.Min(Top, screen.Bottom - Height));
			Location = new Point(left, top);

			txtEntry.Focus();
			txtEntry.SelectAll();
		}

		private void mKey_Click(object sender, System.EventArgs e)
		{
			mInsert((string)((Button)sender).Tag);
		}

		private void mInsert(string text)
		{
			txtEntry.SelectedText = text;
			txtEntry.Focus();
		}

		private void btnBack_Click(object sender, System.EventArgs e)
		{
			if (txtEntry.SelectionLength == 0 && txtEntry.SelectionStart > 0)
			{
				txtEntry.SelectionStart--;
				txtEntry.SelectionLength = 1;
			}
			mInsert(string.Empty);
		}

		private void btnClear_Click(object sender, System.EventArgs e)
		{
			txtEntry.Text = string.Empty;
			txtEntry.Focus();
		}

		// Changes the sign of the number, or of its exponent when the caret is in the exponent.
		private void btnSign_Click(object sender, System.EventArgs e)
		{
			string text = txtEntry.Text;
			int caret = txtEntry.SelectionStart;
			int exponent = text.ToUpper().IndexOf('E');
			int signAt = (exponent >= 0 && caret > exponent) ? exponent + 1 : 0;

			if (signAt < text.Length && (text[signAt] == '-' || text[signAt] == '+'))
			{
				text = text.Remove(signAt, 1);
				caret--;
			}
			else
			{
				text = text.Insert(signAt, "-");
				caret++;
			}
			txtEntry.Text = text;
			txtEntry.SelectionStart = Math.Max(0, Math.Min(caret, text.Length));
			txtEntry.Focus();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			double number;
			if (double.TryParse(txtEntry.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
			{
				DialogResult = DialogResult.OK;
			}
			else
			{
				RalroTra.Utils.Beep(500, 200);
				txtEntry.Focus();
				txtEntry.SelectAll();
			}
		}

		private System.Windows.Forms.Button mMakeKey(string text, int column, int row, EventHandler click)
		{
			System.Windows.Forms.Button key = new System.Windows.Forms.Button();
			key.Text = text;
			key.Tag = text;
			key.TabStop = false;
			key.Font = new Font(this.Font.FontFamily, 11F, FontStyle.Bold);
			key.Size = new Size(KEY_WIDTH, KEY_HEIGHT);
			key.Location = new Point(GAP + column * (KEY_WIDTH + GAP), txtEntry.Bottom + GAP + row * (KEY_HEIGHT + GAP));
			key.Click += click;
			this.Controls.Add(key);
			return key;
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			string point = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			int width = 4 * KEY_WIDTH + 5 * GAP;
			this.SuspendLayout();
			//
			// txtEntry
			//
			this.txtEntry = new System.Windows.Forms.TextBox();
			this.txtEntry.Font = new Font(this.Font.FontFamily, 12F);
			this.txtEntry.Location = new Point(GAP, GAP);
			this.txtEntry.Name = "txtEntry";
			this.txtEntry.Size = new Size(width - 2 * GAP, 26);
			this.txtEntry.TabIndex = 0;
			this.txtEntry.TextAlign = HorizontalAlignment.Right;
			this.Controls.Add(this.txtEntry);
			//
			// keys
			//
			EventHandler key = new EventHandler(mKey_Click);
			mMakeKey("7", 0, 0, key);
			mMakeKey("8", 1, 0, key);
			mMakeKey("9", 2, 0, key);
			mMakeKey("<-", 3, 0, new EventHandler(btnBack_Click));
			mMakeKey("4", 0, 1, key);
			mMakeKey("5", 1, 1, key);
			mMakeKey("6", 2, 1, key);
			mMakeKey("C", 3, 1, new EventHandler(btnClear_Click));
			mMakeKey("1", 0, 2, key);
			mMakeKey("2", 1, 2, key);
			mMakeKey("3", 2, 2, key);
			mMakeKey("E", 3, 2, key);
			mMakeKey("0", 0, 3, key);
			mMakeKey(point, 1, 3, key);
			mMakeKey("+/-", 2, 3, new EventHandler(btnSign_Click));
			//
			// btnOK
			//
			this.btnOK = mMakeKey("OK", 0, 4, new EventHandler(btnOK_Click));
			this.btnOK.Name = "btnOK";
			this.btnOK.Width = 2 * KEY_WIDTH + GAP;
			//
			// btnCancel
			//
			this.btnCancel = mMakeKey("Cancel", 2, 4, null);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Width = 2 * KEY_WIDTH + GAP;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			//
			// PopupNumpad
			//
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.ClientSize = new Size(width, this.btnCancel.Bottom + GAP);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PopupNumpad";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "Enter a number";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
