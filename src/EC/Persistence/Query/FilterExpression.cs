namespace RENRALIO.EC.Persistence.Query
{
    using System.Globalization;
    using System.Xml;

    using RENRALIO.CCLObj.Schema;
    using RENRALIO.Collections;

    /// <summary>
    /// Matches a string property of the searched instances with one term of a string filter:
    /// LIKE or NOTLIKE a pattern, or EQ an exact text. <see cref="QueryHelper.CreateWhereCriteriaForStringFilter(IECProperty, string)"/>
    /// splits a filter with the operators '&amp;', '|' and '-' into these terms.
    /// </summary>
    public class FilterExpression : Expression
    {
        private static string XmlElementFilter = "Filter";

        private string m_filter;

        /// <summary>
        /// For deserialization only.
        /// </summary>
        private FilterExpression()
        {
        }

        /// <summary>
        /// Creates the term of a filter on a property.
        /// </summary>
        /// <param name="relationalOperator">LIKE, NOTLIKE or EQ.</param>
        /// <param name="property">The property filtered.</param>
        /// <param name="filter">The pattern or the exact text.</param>
        public FilterExpression(RelationalOperator relationalOperator, IECProperty property, string filter)
            : base(relationalOperator, property)
        {
            m_filter = filter;
        }

        /// <summary>
        /// The pattern or the exact text the property is matched with.
        /// </summary>
        public string Filter
        {
            get { return m_filter; }
        }

        /// <summary>
        /// Returns the term as text, for example "[Name] LIKE 'abc*' ".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}] {1} '{2}' ", LeftSideProperty.Name, Operator, m_filter);
        }

        /// <summary>
        /// Writes the filter text.
        /// </summary>
        protected override void WriteRightSide(XmlWriter writer, IExtendedParameters parameters)
        {
            writer.WriteElementString(XmlElementFilter, ECQuery.XmlNamespace_1_0, m_filter);
        }

        /// <summary>
        /// Reads the filter text.
        /// </summary>
        protected override void ReadRightSide(XmlReader reader, IExtendedParameters parameters, QueryDeserializationSchemaContext schemaContext)
        {
            XmlHelper.MoveToExpectedElement(reader, XmlElementFilter);
            m_filter = reader.ReadElementContentAsString();
            reader.MoveToContent();
        }
    }
}
