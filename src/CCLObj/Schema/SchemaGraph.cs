using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using RENRALIO.Collections;
using RENRALIO.Serialization;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A set of schemas together with every schema they refer to, as handed to a schema update.
    /// Built by <see cref="SchemaGraphFactory"/>. In XML the schemas follow one another, so that
    /// each can refer to those before it.
    /// </summary>
    public class SchemaGraph : IXmlSerializableWithContext
    {
        private const string XmlElementName = "SchemaGraph";

        private readonly List<ICCFWork> m_schemas = new List<ICCFWork>();

        /// <summary>
        /// Creates a graph of the schemas, given in the order of <see cref="Schemas"/>.
        /// </summary>
        internal SchemaGraph(IEnumerable<ICCFWork> schemas)
        {
            m_schemas.AddRange(schemas);
        }

        /// <summary>
        /// Creates a graph to be read from XML.
        /// </summary>
        private SchemaGraph()
        {
        }

        /// <summary>
        /// The schemas, each after the schemas it refers to.
        /// </summary>
        public IList<ICCFWork> Schemas
        {
            get { return new ReadOnlyCollection<ICCFWork>(m_schemas); }
        }

        /// <summary>
        /// Writes the graph as one element holding its schemas.
        /// </summary>
        public void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            writer.WriteStartElement(XmlElementName);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);
            foreach (ICCFWork schema in m_schemas)
            {
                DynamicXmlSerializer.Serialize(writer, parameters, schema);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the element written by <see cref="WriteXml"/>. A schema refers to the schemas
        /// read before it, and to others located with the schema context of the parameters.
        /// </summary>
        public void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            reader.MoveToContent();
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            object outerContext;
            bool hadContext = NamedValueAccessor<SchemaContextAccessor, object>.TryGetFrom(parameters, out outerContext);
            NamedValueAccessor<SchemaContextAccessor, object>.SetIn(parameters, SchemaListLocater.CreateContext(m_schemas, outerContext));
            try
            {
                reader.ReadStartElement();
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    m_schemas.Add((ICCFWork)DynamicXmlSerializer.Deserialize(reader, parameters));
                }
                reader.ReadEndElement();
            }
            finally
            {
                if (hadContext)
                {
                    NamedValueAccessor<SchemaContextAccessor, object>.SetIn(parameters, outerContext);
                }
                else
                {
                    NamedValueAccessor<SchemaContextAccessor, object>.RemoveFrom(parameters);
                }
            }
        }
    }
}
