/*
 * Configures and runs an oscilloscope mask test over the shared scope connection. It sets the
 * run-until mode, then loops: it digitizes, polls the mask-test counters and stops on the waveform
 * limit or on the chosen failure condition. The step's result comes from whether failed waveforms
 * were seen or whether a failure condition ended the loop. Any exception is reported through
 * AppDebug and leaves the result false.
 */
using System;
using RalroTra;

namespace TestStepLib.Steps
{
	public class MaskRunUntilStep : TestStep
	{
		/// <summary>
		/// Text translated by TranslateParam into the number sent with the TIME or WAVEFORMS run
		/// mode and compared with the waveform count.
		/// </summary>
		public string RunUntilLimit;
		public RunUntilType RunUntil = RunUntilType.Forever;
		public bool StopOnFailure = false;		
		/// <summary>
		/// Chooses which polled counter result ends the acquisition loop early.
		/// </summary>
		public StopOnFailureType StopOnFailureCondition = StopOnFailureType.AnyWaveformFailsAny;
        /// <summary>
        /// Chooses how the step's pass/fail result is derived after the loop.
        /// </summary>
        public FailConditionType StepFailureCondition = FailConditionType.AnyWaveformsFailures;
		
		public MaskRunUntilStep()
		{
		}

		public override bool ImplementPerformStep()
		{
			bool success = false;


			try
			{
				// Attempt to communicate with scope...
				Sicl ScopeIO = IOManager.I.GetConnection();
				double limit = 0.0;
				TranslateParam(RunUntilLimit, ref limit);

				switch (RunUntil)
				{
					case RunUntilType.Time:
						ScopeIO.Output(":MTES:RUMODE TIME, " + limit);
						break;
					case RunUntilType.Waveforms:
						ScopeIO.Output(":MTES:RUMODE WAVEFORMS, " + limit);
						break;
					// The default label shares the Forever branch, so any other value sends
					// FOREVER.
					default:
					case RunUntilType.Forever:
						ScopeIO.Output(":MTES:RUMODE FOREVER");
						break;
				}

				string nRegS = ScopeIO.Query(":MTES:NREGIONS?");
				// Parsed as float and then truncated, so a reply such as "4.0" gives 4 regions.
				int nRegs = (int)float.Parse(nRegS);

				FireStatusChanged("Acquiring Signal.  Please Wait...", "Acquiring Signal...", mStatusInfo);


				int failures = 0;
				ScopeIO.Output(":MTES:START");
				ScopeIO.Output(":DIG");
				bool bAnyHits = false;
				bool stillRunning = true;
				int[] failsThisWaveform = new int[24];
				for (int i = 0; i < 24; i++)
				{
					failsThisWaveform[0] = 0;
				}
				float lastWaveforms = 0.0f;
				// Each pass checks for cancellation and the stop conditions, then starts the next
				// acquisition at the end.
				for (;;)
				{
					CheckForCancel();
					bool stop = false;
					switch (RunUntil)
					{
						case RunUntilType.Time:
							throw new Exception("Run Until Time not yet implemented");
						case RunUntilType.Waveforms:
							{
								string strWaveforms = ScopeIO.Query(":MTES:COUNT:WAVEFORMS?");
								float fWaveforms = float.Parse(strWaveforms);
								// The comparison is strict: with a limit of 100, the loop ends
								// only once the count read back exceeds 100.
								stop = fWaveforms > limit;
							}
							break;
						case RunUntilType.Forever:
							break;
					}

					if (stop == true)
					{
						break;
					}

					string strFWaveforms = ScopeIO.Query(":MTES:COUNT:FWAVEFORMS?");
					float fFWaveforms = float.Parse(strFWaveforms);

					// In this mode the loop ends when the failed-waveform count matches the
					// previous poll. For example, 3 followed by 3 stops it, and 0 on the first
					// pass stops it at once because lastWaveforms starts at 0. bAnyHits is never
					// set in this mode.
					if (StopOnFailureCondition == StopOnFailureType.AnyWaveformPassesAll)
					{
						if (fFWaveforms == lastWaveforms)
						{
							break;
						}
						else
						{
							lastWaveforms = fFWaveforms;
						}
					}
					else if (fFWaveforms > 0)
					{
						bAnyHits = true;
					}

					switch (StopOnFailureCondition)
					{
						case StopOnFailureType.AnyWaveformFailsAny:
							if (fFWaveforms > 0)
							{
								stillRunning = false;
								stop = true;
							}
							break;
						case StopOnFailureType.AnyWaveformFailsAll:
							if (fFWaveforms > 0)
							{
								bool allChanged = true;
								// A region counts as changed only if its count is nonzero and
								// differs from the last poll. Counts {2,0} therefore keep the loop
								// running.
								for (int i = 0; i < nRegs; i++)
								{
									string fs = ScopeIO.Query(":MTES:COUNT:FAILURES? REGION"
										+ (i + 1));
									int iFails = (int)float.Parse(fs);
									if (iFails == 0 || failsThisWaveform[i] == iFails)
									{
										allChanged = false;
									}
									failsThisWaveform[i] = iFails;
									failures += iFails;
								}
								if (allChanged)
								{
									stillRunning = false;
									stop = true;
								}
							}
							break;
					}
					if (stop == true)
					{
						break;
					}
					ScopeIO.Output(":DIG");
				}
				success = true;



				// NoneFailedCondition passes only when a failure condition ended the loop.
				// NonePassedCondition uses the default rule, which passes only when no failed
				// waveform was seen.
				switch (StepFailureCondition)
				{
					case FailConditionType.AnyWaveformsFailures:
						success = !bAnyHits;
						break;
                    case FailConditionType.NoneFailedCondition:
						success = !stillRunning;
						break;
					default:
						success = !bAnyHits;
						break;
				}
			}
			catch (Exception e)
			{
			    AppDebug.DoException(e, "Error Performing Automated Mask Test.");
			}		
			return success;
		}

		public enum RunUntilType
		{
			Forever = 0,
			Waveforms = 1,
			Time = 2
		}

		public enum StopOnFailureType
		{
			AnyWaveformFailsAny = 0,
			AnyWaveformFailsAll = 1,
			AnyWaveformPassesAll = 2
		}
		
        public enum FailConditionType
        {
            AnyWaveformsFailures = 0,
            NoneFailedCondition = 1,
            NonePassedCondition = 2,
        }
	}
}
