/*
 * Builds a schema locater context bound to one repository connection and adds the persistence
 * service to the inherited Locaters collection.
 */
using System;
using RENRALIO.ECSystem.Repository;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Schema;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{
    public class RepositorySchemaLocaterContext : SchemaLocaterContext
    {
        /// <summary>
        /// Takes the service from PersistenceServiceFactory and forwards to the two-argument
        /// constructor, which performs the null checks.
        /// </summary>
        public RepositorySchemaLocaterContext(RepositoryConnection connection) : this(PersistenceServiceFactory.GetService(), connection) {}
        public RepositorySchemaLocaterContext(PersistenceService service, RepositoryConnection connection) : base() 
        {
            if (null == service) 
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("service"));
            }
            if (null == connection) 
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("connection"));
            }

            // Assigned only after both checks pass, so a constructed context never holds a null
            // service or connection.
            Service = service;
            Connection = connection;

            Locaters.Add(Service);
        }

        public RepositoryConnection Connection
        {
            get;
            private set;
        }

        public PersistenceService Service
        {
            get;
            private set;
        }
    }
}
