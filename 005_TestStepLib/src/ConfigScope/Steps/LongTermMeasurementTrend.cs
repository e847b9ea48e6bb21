/*
 * Streams a long jitter-trend record from the scope into a waveform file, then loads it back for
 * display. ImplementPerformStep splits the requested capture time into acquisitions of the current
 * (or maximum jitter) memory depth and digitizes each in turn. After each one it calls ReadData,
 * which pulls the trend function's WORD data as a binary block, drops hole values, unwraps jumps
 * of one measurement period and appends the words to the file. The unwrap offset, previous sample,
 * min/max words and byte checksum are instance fields reset at the start of each step and carried
 * across ReadData calls, so the record stays continuous across acquisitions. After the loop the
 * file header is rewritten with checksum, scaling and display ranges, and the file can be loaded
 * into a waveform memory with an optional histogram.
 */
using System;
using System.IO;

using Agilent.Infiniium.AppFW.Basics;
using RalroTra;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Summary description for LongTermMeasurementTrend.
	/// </summary>
	public class LongTermMeasurementTrend: TestStep
	{
		/// <summary>
		/// Used both as the BufferedStream size in ReadData and as the length of the shared Data
		/// array.
		/// </summary>
		const int CHUNK_SIZE = 100000;
		const int INITIAL_BUF_SIZE = 100000;
		/// <summary>
		/// Raw trend words equal to this value are skipped: they are not written, counted, added to
		/// the checksum or used for unwrapping.
		/// </summary>
		const int HOLE_VALUE = 31232;
		const int BUF_SIZE = 100000;
		public enum LongTermTrendTypes{TIE,SETUP_TIME}
		/// <summary>
		/// Only TIME_CAPTURED is handled; POINTS makes ImplementPerformStep throw, so the step
		/// reports an error and returns false.
		/// </summary>
		public enum MTrendRunUntilType{POINTS,TIME_CAPTURED};

		/* Trend type */
		public bool ReportResults = true;
		public LongTermTrendTypes TrendType;
		public bool UseMaxMemDepth = true;
		public MTrendRunUntilType RunUntil = MTrendRunUntilType.TIME_CAPTURED;
		/// <summary>
		/// Kept as a string so it can hold a parameter expression; ImplementPerformStep translates
		/// it into mRealBothEdges, which is passed on when choosing the maximum memory depth.
		/// </summary>
		public string BothEdges = "true";
		public bool StoreTrend = true;
		public bool ShowHistogram = true;
		/// <summary>
		/// When empty, no trend setup commands are sent, but the value is still passed to ReadData
		/// as the waveform source.
		/// </summary>
		public string MTrendFunction = "FUNC4";

		//Output Variables
		public string BaseOutputVariable;
		public string OutputWaveform ;
		public string RunLimit;
		public string TimeEstimatePerAcq;
		public string ExpectedMeasRate;
		public string OutputFunction;

		/* Local Variables */
		double mPrevJitter = 0.0;
		/// <summary>
		/// Running unwrap correction in raw word counts, added to every kept sample; it changes by
		/// one period at each detected wrap.
		/// </summary>
		double mCurrentOffsetQ = 0.0;
		/// <summary>
		/// Sum of the raw bytes of every kept sample, wrapping modulo 256, stored in the file
		/// header at the end.
		/// </summary>
		byte mDataCheckSum = 0;
		double mXOrg = 0;
		double mXInc = 0;
		double mYOrg = 0;
		double mYInc = 0;

		bool mRealBothEdges = true;

		/// <summary>
		/// True until the first kept sample of a step, which is written without a wrap check
		/// because it has no predecessor.
		/// </summary>
		bool mFirstPoint = true;
		/// <summary>
		/// Start values lie at the ends of the short range so that kept samples replace them;
		/// ImplementPerformStep resets them on every run.
		/// </summary>
		short mMaxWord = short.MinValue+1;
		short mMinWord = short.MaxValue;

		/// <summary>
		/// Static, so one buffer is shared by every instance; mReadWords replaces it and
		/// MakeWordDataUnholy edits it in place.
		/// </summary>
		static byte[] Data = new byte[CHUNK_SIZE];
		
		public LongTermMeasurementTrend()
		{
		}

		/// <summary>
		/// Sends :WAVeform:DATA? and parses the IEEE 488.2 definite-length block header, returning
		/// the payload size in bytes with IO left at the first data byte. Example: header
		/// "#800020000" gives digit 8, then reads "00020000" and returns 20000.
		/// </summary>
		ulong mSetupDataTransfer(Sicl IO)
		{
			IO.Output( ":WAVeform:DATA?" );
			byte dataChar;

			do{  
				dataChar = IO.ReadByte();
			}while( dataChar != '#' );

			byte nextByte = IO.ReadByte();
			// Converts the ASCII digit to its value, e.g. '8' (56) minus 48 gives 8: the number of
			// size digits that follow.
			ulong num_bytesRead = (ulong)( nextByte - 48 );
			string NumBytes = IO.ReadString( (int)num_bytesRead );
			num_bytesRead = ulong.Parse( NumBytes );
			return(num_bytesRead);
		}

		void mReadWords(Sicl IO, ulong NumBytes)
		{
			int bytesToRead = (int)NumBytes;
			// Blocks larger than INITIAL_BUF_SIZE bytes are not read, which leaves Data unchanged
			// and the bytes still pending on IO.
			if( NumBytes > INITIAL_BUF_SIZE )
				return;
			 Data = IO.ReadBinary(bytesToRead);
		}


		/// <summary>
		/// Writes a text waveform: a short header, then one line per word scaled as word*yInc+yOrg;
		/// e.g. word 250 with yInc 1e-12 and yOrg 0 prints 2.5E-10. data must hold at least
		/// 2*NumWords bytes, read as shorts in host byte order.
		/// </summary>
		unsafe void WriteWordData(System.IO.StreamWriter sw, byte[] data, ulong NumWords, double yInc, double yOrg, double xOrg)
		{
			sw.WriteLine("XInc:               8E-9");
			sw.WriteLine("XOrg: " + Evaluator.FormatSci(xOrg));
			sw.WriteLine("XUnits: second");
			sw.WriteLine("YUnits: second");
			sw.WriteLine("Data:");

			fixed(byte  *pdata = data)
			{
				short *wordData = (short*)pdata;

				for( ulong i = 0; i < NumWords; i++ )
				{
					sw.WriteLine( string.Format("{0:g}",(((double)(*(wordData+i))*yInc)+yOrg)) );								
				}
			}
		}
		/* Flip the hole value from DSO-X to smooth out the lines */
		unsafe ulong MakeWordDataUnholy(ulong NumWords, double yInc)
		{
			// Compacts the non-hole words of Data to its front and returns how many remain;
			// writing at newsize never overwrites an unread word because newsize never exceeds i.
			ulong result = 0;
			// The period is 8 ns expressed in word counts; e.g. yInc 1e-12 gives period 8000 and
			// half_period 4000.
			short period = (short)(8.0e-9/yInc);
			short half_period = (short)(period/2);
			double offset = 0;
			fixed( byte * pdata=Data)
			{
				ulong newsize = 0;
				short *wordData = (short*)pdata;
				double prevJitter = *wordData;
				for( ulong i = 0; i < NumWords; i++ )
				{
					if( *(wordData+i) != HOLE_VALUE )
					{
						double jitter = *(wordData+i);
						if( newsize > 0 )
						{
							if( jitter-prevJitter > half_period )
								offset -= period;
							if( jitter-prevJitter < -half_period )
								offset += period;
						}
				
						*(short*)(wordData+newsize) = (short)( jitter + offset );
						prevJitter = jitter;
						newsize ++;
						result = newsize;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Reads one acquisition of Source as LSB-first WORD data, two bytes at a time, and writes
		/// each kept, unwrapped word to BW; it returns the number of words written. It also loads
		/// the x and y scaling into the mX/mY fields, which ImplementPerformStep later uses for the
		/// header.
		/// </summary>
		[CLSCompliant(false)]
		public unsafe ulong ReadData(BinaryWriter BW, Sicl IO, string Source, double MeasRate)
			{
			ulong howMuchIGot = 0;
			int numPoints = 0;

			Stream stream = null;
			Exception e = null;
			SiclReadStream siclStream;

			try
			{
				IO.Output(":WAVeform:FORMat WORD");
				IO.Output(":WAVeform:BYTeorder LSBFirst");
				IO.Output(":WAVeform:SOURce " + Source);

				Utils.GetVoltageConversionFactors( Source, IO, ref mYInc, ref mYOrg, ref mXInc, ref mXOrg );			
				
				// A byte count taken from the block header; the loop below consumes exactly this
				// many bytes.
				howMuchIGot = mSetupDataTransfer(IO);
				siclStream = new SiclReadStream( IO );
				// Buffering lets the two-byte reads be served from CHUNK_SIZE blocks rather than
				// from single instrument reads.
				stream = new BufferedStream(siclStream, CHUNK_SIZE);

				ulong NUM_BYTES = 2;
				byte [] buffer = new byte[NUM_BYTES];
				bool done = false;

				fixed(byte* cbuf = buffer)
				{
					// values are samples from the waveform
					double currentJitter;
					short currentWord;
					// One measurement interval in word counts; e.g. MeasRate 1e8 and mYInc 1e-12
					// give period 10000 and half_period 5000.
					short period = (short)(1.0/MeasRate/mYInc);
					short half_period = (short)(period/2);

					ulong bytesReadCount = 0;
					while ( bytesReadCount < howMuchIGot )
					{						
						short* xyData = (short*)cbuf;
						int bytesRead = stream.Read( buffer, 0, (int)NUM_BYTES );
						if( bytesRead == 0 )
						{
							done = true;
							break;												
						}
						if( *xyData != HOLE_VALUE )
						{
							numPoints ++; 
							currentJitter = *xyData;
							if( mFirstPoint )
							{
								mFirstPoint = false;
							}
							else
							{
								// Raw samples are compared, and a jump over half a period counts
								// as a wrap; e.g. previous 4900, current -4900 gives -9800 <
								// -5000, so the offset grows by 10000 and the written word is
								// 5100.
								if( currentJitter-mPrevJitter > half_period )
									mCurrentOffsetQ -= period;
						
								if( currentJitter-mPrevJitter < -half_period )
									mCurrentOffsetQ += period;
							}
							currentWord = (short)(currentJitter + mCurrentOffsetQ);
							if( currentWord > mMaxWord )
								mMaxWord = currentWord;
							else if( currentWord < mMinWord )
								mMinWord = currentWord;
							mPrevJitter = currentJitter;

							BW.Write(currentWord);
							// The checksum uses the raw bytes as received, before the unwrap
							// offset is applied.
							mDataCheckSum += (byte)(buffer[0]);
							mDataCheckSum += (byte)(buffer[1]);
						}
						// Hole words still advance the byte count, so the loop ends after the full
						// block.
						bytesReadCount += NUM_BYTES;
					}
				}

				if( !done )
				{
					/* THere is something about the termination character length in our data	*/
					/* We think that we have to  guess every thing's size because the termination*/
					/* character updates after we are done querying the size */
					AppDebug.Trace( "\n\nReading Termination Guy\n" );
					stream.Read( buffer, 0, 1 );
				}
			}
			catch( Exception except )
			{
				// The exception is held and rethrown after finally, so the stream is closed first.
				e = except;
			}
			finally
			{
				if( stream != null )
					stream.Close();
			}
			if( e != null )
				throw e;

			// howMuchIGot/2 words times mXInc is the time span of the block; e.g. 20000 bytes at
			// XInc 1e-8 gives 1e-4. Each call overwrites these variables, so the last
			// acquisition's values remain.
			Eval.SetVar(BaseOutputVariable + "_TrendXRange", mXInc*howMuchIGot/2 );
			Eval.SetVar(BaseOutputVariable + "_TrendXPosition", 0.0 );

			return (ulong)numPoints;
		}

		#region ITestStep Members

		/// <summary>
		/// Returns true only when the TIME_CAPTURED path completes; user cancellation propagates,
		/// and any other exception is reported and gives false.
		/// </summary>
		public override bool ImplementPerformStep()
		{
			bool retVal = false;

			// Resets unwrap, min/max and checksum state so nothing carries over from an earlier
			// run of this step.
			mMaxWord = short.MinValue+1;
			mMinWord = short.MaxValue ;
			mPrevJitter = 0.0;
			mCurrentOffsetQ = 0.0;
			mFirstPoint = true;
			mDataCheckSum = 0;

			mMaxWord = short.MinValue+1;
			mMinWord = short.MaxValue;			
			
			mXOrg = 0;
			mXInc = 0;
			mYOrg = 0;
			mYInc = 0;
			FileStream sourceFileStream = null;
			BinaryWriter outStream = null;
			try
			{	
				Sicl IO = IOManager.I.GetConnection();

				double measRate = 0;
				this.TranslateParam( this.ExpectedMeasRate, ref measRate );

				string outputFunction = "";
				this.TranslateParam( this.OutputFunction, ref outputFunction );
	
				string outputWaveform = "";
				this.TranslateParam( this.OutputWaveform, ref outputWaveform );

				string mTrendFunction = "";
				this.TranslateParam( this.MTrendFunction, ref mTrendFunction );

				this.TranslateParam( this.BothEdges, ref this.mRealBothEdges );

				this.FireStatusChanged("Analyzing Jitter...","",this.mStatusInfo);
				if( mTrendFunction != null && mTrendFunction != "" )
				{
					IO.Output(":MEAS:JITTER:TREND ON");
					IO.Output(":"+mTrendFunction+":MAGNIFY MTREND");
					IO.Output(":"+mTrendFunction+":DISP ON");
				}

				switch( RunUntil)
				{
					case MTrendRunUntilType.POINTS:
						throw new Exception("");
					case MTrendRunUntilType.TIME_CAPTURED:
						double runLimit = 0;
						this.TranslateParam( this.RunLimit, ref runLimit );
						// The chunk size defaults to the current memory depth and is replaced by
						// the maximum jitter depth when UseMaxMemDepth is set.
						double mtChunkPoints =  double.Parse(IO.Query(":ACQ:POINTS?") );
						if( this.UseMaxMemDepth )
						{
							mtChunkPoints = Utils.SetMaxJitterMemDepth( IO, measRate, this.mRealBothEdges );
						}
						
						double sampleRate =  double.Parse(IO.Query(":ACQ:SRATE?"));
						double acqRange = mtChunkPoints * 1.0/sampleRate;
						// Truncated count of full acquisitions; e.g. runLimit 1.01e-4 s, 1e6
						// points at 4e10 Sa/s gives acqRange 2.5e-5 s and repCount 4.
						int repCount = (int)(runLimit/acqRange);

						if( this.StoreTrend )
							IO.Output("TIM:RANGE "+Evaluator.FormatSci(acqRange));
						/* General Setup */
						Directory.CreateDirectory(Settings.GetInstance().ApplicationDataAppDir);
						string fileName = Path.Combine(Settings.GetInstance().ApplicationDataAppDir, this.BaseOutputVariable + "_mtrend.wfm");
						// Create the file if it doesn't already exist
						if ( !File.Exists ( fileName ) ) 
						{ 
							// FileMode.Truncate below requires an existing file, so an empty one
							// is created first.
							FileStream fs = File.Create(fileName);
							fs.Close();
						}

						sourceFileStream = new FileStream(fileName, FileMode.Truncate, FileAccess.Write, FileShare.Read, INITIAL_BUF_SIZE);
						WfmFileWriter sourceWWriter = new WfmFileWriter( sourceFileStream );
						sourceWWriter.WriteHeader();
						// A placeholder header is written and the stream is placed at the data
						// start, so the BinaryWriter appends words after it; the header is
						// rewritten at the end.
						sourceWWriter.SeekToDataStart();
						outStream = new BinaryWriter(sourceFileStream);

						ulong totalpoints = 0;
						this.mDataCheckSum = 0;
						this.FireStatusChanged("Analyzing Jitter","Analyzing Jitter",null,true);

						/* This is the data transfer loop */
						for( int i = 0; i < repCount; i++ )
						{
							// *OPC? blocks until the digitize completes, so ReadData sees the
							// finished acquisition.
							IO.Query(":DIG;*OPC?");
							if( this.StoreTrend )
							{
								totalpoints += this.ReadData(outStream,IO,mTrendFunction,measRate);
							}

							// Peak-to-peak of the unwrapped words seen so far, in seconds.
							double estimatedPkPkJitter = Math.Abs( this.mMaxWord - this.mMinWord )*this.mYInc;

							this.FireStatusChanged( "Analyzed "+String.Format("{0:0.0}",((i+1)*acqRange/runLimit*100))+"% of "+
								String.Format("{0,0}",(runLimit*1000.0)) + "ms, "+"Estimated Pk-Pk Jitter= "+String.Format("{0:0.0} ps",(estimatedPkPkJitter*1e12)),
								"Analyzing Jitter", null, true );
							this.CheckForCancel();
						}

						/* Finish off with any leftover points */
						double leftOverRange = runLimit-(repCount*acqRange);
						// Continuing the example, 1.01e-4 - 4*2.5e-5 leaves 1e-6 s, i.e. 40000
						// points at 4e10 Sa/s.
						double leftOverPoints = leftOverRange * sampleRate;
						if( leftOverPoints > 0 )
						{
							// Sets the memory depth to the leftover points, so this final
							// acquisition covers the remaining time.
							IO.Query(":CDIS;:ACQ:POINTS " + leftOverPoints + ";:DIG;*OPC?" );
							if( this.StoreTrend )
							{
								totalpoints += this.ReadData(outStream,IO,mTrendFunction,measRate);
							}
						}
						this.FireStatusChanged( "Storing Jitter Data...","",this.mStatusInfo );

						/* Write Header */
						if( this.StoreTrend )
						{
							sourceWWriter.SetDataCheckSum( mDataCheckSum );
							sourceWWriter.WriteHeader();

							double minXValue = 0;
							// Points are spaced 1/measRate apart; e.g. 1001 points at 1e8 give
							// 1e-5 s.
							double maxXValue = (totalpoints-1)/measRate;
							sourceWWriter.SetMaxPt( (int)totalpoints-1);
							sourceWWriter.SetXInc(1.0/measRate);
							sourceWWriter.SetXOrg(0);
							sourceWWriter.SetYInc(this.mYInc);
							sourceWWriter.SetYOrg(this.mYOrg);
							sourceWWriter.SetYUnits(WfmFileWriter.eBaseUnits.SECOND);
							sourceWWriter.SetXUnits(WfmFileWriter.eBaseUnits.SECOND);

							/* In the wfm */
							double maxYValue = this.mMaxWord*this.mYInc + this.mYOrg;
							double minYValue = this.mMinWord*this.mYInc + this.mYOrg;
							double yDispOrg = (maxYValue + minYValue)/2.0;
							// The span is enlarged by 8/6 for margin; e.g. max 50 ps and min -10
							// ps give origin 20 ps and range 80 ps.
							float yDispRange = (float)(Math.Abs(maxYValue-minYValue)*8.0/6.0);

							/* In the function */
							double xDispOrg = (maxXValue+minXValue)/2.0;
							float xDispRange = (float)maxXValue;
							AppDebug.Trace("MaxYValue "+maxYValue );
							AppDebug.Trace("MinYValue "+minYValue );
							AppDebug.Trace("YDispOrg "+yDispOrg );
							AppDebug.Trace("YDispOrg "+yDispRange );

							/* Apply the scaling to the WFM Header*/
							sourceWWriter.SetYDispOrg(yDispOrg);
							sourceWWriter.SetYDispRange(yDispRange);
							sourceWWriter.SetXDispOrg(xDispOrg);
							sourceWWriter.SetXDispRange(xDispRange);				

							sourceWWriter.WriteHeader();
							// Closing flushes all words and the header to disk before the scope
							// loads the file.
							outStream.Close();
							outStream = null;

							if( outputWaveform != "" )
							{
								IO.Output(":MEAS:JITTER:TREND OFF");

								if( this.ShowHistogram && outputFunction == "" )
									throw new Exception("No Output function specified");

								// Setup displays --------------------------------------------------------------
								for (int chan=1; chan<= 4; chan++)
									IO.Output(":CHAN"+chan+":DISP OFF");
								IO.ClearErrorQueue();


								// Loads the finished file into the output waveform, then applies
								// the same display origin and ranges written to the header.
								string cmd = ":DISK:LOAD \""+fileName+"\", "+outputWaveform;
								IO.Output(cmd);
								AppDebug.Trace("Sent Cmd: " + cmd );

								/* In the Function */
								double xDispOrgCenter = (maxXValue+minXValue)/2.0;
								IO.Output(":"+outputWaveform+":XOFFSET "+Evaluator.FormatSci( xDispOrgCenter ));
								IO.Output(":"+outputWaveform+":XRANGE "+Evaluator.FormatSci( xDispRange ));
								IO.Output(":"+outputWaveform+":YOFFSET "+Evaluator.FormatSci( yDispOrg ));
								IO.Output(":"+outputWaveform+":YRANGE "+Evaluator.FormatSci( yDispRange ));
								
								if( this.ShowHistogram )
								{
									if( outputFunction == "" )
										throw new Exception("No Output function specified");

									IO.Output(":"+outputWaveform+":DISP OFF");
									IO.Output(":"+outputFunction+":MAGNIFY "+outputWaveform);
									IO.Output(":"+outputFunction+":DISP ON");
									IO.Output(":"+outputFunction+":HORIZONTAL:POSITION "+Evaluator.FormatSci(xDispOrgCenter));
									IO.Output(":"+outputFunction+":HORIZONTAL:RANGE "+Evaluator.FormatSci(xDispRange));
									IO.Output(":"+outputFunction+":VERTICAL:OFFSET "+Evaluator.FormatSci(yDispOrg));
									IO.Output(":"+outputFunction+":VERTICAL:RANGE "+Evaluator.FormatSci(yDispRange));

									// The histogram runs on the function's vertical axis, windowed
									// on that function, and the final query reads its
									// peak-to-peak.
									IO.CheckOutput(":HIST:MODE WAV");
									IO.Output(":HIST:AXIS VERTICAL");
									IO.Output(":HIST:SCALE:SIZE 2");
									IO.Output(":HIST:WINDOW:SOURCE "+outputFunction);
									IO.Output(":HIST:WINDOW:LLIMIT -100");
									IO.Output(":HIST:WINDOW:RLIMIT 100");
									IO.Output(":HIST:WINDOW:TLIMIT 10");
									IO.Output(":HIST:WINDOW:BLIMIT -10");
									IO.Query(":MEAS:HIST:PP?");
								}
							}
						}
						retVal = true;
						break;
					default:
						throw new Exception("");
				}
			}
			catch( RalroTra.Utilities.UserCancelledTestException e )
			{
				// Rethrown so cancellation leaves the step instead of being reported as an error.
				throw e;
			}
			catch( Exception e )
			{
				AppDebug.DoException(e, "Error (Filtering Jitter Data).");
			}
			finally
			{
				// Closes the file on paths that skipped the close above, such as an exception or
				// StoreTrend being false.
				if( outStream != null )
					outStream.Close( ) ;
			}
			return retVal;
		}
		#endregion
	}
}
