// Stand-in for the maker's RENRALIO.Collections library: OptimizedDictionary (own code, written from its callers).
using System;
using System.Collections.Generic;
using System.Xml;
using RENRALIO.Exceptions;
using RENRALIO.Serialization;

namespace RENRALIO.Collections
{
    /// <summary>
    /// A dictionary of values under string keys, used as the backing field of extended data. Its
    /// storage is created on the first value, so an object whose extended data stays empty holds
    /// only this small shell, or nothing at all when it reads through
    /// <see cref="GetToReadAndRemoveNamedValues"/>. It writes and reads itself as XML through
    /// <see cref="DynamicXmlSerializer"/>, each value with its type.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    [Serializable]
    public class OptimizedDictionary<T> : IReadAndRemoveNamedValues<T>, IAddAndSetNamedValues<T>, IXmlSerializableWithContext
    {
        #region Fields

        /// <summary>
        /// Element and attribute names of the XML form.
        /// </summary>
        internal const string XmlNamespace = "http://RENRALIO.Collections";
        private const string XmlElementName = "OptimizedDictionary";
        internal const string XmlElementEntry = "Entry";
        internal const string XmlAttributeKey = "key";

        /// <summary>
        /// The empty, read-only dictionary handed out for a field that holds no dictionary yet.
        /// </summary>
        private static readonly OptimizedDictionary<T> s_empty = new OptimizedDictionary<T>(true);

        private Dictionary<string, T> m_values;
        private readonly bool m_isReadOnly;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new, empty dictionary.
        /// </summary>
        public OptimizedDictionary()
        {
        }

        private OptimizedDictionary(bool isReadOnly)
        {
            m_isReadOnly = isReadOnly;
        }

        #endregion

        #region Access to a backing field

        /// <summary>
        /// Gets add and set access to the dictionary in the field, creating the dictionary in the
        /// field first when it holds none.
        /// </summary>
        /// <param name="dictionary">The backing field.</param>
        /// <returns>The dictionary of the field.</returns>
        public static IAddAndSetNamedValues<T> GetToAddAndSetNamedValues(ref OptimizedDictionary<T> dictionary)
        {
            if (dictionary == null)
            {
                dictionary = new OptimizedDictionary<T>();
            }
            return dictionary;
        }

        /// <summary>
        /// Gets read and remove access to the dictionary in the field. A field that holds no
        /// dictionary reads as an empty one and stays empty.
        /// </summary>
        /// <param name="dictionary">The backing field, possibly null.</param>
        /// <returns>The dictionary of the field, or an empty read-only one.</returns>
        public static IReadAndRemoveNamedValues<T> GetToReadAndRemoveNamedValues(OptimizedDictionary<T> dictionary)
        {
            return dictionary ?? s_empty;
        }

        #endregion

        #region IReadAndRemoveNamedValues<T>, IAddAndSetNamedValues<T>

        /// <summary>
        /// Gets or sets the value stored under the key; getting throws
        /// <see cref="KeyNotFoundException"/> when there is none.
        /// </summary>
        /// <param name="key">The key.</param>
        public T this[string key]
        {
            get
            {
                T value;
                if (m_values == null || !m_values.TryGetValue(key, out value))
                {
                    throw ThrowingPolicy.Apply(new KeyNotFoundException("No value is stored under the key '" + key + "'."));
                }
                return value;
            }
            set
            {
                GetValuesToChange()[key] = value;
            }
        }

        /// <summary>
        /// Gets the number of stored values.
        /// </summary>
        public int Count
        {
            get { return m_values == null ? 0 : m_values.Count; }
        }

        /// <summary>
        /// Gets the keys of the stored values.
        /// </summary>
        public IEnumerable<string> Keys
        {
            get { return m_values == null ? (IEnumerable<string>)new string[0] : m_values.Keys; }
        }

        /// <summary>
        /// Adds a value under a key that holds none yet.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add(string key, T value)
        {
            GetValuesToChange().Add(key, value);
        }

        /// <summary>
        /// Tells whether a value is stored under the key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>true when a value is stored under the key.</returns>
        public bool ContainsKey(string key)
        {
            return m_values != null && m_values.ContainsKey(key);
        }

        /// <summary>
        /// Removes the value stored under the key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>true when a value was removed.</returns>
        public bool Remove(string key)
        {
            return m_values != null && m_values.Remove(key);
        }

        /// <summary>
        /// Gets the value stored under the key when it is of the requested type.
        /// </summary>
        /// <typeparam name="TValue">The requested type.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="value">The value, or the default of the type.</param>
        /// <returns>true when a value of the requested type (or null) is stored under the key.</returns>
        public bool TryGetValueAs<TValue>(string key, out TValue value)
        {
            T stored;
            if (m_values != null && m_values.TryGetValue(key, out stored))
            {
                return NamedValues.TryConvert(stored, out value);
            }
            value = default(TValue);
            return false;
        }

        private Dictionary<string, T> GetValuesToChange()
        {
            if (m_isReadOnly)
            {
                throw ThrowingPolicy.Apply(new NotSupportedException("This extended data holds no dictionary and cannot be changed; use the object's value setter."));
            }
            if (m_values == null)
            {
                m_values = new Dictionary<string, T>();
            }
            return m_values;
        }

        #endregion

        #region IXmlSerializableWithContext

        /// <summary>
        /// Writes the dictionary as one element holding an entry per value.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="parameters">The extended parameters of the serialization.</param>
        public void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            writer.WriteStartElement(XmlElementName, XmlNamespace);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);
            if (m_values != null)
            {
                foreach (KeyValuePair<string, T> entry in m_values)
                {
                    WriteEntry(writer, parameters, entry.Key, entry.Value);
                }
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
            foreach (KeyValuePair<string, object> entry in ReadEntries(reader, parameters))
            {
                this[entry.Key] = (T)entry.Value;
            }
        }

        /// <summary>
        /// Writes one entry: its key and its value with the value's type.
        /// </summary>
        internal static void WriteEntry(XmlWriter writer, IExtendedParameters parameters, string key, object value)
        {
            writer.WriteStartElement(XmlElementEntry, XmlNamespace);
            writer.WriteAttributeString(XmlAttributeKey, key);
            DynamicXmlSerializer.Serialize(writer, parameters, value);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the element the reader is on, consuming it whole, and returns its entries.
        /// </summary>
        internal static List<KeyValuePair<string, object>> ReadEntries(XmlReader reader, IExtendedParameters parameters)
        {
            List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();
            reader.MoveToContent();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return entries;
            }

            reader.ReadStartElement();
            reader.MoveToContent();
            while (reader.IsStartElement(XmlElementEntry, XmlNamespace))
            {
                string key = reader.GetAttribute(XmlAttributeKey);
                if (key == null)
                {
                    throw ThrowingPolicy.Apply(new XmlFormatError(XmlElementEntry + " does not contain " + XmlAttributeKey + " attribute", reader));
                }
                reader.ReadStartElement();
                object value = DynamicXmlSerializer.Deserialize(reader, parameters);
                reader.MoveToContent();
                reader.ReadEndElement();
                entries.Add(new KeyValuePair<string, object>(key, value));
                reader.MoveToContent();
            }
            reader.ReadEndElement();
            return entries;
        }

        #endregion
    }
}
