using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The value of a primitive property of a <see cref="LightweightClass"/> that is not a
    /// <see cref="LightweightProperty"/>: the lightweight instance holds it itself, as an object of
    /// the native type of the primitive type, converted like the values of ordinary instances.
    /// </summary>
    internal class LightweightHeldValue : LightweightPropertyValue
    {
        private readonly IECPrimitiveType m_type;
        private object m_value;

        /// <summary>
        /// Creates a null value.
        /// </summary>
        internal LightweightHeldValue(LightweightInstance instance, IECProperty property, IECPrimitiveType type,
                                      ICCLUnitContainer container, string accessString)
            : base(instance, property, type, container, accessString)
        {
            m_type = type;
        }

        /// <summary>
        /// Gets whether the value is null.
        /// </summary>
        public override bool IsNull
        {
            get { return m_value == null; }
        }

        /// <summary>
        /// Gets or sets the value as an object of the native type; a value of another type is
        /// converted, and null sets the value to null.
        /// </summary>
        public override object NativeValue
        {
            get { return m_value; }
            set { Assign((value == null) ? null : ECValueConverter.ToNative(value, m_type.NativeCLRType)); }
        }

        /// <summary>
        /// Gets or sets the value in its string form (invariant culture); null sets the value to
        /// null.
        /// </summary>
        public override string StringValue
        {
            get { return ECValueConverter.ToString(m_value); }
            set { Assign((value == null) ? null : ECValueConverter.FromString(value, m_type.NativeCLRType)); }
        }

        /// <summary>
        /// Sets the value to null.
        /// </summary>
        public override void SetToNull()
        {
            Assign(null);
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
            LWInstance.OnPropertyValueChanged(this);
        }
    }
}
