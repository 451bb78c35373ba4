using System;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Data of the <see cref="ICCLInstance.ECArrayCountChanged"/> event.
    /// </summary>
    public class ECArrayCountChangedEventArgs : EventArgs
    {
        private readonly IECArrayValue m_array;

        /// <summary>
        /// Creates the event data for the array whose count changed.
        /// </summary>
        public ECArrayCountChangedEventArgs(IECArrayValue array)
        {
            m_array = array;
        }

        /// <summary>
        /// Gets the array whose number of elements changed.
        /// </summary>
        public IECArrayValue Array
        {
            get { return m_array; }
        }
    }
}
