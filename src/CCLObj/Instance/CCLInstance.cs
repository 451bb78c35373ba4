using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.XML;
using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.Serialization;

namespace RENRALIO.CCLObj.Instance
{
    /// <summary>
    /// An instance of a class. It holds the values of the properties of its class that are
    /// allocated (a value is allocated when it is first asked for through the indexer), the
    /// relationships it takes part in and its extended data. It clones for change-set baselines and
    /// round-trips through DynamicXmlSerializer.
    /// </summary>
    public class CCLInstance : CCLInstanceBase, ICloneable, IXmlSerializableWithContext
    {
        #region Fields

        private const string XmlElementInstance = "CCLInstance";
        private const string XmlElementExtendedData = "ExtendedData";
        private const string XmlElementRelationships = "Relationships";
        private const string XmlAttributeSchema = "schema";
        private const string XmlAttributeClass = "class";
        private const string XmlAttributeInstanceId = "instanceId";
        private const string XmlAttributeId = "xid";

        private ICCLan m_class;
        private readonly ECStructValue m_owner;
        private readonly List<ECPropertyValue> m_values = new List<ECPropertyValue>();

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of the class with no values allocated.
        /// </summary>
        /// <param name="classDefinition">The class of the instance.</param>
        public CCLInstance(ICCLan classDefinition)
        {
            m_class = classDefinition;
        }

        /// <summary>
        /// Creates the nested instance holding the members of a struct value.
        /// </summary>
        internal CCLInstance(ICCLan structClass, ECStructValue owner)
        {
            m_class = structClass;
            m_owner = owner;
        }

        /// <summary>
        /// Creates an instance whose class is set when it is read from XML.
        /// </summary>
        protected CCLInstance()
        {
        }

        #endregion

        #region ICCLInstance

        /// <summary>
        /// Gets the class of the instance.
        /// </summary>
        public override ICCLan ClassDefinition
        {
            get { return m_class; }
        }

        /// <summary>
        /// Gets false: an instance of this model can always be changed; read-only values are marked
        /// by their properties.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the value at the access string ("Prop", "Struct.Prop", "Array[2]"), allocating it
        /// when needed.
        /// </summary>
        /// <exception cref="CCLObjException.PropertyNotFound">when the class has no such property.</exception>
        public override IECPropertyValue this[string accessString]
        {
            get { return Resolve(accessString, true, true, false); }
        }

        /// <summary>
        /// Gets the value at the access string when it is allocated.
        /// </summary>
        /// <returns>The value, or null when it is not allocated or the class has no such property.</returns>
        public override IECPropertyValue GetPropertyValue(string accessString)
        {
            return Resolve(accessString, false, false, false);
        }

        /// <summary>
        /// Looks up the value at the access string.
        /// </summary>
        /// <param name="accessString">The access string, for example "Prop", "Struct.Prop" or "Array[2]".</param>
        /// <param name="createIfNotFound">Whether a value that is not allocated is created.</param>
        /// <param name="throwIfNotFound">Whether a property missing from the class throws instead of giving null.</param>
        /// <param name="ignoreCase">Whether property names are matched regardless of case.</param>
        /// <returns>The value, or null.</returns>
        public override IECPropertyValue FindPropertyValue(string accessString, bool createIfNotFound, bool throwIfNotFound, bool ignoreCase)
        {
            return Resolve(accessString, createIfNotFound, throwIfNotFound, ignoreCase);
        }

        /// <summary>
        /// Removes a value held directly by the instance, so that it is no longer allocated.
        /// </summary>
        public override void RemoveValue(IECPropertyValue value)
        {
            m_values.Remove(value as ECPropertyValue);
        }

        /// <summary>
        /// Enumerates the allocated values.
        /// </summary>
        public override IEnumerator<IECPropertyValue> GetEnumerator()
        {
            foreach (ECPropertyValue value in m_values.ToArray())
            {
                yield return value;
            }
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Creates a copy with the same class, id, values and extended data, and without
        /// relationships.
        /// </summary>
        public virtual object Clone()
        {
            CCLInstance copy = new CCLInstance(m_class);
            CopyInto(copy);
            return copy;
        }

        /// <summary>
        /// Copies the id, the values and the extended data into another instance of the class.
        /// </summary>
        protected void CopyInto(CCLInstance copy)
        {
            copy.InstanceId = InstanceId;
            CopyValuesTo(copy);
            if (ExtendedDataDictionary != null)
            {
                IReadAndRemoveNamedValues<object> data = ExtendedData;
                IAddAndSetNamedValues<object> copyData = copy.ExtendedDataValueSetter;
                foreach (string key in data.Keys)
                {
                    copyData[key] = data[key];
                }
            }
        }

        #endregion

        #region Values

        /// <summary>
        /// Gets the allocated values.
        /// </summary>
        internal IList<ECPropertyValue> Values
        {
            get { return m_values; }
        }

        /// <summary>
        /// Gets the instance the values belong to: this instance, or for the members of a struct
        /// the instance of the struct value.
        /// </summary>
        private CCLInstance OwningInstance
        {
            get { return (m_owner == null) ? this : m_owner.OwningInstance; }
        }

        /// <summary>
        /// Gets the container of the values: this instance, or the struct value.
        /// </summary>
        private ICCLUnitContainer ValueContainer
        {
            get { return (m_owner == null) ? (ICCLUnitContainer)this : m_owner; }
        }

        /// <summary>
        /// Finds the value at an access string relative to this instance.
        /// </summary>
        private ECPropertyValue Resolve(string accessString, bool create, bool throwIfNotFound, bool ignoreCase)
        {
            int end = accessString.IndexOfAny(s_accessSeparators);
            string name = (end < 0) ? accessString : accessString.Substring(0, end);

            IECProperty property = FindProperty(m_class, name, ignoreCase);
            if (property == null)
            {
                return NotFound<ECPropertyValue>(accessString, throwIfNotFound);
            }

            ECPropertyValue value = GetValue(property, create);
            if (value == null || end < 0)
            {
                return value;
            }

            return ResolveRest(value, accessString.Substring(end), accessString, create, throwIfNotFound, ignoreCase);
        }

        /// <summary>
        /// Follows the rest of an access string from a value: ".Member" into a struct value,
        /// "[n]" into an array value.
        /// </summary>
        internal static ECPropertyValue ResolveRest(ECPropertyValue value, string rest, string accessString, bool create, bool throwIfNotFound, bool ignoreCase)
        {
            if (rest.Length > 1 && rest[0] == '.')
            {
                ECStructValue structValue = value as ECStructValue;
                if (structValue == null)
                {
                    return NotFound<ECPropertyValue>(accessString, throwIfNotFound);
                }
                return structValue.Members.Resolve(rest.Substring(1), create, throwIfNotFound, ignoreCase);
            }

            ECArrayValue array = value as ECArrayValue;
            int close = rest.IndexOf(']');
            int index;
            if (array == null || rest[0] != '[' || close < 0
                || !Int32.TryParse(rest.Substring(1, close - 1), NumberStyles.None, CultureInfo.InvariantCulture, out index))
            {
                return NotFound<ECPropertyValue>(accessString, throwIfNotFound);
            }

            ECPropertyValue element = array.GetElement(index, create);
            if (element == null || close == rest.Length - 1)
            {
                return element;
            }
            return ResolveRest(element, rest.Substring(close + 1), accessString, create, throwIfNotFound, ignoreCase);
        }

        /// <summary>
        /// Gets the allocated value of the property, allocating a null value when create is set.
        /// </summary>
        private ECPropertyValue GetValue(IECProperty property, bool create)
        {
            foreach (ECPropertyValue value in m_values)
            {
                if (value.Property.Name == property.Name)
                {
                    return value;
                }
            }

            if (!create)
            {
                return null;
            }

            ECPropertyValue newValue = ECPropertyValue.Create(property, property.Type, ValueContainer, OwningInstance);
            m_values.Add(newValue);
            return newValue;
        }

        /// <summary>
        /// Removes all values.
        /// </summary>
        internal void ClearValues()
        {
            m_values.Clear();
        }

        /// <summary>
        /// Copies the values into another instance of the class, without raising events.
        /// </summary>
        internal void CopyValuesTo(CCLInstance target)
        {
            foreach (ECPropertyValue value in m_values)
            {
                value.CopyTo(target.GetValue(value.Property, true));
            }
        }

        #endregion

        #region XML

        /// <summary>
        /// Gets the name of the element the instance is written as.
        /// </summary>
        protected virtual string XmlElementName
        {
            get { return XmlElementInstance; }
        }

        /// <summary>
        /// Writes the instance as one element: its class and schema, its id, its values and its
        /// extended data and, unless the serialization mode in the parameters is None, its
        /// relationships with the instances they lead to. An instance met again while writing the
        /// same object graph is written as a reference to the first one.
        /// </summary>
        public void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            InstanceXmlContext context = InstanceXmlContext.EnterWriting();
            try
            {
                writer.WriteStartElement(XmlElementName);
                DynamicXmlSerializer.WriteTypeAttribute(writer, this);
                writer.WriteAttributeString(XmlAttributeSchema, m_class.Schema.FullName);
                writer.WriteAttributeString(XmlAttributeClass, m_class.Name);
                if (InstanceId != null)
                {
                    writer.WriteAttributeString(XmlAttributeInstanceId, InstanceId);
                }
                writer.WriteAttributeString(XmlAttributeId, context.Register(this));

                WriteValues(writer, m_values, parameters);

                if (ExtendedDataDictionary != null)
                {
                    writer.WriteStartElement(XmlElementExtendedData);
                    DynamicXmlSerializer.Serialize(writer, parameters, ExtendedDataDictionary);
                    writer.WriteEndElement();
                }

                WriteContent(writer, parameters, context);

                if (AllocatedRelationships != null && WritesRelationships(parameters))
                {
                    List<ICCLRelationshipInstance> relationships = new List<ICCLRelationshipInstance>();
                    foreach (ICCLRelationshipInstance relationship in AllocatedRelationships)
                    {
                        if (context.MarkWritten(relationship))
                        {
                            relationships.Add(relationship);
                        }
                    }

                    if (relationships.Count > 0)
                    {
                        writer.WriteStartElement(XmlElementRelationships);
                        foreach (ICCLRelationshipInstance relationship in relationships)
                        {
                            DynamicXmlSerializer.Serialize(writer, parameters, relationship);
                        }
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();
            }
            finally
            {
                context.Leave();
            }
        }

        /// <summary>
        /// Reads the instance from the element WriteXml wrote, consuming the element. The schema is
        /// located through CCLObj.LocateSchema with the schema context found in the parameters.
        /// Relationships read with the instance are added to the collections of both their ends.
        /// </summary>
        public void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            InstanceXmlContext context = InstanceXmlContext.EnterReading();
            try
            {
                reader.MoveToContent();
                m_class = LocateClass(reader, parameters);
                InstanceId = reader.GetAttribute(XmlAttributeInstanceId);
                context.Register(reader.GetAttribute(XmlAttributeId), this);

                if (reader.IsEmptyElement)
                {
                    reader.Skip();
                    return;
                }

                reader.ReadStartElement();
                reader.MoveToContent();
                while (reader.IsStartElement())
                {
                    if (reader.LocalName == ECPropertyValue.XmlElementValue)
                    {
                        ReadValue(reader, this, parameters);
                    }
                    else if (reader.LocalName == XmlElementExtendedData)
                    {
                        reader.ReadStartElement();
                        reader.MoveToContent();
                        ExtendedDataDictionary = (OptimizedDictionary<object>)DynamicXmlSerializer.Deserialize(reader, parameters);
                        reader.MoveToContent();
                        reader.ReadEndElement();
                    }
                    else if (reader.LocalName == XmlElementRelationships)
                    {
                        ReadRelationships(reader, parameters);
                    }
                    else if (!ReadContent(reader, parameters, context))
                    {
                        reader.Skip();
                    }
                    reader.MoveToContent();
                }
                reader.ReadEndElement();
            }
            finally
            {
                context.Leave();
            }
        }

        /// <summary>
        /// Writes what a derived instance adds to the element, after the values and extended data.
        /// </summary>
        internal virtual void WriteContent(XmlWriter writer, IExtendedParameters parameters, InstanceXmlContext context)
        {
        }

        /// <summary>
        /// Reads a child element a derived instance added.
        /// </summary>
        /// <returns>true when the element was read.</returns>
        internal virtual bool ReadContent(XmlReader reader, IExtendedParameters parameters, InstanceXmlContext context)
        {
            return false;
        }

        /// <summary>
        /// Writes one Value element per value.
        /// </summary>
        internal static void WriteValues(XmlWriter writer, IEnumerable<ECPropertyValue> values, IExtendedParameters parameters)
        {
            foreach (ECPropertyValue value in values)
            {
                writer.WriteStartElement(ECPropertyValue.XmlElementValue);
                writer.WriteAttributeString(ECPropertyValue.XmlAttributeName, value.Property.Name);
                value.WriteContent(writer, parameters);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads a Value element into a value of the instance or of the members of a struct.
        /// </summary>
        internal static void ReadValue(XmlReader reader, CCLInstance container, IExtendedParameters parameters)
        {
            string name = reader.GetAttribute(ECPropertyValue.XmlAttributeName);
            IECProperty property = FindProperty(container.m_class, name, false);
            if (property == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.PropertyNotFound(name));
            }
            container.GetValue(property, true).ReadContent(reader, parameters);
        }

        private void ReadRelationships(XmlReader reader, IExtendedParameters parameters)
        {
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();
            while (reader.IsStartElement())
            {
                ICCLRelationshipInstance relationship = (ICCLRelationshipInstance)DynamicXmlSerializer.Deserialize(reader, parameters);
                AddToRelationships(relationship.Source, relationship);
                AddToRelationships(relationship.Target, relationship);
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        private static void AddToRelationships(ICCLInstance end, ICCLRelationshipInstance relationship)
        {
            if (end != null && !end.GetRelationshipInstances().Contains(relationship))
            {
                end.GetRelationshipInstances().Add(relationship);
            }
        }

        /// <summary>
        /// Gets whether relationships are written: always, unless the serialization behaviors in
        /// the parameters have the mode None.
        /// </summary>
        private static bool WritesRelationships(IExtendedParameters parameters)
        {
            CCLInstanceSerializationBehaviors behaviors;
            return !NamedValueAccessor<CCLInstanceSerializationBehaviorsAccessor, CCLInstanceSerializationBehaviors>.TryGetFrom(parameters, out behaviors)
                || behaviors.Mode != CCLInstanceSerializationMode.None;
        }

        /// <summary>
        /// Finds the class named by the schema and class attributes of the element.
        /// </summary>
        private static ICCLan LocateClass(XmlReader reader, IExtendedParameters parameters)
        {
            string schemaName = reader.GetAttribute(XmlAttributeSchema);
            string className = reader.GetAttribute(XmlAttributeClass);
            if (schemaName == null || className == null)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError("An instance element needs the " + XmlAttributeSchema + " and " + XmlAttributeClass + " attributes.", reader));
            }

            object schemaContext;
            NamedValueAccessor<SchemaContextAccessor, object>.TryGetFrom(parameters, out schemaContext);

            ICCFWork schema = CCLObj.LocateSchema(schemaName, SchemaMatchType.MajorAndMinor, null, schemaContext);
            if (schema == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.SchemaNotFound(schemaName));
            }

            ICCLan ccLan = schema.GetClass(className);
            if (ccLan == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.ClassNotFound(className));
            }
            return ccLan;
        }

        #endregion
    }
}
