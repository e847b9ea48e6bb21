using System;
namespace RalroTra
{
	/// <summary>
	/// Summary description for ILayoutManager.
	/// </summary>
	public interface ILayoutManager : ILayoutable
	{
		void AddLayoutable(ILayoutable l, Object constraints);
		void RemoveLayoutable(ILayoutable l);
		void RemoveAll();
	}
}
