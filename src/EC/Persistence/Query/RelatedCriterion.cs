using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using RENRALIO.CCLObj.Schema;
using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.Serialization;

namespace RENRALIO.EC.Persistence.Query
{
    /// <summary>
    /// Refers to a where critierion about instances related via a particular relationship to another instances
    /// that meet certain criteria.
    /// </summary>
    public class RelatedCriterion : WhereCriterion
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        private RelatedCriterion()
        {
        }

        /// <summary>
        /// Boolean control argument - just does a relationship join
        /// </summary>
        /// <param name="relationshipSpecifier">How to join to the related class</param>
        public RelatedCriterion(QueryRelatedClassSpecifier relationshipSpecifier)
        {
            // The specifier is required; the private setter throws on null. Both filters start
            // absent and are created on first read.
            RelatedClassSpecifier = relationshipSpecifier;
        }

        /// <summary>
        /// Related instance filter only.
        /// </summary>
        /// <param name="relationshipSpecifier">How to join to the related class</param>
        /// <param name="relatedWhereCriteria">Related class filter</param>
        public RelatedCriterion(QueryRelatedClassSpecifier relationshipSpecifier, WhereCriteria relatedWhereCriteria)
        {
            RelatedClassSpecifier = relationshipSpecifier;

            // The specifier is checked first, so a null specifier is reported before a null
            // filter.
            if(null == relatedWhereCriteria)
                throw ThrowingPolicy.Apply(new ArgumentNullException("relatedWhereCriteria"));

            this.m_relatedWhereCriteria = relatedWhereCriteria;
        }

        /// <summary>
        /// Related instance filter and relationship filter.
        /// </summary>
        /// <param name="relationshipSpecifier">How to join to the related class</param>
        /// <param name="relatedWhereCriteria">Related class filter</param>
        /// <param name="relationshipWhereCriteria">Relationship filter</param>
        public RelatedCriterion(QueryRelatedClassSpecifier relationshipSpecifier, WhereCriteria relatedWhereCriteria, WhereCriteria relationshipWhereCriteria)
        {
            RelatedClassSpecifier = relationshipSpecifier;

            if (null == relatedWhereCriteria)
                throw ThrowingPolicy.Apply(new ArgumentNullException("relatedWhereCriteria"));

            if (null == relationshipWhereCriteria)
                throw ThrowingPolicy.Apply(new ArgumentNullException("relationshipWhereCriteria"));

            this.m_relatedWhereCriteria = relatedWhereCriteria;
            this.m_relationshipWhereCriteria = relationshipWhereCriteria;
        }

        /// <summary>
        /// Returns the WhereCriteria for the related instances.
        /// </summary>
        public WhereCriteria RelatedWhereCriteria
        {
            // Reading this property creates an empty collection when none exists, and WriteXml
            // will then write it. Calling ToString has the same effect.
            get
            {
                if(null == this.m_relatedWhereCriteria)
                    this.m_relatedWhereCriteria = new WhereCriteria();

                return this.m_relatedWhereCriteria;
            }
        }

        /// <summary>
        /// Returns the WhereCriteria for the relationship instances.
        /// </summary>
        public WhereCriteria RelationshipWhereCriteria
        {
            get
            {
                if(null == this.m_relationshipWhereCriteria)
                    this.m_relationshipWhereCriteria = new WhereCriteria();

                return this.m_relationshipWhereCriteria;
            }
        }

        /// <summary>
        /// Returns the relationship specifier.
        /// </summary>
        public QueryRelatedClassSpecifier RelatedClassSpecifier
        {
            get 
            {
                return this.m_relationshipSpecifier;
            }
            private set 
            {
                if(null == value)
                    throw ThrowingPolicy.Apply(new ArgumentNullException("value"));

                this.m_relationshipSpecifier = value;
            }
        }

        /// <summary>
        /// This property of the parent object indicates whether or not
        /// we are considering case in imposing the constraint, for types that support
        /// such a concept. Here we make sure to cascade it to the properties, which will
        /// be important if any subclasses of WhereProperty exist.
        /// </summary>
        public override bool IsCaseSensitive
        {
            get
            {
                return base.IsCaseSensitive;
            }
            // Only filters that already exist are updated. A filter created later by the getter
            // starts with the default value, not this one.
            internal set
            {
                base.IsCaseSensitive = value;
                if (m_relatedWhereCriteria != null)
                    m_relatedWhereCriteria.IsCaseSensitive = value;
                if (m_relationshipWhereCriteria != null)
                    m_relationshipWhereCriteria.IsCaseSensitive = value;
            }
        }

        /// <summary>
        /// Construct a <see cref="WhereCriterion"/> from an XmlElement
        /// </summary>
        /// <param name="reader">XmlReader with StartElement == XmlElementName</param>
        public override void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            if(null == reader)
                throw ThrowingPolicy.Apply(new ArgumentNullException("reader"));

            XmlHelper.MoveToExpectedElement(reader, XmlElementName);
            
            // An empty element keeps the defaults from construction.
            if(reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            XmlHelper.ReadStartElement(reader);
            
            base.ReadXml(reader, parameters);
            while(reader.IsStartElement())
            {
                // Determine which type this is
                if(reader.IsStartElement("RelatedWhereCriteria"))
                {
                    XmlHelper.ReadStartElement(reader);
                    // The cast throws InvalidCastException if the inner element is not a
                    // WhereCriteria.
                    m_relatedWhereCriteria = (WhereCriteria)DynamicXmlSerializer.Deserialize(reader, parameters);
                    XmlHelper.ReadEndElement(reader, "RelatedWhereCriteria");
                }
                else if(reader.IsStartElement("RelationshipWhereCriteria"))
                {
                    XmlHelper.ReadStartElement(reader);
                    m_relationshipWhereCriteria = (WhereCriteria)DynamicXmlSerializer.Deserialize(reader, parameters);
                    XmlHelper.ReadEndElement(reader, "RelationshipWhereCriteria");
                }
                else
                {
                    // Any other child element is tried as a specifier. Children of other types are
                    // read and then ignored.
                    QueryRelatedClassSpecifier relationshipSpecifier = DynamicXmlSerializer.Deserialize(reader, parameters) as QueryRelatedClassSpecifier;
                    if(null != relationshipSpecifier)
                        this.m_relationshipSpecifier = relationshipSpecifier;
                }

                reader.MoveToContent();
            }

            XmlHelper.ReadEndElement(reader, XmlElementName);
        }

        /// <summary>
        /// Saves the <see cref="WhereCriterion"/>  in XML.
        /// Should read: &lt;Expression type="RENRALIO.EC.Persistence.Query.RelatedCriterion"&gt;
        /// </summary>
        public override void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            if(null == writer)
                throw ThrowingPolicy.Apply(new ArgumentNullException("writer"));

            // Wrap this in a ECQuery.XmlNamespace_1_0 namespaced element
            writer.WriteStartElement(XmlElementName, ECQuery.XmlNamespace_1_0);

            // Write out the concrete type
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);

            base.WriteXml(writer, parameters);

            if(null != m_relationshipSpecifier)
                DynamicXmlSerializer.Serialize(writer, parameters, m_relationshipSpecifier);

            ICCLan outerClassContext;
            // Each nested filter is written with the class it applies to as the class context. The
            // caller's context is put back afterwards; if the caller had none, the last nested
            // class is left in place.
            bool hasOuterClassContext = NamedValueAccessor<QuerySerializationClassContext, ICCLan>.TryGetFrom(parameters, out outerClassContext);
            // The fields are tested instead of the properties, which would create empty filters
            // and write them.
            if(null != m_relatedWhereCriteria)
            {
                NamedValueAccessor<QuerySerializationClassContext, ICCLan>.SetIn(parameters, RelatedClassSpecifier.RelatedClass);
                writer.WriteStartElement("RelatedWhereCriteria", ECQuery.XmlNamespace_1_0);
                DynamicXmlSerializer.Serialize(writer, parameters, RelatedWhereCriteria);
                writer.WriteEndElement();
            }
            if(null != m_relationshipWhereCriteria)
            {
                NamedValueAccessor<QuerySerializationClassContext, ICCLan>.SetIn(parameters, RelatedClassSpecifier.RelationshipClass);
                writer.WriteStartElement("RelationshipWhereCriteria", ECQuery.XmlNamespace_1_0);
                DynamicXmlSerializer.Serialize(writer, parameters, RelationshipWhereCriteria);
                writer.WriteEndElement();
            }

            if (hasOuterClassContext)
                NamedValueAccessor<QuerySerializationClassContext, ICCLan>.SetIn(parameters, outerClassContext);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Return a humanly readable definition
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(this.RelatedClassSpecifier.ToString() + "(");
            sb.Append(this.RelatedWhereCriteria.ToString());
            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Outputs an ECSql fragment corresponding to this criterion.
        /// </summary>
        public override string ToECSql(ICCLan ccLan, Dictionary<string, string> classToAliasMap)
        {
            // Just treat this as a nested criterion against the right class; a relationship filter
            // is a nested criterion against the relationship class that must hold as well.
            string ecSql = this.RelatedWhereCriteria.ToECSql(this.RelatedClassSpecifier.RelatedClass, classToAliasMap);
            if (null != m_relationshipWhereCriteria && 0 != m_relationshipWhereCriteria.Count)
                ecSql = (null == ecSql ? "" : ecSql + LogicalOperator.AND + " ") + m_relationshipWhereCriteria.ToECSql(this.RelatedClassSpecifier.RelationshipClass, classToAliasMap);
            return ecSql;
        }

        /// <summary>
        /// Invokes the IWhereCriterionEvaluator for this criterion.
        /// </summary>
        public override TResult AcceptEvaluator<TResult>(IWhereCriterionEvaluator<TResult> evaluator)
        {
            ArgumentChecker.ThrowIfNull(evaluator, "evaluator");

            return evaluator.EvaluateRelatedCriterion(this);
        }

        /// <summary>
        /// Inform a visitor of a new RelatedCriterion
        /// </summary>
        public override void AcceptVisitor(IWhereCriterionVisitor visitor)
        {
            ArgumentChecker.ThrowIfNull(visitor);

            visitor.VisitRelatedCriterion(this);
        }

        #region Fields

        /// <summary>
        /// The element name is the generic "Expression"; the type attribute written with it is what
        /// identifies the class.
        /// </summary>
        private static string XmlElementName = "Expression";
        private QueryRelatedClassSpecifier m_relationshipSpecifier;
        private WhereCriteria m_relatedWhereCriteria = null;
        private WhereCriteria m_relationshipWhereCriteria = null;
        #endregion

    }
}
