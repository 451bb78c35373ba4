/*
 * Holds the string key under which the schema is kept in a session.
 */
namespace RENRALIO.EC.Persistence
{
    /// <summary>
    /// Constants
    /// </summary>
    internal abstract class PersistenceServiceConstants
    {
        /// <summary>
        /// SESSIONKEY_SCHEMA
        /// </summary>
        internal const string SESSIONKEY_SCHEMA = "RENRALIO.EC.Persistence:schema";

        /// <summary>
        /// The private constructor stops instances from being created.
        /// </summary>
        private PersistenceServiceConstants()
        {
        }
    }
}
