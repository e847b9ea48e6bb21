using System.ComponentModel;
using System.Windows.Forms;

namespace Agilent.Infiniium.AppFW.Remote.ContextHelp
{
    /// <summary>
    /// Provides remote-aware context help (hints) for a ToolBar and ToolBarButton controls.
    /// </summary>
    [Browsable( false )]
    internal class ToolBarContextHelp: ContextHelp
    {
        private ToolBarButton mTarget;

        /// <summary>Gets or sets the control for which context help hints will be provided.</summary>
        public ToolBarButton Target
        {
            get { return mTarget; }
            set
            {
                mTarget = value;
                this.Update();
            }
        }

        // Causes the context help to update itself whenever it should change.
        protected override void Update()
        {
            if ( mTarget == null )
                return;

            if ( !ShowToolTips )
            {
                mTarget.ToolTipText = string.Empty;
                return;
            }
            mTarget.ToolTipText = ToolTipText;
        }

        protected override string GetHintPrefix()
        {
            return "(To restore this button's functionality, disable remote hints. See: View->Preferences::Remote)\n\n";
        }
    }
}
