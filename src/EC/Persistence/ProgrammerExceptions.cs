/*
 * Defines the exception types thrown by the persistence layer. PolymorphismHelperException derives
 * from ProgrammerException and the other types from EnvironmentalException. Each offers the usual
 * constructor set, including a protected one that rebuilds the exception from serialized data.
 * SchemaAlreadyExistsException also carries the full name of the existing schema, which
 * GetObjectData writes and the serialization constructor reads back under the same key.
 */
using System;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
	#region General Exceptions

	[Serializable]
	public class PolymorphismHelperException : ProgrammerException
	{
		public PolymorphismHelperException() {}
		public PolymorphismHelperException(string message) : base(message) {}

		public PolymorphismHelperException(string message,
			Exception innerException) : base(message, innerException) {}

		/// <summary>
		/// Used when a serialized exception is turned back into an object, so the base class can
		/// restore its message and inner exception; the other classes keep the same constructor for
		/// the same reason.
		/// </summary>
		protected PolymorphismHelperException (
			SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext) {}
	}

	[Serializable]
	public class RepositoryStandardClassesException : EnvironmentalException
	{
		public RepositoryStandardClassesException() {}
		public RepositoryStandardClassesException(string message) : base(message) {}

		public RepositoryStandardClassesException(string message,
			Exception innerException) : base(message, innerException) {}

		protected RepositoryStandardClassesException (
			SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext) {}
	}

	[Serializable]
	public class StandardFilePropertyException : EnvironmentalException
	{
		public StandardFilePropertyException() {}
		public StandardFilePropertyException(string message) : base(message) {}

		public StandardFilePropertyException(string message,
			Exception innerException) : base(message, innerException) {}

		protected StandardFilePropertyException (
			SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext) {}
	}

	[Serializable]
	public class StandardFolderPropertyException : EnvironmentalException
	{
		public StandardFolderPropertyException() {}
		public StandardFolderPropertyException(string message) : base(message) {}

		public StandardFolderPropertyException(string message,
			Exception innerException) : base(message, innerException) {}

		protected StandardFolderPropertyException (
			SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext) {}
	}

	[Serializable]
	public class StandardPropertyException : EnvironmentalException
	{
		public StandardPropertyException() {}
		public StandardPropertyException(string message) : base(message) {}

		public StandardPropertyException(string message,
			Exception innerException) : base(message, innerException) {}

		protected StandardPropertyException (
			SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext) {}
	}

	[Serializable]
	public class SchemaAlreadyExistsException : EnvironmentalException
	{
		/// <summary>
		/// Set only by the single-string constructor or by deserialization; the other constructors
		/// leave it null.
		/// </summary>
		private	string	m_existingSchemaFullName;

		public SchemaAlreadyExistsException() {}

		public SchemaAlreadyExistsException(string message,
			Exception innerException) : base(message, innerException) {}

		/// <summary>
		/// The lone string here is the schema name, not a message, so the exception's message comes
		/// from the parameterless base constructor.
		/// </summary>
		public SchemaAlreadyExistsException(string existingSchemaFullName)
		{
			m_existingSchemaFullName = existingSchemaFullName;
		}

		protected SchemaAlreadyExistsException (
			SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
			// The key must match the one written in GetObjectData; if either is renamed, the name
			// no longer survives a serialize and deserialize round trip.
			m_existingSchemaFullName = (string) serializationInfo.GetValue(
				"existingSchemaFullName", typeof(string));
		}

		public override void GetObjectData (
			SerializationInfo info, StreamingContext context)
		{
			// Stores the schema name alongside the data the base class adds next; a null name is
			// written as null.
			info.AddValue("existingSchemaFullName", ExistingSchemaFullName);

			base.GetObjectData(info, context);
		}

		public string ExistingSchemaFullName
		{
			get { return m_existingSchemaFullName; }
		}
	}

	#endregion
}
