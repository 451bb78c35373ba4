using System;
using System.IO;

using System.Diagnostics;

using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
	/// <summary>
	/// Makes it easy for SecondaryStorageDeclaration realizations to arrange for the k:v pairs represented by <see cref="StreamBackedDescriptor"/>
	/// instances to be properly verified whenever <see cref="ECFramework"/> requests that operation.
	/// </summary>
	public class StreamBackedDescriptorAccessor : Collections.NamedValueAccessor<StreamBackedDescriptor, StreamBackedDescriptor>
	{
		// No added behaviour; just providing the expected type bindings.
	}

	/// <summary>
	/// Represents all information needed to save file content. This class is primarily used when
	/// storing an EC-manageable file as a secondary-storages entry as part of the post
	/// creation-and-modification workflow.
	/// </summary>
	/// <seealso cref="FileBackedDescriptor"/>
	/// <seealso cref="FolderBackedDescriptor"/>
	[Serializable]
	[DebuggerDisplay( "StreamBackedDescriptor: RelativePath={RelativePath}" )]
	public class StreamBackedDescriptor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StreamBackedDescriptor"/> class using the indicated parameters.
		/// </summary>
		public StreamBackedDescriptor( System.IO.Stream stream )
		{
			// FileName stays null, ExpectedSize stays long.MinValue and LastUpdateTime stays
			// DateTime.MinValue with this constructor.
			if ( stream == null ) throw ThrowingPolicy.Apply( new ArgumentNullException( "stream" ) );

			m_stream = stream;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StreamBackedDescriptor"/> class using the indicated parameter values.
		/// </summary>
		public StreamBackedDescriptor( System.IO.Stream stream, string fileName, long expectedSize, DateTime lastUpdateTime )
		{
			// Only the stream is checked; fileName may be null and any expectedSize, negative ones
			// included, is stored as given.
			if ( stream == null ) throw ThrowingPolicy.Apply( new ArgumentNullException( "stream" ) );

			m_stream = stream;
			m_fileName = fileName;
			m_size = expectedSize;
			m_lastUpdateTime = lastUpdateTime;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StreamBackedDescriptor"/> class using the indicated parameter values.
		/// </summary>
		internal StreamBackedDescriptor()
		{ }

		/// <summary>
		/// Allows the caller to indicate what <see cref="System.IO.Stream"/> reference to use
		/// to persist the file content.
		/// </summary>
		public System.IO.Stream Stream
		{
			get { return m_stream; }
			// The setter accepts null, unlike the constructors.
			set { m_stream = value; }
		}

		/// <summary>
		/// Allows the caller to indicate what name to use when making the file content visible
		/// to others.
		/// </summary>
		public string FileName
		{
			get { return m_fileName; }
			set { m_fileName = value; }
		}

		/// <summary>
		/// Allows the caller to indicate what is the size of the stream. This is used to make decisions such as the size of a monikered
		/// section.
		/// </summary>
		/// <remarks>
		/// Indicating a ExpectedSize of <see cref="long.MinValue"/> refers to undefined size.
		/// 
		/// Note that none of the standard EC plugins uses that property. Their
		/// implementations completely ignore the value of that parameter. It is considered a 'hint' for third-party implementations.
		/// </remarks>
		public long ExpectedSize
		{
			get { return m_size; }
			set { m_size = value; }
		}

		/// <summary>
		/// Indicates whether the data in the file should be considered immutable (static everyone needing that data could afford to simply
		/// read from and transmit what (s)he read) or if the data may change over time (stated otherwise, if the information needs to be
		/// <![CDATA[<<]]>serialized>> when transiting over the network [Web Service, Remoting, etc]).
		/// </summary>
		public DateTime LastUpdateTime
		{
			get { return m_lastUpdateTime; }
			set { m_lastUpdateTime = value; }
		}

		private System.IO.Stream m_stream;
		private string m_fileName;
		/// <summary>
		/// long.MinValue marks an undefined size, so a real length of zero stays distinct from
		/// "unknown".
		/// </summary>
		private long m_size = long.MinValue;
		private DateTime m_lastUpdateTime = DateTime.MinValue;
	}
}
