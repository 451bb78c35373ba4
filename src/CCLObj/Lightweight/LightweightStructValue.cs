using System;
using System.Collections.Generic;
using System.Globalization;
using RENRALIO.Exceptions;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// A struct value of a <see cref="LightweightInstance"/>, or a struct element of a
    /// lightweight array value. Its members are the values of the properties of its struct
    /// <see cref="LightweightClass"/>; they read and write through their own types with the
    /// instance data and the array index of the struct.
    /// </summary>
    public class LightweightStructValue : IECStructValue
    {
        private static readonly char[] s_accessSeparators = new char[] { '.', '[' };

        private readonly LightweightInstance m_instance;
        private readonly IECProperty m_property;
        private readonly LightweightClass m_structClass;
        private readonly ICCLUnitContainer m_container;
        private readonly string m_accessString;
        private readonly int m_arrayIndex;
        private readonly Dictionary<string, IECPropertyValue> m_members = new Dictionary<string, IECPropertyValue>();

        /// <summary>
        /// Creates the value.
        /// </summary>
        internal LightweightStructValue(LightweightInstance instance, IECProperty property, LightweightClass structClass,
                                        ICCLUnitContainer container, string accessString, int arrayIndex)
        {
            m_instance = instance;
            m_property = property;
            m_structClass = structClass;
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

        /// <summary>
        /// Gets the position of the value in its array, or -1 when it is not an array element.
        /// </summary>
        public int ArrayIndex
        {
            get { return (m_container is LightweightArrayValue) ? m_arrayIndex : -1; }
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
        /// Gets the instance, struct value or array value holding the value.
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
        /// Gets the property of the value; for an array element, the array property.
        /// </summary>
        public IECProperty Property
        {
            get { return m_property; }
        }

        /// <summary>
        /// Gets the struct class of the value.
        /// </summary>
        public IECType Type
        {
            get { return m_structClass; }
        }

        /// <summary>
        /// Gets the name of the struct class.
        /// </summary>
        public string TypeName
        {
            get { return m_structClass.Name; }
        }

        /// <summary>
        /// Gets whether every member is null.
        /// </summary>
        public bool IsNull
        {
            get
            {
                foreach (IECProperty property in m_structClass)
                {
                    if (!GetMember(property.Name, false).IsNull)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Gets false: the value is a struct value.
        /// </summary>
        public bool IsArray
        {
            get { return false; }
        }

        /// <summary>
        /// Gets true: the value is a struct value.
        /// </summary>
        public bool IsStruct
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether the property of the value is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_property.IsReadOnly; }
        }

        /// <summary>
        /// Gets null: a struct value has no native value; setting one throws.
        /// </summary>
        public object NativeValue
        {
            get { return null; }
            set { throw ThrowingPolicy.Apply(new ProgrammerException("The value '" + m_accessString + "' is not a primitive value and has no native value.")); }
        }

        /// <summary>
        /// Gets null: a struct value has no string value; setting one throws.
        /// </summary>
        public string StringValue
        {
            get { return null; }
            set { throw ThrowingPolicy.Apply(new ProgrammerException("The value '" + m_accessString + "' is not a primitive value and has no string value.")); }
        }

        /// <summary>
        /// Gets 0: a struct value has no native value; setting one throws.
        /// </summary>
        public double DoubleValue
        {
            get { return Convert.ToDouble(NativeValue, CultureInfo.InvariantCulture); }
            set { NativeValue = value; }
        }

        /// <summary>
        /// Sets every member to null.
        /// </summary>
        public void SetToNull()
        {
            foreach (IECProperty property in m_structClass)
            {
                GetMember(property.Name, false).SetToNull();
            }
        }

        /// <summary>
        /// Returns false: a struct value has no native value.
        /// </summary>
        public bool TryGetNativeValue(out object value)
        {
            value = null;
            return false;
        }

        #endregion

        #region ICCLUnitContainer

        /// <summary>
        /// Gets the value at the access string relative to the struct, for example "Member" or
        /// "Member[2]".
        /// </summary>
        /// <exception cref="CCLObjException.PropertyNotFound">when the struct has no such member.</exception>
        public IECPropertyValue this[string accessString]
        {
            get
            {
                int end = accessString.IndexOfAny(s_accessSeparators);
                string name = (end < 0) ? accessString : accessString.Substring(0, end);
                IECPropertyValue member = GetMember(name, false);
                if (member == null)
                {
                    throw ThrowingPolicy.Apply(new CCLObjException.PropertyNotFound(m_accessString + "." + accessString));
                }
                return (end < 0) ? member : LightweightInstance.ResolveRest(member, accessString.Substring(end), accessString, true, false);
            }
        }

        /// <summary>
        /// Forgets a member value; the next access gives a new value object.
        /// </summary>
        public void RemoveValue(IECPropertyValue value)
        {
            IECPropertyValue held;
            if (value != null && m_members.TryGetValue(value.Property.Name, out held) && held == value)
            {
                m_members.Remove(value.Property.Name);
            }
        }

        #endregion

        /// <summary>
        /// Gets the value of the member of the name, or null when the struct class has none.
        /// </summary>
        internal IECPropertyValue GetMember(string name, bool ignoreCase)
        {
            IECProperty property = LightweightInstance.FindProperty(m_structClass, name, ignoreCase);
            if (property == null)
            {
                return null;
            }

            IECPropertyValue member;
            if (!m_members.TryGetValue(property.Name, out member))
            {
                member = m_instance.CreateValue(property, property.Type, this, m_accessString + "." + property.Name, m_arrayIndex);
                m_members.Add(property.Name, member);
            }
            return member;
        }
    }
}
