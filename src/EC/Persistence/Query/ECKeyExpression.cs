namespace RENRALIO.EC.Persistence.Query
{
    using System.Collections.Generic;
    using System.Xml;

    using RENRALIO.CCLObj.Instance;
    using RENRALIO.Exceptions;

    /// <summary>
    /// Selects the instances one of the given keys (schema name, class name and instance id) names.
    /// </summary>
    public class ECKeyExpression : ValueSetExpression<ECKey>
    {
        private static string XmlElementKey = "ECKey";

        private static string XmlAttributeCCLName = "ecSchema";

        private static string XmlAttributeClassName = "ccLan";

        private static string XmlAttributeInstanceId = "instanceId";

        /// <summary>
        /// For deserialization only.
        /// </summary>
        private ECKeyExpression()
            : base(XmlElementKey)
        {
        }

        /// <summary>
        /// Selects the instances the keys name.
        /// </summary>
        /// <param name="keys">The keys of the instances.</param>
        public ECKeyExpression(ECKey[] keys)
            : base(XmlElementKey, keys, "keys")
        {
        }

        /// <summary>
        /// The keys of the selected instances.
        /// </summary>
        public IList<ECKey> ECKeySet
        {
            get { return Values; }
        }

        /// <summary>
        /// Returns the expression as text, for example "ECKEY IN (Files::Document:12) ".
        /// </summary>
        public override string ToString()
        {
            return "ECKEY IN (" + string.Join(", ", Values) + ") ";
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
        /// Writes a key as an element with one attribute per part. A part the key leaves null is
        /// left out, so that it reads back as null.
        /// </summary>
        protected override void WriteValue(XmlWriter writer, string elementName, ECKey key)
        {
            writer.WriteStartElement(elementName, ECQuery.XmlNamespace_1_0);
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

        /// <summary>
        /// Reads a key from the attributes of its element.
        /// </summary>
        protected override ECKey ReadValue(XmlReader reader)
        {
            ECKey key = new ECKey(reader.GetAttribute(XmlAttributeCCLName), reader.GetAttribute(XmlAttributeClassName), reader.GetAttribute(XmlAttributeInstanceId));
            reader.Skip();
            return key;
        }
    }
}
