/*
 * Declares two plain holders of public fields: an address-bus value with its bank, and a bank's
 * row, column and data length.
 */
using System.Windows.Forms;


namespace DDR_Val
{
	/// <summary>
	/// Summary description for History.
	/// </summary>
	public class History
	{
		public uint AddrBus;
		public int Bank;
		
		public History()
		{
		}
	}
	
	public class AccessHistory
	{
		public int Bank;
		public uint ColumnAddress;
		public uint RowAddress;
		public int DataLength;
		/// <summary>
		/// The empty constructor sets nothing, so Valid starts false and every numeric field starts
		/// at zero.
		/// </summary>
		public bool Valid;
		
		public AccessHistory()
		{
		}
	}
}
