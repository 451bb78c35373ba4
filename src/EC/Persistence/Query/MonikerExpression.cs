namespace RENRALIO.EC.Persistence.Query
{
    using System.Collections.Generic;
    using System.Xml;

    using RENRALIO.Exceptions;

    /// <summary>
    /// Selects the instances that one of the given monikers identifies.
    /// </summary>
    public class MonikerExpression : ValueSetExpression<string>
    {
        private static string XmlElementMoniker = "Moniker";

        /// <summary>
        /// For deserialization only.
        /// </summary>
        private MonikerExpression()
            : base(XmlElementMoniker)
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
            : base(XmlElementMoniker, monikers, "monikers")
        {
        }

        /// <summary>
        /// The monikers of the selected instances.
        /// </summary>
        public IList<string> Monikers
        {
            get { return Values; }
        }

        /// <summary>
        /// Returns the expression as text, for example "MONIKER IN ('a', 'b') ".
        /// </summary>
        public override string ToString()
        {
            return "MONIKER IN ('" + string.Join("', '", Values) + "') ";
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
        /// Writes a moniker as the text of its element.
        /// </summary>
        protected override void WriteValue(XmlWriter writer, string elementName, string moniker)
        {
            writer.WriteElementString(elementName, ECQuery.XmlNamespace_1_0, moniker);
        }

        /// <summary>
        /// Reads a moniker from the text of its element.
        /// </summary>
        protected override string ReadValue(XmlReader reader)
        {
            return reader.ReadElementContentAsString();
        }
    }
}
