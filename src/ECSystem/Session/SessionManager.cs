using System;
using System.Collections.Generic;

namespace RENRALIO.ECSystem.Session
{
    /// <summary>
    /// Keeps the live sessions of the process by their identifiers.
    /// </summary>
    public static class SessionManager
    {
        /// <summary>
        /// The live sessions by identifier.
        /// </summary>
        private static Dictionary<string, ECSession> s_sessions = new Dictionary<string, ECSession>();

        /// <summary>
        /// Gets the live session with an identifier.
        /// </summary>
        /// <param name="id">The session identifier.</param>
        /// <returns>The session, or null when no live session has the identifier.</returns>
        public static ECSession GetSession(string id)
        {
            ECSession session;
            lock (s_sessions)
            {
                s_sessions.TryGetValue(id, out session);
            }
            return session;
        }

        /// <summary>
        /// Creates a live session.
        /// </summary>
        /// <param name="isClient">Whether the session belongs to a client of remote services.</param>
        /// <param name="id">The session identifier, or null for a new unique one.</param>
        /// <returns>The new session.</returns>
        /// <exception cref="ArgumentException">A live session already has the identifier.</exception>
        public static ECSession CreateSession(bool isClient, string id)
        {
            ECSession session = new ECSession(id ?? Guid.NewGuid().ToString(), isClient);
            lock (s_sessions)
            {
                s_sessions.Add(session.ID, session);
            }
            return session;
        }
    }
}
