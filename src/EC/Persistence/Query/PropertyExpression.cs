namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Globalization;
    using System.Xml;

    using RENRALIO.CCLObj.Instance;
    using RENRALIO.CCLObj.Schema;
    using RENRALIO.Collections;
    using RENRALIO.Serialization;

    /// <summary>
    /// Compares a property of the searched instances with a value or with another property of
    /// the same instances, for example "Size GT 100" or "Modified GT Created".
    /// </summary>
    public class PropertyExpression : Expression
    {
        private static string XmlElementRightSideProperty = "RightSidePropertyReference";

        private static string XmlElementRightSideValue = "RightSideValue";

        private IECProperty m_rightSideProperty;

        private object m_rightSideValue;

        /// <summary>
        /// For deserialization only.
        /// </summary>
        private PropertyExpression()
        {
        }

        /// <summary>
        /// Compares a property with another property of the same instance.
        /// </summary>
        /// <param name="relationalOperator">The comparison.</param>
        /// <param name="leftSideProperty">The property compared.</param>
        /// <param name="rightSideProperty">The property it is compared with.</param>
        public PropertyExpression(RelationalOperator relationalOperator, IECProperty leftSideProperty, IECProperty rightSideProperty)
            : base(relationalOperator, leftSideProperty)
        {
            m_rightSideProperty = rightSideProperty;
        }

        /// <summary>
        /// Compares a property with the value held by a property value.
        /// </summary>
        /// <param name="relationalOperator">The comparison.</param>
        /// <param name="leftSideProperty">The property compared.</param>
        /// <param name="rightSideValue">The property value whose value it is compared with.</param>
        public PropertyExpression(RelationalOperator relationalOperator, IECProperty leftSideProperty, IECPropertyValue rightSideValue)
            : base(relationalOperator, leftSideProperty)
        {
            m_rightSideValue = rightSideValue.IsNull ? null : rightSideValue.NativeValue;
        }

        /// <summary>
        /// Compares a property with a value: a string, a number or another value of the property's type.
        /// </summary>
        /// <param name="relationalOperator">The comparison.</param>
        /// <param name="leftSideProperty">The property compared.</param>
        /// <param name="rightSideValue">The value it is compared with; null for the unary operators.</param>
        public PropertyExpression(RelationalOperator relationalOperator, IECProperty leftSideProperty, object rightSideValue)
            : base(relationalOperator, leftSideProperty)
        {
            m_rightSideValue = rightSideValue;
        }

        /// <summary>
        /// The property compared with, or null if the expression compares with a value.
        /// </summary>
        public IECProperty RightSideProperty
        {
            get { return m_rightSideProperty; }
        }

        /// <summary>
        /// The value compared with, or null if the expression compares with a property or has no right side.
        /// </summary>
        public object RightSideValue
        {
            get { return m_rightSideValue; }
        }

        /// <summary>
        /// Returns the expression as text, for example "[Size] GT 100 ".
        /// </summary>
        public override string ToString()
        {
            string rightSide;
            if (m_rightSideProperty != null)
            {
                rightSide = "[" + m_rightSideProperty.Name + "]";
            }
            else if (m_rightSideValue is string)
            {
                rightSide = "'" + m_rightSideValue + "'";
            }
            else
            {
                rightSide = Convert.ToString(m_rightSideValue, CultureInfo.InvariantCulture);
            }

            return string.Format(CultureInfo.InvariantCulture, "[{0}] {1} {2} ", LeftSideProperty.Name, Operator, rightSide);
        }

        /// <summary>
        /// Writes the right side property reference or the right side value.
        /// </summary>
        protected override void WriteRightSide(XmlWriter writer, IExtendedParameters parameters)
        {
            if (m_rightSideProperty != null)
            {
                WritePropertyReference(writer, XmlElementRightSideProperty, m_rightSideProperty);
            }
            else if (m_rightSideValue != null)
            {
                writer.WriteStartElement(XmlElementRightSideValue, ECQuery.XmlNamespace_1_0);
                DynamicXmlSerializer.Serialize(writer, parameters, m_rightSideValue);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads the right side property reference or the right side value, if either was written.
        /// </summary>
        protected override void ReadRightSide(XmlReader reader, IExtendedParameters parameters, QueryDeserializationSchemaContext schemaContext)
        {
            if (XmlHelper.IsElement(reader, XmlElementRightSideProperty))
            {
                m_rightSideProperty = ReadPropertyReference(reader, XmlElementRightSideProperty, schemaContext);
            }
            else if (XmlHelper.IsElement(reader, XmlElementRightSideValue))
            {
                XmlHelper.ReadStartElement(reader);
                m_rightSideValue = DynamicXmlSerializer.Deserialize(reader, parameters);
                XmlHelper.ReadEndElement(reader, XmlElementRightSideValue);
            }
        }
    }
}
