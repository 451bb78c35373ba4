using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// A primitive value of a <see cref="LightweightInstance"/>, or a primitive element of a
    /// lightweight array value. It holds nothing: every read and write goes through its
    /// <see cref="LightweightPrimitiveType"/> with the instance data, the property data, its array
    /// index and the value itself.
    /// </summary>
    public class LightweightValue : IECPropertyValue
    {
        private readonly LightweightInstance m_instance;
        private readonly IECProperty m_property;
        private readonly LightweightPrimitiveType m_type;
        private readonly ICCLUnitContainer m_container;
        private readonly string m_accessString;
        private readonly int m_arrayIndex;

        /// <summary>
        /// Creates the value.
        /// </summary>
        internal LightweightValue(LightweightInstance instance, IECProperty property, LightweightPrimitiveType type,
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
        /// Gets the lightweight primitive type of the value.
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
        /// Gets whether the value is null: as the null delegate of the type tells, or, without
        /// one, when the type cannot read a value.
        /// </summary>
        public bool IsNull
        {
            get
            {
                if (m_type.IsNullDelegate != null)
                {
                    return m_type.IsNullDelegate(InstanceData, PropertyData, m_arrayIndex, this) == LWIsNullReturnValue.Null;
                }

                object value;
                return !m_type.TryGetNativeValue(InstanceData, PropertyData, m_arrayIndex, this, out value);
            }
        }

        /// <summary>
        /// Gets false: the value is a primitive value.
        /// </summary>
        public bool IsArray
        {
            get { return false; }
        }

        /// <summary>
        /// Gets false: the value is a primitive value.
        /// </summary>
        public bool IsStruct
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether the value is read-only: its property is, or the read-only delegate of the
        /// type says so.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return m_property.IsReadOnly
                    || (m_type.IsReadOnlyDelegate != null && m_type.IsReadOnlyDelegate(InstanceData, PropertyData, m_arrayIndex, this));
            }
        }

        /// <summary>
        /// Gets the native value, null when the type cannot read one, or writes one through the
        /// type; writing null sets the value to null.
        /// </summary>
        public object NativeValue
        {
            get
            {
                object value;
                return TryGetNativeValue(out value) ? value : null;
            }
            set
            {
                if (value == null)
                {
                    SetToNull();
                    return;
                }

                m_type.SetNativeValue(InstanceData, PropertyData, m_arrayIndex, this, value);
                m_instance.OnPropertyValueChanged(this);
            }
        }

        /// <summary>
        /// Gets the value as a string, null when the type cannot read one, or writes one through
        /// the type; writing null sets the value to null.
        /// </summary>
        public string StringValue
        {
            get
            {
                string value;
                return m_type.TryGetStringValue(InstanceData, PropertyData, m_arrayIndex, this, out value) ? value : null;
            }
            set
            {
                if (value == null)
                {
                    SetToNull();
                    return;
                }

                m_type.SetStringValue(InstanceData, PropertyData, m_arrayIndex, this, value);
                m_instance.OnPropertyValueChanged(this);
            }
        }

        /// <summary>
        /// Gets or sets the value as a double through the type.
        /// </summary>
        public double DoubleValue
        {
            get { return m_type.GetDoubleValue(InstanceData, PropertyData, m_arrayIndex, this); }
            set
            {
                m_type.SetDoubleValue(InstanceData, PropertyData, m_arrayIndex, this, value);
                m_instance.OnPropertyValueChanged(this);
            }
        }

        /// <summary>
        /// Sets the value to null through the set-to-null delegate of the type, or, without one,
        /// by writing null through the type.
        /// </summary>
        public void SetToNull()
        {
            if (m_type.SetToNullDelegate != null)
            {
                m_type.SetToNullDelegate(InstanceData, PropertyData, m_arrayIndex, this);
            }
            else
            {
                m_type.SetNativeValue(InstanceData, PropertyData, m_arrayIndex, this, null);
            }
            m_instance.OnPropertyValueChanged(this);
        }

        /// <summary>
        /// Reads the native value through the type.
        /// </summary>
        /// <returns>true when a value was read.</returns>
        public bool TryGetNativeValue(out object value)
        {
            return m_type.TryGetNativeValue(InstanceData, PropertyData, m_arrayIndex, this, out value);
        }

        private object InstanceData
        {
            get { return m_instance.InstanceData; }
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
