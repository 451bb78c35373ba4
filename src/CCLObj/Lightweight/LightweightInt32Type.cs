using System;
using System.Globalization;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The lightweight 32-bit integer type: values are read and written through the delegates given
    /// to the constructor.
    /// </summary>
    public class LightweightInt32Type : LightweightTypedPrimitiveType<int>
    {
        /// <summary>
        /// Creates the type from its delegates. A null setter makes the values read-only; without
        /// a try delegate a value counts as read when the getter gives a non-null value.
        /// </summary>
        public LightweightInt32Type(ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate)
            : base(CCLObj.IntegerType.Name, valueDelegate, setDelegate, tryValueDelegate)
        {
        }

        /// <summary>
        /// Creates the type from a getter and a setter; values are read through the getter only.
        /// A null setter makes the values read-only.
        /// </summary>
        public LightweightInt32Type(ValueDelegate valueDelegate, SetDelegate setDelegate)
            : this(valueDelegate, setDelegate, null)
        {
        }

        /// <summary>
        /// Converts a value written to the type to a 32-bit integer.
        /// </summary>
        protected override int ToNativeValue(object value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }
    }
}
