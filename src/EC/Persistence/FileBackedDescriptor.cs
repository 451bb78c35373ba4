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
	[DebuggerDisplay( "FileBackedDescriptor: RelativePath={RelativePath}" )]
	public class FileBackedDescriptor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FileBackedDescriptor"/> class using the indicated parameter values.
		/// </summary>
		public FileBackedDescriptor( string path )
		{
			// Only null is rejected; an empty string is accepted and stored as the relative path.
			if ( path == null ) throw ThrowingPolicy.Apply( new ArgumentNullException( "path" ) );

			// PluginID stays null and LastUpdateTime stays at DateTime.MinValue when this
			// constructor is used.
			m_relativePath = path;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FileBackedDescriptor"/> class using the indicated parameter values.
		/// </summary>
		public FileBackedDescriptor( string pluginID, string path, DateTime lastUpdateTime )
		{
			// Path is checked before pluginID, so when both are null the exception names "path".
			if ( path == null ) throw ThrowingPolicy.Apply( new ArgumentNullException( "path" ) );
			if ( pluginID == null ) throw ThrowingPolicy.Apply( new ArgumentNullException( "pluginID" ) );

			// Any DateTime is accepted for lastUpdateTime, including MinValue, which is also the
			// default when unset.
			m_pluginId = pluginID;
			m_relativePath = path;
			m_lastUpdateTime = lastUpdateTime;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FileBackedDescriptor"/> class using the indicated parameter values.
		/// </summary>
		internal FileBackedDescriptor()
		{}

		/// <summary>
		/// Indicates, when necessary, the name of the plugin to use to read the contents of the indicated file.
		/// </summary>
		public string PluginID 
		{
			get { return m_pluginId; }
			// Unlike the constructors, the setter accepts null, so a descriptor can end up with no
			// plugin even after being built with one.
			set { m_pluginId = value; }
		}

		/// <summary>
		/// Indicates the relative path pointing to the file to consider.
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
			// The setter does not repeat the constructor's null check, so RelativePath can become
			// null after construction.
			set { m_relativePath = value; }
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

		private string m_pluginId;
		private string m_relativePath;
		/// <summary>
		/// DateTime.MinValue is the value a descriptor keeps when no update time was given, as with
		/// the single-argument constructor or the internal one.
		/// </summary>
		private DateTime m_lastUpdateTime = DateTime.MinValue;
	}

	/// <summary>
	/// Makes it easy for SecondaryStorageDeclaration realizations to arrange for the k:v pairs represented by <see cref="FolderBackedDescriptor"/>
	/// instances to be properly verified whenever <see cref="ECFramework"/> requests that operation.
	/// </summary>
	public class FolderBackedDescriptorAccessor : Collections.NamedValueAccessor<FolderBackedDescriptor, FolderBackedDescriptor>
	{
		// No added behaviour; just providing the expected type bindings.
	}
}
