namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using RENRALIO.CCLObj.Schema;
    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.Serialization;

    /// <summary>
    /// A query against the instances of a repository: the classes searched, the properties and
    /// related instances selected, the where clause the instances must meet, the sort order and
    /// the range of results.
    /// </summary>
    /// <remarks>
    /// A query round-trips through XML (<see cref="WriteXml(XmlWriter, IExtendedParameters)"/> and
    /// <see cref="ReadXml(XmlReader, IExtendedParameters)"/>), also when it crosses WCF. Two
    /// queries are equal when their XML is equal, so a query can serve as a dictionary key for
    /// the results of its copies; it must not change while it is a key.
    /// </remarks>
    public class ECQuery : IXmlSerializableWithContext, IXmlSerializable, IExtendable
    {
        #region Fields

        /// <summary>
        /// The XML namespace of every element of a query.
        /// </summary>
        public const string XmlNamespace_1_0 = "urn:RENRALIO.EC.Persistence.Query:1.0";

        private static string XmlElementName = "ECQuery";

        private static string XmlElementSearchClass = "SearchClass";

        private static string XmlAttributeCCLName = "ecSchema";

        private static string XmlAttributeClassName = "ccLan";

        private static string XmlAttributeIsPolymorphic = "isPolymorphic";

        private static string XmlAttributeMaxResults = "maxResults";

        private static string XmlAttributeResultRangeOffset = "resultRangeOffset";

        private static string XmlAttributeIsCaseSensitive = "isCaseSensitive";

        private static string XmlAttributeIsNaturalSorted = "isNaturalSorted";

        private List<SearchClass> m_searchClasses = new List<SearchClass>();

        private SelectCriteria m_selectClause = new SelectCriteria();

        private WhereCriteria m_whereClause = new WhereCriteria();

        private OrderByCriterion m_orderBy = new OrderByCriterion();

        /// <summary>
        /// A negative value means no limit.
        /// </summary>
        private int m_maxResults = -1;

        private int m_resultRangeOffset;

        /// <summary>
        /// Matches the default of the where criteria.
        /// </summary>
        private bool m_isCaseSensitive = true;

        private bool m_isNaturalSortedQuery;

        private OptimizedDictionary<object> m_extendedData;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a query with no search classes, an empty select clause and an empty where clause.
        /// </summary>
        public ECQuery()
        {
        }

        /// <summary>
        /// Creates a query for the instances the monikers of the expression identify, whatever
        /// their class.
        /// </summary>
        /// <param name="monikerExpression">The monikers of the instances.</param>
        public ECQuery(MonikerExpression monikerExpression)
        {
            if (monikerExpression == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("monikerExpression"));
            }

            m_whereClause.Add(monikerExpression);
        }

        /// <summary>
        /// Creates a query for the instances of the given classes, each searched non-polymorphically,
        /// in the order given.
        /// </summary>
        /// <param name="searchClasses">The classes to search.</param>
        public ECQuery(IEnumerable<ICCLan> searchClasses)
        {
            if (searchClasses == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("searchClasses"));
            }

            foreach (ICCLan searchClass in searchClasses)
            {
                AddSearchClass(searchClass);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The classes searched, each with its polymorphism flag.
        /// </summary>
        public List<SearchClass> SearchClasses
        {
            get { return m_searchClasses; }
        }

        /// <summary>
        /// The classes searched.
        /// </summary>
        public IEnumerable<ICCLan> Classes
        {
            get
            {
                foreach (SearchClass searchClass in m_searchClasses)
                {
                    yield return searchClass.Class;
                }
            }
        }

        /// <summary>
        /// Gets or sets the properties and related instances selected.
        /// </summary>
        public SelectCriteria SelectClause
        {
            get { return m_selectClause; }
            set
            {
                if (value == null)
                {
                    throw ThrowingPolicy.Apply(new ArgumentNullException("value"));
                }

                m_selectClause = value;
            }
        }

        /// <summary>
        /// Gets or sets the criteria the instances must meet. A new where clause takes the case
        /// sensitivity of the query.
        /// </summary>
        public WhereCriteria WhereClause
        {
            get { return m_whereClause; }
            set
            {
                if (value == null)
                {
                    throw ThrowingPolicy.Apply(new ArgumentNullException("value"));
                }

                m_whereClause = value;
                m_whereClause.IsCaseSensitive = m_isCaseSensitive;
            }
        }

        /// <summary>
        /// Gets or sets the sort order of the results; null or empty for the order the repository gives.
        /// </summary>
        public OrderByCriterion OrderBy
        {
            get { return m_orderBy; }
            set { m_orderBy = value; }
        }

        /// <summary>
        /// Gets or sets the largest number of results returned; a negative value means no limit.
        /// </summary>
        public int MaxResults
        {
            get { return m_maxResults; }
            set { m_maxResults = value; }
        }

        /// <summary>
        /// Gets or sets the number of leading results skipped.
        /// </summary>
        public int ResultRangeOffset
        {
            get { return m_resultRangeOffset; }
            set { m_resultRangeOffset = value; }
        }

        /// <summary>
        /// Gets or sets whether the where clause compares strings case-sensitively; setting it
        /// sets every criterion of the where clause.
        /// </summary>
        public bool IsCaseSensitive
        {
            get { return m_isCaseSensitive; }
            set
            {
                m_isCaseSensitive = value;
                m_whereClause.IsCaseSensitive = value;
            }
        }

        /// <summary>
        /// Gets or sets whether sorting compares strings in natural order, so that "file2" comes
        /// before "file10".
        /// </summary>
        public bool IsNaturalSortedQuery
        {
            get { return m_isNaturalSortedQuery; }
            set { m_isNaturalSortedQuery = value; }
        }

        /// <summary>
        /// Gets the accessor for adding and setting extended data values.
        /// </summary>
        public IAddAndSetNamedValues<object> ExtendedDataValueSetter
        {
            get { return OptimizedDictionary<object>.GetToAddAndSetNamedValues(ref m_extendedData); }
        }

        /// <summary>
        /// Gets the accessor for reading and removing extended data values.
        /// </summary>
        public IReadAndRemoveNamedValues<object> ExtendedData
        {
            get { return OptimizedDictionary<object>.GetToReadAndRemoveNamedValues(m_extendedData); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the class is one of the search classes.
        /// </summary>
        public bool ContainsSearchClass(ICCLan ccLan)
        {
            foreach (SearchClass searchClass in m_searchClasses)
            {
                if (searchClass.Equals(ccLan))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds a class to search, non-polymorphically.
        /// </summary>
        public void AddSearchClass(ICCLan ccLan)
        {
            m_searchClasses.Add(new SearchClass(ccLan));
        }

        /// <summary>
        /// Makes the query consistent before it is handed to the providers: every criterion of the
        /// where clause, including related filters created after they were added, takes the case
        /// sensitivity of the query.
        /// </summary>
        public void PrepareForExecution()
        {
            m_whereClause.IsCaseSensitive = m_isCaseSensitive;
        }

        /// <summary>
        /// Determines whether the other object is a query with the same XML.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            ECQuery other = obj as ECQuery;
            return other != null && string.Equals(this.GetContentXml(), other.GetContentXml(), StringComparison.Ordinal);
        }

        /// <summary>
        /// Gets the hash code of the XML of the query.
        /// </summary>
        public override int GetHashCode()
        {
            return GetContentXml().GetHashCode();
        }

        /// <summary>
        /// The query written to XML, which is its whole content.
        /// </summary>
        private string GetContentXml()
        {
            StringBuilder content = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(content, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                WriteXml(writer, null);
            }

            return content.ToString();
        }

        #endregion

        #region XML

        /// <summary>
        /// Writes the query as one element: the search classes, then the select clause, the where
        /// clause, the sort order and the extended data.
        /// </summary>
        public void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            if (writer == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("writer"));
            }

            writer.WriteStartElement(XmlElementName, XmlNamespace_1_0);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);
            writer.WriteAttributeString(XmlAttributeMaxResults, XmlConvert.ToString(m_maxResults));
            writer.WriteAttributeString(XmlAttributeResultRangeOffset, XmlConvert.ToString(m_resultRangeOffset));
            writer.WriteAttributeString(XmlAttributeIsCaseSensitive, XmlConvert.ToString(m_isCaseSensitive));
            writer.WriteAttributeString(XmlAttributeIsNaturalSorted, XmlConvert.ToString(m_isNaturalSortedQuery));

            foreach (SearchClass searchClass in m_searchClasses)
            {
                writer.WriteStartElement(XmlElementSearchClass, XmlNamespace_1_0);
                writer.WriteAttributeString(XmlAttributeCCLName, searchClass.Class.Schema.FullName);
                writer.WriteAttributeString(XmlAttributeClassName, searchClass.Class.Name);
                writer.WriteAttributeString(XmlAttributeIsPolymorphic, XmlConvert.ToString(searchClass.IsPolymorphic));
                writer.WriteEndElement();
            }

            DynamicXmlSerializer.Serialize(writer, parameters, m_selectClause);
            DynamicXmlSerializer.Serialize(writer, parameters, m_whereClause);

            if (m_orderBy != null)
            {
                DynamicXmlSerializer.Serialize(writer, parameters, m_orderBy);
            }

            if (m_extendedData != null)
            {
                DynamicXmlSerializer.Serialize(writer, parameters, m_extendedData);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the query written by <see cref="WriteXml(XmlWriter, IExtendedParameters)"/> and
        /// consumes its element. The schemas it names are located in the schema context of the
        /// parameters (see <see cref="QueryDeserializationSchemaContext"/>).
        /// </summary>
        public void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            if (reader == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("reader"));
            }

            XmlHelper.MoveToExpectedElement(reader, XmlElementName);

            string value = reader.GetAttribute(XmlAttributeMaxResults);
            if (value != null)
            {
                m_maxResults = XmlConvert.ToInt32(value);
            }

            value = reader.GetAttribute(XmlAttributeResultRangeOffset);
            if (value != null)
            {
                m_resultRangeOffset = XmlConvert.ToInt32(value);
            }

            value = reader.GetAttribute(XmlAttributeIsCaseSensitive);
            if (value != null)
            {
                m_isCaseSensitive = XmlConvert.ToBoolean(value);
            }

            value = reader.GetAttribute(XmlAttributeIsNaturalSorted);
            if (value != null)
            {
                m_isNaturalSortedQuery = XmlConvert.ToBoolean(value);
            }

            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            QueryDeserializationSchemaContext schemaContext = QueryDeserializationSchemaContext.ResolveSchemaContext(parameters);

            if (XmlHelper.ReadStartElementAndCheckForEnd(reader, XmlElementName))
            {
                return;
            }

            // The sort order is present only if it was written.
            m_orderBy = null;
            while (reader.IsStartElement())
            {
                if (XmlHelper.IsElement(reader, XmlElementSearchClass))
                {
                    m_searchClasses.Add(ReadSearchClass(reader, schemaContext));
                }
                else
                {
                    object part = DynamicXmlSerializer.Deserialize(reader, parameters);
                    if (part is SelectCriteria)
                    {
                        m_selectClause = (SelectCriteria)part;
                    }
                    else if (part is WhereCriteria)
                    {
                        m_whereClause = (WhereCriteria)part;
                    }
                    else if (part is OrderByCriterion)
                    {
                        m_orderBy = (OrderByCriterion)part;
                    }
                    else if (part is OptimizedDictionary<object>)
                    {
                        m_extendedData = (OptimizedDictionary<object>)part;
                    }
                    else
                    {
                        throw ThrowingPolicy.Apply(new XmlFormatError("An unexpected element was encountered while deserializing ECQuery", reader));
                    }
                }

                reader.MoveToContent();
            }

            XmlHelper.ReadEndElement(reader, XmlElementName);

            m_whereClause.IsCaseSensitive = m_isCaseSensitive;
        }

        /// <summary>
        /// Reads a search class element and locates its class.
        /// </summary>
        private static SearchClass ReadSearchClass(XmlReader reader, QueryDeserializationSchemaContext schemaContext)
        {
            string cclName = reader.GetAttribute(XmlAttributeCCLName);
            string ccLanName = reader.GetAttribute(XmlAttributeClassName);
            string isPolymorphic = reader.GetAttribute(XmlAttributeIsPolymorphic);
            if (cclName == null || ccLanName == null || isPolymorphic == null)
            {
                throw ThrowingPolicy.Apply(new XmlFormatError(XmlElementSearchClass + " must contain the " + XmlAttributeCCLName + ", " + XmlAttributeClassName + " and " + XmlAttributeIsPolymorphic + " attributes", reader));
            }

            ICCLan ccLan = QueryDeserializationSchemaContext.LocateClass(cclName, ccLanName, schemaContext);
            reader.Skip();
            return new SearchClass(ccLan, XmlConvert.ToBoolean(isPolymorphic));
        }

        /// <summary>
        /// The XML of a query has no schema of its own.
        /// </summary>
        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the query when a data contract serializer (WCF) reads it: the query element inside
        /// the serializer's element is read through <see cref="DynamicXmlSerializer"/>, which
        /// supplies the schema context of the current repository connection.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            reader.MoveToContent();
            ECQuery read = (ECQuery)DynamicXmlSerializer.Deserialize(reader);
            reader.MoveToContent();
            reader.ReadEndElement();

            m_searchClasses = read.m_searchClasses;
            m_selectClause = read.m_selectClause;
            m_whereClause = read.m_whereClause;
            m_orderBy = read.m_orderBy;
            m_maxResults = read.m_maxResults;
            m_resultRangeOffset = read.m_resultRangeOffset;
            m_isCaseSensitive = read.m_isCaseSensitive;
            m_isNaturalSortedQuery = read.m_isNaturalSortedQuery;
            m_extendedData = read.m_extendedData;
        }

        /// <summary>
        /// Writes the query when a data contract serializer (WCF) writes it, inside the
        /// serializer's element.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            WriteXml(writer, null);
        }

        #endregion
    }
}
