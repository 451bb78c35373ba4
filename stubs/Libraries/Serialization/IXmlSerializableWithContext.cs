// Stand-in for the maker's RENRALIO.Serialization library: IXmlSerializableWithContext (own code, written from its callers).
using System.Xml;
using RENRALIO.Collections;

namespace RENRALIO.Serialization
{
    /// <summary>
    /// An object that writes and reads its own XML element, given the extended parameters of the
    /// serialization as context. <see cref="DynamicXmlSerializer"/> creates it through its
    /// parameterless constructor (public or not) and lets it read itself.
    /// </summary>
    public interface IXmlSerializableWithContext
    {
        /// <summary>
        /// Reads the whole element the reader is on, the one <see cref="WriteXml"/> wrote.
        /// </summary>
        /// <param name="reader">The reader, on the element.</param>
        /// <param name="parameters">The extended parameters of the deserialization.</param>
        void ReadXml(XmlReader reader, IExtendedParameters parameters);

        /// <summary>
        /// Writes the object as one element, calling <see cref="DynamicXmlSerializer.WriteTypeAttribute"/>
        /// right after its start element.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="parameters">The extended parameters of the serialization.</param>
        void WriteXml(XmlWriter writer, IExtendedParameters parameters);
    }
}
