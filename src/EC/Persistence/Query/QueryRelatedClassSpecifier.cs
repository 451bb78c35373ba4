namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Xml;

    using RENRALIO.CCLObj;
    using RENRALIO.CCLObj.Instance;
    using RENRALIO.CCLObj.Schema;
    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.Serialization;

    /// <summary>
    /// Names the relationship a query follows from the classes it searches to a related class:
    /// the relationship class, the direction and the related class, and whether subclasses of the
    /// relationship class and of the related class take part.
    /// </summary>
    public class QueryRelatedClassSpecifier : RelatedClassSpecifier, IXmlSerializableWithContext
    {
        #region Fields

        private static string XmlElementName = "QueryRelatedClassSpecifier";

        private static string XmlAttributeRelationshipSchema = "relationshipSchema";

        private static string XmlAttributeRelationshipClass = "relationshipClass";

        private static string XmlAttributeDirection = "direction";

        private static string XmlAttributeRelatedSchema = "relatedSchema";

        private static string XmlAttributeRelatedClass = "relatedClass";

        private static string XmlAttributeIsRelationshipPolymorphic = "isRelationshipPolymorphic";

        private static string XmlAttributeIsRelatedPolymorphic = "isRelatedPolymorphic";

        private bool m_isRelationshipPolyMorphic;

        private bool m_isRelatedPolyMorphic;

        #endregion

        #region Constructors

        /// <summary>
        /// For deserialization only; ReadXml fills in the classes and the direction.
        /// </summary>
        private QueryRelatedClassSpecifier()
            : base()
        {
        }

        /// <summary>
        /// Specifies a relationship whose relationship and related classes are matched exactly.
        /// </summary>
        /// <param name="relationshipClass">The relationship class to follow.</param>
        /// <param name="relatedDirection">The direction in which it is followed.</param>
        /// <param name="relatedClass">The class of the related instances.</param>
        public QueryRelatedClassSpecifier(ICCLRelationshipClass relationshipClass, RelatedInstanceDirection relatedDirection, ICCLan relatedClass)
            : base(relationshipClass, relatedDirection, relatedClass)
        {
        }

        /// <summary>
        /// Specifies a relationship by the names of its relationship and related classes, each a
        /// class name of the default schema or a full "CCLName::ClassName".
        /// </summary>
        /// <param name="defaultSchema">The schema of the names that name no schema.</param>
        /// <param name="schemaContext">The context in which the schemas of full names are located.</param>
        /// <param name="relationshipClassName">The name of the relationship class.</param>
        /// <param name="relatedDirection">The direction in which the relationship is followed.</param>
        /// <param name="relatedClassName">The name of the related class.</param>
        public QueryRelatedClassSpecifier(ICCFWork defaultSchema, object schemaContext, string relationshipClassName, RelatedInstanceDirection relatedDirection, string relatedClassName)
            : base(ResolveRelationshipClass(relationshipClassName, schemaContext, defaultSchema), relatedDirection, CCLObj.ResolveClass(relatedClassName, schemaContext, defaultSchema))
        {
        }

        /// <summary>
        /// Specifies a relationship and whether subclasses of its relationship and related classes
        /// take part.
        /// </summary>
        /// <param name="relationshipClass">The relationship class to follow.</param>
        /// <param name="isRelationshipPolyMorphic">Whether relationships of subclasses of the relationship class are followed too.</param>
        /// <param name="relatedDirection">The direction in which it is followed.</param>
        /// <param name="relatedClass">The class of the related instances.</param>
        /// <param name="isRelatedPolyMorphic">Whether related instances of subclasses of the related class are included.</param>
        public QueryRelatedClassSpecifier(ICCLRelationshipClass relationshipClass, bool isRelationshipPolyMorphic, RelatedInstanceDirection relatedDirection, ICCLan relatedClass, bool isRelatedPolyMorphic)
            : base(relationshipClass, relatedDirection, relatedClass)
        {
            m_isRelationshipPolyMorphic = isRelationshipPolyMorphic;
            m_isRelatedPolyMorphic = isRelatedPolyMorphic;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets whether relationships of subclasses of the relationship class are followed too.
        /// </summary>
        public bool IsRelationshipPolyMorphic
        {
            get { return m_isRelationshipPolyMorphic; }
            set { m_isRelationshipPolyMorphic = value; }
        }

        /// <summary>
        /// Gets or sets whether related instances of subclasses of the related class are included.
        /// </summary>
        public bool IsRelatedPolyMorphic
        {
            get { return m_isRelatedPolyMorphic; }
            set { m_isRelatedPolyMorphic = value; }
        }

        #endregion

        #region XML

        /// <summary>
        /// Reads the specifier from its element, locating the schemas it names in the schema
        /// context of the parameters, and consumes the element.
        /// </summary>
        public void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            if (reader == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("reader"));
            }

            XmlHelper.MoveToExpectedElement(reader, XmlElementName);

            QueryDeserializationSchemaContext schemaContext = QueryDeserializationSchemaContext.ResolveSchemaContext(parameters);

            ICCLan relationshipClass = ReadClass(reader, XmlAttributeRelationshipSchema, XmlAttributeRelationshipClass, schemaContext);
            this.RelationshipClass = relationshipClass as ICCLRelationshipClass;
            if (this.RelationshipClass == null)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError(relationshipClass.Name + " is not a relationship class", reader));
            }

            this.RelatedDirection = (RelatedInstanceDirection)Enum.Parse(typeof(RelatedInstanceDirection), GetRequiredAttribute(reader, XmlAttributeDirection));
            this.RelatedClass = ReadClass(reader, XmlAttributeRelatedSchema, XmlAttributeRelatedClass, schemaContext);
            m_isRelationshipPolyMorphic = XmlConvert.ToBoolean(GetRequiredAttribute(reader, XmlAttributeIsRelationshipPolymorphic));
            m_isRelatedPolyMorphic = XmlConvert.ToBoolean(GetRequiredAttribute(reader, XmlAttributeIsRelatedPolymorphic));

            reader.Skip();
        }

        /// <summary>
        /// Writes the specifier as one element whose attributes name the schemas and classes.
        /// </summary>
        public void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            if (writer == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("writer"));
            }

            writer.WriteStartElement(XmlElementName, ECQuery.XmlNamespace_1_0);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);
            writer.WriteAttributeString(XmlAttributeRelationshipSchema, this.RelationshipClass.Schema.FullName);
            writer.WriteAttributeString(XmlAttributeRelationshipClass, this.RelationshipClass.Name);
            writer.WriteAttributeString(XmlAttributeDirection, this.RelatedDirection.ToString());
            writer.WriteAttributeString(XmlAttributeRelatedSchema, this.RelatedClass.Schema.FullName);
            writer.WriteAttributeString(XmlAttributeRelatedClass, this.RelatedClass.Name);
            writer.WriteAttributeString(XmlAttributeIsRelationshipPolymorphic, XmlConvert.ToString(m_isRelationshipPolyMorphic));
            writer.WriteAttributeString(XmlAttributeIsRelatedPolymorphic, XmlConvert.ToString(m_isRelatedPolyMorphic));
            writer.WriteEndElement();
        }

        #endregion

        #region Helpers

        private static string GetRequiredAttribute(XmlReader reader, string attributeName)
        {
            string value = reader.GetAttribute(attributeName);
            if (value == null)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError(XmlElementName + " does not contain " + attributeName + " attribute", reader));
            }

            return value;
        }

        /// <summary>
        /// Locates the class named by a schema attribute and a class attribute of the current element.
        /// </summary>
        private static ICCLan ReadClass(XmlReader reader, string schemaAttribute, string classAttribute, QueryDeserializationSchemaContext schemaContext)
        {
            return QueryDeserializationSchemaContext.LocateClass(GetRequiredAttribute(reader, schemaAttribute), GetRequiredAttribute(reader, classAttribute), schemaContext);
        }

        private static ICCLRelationshipClass ResolveRelationshipClass(string className, object schemaContext, ICCFWork defaultSchema)
        {
            ICCLRelationshipClass relationshipClass = CCLObj.ResolveClass(className, schemaContext, defaultSchema) as ICCLRelationshipClass;
            if (relationshipClass == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.ClassNotFound(className));
            }

            return relationshipClass;
        }

        #endregion
    }
}
