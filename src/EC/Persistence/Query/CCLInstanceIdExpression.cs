namespace RENRALIO.EC.Persistence.Query
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using RENRALIO.Collections;
    using RENRALIO.Exceptions;
    using RENRALIO.Serialization;

    /// <summary>
    /// Selects the instances of the searched classes that have one of the given instance ids.
    /// </summary>
    public class CCLInstanceIdExpression : WhereCriterion
    {
        /// <summary>
        /// The element name is the generic "Expression"; the type attribute written with it is what
        /// identifies the class.
        /// </summary>
        private static string XmlElementName = "Expression";

        private static string XmlElementInstanceId = "InstanceId";

        private List<string> m_instanceIds = new List<string>();

        /// <summary>
        /// For deserialization only.
        /// </summary>
        private CCLInstanceIdExpression()
        {
        }

        /// <summary>
        /// Selects the instances with the given ids.
        /// </summary>
        /// <param name="instanceIds">The ids of the instances.</param>
        public CCLInstanceIdExpression(string[] instanceIds)
        {
            if (instanceIds == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("instanceIds"));
            }

            m_instanceIds.AddRange(instanceIds);
        }

        /// <summary>
        /// The ids of the selected instances.
        /// </summary>
        public IList<string> InstanceIds
        {
            get { return m_instanceIds.AsReadOnly(); }
        }

        /// <summary>
        /// Returns the expression as text, for example "INSTANCEID IN ('a', 'b') ".
        /// </summary>
        public override string ToString()
        {
            return "INSTANCEID IN ('" + string.Join("', '", m_instanceIds.ToArray()) + "') ";
        }

        /// <summary>
        /// Invokes the IWhereCriterionEvaluator for this expression.
        /// </summary>
        public override TResult AcceptEvaluator<TResult>(IWhereCriterionEvaluator<TResult> evaluator)
        {
            ArgumentChecker.ThrowIfNull(evaluator, "evaluator");

            return evaluator.EvaluateInstanceIdExpression(this);
        }

        /// <summary>
        /// Informs a visitor of this expression.
        /// </summary>
        public override void AcceptVisitor(IWhereCriterionVisitor visitor)
        {
            ArgumentChecker.ThrowIfNull(visitor);

            visitor.VisitInstanceIdExpression(this);
        }

        /// <summary>
        /// Writes the expression with one element per instance id.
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

            foreach (string instanceId in m_instanceIds)
            {
                writer.WriteElementString(XmlElementInstanceId, ECQuery.XmlNamespace_1_0, instanceId);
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

            while (XmlHelper.IsElement(reader, XmlElementInstanceId))
            {
                m_instanceIds.Add(reader.ReadElementContentAsString());
            }

            XmlHelper.ReadEndElement(reader, XmlElementName);
        }
    }
}
