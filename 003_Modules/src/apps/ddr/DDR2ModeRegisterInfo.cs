using System;

namespace Agilent.Logic.Apps.DDR
{
	/// <summary>
	/// A class that stores information for tZQCL, tZQCS, and tMRR of LPDDR2
	/// </summary>
	public class LPDDR2ModeRegisterInfo
	{
		public const int LONG_CAL = 0; //!< Value that corresponds to ZQ Calibration Long
		public const int SHORT_CAL = 1; //!< Value that corresponds to ZQ Calibration Short
        public const int INIT_CAL = 2; //!< Value that corresponds to ZQ Calibration Init
        public const int RESET_CAL = 3; //!< Value that corresponds to ZQ Calibration Reset
		public const int ANY_MRW = 4; //!< Value that corresponds to Mode Register Write
		public const int ANY_MRR = 5; //!< Value that corresponds to Mode Register Read
		public const int NUM_MR_COMMANDS_OF_INTEREST = 6; //!< Number of Mode Register commands that we are storing info for
		public EventInfo[] m_mostRecentCommand; //!< Array that holds the information about the 6 Mode Register commands we are storing info for used for tMRR
		public double m_tZQCL; //!< tZQCL value used for testing
		public double m_tZQCS; //!< tZQCS value used for testing
        public double m_tZQINIT; //!< tZQINIT value used for testing
        public double m_tZQRESET; //!< tZQRESET value used for testing
		public int m_nMRW; //!< tMRW value used for testing
		public int m_nMRR; //!< tMRR value used for testing

		/// Constructor which initializes the member variables of this class
		public LPDDR2ModeRegisterInfo(double tZQCL, double tZQCS, double tZQINIT, double tZQRESET, int nMRW, int nMRR)
		{
			m_mostRecentCommand = new EventInfo[NUM_MR_COMMANDS_OF_INTEREST];
			for(int i = 0; i < NUM_MR_COMMANDS_OF_INTEREST; i++)
			{
				m_mostRecentCommand[i].bIsValid = false; // Initially all commands are invalid and will be stored as encountered in trace
			}

			m_tZQCL = tZQCL;
			m_tZQCS = tZQCS;
            m_tZQINIT = tZQINIT;
            m_tZQRESET = tZQRESET;
			m_nMRW = nMRW;
			m_nMRR = nMRR;

		}

		// See SaveDramInfo.cs for how value of commandType is determined
		public void	AddModeRegisterCommand(int commandType, double time, UInt32 stateNum)
		{
			if(commandType >= NUM_MR_COMMANDS_OF_INTEREST || commandType < 0)
			{
				return;
			}
			m_mostRecentCommand[commandType].bIsValid = true;
			m_mostRecentCommand[commandType].nState = stateNum;
			m_mostRecentCommand[commandType].dTime = time;
			if(commandType != ANY_MRW && commandType != ANY_MRR)
			{
				m_mostRecentCommand[ANY_MRW].bIsValid = true;
				m_mostRecentCommand[ANY_MRW].nState = stateNum;
				m_mostRecentCommand[ANY_MRW].dTime = time;
			}
		}

		/// <summary>
		/// Method that tests whether the timing of a ZQCL command is satisfied
		/// </summary>
		/// <param name="curTime">Current time of analysis</param>
		/// <param name="curState">Current state of analysis</param>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <param name="diffStates">Time difference between states that was calcualted</param>
		/// <returns>Whether or not a ZQCL test was performed</returns>
		public ETestResult DoZQCLTest(double curTime, UInt32 curState, out double diffTime, out UInt32 diffStates) //see SaveDramInfo on what CommandType means
		{
			return DoTimeTest(LONG_CAL, m_tZQCL, curTime, curState, out diffTime, out diffStates);
		}

		/// <summary>
		/// Method that tests whether the timing of a ZQCS command is satisfied
		/// </summary>
		/// <param name="curTime">Current time of analysis</param>
		/// <param name="curState">Current state of analysis</param>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <param name="diffStates">Time difference between states that was calcualted</param>
		/// <returns>Whether or not a ZQCS test was performed</returns>
		public ETestResult DoZQCSTest(double curTime, UInt32 curState, out double diffTime, out UInt32 diffStates) //see SaveDramInfo on what CommandType means
		{
			return DoTimeTest(SHORT_CAL, m_tZQCS, curTime, curState, out diffTime, out diffStates);
		}

        /// <summary>
        /// Method that tests whether the timing of a ZQCInit command is satisfied
        /// </summary>
        /// <param name="curTime">Current time of analysis</param>
        /// <param name="curState">Current state of analysis</param>
        /// <param name="diffTime">Time difference that was calculated</param>
        /// <param name="diffStates">Time difference between states that was calcualted</param>
        /// <returns>Whether or not a ZQCInit test was performed</returns>
        public ETestResult DoZQInitTest(double curTime, UInt32 curState, out double diffTime, out UInt32 diffStates) //see SaveDramInfo on what CommandType means
        {
            return DoTimeTest(INIT_CAL, m_tZQINIT, curTime, curState, out diffTime, out diffStates);
        }

        /// <summary>
        /// Method that tests whether the timing of a ZQCReset command is satisfied
        /// </summary>
        /// <param name="curTime">Current time of analysis</param>
        /// <param name="curState">Current state of analysis</param>
        /// <param name="diffTime">Time difference that was calculated</param>
        /// <param name="diffStates">Time difference between states that was calcualted</param>
        /// <returns>Whether or not a ZQCReset test was performed</returns>
        public ETestResult DoZQResetTest(double curTime, UInt32 curState, out double diffTime, out UInt32 diffStates) //see SaveDramInfo on what CommandType means
        {
            return DoTimeTest(RESET_CAL, m_tZQRESET, curTime, curState, out diffTime, out diffStates);
        }

		/// <summary>
		/// Method that tests whether the timing of a MRW command is satisfied
		/// </summary>
		/// <param name="curTime">Current time of analysis</param>
		/// <param name="curState">Current state of analysis</param>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <param name="diffStates">Time difference between states that was calcualted</param>
		/// <returns>Whether or not a tMRW test was performed</returns>
		public ETestResult DoMRWTest(double curTime, UInt32 curState, bool singleEdgeClocking, out double diffTime, out UInt32 diffStates) //see SaveDramInfo on what CommandType means
		{
			return DoStateTest(ANY_MRW, m_nMRW, curTime, curState, singleEdgeClocking, out diffTime, out diffStates);
		}

		/// <summary>
		/// Method that tests whether the timing of a MRR command is satisfied
		/// </summary>
		/// <param name="curTime">Current time of analysis</param>
		/// <param name="curState">Current state of analysis</param>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <param name="diffStates">Time difference between states that was calcualted</param>
		/// <returns>Whether or not a tMRR test was performed</returns>
		public ETestResult DoMRRTest(double curTime, UInt32 curState, bool singleEdgeClocking, out double diffTime, out UInt32 diffStates) //see SaveDramInfo on what CommandType means
		{
			return DoStateTest(ANY_MRR, m_nMRR, curTime, curState, singleEdgeClocking, out diffTime, out diffStates);
		}

		/// <summary>
		/// Method which does the actual time based test 
		/// </summary>
		/// <param name="commandIndex">Mode register command that needs to be tested</param>
		/// <param name="testTime">Time value that is must be met</param>
		/// <param name="curTime">Current time of analysis</param>
		/// <param name="curState">Current state of analysis</param>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <param name="diffStates">Time difference between states that was calcualted</param>
		/// <returns>Whether or not a the test that was being performed passed</returns>
		private ETestResult DoTimeTest(int commandIndex, double testTime, double curTime, UInt32 curState, out double diffTime, out UInt32 diffStates)
		{
			diffTime = 0;
			diffStates = 0;

			if(!m_mostRecentCommand[commandIndex].bIsValid)
			{
				return ETestResult.NO_TEST_PERFORMED;
			}
			diffTime = curTime - m_mostRecentCommand[commandIndex].dTime;
			diffStates = curState - m_mostRecentCommand[commandIndex].nState;
			if(diffTime < testTime)
			{
				return ETestResult.FAILED;
			}
			return ETestResult.PASSED;
		}

		/// <summary>
		/// Method which does the actual state-based test
		/// </summary>
		/// <param name="commandIndex">Mode register command that needs to be tested</param>
		/// <param name="testStates">State value that is must be met</param>
		/// <param name="curTime">Current time of analysis</param>
		/// <param name="curState">Current state of analysis</param>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <param name="diffStates">Time difference between states that was calcualted</param>
		/// <returns>Whether or not a the test that was being performed passed</returns>
		private ETestResult DoStateTest(int commandIndex, int testStates, double curTime, UInt32 curState, bool singleEdgeClocking, out double diffTime, out UInt32 diffStates)
		{
			diffTime = 0;
			diffStates = 0;

			if(!m_mostRecentCommand[commandIndex].bIsValid)
			{
				return ETestResult.NO_TEST_PERFORMED;
			}
			diffTime = curTime - m_mostRecentCommand[commandIndex].dTime;
			diffStates = curState - m_mostRecentCommand[commandIndex].nState;
			if(singleEdgeClocking) //we need to divide by 2 if the trace has both states due to trace being single edge clocked
			{
				if(diffStates < testStates) 
				{
					return ETestResult.FAILED;
				}
			}
			else if((diffStates / 2) < testStates)
			{
				return ETestResult.FAILED;
			}
			return ETestResult.PASSED;
		}

	}
}
