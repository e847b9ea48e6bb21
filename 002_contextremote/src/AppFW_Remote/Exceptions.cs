/*
 * Declares eight exception types, each [Serializable] and derived from RemoteException, plus an
 * empty non-browsable class. None adds fields, so a caller tells these failures apart only by
 * catching the specific type. Each type repeats one constructor set: parameterless, message,
 * message with inner exception, and a protected serialization constructor that forwards to the
 * base. Only InstrumentCommunicationException reshapes its message before passing it on.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Agilent.Infiniium.AppFW.Remote.Exceptions
{
    /// <summary>
    /// Has no members; Browsable(false) hides it from design-time browsing such as property grids.
    /// </summary>
    [Browsable(false)]
    public class NamespaceDoc
    {

    }
    /// <summary>
    /// The [Serializable] attribute together with the protected serialization constructor lets an
    /// instance be serialized and rebuilt, for example when it is thrown across a process boundary.
    /// </summary>
    [Serializable]
    public class ScopeCommunicationPathException : RemoteException
    {
        public ScopeCommunicationPathException()
        {
        }

        /// <summary>
        /// Invoked by the formatter during deserialization; it only forwards to the base, since
        /// this type has no fields of its own to restore.
        /// </summary>
        protected ScopeCommunicationPathException(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }
        public ScopeCommunicationPathException(string message)
            : base(message)
        {
        }

        public ScopeCommunicationPathException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }


    [Serializable]
    public class InstrumentCommunicationException : RemoteException
    {
        public InstrumentCommunicationException()
        {
        }

        protected InstrumentCommunicationException(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        public InstrumentCommunicationException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// innerException must not be null, because its Message is read while the base message is
        /// built. The inner reason is appended on a new line, so message "Read failed" with an
        /// inner message "Timeout" becomes "Read failed\nReason: Timeout"; the inner exception
        /// itself is also passed on unchanged.
        /// </summary>
        public InstrumentCommunicationException(string message, Exception innerException)
            : base( message + "\nReason: " + innerException.Message, innerException)
            
        {
        }
    }


    [Serializable]
    public class InvalidSignalException : RemoteException
    {
        public InvalidSignalException()
        {
        }

        protected InvalidSignalException(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {

        }

        public InvalidSignalException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Unlike InstrumentCommunicationException, this passes the message through unchanged, so
        /// the inner exception's text is not merged into it.
        /// </summary>
        public InvalidSignalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }

    [Serializable]
    public class InvalidConfigActionException : RemoteException
    {
        public InvalidConfigActionException()
        {
        }

        protected InvalidConfigActionException(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        public InvalidConfigActionException(string message)
            : base(message)
        {
        }
        public InvalidConfigActionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }


    [Serializable]
    public class UserMessageResponseErrorException : RemoteException
    {
        public UserMessageResponseErrorException()
        {
        }

        protected UserMessageResponseErrorException(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        public UserMessageResponseErrorException(string message)
            : base(message)
        {
        }

        public UserMessageResponseErrorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }


    }

    [Serializable]
    public class ClientCallbackErrorException : RemoteException
    {

        public ClientCallbackErrorException()
        {
        }

        protected ClientCallbackErrorException(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        public ClientCallbackErrorException(string message) 
            : base(message)
        {
        }

        public ClientCallbackErrorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    [Serializable]
    public class TestEngineNotFoundException : RemoteException
    {
        public TestEngineNotFoundException()
        {
        }

        protected TestEngineNotFoundException(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        public TestEngineNotFoundException(string message) : base(message)
        {
        }

        public TestEngineNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }


    [Serializable]
    public class ArslCommandException : RemoteException
    {

        public ArslCommandException()
        {
        }

        /// <summary>
        /// Follows the same pattern; this protected constructor must stay so that serialized
        /// instances of this type can still be deserialized.
        /// </summary>
        protected ArslCommandException(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
        }

        public ArslCommandException(string message)
            : base(message)
        {
        }

        public ArslCommandException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

}
