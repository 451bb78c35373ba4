using System;
using System.Xml;
using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.Serialization;

namespace RENRALIO.EC.Persistence.FileSystemResource
{
    /// <summary>
    /// The local working directory of a repository connection: the folder under which the
    /// backing files of its instances are cached. It is a named value of itself, kept in the
    /// extended data of the connection and carried to the persistence service in the extended
    /// parameters of its calls; it writes and reads itself as XML to cross that boundary.
    /// </summary>
    public class WorkingDirectory : NamedValueAccessor<WorkingDirectory, WorkingDirectory>, IXmlSerializableWithContext
    {
        private const string XmlElementName = "WorkingDirectory";
        private const string XmlAttributePath = "Path";

        private string m_path;

        /// <summary>
        /// Initializes an empty instance, which <see cref="ReadXml"/> fills.
        /// </summary>
        private WorkingDirectory()
        {
        }

        /// <summary>
        /// Initializes a new instance for a folder.
        /// </summary>
        /// <param name="path">The absolute path of the folder.</param>
        public WorkingDirectory(string path)
        {
            if (path == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("path"));
            }

            m_path = path;
        }

        /// <summary>
        /// Gets the absolute path of the folder.
        /// </summary>
        public string Path
        {
            get { return m_path; }
        }

        /// <summary>
        /// Writes the working directory as one element carrying its path.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="parameters">The extended parameters of the serialization.</param>
        public void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            writer.WriteStartElement(XmlElementName);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);
            writer.WriteAttributeString(XmlAttributePath, m_path);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the element written by <see cref="WriteXml"/>, leaving the reader after it.
        /// </summary>
        /// <param name="reader">The reader, on the element.</param>
        /// <param name="parameters">The extended parameters of the deserialization.</param>
        public void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            reader.MoveToContent();
            m_path = reader.GetAttribute(XmlAttributePath);
            reader.Skip();
        }
    }
}
