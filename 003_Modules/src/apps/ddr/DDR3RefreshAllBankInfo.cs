using System;

namespace Agilent.Logic.Apps.DDR
{
	/// <summary>
	/// This class is used to perform the DDR3 test tRFCab and the calculations for the test tREFBW
	/// </summary>
	public class RefreshAllBankInfo
	{
		private const int NUM_REFRESHALLBANKS_TO_STORE=9; //!< Number of RefreshAllBanks to store. Only 9 are needed as tREFBW test allows for only 9 commands
		private int m_nCurIndexRefreshAllBankInfo; //!< Current index to the array storing information regarding a RefreshAllBank Command
		private double m_tREFBW; //!< tREFBW that was user-defined.  Used in the calculations of the tREFBW test.
		private EventInfo[] m_sRefreshAllBankInfo; //!< Array to store information regarding a RefreshAllBank Command 
		private double m_tRFCab; //!< tRFCab that was user-defined.  Used in the tRFCab Test

		public RefreshAllBankInfo(double tREFBW, double tRFCab)
		{
			m_nCurIndexRefreshAllBankInfo = 0;
			m_sRefreshAllBankInfo = new EventInfo[NUM_REFRESHALLBANKS_TO_STORE];
			m_tREFBW = tREFBW;
			m_tRFCab = tRFCab;
		}

		private int GetNextIndex()
		{
			if(m_nCurIndexRefreshAllBankInfo < (NUM_REFRESHALLBANKS_TO_STORE - 1))
			{
				return m_nCurIndexRefreshAllBankInfo + 1;
			}
			else
			{
				return 0;
			}
		}

		private int GetOldestEntryIndex()
		{
			return GetNextIndex();
		}

		private void IncrementIndex()
		{
			m_nCurIndexRefreshAllBankInfo = GetNextIndex();
		}

		/// <summary>
		/// Method that does the tRFCab test
		/// </summary>
		/// <param name="curTime">Current time of analysis</param>
		/// <param name="curState">Current state of analysis</param>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <param name="diffStates">Time difference between states that was calcualted</param>
		/// <returns></returns>
		public ETestResult TesttRFCab(double curTime, UInt32 curState, out double diffTime, out UInt32 diffStates)
		{
			diffTime = 0;
			diffStates = 0;

			if(!m_sRefreshAllBankInfo[m_nCurIndexRefreshAllBankInfo].bIsValid)
			{
				return ETestResult.NO_TEST_PERFORMED;
			}
			diffTime = curTime - m_sRefreshAllBankInfo[m_nCurIndexRefreshAllBankInfo].dTime;
			diffStates = curState - m_sRefreshAllBankInfo[m_nCurIndexRefreshAllBankInfo].nState;
			if((curTime - m_tRFCab) < m_sRefreshAllBankInfo[m_nCurIndexRefreshAllBankInfo].dTime)
			{
				return ETestResult.FAILED;
			}
			return ETestResult.PASSED;
		}

		/// <summary>
		/// Method that checks whether the two events needed to do the tREFBW test are present
		/// </summary>
		/// <returns></returns>
		private bool CanCheckBW()
		{
		   if(m_sRefreshAllBankInfo[m_nCurIndexRefreshAllBankInfo].bIsValid && m_sRefreshAllBankInfo[GetOldestEntryIndex()].bIsValid)
		   {
			   return true;
		   }
		   return false;
		}

		/// <summary>
		/// Method that does the actual tREFBW test 
		/// </summary>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <param name="diffStates">Time difference between states that was calcualted</param>
		/// <returns></returns>
		private ETestResult TestBW(out double diffTime, out UInt32 diffStates)
		{
			diffTime = 0;
			diffStates = 0;
		
			if(!CanCheckBW())
			{
				return ETestResult.NO_TEST_PERFORMED;
			}
			diffTime = m_sRefreshAllBankInfo[m_nCurIndexRefreshAllBankInfo].dTime - m_sRefreshAllBankInfo[GetOldestEntryIndex()].dTime;
			diffStates = m_sRefreshAllBankInfo[m_nCurIndexRefreshAllBankInfo].nState - m_sRefreshAllBankInfo[GetOldestEntryIndex()].nState;
			if(diffTime < m_tREFBW)
			{
				return ETestResult.FAILED;
			}
			return ETestResult.PASSED;
		}

		/// <summary>
		/// Method that stores the events needed to perform the tREFBW test.  If 9 events are found and the tREFBW
		/// test is able to be performed, it is done and the result is returned
		/// </summary>
		/// <param name="curTime">Current time of analysis</param>
		/// <param name="curState">Current state of analysis</param>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <param name="diffStates">Time difference between states that was calcualted</param>
		/// <returns>Whether or not the test was preformed and/or passed</returns>
		public ETestResult StoreRefreshCommandAndTestBW(double curTime, UInt32 curState, out double diffTime, out UInt32 diffStates)
		{
			IncrementIndex();
			m_sRefreshAllBankInfo[m_nCurIndexRefreshAllBankInfo].bIsValid = true;
			m_sRefreshAllBankInfo[m_nCurIndexRefreshAllBankInfo].dTime = curTime;
			m_sRefreshAllBankInfo[m_nCurIndexRefreshAllBankInfo].nState = curState;
			return TestBW(out diffTime, out diffStates);
		}
	}
}
