/*
 * Checks captured DDR and LPDDR bus traffic from a logic analyzer against timing limits and
 * reports the results per test. At startup it checks out one required and one optional license
 * over the analyzer's command channel. Module discovery keeps the analyzer modules that carry CS#
 * and CKE buses. DoPretest optionally acquires new data, loads limits into a Ddr23Validation
 * object, checks bus names and widths, feeds samples in chunks to the compliance run, and then
 * flattens the results into Summary and Table. The numbered Test methods only read those two
 * arrays, so they report whatever the last DoPretest left there.
 */
using System;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

using TestStepLib;
using ZenriVio.Framework;

using AgtLA;
using RalroTra;
using DDR_Val;

using Agilent.Infiniium.AppFW.Remote;


namespace Agilent.Logic.Apps.DDR
{
	// Please note that this class calls the TestStepLib TestStepProgressIndicator which does doEvents in a loop. Be careful of conflicts in the main thread.
	public class MainModel
	{
		#region Singleton pattern
		/// <summary>
		/// Created eagerly as the single shared instance, so every caller shares the selections,
		/// license handles and result arrays held below.
		/// </summary>
		static readonly MainModel sInstance = new MainModel();
		/// <summary>
		/// Sinlge global instance of the model
		/// </summary>
		public static MainModel I
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return sInstance; }
		}
		#endregion Singleton pattern

		/// <summary>
		/// Number of per-test result slots. mReportResults fills indexes 0 through 46, and the Test
		/// methods index them by test number divided by 100, so Test4600 reads slot 46.
		/// </summary>
		private const int NUMBEROFTESTS = 47;
		/// <summary>
		/// Number of slices a capture is cut into once it spans more than 16777216 samples; it is
		/// also the length of the StartAddress and EndAddress arrays in DoPretest.
		/// </summary>
		private const int DIVIDE = 10;
		/// <summary>
		/// Largest number of samples requested per bus in one read; DoPretest walks each slice in
		/// chunks of this size.
		/// </summary>
		private const int MAX_PARSE_SIZE = 10485760;
		private const int MAX_FAILURE_PER_TEST = 250;
		/// <summary>
		/// Capacity of Table, the flat list of individual failures copied out of the validation
		/// object.
		/// </summary>
		private const int MAX_FAILURES = 11500;
		private const string TOOL_NAME = "";

		/// <summary>
		/// DDR type codes held in nDDRType. They are compared in SetActivateDDR and DoPretest and
		/// handed to the validation object as its DDR field.
		/// </summary>
		public const int DDR1 = 0;
		public const int DDR2 = 1;
		public const int DDR3 = 2;
		public const int DDR4 = 3;
		public const int LPDDR1 = 4;
		public const int LPDDR2 = 5;
		public const int LPDDR3 = 6;

		/// <summary>
		/// Selectors for GenericTest: MIN reports a slot's minimum and MAX its maximum.
		/// </summary>
		const int MIN = 0;
		const int MAX = 1;

		/// <summary>
		/// Per-test summary kept as display strings. mReportResults writes them, and GenericTest
		/// and GenericTest2 compare them against "0" and report them.
		/// </summary>
		public struct ErrorSummary
		{
			public string sOccurrences;
			public string sFailures;
			public string sMax;
			public string sMin;
			public string sAvgerage;
		}

		/// <summary>
		/// Indexed by test number divided by 100.
		/// </summary>
		ErrorSummary[] Summary = new ErrorSummary[NUMBEROFTESTS];

		/// <summary>
		/// One reported failure: the summary slot it belongs to, the state range text and the
		/// failure value text.
		/// </summary>
		public struct ComplianceMessage
		{
			public int nTestNumber;
			public string nStateNumberPair;
			public string sMessage;
		}

		/// <summary>
		/// Only the first nNumberOfMessages entries are current after a report; the readers loop no
		/// further than that count.
		/// </summary>
		ComplianceMessage[] Table = new ComplianceMessage[MAX_FAILURES];
		int nNumberOfMessages;

		AgtLA.IInstrument mInstrument;
		/// <summary>
		/// Creates the analyzer connection when none exists or when reading Status on the current
		/// one throws, so any access may quietly replace a dropped connection with a new
		/// Instrument.
		/// </summary>
		private AgtLA.IInstrument Instrument
		{
			get
			{
				if (mInstrument == null || !mCurrentInstrumentIsValid())
				{
					mInstrument = new AgtLA.Instrument();
				}
				return mInstrument;
			}
		}
        /// <summary>
        /// Names of analyzer modules that have both CS# and CKE buses, rebuilt by
        /// SetAvailableModules. nModuleNumber indexes this list and stays -1 until a module is
        /// activated.
        /// </summary>
        private List<string> mModuleList = new List<string>();
		private int	nModuleNumber = -1;
		/// <summary>
		/// Defaults to DDR3 until a project or the dialog picks another type.
		/// </summary>
		private int nDDRType = DDR3;
		private List<string> mCKEList = new List<string>();
		private int nCKESize = -1;
        /// <summary>
        /// For chip selects 0 to 7: whether each is chosen for analysis and whether the active
        /// module's CS# bus is wide enough to have it. Only CS0 starts selected.
        /// </summary>
        private bool[]	bCS_Selected	= {true, false, false, false, false, false, false, false};
		private bool[]	bCS_Available	= {true , true , true , true , true , true , true , true };
		/// <summary>
		/// For each chip select, the index of the CKE bit it uses, 0 to 3.
		/// </summary>
		private int[]	nCKE_Selected	= {0 , 0 , 0 , 0 , 0 , 0 , 0 , 0 };

		/// <summary>
		/// -1 means no license is held. The first handle is required at startup; the second is
		/// optional and gates DDR4 and LPDDR3.
		/// </summary>
		int nLicenseHandle = -1;
		int nLicenseHandleB = -1;
		AgtLA.IModule	mModule;
		SetUpControl mDialog = null;
		/// <summary>
		/// Set before the first checkout attempt, so OnAppStartup performs the checkouts once even
		/// when they throw.
		/// </summary>
		bool			bCheckedLicenses = false;
		/// <summary>
		/// True only while OnProjectLoaded runs; while it is set, SetActivateDDR does not activate
		/// a limit set.
		/// </summary>
		bool			bLoadInProgress = false;
		/// <summary>
		/// Set by SetActivateModule when the active module has a RESET# bus.
		/// </summary>
		bool			bHasResetSignal = false;
		/// <summary>
		/// When false, DoPretest analyzes the data already in the analyzer instead of running an
		/// acquisition first.
		/// </summary>
		bool			bAcquireNewLAData = true;

		public string ActivateModuleName { get { if (mModule == null) { return string.Empty; } else { return mModule.Name; } } }
		public List<string> AvailableModules { get { return mModuleList; } }
		public List<string> AvailableCKEs { get { return mCKEList; } }

		/// <summary>
		/// Checks out the two licenses with analyzer text commands. Any exception from the query is
		/// treated as an analyzer application too old to support the command, which shows a message
		/// and throws. A reply of "&lt;No/&gt;" plus CRLF is fatal for the first license; for the
		/// second it only leaves that handle at -1. Otherwise the handle is parsed from the reply.
		/// </summary>
		public void OnAppStartup()
		{
			string sCmdReply = "<No/>" + "/r" + "/n";
			if (!bCheckedLicenses)
			{
				bCheckedLicenses = true;
				string sCommand = string.Empty;
				string sVendorName = "agilent";
				string sFeatureName = "DDR_SDRAM_Plus";
				string sFeatureVersion = "1.0";
				sCommand = string.Format("Extern_App_Cmd CheckoutLicense VendorName='{0}' FeatureName='{1}' FeatureVersion='{2}'/>",
					sVendorName, sFeatureName, sFeatureVersion);
				try
				{
					Instrument.QueryCommand(sCommand, out sCmdReply);
				}
				catch (System.Exception)
				{
					sCmdReply = "NewLAVersion";
				}
				// The catch above turns any query failure into this marker, so here a lost
				// connection looks the same as an outdated application.
				if (sCmdReply == "NewLAVersion")
				{
					UserMsg.Tell("The Logic Analyzer Application needs to be updated to work properly with the\n" +
						"\"DDR Post Process Compliance Tool\".\n" +
						"\n" +
						"Refer to the web site www.instruments.example/find/logic\n" +
						"Select Technical Support->Drivers and Software.\n" +
						"Select 16900, 16800 and 1680/90 Series Application Software\n" +
						"Download and install the new version of the Logic Analyzer Application software.\n" +
						"\n" +
						"The version installed must be greater than or equal to 3.83.0008.",
						"Logic Analyzer Application Update Needed", UserMsg.EMsgType.Error);
					throw (new System.Exception("\nLogic Analyzer Application Update Needed!"));
				}
				if (sCmdReply == "<No/>\r\n")
				{
					UserMsg.Tell("No license for the \"DDR Post Process Compliance Tool\" is available on this system.\n" +
						"To see more details on licenses select the Help->Software Licensing... menu item in the main logic analyzer application.\n" +
						"\n" +
						"Contact your license server administrator to see if there is another server that has the appropriate license.\n" +
						"\n" +
						"If you need to purchase a license for the \"DDR Post Process Compliance Tool\", contact your Example Instruments, Inc. sales representative.",
						"License Not Available", UserMsg.EMsgType.Error);
					throw (new System.Exception("\nLicense Not Available!"));
				}
				int nLen = sCmdReply.Length;
				// Keeps the characters between a fixed 13-character prefix and a 5-character
				// suffix of the reply. Convert.ToInt32 throws if what remains is not a number.
				sCmdReply = sCmdReply.Substring(13, nLen - 18);
				nLicenseHandle = Convert.ToInt32(sCmdReply);

				sVendorName = "agilent";
				sFeatureName = "DDR_SDRAM_PlusB";
				sFeatureVersion = "1.0";
				sCommand = string.Format("Extern_App_Cmd CheckoutLicense VendorName='{0}' FeatureName='{1}' FeatureVersion='{2}'/>",
					sVendorName, sFeatureName, sFeatureVersion);
				try
				{
					Instrument.QueryCommand(sCommand, out sCmdReply);
				}
				catch (System.Exception)
				{
					sCmdReply = "NewLAVersion";
				}
				if (sCmdReply == "NewLAVersion")
				{
					UserMsg.Tell("The Logic Analyzer Application needs to be updated to work properly with the\n" +
						"\"DDR Post Process Compliance Tool\".\n" +
						"\n" +
						"Refer to the web site www.instruments.example/find/logic\n" +
						"Select Technical Support->Drivers and Software.\n" +
						"Select 16900, 16800 and 1680/90 Series Application Software\n" +
						"Download and install the new version of the Logic Analyzer Application software.\n" +
						"\n" +
						"The version installed must be greater than or equal to 3.83.0008.",
						"Logic Analyzer Application Update Needed", UserMsg.EMsgType.Error);
					throw (new System.Exception("\nLogic Analyzer Application Update Needed!"));
				}
				// A missing second license is not an error: the handle stays -1, and
				// HaveLicenseBoth then refuses DDR4 and LPDDR3.
				if (sCmdReply == "<No/>\r\n")
				{
					nLicenseHandleB = -1;
				}
				else
				{
					nLen = sCmdReply.Length;
					sCmdReply = sCmdReply.Substring(13, nLen - 18);
					nLicenseHandleB = Convert.ToInt32(sCmdReply);
				}
			}
		}

        /// <summary>
        /// Fills the module list; this throws an abort when no suitable module is loaded.
        /// </summary>
        public void OnAppStarted()
        {
            SetAvailableModules();
        }

		public void OnStartingRun( )
		{
		}

		/// <summary>
		/// Runs before each trial. Any repetition whose description lacks "once" is aborted when
		/// acquisition is turned off, since repeated runs would reuse the same data. The module is
		/// then looked up again by its stored name, and an abort is thrown if the loaded
		/// configuration no longer has it. nModuleNumber must already point into the list.
		/// </summary>
		public void OnStartingTrial( )
		{
			string sRepetitionDescription = TestStepLib.Objects.RunMgr.I.RunEvent.RepetitionDefinition.Description;
			if ((!sRepetitionDescription.Contains("once")) && (bAcquireNewLAData == false))
			{
				throw new TestStepLib.Test.AbortRunException("Running tests \"Forever\" or \"N Times\" requires that the \"Automatically acquire new Logic Analyzer data when running tests\" checkbox is selected." + "\n\n" + @"Canceling this test run.");
			}
			string sModuleName = mModuleList[nModuleNumber];

                        try {
				mModule = (AgtLA.IModule)Instrument.GetModuleByName(sModuleName);
			} catch (System.Exception) {
				string sReply = "\n" +
					"The DDR Post Process Compliance Tool is attempting to find the module named \"" + sModuleName + "\".  This module does not exist in the configuration loaded.\n" +
					"\n" +
					"Please do one of the following:\n" +
					"1) Load a configuration that contains the name of the desired module.\n" +
					"2) Press the \"Refresh\" button in the DDR Post Process Compliance Tool Setup Tab.\n" +
					"\n" +
					"Once you have done one of the above then the test should proceed properly.\n";
				throw new TestStepLib.Test.AbortRunException(sReply);
			}
		}


		/// <summary>
		/// Stops any acquisition in progress and then runs a complete new one. It returns false
		/// when the user stops or the run command fails.
		/// </summary>
		bool AttemptToRunAnalyzer()
		{
			if (!StopLogicAnalyzer())
			{
				return false;
			}
			return RunLogicAnalyzer();
		}

		/// <summary>
		/// Starts an acquisition; any exception becomes false.
		/// </summary>
		public bool SendRunToAnalyzer()
		{
			try
			{
				Instrument.Run(false);
			}
			catch (System.Exception)
			{
				return (false);
			}
			return (true);
		}

		/// <summary>
		/// Stops the analyzer; any exception becomes false.
		/// </summary>
		public bool SendStopToAnalyzer()
		{
			try
			{
				Instrument.Stop();
			}
			catch (System.Exception)
			{
				return (false);
			}
			return (true);
		}

		/// <summary>
		/// Any status other than exactly "Stopped" counts as running, so unknown or transitional
		/// states keep the polling loops waiting.
		/// </summary>
		public bool IsAnalyzerRunning()
		{
			string instState;
			instState = Instrument.Status;
			if (instState == "Stopped")
			{
				return (false);
			}
			else
			{
				return (true);
			}
		}

		/// <summary>
		/// The result of the stop command is ignored and the status polling decides instead. It
		/// polls every 100 ms until the status reads Stopped and returns false only when the user
		/// stops the framework run first.
		/// </summary>
		bool StopLogicAnalyzer()
		{
			SendStopToAnalyzer();
			while (IsAnalyzerRunning() == true)
			{
				Thread.Sleep(100);
				if (ZenriVio.Framework.FW.Run.UserStopped)
				{
					return (false);
				}
			}
			return true;
		}

		/// <summary>
		/// Blocks until a whole acquisition finishes: it first waits for the status to leave
		/// "Stopped", then for it to return. Polling is every 100 ms, and a user stop during either
		/// wait stops the analyzer and returns false.
		/// </summary>
		bool RunLogicAnalyzer()
		{
			if (false == SendRunToAnalyzer())
			{
				return (false);
			}
			// Waiting for the analyzer to leave Stopped first keeps the next loop from ending at
			// once, before the run has actually begun.
			while (false == IsAnalyzerRunning())
			{
				Thread.Sleep(100);
				if (ZenriVio.Framework.FW.Run.UserStopped == true)
				{
					StopLogicAnalyzer();
					return (false);
				}
			}
			while (IsAnalyzerRunning() == true)
			{
				Thread.Sleep(100);
				if (ZenriVio.Framework.FW.Run.UserStopped == true)
				{
					StopLogicAnalyzer();
					return (false);
				}
			}
			return (true);
		}

		/// <summary>
		/// Returns any held licenses; this can throw if the analyzer cannot be reached.
		/// </summary>
		public void OnAppExit()
		{
			CheckinLicense();
		}

		public void SetDialog(SetUpControl dialog)
		{
			mDialog = dialog;
		}

		/// <summary>
		/// Rebuilds the module list from modules of type "Analyzer" that carry buses named exactly
		/// CS# and CKE. With at least one match it activates the first module and forces the
		/// current DDR type to be applied again. With none it checks in the licenses, tells the
		/// user and throws an abort. It ends with a dialog refresh, so SetDialog must have been
		/// called.
		/// </summary>
		public void SetAvailableModules()
		{
			mModuleList.Clear();
			foreach (AgtLA.Module module in Instrument.Modules as AgtLA.Modules)
			{
				// Reset for each module, so a module qualifies only on its own buses; non-analyzer
				// modules leave both flags false.
				bool bCK0 = false;
				bool bCS = false;
				if (module.Type == "Analyzer")
				{
					string moduleType = string.Empty;
					string moduleName = module.Name;
					foreach (AgtLA.BusSignal sig in module.BusSignals as AgtLA.BusSignals)
					{
						if (sig.Name == "CS#")
						{
							bCS = true;
						}
						if (sig.Name == "CKE")
						{
							bCK0 = true;
						}
					}
				}
				if (bCS)
				{
					if (bCK0)
					{
						mModuleList.Add(module.Name);
					}
				}
			}
			if (mModuleList.Count > 0)
			{
				SetActivateModule(0);
				// Passing force activates the limit set even though the type is unchanged, unless
				// a project load is in progress.
				SetActivateDDR(nDDRType, true);
			}
			else if (mModuleList.Count == 0)
			{
				CheckinLicense();
				string sReply = "\n" +
					"No DDR modules for the \"DDR Post Process Compliance Tool\" to connect with are available.\n" +
					"\n" +
					"Load the appropriate LPDDR1/2 or DDR 2/3 configuration into the Logic Analyzer first.\n" +
					"Please make sure the module has the appropriate labels defined.\n" +
					"Please also make sure that only one instance of the Logic Analyzer applicaiton is running!\n";
				UserMsg.Tell(sReply, "No DDR modules found", UserMsg.EMsgType.Error);
				throw new TestStepLib.Test.AbortRunException(sReply);
			}
			mChanged();
		}

		/// <summary>
		/// True only when the selected module's Model property equals one specific model string; an
		/// out-of-range selection or a failed lookup gives false. SetActivateDDR uses it to choose
		/// between two limit set names for DDR3 and for LPDDR2.
		/// </summary>
		bool IsSelectedModuleNemo()
		{
            if (nModuleNumber < 0 || nModuleNumber >= mModuleList.Count)
                return false;

            string sModuleName = mModuleList[nModuleNumber];
            AgtLA.IModule mod;
            try
            {
                mod = (AgtLA.IModule)Instrument.GetModuleByName(sModuleName);
            }
            catch (System.Exception)
            {
                return false;
            }
            if (mod.Model == "U4154A")
            {
                return true;
            }
			return false;
		}

		/// <summary>
		/// Makes moduleNumber the active module and derives the chip-select and CKE choices from
		/// its buses. An index at or past the end of the list only shows a message and leaves the
		/// previous module active. A name the analyzer no longer knows throws an abort. It ends
		/// with a dialog refresh.
		/// </summary>
		public void SetActivateModule(int moduleNumber)
		{
			// Cleared first so that a module without RESET# does not inherit the flag from the
			// previous module.
			bHasResetSignal = false;
			if (moduleNumber >= mModuleList.Count)
			{
				string sMessage = "The project loaded is attempting to find a module that does not exist.  This module does not exist in the configuration loaded." + "\n";
				sMessage += "\n";
				sMessage += "Please do one of the following:" + "\n";
				sMessage += "1) Load a configuration that contains the name of the desired module." + "\n";
				sMessage += "2) Change the name of the DDR module in the logic analyzer to match the desired module name." + "\n";
				sMessage += "\n";
				sMessage += "Once you have done one of the above then exit, and restart the DDR Post Process Compliance Tool." + "\n";
				sMessage += "Finally, reload the desired project with the specified module name.";
				UserMsg.Tell(sMessage, "Logic Analyzer Module Not Found", UserMsg.EMsgType.Error);
				return;
			}
			string sModuleName = mModuleList[moduleNumber];
			nModuleNumber = moduleNumber;
                        try {
				mModule = (AgtLA.IModule)Instrument.GetModuleByName(sModuleName);
			} catch (System.Exception) {
				string sReply =
					"The DDR Post Process Compliance Tool is attempting to find the module named \"" + sModuleName + "\".  This module does not exist in the configuration loaded.\n" +
					"\n" +
					"Please do one of the following:\n" +
					"1) Load a configuration that contains the name of the desired module.\n" +
					"2) Press the \"Refresh\" button in the DDR Post Process Compliance Tool Setup Tab.\n" +
					"\n" +
					"Once you have done one of the above then the test should proceed properly.\n";
				throw new TestStepLib.Test.AbortRunException(sReply);
			}
			foreach (AgtLA.BusSignal sig in mModule.BusSignals as AgtLA.BusSignals)
			{
				if (sig.Name == "CS#")
				{
					// Chip selects below the CS# width become available; the rest become
					// unavailable and deselected. For a 2-bit CS#, CS0 and CS1 stay selectable and
					// CS2 to CS7 are cleared.
					for (int i = 0; i < 8; i++)
					{
						if (i < sig.BitSize)
						{
							SetAvailableCS(i, true);
						}
						else
						{
							SetAvailableCS(i, false);
							SetActivateCS(i, false);
						}
					}
				}
				if (sig.Name == "CKE")
				{
					if (sig.BitSize > 0)
					{
						// The CKE name list is rebuilt only when the width differs from the stored
						// size, and it holds at most four names, CKE0 to CKE3. For a 2-bit CKE it
						// becomes CKE0 and CKE1.
						if (nCKESize != sig.BitSize)
						{
							mCKEList.Clear();
							mCKEList.Add("CKE0");
							if (sig.BitSize > 1)
							{
								mCKEList.Add("CKE1");
							}
							if (sig.BitSize > 2)
							{
								mCKEList.Add("CKE2");
							}
							if (sig.BitSize > 3)
							{
								mCKEList.Add("CKE3");
							}
							nCKESize = mCKEList.Count;
						}
					}
					// Any chip select pointing at a CKE bit beyond the bus is moved back to CKE0.
					// With a 2-bit CKE, a choice of 3 exceeds 1 and becomes 0.
					for (int i = 0; i < 8; i++)
					{
						if ((sig.BitSize > 0) && (GetActivateCKE(i) > (sig.BitSize - 1)))
						{
							SetActivateCKE(i, 0);
						}
					}
				}
				if (sig.Name == "RESET#")
				{
					bHasResetSignal = true;
					// Refreshes the dialog's test list, which needs mDialog to be set.
					mDialog.RefreshTestList( );
				}
			}
			mChanged();
		}

		/// <summary>
		/// Returns 0 while no module has been activated, so callers still get index 0 of the list.
		/// </summary>
		public int GetActivateModule()
		{
			if (nModuleNumber != -1)
			{
				return (nModuleNumber);
			}
			else
			{
				return (0);
			}
		}

		/// <summary>
		/// nCS must be 0 to 7, the length of the chip-select arrays.
		/// </summary>
		public void SetActivateCS(int nCS, bool bCS_active)
		{
			bCS_Selected[nCS] = bCS_active;
		}

		public bool GetActivateCS(int nCS)
		{
			return bCS_Selected[nCS];
		}

		/// <summary>
		/// Selects a DDR type and, outside project loading, activates its official limit set.
		/// Without force, choosing the current type returns true at once. DDR4 and LPDDR3 need both
		/// licenses; without them a message box is shown, nDDRType is left unchanged and false is
		/// returned.
		/// </summary>
		public bool SetActivateDDR(int nDDR, bool force)
		{
			var oOptions = new ActivateLimitSetOptions( );
			if (false == force)
			{
				if (nDDR == nDDRType)
				{
					return true;
				}
			}
			if (nDDR == DDR4)
			{
				if (HaveLicenseBoth() == false)
				{
					MessageBox.Show("DDR4 support is enabled with the B4622B license.\n\nPlease contact your Example Instruments sales representative for more information on the B4622B license");
					return false;
				}
			}
			if (nDDR == LPDDR3)
			{
				if (HaveLicenseBoth() == false)
				{
					MessageBox.Show("LPDDR3 support is enabled with the B4622B license.\n\nPlease contact your Example Instruments sales representative for more information on the B4622B license");
					return false;
				}
			}

			// Stored before the load check, so a project load still records the type even though
			// no limit set is activated.
			nDDRType = nDDR;
			bool bNemo = IsSelectedModuleNemo();
			if (!bLoadInProgress)
			{
				// This fallback name stays in place only for a type code outside the seven
				// constants.
				oOptions.Name = "DDR Example";
				oOptions.Type = LimitSetType.Official;
				// The two branches differ only for DDR3 and LPDDR2, where the model matched by
				// IsSelectedModuleNemo gets its own limit set.
				if (bNemo == true)
				{
					if (nDDRType == DDR1)
					{
						oOptions.Name = "DDR1_400A";
					}
					else if (nDDRType == DDR2)
					{
						oOptions.Name = "DDR2_400_444_2K";
					}
					else if (nDDRType == DDR3)
					{
						oOptions.Name = "DDR3_1066_2K_U4154";
					}
					else if (nDDRType == DDR4)
					{
						oOptions.Name = "DDR4_1866_U4154";
					}
					else if (nDDRType == LPDDR1)
					{
						oOptions.Name = "LPDDR1_400A";
					}
					else if (nDDRType == LPDDR2)
					{
						oOptions.Name = "LPDDR2_400_S4_U4154";
					}
					else if (nDDRType == LPDDR3)
					{
						oOptions.Name = "LPDDR3_1333_U4154";
					}
				}
				else
				{
					if (nDDRType == DDR1)
					{
						oOptions.Name = "DDR1_400A";
					}
					else if (nDDRType == DDR2)
					{
						oOptions.Name = "DDR2_400_444_2K";
					}
					else if (nDDRType == DDR3)
					{
						oOptions.Name = "DDR3_1066_2K";
					}
					else if (nDDRType == DDR4)
					{
						oOptions.Name = "DDR4_1866_U4154";
					}
					else if (nDDRType == LPDDR1)
					{
						oOptions.Name = "LPDDR1_400A";
					}
					else if (nDDRType == LPDDR2)
					{
						oOptions.Name = "LPDDR2_400_S4";
					}
					else if (nDDRType == LPDDR3)
					{
						oOptions.Name = "LPDDR3_1333_U4154";
					}
				}
				ZenriVio.Framework.FW.Analysis.ActivateLimitSet(oOptions);
			}
			return true;
		}

		public int GetActivateDDR()
		{
			return nDDRType;
		}

		public void SetAvailableCS(int nCS, bool bCS_available)
		{
			bCS_Available[nCS] = bCS_available;
		}

		public bool GetAvailableCS(int nCS)
		{
			return bCS_Available[nCS];
		}

		public void SetActivateCKE(int nCS, int nCKE)
		{
			nCKE_Selected[nCS] = nCKE;
		}

		/// <summary>
		/// Maps the names CKE0 to CKE3 to bit indexes 0 to 3. Any other string, including an unset
		/// project variable, leaves the selection unchanged.
		/// </summary>
		public void SetActivateCKE(int nCS, string sCKE)
		{
			if (sCKE == "CKE0")
			{
				nCKE_Selected[nCS] = 0;
			}
			else if (sCKE == "CKE1")
			{
				nCKE_Selected[nCS] = 1;
			}
			else if (sCKE == "CKE2")
			{
				nCKE_Selected[nCS] = 2;
			}
			else if (sCKE == "CKE3")
			{
				nCKE_Selected[nCS] = 3;
			}
		}

		public int GetActivateCKE(int nCS)
		{
			return nCKE_Selected[nCS];
		}

		public void SetAcquireNewLAData(bool bAqcquireNewData)
		{
			bAcquireNewLAData = bAqcquireNewData;
		}

		public bool GetAcquireNewLAData()
		{
			return bAcquireNewLAData;
		}

		public bool GetHasResetSignal()
		{
			return bHasResetSignal;
		}

		/// <summary>
		/// Restores the setup from project variables: the DDR type, one CKE per chip select, and
		/// then the module by name. bLoadInProgress is held throughout, so nothing called here
		/// activates a limit set. The finally block clears the flag even when a step throws. An
		/// unrecognized DDR type string leaves the current type in place.
		/// </summary>
		public void OnProjectLoaded()
		{
			bLoadInProgress = true;
			try
			{
				string sSetValue = TestStepLib.Config.GetInstance().GetVariable("DDRTypeSelect");
				if (sSetValue == "DDR1")
				{
					SetActivateDDR(DDR1, false);
				}
				else if (sSetValue == "DDR2")
				{
					SetActivateDDR(DDR2, false);
				}
				else if (sSetValue == "DDR3")
				{
					SetActivateDDR(DDR3, false);
				}
				else if (sSetValue == "DDR4")
				{
					SetActivateDDR(DDR4, false);
				}
				else if (sSetValue == "LPDDR1")
				{
					SetActivateDDR(LPDDR1, false);
				}
				else if (sSetValue == "LPDDR2")
				{
					SetActivateDDR(LPDDR2, false);
				}
				else if (sSetValue == "LPDDR3")
				{
					SetActivateDDR(LPDDR3, false);
				}
				sSetValue = TestStepLib.Config.GetInstance().GetVariable("CKESelect0");
				SetActivateCKE(0, sSetValue);
				sSetValue = TestStepLib.Config.GetInstance().GetVariable("CKESelect1");
				SetActivateCKE(1, sSetValue);
				sSetValue = TestStepLib.Config.GetInstance().GetVariable("CKESelect2");
				SetActivateCKE(2, sSetValue);
				sSetValue = TestStepLib.Config.GetInstance().GetVariable("CKESelect3");
				SetActivateCKE(3, sSetValue);
				sSetValue = TestStepLib.Config.GetInstance().GetVariable("CKESelect4");
				SetActivateCKE(4, sSetValue);
				sSetValue = TestStepLib.Config.GetInstance().GetVariable("CKESelect5");
				SetActivateCKE(5, sSetValue);
				sSetValue = TestStepLib.Config.GetInstance().GetVariable("CKESelect6");
				SetActivateCKE(6, sSetValue);
				sSetValue = TestStepLib.Config.GetInstance().GetVariable("CKESelect7");
				SetActivateCKE(7, sSetValue);
				// The list is empty if no module discovery has happened yet; SetAvailableModules
				// throws if no module qualifies.
				if (mModuleList.Count == 0)
				{
					SetAvailableModules();
				}
				sSetValue = TestStepLib.Config.GetInstance().GetVariable("DDRAvailableModules");
				int i;
				// Linear search for the saved module name; i ends equal to the list count when the
				// name is absent.
				for (i = 0; i < mModuleList.Count; i++)
				{
					if (mModuleList[i] == sSetValue)
					{
						break;
					}
				}
				if (i == mModuleList.Count)
				{
					string sMessage = "The project loaded is attempting to find the module named \"" + sSetValue + "\".  This module does not exist in the configuration loaded." + "\n";
					sMessage += "\n";
					sMessage += "Please do one of the following:" + "\n";
					sMessage += "1) Load a configuration that contains the name of the desired module." + "\n";
					sMessage += "2) Change the name of the DDR module in the logic analyzer to match the desired module name." + "\n";
					sMessage += "\n";
					sMessage += "Once you have done one of the above then exit, and restart the DDR Post Process Compliance Tool." + "\n";
					sMessage += "Finally, reload the desired project with the specified module name.";
					UserMsg.Tell(sMessage, "Logic Analyzer Module Not Found", UserMsg.EMsgType.Error);
					// Rebuilding the list also activates its first module, so a missing saved
					// module falls back to module 0.
					SetAvailableModules();
				}
				else
				{
					SetActivateModule(i);
				}
			}
			finally
			{
				bLoadInProgress = false;
			}
		}

        /// <summary>
        /// A new project starts from a freshly discovered module list.
        /// </summary>
        public void OnNewProjectCreated()
        {
            SetAvailableModules();
        }

		/// <summary>
		/// Pushes the model state to the dialog; this requires SetDialog to have been called first.
		/// </summary>
		void mChanged()
		{
			mDialog.UpdateFromModel();
		}

        /// <summary>
        /// Does the analysis that the numbered tests report on, and returns true on every path. If
        /// acquisition is on and fails or the user stops, it returns without analysis and leaves
        /// the previous Summary and Table. Otherwise it fills a Ddr23Validation from the active
        /// limit sets, checks the module's buses, builds masks, reads samples and runs compliance.
        /// Each validation failure shows a message and still calls mReportResults on the object as
        /// it stands.
        /// </summary>
        public bool DoPretest()
        {
            if (bAcquireNewLAData)
            {
                if (false == AttemptToRunAnalyzer( ))
                {
                    return(true);
                }
            }
			
			// A new validation object is created on each call, so its counts start fresh for every
			// run.
			Ddr23Validation MyTestSummary = new Ddr23Validation( );
			// Limits are fetched by test number. 1300 to 1500 are not fetched; Test1300 to
			// Test1500 use GenericTest2, which reports only pass or fail.
			TestLimits myLimits = ZenriVio.Framework.FW.Analysis.GetTestLimits(100);
			TestLimits myLimits1 = ZenriVio.Framework.FW.Analysis.GetTestLimits(200);
			TestLimits myLimits2 = ZenriVio.Framework.FW.Analysis.GetTestLimits(300);
			TestLimits myLimits3 = ZenriVio.Framework.FW.Analysis.GetTestLimits(400);
			TestLimits myLimits4 = ZenriVio.Framework.FW.Analysis.GetTestLimits(500);
			TestLimits myLimits5 = ZenriVio.Framework.FW.Analysis.GetTestLimits(600);
			TestLimits myLimits6 = ZenriVio.Framework.FW.Analysis.GetTestLimits(700);
			TestLimits myLimits7 = ZenriVio.Framework.FW.Analysis.GetTestLimits(800);
			TestLimits myLimits8 = ZenriVio.Framework.FW.Analysis.GetTestLimits(900);
			TestLimits myLimits9 = ZenriVio.Framework.FW.Analysis.GetTestLimits(1000);
			TestLimits myLimits10 = ZenriVio.Framework.FW.Analysis.GetTestLimits(1100);
			TestLimits myLimits11 = ZenriVio.Framework.FW.Analysis.GetTestLimits(1200);

			TestLimits myLimits15 = ZenriVio.Framework.FW.Analysis.GetTestLimits(1600);
			TestLimits myLimits16 = ZenriVio.Framework.FW.Analysis.GetTestLimits(1700);
			TestLimits myLimits17 = ZenriVio.Framework.FW.Analysis.GetTestLimits(1800);
			TestLimits myLimits18 = ZenriVio.Framework.FW.Analysis.GetTestLimits(1900);
			TestLimits myLimits19 = ZenriVio.Framework.FW.Analysis.GetTestLimits(2000);
			TestLimits myLimits20 = ZenriVio.Framework.FW.Analysis.GetTestLimits(2100);
			TestLimits myLimits21 = ZenriVio.Framework.FW.Analysis.GetTestLimits(2200);
			TestLimits myLimits22 = ZenriVio.Framework.FW.Analysis.GetTestLimits(2300);
			TestLimits myLimits23 = ZenriVio.Framework.FW.Analysis.GetTestLimits(2400);
			TestLimits myLimits24 = ZenriVio.Framework.FW.Analysis.GetTestLimits(2500);
			TestLimits myLimits25 = ZenriVio.Framework.FW.Analysis.GetTestLimits(2600);
			TestLimits myLimits26 = ZenriVio.Framework.FW.Analysis.GetTestLimits(2700);
			TestLimits myLimits27 = ZenriVio.Framework.FW.Analysis.GetTestLimits(2800);
			TestLimits myLimits28 = ZenriVio.Framework.FW.Analysis.GetTestLimits(2900);
			TestLimits myLimits29 = ZenriVio.Framework.FW.Analysis.GetTestLimits(3000);
			TestLimits myLimits30 = ZenriVio.Framework.FW.Analysis.GetTestLimits(3100);
			TestLimits myLimits31 = ZenriVio.Framework.FW.Analysis.GetTestLimits(3200);
			TestLimits myLimits32 = ZenriVio.Framework.FW.Analysis.GetTestLimits(3300);
			TestLimits myLimits33 = ZenriVio.Framework.FW.Analysis.GetTestLimits(3400);
			TestLimits myLimits34 = ZenriVio.Framework.FW.Analysis.GetTestLimits(3500);
			TestLimits myLimits35 = ZenriVio.Framework.FW.Analysis.GetTestLimits(3600);
			TestLimits myLimits36 = ZenriVio.Framework.FW.Analysis.GetTestLimits(3700);
			TestLimits myLimits37 = ZenriVio.Framework.FW.Analysis.GetTestLimits(3800);
			TestLimits myLimits38 = ZenriVio.Framework.FW.Analysis.GetTestLimits(3900);
			TestLimits myLimits39 = ZenriVio.Framework.FW.Analysis.GetTestLimits(4000);
			TestLimits myLimits40 = ZenriVio.Framework.FW.Analysis.GetTestLimits(4100);
			TestLimits myLimits41 = ZenriVio.Framework.FW.Analysis.GetTestLimits(4200);
			TestLimits myLimits42 = ZenriVio.Framework.FW.Analysis.GetTestLimits(4300);
			TestLimits myLimits43 = ZenriVio.Framework.FW.Analysis.GetTestLimits(4400);
			TestLimits myLimits44 = ZenriVio.Framework.FW.Analysis.GetTestLimits(4500);
			TestLimits myLimits45 = ZenriVio.Framework.FW.Analysis.GetTestLimits(4600);

			// The RAS minimum comes from the limit for test 200 and the maximum from test 100,
			// which matches Test100 reporting a maximum and Test200 a minimum.
			MyTestSummary.m_dtRASmin = myLimits1.Min;//TRAS
			MyTestSummary.m_dtRASmax = myLimits.Max;//TRAS

			MyTestSummary.m_dtRCD = myLimits2.Min;//TRCD
			MyTestSummary.m_dtRP = myLimits3.Min;//TRP
			// Casting to uint or int truncates a fractional limit, so a minimum of 4.7 becomes 4.
			MyTestSummary.m_ntRTP = (uint)myLimits4.Min;//TRTP
			MyTestSummary.m_ntDRW = (uint)myLimits5.Min;//TDQSS negminq/r
			MyTestSummary.m_ntDWP = (uint)myLimits6.Min;//TDQSS
			MyTestSummary.m_ntDWR = (uint)myLimits7.Min;//DQSS
			MyTestSummary.m_ntCCD = (uint)myLimits8.Min;//DQSS
			MyTestSummary.m_dtRFC = myLimits9.Min;//TRFC
			MyTestSummary.m_dtRRD = myLimits10.Min;//TRRD
			MyTestSummary.m_dtFAW = myLimits11.Min;//TFAW
			MyTestSummary.m_dtRC = myLimits15.Min;//TRC
			MyTestSummary.m_dtREFBW = myLimits16.Min;//TREFBW
			MyTestSummary.m_dtZQCL = myLimits17.Min;//TZQCL
	
			MyTestSummary.m_dtZQCSlpddr2 = myLimits18.Min;//TZQCS for lpddr2
			MyTestSummary.m_dtZQINIT = myLimits19.Min;//TZQINIT
			MyTestSummary.m_dtZQRESET = myLimits20.Min;//TZQRESET

			MyTestSummary.m_nMRW = (int)myLimits21.Min;//MRW
			MyTestSummary.m_nMRR = (int)myLimits22.Min;//MRR

			//lpddr3

			MyTestSummary.m_dtREFW = myLimits23.Max;//TREFW
			MyTestSummary.m_dtRFCab = myLimits24.Min;//TRFCAB
			MyTestSummary.m_dtRFCpb = myLimits25.Min;//TRFCPB
			// This value and REFW above use the limit's Max, like Test2400 and Test2700, which
			// report maxima.
			MyTestSummary.m_dtREFITimesNine = myLimits26.Max;//TREFI

			MyTestSummary.m_dtZQoper = myLimits27.Min;//TZQOPER
			MyTestSummary.m_dtZQCSddr3 = myLimits28.Min;//TZQCS

			MyTestSummary.m_ntMRD = (int)myLimits29.Min;//TMMRD DDR3(4), LPDDR3(5)
			MyTestSummary.m_dtMOD = myLimits30.Min;//TMOD

			MyTestSummary.m_ntREFPDEN = (int)myLimits31.Min;//REFPDEN
			MyTestSummary.m_ntRDPDEN = (int)myLimits32.Min;//RDPDEN
			MyTestSummary.m_ntWRPDEN = (int)myLimits33.Min;//WRPDEN
			MyTestSummary.m_dtRPab = myLimits34.Min;//TRPAB
			MyTestSummary.m_dtRPpb = myLimits35.Min;//TRPPB
			MyTestSummary.m_dtXPR = myLimits36.Min;//TXPR
			MyTestSummary.m_ntXSDLL = (int)myLimits37.Min;//XSDLL
			MyTestSummary.m_dtXPDLL = myLimits38.Min;//TXPDLL

			//DDR3
			MyTestSummary.m_ntCKE = (int)myLimits39.Min;//TCKE(LPDDR3), TCKEmin(DDR3)
			MyTestSummary.m_dtCKESR = myLimits40.Min;//TCKESR (LPDDR3)
			MyTestSummary.m_dtDPD = myLimits41.Min;//TDPD

			//DDR4 and LPDDR3

			MyTestSummary.m_dtXSR = myLimits42.Min;//TXSR
			MyTestSummary.m_dtXP = myLimits43.Min;//TXP
			MyTestSummary.m_ntCCD_L = (uint)myLimits44.Min;//TCCD_L
			MyTestSummary.m_dtRRD_L = myLimits45.Min;//trrd_l

			// The validation object receives the type as one of the seven codes above.
			MyTestSummary.DDR = nDDRType;

			MyTestSummary.InitCompliance();

			// Each flag records that a required bus was found by its exact name. The checks
			// further down decide, by DDR type, which flags must all be true.
			bool DataRead = false;//sample num
			bool CSDataRead = false;//cs
			bool CKDataRead = false;//ck
			bool CKEDataRead = false;//cke
			bool RASCASWEAPDataRead = false;//IReadCommandData
			bool BGDataRead = false;
			bool BADataRead = false;//ba
			bool ADDRDataRead = false;//addr
			bool fbAP = false;
			bool fbAB = false;
			bool fbCARR = false;
			bool fbCARF = false;
			bool fbResetFound = false;

			try
			{
				foreach (AgtLA.BusSignal sig3 in mModule.BusSignals as AgtLA.BusSignals)
				{
					if (sig3.Name == "Sample Number")
					{
						DataRead = true;
						break;
					}
				}
				// Stays 1 if there is no CS# bus; it bounds the CKE mask loop below to the CS#
				// width.
				int nPinWidth = 1;
				foreach (AgtLA.BusSignal sig4 in mModule.BusSignals as AgtLA.BusSignals)
				{
					if (sig4.Name == "CS#")
					{
                        if (sig4.BitSize == 0)
                        {
                            // A zero-width CS# cannot select anything, so the run ends with the
                            // empty validation's results.
                            MessageBox.Show("CS# Bus width should not be 0.");
                            return mReportResults(MyTestSummary);
                        }

						CSDataRead = true;
						// Bit j is set for each selected chip select within the bus width. With a
						// 2-bit CS# and CS0 and CS1 selected, the mask is 3. A zero mask leaves
						// nothing to analyze and ends the run.
						MyTestSummary.CSnMask = 0;
						nPinWidth = sig4.BitSize;
						for (int j = 0; j < nPinWidth; j++)
						{
							if (true == GetActivateCS(j))
							{
								MyTestSummary.CSnMask |= (byte)(1 << j);
							}
						}
						if (MyTestSummary.CSnMask == 0)
						{
							UserMsg.Tell("Please select at least one Chip Select in the Setup Tab.", "Select a Chip Select in SetUp Tab", UserMsg.EMsgType.Error);
							return mReportResults(MyTestSummary);
						}
						break;
					}
				}
				foreach (AgtLA.BusSignal sig5 in mModule.BusSignals as AgtLA.BusSignals)
				{
					if (sig5.Name == "COMMAND")
					{
						// LPDDR2, LPDDR3 and DDR4 need a 4-bit COMMAND bus and the other types a
						// 3-bit one; a wrong width ends the run with a message.
						if (sig5.BitSize != 4)
						{
							if ((nDDRType == LPDDR2) || (nDDRType == LPDDR3))
							{
								UserMsg.Tell(@"The COMMAND bus is the wrong width for LPDDR2/3." + "\n" +
									@"The COMMAND bus should be the 4 signals (CA0 (bit 3), CA1 (bit 2), CA2 (bit 1), CA3 (bit 0))."
									, "COMMAND bus wrong width", UserMsg.EMsgType.Error);
								return mReportResults(MyTestSummary);
							}
						}
						if ((sig5.BitSize != 4) && (nDDRType == DDR4))
						{
							UserMsg.Tell(@"The COMMAND bus is the wrong width for DDR4." + "\n" +
								@"The COMMAND bus should be the 4 signals (ACT# (bit 3), RAS# (bit 2), CAS# (bit 1), WE# (bit 0))."
								, "COMMAND bus wrong width", UserMsg.EMsgType.Error);
							return mReportResults(MyTestSummary);
						}
						if ((sig5.BitSize != 3) && (nDDRType != LPDDR2) && (nDDRType != LPDDR3) && (nDDRType != DDR4))
						{
							UserMsg.Tell(@"The COMMAND bus is the wrong width for DDR2/3 or LPDDR." + "\n" +
								@"The COMMAND bus should be the 3 signals (RAS# (bit 2), CAS# (bit 1), WE# (bit 0))."
								, "COMMAND bus wrong width", UserMsg.EMsgType.Error);
							return mReportResults(MyTestSummary);
						}
						RASCASWEAPDataRead = true;
						break;
					}
				}
				foreach (AgtLA.BusSignal sig6 in mModule.BusSignals as AgtLA.BusSignals)
				{
					if (sig6.Name == "CK0")
					{
						CKDataRead = true;
						break;
					}
				}
				foreach (AgtLA.BusSignal sig7 in mModule.BusSignals as AgtLA.BusSignals)
				{
					if (sig7.Name == "CKE")
					{
						CKEDataRead = true;
						// For each analyzed chip select, the bit of its chosen CKE is set, so CS0
						// on CKE1 and CS1 on CKE0 give a mask of 3. A choice at or beyond the CKE
						// width ends the run and asks for Refresh.
						MyTestSummary.mCKEMask = 0;
						for (int j = 0; j < nPinWidth; j++)
						{
							if ((MyTestSummary.CSnMask & (byte)(1 << j)) != 0)
							{
								if (GetActivateCKE(j) >= sig7.BitSize)
								{
									UserMsg.Tell("CKE selection in the Setup Tab exceeds CKE bus width.\nPlease press \"Refresh\" in the Setup Tab.", "CKE selection exceeds CKE bus width", UserMsg.EMsgType.Error);
									return mReportResults(MyTestSummary);
								}
								MyTestSummary.n_CKE_Selected[j] = GetActivateCKE(j);
								byte nCKE = (byte)(1 << GetActivateCKE(j));
								MyTestSummary.mCKEMask |= nCKE;
							}
						}
						break;
					}
				}
				// LPDDR2 and LPDDR3 need the AB, AP and both CA9_0 buses; other types look for
				// ADDR and RESET# instead.
				if ((nDDRType == LPDDR2) || (nDDRType == LPDDR3))
				{
					foreach (AgtLA.BusSignal sig11 in mModule.BusSignals as AgtLA.BusSignals)
					{
						if (sig11.Name == "AB")
						{
							fbAB = true;
							break;
						}
					}
					foreach (AgtLA.BusSignal sig8 in mModule.BusSignals as AgtLA.BusSignals)
					{
						if (sig8.Name == "AP")
						{
							fbAP = true;
							break;
						}
					}
					foreach (AgtLA.BusSignal sig13 in mModule.BusSignals as AgtLA.BusSignals)
					{
						if (sig13.Name == "CA9_0_R")
						{
							fbCARR = true;
							break;
						}
					}
					foreach (AgtLA.BusSignal sig14 in mModule.BusSignals as AgtLA.BusSignals)
					{
						if (sig14.Name == "CA9_0_F")
						{
							fbCARF = true;
							break;
						}
					}
				}
				else
				{
					foreach (AgtLA.BusSignal sig9 in mModule.BusSignals as AgtLA.BusSignals)
					{
						if (sig9.Name == "ADDR")
						{
							ADDRDataRead = true;
							break;
						}
					}
					foreach (AgtLA.BusSignal sig12 in mModule.BusSignals as AgtLA.BusSignals)
					{
						if (sig12.Name == "RESET#")
						{
							fbResetFound = true;
							break;
						}
					}
				}
				foreach (AgtLA.BusSignal sig10 in mModule.BusSignals as AgtLA.BusSignals)
				{
					if (sig10.Name == "BA")
					{
						BADataRead = true;
						// The BA width gives the bank count: 1 bit gives 2 banks, 2 bits 4, 3 bits
						// 8, and any other width 16.
						if (sig10.BitSize == 1)
						{
							MyTestSummary.NumberOfBanks = 2;
						}
						else if (sig10.BitSize == 2)
						{
							MyTestSummary.NumberOfBanks = 4;
						}
						else if (sig10.BitSize == 3)
						{
							MyTestSummary.NumberOfBanks = 8;
						}
						else
						{
							MyTestSummary.NumberOfBanks = 16;
						}
						break;
					}
				}
				// BG multiplies the bank count by 2 for 1 bit or by 4 for 2 bits. 4 banks from BA
				// times 4 gives 16, but 8 times 4 gives 32, which exceeds 16 and ends the run.
				// This check applies to any type whose module has a BG bus.
				foreach (AgtLA.BusSignal sigBG in mModule.BusSignals as AgtLA.BusSignals)
				{
					if (sigBG.Name == "BG")
					{
						BGDataRead = true;
						if (sigBG.BitSize == 1)
						{
							MyTestSummary.NumberOfBanks *= 2;
						}
						else if (sigBG.BitSize == 2)
						{
							MyTestSummary.NumberOfBanks *= 4;
						}
						// The limit of 16 is checked after the multiply, so a 4-bit BA alone, at
						// 16, still passes when BG is absent.
						if (MyTestSummary.NumberOfBanks > 16)
						{
							UserMsg.Tell("For DDR4, BA must be 2 bits and BG must be 1 or 2 bits", "Signal Width Error", UserMsg.EMsgType.Error);
							return mReportResults(MyTestSummary);
						}
						break;
					}
				}
				// Lists every missing required bus by name in one message. RESET# is not among the
				// required flags, so it appears in the message only when another bus is also
				// missing.
				if ((nDDRType == LPDDR2) || (nDDRType == LPDDR3))
				{
					if (DataRead && CSDataRead && CKDataRead && CKEDataRead && fbAP && fbAB && BADataRead && RASCASWEAPDataRead && fbCARR && fbCARF)
					{
						// found them
					}
					else
					{
						StringBuilder sb = new StringBuilder();
						if (DataRead == false)
						{
							sb.Append("\"Sample Number\"");
						}
						if (CSDataRead == false)
						{
							sb.Append("\"CS#\"");
						}
						if (CKDataRead == false)
						{
							sb.Append("\"CK0\"");
						}
						if (CKEDataRead == false)
						{
							sb.Append("\"CKE\"");
						}
						if (fbAP == false)
						{
							sb.Append("\"AP\"");
						}
						if (fbAB == false)
						{
							sb.Append("\"AB\"");
						}
						if (BADataRead == false)
						{
							sb.Append("\"BA\"");
						}
						if (RASCASWEAPDataRead == false)
						{
							sb.Append("\"COMMAND\"");
						}
						if (fbCARR == false)
						{
							sb.Append("\"CA9_0_R\"");
						}
						if (fbCARF == false)
						{
							sb.Append("\"CA9_0_F\"");
						}
                                                string sMessage = "Signal name not found : \n" + sb.ToString( );
						UserMsg.Tell(sMessage, "Missing Signals", UserMsg.EMsgType.Error);
						return mReportResults(MyTestSummary);
					}
				}
				else
				{
					if (nDDRType == DDR4)
					{
						if (DataRead && CSDataRead && CKDataRead && CKEDataRead && ADDRDataRead && BADataRead && RASCASWEAPDataRead && BGDataRead)
						{
							// found them
						}
						else
						{
							StringBuilder sb = new StringBuilder();
							if (DataRead == false)
							{
								sb.Append("\"Sample Number\"");
							}
							if (CSDataRead == false)
							{
								sb.Append("\"CS#\"");
							}
							if (CKDataRead == false)
							{
								sb.Append("\"CK0\"");
							}
							if (CKEDataRead == false)
							{
								sb.Append("\"CKE\"");
							}
							if (ADDRDataRead == false)
							{
								sb.Append("\"ADDR\"");
							}
							if (BGDataRead == false)
							{
								sb.Append("\"BG\"");
							}
							if (BADataRead == false)
							{
								sb.Append("\"BA\"");
							}
							if (RASCASWEAPDataRead == false)
							{
								sb.Append("\"COMMAND\"");
							}
 							if (fbResetFound == false)
 							{
 								sb.Append("\"RESET#\"");
 							}
						
                                                        string sMessage = "Signal name not found : \n" + sb.ToString( );
							UserMsg.Tell(sMessage, "Missing Signals", UserMsg.EMsgType.Error);
							return mReportResults(MyTestSummary);
						}
					}
					else
					{
						if (DataRead && CSDataRead && CKDataRead && CKEDataRead && ADDRDataRead && BADataRead && RASCASWEAPDataRead)
						{
							// found them
						}
						else
						{
							StringBuilder sb = new StringBuilder();
							if (DataRead == false)
							{
								sb.Append("\"Sample Number\"");
							}
							if (CSDataRead == false)
							{
								sb.Append("\"CS#\"");
							}
							if (CKDataRead == false)
							{
								sb.Append("\"CK0\"");
							}
							if (CKEDataRead == false)
							{
								sb.Append("\"CKE\"");
							}
							if (ADDRDataRead == false)
							{
								sb.Append("\"ADDR\"");
							}
							if (BADataRead == false)
							{
								sb.Append("\"BA\"");
							}
							if (RASCASWEAPDataRead == false)
							{
								sb.Append("\"COMMAND\"");
							}
 							if (fbResetFound == false)
 							{
 								sb.Append("\"RESET#\"");
 							}

                                                string sMessage = "Signal name not found : \n" + sb.ToString( );
							UserMsg.Tell(sMessage, "Missing Signals", UserMsg.EMsgType.Error);
							return mReportResults(MyTestSummary);
						}
					}
				}
			}
			catch (System.Exception ed)
			{
				// Any exception during these checks is shown with its stack trace, and processing
				// then continues with the sample reading below.
				MessageBox.Show(ed.Message + "\n" + ed.StackTrace);
			}
			double fRuntimeSec = 0;
			AgtLA.BusSignal busAddrEvent = null;
			// Sample Number is searched for again here; if it is absent, only a message is shown
			// and the unrun validation's results are reported.
			for (int i = 0; i < mModule.BusSignals.Count; i++)
			{
				if ((mModule.BusSignals[i]).Name == "Sample Number")
				{
					busAddrEvent = mModule.BusSignals[i];
					break;
				}
			}
			if (busAddrEvent == null)
			{
				MessageBox.Show("Sample Number is not found.");
			}
			else
			{
				// The sample bus supplies the capture's sample range and end time, which the
				// slicing below uses.
				AgtLA.SampleBusSignalData sampleData = (AgtLA.SampleBusSignalData)busAddrEvent.BusSignalData;
				double StartTime = sampleData.StartTime;
				fRuntimeSec = sampleData.EndTime;

				long[] StartAddress = new long[DIVIDE];
				long[] EndAddress = new long[DIVIDE];

				// Captures spanning more than 16777216 samples are cut into DIVIDE slices. With
				// StartSample 0 and 30,000,000 samples, slices end at 2,999,999, 5,999,999 and so
				// on, and the last slice ends at EndSample. Each slice starts one sample after the
				// previous one ends.
				int nDivide = 1;
				if (sampleData.EndSample - sampleData.StartSample > 16777216)
				{
					nDivide = DIVIDE;
				}

				if (nDivide > 1)
				{
					StartAddress[0] = sampleData.StartSample;
					EndAddress[nDivide - 1] = sampleData.EndSample;

					for (int nCurrentDivision = 0; nCurrentDivision < nDivide - 1; nCurrentDivision++)
					{
						EndAddress[nCurrentDivision] = sampleData.GetNumSamples(sampleData.StartTime, fRuntimeSec) / nDivide * (nCurrentDivision + 1) + sampleData.StartSample - 1;
						// A computed boundary outside the captured range ends the run with a
						// message.
						if ((EndAddress[nCurrentDivision] < sampleData.StartSample) || (sampleData.EndSample < EndAddress[nCurrentDivision]))
						{
							MessageBox.Show("End index is out of data range.");
							return mReportResults(MyTestSummary);
						}
						StartAddress[nCurrentDivision + 1] = EndAddress[nCurrentDivision] + 1;
						if ((StartAddress[nCurrentDivision + 1] < sampleData.StartSample) || (sampleData.EndSample < StartAddress[nCurrentDivision + 1]))
						{
							MessageBox.Show("Start index is out of data range.");
							return mReportResults(MyTestSummary);
						}
					}
				}
				else
				{
					StartAddress[0] = sampleData.StartSample;
					EndAddress[0] = sampleData.EndSample;
				}

				// Lets the UI handle pending messages before the long analysis begins.
				Application.DoEvents();
				MyTestSummary.LateInitCompliance();

				// Progress is passed to the framework as fProgress divided by 100.
				double fProgressTickFraction = .001;
				double fMaxProgress = 1000;
				double fProgress = 0;

				ZenriVio.Framework.FW.Run.ConfigureTestStepProgressIndicator(fProgressTickFraction, fMaxProgress);
				bool bUserStopped = false;

				for (int nCurrentDivision = 0; (nCurrentDivision < nDivide) && (bUserStopped == false); nCurrentDivision++)
				{
					// ClearAnalyzedData is called once per slice, not per chunk.
					MyTestSummary.ClearAnalyzedData();
					// Number of MAX_PARSE_SIZE chunks in this slice, rounded up. A slice of
					// 15,000,001 samples gives 2 chunks: 0 to 10,485,759, and 10,485,760 to
					// 15,000,000 after the last end is clipped.
					long nChunks = (long)Math.Ceiling((EndAddress[nCurrentDivision] - StartAddress[nCurrentDivision] + 1) / 10485760.0);

					for (int nCurrentChunk = 0; nCurrentChunk < nChunks; nCurrentChunk++)
					{
						// Chunk k covers MAX_PARSE_SIZE samples starting k times that size past
						// the slice start; the last chunk is clipped to the slice end.
						int nStart = (int)((MAX_PARSE_SIZE * nCurrentChunk) + StartAddress[nCurrentDivision]);
						int nEnd = (int)((MAX_PARSE_SIZE * (nCurrentChunk + 1)) - 1 + StartAddress[nCurrentDivision]);
						if (nEnd > EndAddress[nCurrentDivision])
						{
							nEnd = (int)EndAddress[nCurrentDivision];
						}

						// Each bus read in a chunk adds this share of progress. BA adds four
						// shares in all, since it also reads the time stamps.
						double fProgressPerChunkPerDivision = 10.0 / (nChunks * nDivide);

						bool bCS = false;
						bool bCLK = false;
						bool bCKE = false;
						bool bRASCASWEAP = false;
						bool bADDR = false;
						bool bBA = false;
						bool bBG = false;
						bool bAP = false;
						bool bAB = false;
						bool bCARR = false;
						bool bCARF = false;

						// Every bus of the module is visited, but only the named buses are read,
						// each for samples nStart to nEnd, into the validation object's matching
						// array.
						for (int i = 0; i < mModule.BusSignals.Count; i++)
						{
							AgtLA.BusSignal busEvent = (AgtLA.BusSignal)mModule.BusSignals[i];
							AgtLA.SampleBusSignalData data = (AgtLA.SampleBusSignalData)busEvent.BusSignalData;
							int nActualStart = 0;
							if (busEvent.Name == "CS#")
							{
								MyTestSummary.CSn7_0 = (byte[])data.GetDataBySample(nStart, nEnd, AgtDataType.Byte, out nActualStart);
								bCS = true;
								fProgress += fProgressPerChunkPerDivision;
							}
							else if (busEvent.Name == "COMMAND")
							{
								MyTestSummary.COMMAND = (byte[])data.GetDataBySample(nStart, nEnd, AgtDataType.Byte, out nActualStart);
								bRASCASWEAP = true;
								fProgress += fProgressPerChunkPerDivision;
							}
							else if (busEvent.Name == "CK0")
							{
								MyTestSummary.CK = (byte[])data.GetDataBySample(nStart, nEnd, AgtDataType.Byte, out nActualStart);
								bCLK = true;
								fProgress += fProgressPerChunkPerDivision;
							}
							else if (busEvent.Name == "CKE")
							{
								MyTestSummary.CKE = (byte[])data.GetDataBySample(nStart, nEnd, AgtDataType.Byte, out nActualStart);
								bCKE = true;
								fProgress += fProgressPerChunkPerDivision;
							}
							else if (busEvent.Name == "BA")
							{
								MyTestSummary.BA = (byte[])data.GetDataBySample(nStart, nEnd, AgtDataType.Byte, out nActualStart);
								fProgress += fProgressPerChunkPerDivision;
								// Progress and the user-stop check come before the time read, so a
								// stop here skips the time stamps for this chunk.
								ZenriVio.Framework.FW.Run.TestStepProgress = fProgress / 100.0;
								if (ZenriVio.Framework.FW.Run.UserStopped)
								{
									bUserStopped = true;
									break;
								}
								// The time stamps for the chunk are read from the BA bus data.
								MyTestSummary.TIME = (double[])data.GetTime(nStart, nEnd, AgtDataType.TimeDouble, out nActualStart);
								bBA = true;
								fProgress += fProgressPerChunkPerDivision * 3;
							}
							else if ((nDDRType == LPDDR2) || (nDDRType == LPDDR3))
							{
								if (busEvent.Name == "AP")
								{
									MyTestSummary.AP = (byte[])data.GetDataBySample(nStart, nEnd, AgtDataType.Byte, out nActualStart);
									bAP = true;
									fProgress += fProgressPerChunkPerDivision;
								}
								if (busEvent.Name == "AB")
								{
									MyTestSummary.AB = (byte[])data.GetDataBySample(nStart, nEnd, AgtDataType.Byte, out nActualStart);
									bAB = true;
									fProgress += fProgressPerChunkPerDivision;
								}
								if (busEvent.Name == "CA9_0_R")
								{
									MyTestSummary.CAR = (uint[])data.GetDataBySample(nStart, nEnd, AgtDataType.UnsignedLong, out nActualStart);
									bCARR = true;
								}
								if (busEvent.Name == "CA9_0_F")
								{
									MyTestSummary.CAF = (uint[])data.GetDataBySample(nStart, nEnd, AgtDataType.UnsignedLong, out nActualStart);
									bCARF = true;
								}
							}
							else
							{
								if (busEvent.Name == "ADDR")
								{
									MyTestSummary.A15_0 = (uint[])data.GetDataBySample(nStart, nEnd, AgtDataType.UnsignedLong, out nActualStart);
									bADDR = true;
									fProgress += fProgressPerChunkPerDivision;
								}
								if (busEvent.Name == "RESET#")
								{
									MyTestSummary.RESETn = (byte[])data.GetDataBySample(nStart, nEnd, AgtDataType.Byte, out nActualStart);
									fProgress += fProgressPerChunkPerDivision;
								}
								if ((nDDRType == DDR4) && (busEvent.Name == "BG"))
								{
									MyTestSummary.BG = (byte[])data.GetDataBySample(nStart, nEnd, AgtDataType.Byte, out nActualStart);
									bBG = true;
								}
							}
							ZenriVio.Framework.FW.Run.TestStepProgress = fProgress / 100.0;
							if (ZenriVio.Framework.FW.Run.UserStopped)
							{
								bUserStopped = true;
								break;
							}
						}
						// A user stop ends the chunk loop without running compliance on this
						// chunk, and the outer loop condition also checks bUserStopped.
						if (bUserStopped)
						{
							break;
						}
						// Repeats the presence check on what was actually read; a bus missing here
						// ends the run.
						if ((nDDRType == LPDDR2) || (nDDRType == LPDDR3))
						{
							if (bCS && bCLK && bCKE && bAP && bAB && bCARR && bRASCASWEAP && bCARF && bBA)
							{
								// found them
							}
							else
							{
								MessageBox.Show("CKE, CS#, COMMAND, BA, AP, AB, CA9_0_R, CA9_0_F or CK0 bus/signal(s) are not found.");
								return mReportResults(MyTestSummary);
							}
						}
						else
						{
							if ((nDDRType == DDR4) && (bCS && bCLK && bCKE && bADDR && bBA && bBG && bRASCASWEAP))
							{
								// found them
							}
							else
							{
								if ((nDDRType != DDR4) && (bCS && bCLK && bCKE && bADDR && bBA && bRASCASWEAP))
								{
									// found them
								}
								else
								{
									string sMessage = "CKE,CS#,COMMAND,";
									if (nDDRType == DDR4)
									{
										sMessage += "BG,";
									}
									sMessage += "BA,ADDR,CK0, or RESET# bus/signal(s) are not found.";
									MessageBox.Show(sMessage);
									return mReportResults(MyTestSummary);
								}
							}
						}
						// Runs compliance on the arrays just filled, passing the chunk's first
						// sample number.
						MyTestSummary.RunCompliance(nStart);
					}
				}
			}

			return mReportResults(MyTestSummary);
		}

		/// <summary>
		/// Copies results into Summary and Table and always returns true. Occurrences and failures
		/// are formatted as integer strings. Min, max and average are formatted by test kind:
		/// time-based tests in exponent form, state-count tests as counts with a two-decimal
		/// average, and all other slots as "0". Each compliance message then becomes a Table row.
		/// </summary>
		bool mReportResults(Ddr23Validation MyTestSummary)
		{
			for( int TableIndex = 0 ; TableIndex < NUMBEROFTESTS ; TableIndex ++ )
			{
				Summary[ TableIndex ].sOccurrences = (MyTestSummary.m_MyTestSummary[ TableIndex ].nOccurrences).ToString("D");
				Summary[ TableIndex ].sFailures = (MyTestSummary.m_MyTestSummary[ TableIndex ].nFailures).ToString("D");
				
				string str1;//min
				string str2;//max
				string SFA;
				switch(TableIndex)
				{
                    case 1:	//TRAS-Max
					case 2:	//TRCD-Min
					case 3:	//TRP-Min
					case 4:	//TRTP-Min

					case 10://TDQSS-Min
					case 11://TDQSS-Min
					case 12://TDQSS-Min
					case 16://TRFC-Min
					case 17://TRRD-Min
					case 18://TFAW-Min
                    case 19://TRC-Min
					case 20://TREFBW-Min
					case 21://TZQCL-Min
                    case 24://TZQCS-Min(LPDDR2)
					case 25://TZQINIT-Min
					case 26://TZQRESET-Min
					case 27://TRFCAB-Min
					case 28://TRFCPB-Min
					case 29://TREFI-Max
					
					case 31://TZQOPER-Min
					case 35://TRPAB-Min
					case 36://TRPPB-Min
					case 37://TXPR-Min
                    case 39://TXPDLL-Min
					case 41://TDPD-Min
                    case 42://TXSR-Min
                    case 43://TXP-Min
                    case 44://TCCD_L-Min
                    case 46://TRRD_L-Min
        				str1 = (MyTestSummary.m_MyTestSummary[ TableIndex ].dMinTime).ToString("e");
						str2 = (MyTestSummary.m_MyTestSummary[ TableIndex ].dMaxTime).ToString("e");
						// The average failure time is dSumFailureTime divided by nFailures; 3e-8
						// over 3 failures gives 1e-8 before formatting.
						SFA = (MyTestSummary.m_MyTestSummary[ TableIndex ].dSumFailureTime / MyTestSummary.m_MyTestSummary[ TableIndex ].nFailures).ToString("e");
						break;

					case 5:	//TMRD-Ck
					case 6:	//TWR-Ck
					case 7:	//TMOD-Min
					case 8:	//TXSNR
					case 9:	//TXSRD
                    case 22:	//MRR_L_MIN
                    case 23:	//MRR_L_Max
                    case 30:	//TZQCSddr3-Min 
					case 32:	//MRW_S-Ck
					case 33:	//MRW_L-Ck
					case 34:	//REFPDEN-Ck
					case 38:	//XSDLL-CK
					case 40:	//TCKE-Ck
                    case 45:	//TMMRD-ck
						str1 = (MyTestSummary.m_MyTestSummary[ TableIndex ].nMinStateCount).ToString("D");
						str2 = (MyTestSummary.m_MyTestSummary[ TableIndex ].nMaxStateCount).ToString("D");
						// Both values are cast to double so the average keeps its fraction: 7
						// states over 2 failures gives 3.50.
						SFA = ((double)(MyTestSummary.m_MyTestSummary[ TableIndex ].nSumFailureStateCount) / (double)(MyTestSummary.m_MyTestSummary[ TableIndex ].nFailures)).ToString("F2");
						break;
					default:
						str1 = "0";
						str2 = "0";
						SFA = "0";
						break;
				}
				
				Summary[ TableIndex ].sMax= str2;
				Summary[ TableIndex ].sMin= str1;
				Summary[ TableIndex ].sAvgerage= SFA;
			}
			int Index1;
			for(Index1 = 0 ; Index1 < MyTestSummary.m_nComplianceIndex ; Index1 ++ )
			{
				int TempTestNumber, Temp1, Temp2, Temp3;
				double TempTimer7;
				TempTestNumber = (int)(MyTestSummary.m_MyComplianceMessage[Index1].nTestNumber);
				Temp1 = (int)(MyTestSummary.m_MyComplianceMessage[Index1].nStateCount);
				Temp2 = (int)(MyTestSummary.m_MyComplianceMessage[Index1].nStateNumber);
				// The state pair is the failing interval's start and end: nStateNumber 120 with
				// nStateCount 8 gives the caption "112   120".
				Temp3 = Temp2-Temp1;
				TempTimer7 = MyTestSummary.m_MyComplianceMessage[Index1].nDeltaCount;
			
				Table[Index1].nTestNumber = TempTestNumber;
				string temp1;//statenumberpair
				string temp2;//sMessage
				switch(TempTestNumber)
				{
                    case 1: //TRAS-Max
					case 2:	//TRCD-Min
					case 3:	//TRP-Min
					case 4:	//TRTP-Min

					case 10://TDQSS-Min
					case 11://TDQSS-Min
					case 12://TDQSS-Min
					case 16://TRFC-Min
					case 17://TRRD-Min
					case 18://TFAW-Min
                    case 19://TRC-Min
					case 20://TREFBW-Min
					case 21://TZQCL-Min
                    case 24://TZQCS-Min(LPDDR2)
					case 25://TZQINIT-Min
					case 26://TZQRESET-Min
					case 27://TRFCAB-Min
					case 28://TRFCPB-Min
					case 29://TREFI-Max

					case 31://TZQOPER-Min
					case 35://TRPAB_Min
					case 36://TRPPB_Min
					case 37://TXPR -Min
                    case 39://TXPDLL-Min
					case 41://TDPD_Min
                    case 42://TXSR-Min
                    case 43://TXP-Min
                    case 44://TCCD_L-Min
                    case 46://TRRD_L-Min
					temp1 = (Temp3).ToString("D")+"   "+ (Temp2).ToString("D");
					// Converts seconds to nanoseconds rounded to two places, so 1.25e-8 gives
					// "12.5 ns".
					temp2 = (Convert.ToString(Math.Round(1000000000*(MyTestSummary.m_MyComplianceMessage[Index1].dTime), 2))+" ns");
						break;

					case 5:	//TMRD-Ck
					case 6:	//TWR-Ck
					case 7:	//TMOD-Min
					case 8:	//TXSNR
					case 9:	//TXSRD
                    case 22:	//MRR_L_MIN
                    case 23:	//MRR_L_Max
                    case 30:	//TZQCSddr3-Min 
					case 32:	//MRW_S-Ck
					case 33:	//MRW_L-Ck
					case 34:	//REFPDEN-Ck
					case 38:	//XSDLL-CK
					case 40:	//TCKE-Ck
                    case 45:	//TMMRD-ck
					temp1 = (Temp3).ToString("D")+"   "+ (Temp2).ToString("D");
					// The state count is halved with integer division, so both 8 and 9 states give
					// "4 CK ".
					temp2 = (Temp1/2).ToString("D")+" CK ";
					break;

					default:
					// Other test numbers get only the end state and a value of "0".
					temp1 = (Temp2).ToString("D");
					temp2 = "0";
					break;
				}
				Table[Index1].nStateNumberPair = temp1;
				Table[Index1].sMessage = temp2;
			}
			// After the loop, the counter equals m_nComplianceIndex, which becomes the number of
			// valid Table rows.
			nNumberOfMessages = Index1;
            return (true);
		}

		/// <summary>
		/// Each Test method reports the summary slot for its test number divided by 100 and always
		/// returns true; the option argument is not read. Test100 reports the TRAS maximum.
		/// </summary>
		public bool Test100(int option)
		{
			GenericTest(100, MAX);
			return true;
		}

		public bool Test200(int option)
		{
			GenericTest(200, MIN);
			return true;
		}

		public bool Test300(int option)
		{
			GenericTest(300, MIN);
			return true;
		}

		public bool Test400(int option)
		{
			GenericTest(400, MIN);
			return true;
		}

		public bool Test500(int option)
		{
			GenericTest(500, MIN);
			return true;
		}

		public bool Test600(int option)
		{
			GenericTest(600, MIN);
			return true;
		}

		public bool Test700(int option)
		{
			GenericTest(700, MIN);
			return true;
		}

		public bool Test800(int option)
		{
			GenericTest(800, MIN);
			return true;
		}

		public bool Test900(int option)
		{
			GenericTest(900, MIN);
			return true;
		}

		public bool Test1000(int option)
		{
			GenericTest(1000, MIN);
			return true;
		}

		public bool Test1100(int option)
		{
			GenericTest(1100, MIN);
			return true;
		}

		public bool Test1200(int option)
		{
			GenericTest(1200, MIN);
			return true;
		}

		/// <summary>
		/// Test1300 to Test1500 use the pass/fail report instead of a min or max value.
		/// </summary>
		public bool Test1300(int option)
		{
			GenericTest2(1300);
			return true;
		}

		public bool Test1400(int option)
		{
			GenericTest2(1400);
			return true;
		}

		public bool Test1500(int option)
		{
			GenericTest2(1500);
			return true;
		}

		public bool Test1600(int option)
		{
			GenericTest(1600, MIN);
			return true;
		}

		public bool Test1700(int option)
		{
			GenericTest(1700, MIN);
			return true;
		}

		public bool Test1800(int option)
		{
			GenericTest(1800, MIN);
			return true;
		}

		public bool Test1900(int option)
		{
			GenericTest(1900, MIN);
			return true;
		}

		public bool Test2000(int option)
		{
			GenericTest(2000, MIN);
			return true;
		}

		public bool Test2100(int option)
		{
			GenericTest(2100, MIN);
			return true;
		}

		public bool Test2200(int option)
		{
			GenericTest(2200, MIN);
			return true;
		}

		public bool Test2300(int option)
		{
			GenericTest(2300, MIN);
			return true;
		}
		/// <summary>
		/// Reports a maximum rather than a minimum, as Test100 and Test2700 also do.
		/// </summary>
		public bool Test2400(int option)
		{
			GenericTest(2400, MAX);
			return true;
		}
		public bool Test2500(int option)
		{
			GenericTest(2500, MIN);
			return true;
		}

		public bool Test2600(int option)
		{
			GenericTest(2600, MIN);
			return true;
		}

		public bool Test2700(int option)
		{
			GenericTest(2700, MAX);
			return true;
		}
		public bool Test2800(int option)
		{
			GenericTest(2800, MIN);
			return true;
		}
		public bool Test2900(int option)
		{
			GenericTest(2900, MIN);
			return true;
		}
		public bool Test3000(int option)
		{
			GenericTest(3000, MIN);
			return true;
		}
		public bool Test3100(int option)
		{
			GenericTest(3100, MIN);
			return true;
		}
		public bool Test3200(int option)
		{
			GenericTest(3200, MIN);
			return true;
		}
		public bool Test3300(int option)
		{
			GenericTest(3300, MIN);
			return true;
		}
		public bool Test3400(int option)
		{
			GenericTest(3400, MIN);
			return true;
		}
		public bool Test3500(int option)
		{
			GenericTest(3500, MIN);
			return true;
		}
		public bool Test3600(int option)
		{
			GenericTest(3600, MIN);
			return true;
		}
		public bool Test3700(int option)
		{
			GenericTest(3700, MIN);
			return true;
		}
		public bool Test3800(int option)
		{
			GenericTest(3800, MIN);
			return true;
		}
		public bool Test3900(int option)
		{
			GenericTest(3900, MIN);
			return true;
		}
		public bool Test4000(int option)
		{
			GenericTest(4000, MIN);
			return true;
		}
		public bool Test4100(int option)
		{
			GenericTest(4100, MIN);
			return true;
		}
		public bool Test4200(int option)
		{
			GenericTest(4200, MIN);
			return true;
		}
		public bool Test4300(int option)
		{
			GenericTest(4300, MIN);
			return true;
		}
		public bool Test4400(int option)
		{
			GenericTest(4400, MIN);
			return true;
		}
		public bool Test4500(int option)
		{
			GenericTest(4500, MIN);
			return true;
		}
		public bool Test4600(int option)
		{
			GenericTest(4600, MIN);
			return true;
		}

		/// <summary>
		/// Reports one summary slot. A slot with zero occurrences is marked N/A, but reporting
		/// continues. The min or max string, chosen by nTestType_p, is stored as the
		/// "MyXmlResultVariable" setting. When failures exist, a header follows, then one row per
		/// matching Table entry with its state pair and failure value.
		/// </summary>
		public bool GenericTest(int nTestNumber_p, int nTestType_p)
		{
			// Test number 2400 gives slot 24; numbers must be multiples of 100 from 0 to 4600 to
			// stay inside Summary.
			int	nIndex = nTestNumber_p / 100;
			// sOccurrences holds the integer formatted by mReportResults, so "0" means the test
			// never triggered.
			if (Summary[nIndex].sOccurrences == "0")
			{
				ZenriVio.Framework.FW.Run.MakeNAResult();
			}

			string sMaxMin;
			if (nTestType_p == MIN)
			{
				sMaxMin = Summary[nIndex].sMin;
			}
			else
			{
				sMaxMin = Summary[nIndex].sMax;
			}
			TestStepLib.Settings.GetInstance().SetSetting("MyXmlResultVariable", sMaxMin);

			ZenriVio.Framework.FW.Run.ReportTextItem("Number of tests ", Summary[nIndex].sOccurrences);
			ZenriVio.Framework.FW.Run.ReportTextItem("Number of failures ", Summary[nIndex].sFailures);
			// Failure details appear only when the formatted failure count is not "0".
			if (Summary[nIndex].sFailures != "0")
			{
				TestStepLib.Objects.ReportTextItemOptions sReportTextItemOptions = new TestStepLib.Objects.ReportTextItemOptions();

				sReportTextItemOptions.Caption = "Average failure ";
				sReportTextItemOptions.Value = Summary[nIndex].sAvgerage;
				sReportTextItemOptions.SummaryReference = false;
				ZenriVio.Framework.FW.Run.ReportTextItem(sReportTextItemOptions);
				sReportTextItemOptions.Caption = " ";
				sReportTextItemOptions.Value = " ";
				sReportTextItemOptions.SummaryReference = false;
				ZenriVio.Framework.FW.Run.ReportTextItem(sReportTextItemOptions);
				sReportTextItemOptions.Caption = "State Pair";
				sReportTextItemOptions.Value = "Failure Value";
				sReportTextItemOptions.SummaryReference = false;
				ZenriVio.Framework.FW.Run.ReportTextItem(sReportTextItemOptions);
				sReportTextItemOptions.Caption = "-------------------";
				sReportTextItemOptions.Value = "----------------";
				sReportTextItemOptions.SummaryReference = false;
				ZenriVio.Framework.FW.Run.ReportTextItem(sReportTextItemOptions);
				int nFailures = 0;
				for (int i = 0; i < nNumberOfMessages; i++)
				{
					if (Table[i].nTestNumber == nIndex)
					{
						sReportTextItemOptions.Caption = Table[i].nStateNumberPair;
						sReportTextItemOptions.Value = Table[i].sMessage;
						sReportTextItemOptions.SummaryReference = false;
						ZenriVio.Framework.FW.Run.ReportTextItem(sReportTextItemOptions);
						nFailures++;
					}
				}
			}
			return (true);
		}

		/// <summary>
		/// Pass/fail report for one slot. No failures sets the result variable to "Pass", MyVar to
		/// 1 and MyMargin to 100; any failure sets "Fail", 0 and -100. Failure rows list only the
		/// state text of each matching Table entry.
		/// </summary>
		public bool GenericTest2(int nTestNumber_p)
		{
			int	nIndex = nTestNumber_p / 100;
			if (Summary[nIndex].sFailures == "0")
			{
				TestStepLib.Settings.GetInstance().SetSetting("MyXmlResultVariable", "Pass");
				TestStepLib.Evaluator.Instance.SetVar("MyVar", 1.0);
				TestStepLib.Evaluator.Instance.SetVar("MyMargin", 100.0);
			}
			else
			{
				TestStepLib.Settings.GetInstance().SetSetting("MyXmlResultVariable", "Fail");
				TestStepLib.Evaluator.Instance.SetVar("MyVar", 0.0);
				TestStepLib.Evaluator.Instance.SetVar("MyMargin", -100.0);
			}

			ZenriVio.Framework.FW.Run.ReportTextItem("Number of tests ", Summary[nIndex].sOccurrences);
			ZenriVio.Framework.FW.Run.ReportTextItem("Number of failures ", Summary[nIndex].sFailures);
			if (Summary[nIndex].sFailures != "0")
			{
				ZenriVio.Framework.FW.Run.ReportTextItem(" ", " ");
				ZenriVio.Framework.FW.Run.ReportTextItem("Failure State", " ");
				ZenriVio.Framework.FW.Run.ReportTextItem("---------------", " ");
				int nFailures = 0;
				for (int i = 0; i < nNumberOfMessages; i++)
				{
					if (Table[i].nTestNumber == nIndex)
					{
						ZenriVio.Framework.FW.Run.ReportTextItem(Table[i].nStateNumberPair, "Failure");
						nFailures++;
					}
				}
			}
			return (true);
		}

		/// <summary>
		/// Checks in each held license and resets its handle to -1, so a second call does nothing.
		/// A query exception shows a message and throws an abort before the handle is reset. If
		/// this happens for the first license, the second is not tried.
		/// </summary>
		internal void CheckinLicense()
		{
			string sCmdReply = "<Not Used/>";
			if (nLicenseHandle != -1)
			{
				string sCommand = string.Format("Extern_App_Cmd CheckinLicense LicenseHandle='{0}'/>",
					nLicenseHandle.ToString());
				try
				{
					Instrument.QueryCommand(sCommand, out sCmdReply);
				}
				catch (System.Exception)
				{
					sCmdReply = "LostConnection";
				}
				// This marker can only come from the catch above, which replaces any exception
				// from the query.
				if (sCmdReply == "LostConnection")
				{
					UserMsg.Tell("Not able to communicate with the Logic Analyzer Application to check in the \"DDR Post Process Compliance Tool\" license.\n" +
						"\n" +
						"This is not a problem if you are using Node Locked licenses.\n" +
						"This may cause a problem if you are using a license server.\n" +
						"The license may not be available for a period of time.\n" +
						"The license server will eventually determine that the license is inactive at some time in the future and will checkin the license.", "Unable to checkin license", UserMsg.EMsgType.Error);
					throw new TestStepLib.Test.AbortRunException("\nUnable to checkin license");
				}
				// Reset only after a successful query, after which HaveLicenseA and
				// HaveLicenseBoth report the license as gone.
				nLicenseHandle = -1;
			}
			if (nLicenseHandleB != -1)
			{
				string sCommand = string.Format("Extern_App_Cmd CheckinLicense LicenseHandle='{0}'/>",
					nLicenseHandleB.ToString());
				try
				{
					Instrument.QueryCommand(sCommand, out sCmdReply);
				}
				catch (System.Exception)
				{
					sCmdReply = "LostConnection";
				}
				if (sCmdReply == "LostConnection")
				{
					UserMsg.Tell("Not able to communicate with the Logic Analyzer Application to check in the \"DDR Post Process Compliance Tool\" license.\n" +
						"\n" +
						"This is not a problem if you are using Node Locked licenses.\n" +
						"This may cause a problem if you are using a license server.\n" +
						"The license may not be available for a period of time.\n" +
						"The license server will eventually determine that the license is inactive at some time in the future and will checkin the license.", "Unable to checkin license", UserMsg.EMsgType.Error);
					throw new TestStepLib.Test.AbortRunException("\nUnable to checkin license");
				}
				nLicenseHandleB = -1;
			}
		}

		/// <summary>
		/// True when the first license was checked out at startup.
		/// </summary>
		internal bool HaveLicenseA()
		{
			if (nLicenseHandle == -1)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Both handles must be held; SetActivateDDR requires this for DDR4 and LPDDR3.
		/// </summary>
		internal bool HaveLicenseBoth()
		{
			if (nLicenseHandle == -1)
			{
				return false;
			}
			else if (nLicenseHandleB == -1)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Reports each Table row for the given slot, captioned with its row index.
		/// </summary>
		void mRunTest(int option)
		{
			for (int i = 0; i < nNumberOfMessages; i++)
			{
				if (Table[i].nTestNumber == option)
				{
					string sOption = i.ToString("D");
					ZenriVio.Framework.FW.Run.ReportTextItem("Failure " + sOption, Table[i].sMessage);
				}
			}
		}

		/// <summary>
		/// Reading Status serves as a liveness probe. Any exception counts as a dead connection,
		/// which the Instrument property then replaces.
		/// </summary>
		private bool mCurrentInstrumentIsValid()
		{
			try
			{
				// try to do something trivial - see if an exception is thrown
				string sStatus = mInstrument.Status;
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
