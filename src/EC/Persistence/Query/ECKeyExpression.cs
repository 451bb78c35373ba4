namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;

    using RENRALIO.CCLObj.Instance;
    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.Serialization;

    /// <summary>
    /// Selects the instances one of the given keys (schema name, class name and instance id) names.
    /// </summary>
    public class ECKeyExpression : WhereCriterion
    {
        /// <summary>
        /// The element name is the generic "Expression"; the type attribute written with it is what
        /// identifies the class.
        /// </summary>
        private static string XmlElementName = "Expression";

        private static string XmlElementKey = "ECKey";

        private static string XmlAttributeCCLName = "ecSchema";

        private static string XmlAttributeClassName = "ccLan";

        private static string XmlAttributeInstanceId = "instanceId";

        private List<ECKey> m_keys = new List<ECKey>();

        /// <summary>
        /// For deserialization only.
        /// </summary>
        private ECKeyExpression()
        {
        }

        /// <summary>
        /// Selects the instances the keys name.
        /// </summary>
        /// <param name="keys">The keys of the instances.</param>
        public ECKeyExpression(ECKey[] keys)
        {
            if (keys == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("keys"));
            }

            m_keys.AddRange(keys);
        }

        /// <summary>
        /// The keys of the selected instances.
        /// </summary>
        public IList<ECKey> ECKeySet
        {
            get { return m_keys.AsReadOnly(); }
        }

        /// <summary>
        /// Returns the expression as text, for example "ECKEY IN (Files::Document:12) ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("ECKEY IN (");
            for (int i = 0; i < m_keys.Count; ++i)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }

                sb.Append(m_keys[i]);
            }

            sb.Append(") ");
            return sb.ToString();
        }

        /// <summary>
        /// Invokes the IWhereCriterionEvaluator for this expression.
        /// </summary>
        public override TResult AcceptEvaluator<TResult>(IWhereCriterionEvaluator<TResult> evaluator)
        {
            ArgumentChecker.ThrowIfNull(evaluator, "evaluator");

            return evaluator.EvaluateKeyExpression(this);
        }

        /// <summary>
        /// Informs a visitor of this expression.
        /// </summary>
        public override void AcceptVisitor(IWhereCriterionVisitor visitor)
        {
            ArgumentChecker.ThrowIfNull(visitor);

            visitor.VisitKeyExpression(this);
        }

        /// <summary>
        /// Writes the expression with one element per key.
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

            foreach (ECKey key in m_keys)
            {
                // A part the key leaves null is left out, so that it reads back as null.
                writer.WriteStartElement(XmlElementKey, ECQuery.XmlNamespace_1_0);
                if (key.CCLName != null)
                {
                    writer.WriteAttributeString(XmlAttributeCCLName, key.CCLName);
                }

                if (key.ClassName != null)
                {
                    writer.WriteAttributeString(XmlAttributeClassName, key.ClassName);
                }

                if (key.InstanceId != null)
                {
                    writer.WriteAttributeString(XmlAttributeInstanceId, key.InstanceId);
                }

                writer.WriteEndElement();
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

            while (XmlHelper.IsElement(reader, XmlElementKey))
            {
                m_keys.Add(new ECKey(reader.GetAttribute(XmlAttributeCCLName), reader.GetAttribute(XmlAttributeClassName), reader.GetAttribute(XmlAttributeInstanceId)));
                reader.Skip();
            }

            XmlHelper.ReadEndElement(reader, XmlElementName);
        }
    }
}
