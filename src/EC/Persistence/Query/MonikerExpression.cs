namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.Serialization;

    /// <summary>
    /// Selects the instances that one of the given monikers identifies.
    /// </summary>
    public class MonikerExpression : WhereCriterion
    {
        /// <summary>
        /// The element name is the generic "Expression"; the type attribute written with it is what
        /// identifies the class.
        /// </summary>
        private static string XmlElementName = "Expression";

        private static string XmlElementMoniker = "Moniker";

        private List<string> m_monikers = new List<string>();

        /// <summary>
        /// For deserialization only.
        /// </summary>
        private MonikerExpression()
        {
        }

        /// <summary>
        /// Selects the instance one moniker identifies.
        /// </summary>
        /// <param name="moniker">The moniker of the instance.</param>
        public MonikerExpression(string moniker)
            : this(new string[] { moniker })
        {
        }

        /// <summary>
        /// Selects the instances the monikers identify.
        /// </summary>
        /// <param name="monikers">The monikers of the instances.</param>
        public MonikerExpression(string[] monikers)
        {
            if (monikers == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("monikers"));
            }

            m_monikers.AddRange(monikers);
        }

        /// <summary>
        /// The monikers of the selected instances.
        /// </summary>
        public IList<string> Monikers
        {
            get { return m_monikers.AsReadOnly(); }
        }

        /// <summary>
        /// Returns the expression as text, for example "MONIKER IN ('a', 'b') ".
        /// </summary>
        public override string ToString()
        {
            return "MONIKER IN ('" + string.Join("', '", m_monikers.ToArray()) + "') ";
        }

        /// <summary>
        /// Invokes the IWhereCriterionEvaluator for this expression.
        /// </summary>
        public override TResult AcceptEvaluator<TResult>(IWhereCriterionEvaluator<TResult> evaluator)
        {
            ArgumentChecker.ThrowIfNull(evaluator, "evaluator");

            return evaluator.EvaluateMonikerExpression(this);
        }

        /// <summary>
        /// Informs a visitor of this expression.
        /// </summary>
        public override void AcceptVisitor(IWhereCriterionVisitor visitor)
        {
            ArgumentChecker.ThrowIfNull(visitor);

            visitor.VisitMonikerExpression(this);
        }

        /// <summary>
        /// Writes the expression with one element per moniker.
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

            foreach (string moniker in m_monikers)
            {
                writer.WriteElementString(XmlElementMoniker, ECQuery.XmlNamespace_1_0, moniker);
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

            while (XmlHelper.IsElement(reader, XmlElementMoniker))
            {
                m_monikers.Add(reader.ReadElementContentAsString());
            }

            XmlHelper.ReadEndElement(reader, XmlElementName);
        }
    }
}
