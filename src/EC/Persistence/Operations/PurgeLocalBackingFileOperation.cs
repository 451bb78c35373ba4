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
    /// This implements a command of the Command Pattern that purges the local backing file of the instance,
    /// optionally backing up local changes and purging backups.
    /// </summary>
    [DataContract]
    public class PurgeLocalBackingFileOperation : PersistenceOperation
    {
		/// <summary>
		/// The initializers give true only for objects built in code; a deserialized message that
		/// lacks a member gets false.
		/// </summary>
		[DataMember(Name = "PurgeBackups")]
		private bool m_purgeBackups = true;

		[DataMember(Name = "BackupLocalChanges")]
		private bool m_backupLocalChanges = true;

		/// <summary>
		/// Defaults: ignore where not supported, back up local changes and purge backups.
		/// </summary>
		public PurgeLocalBackingFileOperation()
			: base(true)
		{
		}

		public PurgeLocalBackingFileOperation(bool backupLocalChanges,
											  bool purgeBackups,
											  bool ignoreIfNotSupported)
			: base(ignoreIfNotSupported)
		{
			m_backupLocalChanges = backupLocalChanges;
			m_purgeBackups = purgeBackups;
		}

		public bool PurgeBackups
		{
			get { return m_purgeBackups; }
		}

		public bool BackupLocalChanges
		{
			get { return m_backupLocalChanges; }
		}

    }
}
