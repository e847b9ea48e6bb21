using System.ComponentModel;
using System.Windows.Forms;

namespace Agilent.Infiniium.AppFW.Remote.ContextHelp
{
    /// <summary>
    /// Base of the context help of one GUI item: its tool tip and its remote-interface hint.
    /// </summary>
    [Browsable(false)]
    public abstract class ContextHelp
    {
        private const string HINT_CAPTION = "Remote Interface Hint";
        private string mToolTipText = string.Empty;
        private RemoteHint mRemoteHint;
        private bool mShowToolTips = true;
        private bool mShowRemoteHint;
        private ContextHelpMgr.RemoteLanguage mRemoteLanguage = ContextHelpMgr.RemoteLanguage.Arsl;

        /// <summary>Gets/sets the tool tip text.</summary>
        public string ToolTipText
        {
            get { return mToolTipText; }
            set
            {
                mToolTipText = value;
                Update();
            }
        }

        /// <summary>Gets/sets the remote-interface hint; null when there is none.</summary>
        public RemoteHint RemoteHint
        {
            get { return mRemoteHint; }
            set
            {
                mRemoteHint = value;
                Update();
            }
        }

        /// <summary>Gets/sets whether tool tips are shown.</summary>
        public bool ShowToolTips
        {
            get { return mShowToolTips; }
            set
            {
                mShowToolTips = value;
                Update();
            }
        }

        /// <summary>Gets/sets whether the remote-interface hint is offered.</summary>
        public bool ShowRemoteHint
        {
            get { return mShowRemoteHint; }
            set
            {
                mShowRemoteHint = value;
                Update();
            }
        }

        /// <summary>Gets/sets the language in which the remote hint is shown.</summary>
        public ContextHelpMgr.RemoteLanguage RemoteLanguage
        {
            get { return mRemoteLanguage; }
            set { mRemoteLanguage = value; }
        }

        /// <summary>
        /// Shows the remote hint in the active language.
        /// Returns true when a hint was shown.
        /// </summary>
        public bool DisplayRemoteHint()
        {
            if (!ShowRemoteHint || RemoteHint == null)
            {
                return false;
            }
            string text = (RemoteLanguage == ContextHelpMgr.RemoteLanguage.Arsl)
                ? RemoteHint.ArslCommands + "\r\n" + RemoteHint.ArslOptionCommands
                : RemoteHint.CSharpCommands + "\r\n" + RemoteHint.CSharpOptionCommands;
            MessageBox.Show(GetHintPrefix() + text + "\r\n" + RemoteHint.Values, HINT_CAPTION);
            return true;
        }

        /// <summary>Applies the current settings to the GUI item.</summary>
        protected abstract void Update();

        /// <summary>Text shown before the hint.</summary>
        protected virtual string GetHintPrefix()
        {
            return string.Empty;
        }
    }
}
