using System;
using RENRALIO.Exceptions;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// A primitive lightweight type whose native values are of type <typeparamref name="T"/> and
    /// are read and written through the delegates given to the constructor.
    /// </summary>
    /// <typeparam name="T">The CLR type of the values.</typeparam>
    public abstract class LightweightTypedPrimitiveType<T> : LightweightPrimitiveType
    {
        /// <summary>
        /// Reads the value.
        /// </summary>
        public delegate T ValueDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);

        /// <summary>
        /// Writes the value.
        /// </summary>
        public delegate void SetDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, T value);

        /// <summary>
        /// Returns whether a value could be read, and the value read.
        /// </summary>
        public delegate bool TryValueDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out T value);

        private ValueDelegate m_valueDelegate;
        private SetDelegate m_setDelegate;
        private TryValueDelegate m_tryValueDelegate;

        /// <summary>
        /// Creates the type from its delegates. A null setter makes the values read-only; without
        /// a try delegate a value counts as read when the getter gives a non-null value.
        /// </summary>
        protected LightweightTypedPrimitiveType(string typeName, ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate)
            : base(typeName)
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
            get { return typeof(T); }
        }

        /// <summary>
        /// Reads the value through the getter.
        /// </summary>
        public override object GetNativeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
        {
            return m_valueDelegate(instanceData, propertyData, arrayIndex, propVal);
        }

        /// <summary>
        /// Reads the value through the try delegate, or through the getter when there is none.
        /// </summary>
        public override bool TryGetNativeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out object objectValue)
        {
            if (m_tryValueDelegate == null)
            {
                objectValue = m_valueDelegate(instanceData, propertyData, arrayIndex, propVal);
                return objectValue != null;
            }

            T value;
            if (m_tryValueDelegate(instanceData, propertyData, arrayIndex, propVal, out value))
            {
                objectValue = value;
                return true;
            }

            objectValue = null;
            return false;
        }

        /// <summary>
        /// Converts the value with <see cref="ToNativeValue"/> and writes it through the setter;
        /// without a setter the value is read-only.
        /// </summary>
        public override void SetNativeValue(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, object value)
        {
            if (m_setDelegate == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.ReadOnly(propVal));
            }

            m_setDelegate(instanceData, propertyData, arrayIndex, propVal, ToNativeValue(value));
        }

        /// <summary>
        /// Converts a value written to the type to <typeparamref name="T"/>; by default a cast.
        /// </summary>
        protected virtual T ToNativeValue(object value)
        {
            return (T)value;
        }
    }
}
