/*
 * Select criteria for instances reached through a relationship. It holds a required related-class
 * specifier and an optional PropertyOnlySelectCriteria for the relationship instance itself.
 * Through SelectCriteria it also carries properties and further nested related instances. WriteXml
 * sets the class context in the parameters to the related class for the base element and the
 * specifier, switches it to the relationship class for the relationship clause, and restores the
 * earlier value only if one was present. ReadXml reads the base element first, then assigns the
 * remaining children by their runtime type.
 */
namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;

    using RENRALIO.CCLObj;
    using RENRALIO.CCLObj.Schema;
    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.Serialization;

    public class RelatedInstanceSelectCriteria : SelectCriteria
    {
        private static string XmlElementName = "RelatedInstanceSelectCriteria";

        private QueryRelatedClassSpecifier m_relatedClassSpecifier;

        private PropertyOnlySelectCriteria m_relationshipSelectClause;

        /// <summary>
        /// Leaves the specifier null until ReadXml assigns one.
        /// </summary>
        private RelatedInstanceSelectCriteria()
            : base()
        {
        }

        public RelatedInstanceSelectCriteria(QueryRelatedClassSpecifier relatedClassSpecifier, bool selectAllProperties)
            : base(selectAllProperties)
        {
            this.RelatedClassSpecifier = relatedClassSpecifier;
        }

        public RelatedInstanceSelectCriteria(QueryRelatedClassSpecifier relatedClassSpecifier, List<IECProperty> selectedProperties)
            : base(selectedProperties)
        {
            this.RelatedClassSpecifier = relatedClassSpecifier;
        }

        public RelatedInstanceSelectCriteria(QueryRelatedClassSpecifier relatedClassSpecifier, bool selectAllProperties, List<RelatedInstanceSelectCriteria> selectedRelatedInstances)
            : base(selectAllProperties, selectedRelatedInstances)
        {
            this.RelatedClassSpecifier = relatedClassSpecifier;
        }

        public RelatedInstanceSelectCriteria(QueryRelatedClassSpecifier relatedClassSpecifier, List<IECProperty> selectedProperties, List<RelatedInstanceSelectCriteria> selectedRelatedInstances)
            : base(selectedProperties, selectedRelatedInstances)
        {
            this.RelatedClassSpecifier = relatedClassSpecifier;
        }

        public QueryRelatedClassSpecifier RelatedClassSpecifier
        {
            [DebuggerStepThrough]
            get
            {
                return m_relatedClassSpecifier;
            }

            // The setter is private and rejects null, so every public constructor requires a
            // specifier.
            private set
            {
                if (value == null)
                {
                    throw ThrowingPolicy.Apply(new ArgumentNullException("value"));
                }

                m_relatedClassSpecifier = value;
            }
        }

        public PropertyOnlySelectCriteria RelationshipInstanceSelectClause
        {
            [DebuggerStepThrough]
            get
            {
                return m_relationshipSelectClause;
            }

            [DebuggerStepThrough]
            set
            {
                m_relationshipSelectClause = value;
            }
        }

        public override void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            if (reader == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("reader"));
            }

            XmlHelper.MoveToExpectedElement(reader, XmlElementName);
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            if (XmlHelper.ReadStartElementAndCheckForEnd(reader, XmlElementName))
            {
                return;
            }

            // The base consumes the nested SelectCriteria element, including its own
            // related-instance children, before the siblings below are read.
            base.ReadXml(reader, parameters);
            while (reader.IsStartElement())
            {
                // A child of any other type is read and ignored, and a repeated specifier or
                // clause replaces the earlier one.
                object o = DynamicXmlSerializer.Deserialize(reader, parameters);

                if (o is QueryRelatedClassSpecifier)
                {
                    // The field is assigned directly, bypassing the setter's null check, because
                    // the type test already rules out null.
                    m_relatedClassSpecifier = (QueryRelatedClassSpecifier)o;
                }
                else if (o is PropertyOnlySelectCriteria)
                {
                    m_relationshipSelectClause = (PropertyOnlySelectCriteria)o;
                }

                reader.MoveToContent();
            }

            XmlHelper.ReadEndElement(reader, XmlElementName);
        }

        public override void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            if (writer == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("writer"));
            }

            writer.WriteStartElement(XmlElementName, ECQuery.XmlNamespace_1_0);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);

            ICCLan oldClanContext = null;
            // Records whether the parameters already held a class context, so that only an
            // existing value is put back afterwards.
            bool canReset = NamedValueAccessor<QuerySerializationClassContext, ICCLan>.TryGetFrom(parameters, out oldClanContext);

            // The related class must be in the context before the base writes, so its property
            // references are written against it.
            NamedValueAccessor<QuerySerializationClassContext, ICCLan>.SetIn(parameters, this.RelatedClassSpecifier.RelatedClass);

            base.WriteXml(writer, parameters);

            if (m_relatedClassSpecifier != null)
            {
                DynamicXmlSerializer.Serialize(writer, parameters, m_relatedClassSpecifier);
            }

            // The relationship clause describes the relationship instance, so the context switches
            // to the relationship class before writing it.
            NamedValueAccessor<QuerySerializationClassContext, ICCLan>.SetIn(parameters, this.RelatedClassSpecifier.RelationshipClass);
            if (m_relationshipSelectClause != null)
            {
                DynamicXmlSerializer.Serialize(writer, parameters, m_relationshipSelectClause);
            }

            writer.WriteEndElement();
            // When no context existed beforehand, the relationship class remains set in the
            // parameters after this method returns.
            if (canReset)
            {
                NamedValueAccessor<QuerySerializationClassContext, ICCLan>.SetIn(parameters, oldClanContext);
            }
        }
    }
}
