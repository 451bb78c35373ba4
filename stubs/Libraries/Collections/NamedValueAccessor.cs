// Stand-in for the maker's RENRALIO.Collections library: NamedValueAccessor (own code, written from its callers).
using System;
using System.Collections.Generic;
using RENRALIO.Exceptions;

namespace RENRALIO.Collections
{
    /// <summary>
    /// Typed access to one value of a named-value bag. The value is stored under the key of
    /// TName: the name its <see cref="KeyNameAttribute"/> gives, or else its full type name. The
    /// bag is an <see cref="IExtendedParameters"/>, an <see cref="IReadAndRemoveNamedValues{T}"/>
    /// or <see cref="IAddAndSetNamedValues{T}"/> of object, or the extended data of an
    /// <see cref="IExtendable"/>. A null bag holds nothing: reading finds nothing, and setting or
    /// removing does nothing.
    /// </summary>
    /// <typeparam name="TName">The type whose name is the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public class NamedValueAccessor<TName, TValue>
    {
        private static readonly string s_keyName = GetKeyName();

        /// <summary>
        /// Initializes a new instance, for classes that are their own TName and hold the value's data.
        /// </summary>
        protected NamedValueAccessor()
        {
        }

        private static string GetKeyName()
        {
            object[] attributes = typeof(TName).GetCustomAttributes(typeof(KeyNameAttribute), false);
            if (attributes.Length > 0)
            {
                return ((KeyNameAttribute)attributes[0]).KeyName;
            }
            return typeof(TName).FullName;
        }

        #region IExtendedParameters

        /// <summary>
        /// Tells whether the bag holds the value.
        /// </summary>
        /// <param name="target">The bag, or null.</param>
        /// <returns>true when the value is stored in the bag.</returns>
        public static bool IsContainedIn(IExtendedParameters target)
        {
            return target != null && target.ContainsKey(s_keyName);
        }

        /// <summary>
        /// Gets the value from the bag; throws <see cref="KeyNotFoundException"/> when it is not there.
        /// </summary>
        /// <param name="target">The bag.</param>
        /// <returns>The value.</returns>
        public static TValue GetFrom(IExtendedParameters target)
        {
            TValue value;
            if (!TryGetFrom(target, out value))
            {
                throw NotFound();
            }
            return value;
        }

        /// <summary>
        /// Gets the value from the bag when it is there.
        /// </summary>
        /// <param name="target">The bag, or null.</param>
        /// <param name="value">The value, or the default of TValue.</param>
        /// <returns>true when the value was found.</returns>
        public static bool TryGetFrom(IExtendedParameters target, out TValue value)
        {
            if (target == null)
            {
                value = default(TValue);
                return false;
            }
            return target.TryGetValueAs<TValue>(s_keyName, out value);
        }

        /// <summary>
        /// Stores the value in the bag, replacing the one there.
        /// </summary>
        /// <param name="target">The bag, or null.</param>
        /// <param name="value">The value.</param>
        public static void SetIn(IExtendedParameters target, TValue value)
        {
            if (target != null)
            {
                target[s_keyName] = value;
            }
        }

        /// <summary>
        /// Removes the value from the bag, which is also an <see cref="IReadAndRemoveNamedValues{T}"/>
        /// of object.
        /// </summary>
        /// <param name="target">The bag, or null.</param>
        public static void RemoveFrom(IExtendedParameters target)
        {
            if (target != null)
            {
                ((IReadAndRemoveNamedValues<object>)target).Remove(s_keyName);
            }
        }

        #endregion

        #region IReadAndRemoveNamedValues<object>, IAddAndSetNamedValues<object>

        /// <summary>
        /// Tells whether the named values hold the value.
        /// </summary>
        /// <param name="target">The named values, or null.</param>
        /// <returns>true when the value is stored there.</returns>
        public static bool IsContainedIn(IReadAndRemoveNamedValues<object> target)
        {
            return target != null && target.ContainsKey(s_keyName);
        }

        /// <summary>
        /// Gets the value from the named values; throws <see cref="KeyNotFoundException"/> when it
        /// is not there.
        /// </summary>
        /// <param name="target">The named values.</param>
        /// <returns>The value.</returns>
        public static TValue GetFrom(IReadAndRemoveNamedValues<object> target)
        {
            TValue value;
            if (!TryGetFrom(target, out value))
            {
                throw NotFound();
            }
            return value;
        }

        /// <summary>
        /// Gets the value from the named values when it is there.
        /// </summary>
        /// <param name="target">The named values, or null.</param>
        /// <param name="value">The value, or the default of TValue.</param>
        /// <returns>true when the value was found.</returns>
        public static bool TryGetFrom(IReadAndRemoveNamedValues<object> target, out TValue value)
        {
            if (target == null)
            {
                value = default(TValue);
                return false;
            }
            return target.TryGetValueAs<TValue>(s_keyName, out value);
        }

        /// <summary>
        /// Stores the value in the named values, replacing the one there.
        /// </summary>
        /// <param name="target">The named values, or null.</param>
        /// <param name="value">The value.</param>
        public static void SetIn(IAddAndSetNamedValues<object> target, TValue value)
        {
            if (target != null)
            {
                target[s_keyName] = value;
            }
        }

        /// <summary>
        /// Removes the value from the named values.
        /// </summary>
        /// <param name="target">The named values, or null.</param>
        public static void RemoveFrom(IReadAndRemoveNamedValues<object> target)
        {
            if (target != null)
            {
                target.Remove(s_keyName);
            }
        }

        #endregion

        #region IExtendable

        /// <summary>
        /// Tells whether the extended data of the object hold the value.
        /// </summary>
        /// <param name="target">The object, or null.</param>
        /// <returns>true when the value is stored there.</returns>
        public static bool IsContainedIn(IExtendable target)
        {
            return target != null && IsContainedIn(target.ExtendedData);
        }

        /// <summary>
        /// Gets the value from the extended data of the object; throws
        /// <see cref="KeyNotFoundException"/> when it is not there.
        /// </summary>
        /// <param name="target">The object.</param>
        /// <returns>The value.</returns>
        public static TValue GetFrom(IExtendable target)
        {
            TValue value;
            if (!TryGetFrom(target, out value))
            {
                throw NotFound();
            }
            return value;
        }

        /// <summary>
        /// Gets the value from the extended data of the object when it is there.
        /// </summary>
        /// <param name="target">The object, or null.</param>
        /// <param name="value">The value, or the default of TValue.</param>
        /// <returns>true when the value was found.</returns>
        public static bool TryGetFrom(IExtendable target, out TValue value)
        {
            if (target == null)
            {
                value = default(TValue);
                return false;
            }
            return TryGetFrom(target.ExtendedData, out value);
        }

        /// <summary>
        /// Stores the value in the extended data of the object, replacing the one there.
        /// </summary>
        /// <param name="target">The object, or null.</param>
        /// <param name="value">The value.</param>
        public static void SetIn(IExtendable target, TValue value)
        {
            if (target != null)
            {
                SetIn(target.ExtendedDataValueSetter, value);
            }
        }

        /// <summary>
        /// Removes the value from the extended data of the object.
        /// </summary>
        /// <param name="target">The object, or null.</param>
        public static void RemoveFrom(IExtendable target)
        {
            if (target != null)
            {
                RemoveFrom(target.ExtendedData);
            }
        }

        #endregion

        private static Exception NotFound()
        {
            return ThrowingPolicy.Apply(new KeyNotFoundException("No value is stored under the key '" + s_keyName + "'."));
        }
    }
}
