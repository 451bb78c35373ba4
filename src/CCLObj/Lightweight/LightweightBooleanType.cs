using System;
using System.Globalization;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The lightweight boolean type: values are read and written through the delegates given
    /// to the constructor.
    /// </summary>
    public class LightweightBooleanType : LightweightTypedPrimitiveType<bool>
    {
        /// <summary>
        /// Creates the type from its delegates. A null setter makes the values read-only; without
        /// a try delegate a value counts as read when the getter gives a non-null value.
        /// </summary>
        public LightweightBooleanType(ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate)
            : base(CCLObj.BooleanType.Name, valueDelegate, setDelegate, tryValueDelegate)
        {
        }

        /// <summary>
        /// Converts a value written to the type to a boolean.
        /// </summary>
        protected override bool ToNativeValue(object value)
        {
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }
    }
}
