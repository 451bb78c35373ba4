using System;
using System.Collections.Generic;
using System.Globalization;
using RENRALIO.Exceptions;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// An array value of a <see cref="LightweightInstance"/>. Its number of elements and the
    /// removal of elements go through its <see cref="LightweightArrayType"/>; each element is a
    /// value of the element type that reads and writes with its index.
    /// </summary>
    public class LightweightArrayValue : LightweightPropertyValue, IECArrayValue
    {
        private readonly LightweightArrayType m_type;
        private readonly int m_arrayIndex;
        private readonly List<IECPropertyValue> m_elements = new List<IECPropertyValue>();

        /// <summary>
        /// Creates the value.
        /// </summary>
        internal LightweightArrayValue(LightweightInstance instance, IECProperty property, LightweightArrayType type,
                                       ICCLUnitContainer container, string accessString, int arrayIndex)
            : base(instance, property, type, container, accessString)
        {
            m_type = type;
            m_arrayIndex = arrayIndex;
        }

        #region IECPropertyValue

        /// <summary>
        /// Gets whether the array has no elements.
        /// </summary>
        public override bool IsNull
        {
            get { return Count == 0; }
        }

        /// <summary>
        /// Gets true: the value is an array value.
        /// </summary>
        public override bool IsArray
        {
            get { return true; }
        }

        /// <summary>
        /// Removes all elements.
        /// </summary>
        public override void SetToNull()
        {
            Clear();
        }

        #endregion

        #region IECArrayValue

        /// <summary>
        /// Gets the number of elements, through the count delegate of the type.
        /// </summary>
        public int Count
        {
            get { return m_type.GetCount(LWInstance.InstanceData, PropertyData, m_arrayIndex, this); }
        }

        /// <summary>
        /// Gets the element at the index.
        /// </summary>
        public IECPropertyValue this[int index]
        {
            get { return GetElement(index); }
        }

        /// <summary>
        /// Gets whether the number of elements cannot change, through the type.
        /// </summary>
        public bool IsFixedSize
        {
            get { return m_type.GetIsFixedSize(LWInstance.InstanceData, PropertyData, m_arrayIndex, this); }
        }

        /// <summary>
        /// Removes the element at the index through the type.
        /// </summary>
        public void RemoveAt(int index)
        {
            m_type.RemoveAt(LWInstance.InstanceData, PropertyData, index, this);
            LWInstance.OnArrayCountChanged(this);
        }

        /// <summary>
        /// Removes all elements through the type.
        /// </summary>
        public void Clear()
        {
            m_type.Clear(LWInstance.InstanceData, PropertyData, m_arrayIndex, this);
            LWInstance.OnArrayCountChanged(this);
        }

        #endregion

        #region ICCLUnitContainer

        /// <summary>
        /// Gets the value at the access string relative to the array, for example "[2]" or
        /// "[2].Member".
        /// </summary>
        /// <exception cref="CCLObjException.PropertyNotFound">when the access string leads nowhere.</exception>
        public IECPropertyValue this[string accessString]
        {
            get { return LightweightInstance.ResolveRest(this, accessString, accessString, true, false); }
        }

        /// <summary>
        /// Forgets an element value; the next access to its index gives a new value object.
        /// </summary>
        public void RemoveValue(IECPropertyValue value)
        {
            int index = m_elements.IndexOf(value);
            if (index >= 0)
            {
                m_elements[index] = null;
            }
        }

        #endregion

        /// <summary>
        /// Gets the element value at the index, a value of the element type.
        /// </summary>
        internal IECPropertyValue GetElement(int index)
        {
            if (index < 0)
            {
                throw ThrowingPolicy.Apply(new ArgumentOutOfRangeException("index"));
            }

            while (m_elements.Count <= index)
            {
                m_elements.Add(null);
            }

            IECPropertyValue element = m_elements[index];
            if (element == null)
            {
                element = LWInstance.CreateValue(Property, m_type.ElementType, this,
                    AccessString + "[" + index.ToString(CultureInfo.InvariantCulture) + "]", index);
                m_elements[index] = element;
            }
            return element;
        }
    }
}
