using System.Xml;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.Serialization;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// An instance of a relationship class, relating a source instance to a target instance.
    /// Setting its ends does not add it to the relationships of the instances; that is done through
    /// their <see cref="ICCLInstance.GetRelationshipInstances"/> collections.
    /// </summary>
    public class CCLRelationshipInstance : CCLInstance, ICCLRelationshipInstance
    {
        private const string XmlElementRelationshipInstance = "CCLRelationshipInstance";
        private const string XmlElementSource = "Source";
        private const string XmlElementTarget = "Target";
        private const string XmlAttributeReference = "ref";

        private ICCLInstance m_source;
        private ICCLInstance m_target;

        /// <summary>
        /// Creates a relationship of the class without ends.
        /// </summary>
        /// <param name="relationshipClass">The class of the relationship.</param>
        public CCLRelationshipInstance(ICCLRelationshipClass relationshipClass)
            : base(relationshipClass)
        {
        }

        /// <summary>
        /// Creates a relationship whose class is set when it is read from XML.
        /// </summary>
        protected CCLRelationshipInstance()
        {
        }

        /// <summary>
        /// Gets or sets the source instance.
        /// </summary>
        public ICCLInstance Source
        {
            get { return m_source; }
            set
            {
                if (!ReferenceEquals(m_source, value))
                {
                    m_source = value;
                    OnRelationshipChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the target instance.
        /// </summary>
        public ICCLInstance Target
        {
            get { return m_target; }
            set
            {
                if (!ReferenceEquals(m_target, value))
                {
                    m_target = value;
                    OnRelationshipChanged();
                }
            }
        }

        /// <summary>
        /// Raised when the source or target changes.
        /// </summary>
        public event CCLRelationshipInstanceEventHandler RelationshipChanged;

        /// <summary>
        /// Creates a copy with the same class, id, values, extended data and ends.
        /// </summary>
        public override object Clone()
        {
            CCLRelationshipInstance copy = new CCLRelationshipInstance((ICCLRelationshipClass)ClassDefinition);
            CopyInto(copy);
            copy.m_source = m_source;
            copy.m_target = m_target;
            return copy;
        }

        private void OnRelationshipChanged()
        {
            CCLRelationshipInstanceEventHandler handler = RelationshipChanged;
            if (handler != null)
            {
                handler(this, new CCLRelationshipInstanceEventArgs(this));
            }
        }

        #region XML

        /// <summary>
        /// Gets the name of the element the relationship is written as.
        /// </summary>
        protected override string XmlElementName
        {
            get { return XmlElementRelationshipInstance; }
        }

        /// <summary>
        /// Writes the ends in Source and Target elements: an end already written in this object
        /// graph as a reference to it, any other end in full.
        /// </summary>
        internal override void WriteContent(XmlWriter writer, IExtendedParameters parameters, InstanceXmlContext context)
        {
            // Marked first, so that the ends do not write this relationship again among theirs.
            context.MarkWritten(this);
            WriteEnd(writer, XmlElementSource, m_source, parameters, context);
            WriteEnd(writer, XmlElementTarget, m_target, parameters, context);
        }

        internal override bool ReadContent(XmlReader reader, IExtendedParameters parameters, InstanceXmlContext context)
        {
            if (reader.LocalName == XmlElementSource)
            {
                m_source = ReadEnd(reader, parameters, context);
                return true;
            }

            if (reader.LocalName == XmlElementTarget)
            {
                m_target = ReadEnd(reader, parameters, context);
                return true;
            }

            return false;
        }

        private static void WriteEnd(XmlWriter writer, string elementName, ICCLInstance end, IExtendedParameters parameters, InstanceXmlContext context)
        {
            if (end == null)
            {
                return;
            }

            writer.WriteStartElement(elementName);
            string id = context.GetId(end);
            if (id != null)
            {
                writer.WriteAttributeString(XmlAttributeReference, id);
            }
            else
            {
                DynamicXmlSerializer.Serialize(writer, parameters, end);
            }
            writer.WriteEndElement();
        }

        private static ICCLInstance ReadEnd(XmlReader reader, IExtendedParameters parameters, InstanceXmlContext context)
        {
            string id = reader.GetAttribute(XmlAttributeReference);
            if (id != null)
            {
                reader.Skip();
                return context.Find(id);
            }

            reader.ReadStartElement();
            reader.MoveToContent();
            ICCLInstance end = (ICCLInstance)DynamicXmlSerializer.Deserialize(reader, parameters);
            reader.MoveToContent();
            reader.ReadEndElement();
            return end;
        }

        #endregion
    }
}
