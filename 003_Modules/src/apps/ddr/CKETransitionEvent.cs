namespace Agilent.Logic.Apps.DDR
{
	/// <summary>
	/// This structure is used to store the various CKE low events in DDR3 when a trace is acquired
	/// </summary>
	public struct CKETransitionEventDDR3 
	{
		/// <summary>
		/// The type of the event, CKE low
		/// </summary>
		public CKELowEventTypeDDR3 eventType;

		/// <summary>
		/// What type of transition CKE is; CKE low or CKE high
		/// </summary>
		public CKETransitionType transitionType;

		/// <summary>
		/// Stores infomation regarding the event 
		/// </summary>
		public EventInfo  eventInfo;

		/// <summary>
		/// This method determines whether a self refresh exit is valid based on the information stored with in this struct
		/// </summary>
		/// <returns></returns>
		public bool   EventIsValidSelfRefreshExit()
		{
			if((eventType == CKELowEventTypeDDR3.SELF_REFRESH)
				&&
				(transitionType == CKETransitionType.EXIT)
				&&
				(eventInfo.bIsValid == true)
				)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// This method determines whether a precharge power down exit is valid based on the information stored within this struct
		/// </summary>
		/// <returns></returns>
		public bool EventIsValidPrechargePowerDownExit()
		{
			if((eventType == CKELowEventTypeDDR3.PRECHARGE_POWER_DOWN)
				&&
				(transitionType == CKETransitionType.EXIT)
				&&
				(eventInfo.bIsValid == true)
				)
			{
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// This structure is used to store the various CKE low events in LPDDR when a trace is acquired
	/// </summary>
	public struct CKETransitionEventLPDDR 
	{
		/// <summary>
		/// The type of the event, CKE low
		/// NOTE: There are several event types for an LPDDR transition.  One of the minor shortcomings of the 
		/// LPDDR State Machine is that no matter what type of power down CKE occurred, the state machine
		/// records the event as Power Down.  This causes two pieces of information to be ambiguous:
		/// 1.  Since it is possible to have Power Down Entry without Power Down Exit, then it cannot be
		/// assumed that a Power Down Exit must follow a Power Down Entry.  It is therefore possible to have to Power
		/// Down Entries in a row.  This ambiguity causes t_CKELIMIT and Max Power Down checks to be incorrect.  
		/// 2.  It is not possible to tell the difference in between CKE low events when written in a CSV file.
		/// In order to get around these two shortcomings, there is a different value associated with each instance of a 
		/// CKE low event.  As such, this event ype must be assigned through post processing of the trace within
		/// the test engine.  
		/// </summary>
		public CKELowEventTypeLPDDR eventType;

		/// <summary>
		/// What type of transition CKE is; CKE low or CKE high
		/// </summary>
		public CKETransitionType transitionType;

		/// <summary>
		/// Stores infomation regarding the event 
		/// </summary>
		public EventInfo  eventInfo;

		/// <summary>
		/// This method determines whether a self refresh entry is valid based on the information stored with in this struct
		/// </summary>
		/// <returns></returns>
		public bool   EventIsValidSelfRefreshEntry()
		{
			if((eventType == CKELowEventTypeLPDDR.SELF_REFRESH)
				&&
				(transitionType == CKETransitionType.ENTRY)
				&&
				(eventInfo.bIsValid == true)
				)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// This method determines whether a deep power down entry is valid based on the information stored within this struct
		/// </summary>
		/// <returns></returns>
		public bool EventIsValidDeepPowerDownEntry()
		{
			if((eventType == CKELowEventTypeLPDDR.DEEP_POWER_DOWN)
				&&
				((transitionType == CKETransitionType.ENTRY))
				&&
				(eventInfo.bIsValid == true)
				)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// This method determines whether a self refresh exit is valid based on the information stored with in this struct
		/// </summary>
		/// <returns></returns>
		public bool   EventIsValidSelfRefreshExit()
		{
			if((eventType == CKELowEventTypeLPDDR.SELF_REFRESH)
				&&
				(transitionType == CKETransitionType.EXIT)
				&&
				(eventInfo.bIsValid == true)
				)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// This method determines whether a power down exit is valid based on the information stored within this struct
		/// </summary>
		/// <returns></returns>
		public bool   EventIsValidPowerDownExit()
		{
            if ((eventType == CKELowEventTypeLPDDR.POWER_DOWN)
				&&
				(transitionType == CKETransitionType.EXIT)
				&&
				(eventInfo.bIsValid == true)
				)
			{
				return true;
			}
			
			if((eventType == CKELowEventTypeLPDDR.DEEP_POWER_DOWN)
				&&
				(transitionType == CKETransitionType.EXIT)
				&&
				(eventInfo.bIsValid == true)
				)
			{
				return true;
			}

			return false;
		}
	}
}
