using System;

namespace RENRALIO.ECSystem.Operations
{
    /// <summary>
    /// Arguments of <see cref="BatchExecutionController{T}.ExecutionResultAvailable"/>.
    /// </summary>
    /// <typeparam name="T">The element type.</typeparam>
    public class ExecutionResultAvailableEventArgs<T> : EventArgs
    {
        private ExecutionResult<T> m_result;

        /// <summary>
        /// Creates the arguments.
        /// </summary>
        /// <param name="result">The result now available.</param>
        public ExecutionResultAvailableEventArgs(ExecutionResult<T> result)
        {
            m_result = result;
        }

        /// <summary>
        /// Gets the result now available.
        /// </summary>
        public ExecutionResult<T> Result
        {
            get { return m_result; }
        }
    }
}
