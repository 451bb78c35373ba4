// Stand-in for the maker's RENRALIO.General library: FileUtilities (own code, written from its callers).
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace RENRALIO.General
{
    /// <summary>
    /// File helpers.
    /// </summary>
    public static class FileUtilities
    {
        /// <summary>
        /// The HRESULT of an IOException for a file opened by another process without sharing.
        /// </summary>
        private const int ERROR_SHARING_VIOLATION = unchecked((int)0x80070020);

        /// <summary>
        /// The HRESULT of an IOException for a locked region of a file.
        /// </summary>
        private const int ERROR_LOCK_VIOLATION = unchecked((int)0x80070021);

        /// <summary>
        /// Gets the path of the file the assembly was loaded from.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns>The local path of its file.</returns>
        public static string FilePathOfAssembly(Assembly assembly)
        {
            return new Uri(assembly.CodeBase).LocalPath;
        }

        /// <summary>
        /// Opens a file stream, trying again while the file is locked. The attempts are spread
        /// evenly over the total timeout; the lock error of the last attempt is thrown. Any other
        /// error is thrown at once.
        /// </summary>
        /// <param name="path">The file.</param>
        /// <param name="mode">How to open it.</param>
        /// <param name="access">The access wanted.</param>
        /// <param name="share">The access left to others.</param>
        /// <param name="totalTimeout">The milliseconds over which the attempts are spread.</param>
        /// <param name="attempts">The number of attempts, the first one included.</param>
        /// <param name="bufferSize">The buffer size of the stream.</param>
        /// <returns>The open stream.</returns>
        public static FileStream OpenFileStream(string path, FileMode mode, FileAccess access, FileShare share, int totalTimeout, int attempts, int bufferSize)
        {
            int pause = attempts > 1 ? Math.Max(0, totalTimeout / (attempts - 1)) : 0;
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return new FileStream(path, mode, access, share, bufferSize);
                }
                catch (IOException e)
                {
                    if (attempt >= attempts || !IsFileLockedException(e))
                    {
                        throw;
                    }
                }
                Thread.Sleep(pause);
            }
        }

        /// <summary>
        /// Tells whether the exception says that a file is locked by someone else.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <returns>true for a sharing or lock violation.</returns>
        public static bool IsFileLockedException(Exception ex)
        {
            IOException ioException = ex as IOException;
            if (ioException == null)
            {
                return false;
            }
            int hresult = ioException.HResult;
            return hresult == ERROR_SHARING_VIOLATION || hresult == ERROR_LOCK_VIOLATION;
        }
    }
}
