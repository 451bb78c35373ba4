/*
 * Select criteria that add a list of related-instance criteria to the property selection.
 * RelatedInstanceSelectCriteria derives from this class, so criteria can nest to any depth. The
 * XML is a SelectCriteria element wrapping the base element, followed by one serialized child per
 * related instance.
 */
namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;

    using RENRALIO.CCLObj;
    using RENRALIO.CCLObj.Schema;
    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.Serialization;

    public class SelectCriteria : AbstractSelectCriteria
    {
        private static string XmlElementName = "SelectCriteria";

        /// <summary>
        /// Null until the getter creates it or the setter assigns one. The setter refuses null.
        /// </summary>
        private List<RelatedInstanceSelectCriteria> m_selectedRelatedInstances;

        public SelectCriteria()
            : base(null, false)
        {
        }

        public SelectCriteria(bool selectAllProperties)
            : base(null, selectAllProperties)
        {
        }

        /// <summary>
        /// Passing a null related-instance list throws, because it goes through the setter.
        /// </summary>
        public SelectCriteria(bool selectAllProperties, List<RelatedInstanceSelectCriteria> selectedRelatedInstances)
            : base(null, selectAllProperties)
        {
            this.SelectedRelatedInstances = selectedRelatedInstances;
        }

        public SelectCriteria(List<IECProperty> selectedProperties)
            : base(selectedProperties, false)
        {
        }

        public SelectCriteria(List<IECProperty> selectedProperties, List<RelatedInstanceSelectCriteria> selectedRelatedInstances)
            : base(selectedProperties, false)
        {
            this.SelectedRelatedInstances = selectedRelatedInstances;
        }

        public List<RelatedInstanceSelectCriteria> SelectedRelatedInstances
        {
            get
            {
                // Created on first read, so callers can add to the list without a null check.
                if (m_selectedRelatedInstances == null)
                {
                    m_selectedRelatedInstances = new List<RelatedInstanceSelectCriteria>();
                }

                return m_selectedRelatedInstances;
            }

            set
            {
                if (value == null)
                {
                    throw ThrowingPolicy.Apply(new ArgumentNullException("value"));
                }

                m_selectedRelatedInstances = value;
            }
        }

        public override void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            if (reader == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("reader"));
            }

            XmlHelper.MoveToExpectedElement(reader, XmlElementName);
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            if (XmlHelper.ReadStartElementAndCheckForEnd(reader, XmlElementName))
            {
                return;
            }

            // The base element comes first, and every following child element is treated as a
            // possible related instance.
            base.ReadXml(reader, parameters);
            while (reader.IsStartElement())
            {
                // Children that do not deserialize to RelatedInstanceSelectCriteria are dropped.
                // Entries are appended to any list already present rather than replacing it.
                RelatedInstanceSelectCriteria selectCriteria = DynamicXmlSerializer.Deserialize(reader, parameters) as RelatedInstanceSelectCriteria;
                if (selectCriteria != null)
                {
                    this.SelectedRelatedInstances.Add(selectCriteria);
                }

                reader.MoveToContent();
            }

            XmlHelper.ReadEndElement(reader, XmlElementName);
        }

        public override void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            if (writer == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("writer"));
            }

            writer.WriteStartElement(XmlElementName, ECQuery.XmlNamespace_1_0);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);

            base.WriteXml(writer, parameters);
            // Reads the field rather than the property, so writing never creates the list. An
            // empty list writes no children.
            if (m_selectedRelatedInstances != null)
            {
                foreach (RelatedInstanceSelectCriteria selCrit in m_selectedRelatedInstances)
                {
                    DynamicXmlSerializer.Serialize(writer, parameters, selCrit);
                }
            }

            writer.WriteEndElement();
        }
    }
}
