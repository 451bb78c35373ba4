using System;
using System.Globalization;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The lightweight 64-bit integer type: values are read and written through the delegates given
    /// to the constructor.
    /// </summary>
    public class LightweightInt64Type : LightweightTypedPrimitiveType<long>
    {
        /// <summary>
        /// Creates the type from its delegates. A null setter makes the values read-only; without
        /// a try delegate a value counts as read when the getter gives a non-null value.
        /// </summary>
        public LightweightInt64Type(ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate)
            : base(CCLObj.LongType.Name, valueDelegate, setDelegate, tryValueDelegate)
        {
        }

        /// <summary>
        /// Converts a value written to the type to a 64-bit integer.
        /// </summary>
        protected override long ToNativeValue(object value)
        {
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }
    }
}
