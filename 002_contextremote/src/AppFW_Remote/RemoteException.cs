using System;
using System.Runtime.Serialization;

namespace Agilent.Infiniium.AppFW.Remote.Exceptions
{
    /// <summary>
    /// Base class of every exception that the remote interface hands to a client.
    /// </summary>
    [Serializable]
    public class RemoteException : Exception
    {
        public RemoteException()
        {
        }

        protected RemoteException(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        public RemoteException(string message)
            : base(message)
        {
        }

        public RemoteException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
