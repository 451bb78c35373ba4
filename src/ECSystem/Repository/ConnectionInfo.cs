using System.Runtime.Serialization;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// The values passed to a plug-in to open a connection to one of its repositories, in the
    /// format its <see cref="ConnectionFormatInfo"/> describes.
    /// </summary>
    [DataContract]
    public class ConnectionInfo
    {
        /// <summary>
        /// Creates connection information with room for a number of fields.
        /// </summary>
        /// <param name="fieldCount">The number of fields.</param>
        public ConnectionInfo(int fieldCount)
        {
            m_fields = new ConnectionFieldInfo[fieldCount];
        }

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
