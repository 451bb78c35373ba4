using System;
using System.Globalization;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The lightweight string type: values are read and written through the delegates given
    /// to the constructor.
    /// </summary>
    public class LightweightStringType : LightweightTypedPrimitiveType<string>
    {
        /// <summary>
        /// Creates the type from its delegates. A null setter makes the values read-only; without
        /// a try delegate a value counts as read when the getter gives a non-null value.
        /// </summary>
        public LightweightStringType(ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate)
            : base(CCLObj.StringType.Name, valueDelegate, setDelegate, tryValueDelegate)
        {
        }

        /// <summary>
        /// Creates the type from a getter and a setter; values are read through the getter only.
        /// A null setter makes the values read-only.
        /// </summary>
        public LightweightStringType(ValueDelegate valueDelegate, SetDelegate setDelegate)
            : this(valueDelegate, setDelegate, null)
        {
        }

        /// <summary>
        /// Converts a value written to the type to a string.
        /// </summary>
        protected override string ToNativeValue(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
