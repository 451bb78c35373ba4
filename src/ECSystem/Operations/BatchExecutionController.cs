using System;
using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Operations
{
    /// <summary>
    /// Follows the execution of a batch of operations: it receives the result of each element from
    /// the providers and passes it to <see cref="ExecutionResultAvailable"/>, and it answers
    /// whether the batch may go on (<see cref="CanContinue"/>). The controller crosses service
    /// boundaries; the receiving side learns from <see cref="ExecutionResultHandlerAvailable"/>
    /// and <see cref="ContinuingBatchHandlerAvailable"/> which events the caller handles, and
    /// relays them back under the controller's <see cref="Key"/>.
    /// </summary>
    /// <typeparam name="T">The element type of the batch.</typeparam>
    [DataContract]
    public class BatchExecutionController<T>
    {
        #region Constructors

        /// <summary>
        /// Creates a batch execution controller with a new unique key.
        /// </summary>
        /// <param name="continueOnError">Whether the batch goes on after an element failed;
        /// otherwise <see cref="CanContinue"/> answers false from the first failure on.</param>
        public BatchExecutionController(bool continueOnError)
        {
            m_key = Guid.NewGuid().ToString();
            m_continueOnError = continueOnError;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised for the result of each element of the batch.
        /// </summary>
        public event EventHandler<ExecutionResultAvailableEventArgs<T>> ExecutionResultAvailable;

        /// <summary>
        /// Raised each time the batch asks whether it may go on; a handler cancels it by setting
        /// <see cref="System.ComponentModel.CancelEventArgs.Cancel"/>.
        /// </summary>
        public event EventHandler<ContinuingBatchEventArgs> ContinuingBatch;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the unique key of the controller; it stays the same across service boundaries.
        /// </summary>
        public string Key
        {
            get { return m_key; }
        }

        /// <summary>
        /// Gets whether the results are handled: here, or by the controller this one was sent from.
        /// </summary>
        public bool ExecutionResultHandlerAvailable
        {
            get { return m_executionResultHandlerAvailable || ExecutionResultAvailable != null; }
        }

        /// <summary>
        /// Gets whether the continuation question is handled: here, or by the controller this one
        /// was sent from.
        /// </summary>
        public bool ContinuingBatchHandlerAvailable
        {
            get { return m_continuingBatchHandlerAvailable || ContinuingBatch != null; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Passes the result of an element to the <see cref="ExecutionResultAvailable"/> handlers.
        /// </summary>
        /// <param name="result">The result.</param>
        public void RaiseExecutionResultAvailable(ExecutionResult<T> result)
        {
            if (!result.IsSuccess && m_failureMessage == null)
            {
                m_failureMessage = result.Error.ErrorMessage ?? string.Empty;
            }

            EventHandler<ExecutionResultAvailableEventArgs<T>> handler = ExecutionResultAvailable;
            if (handler != null)
            {
                handler(this, new ExecutionResultAvailableEventArgs<T>(result));
            }
        }

        /// <summary>
        /// Answers whether the batch may go on: not after a failure unless the controller continues
        /// on errors, and not when a <see cref="ContinuingBatch"/> handler cancels it.
        /// </summary>
        /// <param name="reason">Why the batch may not go on, or null.</param>
        /// <returns>Whether the batch may go on.</returns>
        public bool CanContinue(out string reason)
        {
            if (m_failureMessage != null && !m_continueOnError)
            {
                reason = m_failureMessage;
                return false;
            }

            EventHandler<ContinuingBatchEventArgs> handler = ContinuingBatch;
            if (handler != null)
            {
                ContinuingBatchEventArgs args = new ContinuingBatchEventArgs();
                handler(this, args);
                if (args.Cancel)
                {
                    reason = args.ReasonForCancel;
                    return false;
                }
            }

            reason = null;
            return true;
        }

        /// <summary>
        /// Records which events are handled before the controller is sent on.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            m_executionResultHandlerAvailable = ExecutionResultHandlerAvailable;
            m_continuingBatchHandlerAvailable = ContinuingBatchHandlerAvailable;
        }

        #endregion

        #region Members

        [DataMember]
        private string m_key;

        [DataMember]
        private bool m_continueOnError;

        [DataMember]
        private bool m_executionResultHandlerAvailable;

        [DataMember]
        private bool m_continuingBatchHandlerAvailable;

        /// <summary>
        /// The message of the first failed result, or null while every result succeeded.
        /// </summary>
        private string m_failureMessage;

        #endregion
    }
}
