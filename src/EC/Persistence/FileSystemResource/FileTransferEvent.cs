using System;

using RENRALIO.Exceptions;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Session;


namespace RENRALIO.EC.Persistence.FileSystemResource
{
    /// <summary>
    /// Base event type for events dealing with file transfer progress.
    /// </summary>
    public abstract class FileTransferEvent : ECEvent
    {
        /// <summary>
        /// Unique identifier for the event application type.
        /// </summary>
        [CLSCompliant(false)]
        public static readonly string APPLICATION = typeof(FileTransferEvent).FullName;


        /// <summary>
        /// Constructs an instance of DomainModel.
        /// </summary>
        protected FileTransferEvent()
        {
        }

        /// <summary>
        /// Unique identifier for the event application type.
        /// </summary>
        public override string Application
        {
            // All transfer events share this one application identifier, the full type name of
            // FileTransferEvent. Subclasses are told apart only by EventCode: 0 for started, 1 for
            // in progress, 2 for ended.
            get { return APPLICATION; }
        }
    }


    /// <summary>
    /// Broadcast to session to indicate that a file transfer has been started.
    /// </summary>
    public class TransferStartedEvent : FileTransferEvent
    {
        /// <summary>
        /// Event code constant.
        /// </summary>
        [CLSCompliant(false)]
        public const int EVENTCODE = 0;

        private ECSession m_session;
        private string m_providerID;
        private string m_fileName;
        /// <summary>
        /// The file size is an int, so the largest size that can be reported is 2,147,483,647
        /// bytes.
        /// </summary>
        private int m_fileSize;
        private int m_threadID;
        /// <summary>
        /// The transfer type is not range-checked. Only 0 (upload) and 1 (download) carry a
        /// documented meaning.
        /// </summary>
        private int m_transferType;

        /// <summary>
        /// Event code.
        /// </summary>
        public override int EventCode
        {
            // These event codes must stay distinct across the three subclasses, because they share
            // one Application value.
            get { return EVENTCODE; }
        }

        /// <summary>
        /// Constructs an instance of DomainModel.
        /// </summary>
        /// <param name="session">Session associated for the file transfer thread.</param>
        /// <param name="providerID">Provider from which the file transfer originated.</param>
        /// <param name="fileName">File that is to be transferred.</param>
        /// <param name="fileSize">File size of the file that is to be transferred.</param>
        /// <param name="threadID">Identifier for transfer thread.</param>
        /// <param name="transferType">Transfer mode; 0 -> upload, 1 -> download.</param>
        public TransferStartedEvent(ECSession session,
                                    string providerID,
                                    string fileName,
                                    int fileSize,
                                    int threadID,
                                    int transferType)
        {
            if (session == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("session"));

            if (providerID == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("providerID"));

            // Only null is rejected. An empty file name or provider ID is accepted.
            if (fileName == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("fileName"));

            m_session = session;
            m_providerID = providerID;
            m_fileName = fileName;
            m_fileSize = fileSize;
            m_threadID = threadID;
            m_transferType = transferType;
        }

        /// <summary>
        /// Session associated for the file transfer thread.
        /// </summary>
        public ECSession Session
        {
            get { return m_session; }
        }

        /// <summary>
        /// Originated file transfer from provider
        /// </summary>
        public string ProviderID
        {
            get { return m_providerID; }
        }

        /// <summary>
        /// File that is to be transferred.
        /// </summary>
        public string FileName
        {
            get { return m_fileName; }
        }

        /// <summary>
        /// File size of the file that is to be transferred.
        /// </summary>
        public int FileSize
        {
            get { return m_fileSize; }
        }

        /// <summary>
        /// Identifier for transfer thread.
        /// </summary>
        public int ThreadID
        {
            get { return m_threadID; }
        }

        /// <summary>
        /// Transfer mode; 0 -> upload, 1 -> download.
        /// </summary>
        public int TransferType
        {
            get { return m_transferType; }
        }
    }


    /// <summary>
    /// Broadcast to session to indicate that a file transfer is in progress.
    /// </summary>
    public class TransferInProgressUpdateEvent : FileTransferEvent
    {
        /// <summary>
        /// Event code constant.
        /// </summary>
        [CLSCompliant(false)]
        public const int EVENTCODE = 1;

        private ECSession m_session;
        /// <summary>
        /// Progress is derived from these two values. For example, 512 bytes transferred of a
        /// 2048-byte file is 25%. A file size of 0 must be guarded against before dividing.
        /// </summary>
        private int m_fileSize;
        private int m_bytesTransfered;
        private int m_threadID;
        private string m_statusMessage;


        /// <summary>
        /// Event code.
        /// </summary>
        public override int EventCode
        {
            get { return EVENTCODE; }
        }

        /// <summary>
        /// Constructs an instance of DomainModel.
        /// </summary>
        /// <param name="session">Session associated for the file transfer thread.</param>
        /// <param name="fileSize">File size of the file that is to be transferred.</param>
        /// <param name="bytesTransfered">Number of bytes transferred so far.</param>
        /// <param name="threadID">Identifier for transfer thread.</param>
        /// <param name="statusMsg">Localized status message about the thread.</param>
        public TransferInProgressUpdateEvent(ECSession session,
                                             int fileSize,
                                             int bytesTransfered,
                                             int threadID,
                                              string statusMsg)
        {
            // Only the session is validated. The status message may be null, and the sizes may be
            // any int, including negative values.
            if (session == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("session"));

            m_session = session;
            m_fileSize = fileSize;
            m_bytesTransfered = bytesTransfered;
            m_threadID = threadID;
            m_statusMessage = statusMsg;
        }

        /// <summary>
        /// Session associated for the file transfer thread.
        /// </summary>
        public ECSession Session
        {
            get { return m_session; }
        }

        /// <summary>
        /// File size of the file that is to be transferred.
        /// </summary>
        public int FileSize
        {
            get { return m_fileSize; }
            // FileSize and BytesTransfered are settable, so one instance can be updated and
            // re-broadcast for successive progress steps. ThreadID and the session stay fixed.
            set { m_fileSize = value; }
        }

        /// <summary>
        /// Number of bytes transferred so far.
        /// </summary>
        public int BytesTransfered
        {
            get { return m_bytesTransfered; }
            // Nothing keeps BytesTransfered within 0..FileSize. Consumers that compute a
            // percentage should clamp the result.
            set { m_bytesTransfered = value; }
        }

        /// <summary>
        /// Identifier for transfer thread.
        /// </summary>
        public int ThreadID
        {
            get { return m_threadID; }
        }

        /// <summary>
        /// Localized status message about the thread.
        /// </summary>
        public string StatusMessage
        {
            get { return m_statusMessage; }
        }
    }


    /// <summary>
    /// Broadcast to session to indicate that a file transfer has ended.
    /// </summary>
    public class TransferEndedEvent : FileTransferEvent
    {
        /// <summary>
        /// Event code constant.
        /// </summary>
        [CLSCompliant(false)]
        public const int EVENTCODE = 2;

        private ECSession m_session;
        private int m_threadID;
        /// <summary>
        /// A negative result code means failure. The error message is not validated and may be
        /// null, even on failure.
        /// </summary>
        private int m_resultCode;
        private string m_errorMessage;


        /// <summary>
        /// Event code.
        /// </summary>
        public override int EventCode
        {
            get { return EVENTCODE; }
        }

        /// <summary>
        /// Constructs an instance of DomainModel.
        /// </summary>
        /// <param name="session">Session associated for the file transfer thread.</param>
        /// <param name="threadID">Identifier for transfer thread.</param>
        /// <param name="resultCode">Indicates the result of execution. Success or Fail.</param>
        /// <param name="errorMessage">Associated error message if failed.</param>
        public TransferEndedEvent(ECSession session, int threadID, int resultCode, string errorMessage)
        {
            // Only the session is validated. The thread ID links this event to the earlier started
            // and in-progress events for the same transfer.
            if (session == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("session"));

            m_session = session;
            m_threadID = threadID;
            m_resultCode = resultCode;
            m_errorMessage = errorMessage;
        }

        /// <summary>
        /// Session associated for the file transfer thread.
        /// </summary>
        public ECSession Session
        {
            get { return m_session; }
        }

        /// <summary>
        /// Identifier for transfer thread.
        /// </summary>
        public int ThreadID
        {
            get { return m_threadID; }
        }

        /// <summary>
        /// Whether execution succeded or failed (negative).
        /// </summary>
        public int ResultCode
        {
            get { return m_resultCode; }
        }

        /// <summary>
        /// Error message if failed.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_errorMessage; }
        }
    }
}
