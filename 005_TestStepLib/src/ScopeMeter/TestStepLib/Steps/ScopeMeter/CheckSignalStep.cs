using System.Windows.Forms;
using Agilent.Infiniium.AppFW.Remote;
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using RalroTra;

namespace TestStepLib.Steps
{
    /// <summary>
    /// The base of the signal checks: a step that checks on the oscilloscope that the signal is
    /// the one the test needs. When the check fails, the user is asked to fix the signal and
    /// check again, or (when mAllowNext is set) to go on with the signal as it is, or to stop
    /// the test. In remote operation RemoteTestUtils.RemoteUserSignalCheckFailAction decides:
    /// Display asks, AutoRespond goes on when allowed and stops the test otherwise, Abort stops
    /// the test.
    /// </summary>
    public abstract class CheckSignalStep : TestStep
    {
        /// <summary>Whether the user may go on with the test when the signal fails the check.</summary>
        protected bool mAllowNext;

        /// <summary>Checks the signal on the scope; true when it is as the test needs it.</summary>
        protected abstract bool ImplementCheck(Sicl IO);

        /// <summary>
        /// Runs the check until it passes or the user goes on; stops the test (TestCancelledException)
        /// when the user or the remote prompt setting says so.
        /// </summary>
        public override bool ImplementPerformStep()
        {
            Sicl io = IOManager.I.GetConnection();
            string title = ParameterDefined(StepDescriptor) ? StepDescriptor : GetType().Name;
            while (true)
            {
                CheckForCancel();
                FireStatusChanged(title, "Checking the signal...", string.Empty);
                if (ImplementCheck(io))
                {
                    return true;
                }

                string failure = "The signal check failed: " + title + ".";
                UserMsg.WriteToLog(failure);
                DialogResult answer = mAskWhatToDo(failure);
                if (answer == DialogResult.Ignore)
                {
                    UserMsg.WriteToLog(failure + " The test goes on with the signal as it is.");
                    return true;
                }
                if (answer != DialogResult.Retry)
                {
                    throw new TestCancelledException(failure + " The test was stopped.");
                }
            }
        }

        // Retry, Ignore (go on; only when mAllowNext) or Abort/Cancel (stop the test).
        private DialogResult mAskWhatToDo(string failure)
        {
            DialogResult goOnOrStop = mAllowNext ? DialogResult.Ignore : DialogResult.Cancel;
            switch (RemoteTestUtils.RemoteUserSignalCheckFailAction)
            {
                case CustomPromptAction.Abort:
                    return DialogResult.Abort;
                case CustomPromptAction.AutoRespond:
                    return goOnOrStop;
            }

            MessageEventArgs args = new MessageEventArgs();
            args.Caption = "Signal Check Failed";
            args.Icon = MessageBoxIcon.Warning;
            args.SuppressionResponse = goOnOrStop;
            if (mAllowNext)
            {
                args.Message = failure + "\n\nCheck the signal and its connection to the oscilloscope, then press Retry to check again.\n" +
                               "Press Ignore to go on with the test anyway, or Abort to stop the test.";
                args.Buttons = MessageBoxButtons.AbortRetryIgnore;
                args.DefaultButton = MessageBoxDefaultButton.Button2;
            }
            else
            {
                args.Message = failure + "\n\nCheck the signal and its connection to the oscilloscope, then press Retry to check again,\n" +
                               "or Cancel to stop the test.";
                args.Buttons = MessageBoxButtons.RetryCancel;
                args.DefaultButton = MessageBoxDefaultButton.Button1;
            }
            return UserMsg.Ask(args);
        }
    }
}
