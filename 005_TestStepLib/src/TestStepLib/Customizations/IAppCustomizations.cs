/*
 * Customization hooks: Load, then Install given a framework extension exposing the main WinForms
 * menu.
 */
using System.Windows.Forms;

namespace TestStepLib.Customizations
{
    public interface IFrameworkExtension
    {
        System.Windows.Forms.Menu MainMenu { get; }
    }

    public interface IAppCustomizations
    {
        void Load();
        void Install(IFrameworkExtension extensionInterface);
    }
    
}
