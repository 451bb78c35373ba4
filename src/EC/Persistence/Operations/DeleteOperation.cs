using System.Linq;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.EC.Persistence.ServiceModel;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>
    /// This implements a command of the Command Pattern that deletes the instance from the repository.
    /// </summary>
    [DataContract]
    public class DeleteOperation : PersistenceOperation
    {
        /// <summary>
        /// Unlike the change tracking commands, this constructor leaves the choice of
        /// ignoreIfNotSupported to the base class default.
        /// </summary>
        public DeleteOperation()
        {
        }

        public DeleteOperation(bool ignoreIfNotSupported)
            : base(ignoreIfNotSupported)
        {
        }
    }
}
