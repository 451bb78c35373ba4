using System;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;


namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>
    /// Operation that causes the specified property's value to be updated in 
    /// input resource instance's former property's value to the specified value.
    /// <para />
    /// Unlike <see cref="RENRALIO.EC.Persistence.Operations.UpdatePropertyValueOperation"/>, 
    /// the new value does not depend on former value.
    /// <para />
    /// This is applicable to DataProperty subtypes only.
    /// </summary>
    [DataContract]
    public class SetPropertyValueOperation : PersistenceOperation
    {
        /// <summary>
        /// These readonly fields are still populated by DataContractSerializer on deserialization,
        /// because it does not run the constructor.
        /// </summary>
        [DataMember(Name = "Value")]
        private readonly object m_value;
        [DataMember(Name = "PropertyName")]
        private readonly string m_propertyName;


        /// <summary>
        /// Constructs an instance of setter DomainModel.
        /// </summary>
        /// <param name="propertyName">The DataProperty whose value is to be set.</param>
        /// <param name="value">Value which the DataProperty shall be set to.</param>
        /// <exception cref="ArgumentNullException">Either <paramref name="propertyName"/> is a null reference.</exception>
        /// <exception cref="ArgumentException">If <paramref name="propertyName"/> is an empty string.</exception>
        public SetPropertyValueOperation(string propertyName, 
                                            object value, bool ignoreIfNotSupported = false)
            : base(ignoreIfNotSupported)
        {
            // The null check comes first so that null yields ArgumentNullException. The next check
            // therefore only ever rejects the empty string.
            if (propertyName == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("propertyName"));
            if (string.IsNullOrEmpty(propertyName))
                throw ThrowingPolicy.Apply(new ArgumentException("property name must not be null or empty.", "propertyName"));

            m_propertyName = propertyName;
            // The value is not validated and may be null. Whether null is acceptable is left to
            // the provider applying the operation.
            m_value = value;
        }


        /// <summary>
        /// The value which the DataProperty shall be set to.
        /// </summary>
        public object Value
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
    }
}
