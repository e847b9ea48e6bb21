/*
 * Fades a Windows Forms form toward a user-chosen opacity while the mouse is outside it, and
 * restores full opacity when the mouse comes back. It also adds a "Fade To" submenu to a supplied
 * context menu for choosing that opacity. The constructor wires the form's events. Load reads the
 * chosen opacity from a per-user registry key and Closing writes it back. Mouse movement, leaving
 * and deactivation start a 50 ms timer whose ticks check the cursor: outside the form they count
 * down a delay and then step the opacity down, inside they reset to opaque. SuspendFade and
 * ResumeFade force full opacity and later restore the previous target.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RalroTra
{
	#region Window Faders - use these for explorer-type dialogs
	/// <summary>
	/// Makes a form opaque or transparent based on mouse position
	/// 
	/// Design time usage:
	/// 
	/// In the form's constructor, add:
	/// 
	/// 		mWindowFader = new WindowFader(this, theContextMenu);
	/// 
	/// Where mWindowFader is a class data member referencing the
	/// WindowFader object.
	/// </summary>
	public class WindowFader
	{
		// Opacity of the form when it is inactive
		double mTransOpacity = 1.00;

		/// Number of steps between opaque and transparent
		const int mTransSteps = 20;

		/// Number of timer steps before fading transparent
		const int mStepsBeforeFade = 30;
		
		/// <summary>
		/// Ticks left before fading begins; GoOpaque resets it, so at 50 ms per tick the form waits
		/// about 1.5 s (30 ticks) after the cursor leaves.
		/// </summary>
		int mStepsToFade = mStepsBeforeFade;

		// The form we're FX-ing
		Form mForm;

		// Timer used to drive animated opacity changes
		System.Windows.Forms.Timer mTimer;

		// If true, currently fading
		bool mFading;

		/// <summary>
		/// Menu supplied by the caller; the "Fade To" submenu is appended to it rather than
		/// replacing its items.
		/// </summary>
		ContextMenu mContextMenu;
		private System.Windows.Forms.MenuItem mnuDontFade;
		private System.Windows.Forms.MenuItem mnuOpacity90;
		private System.Windows.Forms.MenuItem mnuOpacity80;
		private System.Windows.Forms.MenuItem mnuOpacity70;
		private System.Windows.Forms.MenuItem mnuOpacity60;
		private System.Windows.Forms.MenuItem mnuOpacity50;
		private System.Windows.Forms.MenuItem mnuOpacity40;
		private System.Windows.Forms.MenuItem mnuOpacity30;
		private System.Windows.Forms.MenuItem mnuOpacity20;
		private System.Windows.Forms.MenuItem mnuOpacity10;
		private System.Windows.Forms.MenuItem mnuOpacity;

		/// <summary>
		/// Name of the assembly that built this fader; it becomes part of the registry key path.
		/// </summary>
		string mAssembly = "Default";
		/// <summary>
		/// Target that ResumeFade restores after SuspendFade has forced the target to 1.00.
		/// </summary>
		double mResumeTransOpacity = 1.00;

		public WindowFader(Form theForm, ContextMenu theMenu)
		{
			mForm = theForm;
			// Called from the constructor, so GetCallingAssembly names the assembly that created
			// the fader, giving each application its own key.
			mAssembly = Assembly.GetCallingAssembly().GetName().Name;
			mContextMenu = theMenu;	
			mInitComponents();
		}

		private void SaveSettings()
		{
			// Expects the key that LoadSettings creates at Load; the double is read back through
			// ToString and double.Parse.
			RegistryKey settings = Registry.CurrentUser.OpenSubKey(GetKeyName(), true);
			// Save the settings.
			settings.SetValue("TransOpacity", mTransOpacity);
			Console.WriteLine("Saving Opacity {0}\n", mTransOpacity);
		}

		private void LoadSettings()
		{
			Console.WriteLine("Incoming Opacity {0}\n", mTransOpacity);
			
			// Any exception, such as an unparseable value, is only logged and leaves mTransOpacity
			// unchanged (1.00 unless set earlier), which means no fading.
			try 
			{
				// attempt to get the registry transparency setting, if one exists.
				RegistryKey settings = Registry.CurrentUser.OpenSubKey(GetKeyName());
				if (settings == null)
				{
					settings = Registry.CurrentUser.CreateSubKey(GetKeyName());
				}

				// With no stored value a form defaults to fading to half opacity.
				if (settings.GetValue("TransOpacity") != null)
				{
					mTransOpacity = double.Parse(settings.GetValue("TransOpacity").ToString());
					Console.WriteLine("GetValue Opacity {0}\n", mTransOpacity);
				}
				else
				{
					// Transparency defaults to 0.5
					mTransOpacity = 0.5;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}

			if (mTransOpacity < 1.00) mFading = true;

			Console.WriteLine("Opacity {0}\n", mTransOpacity);
			// Keeps ResumeFade consistent with the loaded value.
			mResumeTransOpacity = mTransOpacity;
			// A value that is not exactly one of the menu's tenths leaves no item checked.
			UpdateChecks();

		}

		private void mInitComponents()
		{
			mTimer = new System.Windows.Forms.Timer();
			mTimer.Tick += new System.EventHandler(TimerEventProcessor);
			// Each tick handler stops the timer first and restarts it only when more work is
			// needed, so every tick acts as a one-shot.
			mTimer.Interval = 50;
			mTimer.Stop();
			// The form's own MouseEnter and MouseLeave do not cover the area of its children, so
			// each directly added child control is hooked too; controls nested deeper are not.
			mForm.ControlAdded += new ControlEventHandler(mForm_ControlAdded);
			this.mnuOpacity = new System.Windows.Forms.MenuItem();
			this.mnuDontFade = new System.Windows.Forms.MenuItem();
			this.mnuOpacity90 = new System.Windows.Forms.MenuItem();
			this.mnuOpacity80 = new System.Windows.Forms.MenuItem();
			this.mnuOpacity70 = new System.Windows.Forms.MenuItem();
			this.mnuOpacity60 = new System.Windows.Forms.MenuItem();
			this.mnuOpacity50 = new System.Windows.Forms.MenuItem();
			this.mnuOpacity40 = new System.Windows.Forms.MenuItem();
			this.mnuOpacity30 = new System.Windows.Forms.MenuItem();
			this.mnuOpacity20 = new System.Windows.Forms.MenuItem();
			this.mnuOpacity10 = new System.Windows.Forms.MenuItem();
			// 
			// mContextMenu
			// 
			this.mContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.mnuOpacity});
			this.mnuOpacity.Index = 2;
			this.mnuOpacity.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.mnuDontFade,
																					   this.mnuOpacity90,
																					   this.mnuOpacity80,
																					   this.mnuOpacity70,
																					   this.mnuOpacity60,
																					   this.mnuOpacity50,
																					   this.mnuOpacity40,
																					   this.mnuOpacity30,
																					   this.mnuOpacity20,
																					   this.mnuOpacity10});
			this.mnuOpacity.Text = "Fade To";
			// 
			// mnuDontFade
			// 
			this.mnuDontFade.Checked = true;
			this.mnuDontFade.Index = 0;
			this.mnuDontFade.Text = "Don't Fade";
			this.mnuDontFade.Click += new System.EventHandler(this.mnuDontFade_Click);
			// 
			// mnuOpacity90
			// 
			this.mnuOpacity90.Index = 1;
			// menuItemPercentage_Click parses this text as a percentage, so "90" becomes 0.9; the
			// text must stay numeric.
			this.mnuOpacity90.Text = "90";
			this.mnuOpacity90.Click += new System.EventHandler(this.menuItemPercentage_Click);
			// 
			// mnuOpacity80
			// 
			this.mnuOpacity80.Index = 2;
			this.mnuOpacity80.Text = "80";
			this.mnuOpacity80.Click += new System.EventHandler(this.menuItemPercentage_Click);
			// 
			// mnuOpacity70
			// 
			this.mnuOpacity70.Index = 3;
			this.mnuOpacity70.Text = "70";
			this.mnuOpacity70.Click += new System.EventHandler(this.menuItemPercentage_Click);
			// 
			// mnuOpacity60
			// 
			this.mnuOpacity60.Index = 4;
			this.mnuOpacity60.Text = "60";
			this.mnuOpacity60.Click += new System.EventHandler(this.menuItemPercentage_Click);
			// 
			// mnuOpacity50
			// 
			this.mnuOpacity50.Index = 5;
			this.mnuOpacity50.Text = "50";
			this.mnuOpacity50.Click += new System.EventHandler(this.menuItemPercentage_Click);
			// 
			// mnuOpacity40
			// 
			this.mnuOpacity40.Index = 6;
			this.mnuOpacity40.Text = "40";
			this.mnuOpacity40.Click += new System.EventHandler(this.menuItemPercentage_Click);
			// 
			// mnuOpacity30
			// 
			this.mnuOpacity30.Index = 7;
			this.mnuOpacity30.Text = "30";
			this.mnuOpacity30.Click += new System.EventHandler(this.menuItemPercentage_Click);
			// 
			// mnuOpacity20
			// 
			this.mnuOpacity20.Index = 8;
			this.mnuOpacity20.Text = "20";
			this.mnuOpacity20.Click += new System.EventHandler(this.menuItemPercentage_Click);
			// 
			// mnuOpacity10
			// 
			this.mnuOpacity10.Index = 9;
			this.mnuOpacity10.Text = "10";
			this.mnuOpacity10.Click += new System.EventHandler(this.menuItemPercentage_Click);
			mForm.MouseUp += new MouseEventHandler(mForm_MouseUp);
			// Activation only makes the form opaque when the cursor is actually over it.
			mForm.Activated += new EventHandler(mForm_GoOpaque);

			// Every mouse move over the form restarts the timer and its delay.
			mForm.MouseMove += new System.Windows.Forms.MouseEventHandler(mForm_GoTranslucentMouse);
			
			//Child controls subscribe to their events as they 
			//are added to the parent form.
			mForm.MouseEnter += new EventHandler(mForm_GoOpaque);
			mForm.MouseLeave += new EventHandler(mForm_GoTranslucent);
			mForm.Deactivate += new EventHandler(mForm_GoTranslucent);
			mForm.Load += new EventHandler(mForm_Loading);
			mForm.Closing += new CancelEventHandler(mForm_Closing);
		}
		private void mForm_Closing(object sender, CancelEventArgs e)
		{
			SaveSettings();
		}
		private void mForm_Loading(object sender, EventArgs e)
		{
			LoadSettings();
		}


		#region Functions to handle new parented controls
		private void mForm_ControlAdded(object sender, ControlEventArgs e)
		{
			e.Control.MouseLeave += new System.EventHandler(mForm_GoTranslucent);
			e.Control.MouseEnter += new System.EventHandler(mForm_GoOpaque);
			e.Control.MouseUp += new MouseEventHandler(mForm_MouseUp);
			mForm.MenuStart += new EventHandler(mForm_MenuStart);
		}
		#endregion
		private void mForm_GoOpaque(object sender, EventArgs e)
		{
			// Enter and activation events are ignored unless the cursor lies within the form's
			// screen bounds.
			if (MouseInForm() == true)
			{
				GoOpaque();
			}
		}



		private void GoTranslucent()
		{
			// Jumps straight to the target without stepping.
			mForm.Opacity = mTransOpacity;
			mForm.Update();		
		}

		private void GoOpaque()
		{
			mFading = false;
			// Resetting the countdown makes the next fade wait the full delay again.
			mStepsToFade = mStepsBeforeFade;
			mForm.Opacity = 1.00;
			mForm.Update();
		}

		private bool MouseInForm()
		{
			// For a top-level form, Location and Size give its screen rectangle, which matches the
			// screen coordinates of Cursor.Position.
			Rectangle myRect = new Rectangle(mForm.Location, mForm.Size);
			return myRect.Contains(Cursor.Position);
		}

		private void StartTranslucentTimer()
		{
			// A target of 1.00, set by "Don't Fade" or SuspendFade, means nothing to animate.
			if (mTransOpacity >= 1.00) return; // no need to start timer
			// Stopping before starting restarts the interval rather than keeping the current one.
			mTimer.Stop();
			mTimer.Enabled = true;
			mTimer.Start();
		}


		private void mForm_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				mContextMenu.Show(mForm, new Point(e.X, e.Y));
			}
		}

		private void mForm_MenuStart(object sender, EventArgs e)
		{
		}

		private void mForm_GoTranslucentMouse(object sender, MouseEventArgs e)
		{
			StartTranslucentTimer();
		}
		
		private void mForm_GoTranslucentNow(object sender, EventArgs e)
		{
			GoTranslucent();
		}
		
		private void mForm_GoTranslucent(object sender, EventArgs e)
		{
			StartTranslucentTimer();
		}

		private string GetKeyName()
		{
			// Key under HKEY_CURRENT_USER, one per assembly and form Name; forms with the same
			// Name in one assembly share a setting.
			return ("SOFTWARE\\Agilent\\Velmevio Apps\\Transparency\\" + mAssembly + "\\" + mForm.Name);
		}

		private void FadeToTransparent()
		{
			if (mTransOpacity >= 1.00)
				return;

			// Once the opacity reaches or passes the target, it is snapped to exactly the target
			// and the timer is shut off, ending the animation.
			if (mForm.Opacity <= mTransOpacity)
			{
				GoTranslucent();
				mTimer.Enabled = false;
				return;
			}
			
			// During the delay the timer is simply restarted until the countdown reaches zero.
			if (mStepsToFade > 0)
			{
				mStepsToFade--;
				mTimer.Start();
			}
			else
			{
				if (mFading)
				{
					// Equal steps from 1.0 to the target: with a target of 0.5, each tick removes
					// (1 - 0.5) / 20 = 0.025, so the fade takes about 20 ticks, or 1 s.
					mForm.Opacity -= (1 - mTransOpacity) / mTransSteps;

					mForm.Update();
					mTimer.Start();
				}
			}
		}

		private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
		{
			// One-shot tick; each branch decides whether to restart the timer.
			mTimer.Stop();
			if (mTransOpacity >= 1.00)
				return;
			if (!MouseInForm())
			{
				mFading = true;
				FadeToTransparent();
			}
			else
			{
				mFading = false;
				GoOpaque();
				// The timer keeps polling while the cursor is inside, so the fade still starts
				// after the cursor leaves, even without a MouseLeave event.
				mTimer.Start();
			}
		}

		public void SuspendFade()
		{
			// Saves the current target so ResumeFade can restore it.
			mResumeTransOpacity = mTransOpacity;
			mTransOpacity = 1.00;
			GoOpaque();
		}
		
		public void ResumeFade()
		{
			Console.WriteLine("Resuming Fade to " + mResumeTransOpacity);
			mTransOpacity = mResumeTransOpacity;
			// Fading resumes through the timer, so it begins only after the normal delay and only
			// if the cursor is outside.
			StartTranslucentTimer();
		}
		#region Menu Event Handlers
		void UncheckOpacities()
		{
			mnuDontFade.Checked = false;
			// Clears every opacity item so that at most one is checked afterwards.
			mnuOpacity90.Checked = mnuOpacity80.Checked = mnuOpacity70.Checked = mnuOpacity60.Checked = mnuOpacity50.Checked = mnuOpacity40.Checked = mnuOpacity30.Checked = mnuOpacity20.Checked = mnuOpacity10.Checked = false;
		}

		private void mnuDontFade_Click(object sender, EventArgs e)
		{
			// Setting 1.00 makes StartTranslucentTimer and the tick handler return at once, so the
			// form stays opaque.
			this.mTransOpacity = 1.00;
			UncheckOpacities();
			mnuDontFade.Checked = true;
			GoOpaque();
		}
		void UpdateChecks()
		{
			UncheckOpacities();
			// Exact comparison works for values from the menu, because n / 100.0 and the literal
			// are both the nearest double to the same tenth, for example 70 / 100.0 == .7.
			if (mTransOpacity == .1)
				mnuOpacity10.Checked = true;
			if (mTransOpacity == .2)
				mnuOpacity20.Checked = true;
			if (mTransOpacity == .3)
				mnuOpacity30.Checked = true;
			if (mTransOpacity == .4)
				mnuOpacity40.Checked = true;
			if (mTransOpacity == .5)
				mnuOpacity50.Checked = true;
			if (mTransOpacity == .6)
				mnuOpacity60.Checked = true;
			if (mTransOpacity == .7)
				mnuOpacity70.Checked = true;
			if (mTransOpacity == .8)
				mnuOpacity80.Checked = true;
			if (mTransOpacity == .9)
				mnuOpacity90.Checked = true;
			if (mTransOpacity == 1.00)
				mnuDontFade.Checked = true;
		}
		private void menuItemPercentage_Click(object sender, EventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			// For example, the "30" item gives 30 / 100.0 = 0.3. The new target is not applied to
			// the form here; it takes effect on the next timer-driven fade.
			mTransOpacity = Double.Parse(menuItem.Text) / 100.0;
			// Also updated so that a later ResumeFade keeps the user's new choice.
			mResumeTransOpacity = mTransOpacity;
			Console.WriteLine("Opacity set to " + mTransOpacity);
			// uncheck all options
			UpdateChecks();
			// check this one
			menuItem.Checked = true;
		}
		#endregion
		
	}
	#endregion

}
