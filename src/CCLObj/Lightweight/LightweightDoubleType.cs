using System;
using System.Globalization;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The lightweight double type: values are read and written through the delegates given
    /// to the constructor.
    /// </summary>
    public class LightweightDoubleType : LightweightTypedPrimitiveType<double>
    {
        /// <summary>
        /// Creates the type from its delegates. A null setter makes the values read-only; without
        /// a try delegate a value counts as read when the getter gives a non-null value.
        /// </summary>
        public LightweightDoubleType(ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate)
            : base(CCLObj.DoubleType.Name, valueDelegate, setDelegate, tryValueDelegate)
        {
        }

        /// <summary>
        /// Converts a value written to the type to a double.
        /// </summary>
        protected override double ToNativeValue(object value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
