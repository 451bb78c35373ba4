using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// One named value of a <see cref="ConnectionInfo"/> (a user name, a password, ...).
    /// </summary>
    [DataContract]
    public class ConnectionFieldInfo
    {
        /// <summary>
        /// Gets or sets the field identifier.
        /// </summary>
        [DataMember]
        public string ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// Gets or sets the field value.
        /// </summary>
        [DataMember]
        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        private string m_id;
        private string m_value;
    }
}
