using System;
using System.Runtime.Serialization;

namespace Agilent.Infiniium.AppFW.Remote.Exceptions
{
    /// <summary>
    /// A test was cancelled, by a step or because the user stopped the run.
    /// </summary>
    [Serializable]
    public class TestCancelledException : RemoteException
    {
        public TestCancelledException()
            : base("The test was cancelled.")
        {
        }

        protected TestCancelledException(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        public TestCancelledException(string message)
            : base(message)
        {
        }

        public TestCancelledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
