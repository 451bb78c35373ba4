using System;
using System.Runtime.Serialization;
using System.Security;
using System.Xml;
using RENRALIO.CCLObj.Instance;

namespace RENRALIO.ECSystem
{
    /// <summary>
    /// A key to an object of a type system: the key of a CCLObj instance, or of a CLR object such
    /// as a repository connection, tagged with the name of its type system.
    /// </summary>
    [DataContract]
    public class ECTypedKey : ECKey
    {
        /// <summary>
        /// The type system of CLR objects.
        /// </summary>
        public const string TYPESYSTEM_CLR = "CLR";

        private const string ATTRIBUTE_TYPESYSTEM = "TypeSystem";
        private const string ATTRIBUTE_CCLNAME = "CCLName";
        private const string ATTRIBUTE_CLASSNAME = "ClassName";
        private const string ATTRIBUTE_INSTANCEID = "InstanceId";

        [DataMember]
        private string m_typeSystem;

        #region Constructors

        /// <summary>
        /// Creates an empty key, to be read with <see cref="ReadXml"/>.
        /// </summary>
        public ECTypedKey()
        {
        }

        /// <summary>
        /// Creates the key of a CCLObj instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        public ECTypedKey(ICCLInstance instance)
            : base(instance)
        {
            m_typeSystem = RENRALIO.EC.Persistence.Utility.TYPESYSTEM_CCLOBJ;
        }

        /// <summary>
        /// Creates a key without a schema name.
        /// </summary>
        /// <param name="typeSystem">The type system.</param>
        /// <param name="className">The class name.</param>
        /// <param name="id">The id of the object.</param>
        public ECTypedKey(string typeSystem, string className, string id)
            : base(null, className, id)
        {
            m_typeSystem = typeSystem;
        }

        /// <summary>
        /// Creates a key.
        /// </summary>
        /// <param name="typeSystem">The type system.</param>
        /// <param name="schemaName">The schema name.</param>
        /// <param name="className">The class name.</param>
        /// <param name="id">The id of the object.</param>
        public ECTypedKey(string typeSystem, string schemaName, string className, string id)
            : base(schemaName, className, id)
        {
            m_typeSystem = typeSystem;
        }

        #endregion

        /// <summary>
        /// Gets the type system.
        /// </summary>
        public string TypeSystem
        {
            get { return m_typeSystem; }
        }

        #region Comparison

        /// <summary>
        /// Determines whether another key has the same type system, schema name, class name and id.
        /// </summary>
        /// <param name="other">The other key.</param>
        public bool Equals(ECTypedKey other)
        {
            return (object)other != null
                && String.Equals(m_typeSystem, other.m_typeSystem, StringComparison.Ordinal)
                && base.Equals(other);
        }

        /// <summary>
        /// Determines whether the other object is a typed key with the same parts.
        /// </summary>
        /// <param name="obj">The other object.</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as ECTypedKey);
        }

        /// <summary>
        /// Gets the hash code of the key, from the same parts <see cref="Equals(ECTypedKey)"/> compares.
        /// </summary>
        public override int GetHashCode()
        {
            return (base.GetHashCode() * 31) ^ ((m_typeSystem == null) ? 0 : m_typeSystem.GetHashCode());
        }

        /// <summary>
        /// Determines whether another key names the same object: the same type system, class name
        /// and id, and the same schema name when both keys have one.
        /// </summary>
        /// <param name="other">The other key.</param>
        public bool Compare(ECTypedKey other)
        {
            return (object)other != null
                && String.Equals(m_typeSystem, other.m_typeSystem, StringComparison.Ordinal)
                && String.Equals(ClassName, other.ClassName, StringComparison.Ordinal)
                && String.Equals(InstanceId, other.InstanceId, StringComparison.Ordinal)
                && (CCLName == null || other.CCLName == null || String.Equals(CCLName, other.CCLName, StringComparison.Ordinal));
        }

        #endregion

        /// <summary>
        /// Returns the key as "TypeSystem:CCLName::ClassName:InstanceId".
        /// </summary>
        public override string ToString()
        {
            return m_typeSystem + ":" + base.ToString();
        }

        #region XML

        /// <summary>
        /// Reads the key from the attributes of the element the reader is on, and moves past the
        /// element.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadXml(XmlTextReader reader)
        {
            reader.MoveToContent();
            m_typeSystem = reader.GetAttribute(ATTRIBUTE_TYPESYSTEM);
            CCLName = reader.GetAttribute(ATTRIBUTE_CCLNAME);
            ClassName = reader.GetAttribute(ATTRIBUTE_CLASSNAME);
            InstanceId = reader.GetAttribute(ATTRIBUTE_INSTANCEID);
            reader.Skip();
        }

        /// <summary>
        /// Writes the parts of the key as attribute text only (name="value" pairs); the caller
        /// places them in an element of its own. Parts that are null are left out.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(XmlTextWriter writer)
        {
            WriteAttribute(writer, ATTRIBUTE_TYPESYSTEM, m_typeSystem);
            WriteAttribute(writer, ATTRIBUTE_CCLNAME, CCLName);
            WriteAttribute(writer, ATTRIBUTE_CLASSNAME, ClassName);
            WriteAttribute(writer, ATTRIBUTE_INSTANCEID, InstanceId);
            writer.Flush();
        }

        private static void WriteAttribute(XmlTextWriter writer, string name, string value)
        {
            if (value != null)
            {
                writer.WriteRaw(name + "=\"" + SecurityElement.Escape(value) + "\" ");
            }
        }

        #endregion
    }
}
