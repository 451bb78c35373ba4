using System;
using System.IO;
using System.Text;
using RENRALIO.EC.Persistence.FileSystemResource;
using RENRALIO.ECSystem.Repository;
using RENRALIO.Exceptions;

namespace RENRALIO.ECSystem.VersionControl
{
    /// <summary>
    /// Finds the local working directory of a repository connection, the folder under which the
    /// backing files of its instances are cached.
    /// </summary>
    public static class WorkingDirectoryManager
    {
        /// <summary>
        /// The folder under the user's temporary folder that holds the default working
        /// directories, one per repository.
        /// </summary>
        private const string DEFAULT_ROOT_FOLDER = "ECWorkingDirectories";

        /// <summary>
        /// Gets the working directory of the connection, creating the folder when it does not
        /// exist: the <see cref="WorkingDirectory"/> held in the connection's extended data, or
        /// else a folder of the repository under the user's temporary folder, named after the
        /// repository's plug-in and location.
        /// </summary>
        /// <param name="connection">The repository connection.</param>
        /// <returns>The absolute path of the working directory.</returns>
        public static string Get(RepositoryConnection connection)
        {
            if (connection == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            string path;
            WorkingDirectory workingDirectory;
            if (WorkingDirectory.TryGetFrom(connection, out workingDirectory))
            {
                path = workingDirectory.Path;
            }
            else
            {
                RepositoryIdentifier repository = connection.RepositoryIdentifier;
                path = Path.Combine(Path.GetTempPath(), DEFAULT_ROOT_FOLDER,
                    ToFolderName(repository.ECPluginID + "_" + repository.Location));
            }

            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Makes a folder name of a text by replacing every character other than a letter, a
        /// digit, '.', '-' or '_' with '_'.
        /// </summary>
        private static string ToFolderName(string text)
        {
            StringBuilder name = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                name.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' ? c : '_');
            }
            return name.ToString();
        }
    }
}
