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
    public class LightweightArrayValue : IECArrayValue
    {
        private readonly LightweightInstance m_instance;
        private readonly IECProperty m_property;
        private readonly LightweightArrayType m_type;
        private readonly ICCLUnitContainer m_container;
        private readonly string m_accessString;
        private readonly int m_arrayIndex;
        private readonly List<IECPropertyValue> m_elements = new List<IECPropertyValue>();

        /// <summary>
        /// Creates the value.
        /// </summary>
        internal LightweightArrayValue(LightweightInstance instance, IECProperty property, LightweightArrayType type,
                                       ICCLUnitContainer container, string accessString, int arrayIndex)
        {
            m_instance = instance;
            m_property = property;
            m_type = type;
            m_container = container;
            m_accessString = accessString;
            m_arrayIndex = arrayIndex;
        }

        /// <summary>
        /// Gets the lightweight instance the value belongs to.
        /// </summary>
        public LightweightInstance LWInstance
        {
            get { return m_instance; }
        }

        #region IECPropertyValue

        /// <summary>
        /// Gets the access string of the value from its instance.
        /// </summary>
        public string AccessString
        {
            get { return m_accessString; }
        }

        /// <summary>
        /// Gets the instance or struct value holding the value.
        /// </summary>
        public ICCLUnitContainer Container
        {
            get { return m_container; }
        }

        /// <summary>
        /// Gets the lightweight instance the value belongs to.
        /// </summary>
        public ICCLInstance Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Gets the array property of the value.
        /// </summary>
        public IECProperty Property
        {
            get { return m_property; }
        }

        /// <summary>
        /// Gets the lightweight array type of the value.
        /// </summary>
        public IECType Type
        {
            get { return m_type; }
        }

        /// <summary>
        /// Gets the name of the type of the value.
        /// </summary>
        public string TypeName
        {
            get { return m_type.Name; }
        }

        /// <summary>
        /// Gets whether the array has no elements.
        /// </summary>
        public bool IsNull
        {
            get { return Count == 0; }
        }

        /// <summary>
        /// Gets true: the value is an array value.
        /// </summary>
        public bool IsArray
        {
            get { return true; }
        }

        /// <summary>
        /// Gets false: the value is an array value.
        /// </summary>
        public bool IsStruct
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether the property of the value is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_property.IsReadOnly; }
        }

        /// <summary>
        /// Gets null: an array value has no native value; setting one throws.
        /// </summary>
        public object NativeValue
        {
            get { return null; }
            set { throw ThrowingPolicy.Apply(new ProgrammerException("The value '" + m_accessString + "' is not a primitive value and has no native value.")); }
        }

        /// <summary>
        /// Gets null: an array value has no string value; setting one throws.
        /// </summary>
        public string StringValue
        {
            get { return null; }
            set { throw ThrowingPolicy.Apply(new ProgrammerException("The value '" + m_accessString + "' is not a primitive value and has no string value.")); }
        }

        /// <summary>
        /// Gets 0: an array value has no native value; setting one throws.
        /// </summary>
        public double DoubleValue
        {
            get { return Convert.ToDouble(NativeValue, CultureInfo.InvariantCulture); }
            set { NativeValue = value; }
        }

        /// <summary>
        /// Removes all elements.
        /// </summary>
        public void SetToNull()
        {
            Clear();
        }

        /// <summary>
        /// Returns false: an array value has no native value.
        /// </summary>
        public bool TryGetNativeValue(out object value)
        {
            value = null;
            return false;
        }

        #endregion

        #region IECArrayValue

        /// <summary>
        /// Gets the number of elements, through the count delegate of the type.
        /// </summary>
        public int Count
        {
            get { return m_type.GetCount(m_instance.InstanceData, PropertyData, m_arrayIndex, this); }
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
            get { return m_type.GetIsFixedSize(m_instance.InstanceData, PropertyData, m_arrayIndex, this); }
        }

        /// <summary>
        /// Removes the element at the index through the type.
        /// </summary>
        public void RemoveAt(int index)
        {
            m_type.RemoveAt(m_instance.InstanceData, PropertyData, index, this);
            m_instance.OnArrayCountChanged(this);
        }

        /// <summary>
        /// Removes all elements through the type.
        /// </summary>
        public void Clear()
        {
            m_type.Clear(m_instance.InstanceData, PropertyData, m_arrayIndex, this);
            m_instance.OnArrayCountChanged(this);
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
                element = m_instance.CreateValue(m_property, m_type.ElementType, this,
                    m_accessString + "[" + index.ToString(CultureInfo.InvariantCulture) + "]", index);
                m_elements[index] = element;
            }
            return element;
        }

        private object PropertyData
        {
            get
            {
                LightweightProperty property = m_property as LightweightProperty;
                return property == null ? null : property.PropertyData;
            }
        }
    }
}
