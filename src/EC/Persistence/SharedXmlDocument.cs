using System;
using System.IO;
using System.Xml;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// An XML document kept in a file that several readers and writers share. The document is
    /// read from the file when first asked for. A change is made between <see cref="Lock"/>,
    /// which opens the file exclusively and reads it again, and <see cref="UnlockAndSave"/> or
    /// <see cref="UnlockAndRevert"/>, which release the file. Files are opened through
    /// <see cref="SharedDocument"/>, so an open that meets another holder's lock is retried
    /// before a <see cref="ECSystem.FileLockedException"/> is thrown.
    /// </summary>
    public class SharedXmlDocument
    {
        #region Fields

        private readonly string m_path;
        private readonly string m_readyToUseDocumentContent;
        private readonly FileAttributes m_attributes;
        private readonly int m_retries;

        /// <summary>
        /// The document as last read or changed; null until it is read, and after a revert.
        /// </summary>
        private XmlDocument m_document;

        /// <summary>
        /// The exclusively opened file while the document is locked; otherwise null.
        /// </summary>
        private FileStream m_lockedStream;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a document on a file, creating the file with
        /// <paramref name="initialXml"/> as its content when it does not exist.
        /// </summary>
        /// <param name="path">The full path of the file.</param>
        /// <param name="initialXml">The content of a new document.</param>
        /// <param name="attributes">The attributes the file is given whenever it is saved.</param>
        /// <param name="retries">The number of times an open that meets a lock is tried again.</param>
        public SharedXmlDocument(string path, string initialXml, FileAttributes attributes, uint retries)
            : this(path, initialXml, attributes, false, retries)
        {
        }

        /// <summary>
        /// Initializes a document on a file, creating the file with
        /// <paramref name="initialXml"/> as its content when it does not exist or when
        /// <paramref name="create"/> is true.
        /// </summary>
        /// <param name="path">The full path of the file.</param>
        /// <param name="initialXml">The content of a new document.</param>
        /// <param name="attributes">The attributes the file is given whenever it is saved.</param>
        /// <param name="create">true to replace the content of an existing file.</param>
        /// <param name="retries">The number of times an open that meets a lock is tried again.</param>
        public SharedXmlDocument(string path, string initialXml, FileAttributes attributes, bool create, uint retries)
        {
            if (path == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("path"));
            }
            if (initialXml == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("initialXml"));
            }

            m_path = path;
            m_readyToUseDocumentContent = initialXml;
            m_attributes = attributes;
            m_retries = (int)retries;

            if (create)
            {
                // The old content is replaced unread, so a damaged file can be recreated.
                m_lockedStream = OpenExclusively();
                m_document = CreateReadyToUseDocument();
                UnlockAndSave();
            }
            else if (!File.Exists(path))
            {
                // Lock creates the document when it finds the file empty; a file that another
                // writer created in the meantime is kept as it is.
                Lock();
                UnlockAndSave();
            }
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets the content a new document starts with.
        /// </summary>
        public string ReadyToUseDocumentContent
        {
            get { return m_readyToUseDocumentContent; }
        }

        /// <summary>
        /// Gets the document, reading the file the first time (and the first time after a revert).
        /// While the document is locked, changes made to it are saved by <see cref="UnlockAndSave"/>.
        /// </summary>
        /// <returns>The document.</returns>
        public XmlDocument GetDocument()
        {
            if (m_document == null)
            {
                using (FileStream stream = SharedDocument.Open(m_path, FileMode.Open, FileAccess.Read, SharedDocument.StandardTimeout, m_retries))
                {
                    m_document = ReadDocument(stream);
                }
            }
            return m_document;
        }

        /// <summary>
        /// Locks the document: opens the file exclusively, so that other readers and writers wait,
        /// and reads the document from it again, or creates it from
        /// <see cref="ReadyToUseDocumentContent"/> when the file is empty or missing. Every lock
        /// must be released by <see cref="UnlockAndSave"/> or <see cref="UnlockAndRevert"/>.
        /// </summary>
        public void Lock()
        {
            m_lockedStream = OpenExclusively();
            try
            {
                m_document = m_lockedStream.Length == 0 ? CreateReadyToUseDocument() : ReadDocument(m_lockedStream);
            }
            catch
            {
                UnlockAndRevert();
                throw;
            }
        }

        /// <summary>
        /// Writes the document to the file, gives the file its attributes and releases the lock.
        /// The lock is released even when writing fails.
        /// </summary>
        public void UnlockAndSave()
        {
            if (m_lockedStream == null)
            {
                throw ThrowingPolicy.Apply(new ProgrammerException("The document " + m_path + " must be locked before it is saved."));
            }

            try
            {
                MemoryStream content = new MemoryStream();
                m_document.Save(content);
                m_lockedStream.SetLength(0);
                content.WriteTo(m_lockedStream);
            }
            finally
            {
                m_lockedStream.Close();
                m_lockedStream = null;
            }
            File.SetAttributes(m_path, m_attributes);
        }

        /// <summary>
        /// Releases the lock without writing the file and drops the changes made to the document,
        /// which is read from the file again when next asked for. Does nothing to the file when
        /// the document is not locked.
        /// </summary>
        public void UnlockAndRevert()
        {
            if (m_lockedStream != null)
            {
                m_lockedStream.Close();
                m_lockedStream = null;
            }
            m_document = null;
        }

        #endregion

        #region Private members

        /// <summary>
        /// Opens the file for reading and writing, creating it when missing, and shares it with no one.
        /// </summary>
        private FileStream OpenExclusively()
        {
            return SharedDocument.Open(m_path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None,
                SharedDocument.StandardTimeout, m_retries, SharedDocument.StandardBuffer);
        }

        private XmlDocument CreateReadyToUseDocument()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(m_readyToUseDocumentContent);
            return document;
        }

        /// <summary>
        /// Reads a document from the current position of the stream, leaving the stream open.
        /// </summary>
        private static XmlDocument ReadDocument(Stream stream)
        {
            MemoryStream content = new MemoryStream();
            stream.CopyTo(content);
            content.Position = 0;

            XmlDocument document = new XmlDocument();
            document.Load(content);
            return document;
        }

        #endregion
    }
}
