namespace RalroTra.Utilities
{
	/// <summary>
	/// Summary description for IDWPing.
	/// </summary>
	internal interface IDWPing
	{
		short ping(string strHostName);
		int Timeout{ set; }
		int Repeats{ set; }
		int AvgTime{ get; }
		int AvgTTL{ get; }
		string ErrorMessage{ get; }
	};
}
