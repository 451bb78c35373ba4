/*
 * Turns the classes and custom attributes of a schema into XML and builds them back from an
 * XElement. On writing, WriteContent puts out the schema's custom attributes and then one element
 * per class: base-class references, the class's own custom attributes, its properties and, for
 * relationship classes, the source and target constraints. On reading, ReadContent swaps in a
 * schema context that finds the schema being read before asking the caller's context. It creates
 * every class before filling any of them, so references between classes of this schema resolve in
 * any order. It restores the caller's context in a finally block. ResolveClass is the one path by
 * which base classes, struct property types and constraint classes are found again.
 */
using System;
using System.Collections;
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
    /// Writes the classes and custom attributes of a schema as XML and reads them back. A class of
    /// another schema is written as a reference (the full name of its schema and its name) and
    /// read back through <see cref="CCLObj.LocateSchema"/> with the schema context of the
    /// extended parameters (<see cref="SchemaContextAccessor"/>). Custom attributes are written
    /// with <see cref="DynamicXmlSerializer"/>.
    /// </summary>
    internal static class SchemaXml
    {
        #region Names

        /// <summary>
        /// Writer and reader share these names, so changing one changes the format on both sides,
        /// and XML already written with the old name would no longer be read.
        /// </summary>
        internal const string ElementSchema = "CCFWork";
        internal const string ElementClass = "Class";
        internal const string ElementRelationshipClass = "RelationshipClass";
        internal const string ElementBaseClass = "BaseClass";
        internal const string ElementProperty = "Property";
        internal const string ElementCustomAttributes = "CustomAttributes";
        internal const string ElementSource = "Source";
        internal const string ElementTarget = "Target";
        internal const string ElementConstraintClass = "ConstraintClass";
        internal const string AttributeName = "name";
        internal const string AttributeVersionMajor = "versionMajor";
        internal const string AttributeVersionMinor = "versionMinor";
        internal const string AttributeNamespacePrefix = "prefix";
        internal const string AttributeDisplayLabel = "displayLabel";
        internal const string AttributeDescription = "description";
        internal const string AttributeIsStruct = "isStruct";
        internal const string AttributeSchema = "schema";
        internal const string AttributeType = "typeName";
        internal const string AttributeTypeSchema = "typeSchema";
        internal const string AttributeIsArray = "isArray";
        internal const string AttributeMinOccurs = "minOccurs";
        internal const string AttributeMaxOccurs = "maxOccurs";
        internal const string AttributeIsReadOnly = "isReadOnly";
        internal const string AttributeStrength = "strength";
        internal const string AttributeStrengthDirection = "strengthDirection";
        internal const string AttributeIsPolymorphic = "isPolymorphic";
        internal const string AttributeLowerLimit = "lowerLimit";
        internal const string AttributeUpperLimit = "upperLimit";
        internal const string AttributeRoleLabel = "roleLabel";

        #endregion

        #region Writing

        /// <summary>
        /// Writes the custom attributes of the schema and its classes, inside the schema element
        /// already started.
        /// </summary>
        internal static void WriteContent(XmlWriter writer, ICCFWork schema, IExtendedParameters parameters)
        {
            // Schema attributes come first here, but ReadContent finds them by element name and
            // reads them last, so their position in the element does not matter on reading.
            WriteCustomAttributes(writer, schema.GetCustomAttributes(), parameters);
            foreach (ICCLan ccLan in schema.GetClasses())
            {
                WriteClass(writer, ccLan, parameters);
            }
        }

        private static void WriteClass(XmlWriter writer, ICCLan ccLan, IExtendedParameters parameters)
        {
            ICCLRelationshipClass relationshipClass = ccLan as ICCLRelationshipClass;
            // The element name decides whether ReadContent builds a CCLan or a
            // CCLRelationshipClass.
            writer.WriteStartElement(relationshipClass != null ? ElementRelationshipClass : ElementClass);
            writer.WriteAttributeString(AttributeName, ccLan.Name);
            if (ccLan.IsStruct)
            {
                // isStruct is written only when true, and GetBool defaults it to false when it is
                // missing.
                writer.WriteAttributeString(AttributeIsStruct, XmlConvert.ToString(true));
            }
            // The display label is written only when IsDisplayLabelDefined. Without the attribute,
            // reading sets DisplayLabel to null.
            WriteLabels(writer, ccLan.IsDisplayLabelDefined ? ccLan.DisplayLabel : null, ccLan.Description);
            if (relationshipClass != null)
            {
                // Enum ToString writes the member name, which ReadClass turns back with
                // Enum.Parse.
                writer.WriteAttributeString(AttributeStrength, relationshipClass.Strength.ToString());
                writer.WriteAttributeString(AttributeStrengthDirection, relationshipClass.StrengthDirection.ToString());
            }

            // Each base class becomes a reference of schema full name and class name, which
            // ReadClass resolves through ResolveClass.
            foreach (ICCLan baseClass in ccLan.BaseClasses)
            {
                writer.WriteStartElement(ElementBaseClass);
                WriteClassReference(writer, baseClass, AttributeSchema, AttributeName);
                writer.WriteEndElement();
            }

            // Only the class's own custom attributes: the inherited ones are written with the
            // base classes.
            List<ICCLInstance> inherited = new List<ICCLInstance>();
            // The removal relies on List.Contains, which uses Equals. For example, if a base class
            // has attribute A and this class reports A and B, only B is written.
            foreach (ICCLan baseClass in ccLan.BaseClasses)
            {
                inherited.AddRange(baseClass.GetCustomAttributes());
            }
            List<ICCLInstance> own = new List<ICCLInstance>(ccLan.GetCustomAttributes());
            own.RemoveAll(delegate(ICCLInstance attribute) { return inherited.Contains(attribute); });
            WriteCustomAttributes(writer, own, parameters);

            // Each item is cast to IECProperty, so an enumerator yielding anything else would
            // throw InvalidCastException here.
            IEnumerator properties = ccLan.GetEnumerator(false);
            while (properties.MoveNext())
            {
                WriteProperty(writer, (IECProperty)properties.Current, parameters);
            }

            if (relationshipClass != null)
            {
                // Both constraints are written after the properties. ReadClass looks them up by
                // element name, so their order is free.
                WriteConstraint(writer, ElementSource, relationshipClass.Source);
                WriteConstraint(writer, ElementTarget, relationshipClass.Target);
            }
            writer.WriteEndElement();
        }

        private static void WriteProperty(XmlWriter writer, IECProperty property, IExtendedParameters parameters)
        {
            writer.WriteStartElement(ElementProperty);
            writer.WriteAttributeString(AttributeName, property.Name);

            IECType type = property.Type;
            // The concrete ECArrayType is kept before type is replaced by the element type,
            // because only it supplies MinOccurs and MaxOccurs. Another IECArrayType gets isArray
            // without limits, and reading then falls back to 0 and int.MaxValue.
            ECArrayType arrayType = type as ECArrayType;
            if (type is IECArrayType)
            {
                writer.WriteAttributeString(AttributeIsArray, XmlConvert.ToString(true));
                type = ((IECArrayType)type).ElementType;
            }
            // A struct element type is written with the typeSchema attribute, and ReadProperty
            // uses the presence of that attribute to tell a class from a primitive.
            ICCLan structClass = type as ICCLan;
            if (structClass != null)
            {
                WriteClassReference(writer, structClass, AttributeTypeSchema, AttributeType);
            }
            else
            {
                // A primitive type is written by name only and found again with
                // CCLObj.FindPrimitiveType.
                writer.WriteAttributeString(AttributeType, type.Name);
            }
            if (arrayType != null)
            {
                writer.WriteAttributeString(AttributeMinOccurs, XmlConvert.ToString(arrayType.MinOccurs));
                writer.WriteAttributeString(AttributeMaxOccurs, XmlConvert.ToString(arrayType.MaxOccurs));
            }

            if (property.IsReadOnly)
            {
                writer.WriteAttributeString(AttributeIsReadOnly, XmlConvert.ToString(true));
            }
            WriteLabels(writer, property.IsDisplayLabelDefined ? property.DisplayLabel : null, null);
            // Only local attributes are written, so those inherited from same-named properties of
            // base classes are not written again under this class.
            WriteCustomAttributes(writer, property.GetLocalCustomAttributes(), parameters);
            writer.WriteEndElement();
        }

        private static void WriteConstraint(XmlWriter writer, string elementName, ICCLRelationshipConstraint constraint)
        {
            writer.WriteStartElement(elementName);
            // An unbounded upper limit is written as the number int.MaxValue, 2147483647, not as
            // "N".
            writer.WriteAttributeString(AttributeIsPolymorphic, XmlConvert.ToString(constraint.IsPolymorphic));
            writer.WriteAttributeString(AttributeLowerLimit, XmlConvert.ToString(constraint.Cardinality.LowerLimit));
            writer.WriteAttributeString(AttributeUpperLimit, XmlConvert.ToString(constraint.Cardinality.UpperLimit));
            // The roleLabel attribute is left out when null, and reading then sets RoleLabel to
            // null.
            if (constraint.RoleLabel != null)
            {
                writer.WriteAttributeString(AttributeRoleLabel, constraint.RoleLabel);
            }
            foreach (ICCLRelationshipConstraintClass constraintClass in constraint.GetClasses())
            {
                writer.WriteStartElement(ElementConstraintClass);
                WriteClassReference(writer, constraintClass.Class, AttributeSchema, AttributeName);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static void WriteClassReference(XmlWriter writer, ICCLan ccLan, string schemaAttribute, string nameAttribute)
        {
            // A reference needs the full name of the owning schema, so a class without a schema
            // stops the write with ClassHasNoSchema.
            if (ccLan.Schema == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.ClassHasNoSchema(ccLan.Name));
            }
            writer.WriteAttributeString(schemaAttribute, ccLan.Schema.FullName);
            writer.WriteAttributeString(nameAttribute, ccLan.Name);
        }

        /// <summary>
        /// Writes the display label and the description when they are given.
        /// </summary>
        internal static void WriteLabels(XmlWriter writer, string displayLabel, string description)
        {
            if (displayLabel != null)
            {
                writer.WriteAttributeString(AttributeDisplayLabel, displayLabel);
            }
            if (description != null)
            {
                writer.WriteAttributeString(AttributeDescription, description);
            }
        }

        private static void WriteCustomAttributes(XmlWriter writer, IEnumerable<ICCLInstance> attributes, IExtendedParameters parameters)
        {
            // Copying the sequence lets an empty one write no element at all. ReadCustomAttributes
            // treats a missing element as no attributes.
            List<ICCLInstance> list = new List<ICCLInstance>(attributes);
            if (list.Count == 0)
            {
                return;
            }
            writer.WriteStartElement(ElementCustomAttributes);
            foreach (ICCLInstance attribute in list)
            {
                DynamicXmlSerializer.Serialize(writer, parameters, attribute);
            }
            writer.WriteEndElement();
        }

        #endregion

        #region Reading

        /// <summary>
        /// Reads the custom attributes and classes of the schema element into the schema, which
        /// has its name and version already. Classes of the schema are found in it, classes of
        /// other schemas through the schema context of the parameters; while reading, that context
        /// also finds the schema itself, for custom attributes of classes it defines.
        /// </summary>
        internal static void ReadContent(XElement element, CCFWork schema, IExtendedParameters parameters)
        {
            object outerContext;
            // The caller's context is saved so that the finally block can put it back.
            bool hadContext = NamedValueAccessor<SchemaContextAccessor, object>.TryGetFrom(parameters, out outerContext);
            // The new context first searches a one-element array holding this schema, then falls
            // back to CCLObj.LocateSchema with the caller's context. Custom attributes whose
            // classes this schema defines can therefore be read while the schema is not yet known
            // elsewhere.
            SchemaLocaterContext context = SchemaListLocater.CreateContext(new ICCFWork[] { schema }, outerContext);
            NamedValueAccessor<SchemaContextAccessor, object>.SetIn(parameters, context);
            try
            {
                // Each element is paired with its new class so that the second pass can read the
                // body.
                List<KeyValuePair<XElement, CCLan>> classes = new List<KeyValuePair<XElement, CCLan>>();
                foreach (XElement classElement in element.Elements())
                {
                    CCLan ccLan;
                    // The XName is compared with a plain string through implicit conversion, so
                    // only names without a namespace match. Other children, such as
                    // CustomAttributes, fall to the continue.
                    if (classElement.Name == ElementClass)
                    {
                        ccLan = new CCLan(GetRequired(classElement, AttributeName), GetBool(classElement, AttributeIsStruct, false));
                    }
                    else if (classElement.Name == ElementRelationshipClass)
                    {
                        ccLan = new CCLRelationshipClass(GetRequired(classElement, AttributeName));
                    }
                    else
                    {
                        continue;
                    }
                    // Casting a missing XAttribute to string yields null, so absent labels become
                    // null.
                    ccLan.DisplayLabel = (string)classElement.Attribute(AttributeDisplayLabel);
                    ccLan.Description = (string)classElement.Attribute(AttributeDescription);
                    // Classes are added with names only, so that ResolveClass finds any class of
                    // this schema while bodies are read, whatever the element order.
                    schema.AddClass(ccLan);
                    classes.Add(new KeyValuePair<XElement, CCLan>(classElement, ccLan));
                }

                // In the second pass, a base class or struct type defined later in the element
                // already exists in the schema.
                foreach (KeyValuePair<XElement, CCLan> entry in classes)
                {
                    ReadClass(entry.Key, entry.Value, schema, context, parameters);
                }

                // Schema attributes are read last, when every class of the schema already has its
                // properties and base classes.
                foreach (ICCLInstance attribute in ReadCustomAttributes(element, parameters))
                {
                    schema.SetCustomAttribute(attribute);
                }
            }
            finally
            {
                // Restoring in finally keeps the caller's parameters unchanged even when reading
                // throws. When no context was there before, it is removed rather than left set.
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

        private static void ReadClass(XElement element, CCLan ccLan, ICCFWork schema, object context, IExtendedParameters parameters)
        {
            foreach (XElement baseElement in element.Elements(ElementBaseClass))
            {
                // Base-class references resolve against this schema or through the context, and a
                // missing schema or class throws.
                ccLan.AddBaseClass(ResolveClass(baseElement, AttributeSchema, AttributeName, schema, context));
            }

            foreach (ICCLInstance attribute in ReadCustomAttributes(element, parameters))
            {
                ccLan.SetCustomAttribute(attribute);
            }

            foreach (XElement propertyElement in element.Elements(ElementProperty))
            {
                ccLan.Add(ReadProperty(propertyElement, schema, context, parameters));
            }

            CCLRelationshipClass relationshipClass = ccLan as CCLRelationshipClass;
            if (relationshipClass != null)
            {
                // A missing attribute throws XmlFormatError. An unknown name makes Enum.Parse,
                // which is case-sensitive, throw ArgumentException.
                relationshipClass.Strength = (StrengthType)Enum.Parse(typeof(StrengthType), GetRequired(element, AttributeStrength));
                relationshipClass.StrengthDirection = (RelatedInstanceDirection)Enum.Parse(typeof(RelatedInstanceDirection), GetRequired(element, AttributeStrengthDirection));
                // Element returns null when the child is missing, and ReadConstraint then leaves
                // the constraint as constructed.
                ReadConstraint(element.Element(ElementSource), relationshipClass.Source, schema, context);
                ReadConstraint(element.Element(ElementTarget), relationshipClass.Target, schema, context);
            }
        }

        private static ECProperty ReadProperty(XElement element, ICCFWork schema, object context, IExtendedParameters parameters)
        {
            IECType type;
            // The presence of typeSchema, not its value, selects a class reference over a
            // primitive name.
            if (element.Attribute(AttributeTypeSchema) != null)
            {
                type = ResolveClass(element, AttributeTypeSchema, AttributeType, schema, context);
            }
            else
            {
                string typeName = GetRequired(element, AttributeType);
                type = CCLObj.FindPrimitiveType(typeName);
                if (type == null)
                {
                    // An unknown primitive name stops reading with XmlFormatError rather than
                    // leaving the property without a type.
                    throw ThrowingPolicy.Apply(new XmlFormatError("Unknown primitive type '" + typeName + "'", element.CreateReader()));
                }
            }

            // The array wraps the resolved element type. Missing limits give 0 and int.MaxValue.
            if (GetBool(element, AttributeIsArray, false))
            {
                ECArrayType arrayType = new ECArrayType(type);
                arrayType.MinOccurs = GetInt(element, AttributeMinOccurs, 0);
                arrayType.MaxOccurs = GetInt(element, AttributeMaxOccurs, int.MaxValue);
                type = arrayType;
            }

            // A property element without a name throws XmlFormatError.
            ECProperty property = new ECProperty(GetRequired(element, AttributeName), type);
            property.IsReadOnly = GetBool(element, AttributeIsReadOnly, false);
            property.DisplayLabel = (string)element.Attribute(AttributeDisplayLabel);
            foreach (ICCLInstance attribute in ReadCustomAttributes(element, parameters))
            {
                property.SetCustomAttribute(attribute);
            }
            return property;
        }

        private static void ReadConstraint(XElement element, CCLRelationshipConstraint constraint, ICCFWork schema, object context)
        {
            if (element == null)
            {
                return;
            }
            // isPolymorphic defaults to true when missing, although WriteConstraint always writes
            // it.
            constraint.IsPolymorphic = GetBool(element, AttributeIsPolymorphic, true);
            // Missing limits give (0, int.MaxValue), the limits of ZeroMany. Limits such as lower
            // 2 with upper 1, or an upper limit of 0, make the RelationshipCardinality constructor
            // throw ArgumentOutOfRangeException.
            constraint.Cardinality = new RelationshipCardinality(GetInt(element, AttributeLowerLimit, 0), GetInt(element, AttributeUpperLimit, int.MaxValue));
            constraint.RoleLabel = (string)element.Attribute(AttributeRoleLabel);
            foreach (XElement classElement in element.Elements(ElementConstraintClass))
            {
                constraint.AddClass(ResolveClass(classElement, AttributeSchema, AttributeName, schema, context));
            }
        }

        private static ICCLan ResolveClass(XElement element, string schemaAttribute, string nameAttribute, ICCFWork schema, object context)
        {
            string schemaFullName = GetRequired(element, schemaAttribute);
            string className = GetRequired(element, nameAttribute);
            // A reference to the schema being read is answered directly. Other schemas are located
            // with an exact version match and this schema as the parent.
            ICCFWork owner = schemaFullName == schema.FullName
                ? schema
                : CCLObj.LocateSchema(schemaFullName, SchemaMatchType.Exact, schema, context);
            if (owner == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.SchemaNotFound(schemaFullName));
            }
            // The class is looked up by name in the owning schema. A miss throws ClassNotFound
            // naming "schema full name:class name".
            ICCLan ccLan = owner.GetClass(className);
            if (ccLan == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.ClassNotFound(schemaFullName + ":" + className));
            }
            return ccLan;
        }

        private static List<ICCLInstance> ReadCustomAttributes(XElement element, IExtendedParameters parameters)
        {
            List<ICCLInstance> attributes = new List<ICCLInstance>();
            XElement attributesElement = element.Element(ElementCustomAttributes);
            if (attributesElement != null)
            {
                foreach (XElement attributeElement in attributesElement.Elements())
                {
                    // Each attribute element gets its own reader, disposed after
                    // DynamicXmlSerializer has built the instance. The cast throws if the result
                    // is not an ICCLInstance.
                    using (XmlReader reader = attributeElement.CreateReader())
                    {
                        attributes.Add((ICCLInstance)DynamicXmlSerializer.Deserialize(reader, parameters));
                    }
                }
            }
            return attributes;
        }

        /// <summary>
        /// Returns the value of the attribute, which must be there.
        /// </summary>
        internal static string GetRequired(XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute == null)
            {
                // The message names the element and the missing attribute, and the reader over the
                // element goes with the error.
                throw ThrowingPolicy.Apply(new XmlFormatError(element.Name + " does not contain " + attributeName + " attribute", element.CreateReader()));
            }
            return attribute.Value;
        }

        /// <summary>
        /// Returns the value of the boolean attribute, or the default when it is not there.
        /// </summary>
        internal static bool GetBool(XElement element, string attributeName, bool defaultValue)
        {
            XAttribute attribute = element.Attribute(attributeName);
            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0". Any other value throws
            // FormatException instead of falling back to the default.
            return attribute == null ? defaultValue : XmlConvert.ToBoolean(attribute.Value);
        }

        /// <summary>
        /// Returns the value of the integer attribute, or the default when it is not there.
        /// </summary>
        internal static int GetInt(XElement element, string attributeName, int defaultValue)
        {
            XAttribute attribute = element.Attribute(attributeName);
            // Only a missing attribute gets the default. A non-numeric or out-of-range value makes
            // XmlConvert.ToInt32 throw.
            return attribute == null ? defaultValue : XmlConvert.ToInt32(attribute.Value);
        }

        #endregion
    }
}
