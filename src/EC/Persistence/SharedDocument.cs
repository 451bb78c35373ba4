using System;
using System.IO;
using System.Threading;
using RENRALIO.Exceptions;
using RENRALIO.General;
using RENRALIO.ECSystem;

namespace RENRALIO.EC.Persistence
{
	/// <summary>
	/// Utility class to facilitate creation of shared documents.
	/// </summary>
	public static class SharedDocument
	{
		static private int m_standardTimeout = DEFAULT_TIMEOUT;
		static private int m_standardNbRetries = DEFAULT_NB_RETRIES;
		static private int m_standardBuffer = 8192;
		/// <summary>
		/// FileShare.Read by default lets other readers share the file while blocking writers.
		/// </summary>
		static private FileShare m_standardFileShare = FileShare.Read;
		private const int DEFAULT_TIMEOUT = 1000;
		private const int DEFAULT_NB_RETRIES = 20;

		/// <summary>
		/// Opens a FileStream on a file. If the file is already opened by another stream, then the standard
		/// Timeout and NbRetries will be applied before an exception is thrown.
		/// </summary>
		/// <param name="fileName">FileName to open</param>
		/// <param name="fileMode">FileMode. <see cref="FileMode"/></param>
		/// <param name="fileAccess">File Access. <see cref="FileAccess"/></param>
		/// <returns>Returns an open <see cref="FileStream"/></returns>
		public static FileStream Open( string fileName, FileMode fileMode, FileAccess fileAccess )
		{
			// The standard values are read at call time, so changes to the static properties
			// affect later calls.
			return Open( fileName, fileMode, fileAccess, StandardFileShare, StandardTimeout, StandardNbRetries, StandardBuffer );
		}

		/// <summary>
		/// Opens a FileStream on a file. If the file is already opened by another stream, then the specified Timeout and Retries will
		/// be used before an exception is thrown.
		/// </summary>
		/// <param name="fileName">FileName to open</param>
		/// <param name="fileMode">FileMode. <see cref="FileMode"/></param>
		/// <param name="fileAccess">File Access. <see cref="FileAccess"/></param>
		/// <param name="timeout">Timeout between retries in milliseconds</param>
		/// <param name="nbRetries">Number of retries to attempt before an exception is thrown</param>
		/// <returns>Returns an open <see cref="FileStream"/></returns>
		public static FileStream Open( string fileName, FileMode fileMode, FileAccess fileAccess, int timeout, int nbRetries )
		{
			return Open( fileName, fileMode, fileAccess, StandardFileShare, timeout, nbRetries, StandardBuffer );
		}

		/// <summary>
		/// Opens a FileStream on a file. If the file is already opened by another stream, then the specified Timeout and Retries will
		/// be used before an exception is thrown.
		/// </summary>
		/// <param name="fileName">FileName to open</param>
		/// <param name="fileMode">FileMode. <see cref="FileMode"/></param>
		/// <param name="fileAccess">File Access. <see cref="FileAccess"/></param>
		/// <param name="fileShare">File Share Mode. <see cref="FileShare"/></param>
		/// <param name="timeout">Timeout between retries in milliseconds</param>
		/// <param name="nbRetries">Number of retries to attempt before an exception is thrown</param>
		/// <param name="bufferSize">Size of the Buffer for File IO</param>
		/// <returns>Returns an open <see cref="FileStream"/></returns>
		public static FileStream Open( string fileName, FileMode fileMode, FileAccess fileAccess, FileShare fileShare, int timeout, int nbRetries, int bufferSize )
		{
			if ( fileName == null )
				throw ThrowingPolicy.Apply( new ArgumentNullException( "fileName" ) );

			// Zero or negative values are refused, so a caller cannot ask for an attempt with no
			// wait or no retry.
			if ( timeout <= 0 )
				throw ThrowingPolicy.Apply( new ArgumentException( "timeout must be greater than 0" ) );

			if ( nbRetries <= 0 )
				throw ThrowingPolicy.Apply( new ArgumentException( "nbRetries must be greater than 0" ) );

			// Example with the defaults: 20 retries give 21 attempts in all.
			int totalActivationAttempts = nbRetries + 1;                    // One initial attempt + nbRetries
			// Example with the defaults: 1000 ms times 20 retries gives 20000 ms in total; a large
			// timeout times many retries can overflow int.
			int unchangedTimeoutDuration = timeout * nbRetries;             // Accumulated milliseconds to stop counting

			try
			{
				// The limits are passed on as an attempt count and a total duration, not as the
				// per-retry timeout.
				return FileUtilities.OpenFileStream( fileName, fileMode, fileAccess, fileShare, unchangedTimeoutDuration, totalActivationAttempts, bufferSize );
			}
			catch ( IOException ioEx )
			{
				// Only lock-related IOExceptions are wrapped as FileLockedException, keeping the
				// original as the inner exception.
				if ( IsFileLockedException( ioEx ) )
				{
					throw ThrowingPolicy.Apply( new FileLockedException( ioEx.Message, ioEx ) );
				}
				else
				{
					// A bare throw keeps the original stack trace for every other IOException.
					throw;
				}
			}
		}

		/// <summary>
		/// Determines if the specified exception represents a FileLocked IOException
		/// </summary>
		/// <param name="ex">Exception to test.</param>
		/// <returns>Returns <c>true</c> if the specified exception represents a FileLocked IOException, otherwise false</returns>
		public static bool IsFileLockedException( Exception ex )
		{
			return FileUtilities.IsFileLockedException( ex );
		}

		/// <summary>
		/// Gets or Sets the Standard Timeout between file opening retries (in milliseconds)
		/// </summary>
		public static int StandardTimeout
		{
			get { return m_standardTimeout; }
			// No range check here; a value of zero or less set here makes every Open call that
			// relies on the standards throw ArgumentException.
			set { m_standardTimeout = value; }
		}

		/// <summary>
		/// Gets or Sets the Standard Number of retries to open a file before failing
		/// </summary>
		public static int StandardNbRetries
		{
			get { return m_standardNbRetries; }
			// Like StandardTimeout, values below 1 are accepted here but rejected later by Open.
			set { m_standardNbRetries = value; }
		}

		/// <summary>
		/// Gets or Sets the Standard file share mode used when opening files
		/// </summary>
		public static FileShare StandardFileShare
		{
			get { return m_standardFileShare; }
			set { m_standardFileShare = value; }
		}

		/// <summary>
		/// Gets or Sets the Standard Buffer size for file I/O
		/// </summary>
		public static int StandardBuffer
		{
			get { return m_standardBuffer; }
			set { m_standardBuffer = value; }
		}

	}
}
