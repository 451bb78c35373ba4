using System.Runtime.Serialization;


namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>
    /// Operation related to a refresh of an input resource instance with values from its information source.
    /// </summary>
    [DataContract]
    public class RefreshInstanceOperation : PersistenceOperation
    {
        /// <summary>
        /// Constructs a default refresh operation.
        /// <para />
        /// Usually, a refresh operation results in all possible properties of input instance being overwritten
        /// with persistent values. However, if <see cref="VersioningDomain.RetainChangeTrackedProperties"/> is
        /// enabled, then only unlocked values CAN be overwritten by provider (subject to change).
        /// </summary>
        public RefreshInstanceOperation()
        {
        }
    }
}
