/*
 * Keeps one shared registry of context help for dialog controls and toolbar buttons, and pushes
 * three global settings (tool tips on, remote hints on, remote language) into every entry. A
 * dialog first registers a ToolTip under its type's full name. Control entries created afterwards
 * for that dialog type are bound to that ToolTip, and registering the same type again discards
 * every control entry bound to the old one. The Set methods update an existing entry, found by
 * reference, or create one. Each new entry receives the current global settings at once, and
 * changing any global property re-applies them to all entries.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Agilent.Infiniium.AppFW.Remote.ContextHelp
{
    [Browsable(false)]
    public class ContextHelpMgr
    {
        /// <summary>
        /// Single shared instance, created when the type is first used and exposed through I;
        /// dialogs register into its lists.
        /// </summary>
        private static readonly ContextHelpMgr sObj = new ContextHelpMgr();
        public static readonly string MAIN_GUI_TYPE_NAME = "ZenriVio.TestHarness";

        /// <summary>
        /// Control entries in insertion order; lookups scan this list and return the first entry
        /// whose Target is the same control object.
        /// </summary>
        private readonly List<ControlContextHelp> mControlContextHelpItems = new List<ControlContextHelp>();
        /// <summary>
        /// Maps a dialog type's full name to its ToolTip, so all instances of the same dialog class
        /// share one entry.
        /// </summary>
        private readonly Hashtable mDialogControlToolTipsMap = new Hashtable();
        private readonly List<ToolBarContextHelp> mToolBarContextHelpItems = new List<ToolBarContextHelp>();
        /// <summary>
        /// Defaults are tool tips shown, remote hints hidden and language Arsl; new entries copy
        /// these values when they are created.
        /// </summary>
        private bool mShowToolTips = true;
        private bool mShowRemoteInterfaceHints = false;
        private RemoteLanguage mActiveRemoteLanguage = RemoteLanguage.Arsl;
        public enum RemoteLanguage
        {
            Arsl,
            CSharp,
            LabView
        }

        public static ContextHelpMgr I { get { return sObj; } }

        public System.Type RemoteAteType { get { return typeof(IRemoteAte); } }

        public bool ShowToolTips
        {
            get
            {
                return mShowToolTips;
            }
            set
            {
                mShowToolTips = value;
                // Re-applies all three global values to every entry, so a change on the manager
                // reaches every existing control and toolbar entry.
                UpdateContextHelpWithGlobalProperties();
            }
        }

        public bool ShowRemoteInterfaceHints
        {
            get
            {
                return mShowRemoteInterfaceHints;
            }
            set
            {
                mShowRemoteInterfaceHints = value;
                UpdateContextHelpWithGlobalProperties();
            }
        }

        public RemoteLanguage ActiveRemoteLanguage
        {
            get
            {
                return mActiveRemoteLanguage;
            }
            set
            {
                mActiveRemoteLanguage = value;
                UpdateContextHelpWithGlobalProperties();
            }
        }

        /// <summary>
        /// Builds a new combined list on each call, control entries first and then toolbar entries,
        /// so iterating it is not disturbed by later changes to the underlying lists.
        /// </summary>
        private List<ContextHelp> AllContextHelpItems
        {
            get
            {
                List<ContextHelp> items = new List<ContextHelp>();
                foreach (ControlContextHelp controlContextHelp in mControlContextHelpItems)
                {
                    items.Add(controlContextHelp);
                }
                foreach (ToolBarContextHelp contextHelp in mToolBarContextHelpItems)
                {
                    items.Add(contextHelp);
                }
                return items;
            }
        }

        /// <summary>
        /// Must run before controls of this dialog type are given help, because creating a control
        /// entry looks the ToolTip up by type name and throws ArgumentException if none is
        /// registered. Calling it again for the same type removes every control entry bound to the
        /// previous ToolTip and stores a fresh one, so those entries have to be set again
        /// afterwards.
        /// </summary>
        public void RegisterControlToolTip(ContainerControl dialog, out ToolTip toolTip)
        {
            string typeName = dialog.GetType().FullName;
            if (mDialogControlToolTipsMap[typeName] != null)
            {
                mDeleteControlContextHelp(mDialogControlToolTipsMap[typeName] as ToolTip);
            }
            toolTip = new ToolTip();
            // ShowAlways lets tips appear even when the owning form is not the active window.
            toolTip.ShowAlways = true;
            mDialogControlToolTipsMap[typeName] = toolTip;
        }

        public void SetControlToolTipText(ContainerControl dialog, Control control, string text)
        {
            string typeName = dialog.GetType().FullName;
            SetControlToolTipText(typeName, control, text);
        }

        /// <summary>
        /// An existing entry keeps its original ToolTip and only its text changes; the dialog type
        /// name is used only when a new entry has to be created.
        /// </summary>
        public void SetControlToolTipText(string dialogTypeFullName, Control control, string text)
        {
            if (mHasContextHelp(control))
            {
                ControlContextHelp contextHelp = mGetContextHelp(control);
                contextHelp.ToolTipText = text;
            }
            else
            {
                mAddContextHelp(dialogTypeFullName, control, text);
            }
        }

        public void SetControlContextHelp(ContainerControl dialog, Control control, string toolTipText, RemoteHint hint)
        {
            string typeName = dialog.GetType().FullName;
            SetControlContextHelp(typeName, control, toolTipText, hint);
        }

        /// <summary>
        /// For a new entry the text is set through mAddContextHelp, then the entry is looked up
        /// again so the hint can be attached.
        /// </summary>
        public void SetControlContextHelp(string dialogTypeFullName, Control control, string toolTipText, RemoteHint hint)
        {
            if (mHasContextHelp(control))
            {
                ControlContextHelp contextHelp = mGetContextHelp(control);
                contextHelp.ToolTipText = toolTipText;
                contextHelp.RemoteHint = hint;
            }
            else
            {
                mAddContextHelp(dialogTypeFullName, control, toolTipText);
                ControlContextHelp contextHelp = mGetContextHelp(control);
                contextHelp.RemoteHint = hint;
            }
        }

        public void SetToolBarToolTipText(ToolBarButton button, string toolTipText)
        {
            if (mHasContextHelp(button))
            {
                ToolBarContextHelp contextHelp = mGetContextHelp(button);
                contextHelp.ToolTipText = toolTipText;
            }
            else
            {
                mAddContextHelp(button, toolTipText);
            }
        }

        /// <summary>
        /// Adds an entry without first checking for one, then sets the hint on the first entry
        /// found for the button.
        /// </summary>
        public void SetToolBarContextHelp(ToolBarButton button, string toolTipText, RemoteHint hint)
        {
            mAddContextHelp(button, toolTipText);
            ToolBarContextHelp contextHelp = mGetContextHelp(button);
            contextHelp.RemoteHint = hint;
        }

        /// <summary>
        /// Returns false when the button has no entry; otherwise returns whatever the entry's
        /// DisplayRemoteHint reports.
        /// </summary>
        public bool HandleToolBarRemoteHint(ToolBarButton button)
        {
            bool handled = false;

            if (mHasContextHelp(button))
            {
                ToolBarContextHelp contextHelp = mGetContextHelp(button);
                handled = contextHelp.DisplayRemoteHint();
            }
            return handled;
        }

        public void UpdateContextHelpWithGlobalProperties()
        {
            foreach (ContextHelp item in AllContextHelpItems)
            {
                mUpdateContextHelpWithGlobalProperties(item);
            }
        }

        /// <summary>
        /// Refreshes a single control's entry; a control with no entry is ignored.
        /// </summary>
        public void UpdateContextHelpWithGlobalProperties(Control control)
        {
            if (mHasContextHelp(control))
            {
                mUpdateContextHelpWithGlobalProperties(mGetContextHelp(control));
            }
        }

        private bool mHasContextHelp(Control control)
        {
            ControlContextHelp contextHelp = mGetContextHelp(control);
            return (contextHelp != null);
        }

        private bool mHasContextHelp(ToolBarButton button)
        {
            ToolBarContextHelp contextHelp = mGetContextHelp(button);
            return (contextHelp != null);
        }

        /// <summary>
        /// The ToolTip is resolved before the entry is added, so an unregistered dialog type throws
        /// and leaves the list unchanged.
        /// </summary>
        private void mAddContextHelp(string dialogTypeFullName, Control control, string toolTipText)
        {
            ControlContextHelp item = new ControlContextHelp();
            item.ToolTipText = toolTipText;
            item.Target = control;
            item.ToolTip = mGetControlToolTip(dialogTypeFullName);
            mUpdateContextHelpWithGlobalProperties(item);
            mControlContextHelpItems.Add(item);
        }

        private void mAddContextHelp(ToolBarButton button, string toolTipText)
        {
            ToolBarContextHelp item = new ToolBarContextHelp();
            item.ToolTipText = toolTipText;
            item.Target = button;
            mUpdateContextHelpWithGlobalProperties(item);
            mToolBarContextHelpItems.Add(item);
        }

        /// <summary>
        /// Compares by reference, so a different control object is never matched even if it looks
        /// the same; returns null when nothing matches.
        /// </summary>
        private ControlContextHelp mGetContextHelp(Control control)
        {
            foreach (ControlContextHelp item in mControlContextHelpItems)
            {
                if (item.Target == control)
                {
                    return item;
                }
            }
            return null;
        }

        private ToolBarContextHelp mGetContextHelp(ToolBarButton button)
        {
            foreach (ToolBarContextHelp item in mToolBarContextHelpItems)
            {
                if (item.Target == button)
                {
                    return item;
                }
            }
            return null;
        }

        private void mUpdateContextHelpWithGlobalProperties(ContextHelp item)
        {
            item.ShowToolTips = ShowToolTips;
            item.ShowRemoteHint = ShowRemoteInterfaceHints;
            item.RemoteLanguage = ActiveRemoteLanguage;
        }

        /// <summary>
        /// Entries are collected first and removed in a second pass, because removing from a List
        /// while enumerating it with foreach throws InvalidOperationException.
        /// </summary>
        private void mDeleteControlContextHelp(ToolTip tip)
        {
            List<ControlContextHelp> marked = new List<ControlContextHelp>();
            foreach (ControlContextHelp item in mControlContextHelpItems)
            {
                if (item.ToolTip == tip)
                {
                    marked.Add(item);
                }
            }
            foreach (ControlContextHelp item in marked)
            {
                mControlContextHelpItems.Remove(item);
            }
        }

        /// <summary>
        /// The Hashtable indexer returns null for a missing key, which turns into the
        /// ArgumentException that names the type.
        /// </summary>
        private ToolTip mGetControlToolTip(string typeName)
        {
            ToolTip tip = mDialogControlToolTipsMap[typeName] as ToolTip;
            if (tip == null)
            {
                throw new ArgumentException(string.Concat("Type ", typeName, " has not registered a ToolTip object"));
            }
            return tip;
        }
    }
}
