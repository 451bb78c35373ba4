using System.Collections.Generic;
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
    public class LightweightStructValue : LightweightPropertyValue, IECStructValue
    {
        private static readonly char[] s_accessSeparators = new char[] { '.', '[' };

        private readonly LightweightClass m_structClass;
        private readonly int m_arrayIndex;
        private readonly Dictionary<string, IECPropertyValue> m_members = new Dictionary<string, IECPropertyValue>();

        /// <summary>
        /// Creates the value.
        /// </summary>
        internal LightweightStructValue(LightweightInstance instance, IECProperty property, LightweightClass structClass,
                                        ICCLUnitContainer container, string accessString, int arrayIndex)
            : base(instance, property, structClass, container, accessString)
        {
            m_structClass = structClass;
            m_arrayIndex = arrayIndex;
        }

        /// <summary>
        /// Gets the position of the value in its array, or -1 when it is not an array element.
        /// </summary>
        public int ArrayIndex
        {
            get { return (Container is LightweightArrayValue) ? m_arrayIndex : -1; }
        }

        #region IECPropertyValue

        /// <summary>
        /// Gets whether every member is null.
        /// </summary>
        public override bool IsNull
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
        /// Gets true: the value is a struct value.
        /// </summary>
        public override bool IsStruct
        {
            get { return true; }
        }

        /// <summary>
        /// Sets every member to null.
        /// </summary>
        public override void SetToNull()
        {
            foreach (IECProperty property in m_structClass)
            {
                GetMember(property.Name, false).SetToNull();
            }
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
                    throw ThrowingPolicy.Apply(new CCLObjException.PropertyNotFound(AccessString + "." + accessString));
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
                member = LWInstance.CreateValue(property, property.Type, this, AccessString + "." + property.Name, m_arrayIndex);
                m_members.Add(property.Name, member);
            }
            return member;
        }
    }
}
