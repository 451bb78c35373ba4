// Stand-in for the maker's RENRALIO.Collections library: ExtendedParameters (own code, written from its callers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using RENRALIO.Serialization;

namespace RENRALIO.Collections
{
    /// <summary>
    /// The bag of extended parameters. <see cref="Create"/> makes one; it is an
    /// <see cref="IExtendedParameters"/> and both named-value interfaces of object, and writes
    /// and reads itself as XML with <see cref="DynamicXmlSerializer"/>.
    /// </summary>
    [Serializable]
    public sealed class ExtendedParameters : IExtendedParameters, IReadAndRemoveNamedValues<object>, IAddAndSetNamedValues<object>, IXmlSerializableWithContext
    {
        private const string XmlElementName = "ExtendedParameters";

        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        private ExtendedParameters()
        {
        }

        /// <summary>
        /// Creates an empty bag.
        /// </summary>
        /// <returns>The new bag.</returns>
        public static IExtendedParameters Create()
        {
            return new ExtendedParameters();
        }

        #region Named values

        /// <summary>
        /// Gets or sets the value stored under the key; getting throws
        /// <see cref="KeyNotFoundException"/> when there is none.
        /// </summary>
        /// <param name="key">The key.</param>
        public object this[string key]
        {
            get { return m_values[key]; }
            set { m_values[key] = value; }
        }

        /// <summary>
        /// Gets the keys of the stored values.
        /// </summary>
        public IEnumerable<string> Keys
        {
            get { return m_values.Keys; }
        }

        /// <summary>
        /// Adds a value under a key that holds none yet.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add(string key, object value)
        {
            m_values.Add(key, value);
        }

        /// <summary>
        /// Tells whether a value is stored under the key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>true when a value is stored under the key.</returns>
        public bool ContainsKey(string key)
        {
            return m_values.ContainsKey(key);
        }

        /// <summary>
        /// Removes the value stored under the key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>true when a value was removed.</returns>
        public bool Remove(string key)
        {
            return m_values.Remove(key);
        }

        /// <summary>
        /// Gets the value stored under the key when it is of the requested type.
        /// </summary>
        /// <typeparam name="T">The requested type.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="value">The value, or the default of the type.</param>
        /// <returns>true when a value of the requested type (or null) is stored under the key.</returns>
        public bool TryGetValueAs<T>(string key, out T value)
        {
            object stored;
            if (m_values.TryGetValue(key, out stored))
            {
                return NamedValues.TryConvert(stored, out value);
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Enumerates the stored values with their keys.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return m_values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IXmlSerializableWithContext

        /// <summary>
        /// Writes the bag as one element holding an entry per value.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="parameters">The extended parameters of the serialization.</param>
        public void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            writer.WriteStartElement(XmlElementName, OptimizedDictionary<object>.XmlNamespace);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);
            foreach (KeyValuePair<string, object> entry in m_values)
            {
                OptimizedDictionary<object>.WriteEntry(writer, parameters, entry.Key, entry.Value);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the whole element written by <see cref="WriteXml"/>, adding its entries.
        /// </summary>
        /// <param name="reader">The reader, on the element.</param>
        /// <param name="parameters">The extended parameters of the deserialization.</param>
        public void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            foreach (KeyValuePair<string, object> entry in OptimizedDictionary<object>.ReadEntries(reader, parameters))
            {
                m_values[entry.Key] = entry.Value;
            }
        }

        #endregion
    }
}
