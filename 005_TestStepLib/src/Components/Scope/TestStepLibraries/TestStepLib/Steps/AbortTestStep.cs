using Agilent.Infiniium.AppFW.Remote.Exceptions;
using RalroTra;
using Agilent.Infiniium.AppFW.Remote.RemoteObject;

namespace TestStepLib.Steps
{
    public class AbortTestStep : TestStep
    {
        public override bool ImplementPerformStep()
        {
            if (!string.IsNullOrEmpty(Message))
            {
                UserMsg.Tell(Message, UserMsg.EMsgType.Message);
            }

            throw new TestCancelledException();
        }

        public string Message = string.Empty;
        
    }
}
