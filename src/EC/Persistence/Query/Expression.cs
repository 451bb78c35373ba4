namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Xml;

    using RENRALIO.CCLObj;
    using RENRALIO.CCLObj.Schema;
    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.Serialization;

    /// <summary>
    /// A condition that compares a property of the searched instances, through a relational
    /// operator, with a right side the subclasses define.
    /// </summary>
    public abstract class Expression : WhereCriterion
    {
        #region Fields

        /// <summary>
        /// The element name is the generic "Expression"; the type attribute written with it is what
        /// identifies the class.
        /// </summary>
        private static string XmlElementName = "Expression";

        private static string XmlAttributeOperator = "operator";

        private static string XmlElementPropertyReference = "ECPropertyReference";

        private static string XmlAttributeCCLName = "ecSchema";

        private static string XmlAttributeClassName = "ccLan";

        private static string XmlAttributePropertyName = "ecProperty";

        private RelationalOperator m_operator;

        private IECProperty m_leftSideProperty;

        #endregion

        /// <summary>
        /// For deserialization only; ReadXml fills in the operator and the property.
        /// </summary>
        protected Expression()
        {
        }

        /// <summary>
        /// Starts an expression on a property.
        /// </summary>
        /// <param name="relationalOperator">The operator that compares the property with the right side.</param>
        /// <param name="leftSideProperty">The property of the searched instances.</param>
        protected Expression(RelationalOperator relationalOperator, IECProperty leftSideProperty)
        {
            if (leftSideProperty == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("leftSideProperty"));
            }

            m_operator = relationalOperator;
            m_leftSideProperty = leftSideProperty;
        }

        /// <summary>
        /// The operator that compares the property with the right side.
        /// </summary>
        public RelationalOperator Operator
        {
            get { return m_operator; }
        }

        /// <summary>
        /// The property of the searched instances.
        /// </summary>
        public IECProperty LeftSideProperty
        {
            get { return m_leftSideProperty; }
        }

        /// <summary>
        /// Invokes the IWhereCriterionEvaluator for this expression.
        /// </summary>
        public override TResult AcceptEvaluator<TResult>(IWhereCriterionEvaluator<TResult> evaluator)
        {
            ArgumentChecker.ThrowIfNull(evaluator, "evaluator");

            return evaluator.EvaluateExpression(this);
        }

        /// <summary>
        /// Informs a visitor of this expression.
        /// </summary>
        public override void AcceptVisitor(IWhereCriterionVisitor visitor)
        {
            ArgumentChecker.ThrowIfNull(visitor);

            visitor.VisitExpression(this);
        }

        #region XML

        /// <summary>
        /// Writes the expression: the operator, the base criterion, the property reference and the
        /// right side.
        /// </summary>
        public override void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            if (writer == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("writer"));
            }

            writer.WriteStartElement(XmlElementName, ECQuery.XmlNamespace_1_0);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);
            writer.WriteAttributeString(XmlAttributeOperator, m_operator.ToString());

            base.WriteXml(writer, parameters);

            WritePropertyReference(writer, XmlElementPropertyReference, m_leftSideProperty);
            WriteRightSide(writer, parameters);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the expression written by <see cref="WriteXml"/> and consumes its element.
        /// </summary>
        public override void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            if (reader == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("reader"));
            }

            XmlHelper.MoveToExpectedElement(reader, XmlElementName);

            string operatorString = reader.GetAttribute(XmlAttributeOperator);
            if (operatorString == null)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError(XmlElementName + " does not contain " + XmlAttributeOperator + " attribute", reader));
            }

            m_operator = (RelationalOperator)Enum.Parse(typeof(RelationalOperator), operatorString);

            XmlHelper.ReadStartElement(reader);
            base.ReadXml(reader, parameters);

            QueryDeserializationSchemaContext schemaContext = QueryDeserializationSchemaContext.ResolveSchemaContext(parameters);
            m_leftSideProperty = ReadPropertyReference(reader, XmlElementPropertyReference, schemaContext);
            ReadRightSide(reader, parameters, schemaContext);

            XmlHelper.ReadEndElement(reader, XmlElementName);
        }

        /// <summary>
        /// Writes the right side of the expression after the property reference.
        /// </summary>
        protected abstract void WriteRightSide(XmlWriter writer, IExtendedParameters parameters);

        /// <summary>
        /// Reads the right side written by <see cref="WriteRightSide"/>, leaving the reader at the
        /// end of the expression element.
        /// </summary>
        protected abstract void ReadRightSide(XmlReader reader, IExtendedParameters parameters, QueryDeserializationSchemaContext schemaContext);

        /// <summary>
        /// Writes an element that names a property by its schema, class and name.
        /// </summary>
        internal static void WritePropertyReference(XmlWriter writer, string elementName, IECProperty property)
        {
            writer.WriteStartElement(elementName, ECQuery.XmlNamespace_1_0);
            writer.WriteAttributeString(XmlAttributeCCLName, property.ClassDefinition.Schema.FullName);
            writer.WriteAttributeString(XmlAttributeClassName, property.ClassDefinition.Name);
            writer.WriteAttributeString(XmlAttributePropertyName, property.Name);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads an element written by <see cref="WritePropertyReference"/> and returns the property
        /// it names, located in the schema context.
        /// </summary>
        internal static IECProperty ReadPropertyReference(XmlReader reader, string elementName, QueryDeserializationSchemaContext schemaContext)
        {
            XmlHelper.MoveToExpectedElement(reader, elementName);

            string cclName = reader.GetAttribute(XmlAttributeCCLName);
            string ccLanName = reader.GetAttribute(XmlAttributeClassName);
            string propertyName = reader.GetAttribute(XmlAttributePropertyName);
            if (cclName == null || ccLanName == null || propertyName == null)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError(elementName + " must contain the " + XmlAttributeCCLName + ", " + XmlAttributeClassName + " and " + XmlAttributePropertyName + " attributes", reader));
            }

            ICCLan ccLan = QueryDeserializationSchemaContext.LocateClass(cclName, ccLanName, schemaContext);
            IECProperty property = ccLan[propertyName];
            if (property == null)
            {
                throw ThrowingPolicy.Apply(new CCLObjException.PropertyNotFound(propertyName));
            }

            reader.Skip();
            reader.MoveToContent();
            return property;
        }

        #endregion
    }
}
