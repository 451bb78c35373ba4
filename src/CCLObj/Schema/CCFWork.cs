using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.Serialization;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A schema: a named and versioned set of classes, with its custom attributes. It is written
    /// to XML with all its classes; classes of other schemas it refers to are written as
    /// references and located again when it is read (see <see cref="SchemaContextAccessor"/>).
    /// </summary>
    public class CCFWork : ICCFWork, IXmlSerializableWithContext
    {
        private string m_name;
        private int m_versionMajor;
        private int m_versionMinor;
        private string m_namespacePrefix;
        private string m_displayLabel;
        private string m_description;
        private SupplementalInformation m_supplementalInformation;
        private readonly List<ICCLan> m_classes = new List<ICCLan>();
        private readonly Dictionary<string, ICCLan> m_classesByName = new Dictionary<string, ICCLan>();
        private readonly CustomAttributeCollection m_customAttributes = new CustomAttributeCollection();

        /// <summary>
        /// Creates an empty schema. Throws <see cref="CCLObjException.InvalidECNameException"/>
        /// when the name is not a valid name.
        /// </summary>
        public CCFWork(string name, int versionMajor, int versionMinor, string namespacePrefix)
        {
            if (!ECNameValidation.IsValidName(name))
            {
                throw ThrowingPolicy.Apply(new CCLObjException.InvalidECNameException(name));
            }

            m_name = name;
            m_versionMajor = versionMajor;
            m_versionMinor = versionMinor;
            m_namespacePrefix = namespacePrefix;
        }

        /// <summary>
        /// Creates a schema to be read from XML.
        /// </summary>
        private CCFWork()
        {
        }

        #region Description

        /// <summary>
        /// The name of the schema.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The name with the version, "Name.MM.mm".
        /// </summary>
        public string FullName
        {
            get { return CCLObj.FormatFullCCLName(m_name, m_versionMajor, m_versionMinor); }
        }

        /// <summary>
        /// The label shown to users; the name when no label is defined.
        /// </summary>
        public string DisplayLabel
        {
            get { return IsDisplayLabelDefined ? m_displayLabel : m_name; }
            set { m_displayLabel = value; }
        }

        /// <summary>
        /// Tells whether a display label was given.
        /// </summary>
        public bool IsDisplayLabelDefined
        {
            get { return !string.IsNullOrEmpty(m_displayLabel); }
        }

        /// <summary>
        /// The description of the schema.
        /// </summary>
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        /// <summary>
        /// The short prefix that stands for the schema's namespace.
        /// </summary>
        public string NamespacePrefix
        {
            get { return m_namespacePrefix; }
        }

        /// <summary>
        /// The major version.
        /// </summary>
        public int VersionMajor
        {
            get { return m_versionMajor; }
        }

        /// <summary>
        /// The minor version.
        /// </summary>
        public int VersionMinor
        {
            get { return m_versionMinor; }
        }

        /// <summary>
        /// Tells whether supplemental schemas have been applied to this schema.
        /// </summary>
        public bool IsSupplemented
        {
            get { return m_supplementalInformation != null; }
        }

        /// <summary>
        /// What was applied to the schema when it is supplemented, otherwise null; set by what
        /// applies supplemental schemas to it.
        /// </summary>
        public SupplementalInformation SupplementalInformation
        {
            get { return m_supplementalInformation; }
            set { m_supplementalInformation = value; }
        }

        #endregion

        #region Classes

        /// <summary>
        /// Returns the class of the given name, or null.
        /// </summary>
        public ICCLan GetClass(string className)
        {
            ICCLan ccLan;
            if (className != null && m_classesByName.TryGetValue(className, out ccLan))
            {
                return ccLan;
            }
            return null;
        }

        /// <summary>
        /// Returns the class of the given name, or null.
        /// </summary>
        public ICCLan this[string className]
        {
            get { return GetClass(className); }
        }

        /// <summary>
        /// Returns all classes, relationship classes included, in the order they were added.
        /// </summary>
        public IEnumerable<ICCLan> GetClasses()
        {
            return m_classes.ToArray();
        }

        /// <summary>
        /// Returns the relationship classes, in the order they were added.
        /// </summary>
        public IEnumerable<ICCLRelationshipClass> GetRelationshipClasses()
        {
            List<ICCLRelationshipClass> relationshipClasses = new List<ICCLRelationshipClass>();
            foreach (ICCLan ccLan in m_classes)
            {
                ICCLRelationshipClass relationshipClass = ccLan as ICCLRelationshipClass;
                if (relationshipClass != null)
                {
                    relationshipClasses.Add(relationshipClass);
                }
            }
            return relationshipClasses;
        }

        /// <summary>
        /// Adds a class; its schema becomes this schema. The schema must not have a class of
        /// that name already.
        /// </summary>
        public void AddClass(ICCLan ccLan)
        {
            if (ccLan == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("ccLan"));
            }
            if (m_classesByName.ContainsKey(ccLan.Name))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException(
                    string.Format("Schema '{0}' already has a class '{1}'.", FullName, ccLan.Name)));
            }

            ccLan.Schema = this;
            m_classesByName.Add(ccLan.Name, ccLan);
            m_classes.Add(ccLan);
        }

        #endregion

        #region Custom attributes

        /// <summary>
        /// Returns the custom attributes of the schema.
        /// </summary>
        public ICCLInstance[] GetCustomAttributes()
        {
            return new List<ICCLInstance>(m_customAttributes.Local).ToArray();
        }

        /// <summary>
        /// Returns the custom attribute of the class of the schema, or null.
        /// </summary>
        public ICCLInstance GetCustomAttributes(string schemaName, string className)
        {
            return CustomAttributeCollection.Find(m_customAttributes.Local, schemaName, className);
        }

        /// <summary>
        /// Attaches a custom attribute, replacing the one of the same class.
        /// </summary>
        public void SetCustomAttribute(ICCLInstance customAttribute)
        {
            m_customAttributes.Set(customAttribute);
        }

        #endregion

        #region XML

        /// <summary>
        /// Writes the schema, its custom attributes and its classes as one element.
        /// </summary>
        public void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            writer.WriteStartElement(SchemaXml.ElementSchema);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);
            writer.WriteAttributeString(SchemaXml.AttributeName, m_name);
            writer.WriteAttributeString(SchemaXml.AttributeVersionMajor, XmlConvert.ToString(m_versionMajor));
            writer.WriteAttributeString(SchemaXml.AttributeVersionMinor, XmlConvert.ToString(m_versionMinor));
            if (m_namespacePrefix != null)
            {
                writer.WriteAttributeString(SchemaXml.AttributeNamespacePrefix, m_namespacePrefix);
            }
            SchemaXml.WriteLabels(writer, m_displayLabel, m_description);
            SchemaXml.WriteContent(writer, this, parameters);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the element written by <see cref="WriteXml"/>. The classes of other schemas it
        /// refers to are located with the schema context of the parameters.
        /// </summary>
        public void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            reader.MoveToContent();
            XElement element = (XElement)XNode.ReadFrom(reader);
            m_name = SchemaXml.GetRequired(element, SchemaXml.AttributeName);
            m_versionMajor = XmlConvert.ToInt32(SchemaXml.GetRequired(element, SchemaXml.AttributeVersionMajor));
            m_versionMinor = XmlConvert.ToInt32(SchemaXml.GetRequired(element, SchemaXml.AttributeVersionMinor));
            m_namespacePrefix = (string)element.Attribute(SchemaXml.AttributeNamespacePrefix);
            m_displayLabel = (string)element.Attribute(SchemaXml.AttributeDisplayLabel);
            m_description = (string)element.Attribute(SchemaXml.AttributeDescription);
            SchemaXml.ReadContent(element, this, parameters);
        }

        #endregion

        /// <summary>
        /// Returns the full name of the schema.
        /// </summary>
        public override string ToString()
        {
            return FullName;
        }
    }
}
