/*
 * Abstract base for a where-clause condition. It carries a case-sensitivity flag that is true by
 * default and can be set only within the assembly, plus optional extended data. Its XML holds only
 * the extended data, so the flag is not written and reads back as true. Its default behaviours are
 * that ToECSql returns ToString(), and AcceptEvaluator and AcceptVisitor pass the criterion to
 * CatchUnknown. A derived type that does not override these hooks ends up there.
 */
namespace RENRALIO.EC.Persistence.Query
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml;

    using RENRALIO.CCLObj.Schema;
    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.Serialization;

    public abstract class WhereCriterion : IXmlSerializableWithContext, IExtendable
    {
        private static string XmlElementName = "WhereCriterion";

        /// <summary>
        /// WriteXml does not store this flag, so a deserialized criterion keeps this default unless
        /// other code sets it.
        /// </summary>
        private bool m_isCaseSensitive = true; // default

        private OptimizedDictionary<object> m_extendedData;

        protected WhereCriterion()
        {
        }

        public IAddAndSetNamedValues<object> ExtendedDataValueSetter
        {
            get
            {
                return OptimizedDictionary<object>.GetToAddAndSetNamedValues(ref m_extendedData);
            }
        }

        public IReadAndRemoveNamedValues<object> ExtendedData
        {
            get
            {
                return OptimizedDictionary<object>.GetToReadAndRemoveNamedValues(m_extendedData);
            }
        }

        public virtual bool IsCaseSensitive
        {
            get
            {
                return m_isCaseSensitive;
            }
            
            internal set
            {
                m_isCaseSensitive = value;
            }
        }

        public virtual void ReadXml(XmlReader reader, IExtendedParameters parameters)
        {
            if (reader == null)
            {
                throw ThrowingPolicy.Apply(new System.ArgumentNullException("reader"));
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

            // Only one child is read. It is kept if it is a dictionary and discarded otherwise.
            OptimizedDictionary<object> extendedData = DynamicXmlSerializer.Deserialize(reader, parameters) as OptimizedDictionary<object>;
            if (extendedData != null)
            {
                m_extendedData = extendedData;
            }

            // A second child element would still be unread at this point, where the end tag is
            // expected.
            XmlHelper.ReadEndElement(reader, XmlElementName);
        }

        public virtual void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            if (writer == null)
            {
                throw ThrowingPolicy.Apply(new System.ArgumentNullException("writer"));
            }

            writer.WriteStartElement(XmlElementName, ECQuery.XmlNamespace_1_0);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);

            if (m_extendedData != null)
            {
                DynamicXmlSerializer.Serialize(writer, parameters, m_extendedData);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Ignores both the class and the alias map, and relies entirely on ToString.
        /// </summary>
        public virtual string ToECSql(ICCLan ccLan, Dictionary<string, string> classToAliasMap)
        {
            return this.ToString();
        }

        public virtual TResult AcceptEvaluator<TResult>(IWhereCriterionEvaluator<TResult> evaluator)
        {
            ArgumentChecker.ThrowIfNull(evaluator, "evaluator");
            // The evaluator's result for an unrecognized criterion becomes the result of this
            // call.
            return evaluator.CatchUnknown(this);
        }

        public virtual void AcceptVisitor(IWhereCriterionVisitor visitor)
        {
            ArgumentChecker.ThrowIfNull(visitor, null);
            visitor.CatchUnknown(this);
        }
    }
}
