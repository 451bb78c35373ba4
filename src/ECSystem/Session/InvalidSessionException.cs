using System;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem.Session
{
    /// <summary>
    /// Thrown when a service is called with a session that is not valid.
    /// </summary>
    [Serializable]
    public class InvalidSessionException : ProgrammerException
    {
        /// <summary>
        /// Creates the exception with its standard message.
        /// </summary>
        public InvalidSessionException()
            : base("The session is not valid.")
        {
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        protected InvalidSessionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
