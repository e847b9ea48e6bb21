using System;

namespace Agilent.Logic.Apps.DDR
{
	/// <summary>
	/// This class is used to perform the DDR3 test tRFCpb and the calculations for the test tREFW
	/// </summary>
	public class RefreshPerBankInfo
	{
		/// \var m_perBankRefresh 
		/// \brief Stores information about the RefreshPerBank commands received
		/// The number of commands needed to be stored is a user defined number.  For 8, 16, and 32 banks, the user has the
		/// choice to make this 9, 18, or 36, respectively.  As the user should see no difference other than processing time, 
		/// this value should be left at 9, 18, 36 for 8, 16, and 32 banks, respectively.  The array is a 3-D array used as
		/// opposed to a vector of structs to keep track of RefreshPerBank commands per rank/per bank.  Doing so allows for the tREFW 
		/// value to be taken individually per rank/per bank, which allows for tighter timing checks.  If a 2-D array or vector of structs 
		/// were chosen, then the commands of all ranks and banks would be stored in the same location which would essentially multiply 
		/// the frequency
		private EventInfo[,,] m_perBankRefresh;
		private int[,] m_nCurIndex; //!< Holds the current index for the m_perBankRefresh array.  As the array is a 3-D array for better time-based accuracy, this also uses a 2-D array 
		private int m_nNumRanks; //!< Variable to store the number of ranks, used throughout the class
		private int m_nNumBanks; //!< Variable to store the number of banks, used throughout the class
		private int m_nNumCommandsToStore; //!< The number of commands that are to be stored
		private double m_tStartTimeOfTrace; //!< Stores the start time of the trace; used to determine whether a tREFW test can be run
		private bool m_bStartTimeSet; //!< Holds whether the start time has been stored, as the StoreStartTimeOfTrace needs to be called before hand
		private bool m_bCanDoTest; //!< Value that is set once there is more than tREFW worth of info seen, this allows testing to go into effect
		private double m_tREFW; //!< tREFW value that was user-defined; this has been confirmed to be proper timing
		private double m_tRFCpb; //!< tRFCpb value that was user-defined; this has been confirmed to be proper timing

		/// <summary>
		/// Constructor used to initialize the member variables stored within this class
		/// </summary>
		/// <param name="nNumRanks">Number of ranks currently being used in trace</param>
		/// <param name="nNumBanks">Number of banks currently being used in trace</param>
		/// <param name="nNumCommandsToStore">Number of commands that should be stored (for 8, 16, and 32 banks, it is the standard to set this is 9 18, and 36, respectively</param>
		/// <param name="tREFW">User-defined tREFW value that will be used in both user notifications and tREFW test</param>
		/// <param name="tRFCpb">User-defined tRFCpb value that will be used in tRFCpb test</param>
		public RefreshPerBankInfo(int nNumRanks, int nNumBanks, int nNumCommandsToStore, double tREFW, double tRFCpb)
		{
			m_tREFW = tREFW;
			m_bStartTimeSet = false;
			m_bCanDoTest = false;
			m_nNumRanks = nNumRanks;
			m_nNumBanks = nNumBanks;
			m_nNumCommandsToStore = nNumCommandsToStore;
			m_tRFCpb = tRFCpb;
			m_perBankRefresh = new EventInfo[nNumRanks,nNumBanks, nNumCommandsToStore];
			m_nCurIndex = new int[nNumRanks, nNumBanks];

			// Field initialization
			for(int i = 0; i < nNumRanks; i++)
			{
				for(int j = 0; j < nNumBanks; j++)
				{
					m_nCurIndex[i,j] = (nNumCommandsToStore - 1);
					for(int k = 0; k < nNumCommandsToStore; k++)
					{
						m_perBankRefresh[i,j, k].bIsValid = false;
					}
				}
			}
		}

		private int GetOldestEntryIndex(int nRank, int nBank)
		{
			return GetNextIndex(nRank, nBank);
		}
		
		private int GetNextIndex(int nRank, int nBank)
		{
			if(m_nCurIndex[nRank, nBank] == (m_nNumCommandsToStore - 1))
			{
				return 0;
			}
			return (m_nCurIndex[nRank, nBank] + 1);
		}

		private void IncrementRankBankIndex(int nRank, int nBank)
		{
			m_nCurIndex[nRank, nBank] = GetNextIndex(nRank, nBank);
		}

		private int IncrementIndex(int nIndex)
		{
			if(nIndex == (m_nNumCommandsToStore - 1))
			{
				return 0;
			}
			return (nIndex + 1);
		}

		private int SubtractFromIndex(int nIndex, int nAmountToSubtract)
		{
			if(nIndex >= nAmountToSubtract)
			{
				return (nIndex - nAmountToSubtract);
			}
			return (m_nNumCommandsToStore - (nAmountToSubtract - nIndex));
		}

		/// <summary>
		/// Method used to do the tRFCpb test
		/// </summary>
		/// <param name="nRank">Rank that is associated with the principal Write command in trace</param>
		/// <param name="nBank">Bank that is associated with the principal Write command in trace</param>
		/// <param name="curTime">Current time of analysis</param>
		/// <param name="curState">Current state of analysis</param>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <param name="diffStates">Time difference between states that was calcualted</param>
		/// <returns>Whether or not the test was performed and/or passed</returns>
		public ETestResult TesttRFCpb(int nRank, int nBank, double curTime, UInt32 curState, out double diffTime, out UInt32 diffStates)
		{
			diffTime = 0;
			diffStates = 0;

			int nIndex = m_nCurIndex[nRank, nBank];
			if(!m_perBankRefresh[nRank, nBank, nIndex].bIsValid)
			{
				return ETestResult.NO_TEST_PERFORMED;
			}
			diffTime = curTime - m_perBankRefresh[nRank, nBank, nIndex].dTime;
			diffStates = curState - m_perBankRefresh[nRank, nBank, nIndex].nState;
			if((curTime - m_tRFCpb) < m_perBankRefresh[nRank, nBank, nIndex].dTime)
			{
				return ETestResult.FAILED;
			}
			return ETestResult.PASSED;
		}

		/// <summary>
		/// Method used to determine if at least a tREFW amount of time has passed in regards to when the trace began
		/// </summary>
		/// <param name="curTime">Current time of analysis</param>
		/// <returns>Whether or not at least tREFW has passed since the trace has started</returns>
		private bool CanDoTREFWTest(double curTime)
		{
			if(m_bCanDoTest)
			{
				return true;
			}

			if(!m_bStartTimeSet)
			{
				return false; //m_tStartTimeOfTrace has not been set
			}
			if((curTime - m_tREFW) >= m_tStartTimeOfTrace)
			{
				m_bCanDoTest = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Method used to determine if a particular RefreshPerBank command is within the tREFW window
		/// </summary>
		/// <param name="nRank">Rank that is currently being tested</param>
		/// <param name="nBank">Bank that is currently being tested</param>
		/// <param name="nIndex">Index to analyze whether or not the command is within the tREFW window</param>
		/// <param name="curTime">Current time of analysis</param>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <returns></returns>
		private bool EntryIsWithinTREFW(int nRank, int nBank, int nIndex, double curTime, out double diffTime)
		{
			if(!m_perBankRefresh[nRank, nBank, nIndex].bIsValid)
			{
				diffTime = (m_tREFW + (m_tREFW/8)); // this is done just to have the verbose log show additional info other than a 0
				return false; // command was never encountered in the trace
			}
			diffTime = curTime - m_perBankRefresh[nRank, nBank, nIndex].dTime;
			if((curTime - m_tREFW)	> m_perBankRefresh[nRank, nBank, nIndex].dTime)
			{
				return false;
			}
			return true;
		}

		private int GetIndexDifference(int nNewerIndex, int nOlderIndex)
		{
			if(nNewerIndex > nOlderIndex)
			{
				return (nNewerIndex - nOlderIndex);
			}
			else
			{
				return (m_nNumCommandsToStore + nNewerIndex - nOlderIndex);
			}
		}

		/// <summary>
		/// Method that determines whether the number of RefreshPerBank commands is correct in regard to the tREFW window
		/// </summary>
		/// <param name="nRank">Rank that is currently being tested</param>
		/// <param name="nBank">Bank that is currently being tested</param>
		/// <param name="nCurState">>Current state of analysis</param>
		/// <param name="curTime">Current time of analysis</param>
		/// <param name="selfRefreshInfo">Used to determine the amount of time spent in self refresh; used to allow for a immediate self refresh exit</param>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <param name="diffStates">Time difference between states that was calcualted</param>
		/// <returns></returns>
		public ETestResult TestNumRefreshCommandsInTREFW(int nRank, int nBank, UInt32 nCurState, double curTime, SelfRefreshIntervalInfo selfRefreshInfo,  out UInt32 diffStates, out double diffTime)
		{
			diffTime = 0;
			diffStates = 0;
			if(!CanDoTREFWTest(curTime))
			{
				return ETestResult.NO_TEST_PERFORMED;
			}
			double tTimeInSelfRefreshDuringWindow = selfRefreshInfo.GetSelfRefreshTimeWithinTimeInterval(curTime - m_tREFW, curTime);
            int nNewNumCom = (int)((double)m_nNumCommandsToStore * ((m_tREFW - tTimeInSelfRefreshDuringWindow) / m_tREFW));

		    if(nNewNumCom == 0)
		    {
			    return ETestResult.PASSED;
		    }
		    int index = m_nCurIndex[nRank, nBank];
		    int oldestEntryIndex = SubtractFromIndex(index, (nNewNumCom - 1));
		    if(EntryIsWithinTREFW(nRank, nBank, oldestEntryIndex, curTime, out diffTime))
		    {
			    return ETestResult.PASSED;
		    }
		    return ETestResult.FAILED;

		}
     
		/// <summary>
		/// Method that stores the RefreshPerBank commands as they are encountered in the trace
		/// </summary>
		/// <param name="nRank">Rank that is currently being tested</param>
		/// <param name="nBank">Bank that is currently being tested</param>
		/// <param name="dTime">Time value at which the RefreshPerBank command occured in the trace</param>
		/// <param name="nState">State value at which the RefreshPerBank command occured in the trace</param>
		public void StoreRefreshCommand(int nRank, int nBank, double dTime, UInt32 nState)
		{
			IncrementRankBankIndex(nRank, nBank);
			int index = m_nCurIndex[nRank, nBank];
			m_perBankRefresh[nRank, nBank, index].bIsValid = true;
			m_perBankRefresh[nRank, nBank, index].nState = nState;
			m_perBankRefresh[nRank, nBank, index].dTime = dTime;
		}

		/// <summary>
		/// Method that stores the start time of the trace; used to see what the difference in 
		/// time (diffTime) is between the current time and the first state in the trace
		/// </summary>
		/// <param name="tTraceStartTime">Start time of trace</param>
		public void StoreStartTimeOfTrace(double tTraceStartTime)
		{
			m_tStartTimeOfTrace = tTraceStartTime;
			m_bStartTimeSet = true;
		}
	}
}
