// Stand-in for the maker's RENRALIO.Serialization library: BeforeDeserializationEventArgs (own code, written from its callers).
using System;
using RENRALIO.Collections;

namespace RENRALIO.Serialization
{
    /// <summary>
    /// Data of <see cref="DynamicXmlSerializer.BeforeDeserializationEvent"/>: the extended
    /// parameters the object is about to be read with, which handlers may fill.
    /// </summary>
    public class BeforeDeserializationEventArgs : EventArgs
    {
        private readonly IExtendedParameters m_extendedParameters;

        /// <summary>
        /// Initializes a new instance for the extended parameters.
        /// </summary>
        /// <param name="extendedParameters">The extended parameters of the deserialization.</param>
        public BeforeDeserializationEventArgs(IExtendedParameters extendedParameters)
        {
            m_extendedParameters = extendedParameters;
        }

        /// <summary>
        /// Gets the extended parameters of the deserialization.
        /// </summary>
        public IExtendedParameters ExtendedParameters
        {
            get { return m_extendedParameters; }
        }
    }
}
