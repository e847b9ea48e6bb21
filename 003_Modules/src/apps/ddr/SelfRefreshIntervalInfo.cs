using System.Collections.Generic;
using System.Windows.Forms;

namespace Agilent.Logic.Apps.DDR
{
	/// <summary>
	/// SelfRefreshIntervalInfo stores all of the Self Refresh Entries and Self Refresh Exits (not actual CKE low and high events,
	/// but Self Refresh Entry and Self Refresh Exit because of name clarification) and allows for a user to check how much time (in seconds) was spent in self refresh
	/// within the supplied interval
	/// </summary>
	public class SelfRefreshIntervalInfo
	{
		private struct SelfRefreshEvent  
		{
			public long m_nStartState; //!< The state of the self refresh entry
			public double m_tStartTime; //!< The time of the self refresh entry
			public bool m_bEndInfoValid; //!< Needed because not all events may be in the list by the time this class is used for analysis
			public long m_nEndState; //!< The state of the self refresh exit
			public double m_tEndTime; //!< The time of the self refresh exit

		}
		
		private List<SelfRefreshEvent> m_selfRefreshEvents; //!< Pretty self explanatory: if a self refresh start is seen, it's added to this list; if an end is seen, the structure is removed from the list and added back to the list with the end info added

		/// <summary>
		/// Constructor just clears the list
		/// </summary>
		public SelfRefreshIntervalInfo()
		{
			 m_selfRefreshEvents = new List<SelfRefreshEvent>();
			 m_selfRefreshEvents.Clear();
		}

		/// <summary>
		/// When a self refresh start is identified in the parsing of the trace, this method is called to keep track of self refresh entries even if not all
		/// self refresh info is there yet
		/// </summary>
		/// <param name="nStartState">State of the trace when self refresh entry occurred</param>
		/// <param name="tStartTime">Time of the trace when self refresh entry occurred</param>
		public void AddSelfRefreshStart(long nStartState, double tStartTime)
		{
			SelfRefreshEvent miniPacket = new SelfRefreshEvent();
			miniPacket.m_nStartState = nStartState;
			miniPacket.m_tStartTime = tStartTime;
			miniPacket.m_bEndInfoValid = false;
			m_selfRefreshEvents.Add(miniPacket);
		}

		/// <summary>
		/// When a self refresh entry now has complete information, this method is called to add the rest of the information.  The last element of the list is used
		/// because that is the self refresh entry that does not have the complete information.  The element of the list is then removed and replaced with this data
		/// </summary>
		/// <param name="nEndState">State of the trace when self refresh exit occurred</param>
		/// <param name="tEndTime">TIme of the trace when self refresh exit occurred</param>
		public void NoteSelfRefreshEnd(long nEndState, double tEndTime)
		{
			SelfRefreshEvent bigPacket = new SelfRefreshEvent();
			bigPacket.m_nStartState = m_selfRefreshEvents[m_selfRefreshEvents.Count - 1].m_nStartState;
			bigPacket.m_tStartTime = m_selfRefreshEvents[m_selfRefreshEvents.Count - 1].m_tStartTime;
			bigPacket.m_nEndState = nEndState;
			bigPacket.m_tEndTime = tEndTime;
			bigPacket.m_bEndInfoValid = true;

			m_selfRefreshEvents.RemoveAt(m_selfRefreshEvents.Count - 1);

			m_selfRefreshEvents.Add(bigPacket);
		}

		/// <summary>
		/// This method returns an amount of time (in seconds) in self refresh that occurred within the supplied interval
		/// </summary>
		/// <param name="tStartTime">Start time of an interval</param>
		/// <param name="tEndTime">End time of an interval</param>
		/// <returns>Number of seconds spent in self refresh during the supplied interval</returns>
		public double GetSelfRefreshTimeWithinTimeInterval(double tStartTime, double tEndTime)
		{	
			double retTime = 0;
			for(int i = m_selfRefreshEvents.Count - 1; i >= 0; i--)
			{
				SelfRefreshEvent curPacket = m_selfRefreshEvents[i];
				if((curPacket.m_bEndInfoValid == true) && (curPacket.m_tEndTime < tStartTime))
				{
					break; //no need to search further
				}

				if(curPacket.m_bEndInfoValid)
				{
					if(curPacket.m_tStartTime >= tStartTime && curPacket.m_tEndTime <= tEndTime)	// [ ... ]
					{
						retTime += (curPacket.m_tEndTime - curPacket.m_tStartTime);			// (start/end is within the interval)
					}
					else if(curPacket.m_tStartTime >= tStartTime && curPacket.m_tStartTime < tEndTime) // [ ... )
					{
						retTime += (tEndTime - curPacket.m_tStartTime);      // start is within the interval )
					}
					else if(curPacket.m_tEndTime <= tEndTime && curPacket.m_tEndTime > tStartTime) // {   [ ... ) }
					{
						retTime += (curPacket.m_tEndTime - tStartTime);      // end is within the interval
					}
					else if(curPacket.m_tStartTime < tStartTime && curPacket.m_tEndTime > tEndTime) // { [ ... ] }
					{
						retTime += (tEndTime - tStartTime);      // the whole interval is within
					}
				}
				else
				{
					if(curPacket.m_tStartTime >= tStartTime && curPacket.m_tStartTime < tEndTime)
					{
						retTime += (tEndTime - curPacket.m_tStartTime);
					}
					else if(curPacket.m_tStartTime < tStartTime)
					{
						retTime += (tEndTime - tStartTime);
					}
				}
			}
		return retTime;
		}
	}
}
