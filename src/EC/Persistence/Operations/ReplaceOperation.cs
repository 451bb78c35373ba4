using System.Runtime.Serialization;


namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>
    /// Operation related to replacement of existing value for an input resource instance in its repository.
    /// </summary>
    [DataContract]
    public class ReplaceOperation : PersistenceOperation
    {
        /// <summary>
        /// Constructs a default version of replace operation.
        /// </summary>
        public ReplaceOperation()
        {
        }

        /// <summary>
        /// Constructs a version of replace operation.
        /// </summary>
        public ReplaceOperation(bool ignoreIfNotSupported)
            : base(ignoreIfNotSupported)
        {

        }
    }
}
