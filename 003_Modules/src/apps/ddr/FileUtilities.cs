using System.IO;
using ZenriVio.Framework;

namespace Agilent.Logic.Apps.DDR
{
	/// <summary>
	/// This class was designed to aid in the communication of the ADS Simulator and the DDR Application.
	/// When an ADS Simulation is performed, the ADS Simulator expects communication to take place with the 
	/// processor on which it is being ran, and the DDR App expects communication to take place with the DAS/DCA.
	/// Therefore, the DDR App was designed to monitor the creation/completion of a file that would be written to
	/// when the ADS Simulation begins.  The two methods are created so that the DDR App monitors the file's creation,
	/// and then once the simulation is written to it, monitors the completion (been closed / has no more data to write)
	/// to the file.
	/// </summary>
	public class FileUtilities
	{
		/// <summary>
		/// This method is used to monitor the creation of the file that will be checking the file's completion and commands
		/// the DDR App to act as is expected
		/// </summary>
		/// <param name="strFilePathName">Path to the file that needs to be monitored</param>
		/// <param name="nTimeout">How long the DDR App should wait until it timeouts</param>
		/// <param name="nIncrement">How frequently the file should be checked</param>
		/// <returns></returns>
		static public bool WaitForFileCreation(string strFilePathName, double nTimeout, int nIncrement)
		{
			while((!System.IO.File.Exists(strFilePathName)) && (nTimeout > 0))
			{
				nTimeout = nTimeout - nIncrement;
				FW.Run.Sleep(nIncrement);
			}
			return (nTimeout > 0);
		}
	
		/// <summary>
		/// This method is used to monitor the completion of a file.  This is done by attempting to output a stream to the file
		/// and if there is an exception thrown when being written to, the file is not ready for processing
		/// </summary>
		/// <param name="strFilePathName">Path to the file that needs to be monitored</param>
		/// <param name="nTimeout">How long the DDR App should wait until it timeouts</param>
		/// <param name="nIncrement">How frequently the file should be checked</param>
		/// <returns></returns>
		static public bool WaitForFileCompletion(string strFilePathName, double nTimeout, int nIncrement)
		{
            while (nTimeout > 0)
            {
                try
                {
                    StreamWriter writer = new StreamWriter(strFilePathName, true);
                    writer.Close();
                    return true;
                }
                catch 
                {
					nTimeout = nTimeout - nIncrement;
					FW.Run.Sleep(nIncrement);
				}
			}
			return false;
		}
	}
}
