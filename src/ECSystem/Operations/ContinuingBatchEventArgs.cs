using System.ComponentModel;

namespace RENRALIO.ECSystem.Operations
{
    /// <summary>
    /// Arguments of <see cref="BatchExecutionController{T}.ContinuingBatch"/>: a handler sets
    /// <see cref="CancelEventArgs.Cancel"/> to stop the batch and gives the reason.
    /// </summary>
    public class ContinuingBatchEventArgs : CancelEventArgs
    {
        private string m_reasonForCancel;

        /// <summary>
        /// Gets or sets why the batch is cancelled.
        /// </summary>
        public string ReasonForCancel
        {
            get { return m_reasonForCancel; }
            set { m_reasonForCancel = value; }
        }
    }
}
