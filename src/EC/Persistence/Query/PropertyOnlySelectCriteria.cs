/*
 * Select criteria limited to properties of a single class, with no related instances. Its XML is a
 * PropertyOnlySelectCriteria element wrapping the base element written by AbstractSelectCriteria.
 */
namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using RENRALIO.CCLObj;
    using RENRALIO.CCLObj.Schema;
    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.Serialization;

    public class PropertyOnlySelectCriteria : AbstractSelectCriteria
    {
        private static string XmlElementName = "PropertyOnlySelectCriteria";

        /// <summary>
        /// Neither select-all nor an explicit list, so the getter hands back an empty list.
        /// </summary>
        public PropertyOnlySelectCriteria()
            : this(false)
        {
        }

        public PropertyOnlySelectCriteria(bool selectAllProperties)
            : base(null, selectAllProperties)
        {
        }

        public PropertyOnlySelectCriteria(List<IECProperty> selectedProperties)
            : base(selectedProperties, false)
        {
        }

        public override void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            if (reader == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("reader"));
            }

            XmlHelper.MoveToExpectedElement(reader, XmlElementName);
            // An empty wrapper element leaves every base field at its constructed value.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            if (XmlHelper.ReadStartElementAndCheckForEnd(reader, XmlElementName))
            {
                return;
            }

            // The base reads its own nested element, and only then is the wrapper's end tag
            // consumed.
            base.ReadXml(reader, parameters);
            XmlHelper.ReadEndElement(reader, XmlElementName);
        }

        public override void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            if (writer == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("writer"));
            }

            writer.WriteStartElement(XmlElementName, ECQuery.XmlNamespace_1_0);
            // The type attribute goes on the wrapper, before the base writes its inner element.
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);

            base.WriteXml(writer, parameters);

            writer.WriteEndElement();
        }
    }
}
