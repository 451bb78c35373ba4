/*
 * A serializable persistence operation that holds no fields; apart from its type, it carries only
 * the base class's ignore-if-not-supported flag.
 */
using System.Security.Principal;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;

using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.ECSystem;
using RENRALIO.EC.Persistence.ServiceModel;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>
    /// This implements a command of the Command Pattern that resumes change tracking.
    /// </summary>
    [DataContract]
    public class ResumeChangeTrackedOperation : PersistenceOperation
    {
        /// <summary>
        /// Defaults the flag to true, matching the one-argument constructor called with true.
        /// </summary>
        public ResumeChangeTrackedOperation()
            : base(true)
        {
        }

        /// <summary>
        /// Forwards the caller's choice unchanged.
        /// </summary>
        public ResumeChangeTrackedOperation(bool ignoreIfNotSupported)
            : base(ignoreIfNotSupported)
        {
        }
    }
}
