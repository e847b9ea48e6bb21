/*
 * Rescales the scope display horizontally, vertically or both, as Axis selects. Horizontally it
 * sets the timebase to the full record time divided by ScreenToFullRecordRatio and rescales each
 * displayed waveform memory the same way. Vertically it centres Signal between its measured
 * maximum and minimum and sets the range to their span divided by ScreenToFullHeightRatio. Any
 * exception is reported and makes the step return false.
 */
using System;
using System.Globalization;

using RalroTra;
using Agilent.Infiniium.AppFW.Basics;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for WindowDataStep.
	/// </summary>
	public class WindowDataStep : TestStep
	{
		/// <summary>
		/// Number of wave form memories that the scope has
		/// </summary>
		const int NUM_WAVEFORM_MEMORIES = 4;
		
		//FIELDS
		public WindowOperation Axis = WindowOperation.HORIZONTAL;
		/// <summary>
		/// Divides the record time to get the screen range; e.g. 0.5 makes the screen twice the
		/// record time.
		/// </summary>
		public string ScreenToFullRecordRatio;
		/// <summary>
		/// Divides the measured vertical span of Signal to get the vertical range.
		/// </summary>
		public string ScreenToFullHeightRatio;
		public string Signal;
		
		
		public enum WindowOperation 
		{
			VERTICAL,
			HORIZONTAL,
			VERTICAL_AND_HORIZONTAL,
		};




		#region ITestStep Members

		public override bool ImplementPerformStep()
		{
			bool retValue = false;

			try
			{
				double srdRatio = 0.0;
				// A null ratio leaves 0.0.
				if (ScreenToFullRecordRatio != null)
						srdRatio = Double.Parse( Evaluator.SubstituteVars(ScreenToFullRecordRatio) );
				double shhRatio = 0.0;
				if (ScreenToFullHeightRatio != null)
						shhRatio = Double.Parse( Evaluator.SubstituteVars(ScreenToFullHeightRatio) );
				string signal = null;
				if (Signal != null)
					signal = Evaluator.SubstituteVars(Signal);
			
				Sicl sicl = IOManager.I.GetConnection();

				if (Axis == WindowOperation.HORIZONTAL || Axis == WindowOperation.VERTICAL_AND_HORIZONTAL) 
				{
					double numRecords = Double.Parse( sicl.Query(":ACQ:POINTS?"), CultureInfo.InvariantCulture );
					double sampleRate = Double.Parse( sicl.Query(":ACQ:SRATE?"), CultureInfo.InvariantCulture );
					double oldTimeRange = Double.Parse( sicl.Query(":TIM:RANGE?"), CultureInfo.InvariantCulture );
					double tRange = numRecords*1.0/sampleRate; //timerange is indepedent of display pt ratio
					// The timebase is only rewritten when it differs by over 1%; e.g. 1e6 points
					// at 1e10 Sa/s give tRange 1e-4, ratio 0.5 targets 2e-4, and an existing
					// 1.99e-4 (0.5% off) is kept.
					if ( Math.Abs( 1.0 - oldTimeRange/(tRange/srdRatio) ) > 0.01 )
						sicl.Output(":TIM:RANGE "+(tRange/srdRatio).ToString(CultureInfo.InvariantCulture) );

					// Loop through and reset range on saved waveforms
					for (int wmNum = 1; wmNum<=NUM_WAVEFORM_MEMORIES; wmNum++)
					{
						string wmemNum = "WMEM"+wmNum;
						// Only displayed memories are rescaled, each by its own point count and x
						// increment.
						bool bDisplay = sicl.QueryBool(":"+wmemNum+":DISPLAY?");
						if (bDisplay)
						{
							sicl.Output(":WAVEFORM:SOURCE "+wmemNum);
							double xInc = sicl.QueryDouble(":WAVEFORM:XINC?");
							int numPts = (int)sicl.QueryDouble(":WAVEFORM:POINTS?");
							double linetRange = numPts*xInc/srdRatio;
							sicl.Output(":"+wmemNum+":XRANGE "+linetRange );
						}
					}  // End of for loop
				}


				if (Axis == WindowOperation.VERTICAL || Axis == WindowOperation.VERTICAL_AND_HORIZONTAL) 
				{
					double vMax =  double.Parse( sicl.Query(":MEAS:VMAX? "+signal) );
					double vMin =  double.Parse( sicl.Query(":MEAS:VMIN? "+signal) );
					string offsetCmd = ":"+signal+":";
					string rangeCmd = ":"+signal+":";
					// The command names depend on the signal prefix, matched case-insensitively;
					// any other prefix throws.
					if (signal.ToUpper().StartsWith("WMEM")) 
					{
						offsetCmd+= "YOFFSET ";
						rangeCmd += "YRANGE ";
					}
					else if  (signal.ToUpper().StartsWith("CHAN")) 
					{
						offsetCmd += "OFFSET ";
						rangeCmd += "RANGE ";
					}
					else if  (signal.ToUpper().StartsWith("FUNC")) 
					{
						offsetCmd += "VERTICAL:OFFSET ";
						rangeCmd += "VERTICAL:RANGE ";
					}
					else
						throw new Exception("WindowDataStep is not supported for this signal");
					// Example: vMax 1.0, vMin -0.2 and ratio 0.8 give offset 0.4 and range 1.5.
					sicl.Output(offsetCmd+ ((vMax+vMin)/2.0) );
					sicl.Output(rangeCmd + ((vMax-vMin)/shhRatio) );
				}
				retValue = true;
		
			}
			catch(Exception ex)
			{
				AppDebug.DoException(ex, "Error Windowing Data");
			}

			return retValue;

		}
		#endregion
	}
}
