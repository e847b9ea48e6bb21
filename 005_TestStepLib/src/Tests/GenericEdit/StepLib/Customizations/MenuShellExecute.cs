using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using RalroTra;

namespace TestStepLib.Customizations.Menu
{
	/// <summary>
	/// A menu item of customMenus.xml that runs a program or opens a document or web page, as the
	/// desktop's shell does:
	/// &lt;CustomMenuItemBase xsi:type="MenuShellExecute" menuPath="Help/DDR Specification" position="10"
	///     file="doc/JESD79-3.pdf" /&gt;
	/// A relative file is looked for in the application's install folder first.
	/// </summary>
	public class MenuShellExecute : CustomMenuItemBase
	{
		/// <summary>The program, document, folder or URL to open.</summary>
		[XmlAttribute("file")]
		public string File;

		/// <summary>The command line arguments given to a program.</summary>
		[XmlAttribute("arguments")]
		public string Arguments;

		public override void PerformMenuAction()
		{
			if (string.IsNullOrEmpty(File))
				throw new InvalidOperationException("The menu item '" + MenuPath + "' names no file to open.");

			ProcessStartInfo info = new ProcessStartInfo(mResolveFile(File), Arguments ?? string.Empty);
			info.UseShellExecute = true;
			try
			{
				Process.Start(info);
			}
			catch (Win32Exception e)
			{
				throw new InvalidOperationException("Cannot open '" + info.FileName + "': " + e.Message, e);
			}
		}

		private static string mResolveFile(string file)
		{
			if (file.Contains("://") || Path.IsPathRooted(file))
				return file;

			string appDir = Settings.GetInstance().ProgramFilesAppDir;
			if (!string.IsNullOrEmpty(appDir))
			{
				string inAppDir = Utils.GetFile(appDir, file);
				if (System.IO.File.Exists(inAppDir) || Directory.Exists(inAppDir))
					return inAppDir;
			}
			return file;
		}
	}
}
