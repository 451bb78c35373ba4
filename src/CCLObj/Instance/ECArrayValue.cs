using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// The value of an array property: a list of element values of the element type. The array
    /// grows on demand when an element beyond its end is asked for.
    /// </summary>
    public class ECArrayValue : ECPropertyValue, IECArrayValue, IECNamedValueContainer
    {
        private readonly List<ECPropertyValue> m_elements = new List<ECPropertyValue>();

        /// <summary>
        /// Creates an empty array value.
        /// </summary>
        internal ECArrayValue(IECProperty property, IECArrayType arrayType, ICCLUnitContainer container, CCLInstance instance)
            : base(property, arrayType, container, instance)
        {
        }

        /// <summary>
        /// Gets whether the array has no elements.
        /// </summary>
        public override bool IsNull
        {
            get { return m_elements.Count == 0; }
        }

        /// <summary>
        /// Gets true: the value is an array value.
        /// </summary>
        public override bool IsArray
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the number of elements.
        /// </summary>
        public int Count
        {
            get { return m_elements.Count; }
        }

        /// <summary>
        /// Gets the element at the index; the array grows with null elements to reach it.
        /// </summary>
        public IECPropertyValue this[int index]
        {
            get { return GetElement(index, true); }
        }

        /// <summary>
        /// Gets the element at the access string relative to the array ("[2]", "[2].Member"),
        /// growing the array to reach it.
        /// </summary>
        public IECPropertyValue this[string accessString]
        {
            get { return CCLInstance.ResolveRest(this, accessString, accessString, true, true, false); }
        }

        /// <summary>
        /// Gets false: elements can always be added and removed.
        /// </summary>
        public bool IsFixedSize
        {
            get { return false; }
        }

        /// <summary>
        /// Removes the element at the index.
        /// </summary>
        public void RemoveAt(int index)
        {
            m_elements.RemoveAt(index);
            OnCountChanged();
        }

        /// <summary>
        /// Removes all elements.
        /// </summary>
        public void Clear()
        {
            if (m_elements.Count == 0)
            {
                return;
            }

            m_elements.Clear();
            OnCountChanged();
        }

        /// <summary>
        /// Removes an element of the array.
        /// </summary>
        public void RemoveValue(IECPropertyValue value)
        {
            int index = m_elements.IndexOf(value as ECPropertyValue);
            if (index >= 0)
            {
                RemoveAt(index);
            }
        }

        /// <summary>
        /// Removes all elements.
        /// </summary>
        public override void SetToNull()
        {
            Clear();
        }

        /// <summary>
        /// Enumerates the elements.
        /// </summary>
        public IEnumerator<IECPropertyValue> GetEnumerator()
        {
            foreach (ECPropertyValue element in m_elements.ToArray())
            {
                yield return element;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets the position of an element, or -1.
        /// </summary>
        internal int IndexOf(ECPropertyValue element)
        {
            return m_elements.IndexOf(element);
        }

        /// <summary>
        /// Gets the element at the index. Beyond the end the array grows when create is set;
        /// otherwise there is no element.
        /// </summary>
        internal ECPropertyValue GetElement(int index, bool create)
        {
            if (index < 0)
            {
                throw ThrowingPolicy.Apply(new ArgumentOutOfRangeException("index"));
            }

            if (index < m_elements.Count)
            {
                return m_elements[index];
            }

            if (!create)
            {
                return null;
            }

            while (m_elements.Count <= index)
            {
                m_elements.Add(CreateElement());
            }
            OnCountChanged();
            return m_elements[index];
        }

        private ECPropertyValue CreateElement()
        {
            return ECPropertyValue.Create(Property, ((IECArrayType)Type).ElementType, this, OwningInstance);
        }

        private void OnCountChanged()
        {
            OwningInstance.OnArrayCountChanged(this);
        }

        internal override void CopyTo(ECPropertyValue target)
        {
            ECArrayValue targetArray = (ECArrayValue)target;
            foreach (ECPropertyValue element in m_elements)
            {
                ECPropertyValue copy = targetArray.CreateElement();
                targetArray.m_elements.Add(copy);
                element.CopyTo(copy);
            }
        }

        internal override void WriteContent(XmlWriter writer, IExtendedParameters parameters)
        {
            foreach (ECPropertyValue element in m_elements)
            {
                writer.WriteStartElement(XmlElementItem);
                element.WriteContent(writer, parameters);
                writer.WriteEndElement();
            }
        }

        internal override void ReadContent(XmlReader reader, IExtendedParameters parameters)
        {
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();
            while (reader.IsStartElement(XmlElementItem))
            {
                ECPropertyValue element = CreateElement();
                m_elements.Add(element);
                element.ReadContent(reader, parameters);
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }
    }
}
