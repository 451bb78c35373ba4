using System;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;


namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>
    /// Operation that causes the specified property's value to be updated in 
    /// input resource instance's former property's value to the specified value.
    /// <para />
    /// Unlike <see cref="RENRALIO.EC.Persistence.Operations.SetPropertyValueOperation"/>,
    /// the new value depends on the former value via specified <see cref="UpdatePropertyValueOperator"/>
    /// mathemetical operator.
    /// <para />
    /// This is applicable to NumericSymbolicDataProperty.
    /// </summary>
    [DataContract]
    public class UpdatePropertyValueOperation : PersistenceOperation
    {
        /// <summary>
        /// These readonly fields are still populated by DataContractSerializer on deserialization,
        /// because it does not run the constructor.
        /// </summary>
        [DataMember(Name = "Operator")]
        private readonly UpdatePropertyValueOperator m_operator;
        [DataMember(Name = "Value")]
        private readonly double m_value;
        [DataMember(Name = "PropertyName")]
        private readonly string m_propertyName;


        /// <summary>
        /// Constructs an instance of setter DomainModel.
        /// </summary>
        /// <param name="propertyName">The DataProperty whose value is to be set.</param>
        /// <param name="operatorToApply">Mathematical operator that determines the new value from the current value.</param>
        /// <param name="value">Value which the DataProperty shall be set to.</param>
        /// <exception cref="ArgumentNullException">Either <paramref name="propertyName"/> is a null reference.</exception>
        /// <exception cref="ArgumentException">If <paramref name="propertyName"/> is an empty string.</exception>
        public UpdatePropertyValueOperation(string propertyName,
                                            UpdatePropertyValueOperator operatorToApply,
                                            double value, bool ignoreIfNotSupported = false)
            : base(ignoreIfNotSupported)
        {
            // The null check comes first so that null yields ArgumentNullException. The next check
            // therefore only ever rejects the empty string.
            if (propertyName == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("propertyName"));
            if (string.IsNullOrEmpty(propertyName))
                throw ThrowingPolicy.Apply(new ArgumentException("property name must not be null or empty.", "propertyName"));

            m_propertyName = propertyName;
            m_operator = operatorToApply;
            // Any double is accepted here, including 0, NaN and infinities. No range check is
            // applied before Apply uses the value.
            m_value = value;
        }


        /// <summary>
        /// What mathematical operator causes the new value to be determined, based on current
        /// value.
        /// </summary>
        public UpdatePropertyValueOperator Operator
        {
            get { return m_operator; }
        }

        /// <summary>
        /// Value which shall participate in the mathematical operation, with existing value as left
        /// hand side value.
        /// </summary>
        public double Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// The DataProperty whose value is to be set.
        /// </summary>
        public string PropertyName
        {
            get { return m_propertyName; }
        }

        #region Helper logic

        /// <summary>
        /// Applies this setter's operator and value with specified value as left hand side value.
        /// </summary>
        /// <param name="value">Left hand side value in operation.</param>
        /// <returns>Result of operation.</returns>
        public double Apply(double value)
        {
            // The current value is always the left operand. For example, with Subtract and Value
            // 3, Apply(10) returns 7; with Divide and Value 4, Apply(10) returns 2.5.
            switch(Operator)
            {
                case UpdatePropertyValueOperator.Add:
                    return value + Value;
                case UpdatePropertyValueOperator.Subtract:
                    return value - Value;
                case UpdatePropertyValueOperator.Multiply:
                    return value * Value;
                case UpdatePropertyValueOperator.Divide:
                    // This is double division, so a Value of 0 does not throw. Apply(10) gives
                    // positive infinity, and Apply(0) gives NaN.
                    return value / Value;
                default:
                    // An enum value outside the four handled operators, such as one produced by a
                    // cast or by deserialization, reaches this branch and throws.
                    throw ThrowingPolicy.Apply(new ProgrammerException("Unknown operator encountered: " + Operator));
            }
       }

        #endregion
    }
}
