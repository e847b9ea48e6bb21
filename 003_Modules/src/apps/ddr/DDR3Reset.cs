using System;

namespace Agilent.Logic.Apps.DDR
{
	/// <summary>
	/// DDR3 Reset info is used to store and alert the user regarding the event that reset has gone into its active
	/// state and CKE has followed.  The user would then be notified and could then, if they so chose, perform the DDR3 Reset 
	/// test
	/// </summary>
	public class DDR3ResetInfo
	{

		private enum ResetEventType{GOING_INTO_RESET,EXITING_RESET_WAITING_FOR_CKE,CKE_GOING_HIGH_AFTER_RESET};

		private struct ResetEvent
		{
			public ResetEventType m_resetEvent;
			public EventInfo m_resetEventInfo;
		}

		private ResetEvent m_mostRecentResetEvent;
		private double m_tXPR;

		public DDR3ResetInfo(double tXPR)
		{
			m_mostRecentResetEvent.m_resetEventInfo.bIsValid = false;
			m_tXPR = tXPR;
		}

		/// <summary>
		/// Registers the event that reset has went active
		/// </summary>
		/// <param name="nCurState">State at which the event occurred</param>
		/// <param name="curTime">Time at which the event occurred</param>
		public void RegisterResetGoingLow(UInt32 nCurState, double curTime)
		{
			m_mostRecentResetEvent.m_resetEvent = ResetEventType.GOING_INTO_RESET;
			m_mostRecentResetEvent.m_resetEventInfo.bIsValid = true;
			m_mostRecentResetEvent.m_resetEventInfo.nState = nCurState;
			m_mostRecentResetEvent.m_resetEventInfo.dTime = curTime;
		}

		/// <summary>
		/// Registers the event that reset has went inactive
		/// </summary>
		/// <param name="nCurState">State at which the event occurred</param>
		/// <param name="curTime">Time at which the event occurred</param>
		public void RegisterResetGoingHigh(UInt32 nCurState, double curTime)
		{
			m_mostRecentResetEvent.m_resetEvent = ResetEventType.EXITING_RESET_WAITING_FOR_CKE;
			m_mostRecentResetEvent.m_resetEventInfo.bIsValid = true;
			m_mostRecentResetEvent.m_resetEventInfo.nState = nCurState;
			m_mostRecentResetEvent.m_resetEventInfo.dTime = curTime;
		}

		/// <summary>
		/// Registers the event that CKE has gone active again
		/// </summary>
		/// <param name="nCurState">State at which the event occurred</param>
		/// <param name="curTime">Time at which the event occurred</param>
		public void RegisterCKEGoingHigh(UInt32 nCurState, double curTime)
		{
			if(m_mostRecentResetEvent.m_resetEventInfo.bIsValid && 
				(m_mostRecentResetEvent.m_resetEvent == ResetEventType.EXITING_RESET_WAITING_FOR_CKE))
			{
				m_mostRecentResetEvent.m_resetEvent = ResetEventType.CKE_GOING_HIGH_AFTER_RESET;
				m_mostRecentResetEvent.m_resetEventInfo.nState = nCurState;
				m_mostRecentResetEvent.m_resetEventInfo.dTime = curTime;
			}
		}

		/// <summary>
		/// Does the tXPR test
		/// </summary>
		/// <param name="nCurState">State at which the event occurred</param>
		/// <param name="curTime">Time at which the event occurred</param>
		/// <param name="diffStates">Time difference between states that was calcualted</param>
		/// <param name="diffTime">Time difference that was calculated</param>
		/// <returns>Whether or not the test was performed and/or passed</returns>
		public ETestResult Do_tXPRTest(UInt32 nCurState, double curTime, out UInt32 diffStates, out double diffTime)
		{
			diffStates = 0;
			diffTime = 0;
			if(!m_mostRecentResetEvent.m_resetEventInfo.bIsValid || 
				(m_mostRecentResetEvent.m_resetEvent != ResetEventType.CKE_GOING_HIGH_AFTER_RESET))
			{
				return ETestResult.NO_TEST_PERFORMED;
			}
			diffTime = curTime - m_mostRecentResetEvent.m_resetEventInfo.dTime;
			diffStates = nCurState - m_mostRecentResetEvent.m_resetEventInfo.nState;
			if(diffTime < m_tXPR)
			{
				return ETestResult.FAILED;
			}
			return ETestResult.PASSED;
		}
	}
}
