using System;
using System.Runtime.Serialization;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// A key to an instance of a class defined in a schema: the schema name, the class name and the
    /// instance id.
    /// </summary>
    [DataContract]
    public class ECKey : IECKey
    {
        [DataMember]
        private string m_cclName;

        [DataMember]
        private string m_className;

        [DataMember]
        private string m_instanceId;

        /// <summary>
        /// Creates an empty key.
        /// </summary>
        public ECKey()
        {
        }

        /// <summary>
        /// Creates the key of an instance.
        /// </summary>
        /// <param name="instance">The instance to identify.</param>
        public ECKey(ICCLInstance instance)
            : this(instance.ClassDefinition.Schema.Name, instance.ClassDefinition.Name, instance.InstanceId)
        {
        }

        /// <summary>
        /// Creates a key from its parts.
        /// </summary>
        /// <param name="schemaName">the name of the schema.</param>
        /// <param name="className">the name of the class within the schema.</param>
        /// <param name="instanceId">the id of the instance.</param>
        public ECKey(string schemaName, string className, string instanceId)
        {
            m_cclName = schemaName;
            m_className = className;
            m_instanceId = instanceId;
        }

        /// <summary>
        /// Gets the name of the schema; a derived key may set it when it reads itself.
        /// </summary>
        public string CCLName
        {
            get { return m_cclName; }
            protected set { m_cclName = value; }
        }

        /// <summary>
        /// Gets the name of the class; a derived key may set it when it reads itself.
        /// </summary>
        public string ClassName
        {
            get { return m_className; }
            protected set { m_className = value; }
        }

        /// <summary>
        /// Gets the id of the instance; a derived key may set it when it reads itself.
        /// </summary>
        public string InstanceId
        {
            get { return m_instanceId; }
            protected set { m_instanceId = value; }
        }

        /// <summary>
        /// Determines whether the instance matches the key. Parts of the key that are null match
        /// anything, so a key can name a full or a partial identity.
        /// </summary>
        /// <param name="instance">The instance to test.</param>
        /// <returns>true when every part of the key that is set equals the instance's.</returns>
        public bool IsKeyForInstance(ICCLInstance instance)
        {
            if (instance == null)
            {
                return false;
            }

            if (m_instanceId != null && !String.Equals(m_instanceId, instance.InstanceId, StringComparison.Ordinal))
            {
                return false;
            }

            if (m_className != null && !String.Equals(m_className, instance.ClassDefinition.Name, StringComparison.Ordinal))
            {
                return false;
            }

            return m_cclName == null || String.Equals(m_cclName, instance.ClassDefinition.Schema.Name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Determines whether the other object is a key with the same schema name, class name and
        /// instance id.
        /// </summary>
        /// <param name="obj">the object to compare with the current key.</param>
        /// <returns>a value indicating the match.</returns>
        public override bool Equals(object obj)
        {
            IECKey key = obj as IECKey;
            if (key == null)
            {
                return false;
            }

            return String.Equals(m_cclName, key.CCLName, StringComparison.Ordinal)
                && String.Equals(m_className, key.ClassName, StringComparison.Ordinal)
                && String.Equals(m_instanceId, key.InstanceId, StringComparison.Ordinal);
        }

        /// <summary>
        /// Gets the hash code of the key, from the same parts <see cref="Equals"/> compares.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = (m_cclName == null) ? 0 : m_cclName.GetHashCode();
            hash = (hash * 31) ^ ((m_className == null) ? 0 : m_className.GetHashCode());
            return (hash * 31) ^ ((m_instanceId == null) ? 0 : m_instanceId.GetHashCode());
        }

        /// <summary>
        /// Returns the key as "CCLName::ClassName:InstanceId".
        /// </summary>
        public override string ToString()
        {
            return m_cclName + "::" + m_className + ":" + m_instanceId;
        }
    }
}
