namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.Serialization;

    /// <summary>
    /// Base of the criteria that select the instances matching one of a set of values, such as
    /// instance ids, monikers or keys. The set is written with one element per value.
    /// </summary>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public abstract class ValueSetExpression<TValue> : WhereCriterion
    {
        /// <summary>
        /// The element name is the generic "Expression"; the type attribute written with it is what
        /// identifies the class.
        /// </summary>
        private static string XmlElementName = "Expression";

        private string m_valueElementName;

        private List<TValue> m_values = new List<TValue>();

        /// <summary>
        /// Starts an empty set; for deserialization.
        /// </summary>
        /// <param name="valueElementName">The name of the element each value is written in.</param>
        protected ValueSetExpression(string valueElementName)
        {
            m_valueElementName = valueElementName;
        }

        /// <summary>
        /// Starts a set of the given values.
        /// </summary>
        /// <param name="valueElementName">The name of the element each value is written in.</param>
        /// <param name="values">The values.</param>
        /// <param name="parameterName">The name the values are given under by the caller, reported when they are null.</param>
        protected ValueSetExpression(string valueElementName, TValue[] values, string parameterName)
            : this(valueElementName)
        {
            if (values == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException(parameterName));
            }

            m_values.AddRange(values);
        }

        /// <summary>
        /// The values of the set.
        /// </summary>
        protected IList<TValue> Values
        {
            get { return m_values.AsReadOnly(); }
        }

        /// <summary>
        /// Writes the expression with one element per value.
        /// </summary>
        public override void WriteXml(XmlWriter writer, IExtendedParameters parameters)
        {
            if (writer == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("writer"));
            }

            writer.WriteStartElement(XmlElementName, ECQuery.XmlNamespace_1_0);
            DynamicXmlSerializer.WriteTypeAttribute(writer, this);

            base.WriteXml(writer, parameters);

            foreach (TValue value in m_values)
            {
                WriteValue(writer, m_valueElementName, value);
            }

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
            XmlHelper.ReadStartElement(reader);
            base.ReadXml(reader, parameters);

            while (XmlHelper.IsElement(reader, m_valueElementName))
            {
                m_values.Add(ReadValue(reader));
            }

            XmlHelper.ReadEndElement(reader, XmlElementName);
        }

        /// <summary>
        /// Writes one value as an element of the given name.
        /// </summary>
        protected abstract void WriteValue(XmlWriter writer, string elementName, TValue value);

        /// <summary>
        /// Reads the value of the element the reader is on and consumes the element.
        /// </summary>
        protected abstract TValue ReadValue(XmlReader reader);
    }
}
