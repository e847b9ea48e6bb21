using System;
namespace RalroTra.Utilities
{
	/// <summary>
	/// The report items that we can auto generate/insert. This is optional based on the user's selection.
	/// </summary>
	#region Enum
	public enum OptionalReportItem
	{
		ScopeSWVersion = 0x0,
		ScopeModelNumber = 0x1,
		ScopeSerialNumber = 0x2
	}
	#endregion
}
