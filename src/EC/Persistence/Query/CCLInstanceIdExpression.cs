namespace RENRALIO.EC.Persistence.Query
{
    using System.Collections.Generic;
    using System.Xml;

    using RENRALIO.Exceptions;

    /// <summary>
    /// Selects the instances of the searched classes that have one of the given instance ids.
    /// </summary>
    public class CCLInstanceIdExpression : ValueSetExpression<string>
    {
        private static string XmlElementInstanceId = "InstanceId";

        /// <summary>
        /// For deserialization only.
        /// </summary>
        private CCLInstanceIdExpression()
            : base(XmlElementInstanceId)
        {
        }

        /// <summary>
        /// Selects the instances with the given ids.
        /// </summary>
        /// <param name="instanceIds">The ids of the instances.</param>
        public CCLInstanceIdExpression(string[] instanceIds)
            : base(XmlElementInstanceId, instanceIds, "instanceIds")
        {
        }

        /// <summary>
        /// The ids of the selected instances.
        /// </summary>
        public IList<string> InstanceIds
        {
            get { return Values; }
        }

        /// <summary>
        /// Returns the expression as text, for example "INSTANCEID IN ('a', 'b') ".
        /// </summary>
        public override string ToString()
        {
            return "INSTANCEID IN ('" + string.Join("', '", Values) + "') ";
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
        /// Writes an instance id as the text of its element.
        /// </summary>
        protected override void WriteValue(XmlWriter writer, string elementName, string instanceId)
        {
            writer.WriteElementString(elementName, ECQuery.XmlNamespace_1_0, instanceId);
        }

        /// <summary>
        /// Reads an instance id from the text of its element.
        /// </summary>
        protected override string ReadValue(XmlReader reader)
        {
            return reader.ReadElementContentAsString();
        }
    }
}
