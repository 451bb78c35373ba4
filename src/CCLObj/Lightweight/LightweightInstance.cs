using System;
using System.Collections.Generic;
using System.Globalization;
using RENRALIO.Exceptions;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// An instance of a <see cref="LightweightClass"/> adapting an arbitrary object, the instance
    /// data. The values of its lightweight properties hold nothing themselves: every read and
    /// write goes through the property's lightweight type with the instance data as it is at that
    /// moment, so the instance can be pointed at other data and its values follow. The values of
    /// the class's other properties are held by the instance.
    /// </summary>
    public class LightweightInstance : CCLInstanceBase
    {
        #region Fields

        private readonly LightweightClass m_class;
        private object m_instanceData;
        private readonly Func<IECPropertyValue, IECPropertyValue> m_heavyweightPropertyValueGetter;
        private readonly Dictionary<string, IECPropertyValue> m_values = new Dictionary<string, IECPropertyValue>();

        #endregion

        /// <summary>
        /// Creates an instance of the class adapting the instance data.
        /// </summary>
        /// <param name="classDefinition">The class of the instance.</param>
        /// <param name="instanceData">The adapted object; may be null.</param>
        /// <param name="heavyweightPropertyValueGetter">Maps a value of the instance to the value it
        /// stands for in the adapted data; null when the values stand for nothing else.</param>
        internal LightweightInstance(LightweightClass classDefinition, object instanceData, Func<IECPropertyValue, IECPropertyValue> heavyweightPropertyValueGetter)
        {
            m_class = classDefinition;
            m_instanceData = instanceData;
            m_heavyweightPropertyValueGetter = heavyweightPropertyValueGetter;
        }

        /// <summary>
        /// Gets or sets the adapted object, handed to the lightweight types with every read and
        /// write of a value.
        /// </summary>
        public object InstanceData
        {
            get { return m_instanceData; }
            set { m_instanceData = value; }
        }

        /// <summary>
        /// Returns the value a value of this instance stands for in the adapted data, through the
        /// function given when the instance was created; the value itself without one.
        /// </summary>
        public IECPropertyValue GetHeavyweightPropertyValue(IECPropertyValue propertyValue)
        {
            return m_heavyweightPropertyValueGetter == null ? propertyValue : m_heavyweightPropertyValueGetter(propertyValue);
        }

        #region ICCLInstance

        /// <summary>
        /// Gets the class of the instance.
        /// </summary>
        public override ICCLan ClassDefinition
        {
            get { return m_class; }
        }

        /// <summary>
        /// Gets whether the instance cannot be changed, as the read-only delegate of the class
        /// tells from the instance data; false when the class has none.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                IsReadOnlyDelegate isReadOnly = m_class.IsReadOnlyDelegate;
                return isReadOnly != null && isReadOnly(m_instanceData, null, 0, null);
            }
        }

        /// <summary>
        /// Gets the value at the access string ("Prop", "Struct.Prop", "Array[2]").
        /// </summary>
        /// <exception cref="CCLObjException.PropertyNotFound">when the class has no such property.</exception>
        public override IECPropertyValue this[string accessString]
        {
            get { return Resolve(accessString, true, false); }
        }

        /// <summary>
        /// Gets the value at the access string; the values of a lightweight instance always exist.
        /// </summary>
        /// <returns>The value, or null when the class has no such property.</returns>
        public override IECPropertyValue GetPropertyValue(string accessString)
        {
            return Resolve(accessString, false, false);
        }

        /// <summary>
        /// Looks up the value at the access string. The values of a lightweight instance always
        /// exist, so createIfNotFound changes nothing.
        /// </summary>
        public override IECPropertyValue FindPropertyValue(string accessString, bool createIfNotFound, bool throwIfNotFound, bool ignoreCase)
        {
            return Resolve(accessString, throwIfNotFound, ignoreCase);
        }

        /// <summary>
        /// Forgets a value of a property of the instance; the next access gives a new value object,
        /// and a value the instance holds itself starts again from null.
        /// </summary>
        public override void RemoveValue(IECPropertyValue value)
        {
            IECPropertyValue held;
            if (value != null && m_values.TryGetValue(value.Property.Name, out held) && held == value)
            {
                m_values.Remove(value.Property.Name);
            }
        }

        /// <summary>
        /// Enumerates the values of all properties of the class.
        /// </summary>
        public override IEnumerator<IECPropertyValue> GetEnumerator()
        {
            foreach (IECProperty property in m_class)
            {
                yield return GetMember(property.Name, false);
            }
        }

        #endregion

        #region Values

        /// <summary>
        /// Gets the value of the property of the name, or null when the class has none.
        /// </summary>
        internal IECPropertyValue GetMember(string name, bool ignoreCase)
        {
            IECProperty property = FindProperty(m_class, name, ignoreCase);
            if (property == null)
            {
                return null;
            }

            IECPropertyValue value;
            if (!m_values.TryGetValue(property.Name, out value))
            {
                value = CreateValue(property, property.Type, this, property.Name, 0);
                m_values.Add(property.Name, value);
            }
            return value;
        }

        /// <summary>
        /// Creates the value matching a type: an array value, a struct value or a primitive value
        /// going through a lightweight type, or a primitive value the instance holds.
        /// </summary>
        /// <param name="property">The property of the value; for an array element, the array property.</param>
        /// <param name="type">The type of the value; for an array element, the element type.</param>
        /// <param name="container">The instance, struct value or array value holding the value.</param>
        /// <param name="accessString">The access string of the value from the instance.</param>
        /// <param name="arrayIndex">The index handed to the lightweight types: the position of
        /// the value, or of the struct it is a member of, in its array; 0 outside arrays.</param>
        internal IECPropertyValue CreateValue(IECProperty property, IECType type, ICCLUnitContainer container, string accessString, int arrayIndex)
        {
            LightweightArrayType arrayType = type as LightweightArrayType;
            if (arrayType != null)
            {
                return new LightweightArrayValue(this, property, arrayType, container, accessString, arrayIndex);
            }

            LightweightClass structClass = type as LightweightClass;
            if (structClass != null)
            {
                return new LightweightStructValue(this, property, structClass, container, accessString, arrayIndex);
            }

            LightweightPrimitiveType primitiveType = type as LightweightPrimitiveType;
            if (primitiveType != null)
            {
                return new LightweightValue(this, property, primitiveType, container, accessString, arrayIndex);
            }

            IECPrimitiveType heldType = type as IECPrimitiveType;
            if (heldType != null)
            {
                return new LightweightHeldValue(this, property, heldType, container, accessString);
            }

            throw ThrowingPolicy.Apply(new ProgrammerException(
                "The property '" + property.Name + "' of type '" + type.Name + "' is neither lightweight nor primitive."));
        }

        /// <summary>
        /// Finds the value at an access string relative to this instance.
        /// </summary>
        private IECPropertyValue Resolve(string accessString, bool throwIfNotFound, bool ignoreCase)
        {
            int end = accessString.IndexOfAny(s_accessSeparators);
            string name = (end < 0) ? accessString : accessString.Substring(0, end);

            IECPropertyValue value = GetMember(name, ignoreCase);
            if (value == null)
            {
                return NotFound<IECPropertyValue>(accessString, throwIfNotFound);
            }

            return (end < 0) ? value : ResolveRest(value, accessString.Substring(end), accessString, throwIfNotFound, ignoreCase);
        }

        /// <summary>
        /// Follows the rest of an access string from a value: ".Member" into a struct value,
        /// "[n]" into an array value.
        /// </summary>
        internal static IECPropertyValue ResolveRest(IECPropertyValue value, string rest, string accessString, bool throwIfNotFound, bool ignoreCase)
        {
            while (value != null && rest.Length > 0)
            {
                if (rest[0] == '.')
                {
                    int end = rest.IndexOfAny(s_accessSeparators, 1);
                    string name = (end < 0) ? rest.Substring(1) : rest.Substring(1, end - 1);
                    LightweightStructValue structValue = value as LightweightStructValue;
                    value = (structValue == null) ? null : structValue.GetMember(name, ignoreCase);
                    rest = (end < 0) ? String.Empty : rest.Substring(end);
                }
                else
                {
                    LightweightArrayValue array = value as LightweightArrayValue;
                    int close = rest.IndexOf(']');
                    int index;
                    if (array == null || rest[0] != '[' || close < 0
                        || !Int32.TryParse(rest.Substring(1, close - 1), NumberStyles.None, CultureInfo.InvariantCulture, out index))
                    {
                        value = null;
                    }
                    else
                    {
                        value = array.GetElement(index);
                        rest = rest.Substring(close + 1);
                    }
                }
            }

            return value ?? NotFound<IECPropertyValue>(accessString, throwIfNotFound);
        }

        #endregion
    }
}
