using System;

using System.Diagnostics;

using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
	/// <summary>
	/// Represents all information needed to save file content. This class is primarily used when
	/// storing an EC-manageable file as a secondary-storages entry as part of the post
	/// creation-and-modification workflow.
	/// </summary>
	/// <seealso cref="StreamBackedDescriptor"/>
	/// <seealso cref="FolderBackedDescriptor"/>
	[Serializable]
	[DebuggerDisplay( "FolderBackedDescriptor: RelativePath={RelativePath}" )]
	public class FolderBackedDescriptor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FolderBackedDescriptor"/> class using the indicated parameter values.
		/// </summary>
		public FolderBackedDescriptor( string path )
		{
			// Only null is rejected; an empty path is stored as given.
			if ( path == null ) throw ThrowingPolicy.Apply( new ArgumentNullException( "path" ) );

			m_relativePath = path;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FolderBackedDescriptor"/> class using the indicated parameter values.
		/// </summary>
		internal FolderBackedDescriptor()
		{}

		/// <summary>
		/// Indicates the relative path pointing to the folder to consider.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If relative, this path is interpreted to be relative to the <see cref="SecondaryStorageArea.RootFolder"/> hosting this file.
		/// </para>
		/// <para>
		/// If absolute, the indicated path must be located under the root folder of the <see cref="SecondaryStorageArea">secondary storage area</see>
		/// and is interpreted relative to that root folder.
		/// </para>
		/// </remarks>
		public string RelativePath
		{
			get { return m_relativePath; }
			// The setter skips the constructor's null check, so RelativePath may be null
			// afterwards, and also on instances made by the internal constructor.
			set { m_relativePath = value; }
		}

		private string m_relativePath;
	}
}
