using System;

namespace RENRALIO.ECSystem.Repository
{
    /// <summary>
    /// Makes a repository connection the connection of the current thread for the lifetime of the
    /// context, for code that has no connection at hand (deserialization, for example). Contexts
    /// nest: disposing a context restores the connection that was current before it.
    /// </summary>
    public sealed class RepositoryConnectionContext : IDisposable
    {
        [ThreadStatic]
        private static RepositoryConnection s_connection;

        private RepositoryConnection m_previousConnection;
        private bool m_disposed;

        /// <summary>
        /// Makes a connection the connection of the current thread.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public RepositoryConnectionContext(RepositoryConnection connection)
        {
            m_previousConnection = s_connection;
            s_connection = connection;
        }

        /// <summary>
        /// Gets the connection of the innermost context of the current thread, or null.
        /// </summary>
        public static RepositoryConnection Connection
        {
            get { return s_connection; }
        }

        /// <summary>
        /// Restores the connection that was current before this context.
        /// </summary>
        public void Dispose()
        {
            if (!m_disposed)
            {
                s_connection = m_previousConnection;
                m_disposed = true;
            }
        }
    }
}
