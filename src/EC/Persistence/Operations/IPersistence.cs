/*
 * Declares the exception types for persistence operations, plus one data-contract operation.
 * InsufficientPrivilegesException derives from UserFriendlyException. Every other exception
 * derives from ProgrammerException or EnvironmentalException. Each exception has message,
 * message-plus-inner and parameterless constructors, and the parameterless one passes the class
 * name as its message. Each also has a protected serialization constructor, so instances can be
 * rebuilt after serialization. ResourceException alone carries extra state, an error code, which
 * it writes and reads under one key so the code round-trips with the exception.
 * ExportBackingFileOperation carries an export path through data-contract serialization and
 * rejects a null path when constructed.
 */
using System;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence.Operations  {
    #region Checked exceptions

    /// <summary>
    /// This is the only type in the checked group, and the only one built on UserFriendlyException
    /// rather than the programmer or environmental bases used below.
    /// </summary>
    [Serializable]
    public class InsufficientPrivilegesException : UserFriendlyException  {
        /// <summary>
        /// The type name serves as the message, so an instance built without arguments still
        /// reports which exception it is.
        /// </summary>
        public InsufficientPrivilegesException() : base ("InsufficientPrivilegesException") {}
        public InsufficientPrivilegesException(string message) : base (message) {} 
        public InsufficientPrivilegesException(string message, Exception innerException) : base(message, innerException) { }

        #region Serialization
        /// <summary>
        /// Serialization constructor, chained to the base so that the base's own state is restored
        /// when a serialized instance is rebuilt.
        /// </summary>
        protected InsufficientPrivilegesException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base (serializationInfo, streamingContext) {}
        #endregion
    }

    #endregion




    #region Unchecked exceptions

    /// <summary>
    /// DuplicateInstanceException derives from ProgrammerException, while
    /// InstanceDoesNotExistException and RelationshipEndpointNotExistException below derive from
    /// EnvironmentalException, so each falls into a different base-type group for callers.
    /// </summary>
    [Serializable]
    public class DuplicateInstanceException : ProgrammerException  {
        public DuplicateInstanceException() : base ("DuplicateInstanceException") {}
        public DuplicateInstanceException(string message) : base (message) {} 
        public DuplicateInstanceException(string message, Exception innerException) : base(message, innerException) { }

        #region Serialization
        protected DuplicateInstanceException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base (serializationInfo, streamingContext) {}
        #endregion
    }


    [Serializable]
    public class InstanceDoesNotExistException : EnvironmentalException  {
        public InstanceDoesNotExistException() : base ("InstanceDoesNotExistException") {}
        public InstanceDoesNotExistException(string message) : base (message) {} 
        public InstanceDoesNotExistException(string message, Exception innerException) : base(message, innerException) { }

        #region Serialization
        protected InstanceDoesNotExistException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base (serializationInfo, streamingContext) {}
        #endregion
    }


    [Serializable]
    public class RelationshipEndpointNotExistException : EnvironmentalException  {
        public RelationshipEndpointNotExistException() : base ("RelationshipEndpointNotExistException") {}
        public RelationshipEndpointNotExistException(string message) : base (message) {} 
        public RelationshipEndpointNotExistException(string message, Exception innerException) : base(message, innerException) { }

        #region Serialization
        protected RelationshipEndpointNotExistException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base (serializationInfo, streamingContext) {}
        #endregion
    }


    /// <summary>
    /// Thrown when an operation required a lock, and didn't have one.
    /// </summary>
    [Serializable]
    public class LockRequiredException : EnvironmentalException {
        /// <summary>
        /// This type has the same constructor set as its siblings, only declared in a different
        /// order.
        /// </summary>
        public LockRequiredException(string message) : base(message) {}
        public LockRequiredException(string message, Exception innerException) : base(message, innerException) { }
        public LockRequiredException() : base("LockRequiredException") {}

        #region Serialization
        protected LockRequiredException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
        #endregion
    }


    [Serializable]
    public class SchemaNotSupportedException : EnvironmentalException  {
        public SchemaNotSupportedException(string message) : base(message) {}
        public SchemaNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
        public SchemaNotSupportedException() : base ("SchemaNotSupportedException") {}

        #region Serialization
        protected SchemaNotSupportedException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base (serializationInfo, streamingContext) {}
        #endregion
    }


    /// <summary>
    /// This exception is grouped under ProgrammerException, unlike ResourceNotExistException and
    /// ResourceRequiredException below, which are environmental.
    /// </summary>
    [Serializable]
    public class ResourceNotSupportedException : ProgrammerException  {
        public ResourceNotSupportedException(string message) : base(message) {}
        public ResourceNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
        public ResourceNotSupportedException() : base ("ResourceNotSupportedException") {}

        #region Serialization
        protected ResourceNotSupportedException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base (serializationInfo, streamingContext) {}
        #endregion
    }


    [Serializable]
    public class ResourceNotExistException : EnvironmentalException  {
        public ResourceNotExistException(string message) : base(message) {}
        public ResourceNotExistException(string message, Exception innerException) : base(message, innerException) { }
        public ResourceNotExistException() : base ("ResourceNotExistException") {}

        #region Serialization
        protected ResourceNotExistException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base (serializationInfo, streamingContext) {}
        #endregion
    }


    [Serializable]
    public class ResourceRequiredException : EnvironmentalException  {
        public ResourceRequiredException(string message) : base(message) {}
        public ResourceRequiredException(string message, Exception innerException) : base(message, innerException) { }
        public ResourceRequiredException() : base ("ResourceRequiredException") {}

        #region Serialization
        protected ResourceRequiredException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base (serializationInfo, streamingContext) {}
        #endregion
    }


    [Serializable]
    public class ResourceException : EnvironmentalException  {
        #region Instance variables
        /// <summary>
        /// The field stays null whenever a constructor without an errorCode argument is used, and
        /// that null is serialized and restored as it is.
        /// </summary>
        private string m_errorCode;
        #endregion

        public ResourceException(string errorCode, string message) : base(message) { m_errorCode = errorCode; }
        public ResourceException(string errorCode, string message, Exception innerException) : base(message, innerException) { m_errorCode = errorCode; }
        public ResourceException(string message) : base(message) {}
        public ResourceException(string message, Exception innerException) : base(message, innerException) { }
        public ResourceException() : base ("ResourceException") {}
        /// <summary>
        /// Wraps an inner exception, passing a null message to the base and leaving the error code
        /// unset.
        /// </summary>
        public ResourceException(Exception innerException) : base (null, innerException) {}

        #region Serialization
        protected ResourceException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base (serializationInfo, streamingContext) {
            // Reads the same "errorCode" key that GetObjectData writes; SerializationInfo.GetValue
            // throws a SerializationException if the key is absent, so the two names must stay
            // identical.
            m_errorCode = (string) serializationInfo.GetValue("errorCode", typeof(string));
        }
        /// <summary>
        /// Without this override, only the base exception's data would be serialized and the error
        /// code would be lost.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("errorCode", m_errorCode);
            base.GetObjectData(info, context);
        }
        #endregion

        #region Properties
            /// <summary>
            /// The setter lets a handler attach or replace the code after construction, and
            /// whatever value it holds at serialization time is what GetObjectData writes.
            /// </summary>
            public string ErrorCode {
                get { return m_errorCode; }
                set { m_errorCode = value; }
            }
        #endregion
    }


    [Serializable]
    public class OperationFailedException : EnvironmentalException  {
        public OperationFailedException(string message) : base(message) {}
        public OperationFailedException(string message, Exception innerException) : base(message, innerException) { }
        public OperationFailedException() : base ("OperationFailedException") {}

        #region Serialization
        protected OperationFailedException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base (serializationInfo, streamingContext) {}
        #endregion
    }

    #endregion


    #region Operations

    /// <summary>
    /// Under DataContract, only members marked DataMember are serialized, so this operation's only
    /// contract member of its own is the export path.
    /// </summary>
    [DataContract]
    public class ExportBackingFileOperation : PersistenceOperation {

        #region Instance variables
        /// <summary>
        /// The explicit Name fixes the serialized name as "ExportPath" independently of the field
        /// name, so renaming the field leaves existing data readable.
        /// </summary>
        [DataMember(Name="ExportPath")]
        private string m_exportPath;
        #endregion

        #region Properties
            /// <summary>
            /// The property is read-only, so the path is set only by the constructor or by
            /// deserialization.
            /// </summary>
            public string ExportPath {
                get { return m_exportPath; }
            }
        #endregion

        #region Construction
        /// <summary>
        /// Defaults ignoreIfNotSupported to false and delegates to the two-argument constructor,
        /// which passes the flag to the PersistenceOperation base.
        /// </summary>
        public ExportBackingFileOperation(string exportPath) : this(exportPath, false) {}
        public ExportBackingFileOperation(string exportPath, bool ignoreIfNotSupported) : base(ignoreIfNotSupported) {
            // Only null is rejected, so an empty string passes. What gets thrown is the value
            // returned by ThrowingPolicy.Apply for the ArgumentNullException.
            // DataContractSerializer does not run constructors, so a deserialized instance skips
            // this check.
            if (exportPath == null)                           { throw ThrowingPolicy.Apply(new ArgumentNullException("exportPath"));   }
            m_exportPath = exportPath;
        }
        #endregion

    }

    #endregion
}
