using System.Collections.Generic;
using System.Linq;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Persistence.Query;
using RENRALIO.ECSystem.Repository;

namespace RENRALIO.Tests.Persistence
{
    /// <summary>
    /// Short forms of the calls the persistence tests make through the shared persistence service
    /// on a connection to a copy of the sample repository.
    /// </summary>
    public static class RepositoryQueries
    {
        /// <summary>The name of the sample repository's own schema.</summary>
        public const string SchemaName = "StandInRepository";

        public static PersistenceService Service
        {
            get { return PersistenceServiceFactory.GetService(); }
        }

        /// <summary>The repository's own schema, located through the service.</summary>
        public static ICCFWork Schema(RepositoryConnection connection)
        {
            return Service.LocateSchema(connection, SchemaName, 1, 0, SchemaMatchType.Latest);
        }

        /// <summary>A polymorphic query of a class selecting all its properties.</summary>
        public static ECQuery Query(RepositoryConnection connection, string className)
        {
            return QueryHelper.CreateQuery(Schema(connection), true, true, className);
        }

        /// <summary>Runs a query and returns its instances.</summary>
        public static List<ICCLInstance> Run(RepositoryConnection connection, ECQuery query, LoadModifiers loadModifiers = LoadModifiers.None)
        {
            using (QueryResults results = Service.ExecuteQuery(connection, query, new ECQuerySettings(loadModifiers)))
            {
                return results.ElementsInAllPages.ToList();
            }
        }

        /// <summary>Runs a query and returns the ids of its instances in their order.</summary>
        public static List<string> Ids(RepositoryConnection connection, ECQuery query)
        {
            return Run(connection, query).Select(instance => instance.InstanceId).ToList();
        }

        /// <summary>A polymorphic query of the instance of the id selecting all its values.</summary>
        public static ECQuery ById(RepositoryConnection connection, string className, string instanceId)
        {
            ECQuery query = Query(connection, className);
            query.WhereClause.Add(new CCLInstanceIdExpression(new[] { instanceId }));
            return query;
        }

        /// <summary>Loads the instance of the id, or returns null when the repository holds none.</summary>
        public static ICCLInstance Load(RepositoryConnection connection, string className, string instanceId, LoadModifiers loadModifiers = LoadModifiers.None)
        {
            return Run(connection, ById(connection, className, instanceId), loadModifiers).SingleOrDefault();
        }

        /// <summary>The string value of a property, or null when it is null or missing.</summary>
        public static string Value(ICCLInstance instance, string propertyName)
        {
            IECPropertyValue value = instance.GetPropertyValue(propertyName);
            return value == null || value.IsNull ? null : value.StringValue;
        }

        /// <summary>
        /// Copies a schema of the repository through its XML, read in the schema context of the
        /// connection, as a host edits a schema it means to update.
        /// </summary>
        public static ICCFWork CopySchema(RepositoryConnection connection, ICCFWork schema)
        {
            return (ICCFWork)XmlRoundTrip.Through(schema, XmlRoundTrip.InSchemaContext<SchemaContextAccessor>(connection));
        }
    }
}
