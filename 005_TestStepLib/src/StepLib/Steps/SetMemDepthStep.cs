/*
 * Sets the instrument's acquisition memory depth to the number in the step descriptor, then reads
 * the depth back to check that it took. Variables in the descriptor are substituted, the result is
 * sent with ":ACQ:POINTS" and the reply to the matching query is compared with the request. A
 * short depth may show a prompt where Cancel ends the run. Any other exception is handed to the
 * debug handler and the step returns false.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using TestStepLib;
using RalroTra;

namespace TestStepLib.Steps
{
	public class SetMemDepthStep : TestStep
	{
		[XmlAttribute("prompt_error")]
		public bool prompt_error = false;

		[XmlAttribute("report_error")]
		public bool report_error = true;

		public SetMemDepthStep()
		{
		}

		public override bool ImplementPerformStep()
		{
			bool status = false;
			try
			{
				string value = Eval.SubstituteVars(StepDescriptor);
				double req = double.Parse(value);
				Sicl io = IOManager.I.GetConnection();
				io.Output(":ACQ:POINTS " + req);
				double act = double.Parse(io.Query(":ACQ:POINTS?"));
				// The depth counts as set when the reply is nonzero and at least 99% of the
				// request: asking for 1,000,000 and getting 995,000 passes (0.995), while 500,000
				// fails (0.5); a larger depth than asked always passes.
				if (act == 0 || act / req < 0.99)
				{
					//failed to set the requested mem depth.
					if (prompt_error)
					{
						string memReqDisplay = String.Format("{0:0,0}", req);
						string memActualDisplay = String.Format("{0:0,0}", act);
						string message = "Unable to set the required memory depth.  " +
							"You have requested " + memReqDisplay + " points, but the memory depth has been set to " +
							memActualDisplay + " points.  This scope does not allow the requested memory depth in this configuration.";
						string question = message + "  Press OK to continue with the test.  Press Cancel "
							+ " to cancel this and any remaining tests.";
						if (UserMsg.Ask(null, question, "Cannot Set Requested Memory Depth",
							System.Windows.Forms.MessageBoxButtons.OKCancel,
							System.Windows.Forms.MessageBoxDefaultButton.Button1)
							== System.Windows.Forms.DialogResult.Cancel)
						{
							throw new RalroTra.Utilities.UserCancelledTestException();
						}

						// The warning is written only on the prompt path, after the user chooses
						// OK, and only when report_error is also set.
						if (report_error)
							ReportFieldValue("Warning", message);
					}
				}
				status = true;
			}
			catch (RalroTra.Utilities.UserCancelledTestException)
			{
				// Rethrown so that a user's Cancel stops the remaining tests instead of being
				// logged by the general handler below and returning false.
				throw;
			}
			catch (Exception e)
			{
				AppDebug.DoException(e, "Error Setting Memory Depth.");
			}
			return status;
		}
	}
}
