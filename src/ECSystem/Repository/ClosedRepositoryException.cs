using System;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// Thrown when a repository connection is used after it was closed.
    /// </summary>
    [Serializable]
    public class ClosedRepositoryException : EnvironmentalException
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="message">The message.</param>
        public ClosedRepositoryException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        protected ClosedRepositoryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
