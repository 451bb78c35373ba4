/*
 * A serializable persistence operation that, besides the base class's ignore-if-not-supported
 * flag, carries three read-only settings: a conflict-handling value, whether to back up before
 * overwriting, and whether to ignore instances that are not file backed.
 */
using System.Linq;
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
    /// This implements a command of the Command Pattern that retrieves a file representing the instance, either locally or the working copy from the LifeCycle  server, and locks
    /// the instance.
    /// </summary>
    [DataContract]
    public class RetrieveBackingFileOperation : PersistenceOperation
    {
		[DataMember(Name = "ConflictHandling")]
		private ResourceConflictHandling m_conflictHandling;

		/// <summary>
		/// Defaults to true when built in code; DataContractSerializer does not run field
		/// initializers, so a deserialized instance whose data lacks this member holds false.
		/// </summary>
		[DataMember(Name = "BackupBeforeOverwrite")]
		private bool m_backupBeforeOverwrite = true;

		[DataMember(Name = "IgnoreIfNotFileBacked")]
		private bool m_ignoreIfNotFileBacked;

        /// <summary>
        /// Passes no flag, so the base's parameterless constructor runs; conflict handling stays at
        /// the enum's default value.
        /// </summary>
        public RetrieveBackingFileOperation()
        {
        }

		/// <summary>
		/// Leaves IgnoreIfNotFileBacked false; the four-argument overload sets it.
		/// </summary>
		public RetrieveBackingFileOperation(ResourceConflictHandling conflictHandling, 
											bool backupBeforeOverwrite,
											bool ignoreIfNotSupported)
            : base(ignoreIfNotSupported)
        {
            m_conflictHandling = conflictHandling;
    		m_backupBeforeOverwrite = backupBeforeOverwrite;
		}

		public RetrieveBackingFileOperation(ResourceConflictHandling conflictHandling,
											bool backupBeforeOverwrite,
											bool ignoreIfNotSupported,
											bool ignoreIfNotFileBacked)
			: base(ignoreIfNotSupported)
		{
			m_conflictHandling = conflictHandling;
			m_backupBeforeOverwrite = backupBeforeOverwrite;
			m_ignoreIfNotFileBacked = ignoreIfNotFileBacked;
		}

		public ResourceConflictHandling ConflictHandling
		{
			get { return m_conflictHandling; }
		}

		public bool BackupBeforeOverwrite
		{
			get { return m_backupBeforeOverwrite; }
		}

		public bool IgnoreIfNotFileBacked
		{
			get { return m_ignoreIfNotFileBacked; }
		}

    }
}
