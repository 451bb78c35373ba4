namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Globalization;
    using System.Xml;

    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.GeometryNET.Common;
    using RENRALIO.Serialization;

    /// <summary>
    /// Relates a geometry reached through a property accessor, which may lead through related
    /// instances ("[RelationshipClass]:[0/1]:[RelatedClass].Property"), to a geometry through a
    /// spatial predicate.
    /// </summary>
    public class SpatialPropertyAccessorExpression : WhereCriterion
    {
        /// <summary>
        /// The element name is the generic "Expression"; the type attribute written with it is what
        /// identifies the class.
        /// </summary>
        private static string XmlElementName = "Expression";

        private static string XmlAttributeOperator = "operator";

        private static string XmlAttributePropertyAccessor = "propertyAccessor";

        private static string XmlElementGeometry = "Geometry";

        private SpatialOperator m_operator;

        private string m_propertyAccessor;

        private IGeometry m_geometry;

        /// <summary>
        /// For deserialization only.
        /// </summary>
        private SpatialPropertyAccessorExpression()
        {
        }

        /// <summary>
        /// Relates the geometry a property accessor reaches to a geometry.
        /// </summary>
        /// <param name="spatialOperator">The spatial predicate.</param>
        /// <param name="propertyAccessor">The accessor of the geometry property, relative to the searched instances.</param>
        /// <param name="geometry">The geometry it is related to.</param>
        public SpatialPropertyAccessorExpression(SpatialOperator spatialOperator, string propertyAccessor, IGeometry geometry)
        {
            if (propertyAccessor == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("propertyAccessor"));
            }

            if (geometry == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("geometry"));
            }

            m_operator = spatialOperator;
            m_propertyAccessor = propertyAccessor;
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
        /// The accessor of the geometry property, relative to the searched instances.
        /// </summary>
        public string PropertyAccessor
        {
            get { return m_propertyAccessor; }
        }

        /// <summary>
        /// The geometry the property is related to.
        /// </summary>
        public IGeometry Geometry
        {
            get { return m_geometry; }
        }

        /// <summary>
        /// Returns the expression as text, for example "[Rel:0:Cls.Extent] Within geometry ".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}] {1} {2} ", m_propertyAccessor, m_operator, m_geometry);
        }

        /// <summary>
        /// Invokes the IWhereCriterionEvaluator for this expression.
        /// </summary>
        public override TResult AcceptEvaluator<TResult>(IWhereCriterionEvaluator<TResult> evaluator)
        {
            ArgumentChecker.ThrowIfNull(evaluator, "evaluator");

            return evaluator.EvaluateSpatialPropertyAccessorExpression(this);
        }

        /// <summary>
        /// Informs a visitor of this expression.
        /// </summary>
        public override void AcceptVisitor(IWhereCriterionVisitor visitor)
        {
            ArgumentChecker.ThrowIfNull(visitor);

            visitor.VisitSpatialPropertyAccessorExpression(this);
        }

        /// <summary>
        /// Writes the operator, the accessor, the base criterion and the geometry.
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
            writer.WriteAttributeString(XmlAttributePropertyAccessor, m_propertyAccessor);

            base.WriteXml(writer, parameters);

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
            m_propertyAccessor = reader.GetAttribute(XmlAttributePropertyAccessor);
            if (operatorString == null || m_propertyAccessor == null)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError(XmlElementName + " must contain the " + XmlAttributeOperator + " and " + XmlAttributePropertyAccessor + " attributes", reader));
            }

            m_operator = (SpatialOperator)Enum.Parse(typeof(SpatialOperator), operatorString);

            XmlHelper.ReadStartElement(reader);
            base.ReadXml(reader, parameters);

            XmlHelper.MoveToExpectedElement(reader, XmlElementGeometry);
            XmlHelper.ReadStartElement(reader);
            m_geometry = (IGeometry)DynamicXmlSerializer.Deserialize(reader, parameters);
            XmlHelper.ReadEndElement(reader, XmlElementGeometry);

            XmlHelper.ReadEndElement(reader, XmlElementName);
        }
    }
}
