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
    /// This implements a command of the Command Pattern that Removes the backing file representing the instance from the backing local or remote repository, and unlocks
    /// the instance.
    /// </summary>
    [DataContract]
    public class RemoveBackingFileOperation : PersistenceOperation
    {
		/// <summary>
		/// Leaves ignoreIfNotSupported at the base class default.
		/// </summary>
		public RemoveBackingFileOperation()
        {
        }

		public RemoveBackingFileOperation(bool ignoreIfNotSupported)
			: base(ignoreIfNotSupported)
        {
        }
    }
}
