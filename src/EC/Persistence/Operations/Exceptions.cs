/*
 * Declares two serializable exception types for persistence operations: one derived from Exception
 * for a cancelled file transfer, and one derived from UserFriendlyException for an instance that
 * is already locked. Each forwards its message, inner-exception, parameterless and serialization
 * constructors unchanged to its base class.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence.Operations
{
    [Serializable]
    public class FileTransferCancelException : Exception
    {
        public FileTransferCancelException(string message)
           : base(message)
        {
        }
        public FileTransferCancelException(string message, Exception innerException)
           : base(message, innerException)
        {
        }
        public FileTransferCancelException()
           : base()
        {
        }
        protected FileTransferCancelException(SerializationInfo serializationInfo, StreamingContext streamingContext)
           : base(serializationInfo, streamingContext)
        {
        }
    }

    [Serializable]
    public class InstanceAlreadyLockedException : UserFriendlyException
    {
        public InstanceAlreadyLockedException(string message)
           : base(message)
        {
        }
        public InstanceAlreadyLockedException(string message, Exception innerException)
           : base(message, innerException)
        {
        }
        /// <summary>
        /// Unlike the cancel exception's parameterless constructor, this one passes the class name
        /// as a fixed message instead of leaving the base default.
        /// </summary>
        public InstanceAlreadyLockedException()
           : base("InstanceAlreadyLockedException")
        {
        }
        /// <summary>
        /// Used when a serialized instance is rebuilt; the type adds no fields, so the base
        /// restores all state.
        /// </summary>
        protected InstanceAlreadyLockedException(SerializationInfo serializationInfo, StreamingContext streamingContext)
           : base(serializationInfo, streamingContext)
        {
        }
    }
}
