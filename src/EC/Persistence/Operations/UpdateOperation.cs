using System.Runtime.Serialization;


namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>
    /// Operation related to updation of a input resource instance into its repository.
    /// </summary>
    [DataContract]
    public class UpdateOperation : PersistenceOperation
    {
        /// <summary>
        /// The fixed DataMember name keeps the serialized contract stable if the field is renamed.
        /// The default of false means relation instances are not updated.
        /// </summary>
        [DataMember(Name = "InsertOrUpdateRelatedInstances")]
        private bool m_insertOrUpdateRelatedInstances = false;


        /// <summary>
        /// Constructs a default update operation.
        /// <para />
        /// Basic form of this type does not insert only instances of relations between
        /// respective input resource and other resources.
        /// </summary>
        public UpdateOperation()
        {
        }

        /// <summary>
        /// Constructs an update operation.
        /// <para />
        /// Basic form of this type does not insert only instances of relations between
        /// respective input resource and other resources.
        /// </summary>
        public UpdateOperation(bool ignoreIfNotSupported)
            : base(ignoreIfNotSupported)
        {

        }

        /// <summary>
        /// Whether existing relation instances related to input resource should be
        /// updated (if exist), in addition to creating new relation instances (if
        /// they do not exist already).
        /// <para />
        /// This will degrade performance of update considerably, and therefore this should not be enabled
        /// unless updation/replacement of existing relation instances is absolutely required.
        /// </summary>
        public bool InsertOrUpdateRelatedInstances
        {
            // Update is a single static instance shared by every caller. Setting this on
            // PersistenceOperation.Update affects all users, so construct a new UpdateOperation to
            // change it locally.
            get { return m_insertOrUpdateRelatedInstances; }
            set { m_insertOrUpdateRelatedInstances = value; }
        }
    }
}
