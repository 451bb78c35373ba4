using System;
using System.Globalization;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The value of a primitive property of a <see cref="LightweightClass"/> that is not a
    /// <see cref="LightweightProperty"/>: the lightweight instance holds it itself, as an object of
    /// the native type of the primitive type, converted like the values of ordinary instances.
    /// </summary>
    internal class LightweightHeldValue : IECPropertyValue
    {
        private readonly LightweightInstance m_instance;
        private readonly IECProperty m_property;
        private readonly IECPrimitiveType m_type;
        private readonly ICCLUnitContainer m_container;
        private readonly string m_accessString;
        private object m_value;

        /// <summary>
        /// Creates a null value.
        /// </summary>
        internal LightweightHeldValue(LightweightInstance instance, IECProperty property, IECPrimitiveType type,
                                      ICCLUnitContainer container, string accessString)
        {
            m_instance = instance;
            m_property = property;
            m_type = type;
            m_container = container;
            m_accessString = accessString;
        }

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
        /// Gets the property of the value.
        /// </summary>
        public IECProperty Property
        {
            get { return m_property; }
        }

        /// <summary>
        /// Gets the primitive type of the value.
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
        /// Gets whether the value is null.
        /// </summary>
        public bool IsNull
        {
            get { return m_value == null; }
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
        /// Gets whether the property of the value is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_property.IsReadOnly; }
        }

        /// <summary>
        /// Gets or sets the value as an object of the native type; a value of another type is
        /// converted, and null sets the value to null.
        /// </summary>
        public object NativeValue
        {
            get { return m_value; }
            set { Assign((value == null) ? null : ECValueConverter.ToNative(value, m_type.NativeCLRType)); }
        }

        /// <summary>
        /// Gets or sets the value in its string form (invariant culture); null sets the value to
        /// null.
        /// </summary>
        public string StringValue
        {
            get { return ECValueConverter.ToString(m_value); }
            set { Assign((value == null) ? null : ECValueConverter.FromString(value, m_type.NativeCLRType)); }
        }

        /// <summary>
        /// Gets or sets the value as a double.
        /// </summary>
        public double DoubleValue
        {
            get { return Convert.ToDouble(m_value, CultureInfo.InvariantCulture); }
            set { NativeValue = value; }
        }

        /// <summary>
        /// Sets the value to null.
        /// </summary>
        public void SetToNull()
        {
            Assign(null);
        }

        /// <summary>
        /// Gets the native value when the value is not null.
        /// </summary>
        public bool TryGetNativeValue(out object value)
        {
            value = m_value;
            return value != null;
        }

        /// <summary>
        /// Stores a new value and reports the change when it differs from the old one.
        /// </summary>
        private void Assign(object value)
        {
            if (Equals(m_value, value))
            {
                return;
            }

            m_value = value;
            m_instance.OnPropertyValueChanged(this);
        }
    }
}
