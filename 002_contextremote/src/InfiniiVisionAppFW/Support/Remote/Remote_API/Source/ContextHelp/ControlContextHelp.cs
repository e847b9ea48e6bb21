using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Agilent.Infiniium.AppFW.Remote.ContextHelp
{
    [Browsable(false)]
    public class ControlContextHelp : ContextHelp
    {
        private const string CONTEXT_MENU_ITEM_NAME = "Remote Interface Hint...";
        private Control mTarget;
        private ToolTip mToolTip;

        /// <summary>
        /// Initializes a new instance of the ControlContextHelp class.
        /// </summary>
        public ControlContextHelp()
        {
            //empty
        }

        /// <summary>
        /// Creates a shallow copy of this cotext help object.
        /// </summary>
        /// <param name="tta"></param>
        public ControlContextHelp(ControlContextHelp tta)
        {
            ToolTipText = tta.ToolTipText;
            Target = tta.Target;
            RemoteHint = tta.RemoteHint;
            ToolTip = tta.ToolTip;
        }

        /// <summary>
        /// Gets/sets the ToolTip control used to show tool tips.
        /// </summary>
        public ToolTip ToolTip
        {
            get { return mToolTip; }
            set
            {
                mToolTip = value;
                Update();
            }
        }

        /// <summary>
        /// Gets/sets the control for which context help will be displayed.
        /// </summary>
        public Control Target
        {
            get { return mTarget; }
            set
            {
                mTarget = value;
                Update();
            }
        }

        /// <summary>
        /// Updates ToolTips and/or the Remote Hint context menu for the Target.
        ///
        /// If the target implements the IPersistentOptionSet interface, each of its
        /// controls is updated.
        /// </summary>
        protected override void Update()
        {
            if (Target is IPersistentOptionSet)
            {
                foreach (Control control in (Target as IPersistentOptionSet).GetControls())
                {
                    mUpdate(control);
                } // for each
            } // if
            else
            {
                mUpdate(Target);
            } // else
        } // Update

        // update the ToolTip and/or the Remote Hint context menu for the specified contorl
        private void mUpdate(Control control)
        {
            // target cannot be null
            if (mTarget == null)
            {
                return;
            }
            
            // do we display tool tips?
            if (ToolTip != null)
            {
                // enable/disable the tool tip
                ToolTip.Active = ShowToolTips;
                
                // update the text in the tool tip
                ToolTip.SetToolTip(control, ToolTipText);
            } // if

            // do we display remote hints on the context menu?
            if (ShowRemoteHint && RemoteHint != null)
            {                
                // add the context menu item if needed
                MenuItem menuItem = mGetContextMenuItem(control);
                if (menuItem == null)
                {
                    mAddContextMenuItem(control);
                }
                    
                // should never be the case, but if the we have a context menu, it should have the context menu item
                mGetContextMenuItem(control).Tag = control;
            } // if
            else
            {
                mRemoveContextMenuItem(control);
            } // else
        } // mUpdate

        // gets the remote hint context menu item for the specified control
        private static MenuItem mGetContextMenuItem(Control control)
        {
            if (control.ContextMenu != null)
            {
                foreach (MenuItem menuItem in control.ContextMenu.MenuItems)
                {
                    if (menuItem.Text == CONTEXT_MENU_ITEM_NAME)
                    {
                        return menuItem;
                    } // if
                } // foreach
            } // if

            // not found
            return null;
        } // mGetContextMenuItem

        // removes the remote hint context menu item for the specified control
        private static void mRemoveContextMenuItem(Control control)
        {
            if (control.ContextMenu == null)
            {
                return;
            }

            MenuItem menuItem = null;

            foreach (MenuItem mI in control.ContextMenu.MenuItems)
            {
                if (mI.Text == CONTEXT_MENU_ITEM_NAME)
                {
                    menuItem = mI;
                    break;
                }
            }

            if (menuItem != null)
            {
                control.ContextMenu.MenuItems.Remove(menuItem);
            }
        } // mRemoveContextMenuItem

        // adds the remote hint context menu item for the specified control
        private void mAddContextMenuItem(Control control)
        {
            bool itemFound = false;
            if (control.ContextMenu == null)
            {
                control.ContextMenu = new ContextMenu();
            }

            foreach (MenuItem item in control.ContextMenu.MenuItems)
            {
                if (item.Text == CONTEXT_MENU_ITEM_NAME)
                {
                    itemFound = true;
                    break;
                }
            }

            if (!itemFound)
            {
                control.ContextMenu.MenuItems.Add(new MenuItem(CONTEXT_MENU_ITEM_NAME, ContextMenu_Click));
            }
        } // mAddContextMenuItem
        
        private void ContextMenu_Click(object sender, EventArgs e)
        {
            DisplayRemoteHint();
        } // ContextMenu_Click
    } // ControlContextHelp class
} // Agilent.Infiniium.AppFW.Remote.ContextHelp namespace
