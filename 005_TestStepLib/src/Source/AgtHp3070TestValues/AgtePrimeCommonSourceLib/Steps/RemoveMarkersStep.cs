/*
 * A test step that removes markers over the shared instrument connection; it returns true on
 * success, or false after reporting any exception.
 */
using System;
using RalroTra;

namespace TestStepLib.Steps
{
	/// <summary>
	/// Test Step for MTES package
	/// </summary>
	public class RemoveMarkersStep : TestStep
	{
		public override bool ImplementPerformStep()
		{
			bool bRet = false;

			try
			{
				Sicl io = IOManager.I.GetConnection();
				Utils.RemoveMarkers(io);

				bRet = true;
			}
			catch(System.Exception ex)
			{
				AppDebug.DoException(ex, "Error (DoScopeQuery) Sending Command to Scope.");
			}
			return bRet;
		}
	}
}
