using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.Serialization;

namespace RENRALIO.CCLObj.Schema
{
    /// <summary>
    /// A class of a schema. It inherits the properties and custom attributes of its base classes;
    /// a property of its own replaces an inherited property of the same name.
    /// On its own a class is written to XML as a proxy: its name, whether it is a struct, and the
    /// name, version and namespace prefix of its schema. It is read back as a class of that name
    /// in a new, otherwise empty schema of that name and version; the receiver locates the real
    /// class from those names. A schema writes its classes in full (see <see cref="CCFWork"/>).
    /// </summary>
    public class CCLan : ICCLan, IXmlSerializableWithContext
    {
        private const string XmlElementName = "CCLan";

        private string m_name;
        private bool m_isStruct;
        private ICCFWork m_schema;
        private string m_displayLabel;
        private string m_description;
        private readonly List<ICCLan> m_baseClasses = new List<ICCLan>();
        private readonly List<IECProperty> m_properties = new List<IECProperty>();
        private readonly CustomAttributeCollection m_customAttributes = new CustomAttributeCollection();

        /// <summary>
        /// Creates a class, or a struct used as a property type. Throws
        /// <see cref="CCLObjException.InvalidECNameException"/> when the name is not a valid name.
        /// </summary>
        public CCLan(string name, bool isStruct)
        {
            if (!ECNameValidation.IsValidName(name))
            {
                throw ThrowingPolicy.Apply(new CCLObjException.InvalidECNameException(name));
            }

            m_name = name;
            m_isStruct = isStruct;
        }

        /// <summary>
        /// Creates a class to be read from XML.
        /// </summary>
        protected CCLan()
        {
        }

        #region Description

        /// <summary>
        /// The name of the class.
        /// </summary>
        public string Name
        {
            get { return m_name; }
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
        /// The description of the class.
        /// </summary>
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        /// <summary>
        /// The schema that holds the class; set by <see cref="ICCFWork.AddClass"/>.
        /// </summary>
        public ICCFWork Schema
        {
            get { return m_schema; }
            set { m_schema = value; }
        }

        /// <summary>
        /// Tells whether the class is a struct.
        /// </summary>
        public bool IsStruct
        {
            get { return m_isStruct; }
        }

        #endregion

        #region Base classes

        /// <summary>
        /// The direct base classes, in the order they were added.
        /// </summary>
        public IEnumerable<ICCLan> BaseClasses
        {
            get { return new ReadOnlyCollection<ICCLan>(m_baseClasses); }
        }

        /// <summary>
        /// Adds a direct base class. A class that derives from this one cannot become its base.
        /// </summary>
        public void AddBaseClass(ICCLan baseClass)
        {
            if (baseClass == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("baseClass"));
            }
            if (baseClass.Is(this))
            {
                throw ThrowingPolicy.Apply(new ProgrammerException(
                    string.Format("Class '{0}' cannot derive from '{1}', which derives from it.", m_name, baseClass.Name)));
            }

            m_baseClasses.Add(baseClass);
        }

        /// <summary>
        /// Tells whether this class is the given class (the same name in the same schema) or
        /// derives from it.
        /// </summary>
        public bool Is(ICCLan ccLan)
        {
            if (ccLan == null)
            {
                return false;
            }
            if (CCLanHelper.AreEqual(this, ccLan))
            {
                return true;
            }
            foreach (ICCLan baseClass in m_baseClasses)
            {
                if (baseClass.Is(ccLan))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Calls the visitor with each base class, depth first when recursive, until it returns
        /// true.
        /// </summary>
        public bool TraverseBaseClasses(Func<ICCLan, object, bool> visitor, bool recursive, object arg)
        {
            foreach (ICCLan baseClass in m_baseClasses)
            {
                if (visitor(baseClass, arg))
                {
                    return true;
                }
                if (recursive && baseClass.TraverseBaseClasses(visitor, true, arg))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the property of the given name: its own, or else the first one found in the
        /// base classes; null when there is none.
        /// </summary>
        public IECProperty this[string propertyName]
        {
            get
            {
                foreach (IECProperty property in m_properties)
                {
                    if (property.Name == propertyName)
                    {
                        return property;
                    }
                }
                foreach (ICCLan baseClass in m_baseClasses)
                {
                    IECProperty property = baseClass[propertyName];
                    if (property != null)
                    {
                        return property;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Adds a property; its class definition becomes this class. The class must not have a
        /// property of that name of its own already.
        /// </summary>
        public void Add(IECProperty property)
        {
            if (property == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("property"));
            }
            foreach (IECProperty existing in m_properties)
            {
                if (existing.Name == property.Name)
                {
                    throw ThrowingPolicy.Apply(new ProgrammerException(
                        string.Format("Class '{0}' already has a property '{1}'.", m_name, property.Name)));
                }
            }

            property.ClassDefinition = this;
            m_properties.Add(property);
        }

        /// <summary>
        /// Enumerates all properties, inherited ones included.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return GetEnumerator(true);
        }

        /// <summary>
        /// Enumerates the properties: with base classes, the inherited ones first in the order of
        /// the base classes (a property of this class takes the place of the inherited one of the
        /// same name), then the remaining own ones; without, only the class's own.
        /// </summary>
        public IEnumerator GetEnumerator(bool includeBaseClasses)
        {
            List<IECProperty> properties = new List<IECProperty>();
            if (includeBaseClasses)
            {
                foreach (ICCLan baseClass in m_baseClasses)
                {
                    IEnumerator inherited = baseClass.GetEnumerator(true);
                    while (inherited.MoveNext())
                    {
                        IECProperty property = (IECProperty)inherited.Current;
                        if (IndexOf(properties, property.Name) < 0)
                        {
                            properties.Add(property);
                        }
                    }
                }
            }

            foreach (IECProperty property in m_properties)
            {
                int index = IndexOf(properties, property.Name);
                if (index < 0)
                {
                    properties.Add(property);
                }
                else
                {
                    properties[index] = property;
                }
            }
            return properties.GetEnumerator();
        }

        private static int IndexOf(List<IECProperty> properties, string name)
        {
            return properties.FindIndex(delegate(IECProperty property) { return property.Name == name; });
        }

        #endregion

        #region Custom attributes

        /// <summary>
        /// Returns the custom attributes of the class, then those of its base classes whose class
        /// is not among them.
        /// </summary>
        public ICCLInstance[] GetCustomAttributes()
        {
            List<ICCLInstance[]> inherited = new List<ICCLInstance[]>();
            foreach (ICCLan baseClass in m_baseClasses)
            {
                inherited.Add(baseClass.GetCustomAttributes());
            }
            return m_customAttributes.With(inherited);
        }

        /// <summary>
        /// Returns the custom attribute of the class of the schema, own or inherited, or null.
        /// </summary>
        public ICCLInstance GetCustomAttributes(string schemaName, string className)
        {
            return CustomAttributeCollection.Find(GetCustomAttributes(), schemaName, className);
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
        /// Writes the class as a proxy: one element with its name, whether it is a struct, and the
        /// full name and namespace prefix of its schema.
        /// </summary>
        public void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            writer.WriteStartElement(XmlElementName);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);
            writer.WriteAttributeString(SchemaXml.AttributeName, m_name);
            writer.WriteAttributeString(SchemaXml.AttributeIsStruct, XmlConvert.ToString(m_isStruct));
            if (m_schema != null)
            {
                writer.WriteAttributeString(SchemaXml.AttributeSchema, m_schema.FullName);
                if (m_schema.NamespacePrefix != null)
                {
                    writer.WriteAttributeString(SchemaXml.AttributeNamespacePrefix, m_schema.NamespacePrefix);
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the proxy written by <see cref="WriteXml"/>: the class gets the name and struct
        /// flag, and is added to a new empty schema of the name and version written.
        /// </summary>
        public void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            reader.MoveToContent();
            m_name = reader.GetAttribute(SchemaXml.AttributeName);
            m_isStruct = XmlConvert.ToBoolean(reader.GetAttribute(SchemaXml.AttributeIsStruct));
            string schemaFullName = reader.GetAttribute(SchemaXml.AttributeSchema);
            string namespacePrefix = reader.GetAttribute(SchemaXml.AttributeNamespacePrefix);
            reader.Skip();

            if (schemaFullName != null)
            {
                string schemaName;
                int versionMajor;
                int versionMinor;
                CCLObj.ParseFullCCLName(out schemaName, out versionMajor, out versionMinor, schemaFullName);
                new CCFWork(schemaName, versionMajor, versionMinor, namespacePrefix).AddClass(this);
            }
        }

        #endregion

        /// <summary>
        /// Creates a new instance of the class.
        /// </summary>
        public virtual ICCLInstance CreateInstance()
        {
            return new CCLInstance(this);
        }

        /// <summary>
        /// Returns the name of the class, qualified by the full name of its schema when it has
        /// one.
        /// </summary>
        public override string ToString()
        {
            return m_schema == null ? m_name : m_schema.FullName + ":" + m_name;
        }
    }
}
