using System;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Data of the <see cref="ICCLInstance.ECPropertyValueChanged"/> event.
    /// </summary>
    public class ECPropertyValueChangedEventArgs : EventArgs
    {
        private readonly IECPropertyValue m_propertyValue;

        /// <summary>
        /// Creates the event data for the changed value.
        /// </summary>
        public ECPropertyValueChangedEventArgs(IECPropertyValue propertyValue)
        {
            m_propertyValue = propertyValue;
        }

        /// <summary>
        /// Gets the value that changed.
        /// </summary>
        public IECPropertyValue PropertyValue
        {
            get { return m_propertyValue; }
        }
    }
}
