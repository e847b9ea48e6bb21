/*
 * Declares one member through which an option set exposes its WinForms controls.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Agilent.Infiniium.AppFW.Remote.ContextHelp
{
    [Browsable(false)]
    public interface IPersistentOptionSet
    {
        Control.ControlCollection GetControls();
    }
}
