using System;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem.Operations
{
    /// <summary>
    /// Thrown when a batch of operations stops before all of it was executed: it was cancelled
    /// or it failed.
    /// </summary>
    [Serializable]
    public class BatchExecutionTerminatedException : EnvironmentalException
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="message">Why the batch stopped.</param>
        public BatchExecutionTerminatedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates the exception.
        /// </summary>
        /// <param name="message">Why the batch stopped.</param>
        /// <param name="innerException">The failure that stopped it.</param>
        public BatchExecutionTerminatedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        protected BatchExecutionTerminatedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
