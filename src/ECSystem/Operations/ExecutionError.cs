using System;
using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Operations
{
    /// <summary>
    /// The error of one failed operation of a batch.
    /// </summary>
    [DataContract]
    public class ExecutionError
    {
        /// <summary>
        /// Creates an execution error.
        /// </summary>
        /// <param name="errorIndex">The index in the operation sequence of the operation that failed.</param>
        /// <param name="innerException">The exception the operation failed with.</param>
        public ExecutionError(int errorIndex, Exception innerException)
        {
            m_errorIndex = errorIndex;
            m_innerException = innerException;
            m_errorMessage = innerException == null ? null : innerException.Message;
        }

        /// <summary>
        /// Gets the index in the operation sequence of the operation that failed.
        /// </summary>
        public int ErrorIndex
        {
            get { return m_errorIndex; }
        }

        /// <summary>
        /// Gets the message of the error.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_errorMessage; }
        }

        /// <summary>
        /// Gets the exception the operation failed with.
        /// </summary>
        public Exception InnerException
        {
            get { return m_innerException; }
        }

        [DataMember]
        private int m_errorIndex;

        [DataMember]
        private string m_errorMessage;

        [DataMember]
        private Exception m_innerException;
    }
}
