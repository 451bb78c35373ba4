using System;
using RENRALIO.Exceptions;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The lightweight binary type: values are read and written through the delegates given
    /// to the constructor.
    /// </summary>
    public class LightweightBinaryType : LightweightPrimitiveType
    {
        /// <summary>
        /// Reads the value.
        /// </summary>
        public delegate void ValueDelegate(out byte[] value, object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);

        /// <summary>
        /// Writes the value.
        /// </summary>
        public delegate void SetDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, ref byte[] value);

        /// <summary>
        /// Returns whether a value could be read, and the value read.
        /// </summary>
        public delegate bool TryValueDelegate(out byte[] value, object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);

        private ValueDelegate m_valueDelegate;
        private SetDelegate m_setDelegate;
        private TryValueDelegate m_tryValueDelegate;

        /// <summary>
        /// Creates the type from its delegates. A null setter makes the values read-only; without
        /// a try delegate a value counts as read when the getter gives a non-null value.
        /// </summary>
        public LightweightBinaryType(ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate)
            : base(CCLObj.BinaryType.Name)
        {
            m_valueDelegate = valueDelegate;
            m_setDelegate = setDelegate;
            m_tryValueDelegate = tryValueDelegate;
        }

        /// <summary>
        /// The CLR type of the values.
        /// </summary>
        public override Type NativeCLRType
        {
            get { return typeof(byte[]); }
        }

        /// <summary>
        /// Reads the value through the getter.
        /// </summary>
        public override object GetNativeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            byte[] value;
            m_valueDelegate(out value, instanceData, propertyData, arrayIndex, propVal);
            return value;
        }

        /// <summary>
        /// Reads the value through the try delegate, or through the getter when there is none.
        /// </summary>
        public override bool TryGetNativeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out object objectValue)
        {
            if (m_tryValueDelegate == null)
            {
                byte[] readValue;
                m_valueDelegate(out readValue, instanceData, propertyData, arrayIndex, propVal);
                objectValue = readValue;
                return objectValue != null;
            }

            byte[] value;
            if (m_tryValueDelegate(out value, instanceData, propertyData, arrayIndex, propVal))
            {
                objectValue = value;
                return true;
            }

            objectValue = null;
            return false;
        }

        /// <summary>
        /// Converts the value to a binary and writes it through the setter; without a setter the
        /// value is read-only.
        /// </summary>
        public override void SetNativeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, object value)
        {
            if (m_setDelegate == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.ReadOnly(propVal));
            }

            byte[] nativeValue = (byte[])value;
            m_setDelegate(instanceData, propertyData, arrayIndex, propVal, ref nativeValue);
        }
    }
}
