namespace RalroTra
{
	/// <summary>
	/// Summary description for ITraceOutput.
	/// </summary>
	public interface ITraceOutput
	{
		void WriteLine(string str);
	}
}
