using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using RalroTra;

namespace TestStepLib.Customizations.Menu
{
	[XmlInclude(typeof(MenuShellExecute))]
	public abstract class CustomMenuItemBase : ICustomMenuItem
	{
		[XmlAttribute("menuPath")]
		public string MenuPath;

		[XmlAttribute("position")]
		public int Position;

		private MenuMerge mMergeType = MenuMerge.MergeItems;

		public CustomMenuItemBase()
		{
		}

		//abstract routine you must supply under each derived class to perform the action
		public abstract void PerformMenuAction();

		public void MergeWithMenu(System.Windows.Forms.Menu baseMenu)
		{
			System.Windows.Forms.Menu appMenu = mBuildMenu(MenuPath);
			//support multiple menu entries off of the same root item
			bool mergePerformed = false;
			foreach (MenuItem item in baseMenu.MenuItems)
			{
				if (item.Text.Equals(appMenu.MenuItems[0].Text))
				{
					item.MergeMenu(appMenu.MenuItems[0]);
					mergePerformed = true;
				}
			}
			if (!mergePerformed)
				baseMenu.MergeMenu(appMenu);
		}

		private System.Windows.Forms.Menu mBuildMenu(string menuPath)
		{
			char[] delim = { '\\', '/' };
			MenuItem root = new MenuItem();
			root.MergeType = mMergeType;
			string[] menuCrumbs = menuPath.Split(delim);
			MenuItem currentMenuItem = root; //start at the root

			foreach (string menuText in menuCrumbs)
			{
				MenuItem item = new MenuItem(menuText);
				item.MergeType = mMergeType;
				currentMenuItem.MenuItems.Add(item);
				currentMenuItem = item; //next cycle, add to this item
			}

			//Attach the click event, which calls the derived classes implementation:
			currentMenuItem.MergeOrder = Position;
			currentMenuItem.Click += new System.EventHandler(currentMenuItem_Click);
			return root;
		}

		private void currentMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				//call virtual function, derived class must supply functionality
				this.PerformMenuAction();
			}
			catch (Exception exception)
			{
				UserMsg.Tell(exception.Message, UserMsg.EMsgType.Error);
			}
		}
	}
}
