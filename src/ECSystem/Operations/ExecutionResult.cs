using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Operations
{
    /// <summary>
    /// The result of an operation sequence on one element of a batch.
    /// </summary>
    /// <typeparam name="T">The element type.</typeparam>
    [DataContract]
    public class ExecutionResult<T>
    {
        /// <summary>
        /// Creates an execution result.
        /// </summary>
        /// <param name="operationSequence">The operation sequence that was executed.</param>
        /// <param name="item">The element, as the sequence left it.</param>
        /// <param name="error">The error, or null when every operation succeeded.</param>
        /// <param name="ecPluginID">The plug-in ID of the provider that executed the sequence.</param>
        public ExecutionResult(IList<ECOperation> operationSequence, T item, ExecutionError error, string ecPluginID)
        {
            m_operationSequence = operationSequence;
            m_item = item;
            m_error = error;
            m_ecPluginID = ecPluginID;
        }

        /// <summary>
        /// Gets the operation sequence that was executed.
        /// </summary>
        public IList<ECOperation> OperationSequence
        {
            get { return m_operationSequence; }
        }

        /// <summary>
        /// Gets the element, as the sequence left it.
        /// </summary>
        public T Item
        {
            get { return m_item; }
        }

        /// <summary>
        /// Gets the error, or null when every operation succeeded.
        /// </summary>
        public ExecutionError Error
        {
            get { return m_error; }
        }

        /// <summary>
        /// Gets the plug-in ID of the provider that executed the sequence.
        /// </summary>
        public string ECPluginID
        {
            get { return m_ecPluginID; }
        }

        /// <summary>
        /// Gets whether every operation succeeded.
        /// </summary>
        public bool IsSuccess
        {
            get { return m_error == null; }
        }

        [DataMember]
        private IList<ECOperation> m_operationSequence;

        [DataMember]
        private T m_item;

        [DataMember]
        private ExecutionError m_error;

        [DataMember]
        private string m_ecPluginID;
    }
}
