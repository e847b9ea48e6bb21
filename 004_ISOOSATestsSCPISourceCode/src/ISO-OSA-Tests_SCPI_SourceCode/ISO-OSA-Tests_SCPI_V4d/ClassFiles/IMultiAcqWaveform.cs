/*
 * Declares a waveform contract exposing a result array and its actual size, CSV load and save that
 * take a nominal period, and processing of an acquisition over an index range.
 */
namespace RalroTra
{
	/// <summary>
	/// Summary description for IMultiAcqWaveform.
	/// </summary>
	public interface IMultiAcqWaveform
	{
		double[] ResultWaveform
		{
			get;
		}
		int ActualSize
		{
			get;
		}
		void LoadFromCSVFile(string sInputCSVFilename, double nominalPeriod);
		void OutputToCSVFile(string sOutputCSVFilename, double nominalPeriod);
		int ProcessAcquisition(double[] acquisition, int nFirstValidIndex, int nLastValidIndex);
	};
}
