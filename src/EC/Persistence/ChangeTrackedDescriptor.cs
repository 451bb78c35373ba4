using System;
using RENRALIO.Collections;
using RENRALIO.Exceptions;


namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// The ChangeTrackedDescriptor class is used by object instance and model schema (CCLan) objects.
    /// During serialization it describes the nature of the chage so that remote copies can keep synchronized.
    /// </summary>
    [Serializable()]
    public class ChangeTrackedDescriptor : IExtendable
    {
        private ChangeTrackedState m_state;
        private OptimizedDictionary<object> m_extendedData;

        /// <summary>
        /// Construct a new descriptor with the indicated state.
        /// </summary>
        /// <param name="state">The state</param>
        public ChangeTrackedDescriptor(ChangeTrackedState state) 
        {
            this.m_state = state;
        }

        /// <summary>
        /// Construct a new descriptor with the indicated state and extended data.
        /// </summary>
        /// <param name="state">The state</param>
        /// <param name="extendedData">Extended data</param>
        public ChangeTrackedDescriptor(ChangeTrackedState state, OptimizedDictionary<object> extendedData) 
            :this(state)
        {
            // Only this constructor rejects null. The single-argument constructor leaves extended
            // data null until ExtendedDataValueSetter creates it.
            if (extendedData == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("extendedData"));
            }
            this.m_extendedData = extendedData;
        }

        /// <summary>
        /// The state of the descriptor.
        /// </summary>
        public ChangeTrackedState State
        {
            get
            {
                return m_state;
            }
        }

        /// <summary>
        /// Get the extended data accessor to place set myusable data. This is not implicit in the class to avoid a lot of constructor variants.
        /// </summary>
        public IAddAndSetNamedValues<object> ExtendedDataValueSetter 
        {
            get 
            {
                // Passes the field by ref so the dictionary can be created on first write.
                // Read-only use through ExtendedData therefore allocates nothing.
                return OptimizedDictionary<object>.GetToAddAndSetNamedValues(ref m_extendedData);
            }
        }

        /// <summary>
        /// Get the extended data accessor to place retrieve myusable data. 
        /// </summary>
        public IReadAndRemoveNamedValues<object> ExtendedData
        {
            get
            {
                // Receives the field as it is and may see null when nothing has been written yet.
                return OptimizedDictionary<object>.GetToReadAndRemoveNamedValues(m_extendedData);
            }
        }
    }
}
