/*
 * A test step that shows its Message, if one is set, as an info notice and then always throws
 * TestCancelledException.
 */
using Agilent.Infiniium.AppFW.Remote.Exceptions;
using RalroTra;

namespace TestStepLib.Steps
{
    public class AbortTestStep : TestStep
    {
        public override bool ImplementPerformStep()
        {
            if (!string.IsNullOrEmpty(Message))
            {
                UserMsg.Tell(Message, UserMsg.EMsgType.Info);
            }

            throw new TestCancelledException();
        }

        public string Message = string.Empty;
        
    }
}
