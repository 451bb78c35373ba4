using System;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
	/// <summary>
	/// Thrown when an operation on a file resource meets an instance that carries no
	/// <see cref="FileBackedDescriptor"/>.
	/// </summary>
	[Serializable]
	public class FileBackedDescriptorMissingException : ProgrammerException
	{
		public FileBackedDescriptorMissingException(string message) : base(message) {}

		protected FileBackedDescriptorMissingException (
			SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext) {}
	}

	/// <summary>
	/// Thrown when an operation on a folder resource meets an instance that carries no
	/// <see cref="FolderBackedDescriptor"/>.
	/// </summary>
	[Serializable]
	public class FolderBackedDescriptorMissingException : ProgrammerException
	{
		public FolderBackedDescriptorMissingException(string message) : base(message) {}

		protected FolderBackedDescriptorMissingException (
			SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext) {}
	}

	/// <summary>
	/// Thrown when an operation that needs the lock state of an instance meets an instance that
	/// carries no <see cref="LockDescriptor"/>.
	/// </summary>
	[Serializable]
	public class LockDescriptorMissingException : ProgrammerException
	{
		public LockDescriptorMissingException(string message) : base(message) {}

		protected LockDescriptorMissingException (
			SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext) {}
	}

	/// <summary>
	/// Thrown when a hash is asked of a resource that cannot be hashed, such as a folder.
	/// </summary>
	[Serializable]
	public class HashNotSupportedException : ProgrammerException
	{
		public HashNotSupportedException(string message) : base(message) {}

		protected HashNotSupportedException (
			SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext) {}
	}
}
