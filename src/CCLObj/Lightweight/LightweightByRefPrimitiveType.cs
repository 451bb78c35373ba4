using RENRALIO.CCLObj.Instance;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// A primitive lightweight type whose delegates pass the values by reference: the getter and
    /// the try delegate give the value through an out parameter before the others, the setter
    /// takes it as a ref parameter.
    /// </summary>
    /// <typeparam name="T">The CLR type of the values.</typeparam>
    public abstract class LightweightByRefPrimitiveType<T> : LightweightTypedPrimitiveType<T>
    {
        /// <summary>
        /// Reads the value.
        /// </summary>
        public new delegate void ValueDelegate(out T value, object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);

        /// <summary>
        /// Writes the value.
        /// </summary>
        public new delegate void SetDelegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, ref T value);

        /// <summary>
        /// Returns whether a value could be read, and the value read.
        /// </summary>
        public new delegate bool TryValueDelegate(out T value, object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal);

        /// <summary>
        /// Creates the type from its delegates. A null setter makes the values read-only; without
        /// a try delegate a value counts as read when the getter gives a non-null value.
        /// </summary>
        protected LightweightByRefPrimitiveType(string typeName, ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate)
            : base(typeName, ByValue(valueDelegate), ByValue(setDelegate), ByValue(tryValueDelegate))
        {
        }

        /// <summary>
        /// Wraps the getter as a getter that returns the value.
        /// </summary>
        private static LightweightTypedPrimitiveType<T>.ValueDelegate ByValue(ValueDelegate valueDelegate)
        {
            return delegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal)
            {
                T value;
                valueDelegate(out value, instanceData, propertyData, arrayIndex, propVal);
                return value;
            };
        }

        /// <summary>
        /// Wraps the setter as a setter that takes the value; null stays null.
        /// </summary>
        private static LightweightTypedPrimitiveType<T>.SetDelegate ByValue(SetDelegate setDelegate)
        {
            if (setDelegate == null)
            {
                return null;
            }

            return delegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, T value)
            {
                setDelegate(instanceData, propertyData, arrayIndex, propVal, ref value);
            };
        }

        /// <summary>
        /// Wraps the try delegate as one with the value as its last parameter; null stays null.
        /// </summary>
        private static LightweightTypedPrimitiveType<T>.TryValueDelegate ByValue(TryValueDelegate tryValueDelegate)
        {
            if (tryValueDelegate == null)
            {
                return null;
            }

            return delegate(object instanceData, object propertyData, int arrayIndex, IECPropertyValue propVal, out T value)
            {
                return tryValueDelegate(out value, instanceData, propertyData, arrayIndex, propVal);
            };
        }
    }
}
