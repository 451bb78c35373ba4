using System.Collections;

using RENRALIO.ECSystem.Repository;

namespace RENRALIO.EC.Persistence
{
    #region SchemaContext class

    /// <summary>
    /// Schema context.
    /// </summary>
    internal class SchemaContext
    {
        private RepositoryConnection connection;
        /// <summary>
        /// Keyed by schema identifier, holding the RDB schema table for this connection; it starts
        /// empty and is filled by callers, never here.
        /// </summary>
        private Hashtable            schemaMap;

        /// <summary>
        /// Schema context.
        /// </summary>
        public SchemaContext( RepositoryConnection connection )
        {
            this.connection = connection;
            schemaMap       = new Hashtable();
        }

        /// <summary>
        /// A repository connection.
        /// </summary>
        public RepositoryConnection Connection
        {
            get{ return connection; }
        }

        /// <summary>
        /// Schema map. RDB schema Table by SchemaIdentifier.
        /// </summary>
        public Hashtable SchemaMap
        {
            // The live table is returned, so entries added through it persist for the lifetime of
            // this context.
            get{ return schemaMap; }
        }
    }

    #endregion
}
