namespace Agilent.Logic.Apps.DDR
{
    /// <summary>
    /// <p>The time corresponding to each state in the current verification routine</p>
    /// </summary>
	public struct EventInfo
	{
        /// <summary>
        /// <p>Whether the event is valid</p>
        /// </summary>
		public bool bIsValid;
        /// <summary>
        /// <p>The time stamp of each state</p>
        /// </summary>
		public double dTime;
        /// <summary>
        /// <p>The enumerated state values, specific to DDR3</p>
        /// </summary>
		public uint nState;
	}

    /// <summary>
    /// <p>CKE Low type for LPDDR</p>
    /// </summary>
    public enum CKELowEventTypeLPDDR
    {
        /// <summary>
        /// <p>Power-Down</p>
        /// </summary>
        POWER_DOWN = 0,
        /// <summary>
        /// <p>Deep Power Down</p>
        /// </summary>
        DEEP_POWER_DOWN,
        /// <summary>
        /// <p>Self Refresh</p>
        /// </summary>
        SELF_REFRESH
    }

    /// <summary>
    /// <p>CKE Low type for DDR3</p>
    /// </summary>
    public enum CKELowEventTypeDDR3
    {
        /// <summary>
        /// <p>Power Down</p>
        /// </summary>
        ACTIVE_POWER_DOWN = 0,
        /// <summary>
        /// <p>Precharge Power Down</p>
        /// </summary>
        PRECHARGE_POWER_DOWN,
        /// <summary>
        /// <p>Self Refresh</p>
        /// </summary>
        SELF_REFRESH
    }
	public enum ETestResult
	{
		NO_TEST_PERFORMED = 0,
		PASSED,
		FAILED,
	}
    /// <summary>
    /// <p>CKE Transition Direction.</p>
    /// </summary>
    public enum CKETransitionType
    {
        /// <summary>
        /// <p>Power-Up or Power-Down</p>
        /// </summary>
        ENTRY = 0,
        /// <summary>
        /// <p>Power-Up or Power-Down Exit</p>
        /// </summary>
        EXIT
    }
}
