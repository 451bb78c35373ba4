using System;
using System.ComponentModel;
using System.Globalization;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// Converts primitive values between their native type, other native types and strings. Strings
    /// use the invariant culture, so they read back to the same value.
    /// </summary>
    internal static class ECValueConverter
    {
        /// <summary>
        /// Converts a value to the native type, or returns it unchanged when it already is of that
        /// type or no type is known.
        /// </summary>
        internal static object ToNative(object value, Type nativeType)
        {
            if (nativeType == null || nativeType.IsInstanceOfType(value))
            {
                return value;
            }

            string text = value as string;
            if (text != null)
            {
                return FromString(text, nativeType);
            }

            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(nativeType))
            {
                return Convert.ChangeType(value, nativeType, CultureInfo.InvariantCulture);
            }

            return TypeDescriptor.GetConverter(nativeType).ConvertFrom(null, CultureInfo.InvariantCulture, value);
        }

        /// <summary>
        /// Converts a native value to its string form; null gives null.
        /// </summary>
        internal static string ToString(object value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }

            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }

            byte[] bytes = value as byte[];
            if (bytes != null)
            {
                return Convert.ToBase64String(bytes);
            }

            if (value is IConvertible)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
        }

        /// <summary>
        /// Converts the string form of a value to the native type; without a type the string is
        /// kept.
        /// </summary>
        internal static object FromString(string text, Type nativeType)
        {
            if (nativeType == null || nativeType == typeof(string) || nativeType == typeof(object))
            {
                return text;
            }

            if (nativeType == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            if (nativeType == typeof(byte[]))
            {
                return Convert.FromBase64String(text);
            }

            if (typeof(IConvertible).IsAssignableFrom(nativeType))
            {
                return Convert.ChangeType(text, nativeType, CultureInfo.InvariantCulture);
            }

            return TypeDescriptor.GetConverter(nativeType).ConvertFromInvariantString(text);
        }

        /// <summary>
        /// Gets whether values of the type have a string form that reads back.
        /// </summary>
        internal static bool HasStringForm(Type nativeType)
        {
            return nativeType == typeof(string) || nativeType == typeof(DateTime) || nativeType == typeof(byte[])
                || typeof(IConvertible).IsAssignableFrom(nativeType)
                || TypeDescriptor.GetConverter(nativeType).CanConvertFrom(typeof(string));
        }
    }
}
