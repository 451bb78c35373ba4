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
    public class LightweightValue : LightweightPropertyValue
    {
        private readonly LightweightPrimitiveType m_type;
        private readonly int m_arrayIndex;

        /// <summary>
        /// Creates the value.
        /// </summary>
        internal LightweightValue(LightweightInstance instance, IECProperty property, LightweightPrimitiveType type,
                                  ICCLUnitContainer container, string accessString, int arrayIndex)
            : base(instance, property, type, container, accessString)
        {
            m_type = type;
            m_arrayIndex = arrayIndex;
        }

        /// <summary>
        /// Gets whether the value is null: as the null delegate of the type tells, or, without
        /// one, when the type cannot read a value.
        /// </summary>
        public override bool IsNull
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
        /// Gets whether the value is read-only: its property is, or the read-only delegate of the
        /// type says so.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return Property.IsReadOnly
                    || (m_type.IsReadOnlyDelegate != null && m_type.IsReadOnlyDelegate(InstanceData, PropertyData, m_arrayIndex, this));
            }
        }

        /// <summary>
        /// Gets the native value, null when the type cannot read one, or writes one through the
        /// type; writing null sets the value to null.
        /// </summary>
        public override object NativeValue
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
                LWInstance.OnPropertyValueChanged(this);
            }
        }

        /// <summary>
        /// Gets the value as a string, null when the type cannot read one, or writes one through
        /// the type; writing null sets the value to null.
        /// </summary>
        public override string StringValue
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
                LWInstance.OnPropertyValueChanged(this);
            }
        }

        /// <summary>
        /// Gets or sets the value as a double through the type.
        /// </summary>
        public override double DoubleValue
        {
            get { return m_type.GetDoubleValue(InstanceData, PropertyData, m_arrayIndex, this); }
            set
            {
                m_type.SetDoubleValue(InstanceData, PropertyData, m_arrayIndex, this, value);
                LWInstance.OnPropertyValueChanged(this);
            }
        }

        /// <summary>
        /// Sets the value to null through the set-to-null delegate of the type, or, without one,
        /// by writing null through the type.
        /// </summary>
        public override void SetToNull()
        {
            if (m_type.SetToNullDelegate != null)
            {
                m_type.SetToNullDelegate(InstanceData, PropertyData, m_arrayIndex, this);
            }
            else
            {
                m_type.SetNativeValue(InstanceData, PropertyData, m_arrayIndex, this, null);
            }
            LWInstance.OnPropertyValueChanged(this);
        }

        /// <summary>
        /// Reads the native value through the type.
        /// </summary>
        /// <returns>true when a value was read.</returns>
        public override bool TryGetNativeValue(out object value)
        {
            return m_type.TryGetNativeValue(InstanceData, PropertyData, m_arrayIndex, this, out value);
        }

        private object InstanceData
        {
            get { return LWInstance.InstanceData; }
        }
    }
}
