/*
 * Menu item that merges itself into a base WinForms menu and runs its action.
 */
using System.Windows.Forms;

namespace TestStepLib.Customizations.Menu
{
    public interface ICustomMenuItem
    {
        void MergeWithMenu(System.Windows.Forms.Menu baseMenu);
        void PerformMenuAction();
    }
}
