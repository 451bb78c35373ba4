using System.IO;
using RENRALIO.ECSystem.Extensibility;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.AbstractUI
{

	/// <summary>
	/// The FileEvents are generated when an attempt is made to open a file
	/// through the ECApplicationDesktop class.
	/// </summary>
	public abstract class FileEvent : ECEvent
	{
	// Member Attributes
		#region Attributes
		private string m_fileName = string.Empty;
		/// <summary>
		/// May be null; the constructors store it without checking.
		/// </summary>
		private RepositoryConnection m_repositoryConnection;
		/// <summary>
		/// Handled and Cancel are separate flags and both start false.
		/// </summary>
		private bool m_handled;
		private bool m_cancel;
		/// <summary>
		/// Shared with the sender; this class never opens, closes or disposes it.
		/// </summary>
		private FileStream m_fileStream;
		#endregion Attributes

	// Constructors
		/// <summary>
		/// Creates a new instance of the FileEvent class.
		/// </summary>
		/// <param name="repositoryConnection">the repository connection.</param>
		protected FileEvent( RepositoryConnection repositoryConnection )
		{
			// Both constructors route through here, so the connection is always assigned.
			m_repositoryConnection	= repositoryConnection;
		}
		
		/// <summary>
		/// Creates a new instance of the FileEvent class.
		/// </summary>
		/// <param name="repositoryConnection">the repository connection.</param>
		/// <param name="fileStream">a reference to the file stream.</param>
		/// <param name="fileName">The file name.</param>
		protected FileEvent( RepositoryConnection repositoryConnection,
		                     FileStream fileStream,
		                     string fileName )
				: this( repositoryConnection )
		{
			// Null arguments are stored as null, replacing the empty default name.
			m_fileStream	= fileStream;
			m_fileName		= fileName; 
		}

	// Public Properties

		/// <summary>
		/// Gets or sets the name of the file.
		/// </summary>
		/// <value>the filename.</value>
		public
		string
		FileName
		{
			// Empty only when the one-argument constructor is used, unless a setter changes it.
			get { return m_fileName; }
			set { m_fileName = value; }
		}
		/// <summary>
		/// Provides access to the shared FileStream used for opening files on the desktop.
		/// </summary>
		public FileStream
		FileStream
		{
			get{ return m_fileStream; }
			set{ m_fileStream = value; }
		}
		/// <summary>
		/// Gets or sets the repository connection.
		/// </summary>
		/// <value>the repository connection.</value>
		public
		RepositoryConnection
		RepositoryConnection
		{
			get { return m_repositoryConnection; }
			set { m_repositoryConnection = value; }
		}
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="RENRALIO.EC.AbstractUI.FileEvent"/> is handled.
		/// </summary>
		/// <value><c>true</c> if handled; otherwise, <c>false</c>.</value>
		public
		bool
		Handled
		{
			get{ return m_handled; }
			set { m_handled = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="RENRALIO.EC.AbstractUI.FileEvent"/> be cencelled.
		/// if this property is set to true, the recipients of this event should stop the open file request.
		/// </summary>
		/// <value><c>true</c> if handled; otherwise, <c>false</c>.</value>
		public
		bool
		Cancel
		{
			// Recipients should stop the open request when this is true; the event itself enforces
			// nothing.
			get { return m_cancel; }
			set { m_cancel = value; }
		}

    }	// End of FileEvent class
}	// End of namespace
