using System;
using System.Globalization;

namespace RENRALIO.CCLObj.Lightweight
{
    /// <summary>
    /// The lightweight date and time type: values are read and written through the delegates given
    /// to the constructor.
    /// </summary>
    public class LightweightDateTimeType : LightweightByRefPrimitiveType<DateTime>
    {
        /// <summary>
        /// Creates the type from its delegates. A null setter makes the values read-only; without
        /// a try delegate a value counts as read when the getter gives a non-null value.
        /// </summary>
        public LightweightDateTimeType(ValueDelegate valueDelegate, SetDelegate setDelegate, TryValueDelegate tryValueDelegate)
            : base(CCLObj.DateTimeType.Name, valueDelegate, setDelegate, tryValueDelegate)
        {
        }

        /// <summary>
        /// Converts a value written to the type to a date and time.
        /// </summary>
        protected override DateTime ToNativeValue(object value)
        {
            return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }
    }
}
