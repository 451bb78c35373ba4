using System.Collections;
using System.Collections.Generic;
using System.Xml;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// The value of a struct property, or a struct element of an array. It holds a nested instance
    /// of the struct class whose values are the members of the struct; the members belong to the
    /// instance of the struct value and have the struct value as their container.
    /// </summary>
    public class ECStructValue : ECPropertyValue, IECStructValue, IECNamedValueContainer
    {
        private readonly CCLInstance m_members;

        /// <summary>
        /// Creates a struct value without members.
        /// </summary>
        internal ECStructValue(IECProperty property, ICCLan structClass, ICCLUnitContainer container, CCLInstance instance)
            : base(property, structClass, container, instance)
        {
            m_members = new CCLInstance(structClass, this);
        }

        /// <summary>
        /// Gets whether no member has a value.
        /// </summary>
        public override bool IsNull
        {
            get
            {
                foreach (ECPropertyValue member in m_members.Values)
                {
                    if (!member.IsNull)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Gets true: the value is a struct value.
        /// </summary>
        public override bool IsStruct
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the position of the value in its array, or -1 when it is not an array element.
        /// </summary>
        public int ArrayIndex
        {
            get
            {
                ECArrayValue array = Container as ECArrayValue;
                return (array == null) ? -1 : array.IndexOf(this);
            }
        }

        /// <summary>
        /// Gets the member at the access string relative to the struct ("Member", "Inner.Member",
        /// "Members[2]"), creating it when it is not allocated.
        /// </summary>
        public IECPropertyValue this[string accessString]
        {
            get { return m_members[accessString]; }
        }

        /// <summary>
        /// Removes a member value of the struct.
        /// </summary>
        public void RemoveValue(IECPropertyValue value)
        {
            m_members.RemoveValue(value);
        }

        /// <summary>
        /// Removes all members; the change is reported for the struct value when a member had a
        /// value.
        /// </summary>
        public override void SetToNull()
        {
            bool wasNull = IsNull;
            m_members.ClearValues();
            if (!wasNull)
            {
                OnChanged();
            }
        }

        /// <summary>
        /// Enumerates the allocated members.
        /// </summary>
        public IEnumerator<IECPropertyValue> GetEnumerator()
        {
            return m_members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets the nested instance holding the members.
        /// </summary>
        internal CCLInstance Members
        {
            get { return m_members; }
        }

        internal override void CopyTo(ECPropertyValue target)
        {
            m_members.CopyValuesTo(((ECStructValue)target).m_members);
        }

        internal override void WriteContent(XmlWriter writer, IExtendedParameters parameters)
        {
            CCLInstance.WriteValues(writer, m_members.Values, parameters);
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
            while (reader.IsStartElement(XmlElementValue))
            {
                CCLInstance.ReadValue(reader, m_members, parameters);
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }
    }
}
