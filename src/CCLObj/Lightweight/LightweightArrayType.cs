using RENRALIO.Exceptions;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The lightweight array type: the number of elements and the changes to it go through the
    /// delegates given to the constructor, and each element is a value of the element type,
    /// read and written with its index.
    /// </summary>
    public class LightweightArrayType : ECArrayType, IECLightweightType
    {
        /// <summary>
        /// Returns the number of elements.
        /// </summary>
        public delegate int CountDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);

        /// <summary>
        /// Tells whether the number of elements cannot change.
        /// </summary>
        public delegate bool IsFixedSizeDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);

        /// <summary>
        /// Removes the element at the array index.
        /// </summary>
        public delegate void RemoveAtDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);

        /// <summary>
        /// Removes all elements.
        /// </summary>
        public delegate void ClearDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);

        private readonly CountDelegate m_countDelegate;
        private readonly IsFixedSizeDelegate m_isFixedSizeDelegate;
        private readonly RemoveAtDelegate m_removeAtDelegate;
        private readonly ClearDelegate m_clearDelegate;

        /// <summary>
        /// Creates an array type whose elements are of the lightweight type. Without the
        /// fixed-size delegate the array is of fixed size; without the remove-at or clear delegate
        /// its elements cannot be removed.
        /// </summary>
        public LightweightArrayType(IECLightweightType elementType, CountDelegate countDelegate, IsFixedSizeDelegate isFixedSizeDelegate,
                                    RemoveAtDelegate removeAtDelegate, ClearDelegate clearDelegate)
            : base(elementType)
        {
            m_countDelegate = countDelegate;
            m_isFixedSizeDelegate = isFixedSizeDelegate;
            m_removeAtDelegate = removeAtDelegate;
            m_clearDelegate = clearDelegate;
        }

        /// <summary>
        /// Creates a fixed-size array type whose elements are struct values of the class.
        /// </summary>
        public LightweightArrayType(LightweightClass elementStruct, CountDelegate countDelegate)
            : this(elementStruct, countDelegate, null, null, null)
        {
        }

        /// <summary>
        /// Returns the number of elements of the array value.
        /// </summary>
        internal int GetCount(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            return m_countDelegate(instanceData, propertyData, arrayIndex, propVal);
        }

        /// <summary>
        /// Tells whether the number of elements of the array value cannot change.
        /// </summary>
        internal bool GetIsFixedSize(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            return m_isFixedSizeDelegate == null || m_isFixedSizeDelegate(instanceData, propertyData, arrayIndex, propVal);
        }

        /// <summary>
        /// Removes the element at the array index from the array value.
        /// </summary>
        internal void RemoveAt(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            if (m_removeAtDelegate == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.ReadOnly(propVal));
            }
            m_removeAtDelegate(instanceData, propertyData, arrayIndex, propVal);
        }

        /// <summary>
        /// Removes all elements of the array value.
        /// </summary>
        internal void Clear(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            if (m_clearDelegate == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.ReadOnly(propVal));
            }
            m_clearDelegate(instanceData, propertyData, arrayIndex, propVal);
        }
    }
}
