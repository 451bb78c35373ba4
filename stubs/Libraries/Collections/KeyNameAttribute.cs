// Stand-in for the maker's RENRALIO.Collections library: KeyNameAttribute (own code, written from its callers).
using System;

namespace RENRALIO.Collections
{
    /// <summary>
    /// Names the key under which <see cref="NamedValueAccessor{TName, TValue}"/> stores its value
    /// when the class is used as TName. Without it the key is the class's full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = false)]
    public sealed class KeyNameAttribute : Attribute
    {
        private readonly string m_keyName;

        /// <summary>
        /// Initializes a new instance with the key name.
        /// </summary>
        /// <param name="keyName">The key name.</param>
        public KeyNameAttribute(string keyName)
        {
            m_keyName = keyName;
        }

        /// <summary>
        /// Gets the key name.
        /// </summary>
        public string KeyName
        {
            get { return m_keyName; }
        }
    }
}
