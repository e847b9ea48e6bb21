using System.Windows.Forms;
using System.IO;
using RalroTra;
using TestStepLib.Customizations.Menu;


namespace TestStepLib.Customizations
{
	/// <summary>
	/// Provide application-specific hooks to override the default framework behavior.  These
	/// are Static methods because they should only be called once at startup.  If they are
	/// non-static and can be called multiple times, it may be problematic to call this more
	/// than once.
	/// </summary>
	public class AppCustomizations
	{
		private const string CustomMenuItemExtensionFile = "customMenus.xml";
		private static ICustomMenuItem[] mCustomMenuItems;

		public static void Install(IFrameworkExtension extensionInterface)
		{
			mExtendMenus(extensionInterface.MainMenu);
		}


		private static void mLoadCustomMenus()
		{
			// Attempt to load the XML file defining the extension
			// point at which to insert menu items.
			try
			{
				mCustomMenuItems = (ICustomMenuItem[])Utils.GetObjectFromFile(
					typeof(CustomMenuItemBase[]),
					Settings.GetInstance().ConfigDir,
					CustomMenuItemExtensionFile);
			}
			catch (FileNotFoundException)
			{
			}
		}

		public static void Load()
		{
			mLoadCustomMenus();
		}


		private static void mExtendMenus(System.Windows.Forms.Menu mainMenu)
		{
			if (mCustomMenuItems != null)
			{
				foreach (ICustomMenuItem item in mCustomMenuItems)
				{
					item.MergeWithMenu(mainMenu);
				}
			}
		}
	}


}
