// Part of the stand-in repository plug-in: copies a document's backing file into the connection's working directory.
using System.IO;
using RENRALIO.CCLObj.Instance;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.EC.Persistence.Operations;

namespace StandInRepository
{
    /// <summary>
    /// Retrieves the backing file of a document of a repository into the working directory. The
    /// local file may be changed only while its user holds the document's lock, so the product
    /// leaves it read-only otherwise.
    /// </summary>
    internal class StandInFileRetrievalController : FileResourceRetrievalController
    {
        private readonly RepositoryStore m_store;
        private readonly StoredInstance m_stored;
        private readonly bool m_obtainingLock;

        /// <summary>
        /// Creates the controller for a document whose file and lock descriptors are set.
        /// </summary>
        /// <param name="instance">The document being retrieved.</param>
        /// <param name="resourceManager">The file resource manager of the connection.</param>
        /// <param name="operation">The retrieve operation.</param>
        /// <param name="store">The repository holding the document.</param>
        /// <param name="stored">The document as the repository holds it.</param>
        /// <param name="obtainingLock">Whether the operations retrieving the file obtain its lock.</param>
        internal StandInFileRetrievalController(ICCLInstance instance, FileResourceManager resourceManager, RetrieveBackingFileOperation operation,
            RepositoryStore store, StoredInstance stored, bool obtainingLock)
            : base(instance, resourceManager, operation)
        {
            m_store = store;
            m_stored = stored;
            m_obtainingLock = obtainingLock;
        }

        /// <summary>
        /// Gets true: the local file may be changed only under the document's lock.
        /// </summary>
        public override bool InstanceRequiresLockForLocalFileModifications
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether the operations retrieving the file obtain its lock.
        /// </summary>
        public override bool ObtainingLockDuringRetrieval
        {
            get { return m_obtainingLock; }
        }

        /// <summary>
        /// Copies the repository's file over the local one when asked to, and records the local
        /// file as synchronized with the repository's file time.
        /// </summary>
        public override void DoRetrieveFile(bool transferFile)
        {
            if (transferFile)
            {
                string localPath = ResourceManager.GetFileLocation(Instance);
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                if (File.Exists(localPath))
                {
                    File.SetAttributes(localPath, FileAttributes.Normal);
                }
                File.Copy(m_store.GetFullFilePath(m_stored), localPath, true);
            }
            ResourceManager.SetAsSynchronizedWithRepository(Instance, StandInPlugin.ID, FileDescriptor.RelativePath, m_store.GetFileTime(m_stored), transferFile);
        }
    }
}
