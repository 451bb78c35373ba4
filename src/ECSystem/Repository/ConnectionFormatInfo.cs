using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// Describes the fields a plug-in needs in the <see cref="ConnectionInfo"/> that opens one of
    /// its repositories; a field carries its default value when the plug-in was asked for values.
    /// </summary>
    [DataContract]
    public class ConnectionFormatInfo
    {
        /// <summary>
        /// Gets or sets the fields.
        /// </summary>
        [DataMember]
        public ConnectionFieldInfo[] Fields
        {
            get { return m_fields; }
            set { m_fields = value; }
        }

        private ConnectionFieldInfo[] m_fields;
    }
}
