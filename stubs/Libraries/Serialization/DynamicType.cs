// Stand-in for the maker's RENRALIO.Serialization library: DynamicType (own code, written from its callers).
using System.Runtime.Serialization;

namespace RENRALIO.Serialization
{
    /// <summary>
    /// The data contract that carries, in place of an object a data contract cannot describe, the
    /// XML <see cref="DynamicXmlSerializer"/> writes of it (its type named inside). WCF contracts
    /// list it as a known type; <see cref="DynamicTypeSurrogate"/> puts it in and takes it out.
    /// </summary>
    [DataContract(Name = "DynamicType", Namespace = DynamicXmlSerializer.XmlNamespace)]
    public sealed class DynamicType
    {
        [DataMember(Name = "Xml")]
        private string m_xml;

        /// <summary>
        /// Initializes a new instance holding the XML of an object.
        /// </summary>
        /// <param name="xml">The XML of the object.</param>
        internal DynamicType(string xml)
        {
            m_xml = xml;
        }

        /// <summary>
        /// Gets the XML of the object.
        /// </summary>
        internal string Xml
        {
            get { return m_xml; }
        }
    }
}
