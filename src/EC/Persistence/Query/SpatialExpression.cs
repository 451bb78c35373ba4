namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Globalization;
    using System.Xml;

    using RENRALIO.CCLObj.Schema;
    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.GeometryNET.Common;
    using RENRALIO.Serialization;

    /// <summary>
    /// Relates a geometry property of the searched instances to a geometry through a spatial
    /// predicate, for example "Extent Intersects area".
    /// </summary>
    public class SpatialExpression : WhereCriterion
    {
        /// <summary>
        /// The element name is the generic "Expression"; the type attribute written with it is what
        /// identifies the class.
        /// </summary>
        private static string XmlElementName = "Expression";

        private static string XmlAttributeOperator = "operator";

        private static string XmlElementPropertyReference = "ECPropertyReference";

        private static string XmlElementGeometry = "Geometry";

        private SpatialOperator m_operator;

        private IECProperty m_property;

        private IGeometry m_geometry;

        /// <summary>
        /// For deserialization only.
        /// </summary>
        private SpatialExpression()
        {
        }

        /// <summary>
        /// Relates a geometry property to a geometry.
        /// </summary>
        /// <param name="spatialOperator">The spatial predicate.</param>
        /// <param name="property">The geometry property of the searched instances.</param>
        /// <param name="geometry">The geometry it is related to.</param>
        public SpatialExpression(SpatialOperator spatialOperator, IECProperty property, IGeometry geometry)
        {
            if (property == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("property"));
            }

            if (geometry == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("geometry"));
            }

            m_operator = spatialOperator;
            m_property = property;
            m_geometry = geometry;
        }

        /// <summary>
        /// The spatial predicate.
        /// </summary>
        public SpatialOperator Operator
        {
            get { return m_operator; }
        }

        /// <summary>
        /// The geometry property of the searched instances.
        /// </summary>
        public IECProperty Property
        {
            get { return m_property; }
        }

        /// <summary>
        /// The geometry the property is related to.
        /// </summary>
        public IGeometry Geometry
        {
            get { return m_geometry; }
        }

        /// <summary>
        /// Returns the expression as text, for example "[Extent] Intersects geometry ".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}] {1} {2} ", m_property.Name, m_operator, m_geometry);
        }

        /// <summary>
        /// Invokes the IWhereCriterionEvaluator for this expression.
        /// </summary>
        public override TResult AcceptEvaluator<TResult>(IWhereCriterionEvaluator<TResult> evaluator)
        {
            ArgumentChecker.ThrowIfNull(evaluator, "evaluator");

            return evaluator.EvaluateSpatialExpression(this);
        }

        /// <summary>
        /// Informs a visitor of this expression.
        /// </summary>
        public override void AcceptVisitor(IWhereCriterionVisitor visitor)
        {
            ArgumentChecker.ThrowIfNull(visitor);

            visitor.VisitSpatialExpression(this);
        }

        /// <summary>
        /// Writes the operator, the base criterion, the property reference and the geometry.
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

            Expression.WritePropertyReference(writer, XmlElementPropertyReference, m_property);

            writer.WriteStartElement(XmlElementGeometry, ECQuery.XmlNamespace_1_0);
            DynamicXmlSerializer.Serialize(writer, parameters, m_geometry);
            writer.WriteEndElement();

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

            m_operator = (SpatialOperator)Enum.Parse(typeof(SpatialOperator), operatorString);

            XmlHelper.ReadStartElement(reader);
            base.ReadXml(reader, parameters);

            m_property = Expression.ReadPropertyReference(reader, XmlElementPropertyReference, QueryDeserializationSchemaContext.ResolveSchemaContext(parameters));

            XmlHelper.MoveToExpectedElement(reader, XmlElementGeometry);
            XmlHelper.ReadStartElement(reader);
            m_geometry = (IGeometry)DynamicXmlSerializer.Deserialize(reader, parameters);
            XmlHelper.ReadEndElement(reader, XmlElementGeometry);

            XmlHelper.ReadEndElement(reader, XmlElementName);
        }
    }
}
