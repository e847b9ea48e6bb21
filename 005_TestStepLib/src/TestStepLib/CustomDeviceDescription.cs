/*
 * Base control for an application's device-under-test panel. It finds the descendant controls that
 * implement IPersistableControl and loads, saves, clears or wires them as a group, and it collects
 * report header items from controls implementing IProvideReportHeaderItem. At run time Load
 * restores the controls from configuration, then asks the subclass for a startup TestFilter
 * through mOnNeedStartupFilter and announces it through TestFilterChanged. Losing focus saves all
 * settings. In the designer, Load clears values and the size handlers hold the width at 500 pixels
 * or less, while the test-plan properties turn persistent check boxes that name a
 * TestPlanConfigVar into PermutationTerm lists.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using TestStepLib.Objects;
using TestStepLib.TestPlan;

namespace TestStepLib
{
    // A mechanism for describing the device under test.
	// Copy the CustomDeviceDescriptionSkeleton files into your own desired application and
	// rename them to begin with your application name.
	//
    //
	/// <summary>
	/// Summary description for CustomDeviceDescription.
	/// </summary>
	public class CustomDeviceDescription : CustomAppControl
    {
        private System.ComponentModel.Container components;

        public CustomDeviceDescription()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Depth-first search that stops at the first persistable control on each branch: that
        /// control is added and its children are not visited. Returns true when the subtree held at
        /// least one such control.
        /// </summary>
        bool mRecursiveGetPersistableControlList(Control ParentCtl, ArrayList Persistable)
        {
            bool retVal = false;

            // Checks the type's full interface list, so an interface implemented by a base class
            // also counts.
            Type[] objType = ParentCtl.GetType().GetInterfaces();
            if (objType != null)
            {

                foreach (Type iType in objType)
                {
                    if (iType.Equals(typeof(IPersistableControl)))
                    {
                        retVal = true;
                        break;
                    }
                }

                if (retVal == true) Persistable.Add(ParentCtl);
            }

            if ((retVal == false) && (ParentCtl.Controls != null))
            {

                foreach (Control c in ParentCtl.Controls)
                {
                    bool b = mRecursiveGetPersistableControlList(c, Persistable);
                    // Stays true once any child has reported a find.
                    retVal = retVal ? true : b;
                }

            }
            return retVal;
        }

        //***************************************//
        // ---- PERSISTENT CONFIG DV CODE ---- //
        //***************************************//
        //If your device description contains no persistent controls
        //(those that store values in the Persistent ConfigurationSystem)
        //These two functions and the internal mRecursiveGetPersistableControlList
        //than can be removed from your implementation.
        public virtual ArrayList GetPersistableControlList()
        {
            // Built from scratch on each call, so controls added or removed at run time are
            // reflected; the search starts at the direct children, not at this control.
            ArrayList Persistable = new ArrayList();
            bool bRetVal = false;

            //** for MP recursive changes **\\
            foreach (Control c in this.Controls)
            {
                Boolean b = mRecursiveGetPersistableControlList(c, Persistable);
                bRetVal |= b;
            }

            return Persistable;
        }

        //Called from within OnLoad so we assume we are 
        //loading, which would be the RestoreSettingsAfterHardwareChanged
        //behavior.  If you call RefreshControlsFromSettings from a point
        //in your program other than loading you must call the overload with
        //a value of false
        public virtual void RefreshControlsFromSettings()
        {
            RefreshControlsFromSettings(false);
        }

        public virtual void RefreshControlsFromSettings(bool initializing)
        {
            // Each control reads its stored value before the filter is requested.
            ArrayList Persistable = GetPersistableControlList();
            foreach (Control c in Persistable)
            {
                ((IPersistableControl)c).SyncWithPersistedValue(initializing);
            }

            //Test Filter
            TestFilter tf = mOnNeedStartupFilter();

            // A null filter is still raised, but with ApplyFilter false.
            bool applyFilter = (tf != null);
            RaiseTestFilterChanged(tf, applyFilter);
        }

        protected virtual void ProjectLoaded()
        {
            
        }
        private bool mLoadingProject;

        public bool LoadingProject
        {
            get { return mLoadingProject; }
            set 
            {
                // ProjectLoaded runs only on a change from true to false; any other assignment
                // just stores the value.
                bool oldValue = mLoadingProject;
                mLoadingProject = value;
                if (oldValue && !mLoadingProject)
                    ProjectLoaded();

            }
        }

        public virtual void ClearAllValues()
        {
            // Each persistable control resets to its own default; PersistentTextbox also writes
            // that default back to configuration.
            ArrayList Persistable = GetPersistableControlList();
            foreach(Control c in Persistable)
            {
                ((IPersistableControl)c).ClearSetting();
            }
        }


        //****************************//
        // ---- OnLostFocus CODE ---- //
        //****************************//
        //If our CustomDeviceDescription loses focus
        //we should save the settings
        protected override void OnLostFocus(EventArgs e)
        {
            // Base handling runs first, then every persistable control is written to
            // configuration.
            base.OnLostFocus(e);
            SaveAllSettings();
        }

        
        //************************************//
        // ---- REPORT HEADER CODE ---- //
        //************************************//
        //If you have no Report header options
        //these two functions than can be removed
        //from your implementation.
        public virtual ReportHeader.ReportHeaderGroup[] GetReportHeaderGroups()
        {
            // Returns null in the designer, so callers must accept null here.
            if (this.DesignMode) return null;

            ArrayList retVal = new ArrayList();
            // At run time there is always exactly one group, named Device Description, holding
            // this panel's items.
            ReportHeader.ReportHeaderGroup rhg = new ReportHeader.ReportHeaderGroup();
                rhg.GroupName = "Device Description";

                ArrayList headerItems = new ArrayList();

                bool bRetVal = false;
                foreach (Control c in this.Controls)
                {
                    // Like the persistable search, this stops descending at each header provider
                    // on a branch.
                    Boolean b = RecursiveHandleControls(headerItems, c);
                    bRetVal = bRetVal ? true : b;
                }

                rhg.ReportHeaderItems = headerItems;

                retVal.Add(rhg);

            return (ReportHeader.ReportHeaderGroup[])retVal.ToArray(typeof(ReportHeader.ReportHeaderGroup));
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }

        public bool RecursiveHandleControls(ArrayList HeaderItems, Control c)
        {
            bool retVal = false;

            Type[] objType = c.GetType().GetInterfaces();
            if (objType != null)
            {

                foreach (Type iType in objType)
                {
                    if (iType.Equals(typeof(IProvideReportHeaderItem)))
                    {
                        retVal = true;
                        break;
                    }
                }

                // The returned item is added as is, including null; PersistentTextbox returns null
                // when its text is empty or it has no ReportHeaderName.
                if (retVal == true) HeaderItems.Add(((IProvideReportHeaderItem)c).GetHeaderItem());
            }

            if ((retVal == false) && (c.Controls != null))
            {
                foreach (Control child in c.Controls)
                {
                    bool b = RecursiveHandleControls(HeaderItems, child);
                    retVal = retVal ? true : b;
                }
            }
            return retVal;
        }

        //*********************************//
        // ---- GENERAL BEHAVIOR CODE ---- //
        //*********************************//
        public void SaveAllSettings()
        {
            //Save all the controls which persist their state.
            ArrayList Persistable = GetPersistableControlList();
            // All controls save first, then the subclass hook mSaveAllSettings runs.
            foreach (Control c in Persistable)
            {
                ((IPersistableControl)c).PersistSetting();
            }

            //implement any application specific settings saves
            mSaveAllSettings();
        }

        /// <summary>
        /// Empty by default; override it to save settings that are not held in persistable
        /// controls.
        /// </summary>
        protected virtual void mSaveAllSettings() { }

        public void RegisterResetConnectionHandler(EventHandler eventHandler)
        {
            // Subscribes only the controls present now, and calling this twice adds the handler
            // twice, so each reset would invoke it twice.
            ArrayList Persistable = GetPersistableControlList();
            foreach (Control c in Persistable)
            {
                ((IPersistableControl)c).ResetConnection += eventHandler;
            }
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
            this.Name = "CustomDeviceDescription";
            this.Resize += new System.EventHandler(this.CustomDeviceDescription_Resize);
            this.Load += new System.EventHandler(this.CustomDeviceDescription_Load);
            this.SizeChanged += new System.EventHandler(this.CustomDeviceDescription_SizeChanged);
            this.Leave += new System.EventHandler(this.CustomDeviceDescription_Leave);
		}
		#endregion
                
        //*********************************//
        // ---- DESIGN TIME BEHAVIOR ---- //
        //*********************************//
        private int nErrors;
        /// <summary>
        /// Keeps nErrors between 0 and 4 when ErrorEnd is indexed, within its five entries.
        /// </summary>
        private const int MAX_ERRORS = 5;
        private string[] ErrorEnd = new string[]{
													"Don't Try That Again!",
													"I SAID, Don't Try that again!",
													"Now your really pissing me off!",
													"I'm really going to hurt you next time!",
													"OK, YOU ASKED FOR IT!" };


        //Don't mess with Startup or any drawing fot this control...
        //
        //This control is smaller than we expected.
        private void SlamWidth()
        {
            // Acts only in the designer and only when the width exceeds 500. Each message advances
            // the counter through ErrorEnd, and the fifth resets it to 0 and overlays a label. The
            // width is then set to 500, which raises Resize and SizeChanged again, but the next
            // call sees 500 and does nothing.
            Size sz = this.Size;
            if (sz.Width > 500  && DesignMode)
            {
                RalroTra.UserMsg.Tell("All CustomDeviceDescriptions must have width of <=500pixels.  See Pat Example if you need something different.  Yours is " + this.Size.Width + "\n" + ErrorEnd[nErrors], "See Pat", RalroTra.UserMsg.EMsgType.Error);

                nErrors++;
                if (nErrors >= MAX_ERRORS)
                {
                    nErrors = 0;
                    Label lab = new Label();
                    lab.Text = "Don't Do That";
                    lab.BackColor = Color.Black;
                    lab.ForeColor = Color.Violet;
                    lab.AutoSize = false;
                    lab.Width = 500;
                    lab.Font = new Font("Arial", 42);
                    this.Controls.Add(lab);
                    lab.BringToFront();
                }

                this.Size = new Size(500, this.Size.Height);
            }
        }


        private void CustomDeviceDescription_Load(object sender, System.EventArgs e)
        {
            // In the designer, values are cleared, the width is enforced and no configuration is
            // read; otherwise the controls are synced with initializing set to true.
            if (DesignMode)
            {
                ClearAllValues();
                SlamWidth();
                return;
            }

            //If we are loading we will enforce the hardware restrictions
            RefreshControlsFromSettings(true);
        }

        private void CustomDeviceDescription_Resize(object sender, System.EventArgs e)
        {
            SlamWidth();
        }

        private void CustomDeviceDescription_SizeChanged(object sender, System.EventArgs e)
        {
            SlamWidth();
        }
        //*********************************//
        // ---- END DESIGN TIME BEHAVIOR ---- //
        //*********************************//

        public delegate void TestFilterEventHandler(object sender, TestFilterEventArgs e);
        /// <summary>
        /// Carries one filter change; the same instance goes to every subscribed handler, so the
        /// raiser returns whatever value of Cancel the handlers leave last.
        /// </summary>
        public class TestFilterEventArgs
        {
            public TestFilter Filter;
            public bool Cancel;
            public bool RequireReset;

            public TestFilterEventArgs(TestFilter filter, bool applyFilter)
                :this(filter, applyFilter, false)
            {

            }
            /// <summary>
            /// Initialized to true, but both constructors assign it from their argument.
            /// </summary>
            public bool ApplyFilter = true;

            public TestFilterEventArgs(TestFilter filter, bool applyFilter, bool requireReset)
            {
                this.Filter = filter;
                this.ApplyFilter = applyFilter;
                this.RequireReset = requireReset;
            }
        }
        public event TestFilterEventHandler TestFilterChanged;

        protected  bool RaiseTestFilterChanged(TestFilter filter)
        {
            return RaiseTestFilterChanged(filter, true, false);
        }

        protected virtual TestFilter mOnNeedStartupFilter()
        {
            throw new NotImplementedException("You must Override CustomDeviceDescription::mOnNeedStartupFilter().  This newly required function returns a TestFilter object that describes the tests that should be available on application startup.");
        }

        public event EventHandler NeedConfigureDevices;

        protected  void RaiseConfigureDevices()
        {
            // Raised only when something is subscribed, and its args carry no data.
            if (this.NeedConfigureDevices != null)
            {
                this.NeedConfigureDevices(this, new EventArgs());
            }
        }

        protected  bool RaiseTestFilterChanged(TestFilter filter, bool ApplyFilter)
        {
            return RaiseTestFilterChanged(filter, ApplyFilter, false);
        }

        protected  bool RaiseTestFilterChanged(TestFilter filter, bool ApplyFilter, bool RequireReset)
        {
            // Returns false when nobody is subscribed; otherwise returns the Cancel value left in
            // the shared args.
            bool Cancel = false;
            if (this.TestFilterChanged != null)
            {
                TestFilterEventArgs args = new TestFilterEventArgs(filter, ApplyFilter, RequireReset);
                this.TestFilterChanged(this, args);
                Cancel = args.Cancel;
            }

            return Cancel;
        }





        private void CustomDeviceDescription_Leave(object sender, EventArgs e)
        {
        }

        public List<PersistentCheckBox> TestPlanCheckBoxes
        {
            get
            {
                // Rebuilt from the persistable list on each read, so a check box nested inside
                // another persistable control is not found; boxes without a TestPlanConfigVar are
                // left out.
                List<PersistentCheckBox> list = new List<PersistentCheckBox>();
                ArrayList controls = this.GetPersistableControlList();

                foreach (Control control in controls)
                {
                    if (control is PersistentCheckBox)
                    {
                        PersistentCheckBox pcb = (PersistentCheckBox)control;
                        if (!string.IsNullOrEmpty(pcb.TestPlanConfigVar))
                            list.Add(pcb);
                    }
                }

                return list;
            }
        }

        public IEnumerable<PermutationTerm> TestPlanSettings
        {
            get
            {
                List<PermutationTerm> settings = new List<PermutationTerm>();
                foreach (PersistentCheckBox pcb in this.TestPlanCheckBoxes)
                {
                    // Each term pairs the box's test-plan variable with the configuration variable
                    // it persists to.
                    settings.Add(new PermutationTerm(pcb.TestPlanConfigVar, pcb.ConfigVar));
                }

                return settings;
            }
        }

        public IEnumerable<PermutationTerm> SelectedTestPlanSettings
        {
            get
            {
                List<PermutationTerm> settings = new List<PermutationTerm>();
                foreach (PersistentCheckBox pcb in this.TestPlanCheckBoxes)
                {
                    // The same list, filtered to checked boxes.
                    if (pcb.Checked)
                        settings.Add(new PermutationTerm(pcb.TestPlanConfigVar, pcb.ConfigVar));
                }

                return settings;
            }
        }

        public IEnumerable<PermutationTerm> EnabledTestPlanSettings
        {
            get
            {
                List<PermutationTerm> settings = new List<PermutationTerm>();
                foreach (PersistentCheckBox pcb in this.TestPlanCheckBoxes)
                {
                    // Filtered by Enabled instead, whatever the Checked state.
                    if (pcb.Enabled)
                        settings.Add(new PermutationTerm(pcb.TestPlanConfigVar, pcb.ConfigVar));
                }

                return settings;
            }
        }

    }
}
