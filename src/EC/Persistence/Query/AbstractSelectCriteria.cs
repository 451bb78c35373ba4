/*
 * Holds the choice of which properties a query returns (an explicit list or all of them), a
 * distinct-values flag and an optional bag of extended data, and writes and reads them as XML. The
 * constructor and the SelectAllProperties setter keep the explicit list null whenever select-all
 * is set to true, while the SelectedProperties getter creates an empty list only when select-all
 * is false. WriteXml emits both flags as attributes, then one ECPropertyReference element per
 * property naming its schema, class and property, then the extended data. ReadXml reverses this,
 * resolving each reference through a schema located with the deserialization context. The derived
 * classes shown wrap this element inside their own and call these methods between their own start
 * and end tags.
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

    public abstract class AbstractSelectCriteria : IXmlSerializableWithContext, IExtendable
    {
        /// <summary>
        /// These element and attribute names are shared by ReadXml and WriteXml, so changing one
        /// changes the XML format on both sides.
        /// </summary>
        private static string XmlElementName = "AbstractSelectCriteria";

        private static string XmlAttributeSelectAllProperties = "selectAllProperties";

        private static string XmlAttributeSelectDistinctValues = "selectDistinctValues";

        private static string XmlElementPropertyReference = "ECPropertyReference";

        private static string XmlAttributeCCLName = "ecSchema";

        private static string XmlAttributeClassName = "ccLan";

        private static string XmlAttributePropertyName = "ecProperty";

        /// <summary>
        /// Null means either that select-all is on or that no list has been asked for yet.
        /// </summary>
        private List<IECProperty> m_selectedProperties;

        private bool m_selectAllProperties;

        private bool m_selectDistinctValues;

        /// <summary>
        /// Stays null until ExtendedDataValueSetter is used or ReadXml finds a dictionary, and
        /// WriteXml skips it while null.
        /// </summary>
        private OptimizedDictionary<object> m_extendedData;

        /// <summary>
        /// Rejects a non-null list combined with select-all: (list, true) throws, (null, true)
        /// selects everything, and (null, false) leaves the list to be created by the getter.
        /// </summary>
        protected AbstractSelectCriteria(List<IECProperty> selectedProperties, bool selectAllProperties)
        {
            if ((selectedProperties != null) && selectAllProperties)
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("You can not specify a set of properties and set selectAllProperties to true"));
            }

            m_selectedProperties = selectedProperties;
            this.SelectAllProperties = selectAllProperties;
        }

        public IAddAndSetNamedValues<object> ExtendedDataValueSetter
        {
            get
            {
                // The field is passed by reference, so the helper can store a new dictionary into
                // it when a value is first added.
                return OptimizedDictionary<object>.GetToAddAndSetNamedValues(ref m_extendedData);
            }
        }

        public IReadAndRemoveNamedValues<object> ExtendedData
        {
            get
            {
                // The field is passed by value, so reading or removing never creates the
                // dictionary.
                return OptimizedDictionary<object>.GetToReadAndRemoveNamedValues(m_extendedData);
            }
        }

        public List<IECProperty> SelectedProperties
        {
            get
            {
                // With select-all on, no list is created and null is returned, so callers must
                // handle null whenever SelectAllProperties is true.
                if ((m_selectedProperties == null) && !m_selectAllProperties)
                {
                    m_selectedProperties = new List<IECProperty>();
                }

                return m_selectedProperties;
            }

            set
            {
                // Assigns without touching the select-all flag.
                m_selectedProperties = value;
            }
        }

        public bool SelectAllProperties
        {
            get
            {
                return m_selectAllProperties;
            }

            set
            {
                // Turning select-all on discards any explicit list. Turning it off keeps the list
                // null, and the getter later supplies an empty one.
                if (value)
                {
                    m_selectedProperties = null;
                }

                m_selectAllProperties = value;
            }
        }

        public bool SelectDistinctValues
        {
            get
            {
                return m_selectDistinctValues;
            }

            set
            {
                m_selectDistinctValues = value;
            }
        }

        /// <summary>
        /// A missing flag attribute leaves that flag at its current value rather than resetting it
        /// to false.
        /// </summary>
        public virtual void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            if (reader == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("reader"));
            }

            XmlHelper.MoveToExpectedElement(reader, XmlElementName);
            string selectAllPropertiesString = reader.GetAttribute(XmlAttributeSelectAllProperties);
            if (selectAllPropertiesString != null)
            {
                // Writes the field directly rather than through the setter, so a list already held
                // is not cleared when the attribute is true.
                m_selectAllProperties = XmlConvert.ToBoolean(selectAllPropertiesString);
            }

            string selectDistinctValuesString = reader.GetAttribute(XmlAttributeSelectDistinctValues);
            if (selectDistinctValuesString != null)
            {
                m_selectDistinctValues = XmlConvert.ToBoolean(selectDistinctValuesString);
            }

            // An empty element carries only the flags, so there are no property references or
            // extended data to read.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            // The schema context is resolved only when child elements may follow, since only
            // property references need it.
            QueryDeserializationSchemaContext schemaContext = QueryDeserializationSchemaContext.ResolveSchemaContext(parameters);

            // When the helper returns true, both the child loop and the end-element read are
            // skipped.
            if (XmlHelper.ReadStartElementAndCheckForEnd(reader, XmlElementName))
            {
                return;
            }

            // Each branch must move the reader past its child element, or this loop would see the
            // same element again.
            while (reader.IsStartElement())
            {
                if (reader.IsStartElement(XmlElementPropertyReference))
                {
                    // if "ECPropertyReference", this is used to select a specific property
                    string cclName = reader.GetAttribute(XmlAttributeCCLName);
                    if (cclName == null)
                    {
                        throw ThrowingPolicy.Apply(new XmlFormatError(XmlElementPropertyReference + " does not contain " + XmlAttributeCCLName + " attribute", reader));
                    }

                    string ccLanName = reader.GetAttribute(XmlAttributeClassName);
                    if (ccLanName == null)
                    {
                        throw ThrowingPolicy.Apply(new XmlFormatError(XmlElementPropertyReference + " does not contain " + XmlAttributeClassName + " attribute", reader));
                    }

                    string propertyName = reader.GetAttribute(XmlAttributePropertyName);
                    if (propertyName == null)
                    {
                        throw ThrowingPolicy.Apply(new XmlFormatError(XmlElementPropertyReference + " does not contain " + XmlAttributePropertyName + " attribute", reader));
                    }

                    // The schema is looked up by the full name that WriteXml stored, matching on
                    // major and minor version.
                    ICCFWork ccfSchema = CCLObj.LocateSchema(cclName, SchemaMatchType.MajorAndMinor, null, schemaContext);
                    if (ccfSchema == null)
                    {
                        throw ThrowingPolicy.Apply(new CCLObjException.SchemaNotFound(cclName));
                    }

                    // The class, then the property, are found by name, and each missing level
                    // throws its own not-found exception.
                    ICCLan ccLan = ccfSchema[ccLanName];
                    if (ccLan == null)
                    {
                        throw ThrowingPolicy.Apply(new CCLObjException.ClassNotFound(ccLanName));
                    }

                    IECProperty ccProp = ccLan[propertyName];
                    if (ccProp == null)
                    {
                        throw ThrowingPolicy.Apply(new CCLObjException.PropertyNotFound(propertyName));
                    }

                    // Adds to the field directly, creating the list when none exists, so a list
                    // written alongside a true select-all flag is read back as written.
                    if (m_selectedProperties == null)
                    {
                        m_selectedProperties = new List<IECProperty>();
                    }

                    m_selectedProperties.Add(ccProp);
                    // Moves past the whole reference element, since all of its data was taken from
                    // attributes.
                    reader.Skip();
                }
                else
                {
                    // Any other child goes to the dynamic serializer. Only a dictionary result is
                    // kept, a later one replaces an earlier one, and any other result is dropped.
                    OptimizedDictionary<object> extendedData = DynamicXmlSerializer.Deserialize(reader, parameters) as OptimizedDictionary<object>;
                    if (extendedData != null)
                    {
                        m_extendedData = extendedData;
                    }
                }

                // Skips whitespace so that IsStartElement tests the next real node.
                reader.MoveToContent();
            }

            XmlHelper.ReadEndElement(reader, XmlElementName);
        }

        public virtual void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            if (writer == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("writer"));
            }

            writer.WriteStartElement(XmlElementName, ECQuery.XmlNamespace_1_0);
            // Both flags are always written, even when false, so ReadXml restores them exactly.
            writer.WriteAttributeString(XmlAttributeSelectAllProperties, XmlConvert.ToString(m_selectAllProperties));
            writer.WriteAttributeString(XmlAttributeSelectDistinctValues, XmlConvert.ToString(m_selectDistinctValues));

            DynamicXmlSerializer.WriteTypeAttribute(writer, this);

            // A null or empty list writes no references, and both read back as no entries added.
            if ((m_selectedProperties != null) && m_selectedProperties.Count > 0)
            {
                foreach (IECProperty ccProp in m_selectedProperties)
                {
                    writer.WriteStartElement(XmlElementPropertyReference);
                    // Uses the schema's full name, the value ReadXml hands to LocateSchema.
                    writer.WriteAttributeString(XmlAttributeCCLName, ccProp.ClassDefinition.Schema.FullName);
                    writer.WriteAttributeString(XmlAttributeClassName, ccProp.ClassDefinition.Name);
                    writer.WriteAttributeString(XmlAttributePropertyName, ccProp.Name);
                    writer.WriteEndElement();
                }
            }

            if (m_extendedData != null)
            {
                DynamicXmlSerializer.Serialize(writer, parameters, m_extendedData);
            }

            writer.WriteEndElement();
        }
    }
}
