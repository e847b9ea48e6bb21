using System.Drawing;

namespace RalroTra
{
	/// <summary>
	/// Summary description for ILayoutable.
	/// </summary>
	public interface ILayoutable
	{
		Size GetMinimumSize();
		Size GetMaximumSize();
		Size GetPreferredSize();
		void Layout();
		void SetSize(Size s);
		void SetLocation(Point p);
	}
}
